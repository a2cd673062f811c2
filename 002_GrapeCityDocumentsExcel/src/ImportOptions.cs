/*
 * Wraps an ImportFlags value plus a prefix string and three booleans, and turns the flags into one
 * yes-or-no question per category. Each Includes property answers true when the flags equal
 * NoFlag, so an empty selection means everything is included. Otherwise it answers true only when
 * all bits of that category's flag are set.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class ImportOptions
  {
    private ImportFlags importSelect;
    private bool calcOnLoad;
    private string saveUrl;
    private bool restoreImportFlags;

    public string Prefix
    {
      get => this.saveUrl;
      set => this.saveUrl = value;
    }

    public ImportFlags Flags
    {
      get => this.importSelect;
      set => this.importSelect = value;
    }

    public bool KeepSource
    {
      get => this.calcOnLoad;
      set => this.calcOnLoad = value;
    }

    /// <summary>
    /// Merge reads and writes isWpsXls, declared at the end of the class and defaulting to true.
    /// KeepSource and Overwrite start false.
    /// </summary>
    public bool Merge
    {
      get => this.isWpsXls;
      set => this.isWpsXls = value;
    }

    public bool Overwrite
    {
      get => this.restoreImportFlags;
      set => this.restoreImportFlags = value;
    }

    public bool IsNoFlag
    {
      get => this.importSelect == ImportFlags.NoFlag;
    }

    public bool IncludesData
    {
      // With Flags set to ImportFlags.Data, IncludesData is true. With Flags set to NoFlag, this
      // and every other Includes property is true. The full-mask comparison means a multi-bit
      // category flag counts only when none of its bits is missing.
      get => this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.Data) == ImportFlags.Data;
    }

    public bool IncludesFormulas
    {
      get => this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.Formulas) == ImportFlags.Formulas;
    }

    public bool IncludesTable
    {
      get => this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.Table) == ImportFlags.Table;
    }

    public bool IncludesMergeArea
    {
      get
      {
        return this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.MergeArea) == ImportFlags.MergeArea;
      }
    }

    public bool IncludesStyle
    {
      get => this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.Style) == ImportFlags.Style;
    }

    public bool IncludesConditionalFormatting
    {
      get
      {
        return this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.ConditionalFormatting) == ImportFlags.ConditionalFormatting;
      }
    }

    public bool IncludesDataValidation
    {
      get
      {
        return this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.DataValidation) == ImportFlags.DataValidation;
      }
    }

    public bool IncludesPivotTable
    {
      get
      {
        return this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.PivotTable) == ImportFlags.PivotTable;
      }
    }

    public bool IncludesShapes
    {
      get => this.importSelect == ImportFlags.NoFlag || (this.importSelect & ImportFlags.Shapes) == ImportFlags.Shapes;
    }

    private bool isWpsXls = true;
  }
}
