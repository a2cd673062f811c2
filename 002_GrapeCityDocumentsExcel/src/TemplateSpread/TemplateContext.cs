/*
 * Holds the workbook being processed and one TemplateRegion for each worksheet, along with style
 * and layout collections and the AllowMerge flag. The constructor starts with an empty region
 * collection. Initialize replaces the workbook, drops the old regions, and then adds and binds a
 * region named after each worksheet.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class TemplateContext
  {
    private StyleSheet styleSet = new StyleSheet();
    private AxisDataCollection layoutOptions = new AxisDataCollection();
    private TemplateRegionCollection regions;
    private SpreadsheetDocument workbook;
    private bool allowMerge;

    public StringTable SheetSettings => this.Workbook.FormulaContext;

    /// <summary>
    /// Throws NullReferenceException when the workbook's CellMap is not a FeatureBuilder, because
    /// the as cast then yields null.
    /// </summary>
    public TemplateRunState DataSource => (this.Workbook.CellMap as FeatureBuilder).ap;

    public StyleSheet StyleSet
    {
      get => this.styleSet;
      set => this.styleSet = value;
    }

    public AxisDataCollection LayoutOptions
    {
      get => this.layoutOptions;
      set => this.layoutOptions = value;
    }

    public TemplateRegionCollection Regions
    {
      get => this.regions;
      private set => this.regions = value;
    }

    public SpreadsheetDocument Workbook
    {
      get => this.workbook;
      private set => this.workbook = value;
    }

    public bool AllowMerge
    {
      get => this.allowMerge;
      set => this.allowMerge = value;
    }

    /// <summary>
    /// The width of a character of the workbook's default font in points (its widest digit), which
    /// widths given in characters are multiplied by.
    /// </summary>
    public double Measure() => this.Workbook.MeasureWidth(RenderTarget.Pdf);

    public TemplateContext(SpreadsheetDocument workbook, bool allowMerge)
    {
      this.Workbook = workbook;
      this.Regions = new TemplateRegionCollection(this);
      this.AllowMerge = allowMerge;
    }

    public void Initialize(SpreadsheetDocument workbook)
    {
      this.Workbook = workbook;
      this.Regions.ClearRegions();
      // Sheet names become dictionary keys in the collection, so two sheets with the same name
      // make Add throw.
      foreach (Worksheet2 sheet in workbook.Worksheets2)
        this.Regions.Add(sheet.Name).BindSheet(sheet);
    }
  }
}
