using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's answers to its slicer shapes when they are copied (IDrawingAnchor): the pivot
    /// table index map the sheet copy fills (ColumnIndexMap) and the next shape name after one
    /// that is taken (IncrementName).
    /// </summary>
    internal partial class Worksheet2
    {
        Dictionary<int, int> Drawing.IDrawingAnchor.aag => this.ColumnIndexMap;

        string Drawing.IDrawingAnchor.aus(string name) => this.IncrementName(name);
    }
}
