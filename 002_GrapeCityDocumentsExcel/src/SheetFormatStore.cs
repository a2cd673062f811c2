using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's cell format store and editor (IWorksheetOperations: Worksheet2.Charts, made by
    /// WorkbookContext.CreateFormatStore). Cells, rows and columns hold style ids, the indexes of the workbook's
    /// cell formats (the xf records of its style sheet, Layout.Styles; 0 is the default format): a
    /// cell shows its own id, else its row's, else its column's, else 0. Edits lay a format over
    /// the ids of the cells (Layout.ApplyStyle / ApplyBorder give the id of the result), and the
    /// ids move with the sheet's row, column and cell inserts and deletes. Beside them the store
    /// keeps each cell's value kind (RowHeights: ValueKind3, what a double stands for). A read
    /// sheet's style indexes (SheetViewState) come in through LoadStyles.
    /// </summary>
    internal partial class SheetFormatStore : IWorksheetOperations
    {
        /// <summary>The automatic gridline colour (a light grey).</summary>
        private const int DefaultGridlineArgb = unchecked((int)0xFFD4D4D4);

        private Worksheet2 sheet;
        private RangeMap<int> cellStyles = new RangeMap<int>(-1, true);
        private AnchorCollection<int> rowStyles = new AnchorCollection<int>(-1, false);
        private AnchorCollection<int> columnStyles = new AnchorCollection<int>(-1, false);
        private RangeMap<int> valueKinds = new RangeMap<int>(0, true);
        private readonly Dictionary<int, CellFormat4> formatCache = new Dictionary<int, CellFormat4>();
        private bool useCache = true;
        private bool dirty;
        private bool suspended;

        public SheetFormatStore(Worksheet2 sheet)
        {
            this.sheet = sheet;
        }

        public Worksheet3 Owner
        {
            get { return this.sheet; }
            set { this.sheet = value as Worksheet2; }
        }

        /// <summary>The workbook's style sheet the style ids index.</summary>
        public StyleSheet Layout => this.sheet?.Book?.Events?.sr;

        /// <summary>The workbook's cache of parsed number formats.</summary>
        public NumberFormatCache Options => this.sheet?.Book?.Events?.NumberFormats;

        /// <summary>The value kind (ValueKind3) of each cell that has one.</summary>
        public RangeMap<int> RowHeights => this.valueKinds;

        public bool IsDirty => this.dirty;

        /// <summary>The outline depth the sheet's styles were last laid out for (SetDepth).</summary>
        public int Depth { get; private set; }

        private void Changed()
        {
            if (!this.suspended)
            {
                this.dirty = true;
            }
        }

        // ---- the read sheet's styles ----

        /// <summary>
        /// Takes the style indexes a sheet reader kept: each cell's, each row's and each run of
        /// columns' (a complemented index ~id stands for id).
        /// </summary>
        public void LoadStyles(SheetViewState state)
        {
            foreach (KeyValuePair<SheetViewState.IntPair, int> entry in state.CellStyles())
            {
                this.cellStyles.aa(entry.Key.Row, entry.Key.Column, StyleId(entry.Value));
            }
            foreach (RangeEntry<int> run in state.RowStyles)
            {
                this.rowStyles.SetValue(run.Start, run.Count, StyleId(run.Value));
            }
            foreach (RangeEntry<int> run in state.ColumnStyles)
            {
                this.columnStyles.SetValue(run.Start, run.Count, StyleId(run.Value));
            }
            this.formatCache.Clear();
            this.Changed();
        }

        private static int StyleId(int index)
        {
            return index < 0 ? ~index : index;
        }

        // ---- style ids ----

        private static int Get(AnchorCollection<int> runs, int index)
        {
            bool isDefault;
            int id = runs.GetValue(index, out isDefault);
            return isDefault ? -1 : id;
        }

        /// <summary>The style id a cell shows: its own, else its row's, else its column's, else 0.</summary>
        public int GetCellIndex(int row, int column)
        {
            int id = this.cellStyles.c(row, column);
            if (id < 0)
            {
                id = Get(this.rowStyles, row);
            }
            if (id < 0)
            {
                id = Get(this.columnStyles, column);
            }
            return id < 0 ? 0 : id;
        }

        public int GetSpanCount(int row, int column)
        {
            return this.GetCellIndex(row, column);
        }

        /// <summary>
        /// The style id every cell of the block shows, as a map (the cells, rows and columns laid
        /// over each other; with fillDefault the cells that have none hold 0).
        /// </summary>
        private RangeMap<int> Resolve(CellRange5 block, bool fillDefault, bool merge = true)
        {
            RangeMap<int> result = new RangeMap<int>(-1, merge);
            if (fillDefault)
            {
                result.ac(block, 0);
            }
            foreach (RangeEntry<int> run in this.columnStyles)
            {
                int start = System.Math.Max(run.Start, block.Column);
                int end = System.Math.Min(run.End, block.EndColumn);
                if (end > start && run.Value >= 0)
                {
                    result.ac(new CellRange5(block.Row, start, block.RowCount, end - start), run.Value);
                }
            }
            foreach (RangeEntry<int> run in this.rowStyles)
            {
                int start = System.Math.Max(run.Start, block.Row);
                int end = System.Math.Min(run.End, block.EndRow);
                if (end > start && run.Value >= 0)
                {
                    result.ac(new CellRange5(start, block.Column, end - start, block.ColumnCount), run.Value);
                }
            }
            RangeMap<int> own = this.cellStyles.au();
            own.ah(block);
            result.z(own);
            return result;
        }

        public RangeMap<int> ResolveRanges(IList<IndexSpan> rows, IList<IndexSpan> columns, bool merge = true)
        {
            RangeMap<int> result = new RangeMap<int>(-1, merge);
            foreach (IndexSpan rowSpan in rows)
            {
                foreach (IndexSpan columnSpan in columns)
                {
                    result.z(this.Resolve(new CellRange5(rowSpan.iux, columnSpan.iux, rowSpan.c, columnSpan.c), true, merge));
                }
            }
            return result;
        }

        public RangeMap<int> ResolveRanges(CalcOperand ranges)
        {
            RangeMap<int> result = new RangeMap<int>(-1, true);
            foreach (CellRange5 range in ranges.ToRanges())
            {
                result.z(this.Resolve(range, true));
            }
            return result;
        }

        /// <summary>The style ids of the cells that have their own (a copy).</summary>
        public RangeMap<int> GetIndices()
        {
            return this.cellStyles.au();
        }

        public RangeMap<int> GetRowIndices()
        {
            return this.cellStyles.au();
        }

        /// <summary>The column styles as a map over row 0.</summary>
        public RangeMap<int> GetOffsets()
        {
            RangeMap<int> map = new RangeMap<int>(-1, true);
            foreach (RangeEntry<int> run in this.columnStyles)
            {
                map.ac(new CellRange5(0, run.Start, 1, run.Count), run.Value);
            }
            return map;
        }

        /// <summary>The row styles as a map over column 0.</summary>
        public RangeMap<int> GetSizes()
        {
            RangeMap<int> map = new RangeMap<int>(-1, true);
            foreach (RangeEntry<int> run in this.rowStyles)
            {
                map.ac(new CellRange5(run.Start, 0, run.Count, 1), run.Value);
            }
            return map;
        }

        /// <summary>The runs of columns with a style (a copy).</summary>
        public AnchorCollection<int> GetIndexRanges()
        {
            return this.columnStyles.Copy();
        }

        /// <summary>The runs of rows with a style (a copy).</summary>
        public AnchorCollection<int> GetIndexRangeList()
        {
            return this.rowStyles.Copy();
        }

        /// <summary>The cells that have a style of their own.</summary>
        public CalcOperand GetCurrentRange()
        {
            return this.cellStyles.av();
        }

        /// <summary>The smallest range holding every cell of the range with a style of its own (Row -1 when none has one).</summary>
        public CellRange5 FindItem(CellRange5 range)
        {
            RangeMap<int> own = this.cellStyles.au();
            own.ah(range);
            CellRange5 bounds = own.n;
            return bounds.IsEmpty ? new CellRange5(-1, -1, 0, 0) : bounds;
        }

        public CellRange5 GetUsedRange(CellRange5 range)
        {
            RangeMap<int> own = this.cellStyles.au();
            own.ah(range);
            return own.n;
        }

        /// <summary>The next cell after the given one, row by row, with a style of its own (-1, -1 when none).</summary>
        public void GetNextCell(int row, int column, out int nextRow, out int nextColumn)
        {
            foreach (RowSpan<int> span in this.cellStyles)
            {
                for (int r = System.Math.Max(span.StartRow, row); r < span.EndRow; r++)
                {
                    foreach (RangeEntry<int> entry in span.Entries)
                    {
                        int c = r == row ? System.Math.Max(entry.Start, column + 1) : entry.Start;
                        if (c < entry.End)
                        {
                            nextRow = r;
                            nextColumn = c;
                            return;
                        }
                    }
                }
            }
            nextRow = -1;
            nextColumn = -1;
        }

        public bool IsWithinBounds(int row, int column)
        {
            return row >= 0 && column >= 0 && row < CalcOperand.MaxRows && column < CalcOperand.MaxColumns;
        }

        public int GetSheetIndex(int index)
        {
            return Get(this.rowStyles, index);
        }

        public int GetColumnIndex(int index)
        {
            return Get(this.columnStyles, index);
        }

        // ---- formats ----

        private CellFormat4 FormatOf(int id)
        {
            StyleSheet styles = this.Layout;
            if (styles == null || styles.Styles == null || id < 0 || id >= styles.Styles.Length)
            {
                return new CellFormat4();
            }
            CellFormat4 format;
            if (!this.useCache || !this.formatCache.TryGetValue(id, out format))
            {
                format = styles.GetFormatAt(id);
                if (this.useCache)
                {
                    this.formatCache[id] = format;
                }
            }
            return format.Clone();
        }

        public CellFormat4 GetCellFormat(int row, int column)
        {
            return this.FormatOf(this.GetCellIndex(row, column));
        }

        /// <summary>The format of a style id.</summary>
        public CellFormat4 GetRowFormat(int row)
        {
            return this.FormatOf(row);
        }

        /// <summary>The format a column's cells show without a style of their own or of their row.</summary>
        public CellFormat4 GetColumnFormat(int column)
        {
            int id = Get(this.columnStyles, column);
            return this.FormatOf(id < 0 ? 0 : id);
        }

        public CellFormat4[,] GetFormatGrid(int row, int column, int rowCount, int columnCount)
        {
            CellFormat4[,] grid = new CellFormat4[rowCount, columnCount];
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < columnCount; c++)
                {
                    grid[r, c] = this.GetCellFormat(row + r, column + c);
                }
            }
            return grid;
        }

        public CellFormatRecord GetWorkbookStyle(int index)
        {
            StyleSheet styles = this.Layout;
            return styles == null || styles.Styles == null || index < 0 || index >= styles.Styles.Length ? default(CellFormatRecord) : styles.Styles[index];
        }

        public CellFormat4 CloneFormat(CellFormat4 format)
        {
            return format == null ? null : format.Clone();
        }

        public void ResetFormat(CellFormat4 format)
        {
            if (format != null)
            {
                format.Clear();
            }
        }

        public ColorValue GetFontDescriptor(ThemeColor2 color)
        {
            WorkbookContext context = this.sheet?.Book?.Events;
            return context == null ? ColorValue.Empty : context.GetColorValue(color);
        }

        /// <summary>The gridline colour: the automatic one when gridlines show, none when they do not.</summary>
        public ColorValue CreateBrush(bool foreground)
        {
            return foreground ? ColorValue.FromArgb(DefaultGridlineArgb) : ColorValue.Empty;
        }

        /// <summary>The line a border edge draws: its style and its colour resolved (an edge without a colour is automatic when useDefault is set).</summary>
        public BorderLine ParseTemplate(BorderEdge edge, bool useDefault = true)
        {
            ThemeColor2 color = edge.Color;
            ColorValue resolved;
            if ((edge.Flags & BorderPartFlags.Color) == BorderPartFlags.Color)
            {
                resolved = this.GetFontDescriptor(color);
            }
            else if (useDefault)
            {
                color.Kind = ColorKind.Auto;
                resolved = this.GetFontDescriptor(color);
            }
            else
            {
                resolved = ColorValue.Empty;
            }
            return new BorderLine(color, resolved, edge.Style);
        }

        /// <summary>The parts every cell of the ranges shares (each cell's format trimmed to what the others agree on).</summary>
        public CellFormat4 CreateSelection(IEnumerable<CellRange5> ranges)
        {
            CellFormat4 common = null;
            foreach (CellRange5 range in ranges)
            {
                foreach (KeyValuePair<int, CalcOperand> group in this.Resolve(range, true).ay())
                {
                    CellFormat4 format = this.FormatOf(group.Key);
                    if (common == null)
                    {
                        common = format;
                    }
                    else
                    {
                        common.Remove(format);
                    }
                }
            }
            return common ?? this.FormatOf(0);
        }

        /// <summary>The format of the first cell of the ranges.</summary>
        public CellFormat4 CreateFormat(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                return this.GetCellFormat(range.Row, range.Column);
            }
            return this.FormatOf(0);
        }

        /// <summary>The borders every cell of the ranges shares.</summary>
        public CellFormat4 CreateBorder(IEnumerable<CellRange5> ranges)
        {
            CellFormat4 common = this.CreateSelection(ranges);
            common.appliedFlags &= StyleParts.Border;
            return common;
        }

        // ---- edits ----

        private void SetId(CellRange5 range, int id)
        {
            if (id < 0)
            {
                this.cellStyles.ak(range);
            }
            else
            {
                this.cellStyles.ac(range, id);
            }
            this.Changed();
        }

        /// <summary>Gives every cell of the ranges the id its present one becomes.</summary>
        private void Edit(IEnumerable<CellRange5> ranges, System.Func<int, int> edit)
        {
            if (this.Layout == null)
            {
                return;
            }
            foreach (CellRange5 range in ranges)
            {
                foreach (KeyValuePair<int, CalcOperand> group in this.Resolve(range, true).ay())
                {
                    this.cellStyles.ad(group.Value, edit(group.Key));
                }
            }
            this.Changed();
        }

        /// <summary>Lays the format over the cells' (overwrite: its set parts replace theirs; else they fill only what the cells lack).</summary>
        public void ApplyStyle(IEnumerable<CellRange5> ranges, CellFormat4 format, bool overwrite = true)
        {
            this.Edit(ranges, id => this.Layout.ApplyStyle(id, format, overwrite, false));
        }

        /// <summary>As the other ApplyStyle; keepExisting marks every laid part as the cells' own even where it changes nothing.</summary>
        public void ApplyStyle(CalcOperand ranges, CellFormat4 format, bool overwrite = true, bool keepExisting = false)
        {
            this.Edit(ranges.ToRanges(), id => this.Layout.ApplyStyle(id, format, overwrite, keepExisting));
        }

        /// <summary>Gives the cells the format in place of theirs.</summary>
        public void ApplyStyleToRange(CalcOperand ranges, CellFormat4 format)
        {
            this.Edit(ranges.ToRanges(), id => this.Layout.ApplyStyle(0, format, true, false));
        }

        public void SetCellFormat(int row, int column, CellFormat4 format)
        {
            this.SetCellFormat(new CellRange5(row, column, 1, 1), format);
        }

        /// <summary>Gives the cells the format (null: the cells lose their own style).</summary>
        public void SetCellFormat(CellRange5 range, CellFormat4 format)
        {
            if (format == null || this.Layout == null)
            {
                this.SetId(range, -1);
                return;
            }
            this.SetId(range, this.Layout.ApplyStyle(0, format, true, false));
        }

        /// <summary>Lays the format over one cell (index and count are its row and column).</summary>
        public void ApplyFormatRange(int index, int count, CellFormat4 format, bool isRow, bool overwrite = false)
        {
            this.Edit(new[] { new CellRange5(index, count, 1, 1) }, id => this.Layout.ApplyStyle(id, format, isRow, overwrite));
        }

        /// <summary>
        /// Lays the borders over the ranges: a range's outer edges go to the cells on its sides, its
        /// inside lines (horizontal, vertical) to the edges of the cells within it, the diagonals to
        /// every cell. Whole rows or columns take the borders as they are.
        /// </summary>
        public void ApplyBorder(IEnumerable<CellRange5> ranges, BorderCollection borders, bool outline = true, bool inside = true)
        {
            foreach (CellRange5 range in ranges)
            {
                if (range.Row < 0 || range.Column < 0 || range.RowCount >= 1048576 || range.ColumnCount >= 16384)
                {
                    this.Edit(new[] { range }, id => this.Layout.ApplyBorder(id, borders, outline, inside));
                    continue;
                }
                foreach (var rows in Bands(range.Row, range.RowCount))
                {
                    foreach (var columns in Bands(range.Column, range.ColumnCount))
                    {
                        BorderCollection part = borders.b();
                        BorderSides sides = borders.nay & ~(BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom | BorderSides.Horizontal | BorderSides.Vertical);
                        part.nbb = rows.First ? borders.nbb : borders.f;
                        part.nbc = rows.Last ? borders.nbc : borders.f;
                        part.naz = columns.First ? borders.naz : borders.g;
                        part.nba = columns.Last ? borders.nba : borders.g;
                        part.f = default(BorderEdge);
                        part.g = default(BorderEdge);
                        sides |= (borders.nay & (rows.First ? BorderSides.Top : BorderSides.Horizontal)) != 0 ? BorderSides.Top : BorderSides.None;
                        sides |= (borders.nay & (rows.Last ? BorderSides.Bottom : BorderSides.Horizontal)) != 0 ? BorderSides.Bottom : BorderSides.None;
                        sides |= (borders.nay & (columns.First ? BorderSides.Left : BorderSides.Vertical)) != 0 ? BorderSides.Left : BorderSides.None;
                        sides |= (borders.nay & (columns.Last ? BorderSides.Right : BorderSides.Vertical)) != 0 ? BorderSides.Right : BorderSides.None;
                        part.nay = sides;
                        CellRange5 block = new CellRange5(rows.Start, columns.Start, rows.Count, columns.Count);
                        this.Edit(new[] { block }, id => this.Layout.ApplyBorder(id, part, outline, inside));
                    }
                }
            }
        }

        /// <summary>The first line of a span, the lines between, and the last line (one band when the span is one line).</summary>
        private static IEnumerable<(int Start, int Count, bool First, bool Last)> Bands(int start, int count)
        {
            yield return (start, 1, true, count == 1);
            if (count > 2)
            {
                yield return (start + 1, count - 2, false, false);
            }
            if (count > 1)
            {
                yield return (start + count - 1, 1, false, true);
            }
        }

        public void ApplyBorder(CellRange5 range, BorderCollection borders, bool outline = true, bool inside = true)
        {
            this.ApplyBorder(new[] { range }, borders, outline, inside);
        }

        /// <summary>Lays the borders over one cell (index and count are its row and column).</summary>
        public void ApplyFontRange(int index, int count, BorderCollection borders, bool isRow = true, bool overwrite = true)
        {
            this.ApplyBorder(new CellRange5(index, count, 1, 1), borders, isRow, overwrite);
        }

        public void ApplyCellFont(int row, int column, BorderCollection borders)
        {
            this.ApplyBorder(new CellRange5(row, column, 1, 1), borders, true, false);
        }

        /// <summary>Gives one cell (index and count are its row and column) the style id value.</summary>
        public void ClearRange(int index, int count, int value)
        {
            this.SetId(new CellRange5(index, count, 1, 1), value);
        }

        /// <summary>Gives the block the style id in the last argument.</summary>
        public void SetViewport(int row, int column, int rowCount, int columnCount, int zoom)
        {
            this.SetId(new CellRange5(row, column, rowCount, columnCount), zoom);
        }

        /// <summary>Gives count rows from index the style id value.</summary>
        public void SetRangeValues(int index, int count, int value)
        {
            this.rowStyles.SetValue(index, count, value);
            this.Changed();
        }

        /// <summary>Takes the style of count rows from index away.</summary>
        public void SetRangeSize(int index, int count)
        {
            this.rowStyles.ClearRange(index, count);
            this.Changed();
        }

        /// <summary>The cells of the ranges take the default format again (0 where a row or column style would show through).</summary>
        public void ApplyItems(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                this.cellStyles.ak(range);
                RangeMap<int> shown = this.Resolve(range, false);
                this.cellStyles.ad(shown.av(), 0);
            }
            this.Changed();
        }

        /// <summary>Each range (a merged area) takes the style of its top-left cell.</summary>
        public void RemoveItems(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                this.cellStyles.ac(range, this.GetCellIndex(range.Row, range.Column));
            }
            this.Changed();
        }

        /// <summary>Gives the cells of the ranges the named style of the name (the workbook's built-in ones made on first use).</summary>
        public void AssignText(IEnumerable<CellRange5> ranges, string text)
        {
            StyleSheet styles = this.Layout;
            CellRefEntry entry;
            int refIndex;
            if (styles == null || text == null || !styles.GetOrAddNamedStyleRef(text, out entry, out refIndex))
            {
                return;
            }
            this.Edit(ranges, id => styles.ApplyCellRef(id, entry, refIndex));
        }

        public void AssignText(CalcOperand ranges, string text)
        {
            this.AssignText(ranges.ToRanges(), text);
        }

        public void SetCellText(int row, int column, string text)
        {
            this.AssignText(new[] { new CellRange5(row, column, 1, 1) }, text);
        }

        public void InsertItem(int row, int column, string text)
        {
            this.SetCellText(row, column, text);
        }

        /// <summary>The number format code of every cell with a style of its own.</summary>
        public RangeMap<string> ItemNames
        {
            get
            {
                RangeMap<string> codes = new RangeMap<string>(null, true);
                foreach (KeyValuePair<int, CalcOperand> group in this.cellStyles.ay())
                {
                    codes.ad(group.Value, this.FormatOf(group.Key).FormatCode);
                }
                return codes;
            }
            set { this.SetItems(value); }
        }

        public void SetItemNames(RangeMap<string> names, bool notify = true)
        {
            bool wasSuspended = this.suspended;
            this.suspended = !notify;
            this.SetItems(names);
            this.suspended = wasSuspended;
        }

        /// <summary>Gives each cell of the map the number format code the map holds for it.</summary>
        public void SetItems(RangeMap<string> items)
        {
            if (items == null || this.Layout == null)
            {
                return;
            }
            foreach (KeyValuePair<string, CalcOperand> group in items.ay())
            {
                CellFormat4 format = new CellFormat4();
                format.FormatCode = group.Key;
                format.appliedFlags = StyleParts.FormatCode;
                this.Edit(group.Value.ToRanges(), id => this.Layout.ApplyStyle(id, format, true, false));
            }
        }

        /// <summary>Takes the cells' value kinds.</summary>
        public void SetItems(RangeMap<int> items)
        {
            this.valueKinds = items == null ? new RangeMap<int>(0, true) : items.au();
            this.Changed();
        }

        // ---- row, column and cell changes ----

        /// <summary>Inserts rows.</summary>
        public void ShiftRows(int index, int count)
        {
            this.cellStyles = SheetShiftBase<int>.Shift(this.cellStyles, index, count, true);
            this.valueKinds = SheetShiftBase<int>.Shift(this.valueKinds, index, count, true);
            this.rowStyles.InsertAfter(index - 1, count);
            this.Changed();
        }

        /// <summary>Deletes rows.</summary>
        public void InsertCells(int index, int count)
        {
            this.cellStyles = SheetShiftBase<int>.Shift(this.cellStyles, index, -count, true);
            this.valueKinds = SheetShiftBase<int>.Shift(this.valueKinds, index, -count, true);
            this.rowStyles.DeleteRange(index, count);
            this.Changed();
        }

        /// <summary>Inserts columns.</summary>
        public void ShiftColumns(int index, int count)
        {
            this.cellStyles = SheetShiftBase<int>.Shift(this.cellStyles, index, count, false);
            this.valueKinds = SheetShiftBase<int>.Shift(this.valueKinds, index, count, false);
            this.columnStyles.InsertAfter(index - 1, count);
            this.Changed();
        }

        /// <summary>Deletes columns.</summary>
        public void DeleteCells(int index, int count)
        {
            this.cellStyles = SheetShiftBase<int>.Shift(this.cellStyles, index, -count, false);
            this.valueKinds = SheetShiftBase<int>.Shift(this.valueKinds, index, -count, false);
            this.columnStyles.DeleteRange(index, count);
            this.Changed();
        }

        /// <summary>Inserts the cells of the block, shifting right (force) or down.</summary>
        public bool TryMergeRange(int row, int column, int rowCount, int columnCount, bool force)
        {
            CellRange5 range = new CellRange5(row, column, rowCount, columnCount);
            this.cellStyles = SheetShiftBase<int>.ShiftBlock(this.cellStyles, range, force, true);
            this.valueKinds = SheetShiftBase<int>.ShiftBlock(this.valueKinds, range, force, true);
            this.Changed();
            return true;
        }

        /// <summary>Deletes the cells of the block, shifting left (force) or up.</summary>
        public bool TrySplitRange(int row, int column, int rowCount, int columnCount, bool force)
        {
            CellRange5 range = new CellRange5(row, column, rowCount, columnCount);
            this.cellStyles = SheetShiftBase<int>.ShiftBlock(this.cellStyles, range, force, false);
            this.valueKinds = SheetShiftBase<int>.ShiftBlock(this.valueKinds, range, force, false);
            this.Changed();
            return true;
        }

        /// <summary>Whether rows can be inserted at index: no cell of the last count rows (pushed off the sheet) has a style of its own.</summary>
        public bool IsCellEmpty(int index, int count)
        {
            return !this.cellStyles.ai(new CellRange5(CalcOperand.MaxRows - count, 0, count, CalcOperand.MaxColumns));
        }

        /// <summary>Whether columns can be inserted at index: no cell of the last count columns has a style of its own.</summary>
        public bool IsRangeEmpty(int index, int count)
        {
            return !this.cellStyles.ai(new CellRange5(0, CalcOperand.MaxColumns - count, CalcOperand.MaxRows, count));
        }

        /// <summary>
        /// The cells' style ids of the source block copied to the block at row and column of the
        /// target store (another workbook's formats are copied into its style sheet first).
        /// </summary>
        private void CopyBlock(CellRange5 source, int row, int column, SheetFormatStore target)
        {
            CellRange5 destination = new CellRange5(row, column, source.RowCount, source.ColumnCount);
            RangeMap<int> ids = this.Resolve(source, false);
            RangeMap<int> kinds = this.valueKinds.au();
            kinds.ah(source);
            if (!ReferenceEquals(this.Layout, target.Layout) && this.Layout != null && target.sheet != null)
            {
                RangeMap<int> mapped = new RangeMap<int>(-1, true);
                foreach (KeyValuePair<int, CalcOperand> group in ids.ay())
                {
                    mapped.ad(group.Value, this.Layout.CopyCellFormatFrom(group.Key, target.sheet.Book));
                }
                ids = mapped;
            }
            RangeMap<int> moved = new RangeMap<int>(-1, true);
            ids.x(source, destination, moved);
            target.cellStyles.ak(destination);
            target.cellStyles.z(moved);
            RangeMap<int> movedKinds = new RangeMap<int>(0, true);
            kinds.x(source, destination, movedKinds);
            target.valueKinds.ak(destination);
            target.valueKinds.z(movedKinds);
            target.Changed();
        }

        public bool TryCopyCell(CellRange5 source, int row, int column, IWorksheetOperations target)
        {
            return this.Copy(source, row, column, target);
        }

        public bool Copy(CellRange5 source, int row, int column, IWorksheetOperations target)
        {
            SheetFormatStore other = target as SheetFormatStore;
            if (other == null || source.IsEmpty)
            {
                return false;
            }
            this.CopyBlock(source, row, column, other);
            return true;
        }

        /// <summary>The source block repeated over the destination, across and down, as often as it fits (at least once).</summary>
        public bool Copy(CellRange5 source, CellRange5 destination, IWorksheetOperations target)
        {
            SheetFormatStore other = target as SheetFormatStore;
            if (other == null || source.IsEmpty)
            {
                return false;
            }
            int rows = System.Math.Max(1, destination.RowCount / source.RowCount);
            int columns = System.Math.Max(1, destination.ColumnCount / source.ColumnCount);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    this.CopyBlock(source, destination.Row + r * source.RowCount, destination.Column + c * source.ColumnCount, other);
                }
            }
            return true;
        }

        /// <summary>
        /// Reorders the lines of the block as a sort does: positions[i] is where line i of the block
        /// (a row, or a column with byColumns) goes.
        /// </summary>
        public void FillRange(int row, int column, int rowCount, int columnCount, bool fill, int[] values)
        {
            this.cellStyles = SheetShiftBase<int>.ReorderLines(this.cellStyles, new CellRange5(row, column, rowCount, columnCount), fill, values, -1);
            this.valueKinds = SheetShiftBase<int>.ReorderLines(this.valueKinds, new CellRange5(row, column, rowCount, columnCount), fill, values, 0);
            this.Changed();
        }

        // ---- the store itself ----

        public double GetColumnWidth(int column)
        {
            return this.sheet == null ? 0d : this.sheet.GetColumnWidth(column, true);
        }

        /// <summary>An A1 reference list of the ranges ("A1:B2,C3").</summary>
        public string BuildFormula(IEnumerable<CellRange5> ranges)
        {
            StringBuilder text = new StringBuilder();
            foreach (CellRange5 range in ranges)
            {
                if (text.Length > 0)
                {
                    text.Append(',');
                }
                text.Append(VisibilityConverter.ColumnLetters(range.Column)).Append(range.Row + 1);
                if (range.RowCount > 1 || range.ColumnCount > 1)
                {
                    text.Append(':').Append(VisibilityConverter.ColumnLetters(range.EndColumn - 1)).Append(range.EndRow);
                }
            }
            return text.ToString();
        }

        /// <summary>The position of the range among the style blocks of the cells (-1 when no block starts at it).</summary>
        public int IndexOf(CellRange5 range)
        {
            int index = 0;
            foreach (CellRange5 block in this.cellStyles.ToRanges())
            {
                if (block.Row == range.Row && block.Column == range.Column)
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>Gives the range the style id of the style block at index (the default when there is none).</summary>
        public void InsertItem(CellRange5 range, int index)
        {
            int id = 0;
            int position = 0;
            foreach (CellRange5 block in this.cellStyles.ToRanges())
            {
                if (position++ == index)
                {
                    id = this.cellStyles.c(block.Row, block.Column);
                    break;
                }
            }
            this.SetId(range, id);
        }

        /// <summary>Holds back (true) or lets through the marking of changes.</summary>
        public void SetFlagState(bool value)
        {
            this.suspended = value;
        }

        public void SetDepth(int depth)
        {
            this.Depth = depth;
        }

        /// <summary>Whether formats read by style id are kept between reads (until ResetLayout).</summary>
        public void SetAutoFit(bool value = true)
        {
            this.useCache = value;
            if (!value)
            {
                this.formatCache.Clear();
            }
        }

        /// <summary>Forgets the formats kept by style id (the style sheet may have changed them).</summary>
        public void ResetLayout()
        {
            this.formatCache.Clear();
        }

        /// <summary>Marks the store as saved: no change since.</summary>
        public void Refresh()
        {
            this.dirty = false;
        }

        /// <summary>Joins the neighbouring style runs of rows and columns that hold the same id.</summary>
        public void Normalize()
        {
            this.rowStyles.JoinEqualRuns();
            this.columnStyles.JoinEqualRuns();
        }

        /// <summary>A copy of the store for a sheet of the workbook (the style ids copied into its style sheet when it is another); its owner is set by the copying sheet.</summary>
        public SheetModel GetPrintArea(IWorkbook2 workbook)
        {
            SheetFormatStore copy = new SheetFormatStore(this.sheet);
            StyleSheet target = ((StyleSourceHost)workbook.Events).j;
            bool other = this.Layout != null && !ReferenceEquals(this.Layout, target);
            foreach (KeyValuePair<int, CalcOperand> group in this.cellStyles.ay())
            {
                copy.cellStyles.ad(group.Value, other ? this.Layout.CopyCellFormatFrom(group.Key, workbook) : group.Key);
            }
            foreach (RangeEntry<int> run in this.rowStyles)
            {
                copy.rowStyles.SetValue(run.Start, run.Count, other ? this.Layout.CopyCellFormatFrom(run.Value, workbook) : run.Value);
            }
            foreach (RangeEntry<int> run in this.columnStyles)
            {
                copy.columnStyles.SetValue(run.Start, run.Count, other ? this.Layout.CopyCellFormatFrom(run.Value, workbook) : run.Value);
            }
            copy.valueKinds = this.valueKinds.au();
            return copy;
        }
    }
}
