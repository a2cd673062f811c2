using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's cells in its JSON part (sheetData), as SheetDataReader reads them back: an entry
    /// per row that has settings or cells, named by the row's index, holding the row's height (h,
    /// custom heights only), hidden (v), collapsed (f), outline level (l), custom format, style
    /// index (e) and tag, and an entry per cell named by its column's index: the formula (f, with
    /// its range r and a for an array formula), the value (n a number, v a shared string's id or
    /// an error or other value as its JSON object, b a logical), the style index (e), the attachment
    /// id (d) and the cell's tag, alternative text and binding path (lossless); then the sheet's row
    /// and column counts. The rows, cells and styles are those of the sheet part's layout
    /// (WorksheetPart.BuildLayout); a formula's cached text, which has no shared string, is left
    /// out (the formula is worked out again on load).
    /// </summary>
    internal class SheetDataPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        private readonly IReadOnlyDictionary<IntPoint, string> attachmentIds;

        private readonly WorksheetPart part;

        public SheetDataPart(Worksheet2 worksheet, WorkbookExportContext context, IReadOnlyDictionary<IntPoint, string> attachmentIds, WorksheetPart part)
            : base("sheetData", context)
        {
            this.worksheet = worksheet;
            this.attachmentIds = attachmentIds;
            this.part = part;
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            WorksheetLayout layout = part.BuildLayout();
            SortedDictionary<int, List<IndexSpan>> cells = new SortedDictionary<int, List<IndexSpan>>();
            if (layout.CellSpans != null)
            {
                foreach (CellRun run in layout.CellSpans)
                {
                    for (int row = run.ivk; row < run.ivl; row++)
                    {
                        List<IndexSpan> spans;
                        if (!cells.TryGetValue(row, out spans))
                        {
                            spans = new List<IndexSpan>();
                            cells.Add(row, spans);
                        }
                        spans.AddRange(run.e);
                    }
                }
            }
            SortedSet<int> rows = new SortedSet<int>(cells.Keys);
            if (layout.Rows != null)
            {
                foreach (IndexSpan span in layout.Rows)
                {
                    for (int row = span.iux; row < span.iuy; row++)
                    {
                        rows.Add(row);
                    }
                }
            }
            FormulaXmlWriter formulas = layout.Cells as FormulaXmlWriter;
            foreach (int row in rows)
            {
                List<IndexSpan> spans;
                cells.TryGetValue(row, out spans);
                WriteRow(writer, layout, formulas, row, spans);
            }
            writer.WriteIntProperty("rowCount", layout.RowCount);
            writer.WriteIntProperty("colCount", layout.ColumnCount);
        }

        private void WriteRow(JsonWriterBase writer, WorksheetLayout layout, FormulaXmlWriter formulas, int row, List<IndexSpan> spans)
        {
            ISheet rows = worksheet.Rows;
            bool noHeight;
            double height = rows.HeightOverrides.GetValue(row, out noHeight);
            bool hidden = rows.HiddenRanges.b(row);
            bool noLevel;
            int level = rows.at.GetValue(row, out noLevel);
            bool collapsed = rows.au.Contains(row);
            bool customFormat = rows.FontRanges.b(row);
            int style = layout.RowStyleRanges == null ? -1 : layout.RowStyleRanges.GetValue(row);
            object tag = worksheet.RowOptions.f.GetCellValue(row, 0);
            bool started = false;
            if (!noHeight || hidden || (!noLevel && level > 0) || collapsed || customFormat || style >= 0 || tag != null)
            {
                Start(writer, row, ref started);
                if (!noHeight)
                {
                    writer.WriteDoubleProperty("h", height);
                }
                if (hidden)
                {
                    writer.WriteBoolProperty("v", true);
                }
                if (collapsed)
                {
                    writer.WriteBoolProperty("f", true);
                }
                if (!noLevel && level > 0)
                {
                    writer.WriteIntProperty("l", level);
                }
                if (customFormat)
                {
                    writer.WriteBoolProperty("customFormat", true);
                }
                if (style >= 0)
                {
                    writer.WriteIntProperty("e", style);
                }
                if (tag != null)
                {
                    SheetSerializer.WriteTag(writer, tag);
                }
            }
            if (spans != null)
            {
                HashSet<int> done = new HashSet<int>();
                foreach (IndexSpan span in spans)
                {
                    for (int column = span.iux; column < span.iuy; column++)
                    {
                        if (done.Add(column))
                        {
                            WriteCell(writer, layout, formulas, row, column, ref started);
                        }
                    }
                }
            }
            if (started)
            {
                writer.EndObject();
            }
        }

        private static void Start(JsonWriterBase writer, int row, ref bool started)
        {
            if (!started)
            {
                writer.WritePropertyName2(row.ToString(CultureInfo.InvariantCulture));
                writer.BeginObject();
                started = true;
            }
        }

        private void WriteCell(JsonWriterBase writer, WorksheetLayout layout, FormulaXmlWriter formulas, int row, int column, ref bool rowStarted)
        {
            IndexedValue value = worksheet.GetCellTarget(row, column);
            int style = layout.CellStyleRanges == null ? -1 : layout.CellStyleRanges.c(row, column);
            string attachment = null;
            if (attachmentIds != null)
            {
                attachmentIds.TryGetValue(new IntPoint(row, column), out attachment);
            }
            object tag = worksheet.RowOptions.e.GetCellValue(row, column);
            string altText = worksheet.ColumnOptions.e.GetCellValue(row, column) as string;
            string bindingPath = worksheet.CellTexts.e.GetCellValue(row, column);
            string formula = null;
            int rangeIndex = -1;
            CellRange5 range = default(CellRange5);
            if (value != null && value.Index >= 0 && formulas != null)
            {
                formulas.ResolveFormula(row, column, out rangeIndex, out formula, out range);
                // A formula of its own cell: its text is the cell's formula id's (the writer's map
                // holds only the formulas the calculation engine lists, not the sheet's own).
                if (rangeIndex == -1 && formula != null)
                {
                    formula = worksheet.ChartObjects.Calculator.ToText(value.Index, row, column, false, OutputFormat.File, true, false);
                }
            }
            bool hasValue = value != null && value.Value != null;
            bool hasLossless = tag != null || altText != null || !string.IsNullOrEmpty(bindingPath);
            if (!hasValue && formula == null && style < 0 && attachment == null && !hasLossless)
            {
                return;
            }
            Start(writer, row, ref rowStarted);
            writer.WritePropertyName2(column.ToString(CultureInfo.InvariantCulture));
            writer.BeginObject();
            if (formula != null)
            {
                writer.WriteStringProperty("f", formula);
                if (rangeIndex == -2)
                {
                    writer.WriteStringProperty("r", range.ToString());
                    writer.WriteBoolProperty("a", true);
                }
            }
            if (hasValue)
            {
                WriteValue(writer, value, row, column);
            }
            if (style >= 0)
            {
                writer.WriteIntProperty("e", style);
            }
            if (attachment != null)
            {
                writer.WriteStringProperty("d", attachment);
            }
            if (hasLossless)
            {
                writer.WritePropertyName2("lossless");
                writer.BeginObject();
                if (tag != null)
                {
                    SheetSerializer.WriteTag(writer, tag);
                }
                if (altText != null)
                {
                    writer.WriteStringProperty("altText", altText);
                }
                if (!string.IsNullOrEmpty(bindingPath))
                {
                    writer.WriteStringProperty("bindingPath", bindingPath);
                }
                writer.EndObject();
            }
            writer.EndObject();
        }

        /// <summary>
        /// The cell's value: a number (n), a logical (b), a text as its shared string's id (v; a
        /// formula's text result has none and is left out), an error as its JSON object (v), rich
        /// text or another value as the sheet serializer writes it (v).
        /// </summary>
        private void WriteValue(JsonWriterBase writer, IndexedValue value, int row, int column)
        {
            object v = value.Value;
            if (v is double || v is int || v is long || v is float || v is decimal)
            {
                writer.WriteDoubleProperty("n", System.Convert.ToDouble(v, CultureInfo.InvariantCulture));
            }
            else if (v is bool)
            {
                writer.WriteBoolProperty("b", (bool)v);
            }
            else if (v is string)
            {
                int id = worksheet.ChartObjects.GetStringIdAt(row, column);
                if (id >= 0)
                {
                    writer.WriteIntProperty("v", id);
                }
            }
            else if (v is CalcError)
            {
                writer.WritePropertyName2("v");
                SheetSerializer.WriteError((CalcError)v, new JsonWriterBridge(writer));
            }
            else
            {
                writer.WritePropertyName2("v");
                SheetSerializer.WriteObjectValue(worksheet, v, row, column, new JsonWriterBridge(writer));
            }
        }
    }
}
