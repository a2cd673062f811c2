/*
 * Collects the settings for exporting a workbook to HTML: text values, an encoding, a CSS export
 * mode, a dictionary of per-attribute strings, a link target kind and a set of boolean switches.
 * Apart from ExternalCss, which is derived from the CSS mode, every property simply reads and
 * writes one private field. Defaults are UTF-8, "workbook" as SheetName, styles included and an
 * empty attribute dictionary.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  using System.Collections.Generic;
  using System.Text;

  internal class HtmlExportOptions
  {
    private bool pageBreaksAsPageBottom;
    private string targetName = "workbook";
    private string sheetName;
    private string styleName;
    private Encoding encoding = Encoding.UTF8;
    private bool enableCellStyle = true;
    private bool exportGridLines;
    private bool exportRowColumnHeaders;
    private bool preserveZeroHeight;
    private bool preserveUnusedCells;
    private CssExportType cssExportType;
    private bool exportHiddenRowColumn;
    /// <summary>
    /// Created empty for each instance, but the CellAttributes setter can replace it with any
    /// dictionary, including null.
    /// </summary>
    private Dictionary<CellAttribute, string> attributes = new Dictionary<CellAttribute, string>();
    private bool exportCssClasses;
    private bool hideBorderEdge;
    private HyperLinkTargetType hyperLinkTargetType;
    private string autoIndent;
    private string colWidthSuffix;
    private bool exportInlineStrings;
    private string spanCellStyle;
    private string spanCellSuffix;
    private bool useCssBorder;

    /// <summary>
    /// ExternalCss has no field of its own and is a view over cssExportType. Reading it tests for
    /// External, and setting it to true forces External. Setting it to false turns External into
    /// Internal but leaves any other mode unchanged, so after CssExportMode is set to a mode other
    /// than External, ExternalCss = false keeps that mode.
    /// </summary>
    public bool ExternalCss
    {
      get => this.cssExportType == CssExportType.External;
      set
      {
        if (value)
          this.cssExportType = CssExportType.External;
        else if (this.cssExportType == CssExportType.External)
          this.cssExportType = CssExportType.Internal;
      }
    }

    public CssExportType CssExportMode
    {
      get => this.cssExportType;
      set => this.cssExportType = value;
    }

    public Dictionary<CellAttribute, string> CellAttributes
    {
      get => this.attributes;
      set => this.attributes = value;
    }

    /// <summary>
    /// ShowGridlines, IncludeImages, IncludeComments, IncludeHidden and IncludeFormulas store into
    /// pageBreaksAsPageBottom, exportGridLines, exportRowColumnHeaders, preserveZeroHeight and
    /// preserveUnusedCells, all starting false.
    /// </summary>
    public bool ShowGridlines
    {
      get => this.pageBreaksAsPageBottom;
      set => this.pageBreaksAsPageBottom = value;
    }

    /// <summary>
    /// SheetName is the only string property here with a non-null default. Header, Footer,
    /// ImagePath, ImageFolder, ClassPrefix and Stylesheet start null.
    /// </summary>
    public string SheetName
    {
      get => this.targetName;
      set => this.targetName = value;
    }

    public string Header
    {
      get => this.sheetName;
      set => this.sheetName = value;
    }

    public string Footer
    {
      get => this.styleName;
      set => this.styleName = value;
    }

    public Encoding Encoding
    {
      get => this.encoding;
      set => this.encoding = value;
    }

    public bool IncludeStyles
    {
      get => this.enableCellStyle;
      set => this.enableCellStyle = value;
    }

    public bool IncludeImages
    {
      get => this.exportGridLines;
      set => this.exportGridLines = value;
    }

    public bool IncludeComments
    {
      get => this.exportRowColumnHeaders;
      set => this.exportRowColumnHeaders = value;
    }

    public bool IncludeHidden
    {
      get => this.preserveZeroHeight;
      set => this.preserveZeroHeight = value;
    }

    public bool IncludeFormulas
    {
      get => this.preserveUnusedCells;
      set => this.preserveUnusedCells = value;
    }

    public bool Responsive
    {
      get => this.exportHiddenRowColumn;
      set => this.exportHiddenRowColumn = value;
    }

    public bool Minify
    {
      get => this.exportCssClasses;
      set => this.exportCssClasses = value;
    }

    public bool Compact
    {
      get => this.hideBorderEdge;
      set => this.hideBorderEdge = value;
    }

    public HyperLinkTargetType LinkTarget
    {
      get => this.hyperLinkTargetType;
      set => this.hyperLinkTargetType = value;
    }

    public string ImagePath
    {
      get => this.autoIndent;
      set => this.autoIndent = value;
    }

    public string ImageFolder
    {
      get => this.colWidthSuffix;
      set => this.colWidthSuffix = value;
    }

    public bool EmbedImages
    {
      get => this.exportInlineStrings;
      set => this.exportInlineStrings = value;
    }

    public string ClassPrefix
    {
      get => this.spanCellStyle;
      set => this.spanCellStyle = value;
    }

    public string Stylesheet
    {
      get => this.spanCellSuffix;
      set => this.spanCellSuffix = value;
    }

    public bool ShowSummary
    {
      get => this.useCssBorder;
      set => this.useCssBorder = value;
    }
  }
}
