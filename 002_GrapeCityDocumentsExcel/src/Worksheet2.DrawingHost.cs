using System.Collections.Generic;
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

        /// <summary>The number formats of the workbook's culture (its separators and currency).</summary>
        NumberFormatProvider IDrawingHost.GetNumberCache()
        {
            return this.Book.Culture.i;
        }

        /// <summary>
        /// The row at a distance from the sheet's top: the drawing model keeps rows under its
        /// 'column' names (LeftColumn, RightColumn), so ahw finds a row and ahx a column.
        /// </summary>
        int IDrawingHost.ahw(double position, RenderTarget kind, out double offset)
        {
            return this.GetRowAt(position, kind, out offset);
        }

        int IDrawingHost.ahx(double position, RenderTarget kind, out double offset)
        {
            return this.GetColumnAt(position, kind, out offset);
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

        /// <summary>The workbook's theme (its colour and font schemes), as a chart asks its host.</summary>
        ThemeSchemeInfo IDrawingHost.GetThemeScheme()
        {
            return this.Book.Events.Theme;
        }

        /// <summary>
        /// The width of count columns from index on in pixels (so avf(kind, 0, a) is the left of column
        /// a; the drawing model's TopRow/BottomRow hold columns): the callers turn it into points, the
        /// unit the sheet measures columns in for kind (as GetColumnAt walks them).
        /// </summary>
        double IDrawingHost.avf(RenderTarget kind, int index, int count)
        {
            double sum = 0d;
            for (int i = 0; i < count; i++)
            {
                sum += FontMetrics.PixelsToPoints(this.GetColumnWidthInUnits(kind, index + i));
            }
            return sum;
        }

        private ShapeControlSyncer controlHost;

        /// <summary>The form controls' host: the sheet's one ShapeControlSyncer, made on first use.</summary>
        object IDrawingHost.ControlHost
        {
            get { return this.controlHost ?? (this.controlHost = new ShapeControlSyncer(this)); }
        }

        /// <summary>The form controls' sheet object: none until the sheet has controls.</summary>
        object IDrawingHost.aao
        {
            get { return null; }
        }

        IControlShapeSheet IDrawingHost.ControlSheet
        {
            get { return null; }
        }

        IShapeAdapter IDrawingHost.ShapeAdapter
        {
            get { return null; }
        }

        /// <summary>The parts the sheet's controls list their items from, as a control sets them.</summary>
        IItemSource IDrawingHost.ItemSource { get; set; }

        /// <summary>The drawing object of the public sheet this model belongs to.</summary>
        IDrawingObject IDrawingHost.DrawingObject
        {
            get { return ((IDrawingHost)this.Tag2).DrawingObject; }
        }

        /// <summary>The sheet's drawing layer (its pictures, shapes and charts by anchor).</summary>
        DrawingLayout IDrawingAnchor.Layout
        {
            get { return this.Pictures; }
        }

        /// <summary>
        /// A formula kept outside the cells (a chart series', a linked picture's) parsed at a cell of
        /// this sheet by the sheet's formula context: a link that hears of recalculations of the
        /// cells it reads (text that does not parse: a link whose formula is an error).
        /// </summary>
        FormulaLink IDrawingHost.aho(string formula, int row, int column, bool r1c1, bool local)
        {
            WorkbookContext3 context = this.Formulas as WorkbookContext3;
            return context != null ? context.CreateLink(formula, row, column, r1c1, local) : new FormulaLink(new FormulaBase(formula), this);
        }

        /// <summary>A link made by aho no longer hears of recalculations.</summary>
        void IDrawingHost.ahp(FormulaLink link)
        {
            WorkbookContext3 context = this.Formulas as WorkbookContext3;
            if (context != null)
            {
                context.ReleaseLink(link);
            }
        }

        /// <summary>A link's formula as text at a cell of this sheet (the sheet's name written when asked).</summary>
        string IDrawingHost.ahq(FormulaBase formula, int row, int column, bool? explicitSheetName, bool local)
        {
            return formula.ToText(this.ChartObjects, row, column, false, OutputFormat.General, false, explicitSheetName == true, local, false);
        }

        /// <summary>A formula parsed at a cell of this sheet, as a series reads its parts: the link's formula.</summary>
        object IDrawingHost.sp(string formula, int row, int column, bool r1c1, bool array)
        {
            return ((IDrawingHost)this).aho(formula, row, column, r1c1, false).Formula;
        }

        /// <summary>The sheet's embedded objects, which the shapes find by id (ShapeLocator).</summary>
        OleObjectList IDrawingAnchor.aai
        {
            get { return this.Drawing; }
        }

        private VmlDrawingDocument vmlDrawing;
        private VmlDrawingDocument legacyVmlDrawing;

        /// <summary>
        /// The sheet's VML drawing (one per sheet): its layers are the notes-and-controls VML the
        /// reader puts on the sheet's extents (Extents.bz), the same list.
        /// </summary>
        VmlDrawingDocument IDrawingAnchor.VmlDrawing
        {
            get
            {
                if (this.vmlDrawing == null)
                {
                    this.vmlDrawing = new VmlDrawingDocument();
                }
                DrawingData layers = this.Extents.bz;
                if (layers == null)
                {
                    // One list of layers for both: what a shape adds here the writer finds there.
                    this.Extents.bz = this.vmlDrawing.Layers;
                }
                else
                {
                    this.vmlDrawing.Layers = layers;
                }
                return this.vmlDrawing;
            }
        }

        /// <summary>
        /// The sheet's second VML drawing (its other layers, which a shape list prunes when they are
        /// empty): one per sheet, empty until layers are added to it.
        /// </summary>
        VmlDrawingDocument IDrawingAnchor.LegacyVmlDrawing
        {
            get
            {
                if (this.legacyVmlDrawing == null)
                {
                    this.legacyVmlDrawing = new VmlDrawingDocument();
                }
                return this.legacyVmlDrawing;
            }
        }

        /// <summary>The sheet's threaded comments.</summary>
        IEnumerable<CommentThread> IDrawingAnchor.CommentsThreaded
        {
            get { return this.CommentsThreaded; }
        }

        /// <summary>Adds a threaded comment to the sheet's list.</summary>
        void IDrawingAnchor.AddThreadedComment(CommentThread thread)
        {
            this.CommentsThreaded.Add(thread);
        }
    }
}
