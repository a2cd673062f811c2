/*
 * Resolves the effective formatting of worksheet cells and computes the border and grid lines for
 * a block of cells. Formats are built by layering table styles, condition formats, the cells' own
 * styles, defaults, conditional rule formats and number-format colors. ResolveRangeStyle and
 * ResolveNumberFormats work over whole regions with CellFormatList and RangeMap values, while
 * GetValueOrBlank does the same for one cell; results from EvaluateConditionalStyles or
 * GetNumberFormatCodes are merged in late. The border builders split a block along its row and
 * column spans, get lines per sub-block from GetHorizontalBorder or GetVerticalBorder, drop lines
 * inside merged cells and shift the pieces to block-relative coordinates. The setters at the end
 * create layoutEngine on first use and hand the write to it.
 */
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// 工作表的内部实现。
  /// </summary>
  internal partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, IDrawingAnchor, IDrawingHost, ICalcHost
  {

    /// <summary>
    /// Builds the formats in stages. Table formats and condition formats are each clipped to
    /// ranges, cell styles are resolved with extra steps for cells that also carry table or
    /// condition formatting, and the three layers go into result in the order table, condition,
    /// style. Uncovered cells can then get the default format, conditional rule formats are merged
    /// over with MergeOverwriting, and number-format colors are merged last. Each include flag
    /// skips one stage; tableRanges is only assigned when includeTables is true and otherwise keeps
    /// the caller's value.
    /// </summary>
    public CellFormatList<CellFormat4> ResolveRangeStyle(CalcOperand ranges, ref CellFormatList<CellFormat4> tableRanges,
      bool includeTables = true,
      bool includeConditions = true,
      bool includeCellStyles = true,
      bool includeConditionalStyles = true,
      bool fillDefaults = true,
      bool includeFormatColors = true)
    {
      // The sheet format at index 0 is the base for table and condition cells and the filler for
      // uncovered cells; it is normalized in place before being used as filler.
      var defaultCells = this.Book.GetSheetFormat(0);

      var tableData = new CellFormatList<CellFormat4>();
      CalcOperand tableCells = null;

      if (includeTables)
      {
        var tableFormats = this.Tables.GetStyleFormats(ranges, true);
        // tableRanges is taken from tableFormats before KeepRegion clips it to ranges, so it is
        // not limited to ranges.
        tableRanges = tableFormats.Copy();
        if (tableFormats != null && !tableFormats.IsEmpty)
        {
          tableFormats.KeepRegion(ranges);
          // Checked again because clipping can leave nothing even when GetStyleFormats found
          // formats outside ranges.
          if (!tableFormats.IsEmpty)
          {
            tableCells = tableFormats.GetCells();
            tableData = tableFormats;
          }
        }
      }

      var conditionData = new CellFormatList<CellFormat4>();
      CalcOperand conditionCells = null;
      if (includeConditions)
      {
        var conditionFormats = this.Conditions.GetCellFormat(ranges);
        if (conditionFormats != null && !conditionFormats.IsEmpty)
        {
          conditionFormats.KeepRegion(ranges);
          if (!conditionFormats.IsEmpty)
          {
            conditionCells = conditionFormats.GetCells();
            conditionData = conditionFormats;
          }
        }
      }

      var styleData = new CellFormatList<CellFormat4>();
      if (includeCellStyles)
      {
        // Keys of data are sheet format indexes, as each key is passed to Book.GetSheetFormat
        // below.
        var data = this.Charts.GetRowIndices();
        if (data != null && !data.l)
        {
          data.w();
          data.ag(ranges);
          if (!data.l)
          {
            // Cells with both an own style and table formatting are merged here. Per format key,
            // originData is the cell's own format, insertedData is a default clone carrying the
            // style font, and the table formats for those cells are merged over insertedData with
            // the overwriting flag before being combined with originData.
            if (tableCells != null && !tableCells.j)
            {
              var referStyles = data.au();
              referStyles.ag(tableCells);

              if (!referStyles.l)
              {
                var referData = new CellFormatList<CellFormat4>();
                var referCellsNext = referStyles.av();
                foreach (var c in referStyles.ay())
                {
                  var originData = this.Charts.CloneFormat(this.Book.GetSheetFormat(c.Key));
                  var insertedData = defaultCells.Clone();
                  // A nonzero Indent indexes sr.ud, and that entry's nhf gives both the font taken
                  // from sr.tz and FontIndex; the font flag is set so this font takes part in the
                  // merge.
                  if (originData.Indent != 0)
                  {
                    var entry = this.Book.Events.sr.ud[originData.Indent];
                    insertedData.Font =
                      this.Book.Events.sr.tz[entry.nhf].Clone();
                    insertedData.Font.aqe();
                    insertedData.FontIndex = entry.nhf;
                    insertedData.appliedFlags |= StyleParts.Font;
                  }

                  var clone = tableData.Copy();
                  clone.KeepRegion(c.Value);
                  var combineData = new CellFormatList<CellFormat4>();
                  // insertedData is placed on every table cell of this group first, so
                  // MergeOverwriting layers the table format over a default base instead of
                  // starting from nothing.
                  combineData.SetValue(clone.GetCells(), insertedData);
                  combineData.MergeFrom(clone, MergeOverwriting);

                  // The own format is set first and the table result merged with MergePreserving,
                  // which passes false to Add where MergeOverwriting passes true.
                  referData.SetValue(c.Value, originData);
                  referData.MergeFrom(combineData, MergePreserving);
                }
                styleData = referData;
                // These cells are cleared from tableData so the table layer laid into result later
                // does not add them again.
                tableData.ClearRegion(referCellsNext);
                data.am(referCellsNext);
              }
            }

            // Same steps as the table case but against conditionCells; the result is laid over
            // styleData, which is still an empty list when no table cell matched.
            if (conditionCells != null && !conditionCells.j)
            {
              var conditionReferData = data.au();
              conditionReferData.ag(conditionCells);
              if (!conditionReferData.l)
              {
                var conditionReferCells = new CellFormatList<CellFormat4>();
                var nextReferCells = conditionReferData.av();
                foreach (var c in conditionReferData.ay())
                {
                  var originData = this.Charts.CloneFormat(this.Book.GetSheetFormat(c.Key));
                  var insertedData = defaultCells.Clone();
                  if (originData.Indent != 0)
                  {
                    var entry = this.Book.Events.sr.ud[originData.Indent];
                    insertedData.Font =
                      this.Book.Events.sr.tz[entry.nhf].Clone();
                    insertedData.Font.aqe();
                    insertedData.FontIndex = entry.nhf;
                    insertedData.appliedFlags |= StyleParts.Font;
                  }

                  var clone = conditionData.Copy();
                  clone.KeepRegion(c.Value);
                  var combineData = new CellFormatList<CellFormat4>();
                  combineData.SetValue(clone.GetCells(), insertedData);
                  combineData.MergeFrom(clone, MergeOverwriting);

                  conditionReferCells.SetValue(c.Value, originData);
                  conditionReferCells.MergeFrom(combineData, MergePreserving);
                }

                styleData.LayOver(conditionReferCells);
                conditionData.ClearRegion(nextReferCells);
                data.am(nextReferCells);
              }
            }

            // For the remaining style cells the stored format is used with the font flag set only
            // when its font differs from the default font. The alignment, format code, fill,
            // border and protection flags are always set, with an empty AlignmentInfo created when
            // alignment is missing.
            foreach (var cell in data.ay())
            {
              var cellFormat = this.Book.GetSheetFormat(cell.Key);

              if (cellFormat.Font != null && !cellFormat.Font.Equals(defaultCells.Font))
              {
                cellFormat.appliedFlags |= StyleParts.Font;
              }

              if (cellFormat.Alignment == null)
              {
                cellFormat.Alignment = new AlignmentInfo();
                cellFormat.Alignment.aqe();
              }

              cellFormat.appliedFlags |= StyleParts.Alignment;
              cellFormat.appliedFlags |= StyleParts.FormatCode;
              cellFormat.appliedFlags |= StyleParts.Fill;
              cellFormat.appliedFlags |= StyleParts.Border;
              cellFormat.Protection.aqe();
              cellFormat.appliedFlags |= StyleParts.Protection;
              styleData.SetValue(cell.Value, cellFormat);
            }
          }
        }
      }

      // Table and condition layers are each built over a normalized default clone before their own
      // formats are merged over with MergeOverwriting, so those cells start from default values.
      var result = new CellFormatList<CellFormat4>();

      if (!tableData.IsEmpty)
      {
        var updateData = new CellFormatList<CellFormat4>();
        var clone = defaultCells.Clone();
        clone.Normalize();
        updateData.SetValue(tableData.GetCells(), clone);
        updateData.MergeFrom(tableData, MergeOverwriting);
        result.LayOver(updateData);
      }

      if (!conditionData.IsEmpty)
      {
        var rr = new CellFormatList<CellFormat4>();
        var clone = defaultCells.Clone();
        clone.Normalize();
        rr.SetValue(conditionData.GetCells(), clone);
        rr.MergeFrom(conditionData, MergeOverwriting);
        result.LayOver(rr);
      }

      result.LayOver(styleData);

      if (fillDefaults)
      {
        // cellsToUpdate is derived from ranges and from the cells already in result, and then
        // receives the normalized default format.
        var cellsToUpdate = ranges.aa();
        cellsToUpdate.v(result.GetCells());

        defaultCells.Normalize();

        result.SetValue(cellsToUpdate, defaultCells);
      }

      // Cells whose conditional style sets a font color are collected so the number-format color
      // pass below skips them.
      var colorFormattedCells = new CalcOperand();
      if (includeConditionalStyles)
      {
        var combinedData = new CellFormatList<CellFormat4>();
        foreach (var m in this.EvaluateConditionalStyles(ranges).GetValueRegions())
        {
          var clone = m.Key.Format.Clone();
          if (clone.Font != null)
          {
            // The font name and size bits are cleared from the rule font's ncr before Trim, so a
            // conditional style never changes the cell's font or its size.
            clone.Font.ncr &= ~FontProperties.Name;
            clone.Font.ncr &= ~FontProperties.Size;
          }

          clone.Trim();
          combinedData.SetValue(m.Value, clone);

          // Only rule fonts whose Color bit is still set after Trim mark their cells.
          if (clone.Font != null && (clone.Font.ncr & FontProperties.Color) != 0)
          {
            colorFormattedCells.n(m.Value);
          }
        }

        // Rule results are merged after defaults are filled, so they go over formats that already
        // include default values.
        result.MergeFrom(combinedData, MergeOverwriting);
      }

      var formatColorCells = new RangeMap<ColorValue>();

      if (includeFormatColors)
      {
        var formatData = result.Copy();
        // formatData is result limited to the region from ChartObjects.GetIndexMap, with
        // colorFormattedCells cleared when there are any.
        formatData.KeepRegion(this.ChartObjects.GetIndexMap().av());
        if (!colorFormattedCells.j)
        {
          formatData.ClearRegion(colorFormattedCells);
        }

        foreach (var m in formatData.GetValueRegions())
        {
          var formatCode = m.Key.FormatCode;
          if (!string.IsNullOrEmpty(formatCode))
          {
            // The formatter is built from the format code and the workbook culture; only
            // formatters with rt set are evaluated, and values are read once per span with
            // GetValuesArray.
            var formatter = this.Charts.Options.aky(formatCode, this.Book.Culture);
            if (formatter.rt)
            {
              foreach (CellRun formatCells in m.Value)
              {
                foreach (IndexSpan formatSpan in (IEnumerable<IndexSpan>)formatCells.e)
                {
                  var values = this.GetValuesArray(formatSpan.iux, formatCells.ivk,
                    formatSpan.c, formatCells.d, false);

                  for (var rowOffset = 0;
                       rowOffset < formatSpan.c;
                       rowOffset++)
                  {
                    for (var columnOffset = 0;
                         columnOffset < formatCells.d;
                         columnOffset++)
                    {
                      var value = values[rowOffset, columnOffset];
                      if (value != null)
                      {
                        // When akj yields a color for the value, it is converted with sr.ape and
                        // recorded for that single cell. Otherwise the cell's own font color is
                        // used, but only when the style entry's nhq is false and the own font is
                        // missing or its ncr is zero.
                        var colorName = formatter.akj(value);
                        if (colorName.HasValue)
                        {
                          var color =
                            this.Book.Events.sr.ape(
                              (int)colorName.Value, 0d);
                          formatColorCells.ac(
                            new CellRange5(
                              formatSpan.iux + rowOffset,
                              formatCells.ivk + columnOffset,
                              1, 1),
                            color);
                        }
                        else
                        {
                          var cellFormat = this.GetCellFormat(
                            formatSpan.iux + rowOffset,
                            formatCells.ivk + columnOffset);
                          var ownFormat =
                            this.Charts.CloneFormat(cellFormat);
                          if (!this.Book.Events.sr.ue[
                              this.Charts.GetSpanCount(
                                formatSpan.iux + rowOffset,
                                formatCells.ivk + columnOffset)]
                              .nhq)
                          {
                            if (ownFormat.Font == null ||
                                ownFormat.Font.ncr == 0)
                            {
                              var color =
                                this.Book.GetResolvedStyle(cellFormat.Font.ncs);
                              formatColorCells.ac(
                                new CellRange5(
                                  formatSpan.iux + rowOffset,
                                  formatCells.ivk + columnOffset,
                                  1, 1),
                                color);
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }

      if (!formatColorCells.l)
      {
        // Each recorded color becomes a format holding only a font with an RGB color from the
        // key's fl, which is trimmed and merged into result with the overwriting flag.
        var colorData = new CellFormatList<CellFormat4>();
        foreach (var colorCell in formatColorCells.ay())
        {
          var format = new CellFormat4();
          format.Font = new FontInfo2()
          {
            ncs = new ThemeColor2()
            {
              Kind = ColorKind.RGB,
              Value = colorCell.Key.fl
            }
          };
          format.Font.ncs.Normalize();
          format.Trim();
          colorData.SetValue(colorCell.Value, format);
        }

        result.MergeFrom(colorData, MergeOverwriting);
      }

      return result;
    }

    /// <summary>
    /// Resolves number format codes for range with the same layering as ResolveRangeStyle, using
    /// strings. The layers are table codes, condition codes, own-style codes (General when a style
    /// has none), the sheet default for the rest, and finally conditional rule codes. Where an own
    /// style meets a table or condition code, the own code is set first and the other is combined
    /// through FirstNonNull, which keeps its first argument unless it is null.
    /// </summary>
    public RangeMap<string> ResolveNumberFormats(CellRange5 range)
    {
      var defaultFormat = this.Book.GetSheetFormat(0).FormatCode;
      var allFormatCells =
        this.Tables.GetStyleNumberFormats(range);
      var formatCells = allFormatCells.av();

      var conditionFormatCells =
        this.Conditions.GetTableNameRanges(range);
      var conditionFormatRanges = conditionFormatCells.av();

      var r = new RangeMap<string>();

      var cellData = this.Charts.GetRowIndices();

      if (cellData != null && !cellData.l)
      {
        cellData.ah(range);
        if (!cellData.l)
        {
          // 引用单元格
          if (!allFormatCells.l)
          {
            var referFormatCells = cellData.au();
            referFormatCells.ag(formatCells);

            if (!referFormatCells.l)
            {
              var referFormatRange = new RangeMap<string>();
              var referFormatCellsNext = referFormatCells.av();
              foreach (var entry in referFormatCells.ay())
              {
                // An own code can be null here, which lets FirstNonNull fall back to the table
                // code; the last loop below uses General instead of null.
                var originFormat = this.Book.GetSheetFormat(entry.Key).FormatCode;
                var clone = allFormatCells.au();
                clone.ag(entry.Value);
                referFormatRange.ad(entry.Value, originFormat);
                referFormatRange.ae(clone, FirstNonNull);
              }

              r = referFormatRange;
              allFormatCells.am(referFormatCellsNext);
              cellData.am(referFormatCellsNext);
            }
          }

          if (conditionFormatRanges != null && !conditionFormatRanges.j)
          {
            var conditionRefRange = cellData.au();
            conditionRefRange.ag(conditionFormatRanges);
            if (!conditionRefRange.l)
            {
              var conditionRefFormatCells = new RangeMap<string>();
              var nextRefRanges = conditionRefRange.av();
              foreach (var r2 in conditionRefRange.ay())
              {
                var originFormat = this.Book.GetSheetFormat(r2.Key).FormatCode;
                var clone = conditionFormatCells.au();
                clone.ag(r2.Value);
                conditionRefFormatCells.ad(r2.Value, originFormat);
                conditionRefFormatCells.ae(clone, FirstNonNull);
              }

              r.z(conditionRefFormatCells);
              conditionFormatCells.am(nextRefRanges);
              cellData.am(nextRefRanges);
            }
          }

          foreach (var cell in cellData.ay())
          {
            var data = this.Book.GetSheetFormat(cell.Key);
            r.ad(cell.Value, data.FormatCode == null ? "General" : data.FormatCode);
          }
        }
      }

      // result3 takes table codes, then condition codes, then own-style codes through z, in that
      // order.
      var result3 = new RangeMap<string>();

      if (!allFormatCells.l)
      {
        result3.z(allFormatCells);
      }

      if (!conditionFormatCells.l)
      {
        result3.z(conditionFormatCells);
      }

      result3.z(r);

      // With a non-null default code, rangeToUpdated starts from range, is combined through v with
      // the cells already in result3, and then receives the default code.
      if (defaultFormat is not null)
      {
        var rangeToUpdated = new CalcOperand();
        rangeToUpdated.o(range);
        rangeToUpdated.v(result3.av());

        result3.ad(rangeToUpdated, defaultFormat);
      }

      var result4 = new RangeMap<string>();

      // Conditional rule codes come last; null codes are not added to result4, so those cells keep
      // the earlier code.
      foreach (var m in this.GetNumberFormatCodes(range).ay())
      {
        if (m.Value != null)
        {
          result4.ad(m.Value, m.Key);
        }
      }
      result3.z(result4);
      return result3;
    }

    /// <summary>
    /// Computes one cell's combined format in the same order as ResolveRangeStyle. Table and
    /// condition formats come first, then the cell's own style, then the conditional rule format at
    /// the cell. queryTableCells controls both the table and the condition lookup.
    /// </summary>
    public object GetValueOrBlank(int row, int column, bool queryTableCells = true,
      bool queryStyleCells = true, bool queryConditionalCells = true)
    {
      var defaultData = this.Book.GetSheetFormat(0);
      var combinedData = new CellFormat4();

      CellFormat4 tableFormulaData = null;
      if (queryTableCells)
      {
        tableFormulaData = this.Tables.GetStyleFormats(row, column);
        var conditionFormulaData = this.Conditions.GetCellFormat(row, column);
        // If only a condition format exists it takes the table slot; if both exist the condition
        // format is added over the table format with the overwriting flag.
        if (tableFormulaData == null)
        {
          tableFormulaData = conditionFormulaData;
        }
        else
        {
          if (conditionFormulaData != null)
          {
            tableFormulaData.Add(conditionFormulaData, true);
          }
        }
      }

      CellFormat4 styleFormulaData = null;
      if (queryStyleCells)
      {
        var styleId = this.Charts.GetSpanCount(row, column);
        if (styleId > 0)
        {
          styleFormulaData = this.Book.GetSheetFormat(styleId);
          // With table or condition data present, the own style is folded in here. The table data
          // goes over a default clone carrying the style font, that clone is added to the own
          // format with the false flag, and tableFormulaData is cleared so it is not applied again
          // below.
          if (tableFormulaData != null)
          {
            var normalData = this.Charts.CloneFormat(styleFormulaData);
            var defaultCellDataClone = defaultData.Clone();
            if (normalData.Indent != 0)
            {
              var entry = this.Book.Events.sr.ud[normalData.Indent];
              defaultCellDataClone.Font = this.Book.Events.sr.tz[entry.nhf].Clone();
              defaultCellDataClone.Font.aqe();
              defaultCellDataClone.FontIndex = entry.nhf;
              defaultCellDataClone.appliedFlags |= StyleParts.Font;
            }

            defaultCellDataClone.Add(tableFormulaData, true);
            normalData.Add(defaultCellDataClone, false);
            styleFormulaData = normalData;
            tableFormulaData = null;
          }
          else
          {
            // Without table data the stored style format is normalized and used directly.
            styleFormulaData.Normalize();
          }
        }
      }

      if (tableFormulaData != null)
      {
        combinedData.Add(defaultData, true);
        combinedData.Add(tableFormulaData, true);
      }

      if (styleFormulaData != null)
      {
        combinedData.Add(styleFormulaData, true);
      }

      // With neither a table nor a style format, the result is defaultData itself rather than a
      // new object.
      if (tableFormulaData == null && styleFormulaData == null)
      {
        combinedData = defaultData;
      }

      if (queryConditionalCells)
      {
        // The rule format at the cell is cloned and trimmed before being added with the
        // overwriting flag.
        var dependsCellsData = this.PivotTables.AddRuleAt(row, column).Format.Clone();
        dependsCellsData.Trim();
        combinedData.Add(dependsCellsData, true);
      }

      return combinedData;
    }

    /// <summary>
    /// Collects all ranges into one CalcOperand and runs the calculation with all six flags set to
    /// true.
    /// </summary>
    internal CellFormatList<CellFormat4> ResolveRangesStyle(IEnumerable<CellRange5> ranges)
    {
      var allData = new CalcOperand();
      foreach (var r in ranges)
      {
        allData.o(r);
      }

      return this.CalculateRanges(allData, true, true, true, true, true, true);
    }

    /// <summary>
    /// Builds a map over columnsOrRows that holds style index 0 everywhere and is combined with the
    /// indexes from Charts.GetRowIndices, so cells without an explicit index still appear under key
    /// 0. An empty map is used when GetRowIndices returns null.
    /// </summary>
    private RangeMap<int> GetStyleIndexRanges(CellRange5 columnsOrRows)
    {
      var columnsCells = this.Charts.GetRowIndices();
      if (columnsCells == null)
      {
        columnsCells = new RangeMap<int>();
      }

      columnsCells.ah(columnsOrRows);
      var wholeCells = new RangeMap<int>();
      wholeCells.ac(columnsOrRows, 0);
      wholeCells.z(columnsCells);
      return wholeCells;
    }

    /// <summary>
    /// Collects the horizontal-pass lines for r. Each block formed by a row span and a column span
    /// gets its lines from GetHorizontalBorder, loses lines inside merged cells while still in
    /// sheet coordinates, and is shifted to its position inside r. rowSum and columnSum add up the
    /// lengths of spans already visited; with row spans of 2 and 3, the second row block is shifted
    /// to start at row 2. Overlaps between blocks keep the stronger line through MaxBorder.
    /// </summary>
    private CellFormatList<BorderLine> GetHorizontalBorderLines(CellRange5 r, bool isRow, bool fontOnly = false)
    {
      var allData = new CellFormatList<BorderLine>();
      var columnsInfo = this.Columns.GetSpans(r.Column, r.ColumnCount, true);
      var rowsInfo = this.Rows.GetSpans(r.Row, r.RowCount, true);

      var columnSum = 0;
      var rowSum = 0;

      foreach (var column in columnsInfo)
      {
        rowSum = 0;
        foreach (var row in rowsInfo)
        {
          var range = new CellRange5(row.iux, column.iux, row.c, column.c);
          var result2 = this.GetHorizontalBorder(isRow, range, fontOnly);
          this.ExcludeMergedBorders(result2, range, isRow, false);
          result2.Offset(rowSum - range.StartRow, columnSum - range.StartColumn);
          allData.MergeFrom(result2, MaxBorder);
          rowSum += row.c;
        }

        columnSum += column.c;
      }

      // One extra column is kept because each block's query includes the boundary after its last
      // column; an r of 3 rows by 4 columns keeps 3 by 5 cells from 0,0.
      allData.KeepRange(new CellRange5(0, 0, r.RowCount, r.ColumnCount + 1));

      return allData;
    }

    /// <summary>
    /// Fills each block with the same grid line instead of styled borders, removes lines inside
    /// merged cells and shifts blocks as GetHorizontalBorderLines does. scrollBarPart grows each
    /// block by one row and passes true as isRight; otherwise blocks grow by one column. Blocks are
    /// combined with LayOver, and the final clip to exactly RowCount by ColumnCount drops the extra
    /// row or column of the last block.
    /// </summary>
    private CellFormatList<BorderLine> GetGridLines(CellRange5 r, bool isRow, bool scrollBarPart,
      bool showGridLine = false)
    {
      var emptyCell = CreateGridLine(showGridLine);
      var allData = new CellFormatList<BorderLine>();
      var columnsInfo = this.Columns.GetSpans(r.Column, r.ColumnCount, true);
      var rowsInfo = this.Rows.GetSpans(r.Row, r.RowCount, true);
      var columnSum = 0;
      var rowSum = 0;
      foreach (IndexSpan column in columnsInfo)
      {
        rowSum = 0;
        foreach (var row in rowsInfo)
        {
          var rowLength =
            scrollBarPart ? row.c + 1 : row.c;
          var columnLength = scrollBarPart ? column.c : column.c + 1;
          var range = new CellRange5(row.iux, column.iux, rowLength,
            columnLength);
          var result2 = new CellFormatList<BorderLine>();
          result2.SetValue(range, emptyCell);
          this.ExcludeMergedBorders(result2, range, isRow, scrollBarPart);
          result2.Offset(rowSum - range.StartRow,
            columnSum - range.StartColumn);
          allData.LayOver(result2);
          rowSum += row.c;
        }

        columnSum += column.c;
      }

      allData.KeepRange(new CellRange5(0, 0, r.RowCount, r.ColumnCount));
      return allData;
    }

    /// <summary>
    /// For each merged range overlapping rangeClone, builds the rectangle of inner boundaries and
    /// passes it to result.Positions.ak. With isRight the merge must span more than one row and its
    /// first row is skipped; otherwise it must span more than one column and its first column is
    /// skipped. Under isRight, StartRow 2, EndRow 5, StartColumn 1, EndColumn 3 give row 3, column
    /// 1, 2 rows, 2 columns. A negative start is clamped to 0 without the skip. Rectangles use
    /// sheet coordinates, so callers run this before Offset.
    /// </summary>
    private void ExcludeMergedBorders(CellFormatList<BorderLine> result, CellRange5 rangeClone, bool isRow, bool isRight)
    {
      var mergedInRange =
        this.ChartObjects.GetMergedIndexes(isRow).au();
      mergedInRange.ah(rangeClone);
      foreach (RowSpan<int> span in mergedInRange)
      {
        foreach (RangeEntry<int> entry in (IEnumerable<RangeEntry<int>>)span.e)
        {
          var merged =
            this.ChartObjects.GetMergedRanges(isRow)[entry.ivb];
          var startColumn = merged.StartColumn;
          var startRow = merged.StartRow;
          var endColumn = merged.EndColumn;
          var endRow = merged.EndRow;
          if (isRight)
          {
            if (endRow - startRow > 1)
            {
              var realColumn = Math.Max(startColumn, 0);
              var realRow = startRow < 0 ? 0 : startRow + 1;

              result.Positions.ak(new CellRange5(realRow, realColumn,
                endRow - realRow, endColumn - realColumn));
            }
          }
          else
          {
            if (endColumn - startColumn > 1)
            {
              var realColumn = startColumn < 0 ? 0 : startColumn + 1;
              var realRow = Math.Max(startRow, 0);
              result.Positions.ak(new CellRange5(realRow, realColumn,
                endRow - realRow, endColumn - realColumn));
            }
          }
        }
      }
    }

    /// <summary>
    /// The brush comes from Charts.CreateBrush with the show flag, and the style is always
    /// GridLine.
    /// </summary>
    private BorderLine CreateGridLine(bool isShowGridLine)
    {
      return new BorderLine(this.Charts.CreateBrush(isShowGridLine), BorderLineStyle2.GridLine);
    }

    /// <summary>
    /// Mirror of GetHorizontalBorderLines using GetVerticalBorder with isRight set to true; the
    /// final clip keeps one extra row instead of one extra column.
    /// </summary>
    private CellFormatList<BorderLine> GetVerticalBorderLines(CellRange5 r, bool isRow, bool fontOnly = false)
    {
      var allData = new CellFormatList<BorderLine>();
      var columnsInfo = this.Columns.GetSpans(r.Column, r.ColumnCount, true);
      var rowsInfo = this.Rows.GetSpans(r.Row, r.RowCount, true);
      var columnSum = 0;
      var rowSum = 0;
      foreach (IndexSpan column in columnsInfo)
      {
        rowSum = 0;
        foreach (var row in rowsInfo)
        {
          var range = new CellRange5(row.iux, column.iux, row.c,
            column.c);
          var result2 = this.GetVerticalBorder(isRow, range, fontOnly);
          this.ExcludeMergedBorders(result2, range, isRow, true);
          result2.Offset(rowSum - range.StartRow,
            columnSum - range.StartColumn);
          allData.MergeFrom(result2, MaxBorder);
          rowSum += row.c;
        }

        columnSum += column.c;
      }

      allData.KeepRange(new CellRange5(0, 0, r.RowCount + 1, r.ColumnCount));
      return allData;
    }

    /// <summary>
    /// Computes one block's horizontal-pass lines by layering, in order, table edge lines, the
    /// sheet default border, the other table style lines, filter area lines, lines from the styles
    /// of the block and its neighbours, and conditional lines, then clips to query. query is the
    /// block plus one column, widened by one more column after the end and one before the start
    /// when those neighbours have positive pixel size and fontOnly is false. A block at column 3
    /// with 2 columns and both neighbours visible gives a query from column 2 with 5 columns.
    /// </summary>
    public CellFormatList<BorderLine> GetHorizontalBorder(bool isRow, CellRange5 rangeClone,
      bool fontOnly = false)
    {
      var allData = new CellFormatList<BorderLine>();
      var query = rangeClone;
      query.ColumnCount++;

      var nextRange = rangeClone;
      if (!fontOnly && this.Columns.GetHeightPixels(rangeClone.EndColumn, false) > 0d)
      {
        nextRange.ColumnCount++;
        query.ColumnCount++;
      }

      var previousRange = rangeClone;
      if (!fontOnly && previousRange.Column > 0 &&
          this.Columns.GetHeightPixels(rangeClone.Column - 1, false) > 0d)
      {
        previousRange.Column--;
        previousRange.ColumnCount++;
        query.Column--;
        query.ColumnCount++;
      }

      var spanResult = this.Tables.GetStyleVerticalLines(query);
      if (!spanResult.IsEmpty)
      {
        var tableEdges = new CalcOperand();
        // Lines on the first and last column of every table are laid in first and cleared from
        // spanResult; the rest of spanResult is laid in after the default border.
        foreach (TableDefinition spanTable in this.Tables.Tables)
        {
          tableEdges.o(new CellRange5(spanTable.Range.StartRow, spanTable.Range.StartColumn,
            spanTable.Range.RowCount, 1));
          tableEdges.o(new CellRange5(spanTable.Range.StartRow, spanTable.Range.EndColumn,
            spanTable.Range.RowCount, 1));
        }

        var edgeLines = spanResult.Copy();
        edgeLines.KeepRegion(tableEdges);
        if (!edgeLines.IsEmpty)
        {
          allData.LayOver(edgeLines);
          spanResult.ClearRegion(tableEdges);
        }
      }

      // The default line is the greater of the naz and nba sides of the format at index 0, each
      // used only when its nbf is nonzero, and it is set over the whole query.
      var defaultBorder = this.Charts.GetRowFormat(0).Border;
      if (defaultBorder != null)
      {
        BorderLine defaultLine = null;
        if (defaultBorder.naz.nbf != 0)
        {
          defaultLine =
            this.Charts.ParseTemplate(defaultBorder.naz, true);
        }

        if (defaultBorder.nba.nbf != 0)
        {
          var otherLine =
            this.Charts.ParseTemplate(defaultBorder.nba, true);
          if (otherLine > defaultLine)
          {
            defaultLine = otherLine;
          }
        }

        if (defaultLine != null)
        {
          allData.SetValue(query, defaultLine);
        }
      }

      allData.LayOver(spanResult);

      var filterLines = this.Conditions.GetFilterAreas(query);
      allData.LayOver(filterLines);

      // rangeBottoms takes the naz side of each style over nextRange, and r2Rights the nba side
      // over previousRange. r2Rights is shifted one column right before MaxBorder merges them, so
      // each nba entry is compared with the entry one column after its source cell.
      var rangeBottoms = new CellFormatList<BorderLine>();
      var queryColumns = this.GetStyleIndexRanges(nextRange);
      queryColumns.w();
      foreach (var p in queryColumns.ay())
      {
        var ss = this.Charts.GetRowFormat(p.Key);
        if (ss.Border != null)
        {
          var lineStyle = ss.Border.naz;
          if (lineStyle.nbf != 0)
          {
            var result = this.Charts.ParseTemplate(lineStyle, true);
            rangeBottoms.SetValue(p.Value, result);
          }
        }
      }

      var r2Rights = new CellFormatList<BorderLine>();
      var queryRows = this.GetStyleIndexRanges(previousRange);
      queryRows.w();

      foreach (var p in queryRows.ay())
      {
        var ss = this.Charts.GetRowFormat(p.Key);
        if (ss.Border != null)
        {
          var lineStyle = ss.Border.nba;
          if (lineStyle.nbf != 0)
          {
            var result = this.Charts.ParseTemplate(lineStyle, true);
            r2Rights.SetValue(p.Value, result);
          }
        }
      }

      r2Rights.Offset(0, 1);
      rangeBottoms.MergeFrom(r2Rights, MaxBorder);

      allData.LayOver(rangeBottoms);

      // Merged ranges within rangeClone are passed to PivotTables.CreateRule; only its RowLines
      // are used in this pass.
      var mergedIndexes = this.ChartObjects.GetMergedIndexes(isRow).au();
      mergedIndexes.ah(rangeClone);

      var conditionalBorders = this.PivotTables.CreateRule(
        rangeClone, mergedIndexes, this.ChartObjects.GetMergedRanges(isRow));

      if (conditionalBorders.RowLines != null)
      {
        allData.LayOver(conditionalBorders.RowLines);
      }

      allData.KeepRange(query);

      return allData;
    }

    /// <summary>
    /// Returns v1 when it compares greater or is the same object, otherwise v2, so of two lines
    /// that compare equal but are distinct objects, v2 is kept.
    /// </summary>
    private BorderLine MaxBorder(BorderLine v1, BorderLine v2)
    {
      if (v1 > v2 || ReferenceEquals(v1, v2))
      {
        return v1;
      }

      return v2;
    }

    /// <summary>
    /// Same layering as GetHorizontalBorder along the other axis. query gains one row for the
    /// trailing boundary and one row on each side whose neighbour has positive height. Table edges
    /// are each table's first and last row, the default uses the nbb and nbc sides, total areas
    /// replace filter areas, the previous-row lines shift one row down, and the conditional
    /// ColumnLines are used.
    /// </summary>
    public CellFormatList<BorderLine> GetVerticalBorder(bool isRow, CellRange5
      rangeClone, bool fontOnly = false)
    {
      var allData = new CellFormatList<BorderLine>();
      var query = rangeClone;
      query.RowCount++;

      var nextRange = rangeClone;
      if (!fontOnly && this.Rows.GetHeightPixels(rangeClone.EndRow, false) > 0d)
      {
        nextRange.RowCount++;
        query.RowCount++;
      }

      var previousRange = rangeClone;
      if (!fontOnly && previousRange.Row > 0 &&
          this.Rows.GetHeightPixels(rangeClone.Row - 1, false) > 0d)
      {
        previousRange.Row--;
        previousRange.RowCount++;
        query.Row--;
        query.RowCount++;
      }

      var spanResult = this.Tables.GetStyleHorizontalLines(query);
      if (!spanResult.IsEmpty)
      {
        var tableEdges = new CalcOperand();
        foreach (TableDefinition spanTable in this.Tables.Tables)
        {
          tableEdges.o(new CellRange5(spanTable.Range.StartRow, spanTable.Range.StartColumn, 1,
            spanTable.Range.ColumnCount));
          tableEdges.o(new CellRange5(spanTable.Range.EndRow, spanTable.Range.StartColumn, 1,
            spanTable.Range.ColumnCount));
        }

        var edgeLines = spanResult.Copy();
        edgeLines.KeepRegion(tableEdges);
        if (!edgeLines.IsEmpty)
        {
          allData.LayOver(edgeLines);
          spanResult.ClearRegion(tableEdges);
        }
      }

      var defaultBorder = this.Charts.GetRowFormat(0).Border;
      if (defaultBorder != null)
      {
        BorderLine defaultLine = null;
        if (defaultBorder.nbb.nbf != 0)
        {
          defaultLine =
            this.Charts.ParseTemplate(defaultBorder.nbb, true);
        }

        if (defaultBorder.nbc.nbf != 0)
        {
          var otherLine =
            this.Charts.ParseTemplate(defaultBorder.nbc, true);
          if (otherLine > defaultLine)
          {
            defaultLine = otherLine;
          }
        }

        if (defaultLine != null)
        {
          allData.SetValue(query, defaultLine);
        }
      }

      allData.LayOver(spanResult);

      var totalLines = this.Conditions.GetTotalAreas(query);
      allData.LayOver(totalLines);

      var rangeBottoms = new CellFormatList<BorderLine>();
      var queryColumns = this.GetStyleIndexRanges(nextRange);
      queryColumns.w();
      foreach (var p in queryColumns.ay())
      {
        var ss = this.Charts.GetRowFormat(p.Key);
        if (ss.Border != null)
        {
          var lineStyle = ss.Border.nbb;
          if (lineStyle.nbf != 0)
          {
            var result = this.Charts.ParseTemplate(lineStyle, true);
            rangeBottoms.SetValue(p.Value, result);
          }
        }
      }

      var r2Rights = new CellFormatList<BorderLine>();
      var queryRows = this.GetStyleIndexRanges(previousRange);
      queryRows.w();
      foreach (var p in queryRows.ay())
      {
        var ss = this.Charts.GetRowFormat(p.Key);
        if (ss.Border != null)
        {
          var lineStyle = ss.Border.nbc;
          if (lineStyle.nbf != 0)
          {
            var result = this.Charts.ParseTemplate(lineStyle, true);
            r2Rights.SetValue(p.Value, result);
          }
        }
      }

      r2Rights.Offset(1, 0);
      rangeBottoms.MergeFrom(r2Rights, MaxBorder);

      allData.LayOver(rangeBottoms);

      var mergedIndexes = this.ChartObjects.GetMergedIndexes(isRow).au();
      mergedIndexes.ah(rangeClone);

      var conditionalBorders = this.PivotTables.CreateRule(
        rangeClone, mergedIndexes, this.ChartObjects.GetMergedRanges(isRow));
      if (conditionalBorders.ColumnLines != null)
      {
        allData.LayOver(conditionalBorders.ColumnLines);
      }

      allData.KeepRange(query);

      return allData;
    }

    /// <summary>
    /// Merge function for MergeFrom: with a null v1 it returns a clone of v2 or null, otherwise a
    /// clone of v1 with v2 added using the true flag.
    /// </summary>
    private CellFormat4 MergeOverwriting(CellFormat4 v1, CellFormat4 v2)
    {
      if (v1 == null)
      {
        return v2 == null ? null : v2.Clone();
      }

      var e = v1.Clone();
      e.Add(v2, true);
      return e;
    }

    /// <summary>
    /// Same as MergeOverwriting except that v2 is added with the false flag.
    /// </summary>
    private CellFormat4 MergePreserving(CellFormat4 v1, CellFormat4 v2)
    {
      if (v1 == null)
      {
        return v2 == null ? null : v2.Clone();
      }

      var e = v1.Clone();
      e.Add(v2, false);
      return e;
    }

    /// <summary>
    /// Keeps v1 and falls back to v2 only when v1 is null; two nulls give null.
    /// </summary>
    private string FirstNonNull(string v1, string v2)
    {
      if (v1 == null)
      {
        return v2;
      }

      return v1;
    }

    /// <summary>
    /// For each run found over the column and row spans, looks up the style index in sr.ue and
    /// returns only rectangles whose index is nonzero.
    /// </summary>
    public RangeMap<int> GetRangeValues(int rowFrom, int columnFrom, int rowTo, int columnTo)
    {
      var rangeColumns = this.Columns.GetSpans(columnFrom, columnTo, true).ToList();
      var rangeRows = this.Rows.GetSpans(rowFrom, rowTo, true).ToList();
      var rangeResult = this.FindRanges(rangeColumns, rangeRows, true);
      if (rangeResult.l) return rangeResult;
      var result3 = new RangeMap<int>();
      for (var i = 0; i < rangeResult.k; i++)
      {
        var r = rangeResult[i];
        for (var iColumn = 0; iColumn < r.e.RunCount; iColumn++)
        {
          var columnIndex = r.e[iColumn].ivb;
          var styleIndex =
            this.Book.Events.sr.ue[columnIndex].nhl;
          if (styleIndex != 0)
          {
            var rang2 =
              new CellRange5
              {
                Column = r.ivn,
                ColumnCount = r.d,
                Row = r.e[iColumn].iuz,
                RowCount = r.e[iColumn].d,
              };
            result3.ac(rang2, styleIndex);
          }
        }
      }

      return result3;
    }

    /// <summary>
    /// Evaluates conditional formatting cell by cell. For each block from GetRuleSpans the values
    /// are read once with GetValuesArray, each cell is checked against that block's rule indexes,
    /// and only results with nonzero Changes are stored as 1 by 1 ranges. The result is empty
    /// without conditionalFormats, or when GetRuleSpans returns null or sets d.
    /// </summary>
    public CellFormatList<ConditionalFormat> EvaluateConditionalFormats(int rowFrom, int columnFrom, int rowTo, int columnTo)
    {
      var result2 = new CellFormatList<ConditionalFormat>();
      if (this.conditionalFormats == null) return result2;
      var columnsInfo = this.Columns.GetSpans(columnFrom, columnTo, true).ToList();
      var rowsInfo = this.Rows.GetSpans(rowFrom, rowTo, true).ToList();
      var rangeResult = this.conditionalFormats.GetRuleSpans(columnsInfo, rowsInfo);
      if (rangeResult == null || rangeResult.d)
      {
        return result2;
      }

      for (var spanIndex = 0;
           spanIndex < rangeResult.iwv.Count;
           spanIndex++)
      {
        var r = rangeResult.iwv[spanIndex];
        for (var iRow = 0;
             iRow < r.c.Count;
             iRow++)
        {
          var rowStart = r.c[iRow].ivc;
          var rowCount = r.c[iRow].d;
          var ruleIndexes =
            r.c[iRow].ive.GetIndexes();
          // The values array is indexed by row offset first and column offset second, matching the
          // loops below.
          var objs = this.GetValuesArray(rowStart,
            r.ivq, rowCount, r.ivr, false);

          for (var columnOffset = 0;
               columnOffset < r.ivr;
               columnOffset++)
          {
            var column = r.ivq + columnOffset;
            for (var rowOffset = 0;
                 rowOffset < rowCount;
                 rowOffset++)
            {
              var value = objs[rowOffset, columnOffset];
              var row =
                rowStart + rowOffset;

              var data = this.conditionalFormats.AddRule(ruleIndexes,
                row, column, value);

              if (data != null && data.Changes != 0)
              {
                result2.SetValue(
                  new CellRange5(row, column, 1, 1),
                  data);
              }
            }
          }
        }
      }

      return result2;
    }

    /// <summary>
    /// Returns null when protection is null, otherwise the sparklines in the given rectangle.
    /// </summary>
    public IList<Tuple<SparklineGroup, Sparkline2>> GetSparklineData(int r, int c, int r1, int v)
    {
      if (protection == null)
      {
        return null;
      }

      return protection.GetSparklinesIn(new CellRange5(r, c, r1, v));
    }

    /// <summary>
    /// Selects the rules whose range overlaps rangeClone, then checks every cell of the matched
    /// regions against all selected rules together, keeping results with nonzero Changes as 1 by 1
    /// ranges. Diagonal borders are then removed from every kept format, so conditional styles draw
    /// no diagonals. Returns an empty list when no rule matches.
    /// </summary>
    public CellFormatList<ConditionalFormat> EvaluateConditionalStyles(CalcOperand rangeClone)
    {
      var allConditionalData = new CellFormatList<ConditionalFormat>();
      var matchedRanges = new CalcOperand();
      var rulesToProcess = new HashSet<int>();
      for (int j = 0, l = this.PivotTables.Rules.Count; j < l; j++)
      {
        var tempRange = this.PivotTables.Rules[j].c.aa();
        var overlap = rangeClone.aa();
        overlap.p(tempRange);
        if (!overlap.j)
        {
          rulesToProcess.Add(j);
          matchedRanges.n(overlap);
        }
      }

      if (rulesToProcess.Count == 0)
      {
        return allConditionalData;
      }

      foreach (CellRun ruleRanges in matchedRanges)
      {
        // The outer loop goes over the columns of each run and the inner loops over its row spans,
        // so each cell is read with GetCellValue at row k, column j.
        for (var j = ruleRanges.ivk;
             j < ruleRanges.ivl;
             j++)
        {
          foreach (var ruleRange in (IEnumerable<IndexSpan>)
                   ruleRanges.e)
          {
            for (var k = ruleRange.iux;
                 k < ruleRange.iuy;
                 k++)
            {
              // The whole selected rule set is passed for every cell, not only the rules covering
              // it, and a new list is built from the set for each cell.
              var conditionalData = this.PivotTables.AddRule(
                rulesToProcess.ToList(),
                k,
                j,
                this.GetCellValue(k, j, false, true));
              if (conditionalData.Changes != 0)
              {
                allConditionalData.SetValue(
                  new CellRange5(k, j, 1, 1),
                  conditionalData);
              }
            }
          }
        }
      }

      foreach (ConditionalFormat conditional in allConditionalData.Values)
      {
        // The border is changed on the stored ConditionalFormat's own format object.
        var style = conditional.Format;
        if (style != null &&
            style.Border != null &&
            (style.Border.nay &
             (BorderSides.Diagonal |
              BorderSides.DiagonalDown |
              BorderSides.DiagonalUp)) != 0)
        {
          style.Border.h = default(BorderEdge);
          style.Border.j = false;
          style.Border.i = false;
          style.Border.nay &=
            ~(BorderSides.Diagonal |
              BorderSides.DiagonalDown |
              BorderSides.DiagonalUp);
        }
      }

      return allConditionalData;
    }

    /// <summary>
    /// Same selection and evaluation as EvaluateConditionalStyles, except that the overlap starts
    /// from each rule's range combined with rangeClone through q. Only each changed cell's format
    /// code is stored, and it may be null, which ResolveNumberFormats skips.
    /// </summary>
    public RangeMap<string> GetNumberFormatCodes(CellRange5 rangeClone)
    {
      var allFormatCodes = new RangeMap<string>();

      var matchedRanges = new CalcOperand();
      var rulesToProcess = new HashSet<int>();
      for (int j = 0, l = this.PivotTables.Rules.Count; j < l; j++)
      {
        var tempRange = this.PivotTables.Rules[j].c.aa();
        tempRange.q(rangeClone);
        if (!tempRange.j)
        {
          rulesToProcess.Add(j);
          matchedRanges.n(tempRange);
        }
      }

      if (rulesToProcess.Count == 0)
      {
        return allFormatCodes;
      }

      foreach (CellRun ruleRanges in matchedRanges)
      {
        for (var j = ruleRanges.ivk;
             j < ruleRanges.ivl;
             j++)
        {
          foreach (var ruleRange in (IEnumerable<IndexSpan>)
                   ruleRanges.e)
          {
            for (var k = ruleRange.iux;
                 k < ruleRange.iuy;
                 k++)
            {
              var conditionalData = this.PivotTables.AddRule(
                rulesToProcess.ToList(),
                k,
                j,
                this.GetCellValue(k, j, false, true));
              if (conditionalData.Changes != 0)
              {
                allFormatCodes.ac(
                  new CellRange5(k, j, 1, 1),
                  conditionalData.Format.FormatCode);
              }
            }
          }
        }
      }

      return allFormatCodes;
    }

    public int GetCellStyleIndex(int r, int c)
    {
      return this.Charts.GetCellIndex(r, c);
    }

    /// <summary>
    /// Explicit interface member that forwards to GetStyleById.
    /// </summary>
    object Worksheet3.vn(int row)
    {
      return GetStyleById(row);
    }

    public AlignmentInfo GetStyleById(int row)
    {
      return this.Charts.GetWorkbookStyle(row).nhm;
    }

    public void UpdateRegion(int r, int c, int r1, int v, int u)
    {
      this.Charts.SetViewport(r, c, r1, v, u);
    }

    /// <summary>
    /// Format codes are cached in NameIndexes. The first call with a code applies a style carrying
    /// only the format code flag and stores its id; every call then passes the cached id to
    /// ClearRange for the cell. layoutEngine is created on first use.
    /// </summary>
    public void SetNumberFormat(int row, int column, string format)
    {
      int styleId;
      if (layoutEngine is null)
      {
        layoutEngine = this.Book.Events.CreateFormatStore(this);
      }
      if (!this.NameIndexes.ContainsKey(format))
      {
        var cellStyle = new CellFormat4();
        cellStyle.FormatCode = format;
        cellStyle.appliedFlags = StyleParts.FormatCode;
        var styleId2 = layoutEngine.Layout.ApplyStyle(0, cellStyle, true, false);
        this.NameIndexes.Add(format, styleId2);
      }

      this.NameIndexes.TryGetValue(format, out styleId);
      layoutEngine.ClearRange(row, column, styleId);
    }

    public void SetQuotePrefix(int row, int column, bool flag)
    {
      // layoutEngine is created when first needed.
      if (layoutEngine is null)
      {
        layoutEngine = this.Book.Events.CreateFormatStore(this);
      }
      var cellStyle = new CellFormat4();
      cellStyle.QuotePrefix = flag;
      cellStyle.appliedFlags = StyleParts.QuotePrefix;

      layoutEngine.ApplyFormatRange(row, column, cellStyle, true, false);
    }

    /// <summary>
    /// Builds the same quote-prefix style as the single-cell overload and applies it to all ranges
    /// through SetRangesOutline.
    /// </summary>
    public void SetQuotePrefix(IEnumerable<CellRange5> ranges, bool flag)
    {
      if (layoutEngine is null)
      {
        layoutEngine = this.Book.Events.CreateFormatStore(this);
      }
      var cellStyle = new CellFormat4();
      cellStyle.QuotePrefix = flag;
      cellStyle.appliedFlags = StyleParts.QuotePrefix;

      SetRangesOutline(ranges, cellStyle, true);
    }

    /// <summary>
    /// Creates layoutEngine on first use and passes the value to InsertItem.
    /// </summary>
    public void WriteValue(int r, int column, string value)
    {
      if (layoutEngine is null)
      {
        layoutEngine = this.Book.Events.CreateFormatStore(this);
      }
      layoutEngine.InsertItem(r, column, value);
    }

    /// <summary>
    /// Creates layoutEngine on first use and passes the collection to ApplyCellFont.
    /// </summary>
    public void SetRangeFormat(int r, int c, BorderCollection k)
    {
      if (layoutEngine is null)
      {
        layoutEngine = this.Book.Events.CreateFormatStore(this);
      }
      layoutEngine.ApplyCellFont(r, c, k);
    }
  }
}
