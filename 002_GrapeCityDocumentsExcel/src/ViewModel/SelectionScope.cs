/*
 * Selection flags Self (1) and Child (2), so Self | Child is 3.
 */
using System;

namespace GrapeCity.Documents.Excel.ViewModel
{
    [Flags]
    internal enum SelectionScope
    {
        None    =0,
        Self    =1,
        Child   =1<<1,
    }
}
