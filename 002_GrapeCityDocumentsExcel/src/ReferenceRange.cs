/*
 * Evaluates one rectangular cell reference inside formulas, turning a possibly relative
 * CellReference into concrete rows and columns and then reading, searching, counting and summing
 * the cells it covers. ToRange resolves the reference against the position held by IsBlank: it
 * sets the raw row bounds, the start column and span, and builds one ValueCursor per sheet column
 * in Cells4. GetCursors adds any spilled cursors from cellSource. The evaluation members then
 * share the iteration state RowCursor, ColCursor, Current and started, so ToRange must run before
 * any read, and Prepare before a walk with IsEmpty, IsNumeric or TryGetCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Single-area reference operand; derived types can override CreateChild so that Copy returns
    /// their own type, and Create is a plain factory over the protected constructor.
    /// </summary>
    internal class ReferenceRange : RangeReference
    {
        /// <summary>
        /// The parsed reference being evaluated; Copy assigns it to the copy, and GetPrecedents
        /// passes it through ToRectangle and ApplyRectangle.
        /// </summary>
        public CellReference Reference;
        /// <summary>
        /// Cached result of Sheet; it is set to null whenever IsBlank changes and at the start of
        /// every ToRange, so the sheet is looked up again from the current position.
        /// </summary>
        protected Worksheet4 cachedSheet;
        /// <summary>
        /// Backing field for IsBlank and Owner; its MaxRows, MaxColumns and Limit values supply the
        /// base row and column for relative parts of Reference.
        /// </summary>
        private RangeCursor cursor;
        /// <summary>
        /// When true, relative rows already hold IsBlank.MaxColumns: ToRange adds it into
        /// RawStartA/RawEndA, and StartRow, EndRow and RowOffset then skip adding it again.
        /// </summary>
        private bool offsetIncluded;
        /// <summary>
        /// Row bounds computed by ToRange and wrapped into 0..1048575; they can be stored in either
        /// order, so readers go through RawStart/RawEnd, which sort them.
        /// </summary>
        protected int RawStartA;
        protected int RawEndA;
        /// <summary>
        /// First column of the rectangle after ToRange swaps the two ends into order; ColumnSpan
        /// counts columns from here, including those past the sheet's column count.
        /// </summary>
        protected int StartColumn;
        protected int ColumnSpan;
        /// <summary>
        /// Iteration position shared by IsEmpty, IsNumeric, MoveNextValue and the TryGet methods;
        /// ColCursor indexes the array returned by GetCursors, and RowCursor is relative to the
        /// range start.
        /// </summary>
        protected int RowCursor;
        protected int ColCursor;
        protected int extraFlags;
        /// <summary>
        /// Set by ToRange only when the rectangle reaches past Sheet.ColumnCount and the sheet's
        /// SpillStore.r flag is set; GetCursors appends its entries after Cells4.
        /// </summary>
        protected SpillResultSet cellSource;
        /// <summary>
        /// One ValueCursor per column that lies inside the sheet; the array is rebuilt only when
        /// its length changes, so existing cursors are reused across ToRange calls.
        /// </summary>
        protected ValueCursor[] Cells4;
        /// <summary>
        /// Cursor for the column currently being read; null when the range has no cursors, and
        /// GetValue then answers with ErrorValue2.
        /// </summary>
        protected ValueCursor Current;
        /// <summary>
        /// Last valid row and column cursor values; Prepare sets them from RowCount and
        /// ColumnCount, and ApplyUsedRange can lower MaxColCursor afterwards.
        /// </summary>
        protected int MaxRowCursor;
        protected int MaxColCursor;
        /// <summary>
        /// Set by Prepare and ResetCursor so that the first advance call answers true without
        /// moving, which yields the first cell before any step.
        /// </summary>
        protected bool started;
        /// <summary>
        /// True when ToRange found no sheet for the reference; several methods then answer #REF! or
        /// #VALUE! without reading cursors.
        /// </summary>
        protected bool hasNoSheet;
        /// <summary>
        /// Holds #REF! when there is no sheet and is emptied by ToRange otherwise; most read
        /// methods check it first and stop on an error.
        /// </summary>
        protected CalcValue ErrorValue2;
        /// <summary>
        /// Answers the resolved sheet, so it is null whenever Sheet cannot be found or the found
        /// sheet's views are detached.
        /// </summary>
        public override IWorksheet3 Workbook
        {
            get
            {
                return Sheet;
            }
        }
        /// <summary>
        /// False when the start row lies below the end row; for example RawStartA 7 and RawEndA 2
        /// gives false, so RawStart answers 2 and RawEnd answers 7.
        /// </summary>
        private bool IsOrdered
        {
            get
            {
                return RawStartA <= RawEndA;
            }
        }
        /// <summary>
        /// Picks the relative flag that belongs to whichever raw bound ends up as the start row, so
        /// that a reversed reference keeps each flag with its own row.
        /// </summary>
        private bool StartIsRelative
        {
            get
            {
                if (IsOrdered)
                    return Reference.IsRowRelative;
                return Reference.IsLastRowRelative;
            }
        }
        /// <summary>
        /// Mirror of StartIsRelative for the row that ends up as the end row.
        /// </summary>
        private bool EndIsRelative
        {
            get
            {
                if (IsOrdered)
                    return Reference.IsLastRowRelative;
                return Reference.IsRowRelative;
            }
        }
        /// <summary>
        /// The position object the reference is resolved against; assigning a different object
        /// clears cachedSheet because Sheet is found through IsBlank.Sheet2, while assigning the
        /// same object keeps the cache.
        /// </summary>
        public RangeCursor IsBlank
        {
            get
            {
                return cursor;
            }

            set
            {
                if (!object.ReferenceEquals(cursor, value))
                {
                    cursor = value;
                    cachedSheet = null;
                }
            }
        }
        /// <summary>
        /// Same object as IsBlank; the setter casts with as, so a value that is not a RangeCursor
        /// leaves IsBlank null.
        /// </summary>
        public override IEvaluationOptions Owner
        {
            get
            {
                return this.IsBlank;
            }

            set
            {
                this.IsBlank = value as RangeCursor;
            }
        }
        public override OperandKind Kind
        {
            get
            {
                return OperandKind.Reference;
            }
        }
        public override bool IsSingleCell
        {
            get
            {
                return this.RowCount > 1 || this.ColumnCount > 1;
            }
        }
        public override bool IsSingleRow
        {
            get
            {
                return Reference.IsAbsolute;
            }
        }
        public override bool IsSingleColumn
        {
            get
            {
                return Reference.IsRowAbsolute;
            }
        }
        /// <summary>
        /// Yields the one Reference this range wraps; replacing the sequence is not supported and
        /// throws.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<CellReference> Cells
        {
            get
            {
                yield return Reference;
            }

            set
            {
                throw new System.InvalidOperationException();
            }
        }
        public override int AreaCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Narrows whole-column or whole-row references to the sheet's used range; a range is
        /// whole-column when RowCount is 1048576 and whole-row when ColumnCount is 16384.
        /// </summary>
        public void ApplyUsedRange()
        {
            // For a whole column, RawEndA becomes used.EndRow, which also shrinks RowCount, EndRow
            // and everything read through them.
            bool wholeColumn = this.RowCount == 1048576;
            bool wholeRow = this.ColumnCount == 16384;
            if (wholeColumn || wholeRow)
            {
                CellRange5 used = Sheet.GetUsedRange(new CellRange5(0, 0, 1048576, 16384));
                if (wholeColumn)
                    RawEndA = used.EndRow;
                // Prepare resets MaxColCursor from ColumnCount, so this trim holds only if
                // ApplyUsedRange runs after Prepare.
                if (wholeRow)
                    MaxColCursor = used.EndColumn;
            }
        }

        public override int AreaStart
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Exposes the current row cursor value.
        /// </summary>
        public override int LastArea
        {
            get
            {
                return RowCursor;
            }
        }

        /// <summary>
        /// Exposes the current column cursor value.
        /// </summary>
        public override int FirstRowIndex
        {
            get
            {
                return ColCursor;
            }
        }

        /// <summary>
        /// Absolute start row on the sheet: for a relative start without offsetIncluded,
        /// IsBlank.MaxColumns is added, e.g. RawStart 3 and MaxColumns 2 give 5.
        /// </summary>
        public int StartRow
        {
            get
            {
                int row = RawStart;
                if (StartIsRelative && !offsetIncluded)
                    row += this.IsBlank.MaxColumns;
                return row;
            }
        }

        public int StartColumnIndex
        {
            get
            {
                return StartColumn;
            }
        }

        /// <summary>
        /// Same rule as StartRow applied to the end row, e.g. RawEnd 6 with a relative end and
        /// MaxColumns 2 gives 8.
        /// </summary>
        public int EndRow
        {
            get
            {
                int row = RawEnd;
                if (EndIsRelative && !offsetIncluded)
                    row += this.IsBlank.MaxColumns;
                return row;
            }
        }

        /// <summary>
        /// Inclusive count: StartRow 5 and EndRow 9 give 5 rows.
        /// </summary>
        public override int RowCount
        {
            get
            {
                return EndRow - StartRow + 1;
            }
        }

        public override int ColumnCount
        {
            get
            {
                return ColumnSpan;
            }
        }

        /// <summary>
        /// Smaller of the two raw row bounds, chosen through IsOrdered.
        /// </summary>
        public int RawStart
        {
            get
            {
                if (IsOrdered)
                {
                    return RawStartA;
                }
                return RawEndA;
            }
        }

        /// <summary>
        /// Larger of the two raw row bounds, chosen through IsOrdered.
        /// </summary>
        public int RawEnd
        {
            get
            {
                if (IsOrdered)
                {
                    return RawEndA;
                }
                return RawStartA;
            }
        }

        /// <summary>
        /// Resolves and caches the target sheet: a zero SheetIndex with no name means the sheet of
        /// IsBlank.Sheet2, a zero index with a name is looked up by name in its book, and a nonzero
        /// index goes through the book's ef lookup by index and name.
        /// </summary>
        public Worksheet4 Sheet
        {
            get
            {
                if (cachedSheet == null)
                {
                    if (Reference.SheetIndex == 0)
                    {
                        if (string.IsNullOrEmpty(Reference.SheetName))
                            cachedSheet = this.IsBlank.Sheet2;
                        else
                            cachedSheet = this.IsBlank.Sheet2.Book.b(Reference.SheetName, true);
                    }
                    else
                    {
                        cachedSheet = this.IsBlank.Sheet2.Book.ef(Reference.SheetIndex, Reference.SheetName) as Worksheet4;
                        // A sheet whose views are detached is not kept, so Sheet answers null and
                        // the next call tries the lookup again.
                        if (cachedSheet != null && cachedSheet.Views != null && cachedSheet.Views.IsDetached)
                            cachedSheet = null;
                    }
                }
                return cachedSheet;
            }
        }

        /// <summary>
        /// Row offset added to range-relative rows before they reach a ValueCursor in SearchLinear,
        /// Lookup, FindExtreme, LookupIndex and GetCell; unlike RowOffset it does not check
        /// offsetIncluded.
        /// </summary>
        private int RowShift
        {
            get
            {
                if (StartIsRelative)
                    return this.IsBlank.MaxColumns;
                return 0;
            }
        }

        /// <summary>
        /// Row index handed to ValueCursor.GetValue during iteration: the cursor row plus
        /// IsBlank.MaxColumns when the start is relative and offsetIncluded is false, else the
        /// cursor row alone.
        /// </summary>
        protected int RowOffset
        {
            get
            {
                if (StartIsRelative)
                {
                    if (offsetIncluded)
                        return RowCursor;

                    return RowCursor + this.IsBlank.MaxColumns;
                }
                return RowCursor;
            }
        }

        /// <summary>
        /// Checks that every absolute row or column part is non-negative; relative parts may be
        /// negative because they are offsets that ToRange adds to the position in IsBlank. No rows
        /// or columns are resolved here, so ToRange must run before the range is read.
        /// </summary>
        protected ReferenceRange(CellReference reference, bool includesOffset)
        {
            offsetIncluded = includesOffset;
            Reference = reference;
            if (!Reference.IsRowRelative && Reference.StartRow < 0)
            {
                throw new System.ArgumentException("reference");
            }
            if (!Reference.IsColumnRelative && Reference.StartColumn < 0)
            {
                throw new System.ArgumentException("reference");
            }
            // End parts are checked only for a range reference; a single-cell reference has no
            // separate end to check.
            if (reference.IsRange)
            {
                if (!Reference.IsLastRowRelative && Reference.EndRow < 0)
                {
                    throw new System.ArgumentException("reference");
                }
                if (!Reference.IsLastColumnRelative && Reference.EndColumn < 0)
                {
                    throw new System.ArgumentException("reference");
                }
            }
        }

        public override string ToString()
        {
            return Reference.ToString();
        }

        public static ReferenceRange Create(CellReference reference, bool includesOffset)
        {
            return new ReferenceRange(reference, includesOffset);
        }

        /// <summary>
        /// Starts a fresh walk: cursors go to the first cell, the walk bounds are taken from the
        /// current RowCount and ColumnCount, and the first column cursor saves its state.
        /// </summary>
        public override void Prepare()
        {
            RowCursor = 0;
            ColCursor = 0;
            MaxRowCursor = this.RowCount - 1;
            MaxColCursor = this.ColumnCount - 1;
            ValueCursor[] columns = this.GetCursors();
            // With no cursors (no sheet, or every column past the sheet), Current stays null and
            // reads answer ErrorValue2 or no value.
            if (columns != null && columns.Length != 0)
            {
                Current = columns[0];
                Current.SaveState();
            }
            else
            {
                Current = null;
            }
            started = true;
        }

        /// <summary>
        /// Same as Prepare but keeps MaxRowCursor and MaxColCursor; called when a walk runs out so
        /// that the next walk starts again at the first cell.
        /// </summary>
        private void ResetCursor()
        {
            RowCursor = 0;
            ColCursor = 0;
            ValueCursor[] columns = this.GetCursors();
            if (columns != null && columns.Length != 0)
            {
                Current = columns[0];
                Current.SaveState();
            }
            else
            {
                Current = null;
            }
            started = true;
        }

        /// <summary>
        /// Advances row by row, moving across the columns of a row before the next row. For a 2 by
        /// 2 range the calls after Prepare visit (0,0), (0,1), (1,0), (1,1), then answer false and
        /// reset.
        /// </summary>
        public override bool IsEmpty()
        {
            if (started)
            {
                started = false;
                return true;
            }
            // Once started is cleared, an error in ErrorValue2 stops the walk after the first
            // true.
            if (this.ErrorValue2.Kind == CellValueType2.Error)
                return false;

            if (ColCursor < MaxColCursor)
            {
                ColCursor++;
            }
            else if (RowCursor < MaxRowCursor)
            {
                RowCursor++;
                ColCursor = 0;
            }
            else
            {
                this.ResetCursor();
                return false;
            }
            ValueCursor[] columns = this.GetCursors();
            // Columns past the end of the cursor array have no ValueCursor, so Current becomes
            // null for them.
            if (columns != null && ColCursor < columns.Length)
            {
                Current = columns[ColCursor];
            }
            else
            {
                Current = null;
            }
            return true;
        }

        /// <summary>
        /// Advances column by column, finishing all rows of a column before the next column. For a
        /// 2 by 2 range the visits are (0,0), (1,0), (0,1), (1,1), then false and a reset.
        /// </summary>
        public override bool IsNumeric()
        {
            if (started)
            {
                started = false;
                return true;
            }
            if (RowCursor < MaxRowCursor)
            {
                RowCursor++;
            }
            else if (ColCursor < MaxColCursor)
            {
                ColCursor++;
                ValueCursor[] columns = this.GetCursors();
                if (columns != null && ColCursor < columns.Length)
                {
                    Current = columns[ColCursor];
                }
                RowCursor = 0;
            }
            else
            {
                this.ResetCursor();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Advance used by TryGetCell: the current ValueCursor moves RowCursor itself through
        /// MoveNext, and when a column is exhausted the next cursor in the array takes over.
        /// </summary>
        private bool MoveNextValue()
        {
            ValueCursor[] columns = this.GetCursors();
            if (columns == null || columns.Length == 0)
            {
                return false;
            }
            // The first call after Prepare keeps the position Prepare set, so the first cell is
            // read before any move.
            if (started)
            {
                started = false;
                return true;
            }
            while (true)
            {
                if (Current.MoveNext(ref RowCursor))
                {
                    return true;
                }
                ColCursor++;
                if (ColCursor >= columns.Length)
                {
                    break;
                }
                Current = columns[ColCursor];
                // RowCursor is set to -1 before the next column's MoveNext is asked for its first
                // row.
                RowCursor = -1;
            }
            this.ResetCursor();
            return false;
        }

        /// <summary>
        /// Combines Cells4 with the spilled entries that cellSource returns for the range
        /// rectangle. With three Cells4 cursors and two spilled entries the result has five, the
        /// Cells4 ones first; when either side is empty the other array is returned as it is.
        /// </summary>
        private ValueCursor[] GetCursors()
        {
            if (cellSource == null)
                return Cells4;

            ValueCursor[] spilled = System.Linq.Enumerable.ToArray<ValueCursor>(cellSource.GetEntries(new CellRange5(StartRow, StartColumnIndex, this.RowCount, this.ColumnCount)));
            if (spilled.Length == 0)
                return Cells4;

            if (Cells4 == null || Cells4.Length == 0)
                return spilled;

            ValueCursor[] combined = new ValueCursor[Cells4.Length + spilled.Length];
            System.Array.Copy(Cells4, combined, Cells4.Length);
            System.Array.Copy(spilled, 0, combined, Cells4.Length, spilled.Length);
            return combined;
        }

        /// <summary>
        /// Reports the first error among the cells: each column can update error and firstRow
        /// through TryGetError, and the scan stops once an error sits at StartRow, the top row of
        /// the range.
        /// </summary>
        public override CalcError Calculate(bool force = false)
        {
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                return this.ErrorValue2.Error;
            }
            CalcError error = CalcError.None;
            int firstRow = int.MaxValue;
            foreach (ValueCursor column in this.GetCursors())
            {
                if (column.TryGetError(ref error, ref firstRow, force))
                {
                    if (firstRow == StartRow)
                        break;
                }
            }
            return error;
        }

        /// <summary>
        /// Reads values from Current until it runs dry, then moves on to the next cursor, saving
        /// its state before reading; false once ColCursor passes the last cursor.
        /// </summary>
        public override bool TryGetValue(out CalcValue value)
        {
            if (Current == null)
            {
                value = default(CalcValue);
                return false;
            }
            while (!Current.NextValue(out value))
            {
                ValueCursor[] columns = this.GetCursors();
                ColCursor++;
                if (ColCursor >= columns.Length)
                {
                    value = default(CalcValue);
                    return false;
                }
                Current = columns[ColCursor];
                Current.SaveState();
            }
            return true;
        }

        /// <summary>
        /// Same column-hopping scheme as TryGetValue, asking each cursor for numbers only.
        /// </summary>
        public override bool TryGetNumber(out double value)
        {
            if (Current == null)
            {
                value = 0.0;
                return false;
            }
            while (!Current.NextNumber(out value))
            {
                ValueCursor[] columns = this.GetCursors();
                ColCursor++;
                if (ColCursor >= columns.Length)
                {
                    return false;
                }
                Current = columns[ColCursor];
                Current.SaveState();
            }
            return true;
        }

        /// <summary>
        /// Pulls cells through TryGetCell and skips every kind except numbers; the range error is
        /// written only when error is still None, so an earlier error is kept.
        /// </summary>
        public override bool TryGetNumberChecked(ref CalcError error, out double value)
        {
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                if (error == CalcError.None)
                {
                    error = this.ErrorValue2.Error;
                }
                value = 0.0;
                return false;
            }
            CalcValue cell;
            while (this.TryGetCell(out cell))
            {
                if (cell.Kind == CellValueType2.Number)
                {
                    value = cell.Number;
                    return true;
                }
            }
            value = 0.0;
            return false;
        }

        /// <summary>
        /// Walks with MoveNextValue and returns the first non-empty cell, reading at RowOffset;
        /// answers ErrorValue2 with false when the range holds an error.
        /// </summary>
        public override bool TryGetCell(out CalcValue value)
        {
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                value = this.ErrorValue2;
                return false;
            }
            while (this.MoveNextValue())
            {
                value = Current.GetValue(RowOffset);
                if (value.Kind != CellValueType2.Empty)
                {
                    return true;
                }
            }
            value = default(CalcValue);
            return false;
        }

        /// <summary>
        /// Value at the current walk position; with no cursor it answers ErrorValue2, which is
        /// #REF! without a sheet and empty otherwise.
        /// </summary>
        public override CalcValue GetValue()
        {
            if (Current == null)
            {
                return ErrorValue2;
            }
            return Current.GetValue(RowOffset);
        }

        /// <summary>
        /// Reduces the range to one value for the cell in IsBlank. A single cell answers its value;
        /// a single column takes the row IsBlank.MaxRows + IsBlank.MaxColumns if it lies within
        /// StartRow..EndRow; any other shape gives #VALUE!.
        /// </summary>
        public override CalcValue GetValueFor(ICalcState state)
        {
            if (this.hasNoSheet)
            {
                return new CalcValue
                {
                    Error = CalcError.Ref
                };
            }

            ValueCursor[] columns = this.GetCursors();
            CalcValue empty;
            if (this.ColumnCount == 1)
            {
                if (this.RowCount == 1)
                {
                    if (columns == null || columns.Length == 0)
                    {
                        empty = default(CalcValue);
                        return empty;
                    }
                    return columns[0].GetValue(RowOffset);
                }
                // For example MaxRows 10 and MaxColumns 2 give row 12, which is read from the
                // first cursor at 12 - RawStart.
                int row = this.IsBlank.MaxRows + this.IsBlank.MaxColumns;
                if (row >= StartRow && row <= EndRow)
                {
                    if (columns == null || columns.Length == 0)
                    {
                        empty = default(CalcValue);
                        return empty;
                    }
                    return columns[0].GetValue(row - RawStart);
                }
                return new CalcValue
                {
                    Error = CalcError.Value
                };
            }
            if (this.RowCount == 1)
            {
                // Single row: the column is IsBlank.Limit minus StartColumn, e.g. Limit 6 and
                // StartColumn 4 give column 2; a column without a cursor answers an empty value.
                int column = this.IsBlank.Limit - StartColumn;
                if (column >= 0 && column < this.ColumnCount)
                {
                    if (column >= columns.Length)
                    {
                        empty = default(CalcValue);
                        return empty;
                    }
                    return columns[column].GetValue(RowOffset);
                }
                return new CalcValue
                {
                    Error = CalcError.Value
                };
            }
            return new CalcValue
            {
                Error = CalcError.Value
            };
        }

        /// <summary>
        /// Only area 0 exists; the range itself is that area.
        /// </summary>
        public override RangeReference GetItem(int areaIndex)
        {
            if (areaIndex != 0)
            {
                throw new System.ArgumentOutOfRangeException("areaIndex");
            }
            return this;
        }

        /// <summary>
        /// Finds the first cell of the given kind. Vertically it searches cursor index between
        /// start and end, with RowShift added and removed again around the call. Horizontally it
        /// scans cursors along row index, forward when start &lt;= end and backward otherwise,
        /// clamped to the cursor count.
        /// </summary>
        public override int SearchLinear(CellValueType2 kind, bool vertical, int index, int start, int end, out CalcValue found)
        {
            ValueCursor[] columns = this.GetCursors();
            if (vertical)
            {
                if (index < columns.Length)
                {
                    int position = columns[index].FindValue(kind, RowShift + start, RowShift + end, out found);
                    if (position < 0)
                        return position;
                    return position - RowShift;
                }
            }
            else if (start <= end)
            {
                end = System.Math.Min(end, columns.Length - 1);
                for (int column = start; column <= end; column++)
                {
                    found = columns[column].GetValue(RowShift + index);
                    if (found.Kind == kind)
                    {
                        return column;
                    }
                }
            }
            else
            {
                start = System.Math.Min(start, columns.Length - 1);
                for (int column = start; column >= end; column--)
                {
                    found = columns[column].GetValue(RowShift + index);
                    if (found.Kind == kind)
                    {
                        return column;
                    }
                }
            }
            found = default(CalcValue);
            return -1;
        }

        /// <summary>
        /// Finds value along one column (vertical) or one row and answers the offset of the match
        /// from the range start, or -1. Text is first read into value.Text via GetText so
        /// comparisons use its final text.
        /// </summary>
        public override int Lookup(CalcValue value, bool vertical, int index, int matchType, bool forward, bool searchFlag)
        {
            System.Text.RegularExpressions.Regex regex = null;
            if (value.Kind == CellValueType2.Text)
            {
                value.Text = value.GetText(base.SheetInfo);
                // Match type 2 turns wildcards into a case-insensitive regex; when conversion
                // leaves the text unchanged there are no wildcards, so the lookup falls back to
                // exact match type 0.
                if (matchType == 2)
                {
                    string pattern = ValueConverter.WildcardToRegex(value.Text);
                    if (pattern != value.Text)
                    {
                        regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                    }
                    else
                    {
                        matchType = 0;
                    }
                }
            }
            else if (value.RawKind == CellValueType2.UserDefined && matchType == 2)
            {
                matchType = 0;
            }
            if (vertical)
            {
                ValueCursor[] columns = this.GetCursors();
                if (columns.Length != 0)
                {
                    // The column index is turned into a cursor position: StartColumn 3, first
                    // SourceKey 3 and index 1 give position 1.
                    index = index + StartColumn - columns[0].SourceKey;
                    if (index >= 0 && index < columns.Length)
                    {
                        int position;
                        if (regex != null)
                        {
                            position = columns[index].FindRegex(regex, StartRow, EndRow + 1, forward);
                        }
                        else
                        {
                            position = columns[index].MatchPosition(value, StartRow, EndRow + 1, searchFlag, matchType, forward);
                        }
                        if (position >= 0)
                        {
                            // Matches are returned relative to the range, e.g. a match at sheet
                            // row 12 with StartRow 10 gives 2.
                            return position - StartRow;
                        }
                        return -1;
                    }
                }
                else if (value.Kind == CellValueType2.Empty)
                {
                    // A range without cursors has only empty cells, so an empty lookup value
                    // matches at offset 0.
                    return 0;
                }
            }
            else
            {
                if (regex != null)
                {
                    ValueCursor[] columns = this.GetCursors();
                    for (int step = 0; step < columns.Length; step++)
                    {
                        // Backward scans walk the cursor array from its end; a text match answers
                        // SourceKey - StartColumn, the column offset inside the range.
                        int column = forward ? step : columns.Length - 1 - step;
                        CalcValue cell = columns[column].GetValue(RowShift + index);
                        if (cell.Kind == CellValueType2.Text)
                        {
                            string text = cell.GetText(base.SheetInfo);
                            if (regex.IsMatch(text))
                            {
                                return columns[column].SourceKey - StartColumn;
                            }
                        }
                    }
                    return -1;
                }
                return this.LookupIndex(value, index, matchType, forward);
            }
            return -1;
        }

        /// <summary>
        /// Collects, column by column, the row sets whose cells match value into one operand; a
        /// column that answers null makes the whole result null.
        /// </summary>
        internal override CalcOperand ToCellValue(object value)
        {
            CalcOperand result = new CalcOperand();
            ValueCursor[] columns = this.GetCursors();
            if (columns.Length != 0)
            {
                // Each run is tagged with this index, which starts at StartColumn -
                // columns[0].SourceKey and rises by one per cursor.
                int columnIndex = StartColumn - columns[0].SourceKey;
                foreach (ValueCursor column in columns)
                {
                    CellRefSet matches = column.FindRangesByValue(StartRow, EndRow + 1, value);
                    if (matches == null)
                    {
                        return null;
                    }
                    if (matches.SpanCount > 0)
                        result.Add(new CellRun
                        {
                            ivk = columnIndex,
                            d = 1,
                            e = matches
                        }, true);

                    columnIndex++;
                }
                // The collected runs are moved back by StartRow so their rows are relative to the
                // range.
                result.w(-StartRow, 0);
            }
            return result;
        }

        /// <summary>
        /// Sums the counts that each column reports for value between StartRow and EndRow; null as
        /// soon as any column answers null.
        /// </summary>
        internal override int? ToNullableIndex(object value)
        {
            int total = 0;
            foreach (ValueCursor column in this.GetCursors())
            {
                int? count = column.FindIndexByValue(StartRow, EndRow + 1, value);
                if (!count.HasValue)
                {
                    return default(int?);
                }
                total += count.Value;
            }
            return new int?(total);
        }

        /// <summary>
        /// Used by LookupIndex for an empty lookup value: the first empty cell met along row index
        /// wins at once. With mode -1 it also tracks the greatest value under the order numbers
        /// &lt; text &lt; logicals, with case-insensitive text and TRUE above FALSE. Error cells
        /// are skipped.
        /// </summary>
        public int FindExtreme(int index, int mode = 0, bool forward = true)
        {
            object best = null;
            int bestIndex = -1;
            ValueCursor[] columns = this.GetCursors();
            for (int step = 0; step < columns.Length; step++)
            {
                int column = forward ? step : columns.Length - 1 - step;
                CalcValue cell = columns[column].GetValue(RowShift + index);
                if (cell.Kind != CellValueType2.Error)
                {
                    if (cell.Kind == CellValueType2.Empty)
                        return column;

                    if (mode == -1)
                    {
                        if (cell.Kind == CellValueType2.Number)
                        {
                            if (best == null || best is double)
                            {
                                double number = cell.Number;
                                if (best == null || (double)best < number)
                                {
                                    best = number;
                                    bestIndex = column;
                                }
                            }
                        }
                        else if (cell.Kind == CellValueType2.Text)
                        {
                            if (best == null || best is double || best is string)
                            {
                                string text = cell.GetText(base.SheetInfo);
                                if (best == null || best is double || string.Compare(text, (string)best, System.StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    best = text;
                                    bestIndex = column;
                                }
                            }
                        }
                        else if (cell.Kind == CellValueType2.Logical)
                        {
                            bool logical = cell.Logical;
                            if (best == null || !(best is bool) || (!(bool)best && logical))
                            {
                                best = logical;
                                bestIndex = column;
                            }
                        }
                    }
                }
            }
            return bestIndex;
        }
        /// <summary>
        /// Searches row index across the columns for value; an exact match returns at once as
        /// SourceKey - StartColumn. Mode 1 keeps the smallest value above the target and mode -1
        /// the largest below it, e.g. target 5 with cells 3, 7, 6 gives the column of 6 in mode 1
        /// and of 3 in mode -1.
        /// </summary>
        public int LookupIndex(CalcValue value, int index, int mode = 0, bool forward = true)
        {
            if (value.Kind == CellValueType2.Empty)
            {
                return this.FindExtreme(index, mode, forward);
            }
            object best = null;
            int bestIndex = -1;
            ValueCursor[] columns = this.GetCursors();
            for (int step = 0; step < columns.Length; step++)
            {
                int column = forward ? step : columns.Length - 1 - step;
                CalcValue cell = columns[column].GetValue(RowShift + index);
                switch (value.Kind)
                {
                    case CellValueType2.Number:
                        if (cell.Kind == CellValueType2.Number)
                        {
                            double target = value.Number;
                            double number = cell.Number;
                            if (number == target)
                            {
                                return columns[column].SourceKey - StartColumn;
                            }
                            if ((mode == 1 && number > target && (best == null || number < (double)best)) || (mode == -1 && number < target && (best == null || number > (double)best)))
                            {
                                best = number;
                                bestIndex = columns[column].SourceKey - StartColumn;
                            }
                        }
                        break;

                    case CellValueType2.Text:
                        if (cell.Kind == CellValueType2.Text)
                        {
                            string text = cell.GetText(base.SheetInfo);
                            // Text order is ordinal and case-insensitive, so "abc" equals "ABC".
                            int order = string.Compare(value.Text, text, System.StringComparison.OrdinalIgnoreCase);
                            if (order == 0)
                            {
                                return columns[column].SourceKey - StartColumn;
                            }
                            if ((mode == 1 && order < 0 && (best == null || string.Compare(text, (string)best, System.StringComparison.OrdinalIgnoreCase) < 0)) || (mode == -1 && order > 0 && (best == null || string.Compare(text, (string)best, System.StringComparison.OrdinalIgnoreCase) > 0)))
                            {
                                best = text;
                                bestIndex = columns[column].SourceKey - StartColumn;
                            }
                        }
                        break;

                    case CellValueType2.Logical:
                        if (cell.Kind == CellValueType2.Logical)
                        {
                            bool target = value.Logical;
                            bool logical = cell.Logical;
                            if (logical == target)
                            {
                                return columns[column].SourceKey - StartColumn;
                            }
                            // Logicals have no best tracking: the first FALSE/TRUE pair in the
                            // right direction returns immediately.
                            if (mode == 1 && logical && !target)
                            {
                                return columns[column].SourceKey - StartColumn;
                            }
                            if (mode == -1 && !logical && target)
                            {
                                return columns[column].SourceKey - StartColumn;
                            }
                        }
                        break;

                    default:
                        // User-defined values support only exact matching; any other mode answers
                        // -1 at the first such cell.
                        if (value.RawKind == CellValueType2.UserDefined)
                        {
                            if (mode != 0)
                            {
                                return -1;
                            }
                            if (cell.RawKind == CellValueType2.UserDefined && GrapeCity.Documents.Excel.FontMetrics.AreValuesEqual(this.ResolveUserValue(cell), this.ResolveUserValue(value)))
                            {
                                return columns[column].SourceKey - StartColumn;
                            }
                        }
                        break;
                }
            }
            // Mode 0 reaching this point found no exact match; other modes answer the tracked
            // best, or -1 when none was found.
            if (mode != 0)
            {
                return bestIndex;
            }
            return -1;
        }

        /// <summary>
        /// Finds the object behind a user-defined value: its ObjectValue if that passes
        /// IsReferenceValue, else the book's da store at UserIndex, else the formula engine's fe at
        /// UserIndex; null when UserIndex is negative or no source passes.
        /// </summary>
        private object ResolveUserValue(CalcValue value)
        {
            if (GrapeCity.Documents.Excel.FontMetrics.IsReferenceValue(value.ObjectValue))
            {
                return value.ObjectValue;
            }
            if (value.UserIndex < 0)
            {
                return null;
            }
            object resolved = this.Sheet.Book.da.GetValue(value.UserIndex);
            if (GrapeCity.Documents.Excel.FontMetrics.IsReferenceValue(resolved))
            {
                return resolved;
            }
            resolved = this.Sheet.FormulaEngine.fe(value.UserIndex);
            if (!GrapeCity.Documents.Excel.FontMetrics.IsReferenceValue(resolved))
            {
                return null;
            }
            return resolved;
        }

        /// <summary>
        /// Exact-equality rule matching LookupIndex: numbers by value, text case-insensitively
        /// (value.Text as stored, other's text through GetText), logicals by value, user-defined
        /// values through their resolved objects.
        /// </summary>
        public bool ValuesEqual(CalcValue value, CalcValue other)
        {
            switch (value.Kind)
            {
                case CellValueType2.Number:
                    if (other.Kind == CellValueType2.Number && other.Number == value.Number)
                    {
                        return true;
                    }
                    break;

                case CellValueType2.Text:
                    if (other.Kind == CellValueType2.Text)
                    {
                        string text = other.GetText(base.SheetInfo);
                        if (string.Equals(value.Text, text, System.StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    break;

                case CellValueType2.Logical:
                    if (other.Kind == CellValueType2.Logical && other.Logical == value.Logical)
                    {
                        return true;
                    }
                    break;

                default:
                    if (value.RawKind == CellValueType2.UserDefined && other.RawKind == CellValueType2.UserDefined && GrapeCity.Documents.Excel.FontMetrics.AreValuesEqual(this.ResolveUserValue(other), this.ResolveUserValue(value)))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Reads a cell by offsets inside the range; a column inside ColumnCount that has no cursor
        /// answers ErrorValue2 rather than a cell value.
        /// </summary>
        public override CalcValue GetCell(int row, int column)
        {
            if (row >= this.RowCount || column >= this.ColumnCount)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            ValueCursor[] columns = this.GetCursors();
            if (column >= columns.Length)
            {
                return this.ErrorValue2;
            }
            return columns[column].GetValue(RowShift + row);
        }

        /// <summary>
        /// Single-area form: only area 0 is accepted.
        /// </summary>
        public override CalcValue GetCell(int row, int column, int area)
        {
            if (area != 0)
            {
                throw new System.ArgumentOutOfRangeException("area");
            }
            return this.GetCell(row, column);
        }

        /// <summary>
        /// Sums only the cells that ranges selects. first and end bound the sheet columns covered
        /// by cursors; each run is cut to that span and a sheet column maps to cursor column -
        /// first. Example: first 10, three cursors so end 13, a run from 9 to 12 visits columns 10
        /// and 11, cursors 0 and 1.
        /// </summary>
        public override double ToDouble(ref CalcError error, CalcOperand ranges, out int count)
        {
            // An error already passed in stops the sum at once with count 0.
            if (error != CalcError.None)
            {
                count = 0;
                return 0.0;
            }
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                if (error == CalcError.None)
                {
                    error = this.ErrorValue2.Error;
                }
                count = 0;
                return 0.0;
            }
            ValueCursor[] columns = this.GetCursors();
            if (columns.Length == 0)
            {
                count = 0;
                return 0.0;
            }
            // This x call on ranges is matched by the call with negated arguments after the loop;
            // keep the two paired.
            ranges.x(StartRow, StartColumn, 0, 0);
            double sum = 0.0;
            count = 0;
            int firstRow = int.MaxValue;
            int first = columns[0].SourceKey;
            int end = columns[columns.Length - 1].SourceKey + 1;
            foreach (CellRun run in ranges)
            {
                // The loop stops at the first run whose ivk reaches end, so runs after it are not
                // visited.
                if (run.ivk >= end)
                    break;

                if (run.ivl > first)
                {
                    int start = System.Math.Max(run.ivk, first);
                    for (int stop = System.Math.Min(run.ivl, end), column = start; column < stop; column++)
                    {
                        columns[column - first].AccumulateRanges(ref error, ref firstRow, run.e, ref sum, ref count);
                    }
                }
            }
            ranges.x(-StartRow, -StartColumn, 0, 0);
            return sum;
        }

        /// <summary>
        /// Sums the numbers of every column over StartRow and RowCount rows; AccumulateSpan updates
        /// error, firstRow, sum and count through the ref arguments.
        /// </summary>
        public override double ToDouble(ref CalcError error, out int count, bool includeAll = true)
        {
            if (error != CalcError.None)
            {
                count = 0;
                return 0.0;
            }
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                if (error == CalcError.None)
                {
                    error = this.ErrorValue2.Error;
                }
                count = 0;
                return 0.0;
            }
            double sum = 0.0;
            count = 0;
            int firstRow = int.MaxValue;
            foreach (ValueCursor column in this.GetCursors())
            {
                column.AccumulateSpan(ref error, ref firstRow, StartRow, this.RowCount, ref sum, ref count);
            }
            return sum;
        }

        /// <summary>
        /// Sums cells that meet a criteria: a number criteria goes to each column's SumIf; an error
        /// criteria looks for a matching error cell; "not equal to empty" sums everything; any
        /// other criteria answers 0.
        /// </summary>
        public override double ToDouble(ref CalcError error, CompareOperator op, object criteria, out int count)
        {
            count = 0;
            if (this.hasNoSheet)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Value;
                }
                return 0.0;
            }

            if (criteria is double)
            {
                double sum = 0.0;
                foreach (ValueCursor column in this.GetCursors())
                {
                    int matched;
                    sum += column.SumIf(StartRow, this.RowCount, op, (double)criteria, out matched);
                    count += matched;
                }
                return sum;
            }

            // Walks every cell with Prepare and IsEmpty; errors are compared by CalcError order,
            // and the first matching error is written into error and ends the walk, leaving the
            // cursors reset.
            if (criteria is CalcError)
            {
                if (error == CalcError.None)
                {
                    CalcError target = (CalcError)criteria;
                    this.Prepare();
                    while (this.IsEmpty())
                    {
                        if (this.ValueType == CellValueType2.Error)
                        {
                            bool matches = false;
                            switch (op)
                            {
                                case CompareOperator.EqualsTo:
                                    matches = this.ErrorValue == target;
                                    break;
                                case CompareOperator.NotEqualsTo:
                                    matches = this.ErrorValue != target;
                                    break;
                                case CompareOperator.GreaterThan:
                                    matches = this.ErrorValue > target;
                                    break;
                                case CompareOperator.GreaterThanOrEqualsTo:
                                    matches = this.ErrorValue >= target;
                                    break;
                                case CompareOperator.LessThan:
                                    matches = this.ErrorValue < target;
                                    break;
                                case CompareOperator.LessThanOrEqualsTo:
                                    matches = this.ErrorValue <= target;
                                    break;
                            }
                            if (matches)
                            {
                                error = this.ErrorValue;
                                this.ResetCursor();
                                break;
                            }
                        }
                    }
                }
            }
            else if (op == CompareOperator.NotEqualsTo && (criteria == null || "".Equals(criteria)))
            {
                return this.ToDouble(ref error, out count, true);
            }
            return 0.0;
        }

        /// <summary>
        /// Copies the range into a RowCount by ColumnCount matrix; columns without cursors stay 0,
        /// and the partial matrix is returned when a column reports an error with firstRow 0.
        /// </summary>
        public override double[,] GetNumbers(ref CalcError error)
        {
            double[,] result = new double[this.RowCount, this.ColumnCount];
            if (error != CalcError.None)
            {
                return result;
            }
            if (this.hasNoSheet)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Value;
                }
                return result;
            }
            int firstRow = int.MaxValue;
            int startRow = StartRow;
            int rowCount = this.RowCount;
            ValueCursor[] columns = this.GetCursors();
            for (int column = 0; column < columns.Length; column++)
            {
                double[] values = columns[column].ReadValues(startRow, rowCount, ref error, ref firstRow);
                if (error != CalcError.None && firstRow == 0)
                {
                    return result;
                }
                for (int row = 0; row < rowCount; row++)
                {
                    result[row, column] = values[row];
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a value grid of the range. For ranges over 100 rows or columns only the sheet's
        /// used part is read, e.g. a whole column used in rows 0..9 reads 10 rows; the rest of the
        /// grid keeps empty values.
        /// </summary>
        public override CellGrid3 GetArea(int area = 0, PoolMode mode = PoolMode.None)
        {
            this.CheckArea(area);
            if (this.hasNoSheet)
            {
                CellGrid3 errorGrid = new CellGrid3(1, 1, new CalcValue(), ZOrderMode.Default, PoolMode.None);
                errorGrid[0, 0] = new CalcValue
                {
                    Error = CalcError.Ref
                };
                return errorGrid;
            }

            CellRange5 range = new CellRange5(StartRow, StartColumnIndex, this.RowCount, this.ColumnCount);
            CellGrid3 grid = new CellGrid3(this.RowCount, this.ColumnCount, new CalcValue(), ZOrderMode.Default, mode);
            CellRange5 used = range;
            if (range.RowCount > 100 || range.ColumnCount > 100)
            {
                used = this.Sheet.GetUsedRange(range);
            }
            if (!used.IsEmpty)
            {
                object[,] values = this.Sheet.GetValueBlock(used.Row, used.Column, used.RowCount, used.ColumnCount);
                // Offsets place the used block inside the grid: used.Row 12 in a range starting at
                // row 10 writes from grid row 2.
                int rowStart = System.Math.Max(0, used.Row - range.Row);
                int columnStart = System.Math.Max(0, used.Column - range.Column);
                for (int row = 0; row < used.RowCount; row++)
                {
                    int targetRow = rowStart + row;
                    for (int column = 0; column < used.ColumnCount; column++)
                    {
                        int targetColumn = columnStart + column;
                        object cell = values[row, column];
                        if (cell is double)
                        {
                            grid[targetRow, targetColumn] = new CalcValue
                            {
                                Number = ((double)cell)
                            };
                        }
                        else
                        {
                            if (cell is string)
                            {
                                grid[targetRow, targetColumn] = new CalcValue
                                {
                                    Text = ((string)cell)
                                };
                            }
                            else
                            {
                                if (cell is bool)
                                {
                                    grid[targetRow, targetColumn] = new CalcValue
                                    {
                                        Logical = ((bool)cell)
                                    };
                                }
                                else
                                {
                                    if (cell is CalcError)
                                    {
                                        grid[targetRow, targetColumn] = new CalcValue
                                        {
                                            Error = ((CalcError)cell)
                                        };
                                    }
                                    else
                                    {
                                        // Reference-type objects are stored in the book's da store
                                        // and the grid cell keeps only the returned index.
                                        if (GrapeCity.Documents.Excel.FontMetrics.IsReferenceValue(cell))
                                        {
                                            int userIndex = this.Sheet.Book.da.AddValue(cell, 1);
                                            grid[targetRow, targetColumn] = new CalcValue
                                            {
                                                UserIndex = userIndex
                                            };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // A single cell rebuilds the grid, passing grid[0,0] where the first grid was given an
            // empty CalcValue.
            if (range.RowCount == 1 && range.ColumnCount == 1)
            {
                grid = new CellGrid3(this.RowCount, this.ColumnCount, grid[0, 0], ZOrderMode.Default, mode);
            }
            return grid;
        }

        /// <summary>
        /// Counts cells that meet op and criteria. Not-equal is computed as total cells minus the
        /// equal count, e.g. 10 cells with 3 equal give 7. A null criteria counts empty cells, and
        /// "" counts empty cells and empty text.
        /// </summary>
        public override int CountNonEmpty(ref CalcError error, CompareOperator op, object criteria)
        {
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Value;
                }
                return 0;
            }
            bool negate = false;
            if (op == CompareOperator.NotEqualsTo)
            {
                negate = true;
                op = CompareOperator.EqualsTo;
            }
            int count = 0;
            if (op == CompareOperator.EqualsTo && (criteria == null || "".Equals(criteria)))
            {
                if (criteria == null)
                {
                    count = this.CountNonEmpty(CriteriaTypes.Empty);
                }
                else
                {
                    count = this.CountNonEmpty(CriteriaTypes.Empty | CriteriaTypes.EmptyText);
                }
            }
            else
            {
                ValueCursor[] columns = this.GetCursors();
                for (int column = 0; column < columns.Length; column++)
                {
                    count += columns[column].CountMatching(StartRow, this.RowCount, op, criteria, this.Owner.Culture, ref error);
                }
            }
            if (negate)
                return this.CountNonEmpty(CriteriaTypes.All) - count;

            return count;
        }

        /// <summary>
        /// With All every cell counts, so the answer is RowCount * ColumnCount without reading
        /// cells; other kinds are counted per column by CountByKind.
        /// </summary>
        public override int CountNonEmpty(CriteriaTypes types = CriteriaTypes.All)
        {
            if (types == CriteriaTypes.All)
            {
                return this.RowCount * this.ColumnCount;
            }
            if (this.hasNoSheet)
            {
                return 0;
            }
            int count = 0;
            ValueCursor[] columns = this.GetCursors();
            for (int column = 0; column < columns.Length; column++)
            {
                count += columns[column].CountByKind(StartRow, this.RowCount, types);
            }
            // Columns without cursors are counted as empty when Empty is asked for, e.g.
            // ColumnCount 5, three cursors and RowCount 4 add 8.
            if ((types & CriteriaTypes.Empty) == CriteriaTypes.Empty && this.ColumnCount > columns.Length)
            {
                count += (this.ColumnCount - columns.Length) * this.RowCount;
            }
            return count;
        }

        /// <summary>
        /// Narrows the runs of ranges to the cells that meet op and criteria, producing one-column
        /// runs that carry the matching rows; limitRows bounds the rows to
        /// StartRow..StartRow+RowCount. Not-equal is evaluated as equal and then taken from
        /// ranges.aa() through v.
        /// </summary>
        public override CalcOperand Coerce(CalcOperand ranges, bool limitRows, CompareOperator op, object criteria)
        {
            bool negate = false;
            if (op == CompareOperator.NotEqualsTo)
            {
                negate = true;
                op = CompareOperator.EqualsTo;
            }
            CalcOperand result = new CalcOperand();
            ValueCursor[] columns = this.GetCursors();
            if (columns.Length != 0)
            {
                ranges.x(StartRow, StartColumn, 0, 0);
                int first = columns[0].SourceKey;
                int end = columns[columns.Length - 1].SourceKey + 1;
                (int, int)? rowLimit;
                rowLimit = null;
                if (limitRows)
                {
                    rowLimit = (StartRow, StartRow + this.RowCount);
                }
                foreach (CellRun run in ranges)
                {
                    if (run.ivk >= end)
                        break;

                    if (run.ivl > first)
                    {
                        int start = System.Math.Max(run.ivk, first);
                        for (int stop = System.Math.Min(run.ivl, end), column = start; column < stop; column++)
                        {
                            CellRefSet matched = columns[column - first].FilterRanges(run.e, rowLimit, op, criteria, this.Owner.Culture);
                            if (matched != null && matched.SpanCount > 0)
                            {
                                CellRun found = new CellRun();
                                found.ivk = column;
                                found.ivl = column + 1;
                                found.e = matched;
                                result.Add(found, true);
                            }
                        }
                    }
                }
                ranges.x(-StartRow, -StartColumn, 0, 0);
            }
            if (!result.j)
                result.x(-StartRow, -StartColumn, 0, 0);
            if (negate)
            {
                CalcOperand rest = ranges.aa();
                rest.v(result);
                return rest;
            }
            return result;
        }

        /// <summary>
        /// Largest number across columns, each column giving its own maximum from RowOffset; NaN
        /// when no column yields one, e.g. column maxima 4 and 9 give 9. An error seen after a
        /// value makes the answer 0.
        /// </summary>
        public override double ToNumberChecked(ref CalcError error, bool includeText)
        {
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                if (error == CalcError.None)
                {
                    error = this.ErrorValue2.Error;
                }
                return double.NaN;
            }
            double result = double.NaN;
            foreach (ValueCursor column in this.GetCursors())
            {
                double value = column.Max(ref error, this.RowOffset, this.RowCount, includeText);
                if (!double.IsNaN(value))
                {
                    if (double.IsNaN(result) || result < value)
                    {
                        result = value;
                    }
                    if (error != CalcError.None)
                    {
                        return 0.0;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Smallest number across columns, the mirror of ToNumberChecked using each column's Min,
        /// e.g. column minima 4 and 9 give 4.
        /// </summary>
        public override double ToNumberUnchecked(ref CalcError error, bool includeText)
        {
            if (this.ErrorValue2.Kind == CellValueType2.Error)
            {
                if (error == CalcError.None)
                {
                    error = this.ErrorValue2.Error;
                }
                return double.NaN;
            }
            double result = double.NaN;
            foreach (ValueCursor column in this.GetCursors())
            {
                double value = column.Min(ref error, this.RowOffset, this.RowCount, includeText);
                if (!double.IsNaN(value))
                {
                    if (double.IsNaN(result) || result > value)
                    {
                        result = value;
                    }
                    if (error != CalcError.None)
                    {
                        return 0.0;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Raw sheet values with every empty entry turned into #VALUE!.
        /// </summary>
        public override object ToObject()
        {
            return ReplaceEmptyWithError(this.GetRawValues());
        }

        /// <summary>
        /// Reads straight from the sheet: one value for a single cell, else an object block of
        /// RowCount by ColumnCount; #REF! when there is no sheet.
        /// </summary>
        private object GetRawValues()
        {
            if (this.Sheet == null)
            {
                return CalcError.Ref;
            }
            int row = this.StartRow;
            int rowCount = this.RowCount;
            int column = this.StartColumn;
            int columnCount = this.ColumnCount;
            if (rowCount == 1 && columnCount == 1)
            {
                return this.Sheet.GetValue(row, column, true);
            }
            return this.Sheet.GetValueBlock(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// Resolves Reference against IsBlank and rebuilds the per-column cursors; every read
        /// depends on this having run. Relative rows are IsBlank.MaxRows plus the offset (plus
        /// MaxColumns with offsetIncluded), e.g. MaxRows 10 and offset -2 give 8.
        /// </summary>
        public override IndexSpan ToRange(bool refreshColumns)
        {
            this.cachedSheet = null;
            if (this.Reference.IsRowRelative)
            {
                if (this.offsetIncluded)
                {
                    this.RawStartA = this.IsBlank.MaxRows + this.IsBlank.MaxColumns + this.Reference.StartRow;
                }
                else
                {
                    this.RawStartA = this.IsBlank.MaxRows + this.Reference.StartRow;
                }
            }
            else
            {
                this.RawStartA = this.Reference.StartRow;
            }
            if (this.Reference.IsLastRowRelative)
            {
                if (this.offsetIncluded)
                {
                    this.RawEndA = this.IsBlank.MaxRows + this.IsBlank.MaxColumns + this.Reference.EndRow;
                }
                else
                {
                    this.RawEndA = this.IsBlank.MaxRows + this.Reference.EndRow;
                }
            }
            else
            {
                this.RawEndA = this.Reference.EndRow;
            }
            // The sheet's Calculator.dx flag forces the columns to be rebuilt even when
            // refreshColumns is false.
            if (!refreshColumns && this.Sheet != null && this.Sheet.Calculator.dx)
            {
                refreshColumns = true;
            }
            if (refreshColumns)
            {
                if (this.Reference.IsColumnRelative)
                {
                    // Relative columns wrap round the 16384-column sheet: Limit 2 with offset -3
                    // gives 16383.
                    this.StartColumn = Wrap(this.IsBlank.Limit + this.Reference.StartColumn, 16384);
                }
                else
                {
                    this.StartColumn = this.Reference.StartColumn;
                }
                int endColumn;
                if (this.Reference.IsLastColumnRelative)
                {
                    endColumn = Wrap(this.IsBlank.Limit + this.Reference.EndColumn, 16384);
                }
                else
                {
                    endColumn = this.Reference.EndColumn;
                }
                // Ends are swapped so StartColumn is the lower one, e.g. columns 9 and 4 give
                // StartColumn 4 and ColumnSpan 6.
                if (this.StartColumn > endColumn)
                {
                    int swap = this.StartColumn;
                    this.StartColumn = endColumn;
                    endColumn = swap;
                }
                this.ColumnSpan = endColumn - this.StartColumn + 1;
                this.cellSource = null;
                if (this.Sheet != null)
                {
                    this.Sheet.SpillStore.d();
                    // Columns past the sheet's column count get no ValueCursor; they are served by
                    // the spill source when SpillStore.r is set.
                    if (endColumn >= this.Sheet.ColumnCount)
                    {
                        if (this.Sheet.SpillStore.r)
                        {
                            this.cellSource = new SpillResultSet(this);
                        }
                        endColumn = this.Sheet.ColumnCount - 1;
                    }
                    this.hasNoSheet = false;
                    this.ErrorValue2.SetEmpty();
                }
                else
                {
                    endColumn = -1;
                    this.hasNoSheet = true;
                    this.ErrorValue2.Error = CalcError.Ref;
                }
                int columnCount = endColumn - this.StartColumn + 1;
                // A rectangle entirely past the sheet's columns gets an empty cursor array and
                // returns early with iuy set to int.MaxValue.
                if (columnCount <= 0)
                {
                    this.Cells4 = new ValueCursor[0];
                    return new IndexSpan
                    {
                        iuy = int.MaxValue
                    };
                }
                if (this.Cells4 == null || this.Cells4.Length != columnCount)
                {
                    this.Cells4 = new ValueCursor[columnCount];
                    for (int column = 0; column < columnCount; column++)
                    {
                        this.Cells4[column] = new ValueCursor
                        {
                            Context = this
                        };
                    }
                }
            }
            // low and high start at 0 and int.MaxValue, are first set from the reference rows
            // depending on where the raw bounds fall, and are then narrowed by each cursor's
            // Locate result. Example: a relative end offset of -7 that leaves RawEndA below zero
            // gives high 7.
            int low = 0;
            int high = int.MaxValue;
            if (this.RawEndA < 0)
            {
                high = -this.Reference.EndRow;
            }
            else if (this.RawStartA < 0)
            {
                high = -this.Reference.StartRow;
            }
            else if (this.RawEndA < 1048576)
            {
                if (this.Reference.IsRowRelative)
                {
                    low = 0 - this.Reference.StartRow;
                }
                if (this.Reference.IsLastRowRelative)
                {
                    high = 1048576 - this.Reference.EndRow;
                }
            }
            else if (this.RawStartA < 1048576)
            {
                low = 1048576 - this.Reference.EndRow;
            }
            else
            {
                low = 1048576 - this.Reference.StartRow;
            }
            // Rows wrap round the 1048576-row sheet, so RawStartA -1 becomes 1048575.
            this.RawStartA = Wrap(this.RawStartA, 1048576);
            this.RawEndA = Wrap(this.RawEndA, 1048576);
            if (low < 0)
            {
                low = 0;
            }
            bool firstFlag = false;
            bool secondFlag = false;
            // low ends as the largest iux and high as the smallest iuy across all cursors.
            for (int column = 0; column < this.Cells4.Length; column++)
            {
                IndexSpan span = this.Cells4[column].Locate(this.IsBlank.MaxRows, this.RawStart, this.StartColumn + column, this.RawEnd + 1, ref firstFlag, ref secondFlag, refreshColumns);
                if (span.iux > low)
                {
                    low = span.iux;
                }
                if (span.iuy < high)
                {
                    high = span.iuy;
                }
            }
            if (this.Cells4.Length != 0)
            {
                this.Current = this.Cells4[0];
            }
            else
            {
                this.Current = null;
            }
            return new IndexSpan
            {
                iux = low,
                iuy = high
            };
        }
        /// <summary>
        /// Mathematical modulo into 0..size-1: Wrap(-1, 16384) is 16383 and Wrap(16385, 16384) is
        /// 1.
        /// </summary>
        private static int Wrap(int value, int size)
        {
            value %= size;
            if (value < 0)
            {
                return value + size;
            }
            return value;
        }

        /// <summary>
        /// Used by Copy; derived types override it so copies keep their own type.
        /// </summary>
        protected virtual ReferenceRange CreateChild(CellReference reference)
        {
            return new ReferenceRange(reference, this.offsetIncluded);
        }

        /// <summary>
        /// Copies the resolved state and gives the copy its own clone of the cursor and of each
        /// ValueCursor, re-pointing each Context to the copy. Current, the row and column cursors
        /// and cellSource are not copied, so the copy has Current null until Prepare or ToRange
        /// runs.
        /// </summary>
        public override GrapeCity.Documents.Excel.RangeReference Copy()
        {
            ReferenceRange copy = this.CreateChild(Reference);
            copy.Reference = Reference;
            copy.RawStartA = RawStartA;
            copy.RawEndA = RawEndA;
            copy.StartColumn = StartColumn;
            copy.ColumnSpan = ColumnSpan;
            copy.extraFlags = extraFlags;
            copy.hasNoSheet = hasNoSheet;
            copy.ErrorValue2 = ErrorValue2;
            copy.cachedSheet = cachedSheet;
            if (cursor != null)
            {
                copy.cursor = cursor.Clone() as RangeCursor;
            }
            if (Cells4 != null)
            {
                int length = Cells4.Length;
                copy.Cells4 = new ValueCursor[length];
                for (int column = 0; column < length; column++)
                {
                    copy.Cells4[column] = Cells4[column].Clone();
                    copy.Cells4[column].Context = copy;
                }
            }
            return copy;
        }

        /// <summary>
        /// Raw sheet values as read by GetRawValues, with empties left in place unlike ToObject.
        /// </summary>
        public override object ToNativeValue()
        {
            return GetRawValues();
        }

        /// <summary>
        /// Turns empty entries into #VALUE!; an object array is changed in place and returned,
        /// while a single value is replaced.
        /// </summary>
        private static object ReplaceEmptyWithError(object value)
        {
            if (value is object[,])
            {
                object[,] values = (object[,])value;
                for (int row = 0; row <= values.GetUpperBound(0); row++)
                {
                    for (int column = 0; column <= values.GetUpperBound(1); column++)
                    {
                        if (ValueConverter.IsEmptyValue(values[row, column]))
                        {
                            values[row, column] = CalcError.Value;
                        }
                    }
                }
            }
            else
            {
                if (ValueConverter.IsEmptyValue(value))
                {
                    value = CalcError.Value;
                }
            }
            return value;
        }

        /// <summary>
        /// Splits the reference into single-line references along axis, after passing it through
        /// ToRectangle and ApplyRectangle with state.Column and state.Depth. Each part becomes a
        /// new ReferenceRange that shares this Owner object and is resolved with ToRange(true), so
        /// its column cursors are built before it is returned.
        /// </summary>
        public override RangeReference[] GetPrecedents(AxisKind axis, ICalcState state)
        {
            CellRange5 rectangle = this.Reference.ToRectangle(state.Column, state.Depth);
            this.Reference.ApplyRectangle(rectangle, state.Column, state.Depth);
            System.Collections.Generic.List<CellReference> parts = this.Reference.SplitToSingles(axis);
            RangeReference[] result = new RangeReference[parts.Count];
            for (int index = 0; index < result.Length; index++)
            {
                RangeReference child = new ReferenceRange(parts[index], this.offsetIncluded);
                child.Owner = this.Owner;
                child.ToRange(true);
                result[index] = child;
            }
            return result;
        }
    }
}
