/*
 * Holds nine boolean view switches, each stored in one private field. Clone returns a
 * MemberwiseClone, which is a fully independent copy because every field is a bool.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class ViewOptions2
  {
    private bool exportConditionalStyle;
    private bool enableStyleOverride;
    private bool fileOnSingleSheet;
    private bool hTMLNaming;
    private bool exportHiddenContent = true;

    public bool ShowGrid
    {
      get => this.exportConditionalStyle;
      set => this.exportConditionalStyle = value;
    }

    public bool ShowHeaders
    {
      get => this.enableStyleOverride;
      set => this.enableStyleOverride = value;
    }

    public bool ShowFormulas
    {
      get => this.fileOnSingleSheet;
      set => this.fileOnSingleSheet = value;
    }

    public bool ShowComments
    {
      get => this.hTMLNaming;
      set => this.hTMLNaming = value;
    }

    /// <summary>
    /// ShowRuler, ShowZoom and ShowFooter default to true through exportHiddenContent,
    /// exportCssClasses and externalCss; the other six start false. The last four backing fields
    /// are declared after Clone.
    /// </summary>
    public bool ShowRuler
    {
      get => this.exportHiddenContent;
      set => this.exportHiddenContent = value;
    }

    public bool ShowZoom
    {
      get => this.exportCssClasses;
      set => this.exportCssClasses = value;
    }

    public bool ShowStatus
    {
      get => this.createSubfolder;
      set => this.createSubfolder = value;
    }

    public bool ShowFooter
    {
      get => this.externalCss;
      set => this.externalCss = value;
    }

    public bool ShowTabs
    {
      get => this.exportInlineImages;
      set => this.exportInlineImages = value;
    }

    public ViewOptions2 Clone() => (ViewOptions2) this.MemberwiseClone();

    private bool exportCssClasses = true;
    private bool createSubfolder;
    private bool externalCss = true;
    private bool exportInlineImages;
  }
}
