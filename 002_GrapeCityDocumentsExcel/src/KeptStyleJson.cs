using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's cell format store as the JSON sheet reader and writer use it (SheetSerializer.FilterConditionsAndCellData.cs
    /// keeps, SheetSerializer.SheetDataWriting.cs writes back): the cells' style JSON kept as the sheet JSON gave it
    /// (read raw, not parsed, while the reader keeps styles aside), written back as it came for
    /// those cells; null when none was kept.
    /// </summary>
    internal partial interface IWorksheetOperations
    {
        RangeMap<string> tu
        {
            get
            {
                StrongBox<RangeMap<string>> box;
                return KeptStyleJson.Stores.TryGetValue(this, out box) ? box.Value : null;
            }
            set
            {
                KeptStyleJson.Stores.AddOrUpdate(this, new StrongBox<RangeMap<string>>(value));
            }
        }
    }

    /// <summary>The kept style JSON of each format store (IWorksheetOperations.tu), living as long as its store.</summary>
    internal static class KeptStyleJson
    {
        internal static readonly ConditionalWeakTable<IWorksheetOperations, StrongBox<RangeMap<string>>> Stores = new ConditionalWeakTable<IWorksheetOperations, StrongBox<RangeMap<string>>>();
    }
}
