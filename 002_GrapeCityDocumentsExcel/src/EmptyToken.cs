#nullable disable
namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Token for an argument left empty in a formula; it has no state, so Clone just makes a new
  /// instance.
  /// </summary>
  internal class EmptyToken : FormulaToken
  {
    public EmptyToken()
      : base(0, 0)
    {
      this.ValueType = ValueTypes.Value;
    }

    public override FormulaToken Clone() => (FormulaToken) new EmptyToken();

    /// <summary>An empty argument writes no text of its own, so "F(1,,2)" keeps its empty slot.</summary>
    public override void Write(FormulaWriter writer, ParsedFormula formula) => this.WriteArrayRows(writer, formula);
  }
}
