using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart as the drawing host of what it holds (its user shapes, its series' links): it
    /// answers for the sheet its shape stands on, as GetThemeColor, GetThemeFontName and
    /// GetThemeScheme do (Chart2.cs). Without a sheet it answers nothing: null, empty, zero.
    /// </summary>
    internal partial class Chart2
    {
        private IDrawingHost SheetHost
        {
            get { return this.container?.Worksheet; }
        }

        string IDrawingHost.Name
        {
            get { return this.SheetHost?.Name; }
        }

        IWorkbook2 IDrawingHost.Workbook
        {
            get { return this.SheetHost?.Workbook; }
        }

        ICoreHost IDrawingHost.aaj
        {
            get { return this.SheetHost?.aaj; }
        }

        eyo IDrawingHost.po
        {
            get { return this.SheetHost?.po; }
        }

        ShapeCollection IDrawingHost.Shapes
        {
            get { return this.SheetHost?.Shapes; }
        }

        ShapeCollection IDrawingHost.BackgroundPictures
        {
            get { return this.SheetHost?.BackgroundPictures; }
        }

        IShapeAdapter IDrawingHost.ShapeAdapter
        {
            get { return this.SheetHost?.ShapeAdapter; }
        }

        IControlShapeSheet IDrawingHost.ControlSheet
        {
            get { return this.SheetHost?.ControlSheet; }
        }

        IItemSource IDrawingHost.ItemSource
        {
            get { return this.SheetHost?.ItemSource; }
            set
            {
                IDrawingHost host = this.SheetHost;
                if (host != null)
                {
                    host.ItemSource = value;
                }
            }
        }

        IDrawingObject IDrawingHost.DrawingObject
        {
            get { return this.SheetHost?.DrawingObject; }
        }

        object IDrawingHost.ControlHost
        {
            get { return this.SheetHost?.ControlHost; }
        }

        object IDrawingHost.aao
        {
            get { return this.SheetHost?.aao; }
        }

        object IDrawingHost.bp
        {
            get { return this.SheetHost?.bp; }
        }

        ColorValue IDrawingHost.agy(ThemeColor2 color)
        {
            IDrawingHost host = this.SheetHost;
            return host != null ? host.agy(color) : ColorValue.Empty;
        }

        string IDrawingHost.GetThemeFont(ThemeFont themeFont)
        {
            return this.SheetHost?.GetThemeFont(themeFont) ?? "";
        }

        string IDrawingHost.agz(ThemeFont font)
        {
            return this.SheetHost?.agz(font) ?? "";
        }

        no IDrawingHost.aha()
        {
            return this.SheetHost?.aha();
        }

        NumberFormatProvider IDrawingHost.GetNumberCache()
        {
            return this.SheetHost?.GetNumberCache();
        }

        object IDrawingHost.Evaluate(string formula, bool rowRelative)
        {
            return this.SheetHost?.Evaluate(formula, rowRelative);
        }

        IDrawingHost IDrawingHost.ahk(CellAnchor reference)
        {
            return this.SheetHost?.ahk(reference);
        }

        CellFormat4 IDrawingHost.ahm(int row, int column)
        {
            return this.SheetHost?.ahm(row, column);
        }

        FormulaLink IDrawingHost.aho(string formula, int row, int column, bool r1c1, bool local)
        {
            return this.SheetHost?.aho(formula, row, column, r1c1, local);
        }

        void IDrawingHost.ahp(FormulaLink link)
        {
            this.SheetHost?.ahp(link);
        }

        string IDrawingHost.ahq(FormulaBase formula, int row, int column, bool? explicitSheetName, bool local)
        {
            return this.SheetHost?.ahq(formula, row, column, explicitSheetName, local);
        }

        int IDrawingHost.ahw(double position, RenderTarget kind, out double offset)
        {
            IDrawingHost host = this.SheetHost;
            if (host == null)
            {
                offset = 0.0;
                return 0;
            }
            return host.ahw(position, kind, out offset);
        }

        int IDrawingHost.ahx(double position, RenderTarget kind, out double offset)
        {
            IDrawingHost host = this.SheetHost;
            if (host == null)
            {
                offset = 0.0;
                return 0;
            }
            return host.ahx(position, kind, out offset);
        }

        double IDrawingHost.avf(RenderTarget kind, int index, int count)
        {
            IDrawingHost host = this.SheetHost;
            return host != null ? host.avf(kind, index, count) : 0.0;
        }

        object IDrawingHost.iv(int row, int column, bool formatted, bool evaluate)
        {
            return this.SheetHost?.iv(row, column, formatted, evaluate);
        }

        object IDrawingHost.sp(string formula, int row, int column, bool r1c1, bool array)
        {
            return this.SheetHost?.sp(formula, row, column, r1c1, array);
        }
    }
}
