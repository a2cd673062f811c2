using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet model as the host of its drawings (IDrawingHost) for the members Worksheet2 does
    /// not give under the interface's other names: the theme colour and font (its agy/agz), the
    /// workbook, positions of rows and columns by distance, a cell's format and value, and the
    /// public sheet it belongs to as the image exporter.
    /// </summary>
    internal partial class Worksheet2
    {
        ColorValue IDrawingHost.GetThemeColor(ThemeColor2 themeColor)
        {
            return ((IDrawingHost)this).agy(themeColor);
        }

        string IDrawingHost.GetThemeFont(ThemeFont themeFont)
        {
            return ((IDrawingHost)this).agz(themeFont);
        }

        string IDrawingHost.GetThemeFontName(ThemeFont font)
        {
            return ((IDrawingHost)this).agz(font);
        }

        IWorkbook2 IDrawingHost.Workbook
        {
            get { return this.Book; }
        }

        ICoreHost IDrawingHost.aaj
        {
            get { return this.Book; }
        }

        /// <summary>The public sheet this model belongs to, which exports ranges as images.</summary>
        object IDrawingHost.bp
        {
            get { return this.Tag2; }
        }

        /// <summary>The number formats of the workbook, as the public sheet gives them.</summary>
        NumberFormatProvider IDrawingHost.GetNumberCache()
        {
            return ((IDrawingHost)this.Tag2).GetNumberCache();
        }

        int IDrawingHost.ahw(double position, RenderTarget kind, out double offset)
        {
            return this.GetColumnAt(position, kind, out offset);
        }

        int IDrawingHost.ahx(double position, RenderTarget kind, out double offset)
        {
            return this.GetRowAt(position, kind, out offset);
        }

        CellFormat4 IDrawingHost.ahm(int row, int column)
        {
            return this.GetCellFormat(row, column);
        }

        /// <summary>A cell's value for a drawing: its shown text when formatted, else its value.</summary>
        object IDrawingHost.iv(int row, int column, bool formatted, bool evaluate)
        {
            if (formatted)
            {
                return this.GetCellText(row, column, true);
            }
            return this.GetCellValue(row, column, false, evaluate);
        }

        /// <summary>A worksheet is no chart sheet.</summary>
        bool IDrawingAnchor.IsChartSheet
        {
            get { return false; }
        }

        /// <summary>The format of a cell, for the shapes anchored on it.</summary>
        CellFormat4 IDrawingAnchor.ahd(int row, int column)
        {
            return this.GetCellFormat(row, column);
        }
    }
}
