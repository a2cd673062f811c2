using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's set of shape names handed out while it is written (IDrawingHost.aak): the
    /// shape and picture writers make each name unique against it (Shape2.MakeUniqueName), and
    /// the sheet writer lets it go when the sheet is written (ResetPendingNames).
    /// </summary>
    internal partial class Worksheet2
    {
        HashSet<string> Drawing.IDrawingHost.aak => this.PendingNameSet;
    }
}
