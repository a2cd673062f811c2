/*
 * Reads each value live through the br call on the store's sheet, passing index a and the store's
 * StoreIndex; nothing is cached here.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class FormulaResultArray : ValueArrayBase
  {
    private CellValueStore store;

    public FormulaResultArray(CellValueStore a, int b, int c)
      : base(b, c)
    {
      this.store = a;
    }

    internal void Attach(WorksheetCore a)
    {
    }

    public override object GetValue(int a) => this.store.Sheet.br(a, this.store.StoreIndex);
  }
}
