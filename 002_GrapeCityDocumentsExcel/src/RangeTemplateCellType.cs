/*
 * Captures a rectangular template range of a worksheet into the cell type's lazily created
 * CellStyle. The constructors resolve the range, falling back to the used range, and call
 * InitProperties. InitProperties fills Layout with the row and column counts, the total height and
 * width in points, per-row and per-column segments as fractions of those totals, a grid of null
 * data, and per-cell styles with merge spans. It then sets a Resolver that holds the bounds and
 * the sheet's JSON. UpdateTemplate swaps the range and rebuilds all of this.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Drawing;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the data cell type for range template data.
    /// </summary>
    public class RangeTemplateCellType : BaseCellType
    {
        private AutoIo.Styles.CellStyle _properties;
        internal RangeTemplateCellType(AutoIo.Styles.CellStyle properties)
        {
            _properties = properties;
        }

        internal AutoIo.Styles.CellStyle CellStyle
        {
            get
            {
                if (_properties == null)
                {
                    // Created on first access when no style was passed in, so an instance without
                    // a worksheet still has a style object to hold properties.
                    _properties = new AutoIo.Styles.CellStyle() { bh = "16" };
                }
                return _properties;
            }
        }

        /// <summary>
        /// Template bounds, set by the constructors or by UpdateTemplate. InitProperties reads them
        /// to build every part of the layout.
        /// </summary>
        private CellRange5 _templateRange;
        /// <summary>
        /// Initialize a new instance of the RangeTemplateCellType class.
        /// </summary>
        /// <param name="worksheet">The worksheet containing the range template.</param>
        /// <param name="row">The zero-based row index of the range template.</param>
        /// <param name="column">The zero-based column index of the range template.</param>
        /// <param name="rowCount">The number of rows in the range template.</param>
        /// <param name="columnCount">The number of columns in the range template.</param>
        public RangeTemplateCellType(IWorksheet worksheet, int row = 0, int column = 0, int rowCount = 0, int columnCount = 0)
        {
            // With a null worksheet the range stays unset and no layout is built; UpdateTemplate
            // can supply one later.
            if (worksheet == null)
            {
                return;
            }
            // A count of zero or less for either dimension selects the whole used range and
            // ignores row and column. The default arguments therefore copy UsedRange's position
            // and size.
            if (rowCount <= 0 || columnCount <= 0)
            {
                _templateRange = new CellRange5(worksheet.UsedRange.Row, worksheet.UsedRange.Column, worksheet.UsedRange.RowCount, worksheet.UsedRange.ColumnCount);
            }
            else
            {
                _templateRange = new CellRange5(row, column, rowCount, columnCount);
            }
            _templateRange.Normalize();
            InitProperties(worksheet);
        }
        /// <summary>
        /// Initialize a new instance of the RangeTemplateCellType class.
        /// </summary>
        /// <param name="range">The range containing the range template.</param>
        public RangeTemplateCellType(IRange range)
            : this(range.Worksheet, range.Row, range.Column, range.RowCount, range.ColumnCount)
        {
        }
        /// <summary>
        /// Update the range template stored in the CellType.
        /// </summary>
        /// <param name="range">The range containing the range template.</param>
        public void UpdateTemplate(IRange range)
        {
            // A null range is ignored and the previous template is kept. The given counts are used
            // as they are, with no used-range fallback.
            if (range == null) return;
            _templateRange = new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount);
            InitProperties(range.Worksheet);
        }

        private void InitProperties(IWorksheet worksheet)
        {
            // The worksheet must be a WorksheetImpl; any other IWorksheet makes the cast throw
            // InvalidCastException.
            Worksheet2 sheet = ((WorksheetImpl)worksheet).SheetDataAccess as Worksheet2;
            // A new Layout replaces any earlier one, and Resolver is reassigned at the end, so
            // running this again keeps nothing of the previous template.
            CellStyle.Layout = new CellTypeLayout();
            CellStyle.Layout.i = _templateRange.RowCount;
            CellStyle.Layout.j = _templateRange.ColumnCount;
            // p and o receive the template's total height and width, converted from pixels to
            // points and rounded to whole points. The loops below divide each row and column by
            // these totals.
            CellStyle.Layout.p = (int)Math.Round(FontMetrics.PixelsToPoints(sheet.GetRowHeightRange(_templateRange.Row, _templateRange.RowCount)));
            CellStyle.Layout.o = (int)Math.Round(FontMetrics.PixelsToPoints(sheet.GetColumnWidthInUnits(RenderTarget.Screen, _templateRange.Column, _templateRange.ColumnCount, true)));

            //data
            StringBuilder data = new StringBuilder();
            // Builds a JSON array with one inner array of nulls per row; 2 rows by 3 columns gives
            // [[null,null,null],[null,null,null]].
            data.Append('[');
            double sum = 0;
            List<CellTypeSegment> rows = new List<CellTypeSegment>();
            List<CellTypeSegment> columns = new List<CellTypeSegment>();
            for (int i = _templateRange.Row; i < _templateRange.Row + _templateRange.RowCount; i++)
            {
                // Each row becomes a fraction of the rounded total p, with c holding the running
                // start. Rows of 20 and 30 points with p = 50 give (0, 0.4) and (0.4, 0.6).
                // Because p is rounded, the fractions need not add up to exactly 1.
                var rowHeight = FontMetrics.PixelsToPoints(sheet.GetRowHeightRange(i, 1)) / CellStyle.Layout.p.Value;
                rows.Add(new CellTypeSegment()
                {
                    c = sum,
                    d = rowHeight,
                });
                sum += rowHeight;
                string[] tempArray = new string[_templateRange.ColumnCount];
                for (int j = 0; j < tempArray.Length; j++)
                {
                    tempArray[j] = "null";
                }
                data.Append('[').Append(String.Join(",", tempArray)).Append(']');
                // The comma goes only between row arrays, so the text stays valid JSON for
                // JToken.Parse below.
                if (i < _templateRange.Row + _templateRange.RowCount - 1)
                {
                    data.Append(',');
                }
            }
            data.Append(']');
            // Reset so that column segments also start at offset 0.
            sum = 0;
            for (int j = _templateRange.Column; j < _templateRange.Column + _templateRange.ColumnCount; j++)
            {
                // Columns follow the same scheme, each dividing by the rounded total width o.
                var colWidth = FontMetrics.PixelsToPoints(sheet.GetColumnWidthInUnits(RenderTarget.Screen, j, 1, true)) / CellStyle.Layout.o.Value;
                columns.Add(new CellTypeSegment()
                {
                    c = sum,
                    d = colWidth,
                });
                sum += colWidth;
            }
            CellStyle.Layout.k = rows;
            CellStyle.Layout.l = columns;
            CellStyle.Layout.n = JToken.Parse(data.ToString());

            //styles & spans

            List<CellRange5> mergedCellRanges = new List<CellRange5>();
            // Holds one CellStyleEntry per template row, each with one CellItem per column, so m
            // mirrors the grid in row-major order.
            List<CellStyleEntry> styleData = new List<CellStyleEntry>();
            for (int i = _templateRange.Row; i < _templateRange.Row + _templateRange.RowCount; i++)
            {
                CellStyleEntry rowEntry = new CellStyleEntry();
                List<AutoIo.Styles.CellItem> rowStyles = new List<AutoIo.Styles.CellItem>();
                rowEntry.b = rowStyles;
                for (int j = _templateRange.Column; j < _templateRange.Column + _templateRange.ColumnCount; j++)
                {
                    RangeTemplateCell com = new RangeTemplateCell();
                    StyleReference style = new StyleReference();
                    style.style = sheet.GetCellFormat(i, j);
                    style.numberFormat = sheet.CellTypes.a(i, j, false);
                    style.data = sheet.CellStyles.a(i, j, false);
                    com.Style = style;
                    // When operand.k spans more than one row or column, the cell is treated as
                    // part of a merged area.
                    var range = sheet.FindCell(i, j);
                    if (range.HasValue)
                    {
                        CalcOperand operand = new CalcOperand();
                        operand.o(_templateRange);
                        operand.q(range.Value);
                        if (operand.k.ColumnCount > 1 || operand.k.RowCount > 1)
                        {
                            com.InMergedArea = true;
                            // Only the first cell met in each merged area records the shares and
                            // MergedArea; later cells of the same area are just marked
                            // InMergedArea.
                            if (!mergedCellRanges.Contains(operand.k))
                            {
                                // Shares are the area's height and width divided by the
                                // template's, both in the sheet's own units. A 2-row area of 40 px
                                // in a 100 px template gives HeightShare 0.4.
                                com.HeightShare = sheet.GetRowHeightRange(operand.k.Row, operand.k.RowCount) / sheet.GetRowHeightRange(_templateRange.Row, _templateRange.RowCount);
                                com.WidthShare = sheet.GetColumnWidthInUnits(RenderTarget.Screen, operand.k.Column, operand.k.ColumnCount, true) / sheet.GetColumnWidthInUnits(RenderTarget.Screen, _templateRange.Column, _templateRange.ColumnCount, true);
                                com.MergedArea = operand.k;
                                mergedCellRanges.Add(operand.k);
                            }
                        }
                    }
                    AutoIo.Styles.CellItem cssStyle = new AutoIo.Styles.CellItem()
                    {
                        Style = WorksheetStyleConverter.BuildWorksheetStyle(com.Style.data, com.Style.numberFormat, com.Style.style, sheet.Book, null),
                    };

                    if (com.InMergedArea)
                    {
                        cssStyle.IsSpan = true;
                        cssStyle.SpanWidth = com.WidthShare;
                        cssStyle.SpanHeight = com.HeightShare;
                        if (!CellRange5.Empty.Equals(com.MergedArea))
                        {
                            cssStyle.Span = new SpanRange()
                            {
                                g = com.MergedArea.RowCount,
                                h = com.MergedArea.ColumnCount,
                                f = com.MergedArea.Column,
                                e = com.MergedArea.Row
                            };
                        }
                    }
                    rowStyles.Add(cssStyle);
                }
                styleData.Add(rowEntry);
            }
            CellStyle.Layout.m = styleData;
            // Resolver stores the template bounds together with ToJson of the whole worksheet, not
            // only the template cells.
            CellStyle.Resolver = new CellTypeBody() { g = false, e = new List<CellTypeBounds>(), h = new CellTypeBounds() { e = _templateRange.Row, f = _templateRange.Column, g = _templateRange.RowCount, h = _templateRange.ColumnCount }, i = worksheet.ToJson() };
        }
    }
}
