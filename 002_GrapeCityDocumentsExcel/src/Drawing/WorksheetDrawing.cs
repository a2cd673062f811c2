using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A worksheet as its drawing objects reach it (WorksheetImpl implements it): another sheet by
    /// name, the formats and values of its cells, its column widths, its shapes, comments, threaded
    /// comments and hyperlinks, and ranges made from cell blocks.
    /// </summary>
    internal interface IWorksheetDrawing
    {
        IWorkbook Workbook { get; }

        IShapes Shapes { get; }

        LegacyCommentsSheet LegacyComments { get; }

        CommentsSheet Sparklines { get; }

        IHyperlinks2 Names { get; }

        /// <summary>The sheet of the same workbook with the given name, or null.</summary>
        IWorksheetDrawing GetWorksheetByName(string name);

        CellFormat4 GetCellFormat(int row, int column);

        /// <summary>The formats of the cells of a block (first and last rows and columns included).</summary>
        CellFormat4[,] GetRangeFormats(int firstRow, int firstColumn, int lastRow, int lastColumn);

        /// <summary>The format the cells of the blocks share.</summary>
        CellFormat4 GetRangesStyle(IEnumerable<CellRange5> areas);

        object GetCellValue(int row, int column, bool ignoreFormula);

        /// <summary>The width of a column as the screen shows it.</summary>
        double GetColumnWidth(int column);

        /// <summary>The cell blocks of a range.</summary>
        IList<CellRange5> GetAreas(IRange range);

        IRange CreateRange(IEnumerable<CellRange5> areas);

        IRange CreateRange(CellRange5 area);
    }

    /// <summary>The background pictures of a sheet (its watermark-like pictures): how many there are.</summary>
    internal interface IBackgroundPictures
    {
        int Count { get; }
    }
}
