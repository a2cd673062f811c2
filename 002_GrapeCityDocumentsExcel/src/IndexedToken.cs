#nullable disable
namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Formula token that carries only an integer index; its value type is fixed to Value.
  /// </summary>
  internal class IndexedToken : FormulaToken
  {
    public int Index;
    private bool flag;

    public bool Flag
    {
      get => this.flag;
      set => this.flag = value;
    }

    public IndexedToken(int index)
      : base(0, 0)
    {
      this.Index = index;
      this.ValueType = ValueTypes.Value;
    }

    /// <summary>
    /// The clone keeps Index but not Flag, so a cloned token always starts with Flag false.
    /// </summary>
    public override FormulaToken Clone() => (FormulaToken) new IndexedToken(this.Index);

    /// <summary>
    /// The token stands in a compiled formula's tree for the Index-th name entry of its snapshot;
    /// that tree is evaluated, never written back as text (the formula's text comes from its parsed
    /// tree), so the token writes the entry slot it stands for.
    /// </summary>
    public override void Write(FormulaWriter writer, ParsedFormula formula) => writer.Append("#" + this.Index.ToString(System.Globalization.CultureInfo.InvariantCulture));
  }
}
