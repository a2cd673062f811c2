using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The references types of a cell.
    /// <para>
    /// 1. Cell references, e.g. A1, the result type is CellReference = None | Row | Column.
    /// </para>
    /// <para>
    /// 2. Relative cell references &amp; absolute cell references, e.g. $A$1, 
    /// the result type is CellReference = None | Row | Column | (RowIsRelative | ColumnIsRelative),
    /// all relative cell references are considered absolute in GdWorkbookExpressionSolver because 
    /// there is no formula associated. 
    /// </para> 
    /// <para>
    /// 3. An open range is a mix of absolute and relative references, for example, $A1:C$1 will result:<br/>
    /// result type = Range | CellReference | Row | Column | (FirstRow, LastRow, FirstColumn &amp; LastColumn are relative)
    /// </para> 
    /// </summary>
    [Flags]
    internal enum CellRangeFlags : byte
    {
        /// <summary>
        /// Backed by byte with the same bits as ReferenceFlags, written in decimal. Example:
        /// relative A1 is 1|2|4|8 = 15, and $A$1 is 1|2 = 3.
        /// </summary>
        Empty                   =0,

        Row                     =1,
        Column                  =2,

        /// <summary>
        /// A relative row sets this bit on top of Row; example: $A1 gives 1|2|4 = 7.
        /// </summary>
        RowIsRelative           =4, // result type = CellReference | Row | RowIsRelative
        ColumnIsRelative        =8, // result type = CellReference | Column | ColumnIsRelative

        LastRowIsRelative       =16, // result type = CellReference | Row | Column | RowIsRelative | LastRowIsRelative
        LastColumnIsRelative    =32, // result type = CellReference | Row | Column | ColumnIsRelative | LastColumnIsRelative

        Range                   =64, // result type = (Range | CellReference | Row | Column) | (aboveFlags...) 

        /// <summary>
        /// This is the top bit of the byte, so no further flag fits without widening the underlying
        /// type.
        /// </summary>
        Error                   =128, // result type = None | (Row | Column) | Error, error occurs if the row and column number is exceeded the worksheet's limit 
    }
}
