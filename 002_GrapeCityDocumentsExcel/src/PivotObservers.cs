using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A subscriber of a pivot table model: told before and after the model resets its layout,
    /// and of the ranges (on the named sheet) the new layout wrote.
    /// </summary>
    internal interface PivotNotifier
    {
        void OnBeforeReset();

        void OnAfterReset();

        /// <summary>The table's data area on <paramref name="sheetName"/> changed to <paramref name="ranges"/>.</summary>
        void afc(string sheetName, List<CellRange> ranges);
    }

    /// <summary>
    /// An observer of a pivot table model, held weakly and told when the pivot table changed.
    /// </summary>
    internal interface IPivotObserver
    {
        void OnPivotChanged();
    }
}
