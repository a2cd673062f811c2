/*
 * Answers every IDrawingHost member of a chart by forwarding it to the sheet that its shape stands
 * on, so shapes drawn in the chart see that sheet's workbook, theme, cells and grid. SheetHost is
 * read anew on each call, so nothing is cached here and the answers follow whatever sheet the
 * container reports at that moment. With no container or no sheet, getters return null, zero,
 * false, empty strings, ColorValue.Empty or default. Setters and actions do nothing, and out
 * offsets are set to zero. Only zi is answered by the chart itself.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart as the host of the shapes drawn on it (its user shapes, Chart2.Series): it answers
    /// as the sheet its chart shape stands on does - the workbook, the theme, the shape lists,
    /// the formulas of links, cell values and formats, and the sizes of rows and columns. A chart
    /// whose shape stands on no sheet answers nothing (null, zero).
    /// </summary>
    internal partial class Chart2
    {
        /// <summary>The sheet the chart's shape stands on, as a drawing host, or null.</summary>
        private IDrawingHost SheetHost
        {
            // The null-conditional makes a chart with no container yield null, and every member
            // below treats that the same as a container with no sheet.
            get { return this.container?.Worksheet; }
        }

        /// <summary>
        /// The type pattern fails on null, so this one test both guards against a missing sheet and
        /// binds the host to forward to; the same shape repeats in each member below.
        /// </summary>
        string IDrawingHost.Name => this.SheetHost is IDrawingHost h ? h.Name : null;

        IWorkbook2 IDrawingHost.Workbook => this.SheetHost is IDrawingHost h ? h.Workbook : null;

        ICoreHost IDrawingHost.aaj => this.SheetHost is IDrawingHost h ? h.aaj : null;

        HashSet<string> IDrawingHost.aak => this.SheetHost is IDrawingHost h ? h.aak : null;

        eyo IDrawingHost.po => this.SheetHost is IDrawingHost h ? h.po : null;

        ShapeCollection IDrawingHost.Shapes => this.SheetHost is IDrawingHost h ? h.Shapes : null;

        ShapeCollection IDrawingHost.BackgroundPictures => this.SheetHost is IDrawingHost h ? h.BackgroundPictures : null;

        IShapeAdapter IDrawingHost.ShapeAdapter => this.SheetHost is IDrawingHost h ? h.ShapeAdapter : null;

        IControlShapeSheet IDrawingHost.ControlSheet => this.SheetHost is IDrawingHost h ? h.ControlSheet : null;

        IItemSource IDrawingHost.ItemSource
        {
            get { return this.SheetHost is IDrawingHost h ? h.ItemSource : null; }
            // With no sheet the assigned value is dropped, so a later read of ItemSource still
            // gives null.
            set
            {
                if (this.SheetHost is IDrawingHost h)
                {
                    h.ItemSource = value;
                }
            }
        }

        IDrawingObject IDrawingHost.DrawingObject => this.SheetHost is IDrawingHost h ? h.DrawingObject : null;

        object IDrawingHost.ControlHost => this.SheetHost is IDrawingHost h ? h.ControlHost : null;

        object IDrawingHost.aao => this.SheetHost is IDrawingHost h ? h.aao : null;

        Dictionary<int, int> IDrawingHost.aan => this.SheetHost is IDrawingHost h ? h.aan : null;

        /// <summary>A chart's absolutely placed shapes are its user shapes (absSizeAnchor).</summary>
        bool IDrawingHost.zi => true;

        IHyperlinks2 IDrawingHost.py => this.SheetHost is IDrawingHost h ? h.py : null;

        object IDrawingHost.bp => this.SheetHost is IDrawingHost h ? h.bp : null;

        /// <summary>
        /// Theme colours fall back to ColorValue.Empty and theme fonts below fall back to an empty
        /// string, never null.
        /// </summary>
        ColorValue IDrawingHost.agy(ThemeColor2 color) => this.SheetHost is IDrawingHost h ? h.agy(color) : ColorValue.Empty;

        string IDrawingHost.GetThemeFont(ThemeFont themeFont) => this.SheetHost is IDrawingHost h ? h.GetThemeFont(themeFont) : "";

        string IDrawingHost.agz(ThemeFont font) => this.SheetHost is IDrawingHost h ? h.agz(font) : "";

        IApplicationService IDrawingHost.aha() => this.SheetHost is IDrawingHost h ? h.aha() : default;

        NumberFormatProvider IDrawingHost.GetNumberCache() => this.SheetHost is IDrawingHost h ? h.GetNumberCache() : default;

        object IDrawingHost.Evaluate(string formula, bool rowRelative) => this.SheetHost is IDrawingHost h ? h.Evaluate(formula, rowRelative) : null;

        /// <summary>
        /// The returned host is whatever the sheet gives for the reference, not this chart.
        /// </summary>
        IDrawingHost IDrawingHost.ahk(CellReference reference) => this.SheetHost is IDrawingHost h ? h.ahk(reference) : null;

        /// <summary>
        /// The &amp;&amp; short-circuits, so with no sheet no index counts as hidden.
        /// </summary>
        bool IDrawingHost.IsHiddenAt(int index, bool isRow) => this.SheetHost is IDrawingHost h && h.IsHiddenAt(index, isRow);

        IDrawingRangeProvider IDrawingHost.Range => this.SheetHost is IDrawingHost h ? h.Range : null;

        string IDrawingHost.GetCellText(int row, int column, bool formatted) => this.SheetHost is IDrawingHost h ? h.GetCellText(row, column, formatted) : string.Empty;

        double IDrawingHost.GetRowSum(int row, int count, bool considerFilteredRowsAndUserHidden) => this.SheetHost is IDrawingHost h ? h.GetRowSum(row, count, considerFilteredRowsAndUserHidden) : 0d;

        double IDrawingHost.GetColumnWidthInUnits(RenderTarget target, int column, int count, bool considerFilteredRowsAndUserHidden) => this.SheetHost is IDrawingHost h ? h.GetColumnWidthInUnits(target, column, count, considerFilteredRowsAndUserHidden) : 0d;

        CellFormat4 IDrawingHost.ahm(int row, int column) => this.SheetHost is IDrawingHost h ? h.ahm(row, column) : null;

        FormulaLink IDrawingHost.aho(string formula, int row, int column, bool r1c1, bool local) => this.SheetHost is IDrawingHost h ? h.aho(formula, row, column, r1c1, local) : default;

        /// <summary>
        /// Nothing happens when there is no sheet; the link is neither kept nor passed on.
        /// </summary>
        void IDrawingHost.ahp(FormulaLink link)
        {
            if (this.SheetHost is IDrawingHost h)
            {
                h.ahp(link);
            }
        }

        string IDrawingHost.ahq(FormulaBase formula, int row, int column, bool? explicitSheetName, bool local) => this.SheetHost is IDrawingHost h ? h.ahq(formula, row, column, explicitSheetName, local) : null;

        /// <summary>
        /// C# requires the out offset to be set on every path, so the no-sheet path sets it to zero
        /// and returns index zero; ahx below does the same.
        /// </summary>
        int IDrawingHost.ahw(double position, RenderTarget kind, out double offset)
        {
            if (this.SheetHost is IDrawingHost h)
            {
                return h.ahw(position, kind, out offset);
            }
            offset = 0;
            return 0;
        }

        int IDrawingHost.ahx(double position, RenderTarget kind, out double offset)
        {
            if (this.SheetHost is IDrawingHost h)
            {
                return h.ahx(position, kind, out offset);
            }
            offset = 0;
            return 0;
        }

        double IDrawingHost.avf(RenderTarget kind, int index, int count) => this.SheetHost is IDrawingHost h ? h.avf(kind, index, count) : 0;

        object IDrawingHost.iv(int row, int column, bool formatted, bool evaluate) => this.SheetHost is IDrawingHost h ? h.iv(row, column, formatted, evaluate) : null;

        object IDrawingHost.sp(string formula, int row, int column, bool r1c1, bool array) => this.SheetHost is IDrawingHost h ? h.sp(formula, row, column, r1c1, array) : null;

        /// <summary>
        /// With no sheet a new empty collection is returned on each call rather than null, so
        /// callers can enumerate the result without a null check.
        /// </summary>
        FilterRangeCollection IDrawingHost.aht(bool isRow) => this.SheetHost is IDrawingHost h ? h.aht(isRow) : new FilterRangeCollection();
    }
}
