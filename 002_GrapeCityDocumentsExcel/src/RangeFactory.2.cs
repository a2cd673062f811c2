/*
 * Static helpers that build IRange objects for a worksheet, each returning a new RangeImpl from a
 * rectangular block, a set of cell ranges, one range or a structured reference string.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class RangeFactory
    { private RangeFactory() { }

        public static IRange CreateBlock(WorksheetImpl worksheet, int r, int c, int rowCount, int colCount, bool referToDisplayText = false)
	    {
            return new RangeImpl(worksheet, r, c, rowCount, colCount, referToDisplayText);
	    }

        public static IRange CreateFromItems(WorksheetImpl worksheet, IEnumerable<CellRange5> ranges, SelectionScope type = SelectionScope.Cell)
        {
            return new RangeImpl(worksheet, ranges, type);
        }

        /// <summary>
        /// Wraps the single range in a one-element list so it goes through the same multi-range
        /// constructor as CreateFromItems.
        /// </summary>
        public static IRange CreateFromItem(WorksheetImpl worksheet, CellRange5 range, SelectionScope type = SelectionScope.Cell)
        {
            return CreateFromItems(worksheet, new List<CellRange5> { range }, type);
        }

        public static IRange CreateFromName(WorksheetImpl worksheet, string structuredReference)
        {
            return new RangeImpl(worksheet, structuredReference);
        }
    }

}
