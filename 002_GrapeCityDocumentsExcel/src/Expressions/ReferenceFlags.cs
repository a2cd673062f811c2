using System;

namespace GrapeCity.Documents.Excel.Expressions
{
    /// <summary>
    /// The references types of a cell.
    /// <para>
    /// 1. Cell references, e.g. A1, the result type is CellReference = None | Row | Column.
    /// </para>
    /// <para>
    /// 2. Relative cell references & absolute cell references, e.g. $A$1, 
    /// the result type is CellReference = None | Row | Column | (RowIsRelative | ColumnIsRelative),
    /// all relative cell references are considered absolute in GdWorkbookExpressionSolver because 
    /// there is no formula associated. 
    /// </para> 
    /// <para>
    /// 3. An open range is a mix of absolute and relative references, for example, $A1:C$1 will result:<br/>
    /// result type = Range | CellReference | Row | Column | (FirstRow, LastRow, FirstColumn & LastColumn are relative)
    /// </para> 
    /// </summary>
    [Flags]
    internal enum ReferenceFlags : byte
    {
        /// <summary>
        /// Backed by byte, and all eight bits are used, up to Error at 128. Example: relative A1 is
        /// Row|Column|RowIsRelative|ColumnIsRelative = 1|2|4|8 = 15, while $A$1 is only Row|Column
        /// = 3.
        /// </summary>
        None                    =0,
        Row                     =1,
        Column                  =1<<1,

        /// <summary>
        /// A relative row sets this bit on top of Row; example: A$1 gives 1|2|8 = 11, while $A1
        /// gives 1|2|4 = 7.
        /// </summary>
        RowIsRelative           =1<<2, // result type = CellReference | Row | RowIsRelative
        ColumnIsRelative        =1<<3, // result type = CellReference | Column | ColumnIsRelative

        LastRowIsRelative       =1<<4, // result type = CellReference | Row | Column | RowIsRelative | LastRowIsRelative
        LastColumnIsRelative    =1<<5, // result type = CellReference | Row | Column | ColumnIsRelative | LastColumnIsRelative

        Range                   =1<<6, // result type = (Range | CellReference | Row | Column) | (aboveFlags...) 

        /// <summary>
        /// This is the top bit of the byte, so no further flag fits without widening the underlying
        /// type.
        /// </summary>
        Error                    =1<<7, // result type = None | (Row | Column) | Error, error occurs if the row and column number is exceeded the worksheet's limit 
    }
}
