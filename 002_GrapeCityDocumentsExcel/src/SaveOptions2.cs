/*
 * Holds three boolean switches, ShowValues, ShowFormats and ShowNames, stored in calculateFormula,
 * createSubfolder and exportInlineImages; all start false and nothing is validated.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class SaveOptions2
  {
    private bool calculateFormula;
    private bool createSubfolder;
    private bool exportInlineImages;

    public bool ShowValues
    {
      get => this.calculateFormula;
      set => this.calculateFormula = value;
    }

    public bool ShowFormats
    {
      get => this.createSubfolder;
      set => this.createSubfolder = value;
    }

    public bool ShowNames
    {
      get => this.exportInlineImages;
      set => this.exportInlineImages = value;
    }
  }
}
