namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The view of one cell's content as a page or an export lays it out (the cell layout's views,
    /// a sheet shown in a cell, a cell type's block of items): the print context it is measured in
    /// (PrintContext: the sheet, the workbook, the text measurer), the page settings, the cell's format
    /// (Format; null for the workbook's default) and its shown text (Text). BuildPage puts the drawing of the
    /// content in ModelContent; Build gives it (the view is built again when it was marked dirty).
    /// </summary>
    internal abstract partial class CellView : ViewModelItem
    {
        /// <summary>The print context the cell is laid out in.</summary>
        public PrintContext PrintContext;

        protected CellView(PrintContext context, PageSettings pageSettings)
        {
            this.PrintContext = context;
            this.PageSettings = pageSettings;
        }

        /// <summary>The page settings the cell is laid out with.</summary>
        public PageSettings PageSettings { get; }

        /// <summary>The cell's format (null: the workbook's default style).</summary>
        public CellFormat4 Format { get; set; }

        /// <summary>The cell's shown text.</summary>
        public string Text { get; set; }

        /// <summary>The text measurer of the print context.</summary>
        public TextMeasurerBase TextMeasurer
        {
            get { return this.PrintContext.Settings.Measurer; }
        }

        /// <summary>Lays out the cell's content into ModelContent.</summary>
        protected abstract void BuildPage();

        /// <summary>The cell's content laid out as a drawing list (built again when it was marked dirty), as a print unit is saved.</summary>
        public RichTextNode GetPageViewModel()
        {
            return this.Build();
        }

        /// <summary>The drawing list a printed page of the view is saved from (GetPageViewModel).</summary>
        public RichTextNode GetSaveObjectPrint() => this.GetPageViewModel();

        /// <summary>The drawing list the view's preview is saved from (GetPageViewModel).</summary>
        public RichTextNode GetSaveObjectPDF() => this.GetPageViewModel();

        /// <summary>The drawing list a header or footer view is saved from as a picture (GetPageViewModel).</summary>
        public RichTextNode GetSaveObjectImage() => this.GetPageViewModel();

        /// <summary>The drawing list a sheet range shown in the view is saved from as a picture (GetPageViewModel).</summary>
        public RichTextNode GetSaveObjectImagesheet() => this.GetPageViewModel();

        protected override void OnUpdate()
        {
            base.OnUpdate();
            this.BuildPage();
        }
    }

    /// <summary>
    /// The view of a cell that shows a value (b): the value as the cell holds it (a number, a text,
    /// rich text runs, a picture in the cell). The kinds of value lay it out their own way.
    /// </summary>
    internal abstract partial class ValueCell : CellView
    {
        /// <summary>The cell's value.</summary>
        public object Value;

        protected ValueCell(PrintContext context, PageSettings pageSettings, object value)
            : base(context, pageSettings)
        {
            this.Value = value;
        }
    }

    /// <summary>
    /// The view of a cell that shows a picture (the value is the picture in the cell): whether the
    /// picture is drawn by the page (a: sized, cropped or made by the cell, as a sparkline is) or
    /// written as the picture's own bytes.
    /// </summary>
    internal abstract class ImageCell : ValueCell
    {
        /// <summary>The picture is drawn by the page rather than copied as its bytes.</summary>
        public bool DrawnByPage;

        protected ImageCell(PrintContext context, PageSettings pageSettings, object value, bool rendered)
            : base(context, pageSettings, value)
        {
            this.DrawnByPage = rendered;
        }

        /// <summary>The drawing list the picture in the cell (a sparkline's among them) is saved from (GetPageViewModel).</summary>
        public RichTextNode GetSaveDataChart() => this.GetPageViewModel();
    }

    /// <summary>
    /// The view of a cell that shows a block of cells of its own (a range of the sheet shown in the
    /// cell), saved as a picture at a higher resolution.
    /// </summary>
    internal abstract class CellBlockView : CellView
    {
        protected CellBlockView(PrintContext context, PageSettings pageSettings)
            : base(context, pageSettings)
        {
        }

        /// <summary>The drawing list the block is saved from at the higher resolution (GetPageViewModel; the saver scales it).</summary>
        public RichTextNode GetSaveObjectImageWithHD() => this.GetPageViewModel();
    }

    /// <summary>The view of a cell that shows a chart, a pivot table or a slicer drawn into the cell.</summary>
    internal abstract class ChartCell : CellView
    {
        protected ChartCell(PrintContext context, PageSettings pageSettings)
            : base(context, pageSettings)
        {
        }

        /// <summary>The drawing list the chart, pivot table or slicer in the cell is saved from (GetPageViewModel).</summary>
        public RichTextNode GetSaveObjectPivotTable_Slicer() => this.GetPageViewModel();
    }
}
