/*
 * A DrawingHolderBase that stores the worksheet passed at construction and exposes a settable
 * DrawingPart, which starts null.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  internal class DrawingHolder : DrawingHolderBase
  {
    private readonly IWorksheet2 worksheet;
    private DrawingPart drawingPart;

    public DrawingHolder(IWorksheet2 worksheet) => this.worksheet = worksheet;

    public DrawingPart DrawingPart
    {
      get => this.drawingPart;
      set => this.drawingPart = value;
    }
  }
}
