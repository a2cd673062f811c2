using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet model as the anchor of its drawings: the sheet a reference of a chart series or a
    /// shape's text link points at, and the cells a rectangle of the sheet covers.
    /// </summary>
    internal partial class Worksheet2
    {
        /// <summary>
        /// The sheet a reference names: this sheet when it names none or names this one, else the
        /// workbook's sheet of that name (null for a name the workbook lacks).
        /// </summary>
        IDrawingHost IDrawingHost.ahk(CellReference reference)
        {
            string name = reference.SheetName;
            if (string.IsNullOrEmpty(name) || string.Equals(name, this.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                return this;
            }
            return this.Book.Worksheets2[name];
        }

        /// <summary>The cells a rectangle of the sheet (points, as target measures rows and columns) covers.</summary>
        CellRange5 IDrawingAnchor.ToCellRange(LayoutRect rect, RenderTarget target)
        {
            return this.GetCellRange(rect, target);
        }
    }
}
