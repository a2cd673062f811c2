using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The column layout of a list cell type's items (TextLayoutHelper.LayoutColumns): a the
    /// width of each column, b the number of rows, c the total width and d the total height.
    /// </summary>
    internal struct LayoutResult
    {
        public List<double> a;

        public int b;

        public double c;

        public double d;
    }
}
