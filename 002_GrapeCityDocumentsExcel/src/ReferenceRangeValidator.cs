/*
 * Checks a sequence of cell references for consistency and writes the first problem into
 * busyError, but only while it is still None. A reference with a LastSheetName gives Name. A
 * SheetIndex or SheetName that differs from the first one recorded gives Value. Once busyError
 * holds any error it is never overwritten.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal static class ReferenceRangeValidator
    {
        internal static void ValidateReferenceRange(IEnumerable<CellReference> enumerable, ref CalcError busyError)
        {
            int rowOrCol = -1;
            string sheetName = null;
            foreach (CellReference item in enumerable)
            {
                if (item.LastSheetName != null && busyError == CalcError.None)
                {
                    busyError = CalcError.Name;
                    break;
                }

                // Starting at -1 lets the first reference's SheetIndex become the baseline that
                // later references must match.
                if (rowOrCol < 0)
                {
                    rowOrCol = item.SheetIndex;
                }
                else
                {
                    if (item.SheetIndex != rowOrCol && busyError == CalcError.None)
                    {
                        busyError = CalcError.Value;
                        break;
                    }
                }

                // A null SheetName leaves the baseline unset, so the next reference supplies it
                // instead.
                if (sheetName == null)
                {
                    sheetName = item.SheetName;
                }
                else
                {
                    if (item.SheetName != sheetName && busyError == CalcError.None)
                    {
                        busyError = CalcError.Value;
                        break;
                    }
                }
            }
        }
    }
}
