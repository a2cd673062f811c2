/*
 * Gives a table column the ITableCol interface over TableVectorBase's bounds and length.
 */
using GrapeCity.Documents.Pdf.Recognition.Model;

namespace GrapeCity.Documents.Fonts
{
  internal class TableColumn : TableVectorBase, ITableCol, ITableVector
  {
  }
}
