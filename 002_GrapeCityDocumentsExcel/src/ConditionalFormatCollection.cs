using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's conditional formatting rules (Worksheet2.PivotTables, IConditionalFormats): the
    /// rules in the order they were added (each with its priority, differential format, stop-if-true
    /// flag and the cells it applies to), what they give a cell (the rules that hold the cell met in
    /// priority order, each one's own result with its differential format laid on, the first one
    /// that stops ending the walk), the border lines they draw over a range, and how the rules'
    /// cells follow the rows, columns and cells inserted, deleted, copied, moved, merged and cleared.
    /// </summary>
    internal class ConditionalFormatCollection : IConditionalFormats
    {
        private Worksheet2 sheet;
        private readonly WorkbookContext events;
        private readonly SpreadsheetDocument book;
        private readonly List<ConditionalFormat2> rules = new List<ConditionalFormat2>();

        public ConditionalFormatCollection(Worksheet2 sheet, WorkbookContext events, SpreadsheetDocument book)
        {
            this.sheet = sheet;
            this.events = events;
            this.book = book;
        }

        /// <summary>The sheet the rules format (a copy's collection is given its own sheet).</summary>
        public Worksheet3 Priority
        {
            get { return this.sheet; }
            set { this.sheet = value as Worksheet2; }
        }

        public IList<ConditionalFormat2> Rules
        {
            get { return this.rules; }
        }

        public IList<ConditionalFormat2> Ranges
        {
            get { return this.rules; }
        }

        // ---- what the rules give the cells ----

        /// <summary>What the rules that hold the cell give it, for the value the cell holds.</summary>
        public ConditionalFormat AddRuleAt(int row, int column)
        {
            List<int> indexes = new List<int>();
            for (int i = 0; i < this.rules.Count; i++)
            {
                CalcOperand cells = this.rules[i].c;
                if (cells != null && cells.Contains(row, column))
                {
                    indexes.Add(i);
                }
            }
            object value = this.sheet == null ? null : this.sheet.GetCellValue(row, column, false, true);
            return this.AddRule(indexes, row, column, value);
        }

        /// <summary>
        /// What the rules of the given indexes give the cell holding value: the rules met, in
        /// priority order (the lowest number first), each one's result with its differential format
        /// laid on; what a rule of higher priority set stays; a met rule that stops if true ends the
        /// walk. A cell no rule formats gets a format without changes.
        /// </summary>
        public ConditionalFormat AddRule(IList<int> indexes, int row, int column, object value)
        {
            ConditionalFormat result = new ConditionalFormat();
            if (indexes == null || indexes.Count == 0)
            {
                return result;
            }
            IEnumerable<ConditionalFormat2> ordered = indexes
                .Where(index => index >= 0 && index < this.rules.Count)
                .Select(index => this.rules[index])
                .OrderBy(rule => rule.Priority);
            foreach (ConditionalFormat2 rule in ordered)
            {
                CalcOperand cells = rule.c;
                if (cells == null || !cells.Contains(row, column) || !rule.Matches(this.sheet, row, column, value))
                {
                    continue;
                }
                ConditionalFormat part = rule.Evaluate(row, column, value, this.book == null ? null : this.book.Culture);
                if (part == null)
                {
                    part = new ConditionalFormat();
                }
                CellFormat4 differential = this.GetDifferentialFormat(rule.DxfId);
                if (differential != null)
                {
                    part.Merge(new ConditionalFormat(differential));
                }
                result.Merge(part);
                if (rule.StopIfTrue)
                {
                    break;
                }
            }
            result.UpdateFlags();
            return result;
        }

        /// <summary>The workbook's differential format of the id (its dxfs), null when there is none.</summary>
        private CellFormat4 GetDifferentialFormat(int id)
        {
            if (id < 0 || this.events == null || this.events.Model == null)
            {
                return null;
            }
            CellFormat4[] formats = this.events.Model.Formats;
            if (formats == null || id >= formats.Length || id >= this.events.Model.MaxRow)
            {
                return null;
            }
            return formats[id];
        }

        /// <summary>
        /// The rules over the cells of the row and column spans, one layer a rule: each layer maps
        /// the rule's cells within the spans to the rule's index (the other cells hold -1).
        /// </summary>
        public RangeMapOverlay<int> CombineSpans(IList<IndexSpan> columns, IList<IndexSpan> rows)
        {
            RangeMapOverlay<int> overlay = new RangeMapOverlay<int>();
            if (columns == null || rows == null)
            {
                return overlay;
            }
            for (int i = 0; i < this.rules.Count; i++)
            {
                CalcOperand cells = this.rules[i].c;
                if (cells == null || cells.IsEmpty)
                {
                    continue;
                }
                RangeMap<int> layer = new RangeMap<int>(-1, true);
                foreach (IndexSpan rowSpan in rows)
                {
                    foreach (IndexSpan columnSpan in columns)
                    {
                        CalcOperand part = cells.Clone();
                        part.IntersectWith(new CellRange5(rowSpan.Start, columnSpan.Start, rowSpan.c, columnSpan.c));
                        if (!part.IsEmpty)
                        {
                            layer.ad(part, i);
                        }
                    }
                }
                if (!layer.IsEmpty)
                {
                    overlay.Add(layer);
                }
            }
            return overlay;
        }

        /// <summary>
        /// The cells of the row and column spans that rules hold, column by column: for each column,
        /// the runs of rows that the same rules hold, with the indexes of those rules (the sheet
        /// evaluates them cell by cell over each run).
        /// </summary>
        public ConditionalSpanResult GetRuleSpans(IList<IndexSpan> columns, IList<IndexSpan> rows)
        {
            ConditionalSpanResult result = new ConditionalSpanResult();
            if (columns == null || rows == null || this.rules.Count == 0)
            {
                return result;
            }
            foreach (IndexSpan columnSpan in columns)
            {
                for (int column = columnSpan.Start; column < columnSpan.End; column++)
                {
                    ConditionalColumnBlock block = new ConditionalColumnBlock { ivq = column, ivr = 1 };
                    foreach (IndexSpan rowSpan in rows)
                    {
                        ConditionalRowRun run = null;
                        for (int row = rowSpan.Start; row < rowSpan.End; row++)
                        {
                            List<int> held = new List<int>();
                            for (int i = 0; i < this.rules.Count; i++)
                            {
                                CalcOperand cells = this.rules[i].c;
                                if (cells != null && cells.Contains(row, column))
                                {
                                    held.Add(i);
                                }
                            }
                            if (held.Count == 0)
                            {
                                run = null;
                                continue;
                            }
                            if (run != null && run.ive.SameAs(held))
                            {
                                run.d++;
                                continue;
                            }
                            run = new ConditionalRowRun { ivc = row, d = 1, ive = new ConditionalRuleSet(held) };
                            block.c.Add(run);
                        }
                    }
                    if (block.c.Count > 0)
                    {
                        result.iwv.Add(block);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The border lines the rules draw over the range: a the lines at the cells' left and right
        /// edges (a cell's right edge on the next column's boundary), b those at their top and bottom
        /// edges (a bottom edge on the next row's boundary); where two meet the heavier stays. A
        /// merged area draws the lines its top-left cell's format gives.
        /// </summary>
        public ConditionalBorderLines CreateRule(CellRange5 range, RangeMap<int> mergedIndexes, IList<CellRange5> mergedRanges)
        {
            ConditionalBorderLines result = new ConditionalBorderLines();
            if (this.rules.Count == 0 || this.sheet == null)
            {
                return result;
            }
            CalcOperand covered = new CalcOperand();
            foreach (ConditionalFormat2 rule in this.rules)
            {
                if (rule.c != null)
                {
                    covered.n(rule.c);
                }
            }
            covered.IntersectWith(range);
            if (covered.IsEmpty)
            {
                return result;
            }
            CellFormatList<BorderLine> lefts = new CellFormatList<BorderLine>();
            CellFormatList<BorderLine> rights = new CellFormatList<BorderLine>();
            CellFormatList<BorderLine> tops = new CellFormatList<BorderLine>();
            CellFormatList<BorderLine> bottoms = new CellFormatList<BorderLine>();
            bool any = false;
            foreach (CellRange5 block in covered.ToRanges())
            {
                for (int row = block.Row; row < block.EndRow; row++)
                {
                    for (int column = block.Column; column < block.EndColumn; column++)
                    {
                        CellRange5 area = new CellRange5(row, column, 1, 1);
                        if (mergedRanges != null)
                        {
                            foreach (CellRange5 merged in mergedRanges)
                            {
                                if (merged.ContainsCell(column, row))
                                {
                                    area = merged;
                                    break;
                                }
                            }
                            if (area.Row != row || area.Column != column)
                            {
                                continue;
                            }
                        }
                        ConditionalFormat format = this.AddRuleAt(row, column);
                        BorderCollection border = format.Format == null ? null : format.Format.Border;
                        if (border == null)
                        {
                            continue;
                        }
                        any |= this.AddLine(lefts, new CellRange5(area.Row, area.Column, area.RowCount, 1), border.naz);
                        any |= this.AddLine(rights, new CellRange5(area.Row, area.EndColumn, area.RowCount, 1), border.nba);
                        any |= this.AddLine(tops, new CellRange5(area.Row, area.Column, 1, area.ColumnCount), border.nbb);
                        any |= this.AddLine(bottoms, new CellRange5(area.EndRow, area.Column, 1, area.ColumnCount), border.nbc);
                    }
                }
            }
            if (!any)
            {
                return result;
            }
            lefts.MergeFrom(rights, MaxBorder);
            tops.MergeFrom(bottoms, MaxBorder);
            result.RowLines = lefts;
            result.ColumnLines = tops;
            return result;
        }

        private bool AddLine(CellFormatList<BorderLine> lines, CellRange5 place, BorderEdge edge)
        {
            if (edge.nbf == 0)
            {
                return false;
            }
            BorderLine line = this.sheet.Charts.ParseTemplate(edge, true);
            if (line == null)
            {
                return false;
            }
            lines.SetValue(place, line);
            return true;
        }

        private static BorderLine MaxBorder(BorderLine first, BorderLine second)
        {
            if (first > second || ReferenceEquals(first, second))
            {
                return first;
            }
            return second;
        }

        // ---- the cells the rules hold ----

        public CellRange5 GetUsedRange(CellRange5 range)
        {
            CalcOperand covered = new CalcOperand();
            foreach (ConditionalFormat2 rule in this.rules)
            {
                if (rule.c != null)
                {
                    covered.n(rule.c);
                }
            }
            covered.IntersectWith(range);
            return covered.IsEmpty ? CellRange5.Empty : covered.Bounds;
        }

        /// <summary>The ranges lose their rules (clearing formats): a rule left without cells goes.</summary>
        public void RemoveRanges(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> list = ranges == null ? new List<CellRange5>() : ranges.ToList();
            if (list.Count == 0)
            {
                return;
            }
            this.Edit(cells =>
            {
                if (!list.Any(cells.Intersects))
                {
                    return null;
                }
                CalcOperand rest = cells.Clone();
                rest.Exclude(list);
                return rest;
            });
        }

        /// <summary>Merged areas keep their rules only at their top-left cells.</summary>
        public void MergeRanges(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> list = ranges == null ? new List<CellRange5>() : ranges.Where(r => r.RowCount * (long)r.ColumnCount > 1).ToList();
            if (list.Count == 0)
            {
                return;
            }
            this.Edit(cells =>
            {
                if (!list.Any(cells.Intersects))
                {
                    return null;
                }
                CalcOperand rest = cells.Clone();
                foreach (CellRange5 merged in list)
                {
                    bool keepsFirst = rest.Contains(merged.Row, merged.Column);
                    rest.Exclude(new[] { merged });
                    if (keepsFirst)
                    {
                        rest.Add(new CellRange5(merged.Row, merged.Column, 1, 1));
                    }
                }
                return rest;
            });
        }

        /// <summary>Rows inserted at row: the rules' cells at and below it move down.</summary>
        public void MoveRuleUp(int row, int count)
        {
            this.Shift(map => map.InsertRows(row, count));
        }

        /// <summary>Rows deleted from row: their cells leave the rules, the cells below move up.</summary>
        public void MoveRuleDown(int row, int count)
        {
            this.Shift(map => map.DeleteRows(row, count));
        }

        /// <summary>Columns inserted at column: the rules' cells at and right of it move right.</summary>
        public void ClearRule(int column, int count)
        {
            this.Shift(map => map.InsertColumns(column, count));
        }

        /// <summary>Columns deleted from column: their cells leave the rules, the cells right of them move left.</summary>
        public void ResetRule(int column, int count)
        {
            this.Shift(map => map.DeleteColumns(column, count));
        }

        /// <summary>Cells inserted in the block, the others shifting right or down.</summary>
        public void SetRuleRange(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            this.Shift(map => map.InsertCells(row, column, rowCount, columnCount, shiftRight));
        }

        /// <summary>The block's cells deleted, the others shifting left or up.</summary>
        public void SetRuleRangeStyle(int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            this.Shift(map => map.DeleteCells(row, column, rowCount, columnCount, shiftLeft));
        }

        /// <summary>The block's values moved (a sort): the rules over it work their cached results out again.</summary>
        public void ApplyRuleRange(int row, int column, int rowCount, int columnCount)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (ConditionalFormat2 rule in this.rules)
            {
                if (rule.c != null && rule.c.Intersects(block))
                {
                    rule.ResetCache();
                }
            }
        }

        // ---- copies ----

        /// <summary>The source's rules copied to the destination (tiled over it when it is larger) on the target sheet.</summary>
        public void CopyRule(NameRegistry names, CellRange5 source, CellRange5 destination, IConditionalFormats target)
        {
            int rowStep = Math.Max(source.RowCount, 1);
            int columnStep = Math.Max(source.ColumnCount, 1);
            int rowEnd = destination.RowCount > source.RowCount ? destination.EndRow : destination.Row + 1;
            int columnEnd = destination.ColumnCount > source.ColumnCount ? destination.EndColumn : destination.Column + 1;
            for (int row = destination.Row; row < rowEnd; row += rowStep)
            {
                for (int column = destination.Column; column < columnEnd; column += columnStep)
                {
                    this.CopyRuleTo(names, source, row, column, target);
                }
            }
        }

        /// <summary>
        /// The source's rules copied with their cells to the block of the same size at row, column
        /// on the target sheet, whose rules leave that block first.
        /// </summary>
        public void CopyRuleTo(NameRegistry names, CellRange5 source, int row, int column, IConditionalFormats target)
        {
            if (target == null)
            {
                return;
            }
            CellRange5 place = new CellRange5(row, column, source.RowCount, source.ColumnCount);
            List<ConditionalFormat2> copies = new List<ConditionalFormat2>();
            foreach (ConditionalFormat2 rule in this.rules)
            {
                if (rule.c == null || !rule.c.Intersects(source))
                {
                    continue;
                }
                CalcOperand cells = rule.c.Clone();
                cells.IntersectWith(source);
                cells.Offset(row - source.Row, column - source.Column);
                ConditionalFormat2 copy = rule.Clone();
                copy.Ranges = cells;
                copies.Add(copy);
            }
            target.RemoveRanges(new[] { place });
            foreach (ConditionalFormat2 copy in copies)
            {
                target.Rules.Add(copy);
            }
        }

        /// <summary>The source's rules moved with their cells to row, column on the target sheet (a cut and paste).</summary>
        public void InsertRule(NameRegistry names, CellRange5 source, int row, int column, IConditionalFormats target)
        {
            this.CopyRuleTo(names, source, row, column, target);
            if (!ReferenceEquals(target, this) || row != source.Row || column != source.Column)
            {
                CalcOperand left = new CalcOperand(source);
                if (ReferenceEquals(target, this))
                {
                    left.Exclude(new[] { new CellRange5(row, column, source.RowCount, source.ColumnCount) });
                }
                this.RemoveRanges(left.ToRanges().ToList());
            }
        }

        /// <summary>A copy for a copied sheet: each rule cloned, formatting that sheet.</summary>
        public IConditionalFormats GetRuleAt(Worksheet3 target)
        {
            Worksheet2 targetSheet = target as Worksheet2;
            ConditionalFormatCollection copy = new ConditionalFormatCollection(targetSheet, targetSheet != null ? targetSheet.Book.Events : this.events, targetSheet != null ? targetSheet.Book : this.book);
            foreach (ConditionalFormat2 rule in this.rules)
            {
                copy.rules.Add(rule.Clone());
            }
            return copy;
        }

        // ---- edits of the rules' cells ----

        /// <summary>Each rule's cells as edit gives them (null: unchanged); a rule left without cells goes.</summary>
        private void Edit(Func<CalcOperand, CalcOperand> edit)
        {
            for (int i = this.rules.Count - 1; i >= 0; i--)
            {
                ConditionalFormat2 rule = this.rules[i];
                if (rule.c == null)
                {
                    continue;
                }
                CalcOperand cells = edit(rule.c);
                if (cells == null)
                {
                    continue;
                }
                if (cells.IsEmpty)
                {
                    this.rules.RemoveAt(i);
                    continue;
                }
                rule.Ranges = cells;
                rule.u = true;
            }
        }

        /// <summary>Each rule's cells moved as the shift moves a sheet's cells.</summary>
        private void Shift(Action<RangeMap<int>> shift)
        {
            this.Edit(cells =>
            {
                RangeMap<int> map = new RangeMap<int>(-1, true);
                map.ad(cells, 1);
                shift(map);
                return map.ToCollection();
            });
        }
    }

    /// <summary>
    /// The cells rules hold over a sheet's visible row and column spans (ConditionalFormatCollection.df):
    /// iwv the columns that have any, d whether there is none.
    /// </summary>
    internal sealed class ConditionalSpanResult
    {
        public readonly List<ConditionalColumnBlock> iwv = new List<ConditionalColumnBlock>();

        public bool d
        {
            get { return this.iwv.Count == 0; }
        }
    }

    /// <summary>A block of columns (ivq the first, ivr how many) with its runs of rows (c).</summary>
    internal sealed class ConditionalColumnBlock
    {
        public int ivq;

        public int ivr;

        public readonly List<ConditionalRowRun> c = new List<ConditionalRowRun>();
    }

    /// <summary>A run of rows (ivc the first, d how many) that the same rules (ive) hold.</summary>
    internal sealed class ConditionalRowRun
    {
        public int ivc;

        public int d;

        public ConditionalRuleSet ive;
    }

    /// <summary>The indexes of the rules that hold a run of cells, in the order of the rule list (f).</summary>
    internal sealed class ConditionalRuleSet
    {
        private readonly List<int> indexes;

        public ConditionalRuleSet(List<int> indexes)
        {
            this.indexes = indexes;
        }

        public IList<int> GetIndexes()
        {
            return this.indexes;
        }

        public bool SameAs(List<int> other)
        {
            return other != null && this.indexes.SequenceEqual(other);
        }
    }
}
