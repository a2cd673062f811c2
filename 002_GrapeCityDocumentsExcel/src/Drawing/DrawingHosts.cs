using System.Collections.Generic;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A sheet that holds drawings (Worksheet, Worksheet2, WorksheetImpl, Chart2): what its shapes,
    /// charts and pictures read from it - the workbook, the theme's colours and fonts, the shape
    /// lists, formulas of links evaluated on it, and positions of rows and columns in screen units.
    /// </summary>
    internal interface IDrawingHost
    {
        string Name { get; }

        IWorkbook2 Workbook { get; }

        ICoreHost aaj { get; }

        /// <summary>
        /// The shape names already handed out while the sheet is written (Shape2.MakeUniqueName adds
        /// each one it returns; the sheet's writer lets them go when the sheet is written).
        /// </summary>
        HashSet<string> aak { get; }

        eyo po { get; }

        ShapeCollection Shapes { get; }

        ShapeCollection BackgroundPictures { get; }

        IShapeAdapter ShapeAdapter { get; }

        IControlShapeSheet ControlSheet { get; }

        IItemSource ItemSource { get; set; }

        IDrawingObject DrawingObject { get; }

        /// <summary>The control part of the sheet (a ShapeControlSyncer).</summary>
        object ControlHost { get; }

        /// <summary>The sheet's own holder of bound controls (a SheetHost).</summary>
        object aao { get; }

        /// <summary>The sheet as an image exporter.</summary>
        object bp { get; }

        ColorValue GetThemeColor(ThemeColor2 themeColor);

        ColorValue agy(ThemeColor2 color);

        string GetThemeFont(ThemeFont themeFont);

        string GetThemeFontName(ThemeFont font);

        string agz(ThemeFont font);

        ThemeSchemeInfo GetThemeScheme();

        IApplicationService aha();

        NumberFormatProvider GetNumberCache();

        object Evaluate(string formula, bool rowRelative = true);

        /// <summary>The sheet a reference of a series or link points at.</summary>
        IDrawingHost ahk(CellReference reference);

        /// <summary>Whether a row (isRow) or a column is hidden.</summary>
        bool IsHiddenAt(int index, bool isRow);

        /// <summary>The sheet's cells as its drawings read them (Range[row, column]).</summary>
        IDrawingRangeProvider Range { get; }

        /// <summary>A cell's text as the sheet shows it (formatted) or its value as text.</summary>
        string GetCellText(int row, int column, bool formatted);

        /// <summary>The height of count rows from row on, as the PDF measures them (hidden rows 0 when considered).</summary>
        double GetRowSum(int row, int count, bool considerFilteredRowsAndUserHidden = true);

        /// <summary>The width of count columns from column on, in target's units (hidden columns 0 when considered).</summary>
        double GetColumnWidthInUnits(RenderTarget target, int column, int count, bool considerFilteredRowsAndUserHidden = true);

        /// <summary>The format of a cell.</summary>
        CellFormat4 ahm(int row, int column);

        /// <summary>Parses the formula of a link (at row, column; R1C1 or A1; local names or not).</summary>
        FormulaLink aho(string formula, int row, int column, bool r1c1, bool local);

        /// <summary>Lets go of a link parsed by aho.</summary>
        void ahp(FormulaLink link);

        /// <summary>The text of a parsed formula.</summary>
        string ahq(FormulaBase formula, int row, int column, bool? explicitSheetName, bool local);

        /// <summary>The column at a distance from the sheet's left, and the offset in it.</summary>
        int ahw(double position, RenderTarget kind, out double offset);

        /// <summary>The row at a distance from the sheet's top, and the offset in it.</summary>
        int ahx(double position, RenderTarget kind, out double offset);

        /// <summary>The size of count rows or columns from index on.</summary>
        double avf(RenderTarget kind, int index, int count = 1);

        /// <summary>The value of a cell (formatted or not, evaluated or not).</summary>
        object iv(int row, int column, bool formatted, bool evaluate);

        /// <summary>Evaluates a formula as at a cell.</summary>
        object sp(string formula, int row, int column, bool r1c1, bool array);

        /// <summary>
        /// The rows (isRow) or columns a filter hides on the sheet, as runs of indexes (the sheet's
        /// filtered set of its rows or columns, ay); none on a host that is no sheet.
        /// </summary>
        FilterRangeCollection aht(bool isRow)
        {
            FilterRangeCollection ranges = new FilterRangeCollection();
            if (this is Worksheet3 sheet)
            {
                foreach (IndexSpan span in (isRow ? sheet.Rows : sheet.Columns).ay)
                {
                    ranges.p(span.Start, span.Length);
                }
            }
            return ranges;
        }

        /// <summary>
        /// The cells a structured reference names (a table's area between two of its columns), as
        /// the workbook's reference resolver gives them (IWorkbookModel2.Resolve), with its first
        /// row and column.
        /// </summary>
        CellReference xz(string tableName, TableArea area, string firstColumn, string lastColumn, out int row, out int column)
        {
            return this.Workbook.Protection.Resolve(tableName, area, firstColumn, lastColumn, out row, out column);
        }

        /// <summary>
        /// The format the cells of the areas share (the sheet's GetRangesStyleInfo); on a host that
        /// is no sheet, the format of the first area's first cell.
        /// </summary>
        CellFormat4 agb(List<RenderArea> areas)
        {
            if (this is IWorksheet2 sheet)
            {
                List<CellRange5> ranges = new List<CellRange5>();
                foreach (RenderArea area in areas)
                {
                    ranges.Add(new CellRange5(area.Row, area.Column, area.RowCount, area.ColumnCount));
                }
                return sheet.GetRangesStyleInfo(ranges);
            }
            return areas.Count > 0 ? this.ahm(areas[0].Row, areas[0].Column) : null;
        }

        /// <summary>
        /// The pivot table index map of a copy (the sheet's ColumnIndexMap, IDrawingAnchor.aag): the
        /// slicers copied with a shape map their caches' pivot tables through it, and Shape2.Duplicate
        /// clears it before and after, as the sheet's range copy does; a host that is no sheet has none.
        /// </summary>
        Dictionary<int, int> aan => (this as IDrawingAnchor)?.aag;

        /// <summary>
        /// Whether the host is a chart, whose absolutely placed shapes are its user shapes (absSizeAnchor)
        /// and are written back so (Shape2.IsTextBoxShape); a sheet is none (Chart2 answers true).
        /// </summary>
        bool zi => false;

        /// <summary>The sheet's hyperlinks (IWorksheet2.Names), where a shape registers its hyperlink record (Shape2.Tag).</summary>
        IHyperlinks2 py => this is IWorksheet2 sheet ? sheet.Names : (this as IWorksheetDrawing)?.Names;
    }

    /// <summary>
    /// What a shape reads from the thing that holds it (the sheet or the group around it): theme
    /// colours and fonts resolved, and the theme's stream.
    /// </summary>
    /// <remarks>
    /// Version A's sheet (Worksheet.9.cs, kept out) names the same answers Category, GetColor,
    /// GetThemeFontName and GetStreamProvider; no version-B file reads them through this interface,
    /// and Shape2 gives them as ObjectKind, ResolveColor, ResolveThemeFont and ResolveTheme.
    /// </remarks>
    internal interface IDrawingHost2
    {
        ColorValue ResolveColor(ThemeColor2 color);

        string ResolveThemeFont(ThemeFont font);

        IStreamProvider ResolveTheme();
    }

    /// <summary>
    /// A sheet as its shapes are anchored to it: its shape lists and layout, its comments and
    /// threaded comments, the legacy VML drawings and the parts that hold them. It is a drawing
    /// host with more (Worksheet2 is both): the shapes are made on IDrawingHost (Shape2's
    /// constructors and copies) while the shape list and the comment shapes hold the sheet as
    /// IDrawingAnchor, so an anchor sheet passes as a host wherever a shape is made on it.
    /// </summary>
    internal interface IDrawingAnchor : IDrawingHost
    {
        new string Name { get; }

        /// <summary>The workbook as the shapes' comments and slicers reach it (IDrawingWorkbook).</summary>
        new IDrawingWorkbook Workbook { get; }

        IWorkbook2 Book { get; }

        bool IsChartSheet { get; }

        new ShapeCollection Shapes { get; }

        new ShapeCollection BackgroundPictures { get; }

        DrawingLayout Layout { get; }

        VmlDrawingDocument VmlDrawing { get; }

        VmlDrawingDocument LegacyVmlDrawing { get; }

        ILegacyCommentList Comments { get; }

        IEnumerable<GrapeCity.Documents.Excel.CommentThread> CommentsThreaded { get; }

        IDrawingCommentHost pq { get; }

        IDrawingExtents Extents { get; }

        /// <summary>The sheet's legacy drawing and form control store (Extents) as the shape locator reaches it.</summary>
        IDrawingExtents aah => this.Extents;

        IDrawingViewState ViewState { get; set; }

        IShapeOwner Outlines { get; }

        ISlicerOwner Merges { get; }

        /// <summary>The holder of the sheet's slicer and timeline shapes as the slicer shapes name it (Merges).</summary>
        ISlicerOwner lf => this.Merges;

        IThreadedCommentHost Sparklines { get; }

        OleObjectList aai { get; }

        void AddThreadedComment(GrapeCity.Documents.Excel.CommentThread thread);

        /// <summary>The holder of the sheet's slicers (Outlines, a ShapeHolder) as the slicer shapes name it: qa its slicers as items.</summary>
        ISlicerShapeOwner le => (ISlicerShapeOwner)this.Outlines;

        /// <summary>The workbook (Book) as the slicer shapes copy caches into it: its sheets, calc engine and names.</summary>
        IWorkbook2 aac => this.Book;

        /// <summary>The workbook's context (Book.kh): its style sheet, whose table style table maps a slicer's style into another workbook.</summary>
        WorkbookContext aae => this.Book.kh;

        /// <summary>The slicer cache names already copied in a copy to another workbook (the workbook's NameRemap): source name to target name.</summary>
        Dictionary<string, string> aaf => this.Workbook.kf.NameRemap;

        /// <summary>The pivot table index map of a sheet copy (the sheet's ColumnIndexMap): a slicer cache's source index to its copy's.</summary>
        Dictionary<int, int> aag { get; }

        /// <summary>The next name after a shape name that another sheet's shape has (Worksheet2.IncrementName: "Slicer 1" to "Slicer 2").</summary>
        string aus(string name);

        CellFormat4 ahd(int row, int column);

        CellRange5 ToCellRange(LayoutRect rect, RenderTarget target);
    }

    /// <summary>A drawing object of a sheet as the public API sees it: its cells and name.</summary>
    public interface IDrawingObject
    {
        IRange TopLeftCell { get; }

        IRange BottomRightCell { get; }

        string Name { get; set; }

        IShapeRange ShapeRange { get; }
    }

    /// <summary>The shapes a form control is drawn by.</summary>
    public interface IShapeRange
    {
    }

    /// <summary>A shape of a sheet as the public API sees it.</summary>
    public interface IShape
    {
        string Name { get; set; }

        ShapeType Type { get; }

        bool Locked { get; set; }

        Placement Placement { get; set; }

        /// <summary>The distance from the sheet's left edge to the shape's, in points.</summary>
        double Left { get; set; }

        /// <summary>The distance from the sheet's top edge to the shape's, in points.</summary>
        double Top { get; set; }

        /// <summary>The shape's width in points.</summary>
        double Width { get; set; }

        /// <summary>The shape's height in points.</summary>
        double Height { get; set; }

        int ZOrderPosition { get; }

        IControl Control { get; }

        IFillFormat Fill { get; }

        ILineFormat Line { get; }

        IPictureFormat PictureFormat { get; }

        ITextFrame TextFrame { get; }

        /// <summary>The shapes of a group, in order (a shape that is no group has none: reading them throws).</summary>
        IGroupShapes GroupItems { get; }

        void ZOrder(ZOrderType type);

        void Delete();
    }

    /// <summary>The shapes of a group shape as the public API sees them: how many, and each by position.</summary>
    public interface IGroupShapes : IEnumerable<IShape>
    {
        int Count { get; }

        IShape this[int index] { get; }
    }

    /// <summary>Where a shape moves in the z order of its sheet.</summary>
    public enum ZOrderType
    {
        BringToFront,
        SendToBack,
        BringForward,
        SendBackward
    }

    /// <summary>The sheet's list of drawing events (ImportReport).</summary>
    internal interface IShapeAdapter
    {
    }

    /// <summary>The sheet's form controls as their shapes see them (ShapeControlSyncer).</summary>
    internal interface IControlShapeSheet
    {
    }

    /// <summary>The relations a sheet's drawings are stored through (RelationCollection).</summary>
    internal interface IItemSource : IEnumerable<RelationPart>
    {
    }

    /// <summary>A sheet's legacy comments as drawings (CommentSheet).</summary>
    internal interface IDrawingCommentHost
    {
    }

    /// <summary>The extents of a sheet's drawing part.</summary>
    internal interface IDrawingExtents
    {
    }

    /// <summary>The view state of a sheet's drawings (SheetViewState).</summary>
    internal interface IDrawingViewState
    {
    }

    /// <summary>The holder of a sheet's slicers (ShapeHolder); another version names the list qa.</summary>
    internal interface IShapeOwner
    {
        SlicerList Slicers { get; }

        SlicerList qa => this.Slicers;
    }

    /// <summary>The thing a shape stands in (Shape2 as a group's container).</summary>
    internal interface IContainer
    {
    }

    /// <summary>A cell as a shape's corner sees it.</summary>
    internal interface IDrawingRange
    {
        /// <summary>The cell's column.</summary>
        int aac { get; }

        /// <summary>The cell's row.</summary>
        int aad { get; }

        /// <summary>The cell's entire row.</summary>
        IDrawingRange zy { get; }

        /// <summary>The cell's entire column.</summary>
        IDrawingRange zz { get; }

        /// <summary>Whether the range is hidden (an entire row or column: it is hidden; a cell: its row or column is).</summary>
        bool aaf { get; }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>A list of shapes kept by a slicer or a sheet (ShapeList, Slicer2).</summary>
    internal interface IShapeContainer
    {
        int Count { get; }
    }
}
