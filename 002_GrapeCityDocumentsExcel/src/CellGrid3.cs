using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel;

/// <summary>
/// Provides a lightweight two-dimensional array of <see cref="CalcValue"/> objects.
/// </summary>
internal class CellGrid3 : IEnumerable<CalcValue>
{
    private readonly Storage array;
    private readonly int rows;
    private readonly int columns;

    /// <summary>
    /// Gets or sets the value at the given row and column indexes.
    /// </summary>
    /// <param name="row">0-based row index.</param>
    /// <param name="column">0-based column index.</param>
    /// <returns></returns>
    [IndexerName("IndexOfBoxCell")]
    public virtual CalcValue this[int row, int column]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => array[row, column];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            array[row, column] = value;

            // Only values other than DefaultValue widen the used bounds. The Kind check comes
            // first so most values skip the full Equals. Writing the default back never shrinks
            // the bounds.
            if (value.Kind != DefaultValue.Kind || !value.Equals(DefaultValue))
            {
                MinRow = Math.Min(row, MinRow);
                MaxRow = Math.Max(row, MaxRow);
                MinColumn = Math.Min(column, MinColumn);
                MaxColumn = Math.Max(column, MaxColumn);
            }
        }
    }

    /// <summary>
    /// The number of rows.
    /// </summary>
    public virtual int Rows => rows;

    /// <summary>
    /// The number of columns.
    /// </summary>
    public virtual int Columns => columns;

    /// <summary>
    /// 0-based index of the first row created with this range that was modified.
    /// </summary>
    public int MinRow;

    /// <summary>
    /// 0-based index of the last row created with this range that was modified.
    /// </summary>
    public int MaxRow;

    /// <summary>
    /// 0-based index of the first column created with this range that was modified.
    /// </summary>
    public int MinColumn;

    /// <summary>
    /// 0-based index of the last column created with this range that was modified.
    /// </summary>
    public int MaxColumn;

    /// <summary>
    /// Total number of cells in the array.
    /// </summary>
    public virtual int Size => rows * columns;

    /// <summary>
    /// Indicates whether the array is empty.
    /// </summary>
    public virtual bool IsEmpty => rows == 0 || columns == 0;

    /// <summary>
    /// The rank of the range. Returns 2.
    /// </summary>
    public int Rank => 2;

    /// <summary>
    /// Returns the number of elements in the specified dimension.
    /// </summary>
    /// <param name="dimension">A 0-based dimension of the range.</param>
    /// <returns>The number of elements in the specified dimension.</returns>
    public virtual int GetLength(int dimension)
    {
        if (dimension == 0)
        {
            return rows;
        }
        if (dimension == 1)
        {
            return columns;
        }
        throw new ArgumentOutOfRangeException("dim");
    }

    /// <summary>
    /// Initializes a new grid with the specified size.
    /// </summary>
    /// <param name="rowCount">The number of rows.</param>
    /// <param name="columnCount">The number of columns.</param>
    /// <param name="emptyCell">The value to use for initialization of cells.</param>
    /// <param name="storageType">The storage type for the object.</param>
    /// <param name="itemAllocationMode">The memory allocation mode for the object.</param>
    public CellGrid3(int rowCount, int columnCount, CalcValue emptyCell = default, ZOrderMode storageType = ZOrderMode.Default, PoolMode itemAllocationMode = PoolMode.None)
    {
        if (rowCount < 0 || columnCount < 0)
        {
            throw new ArgumentException("Max size is 2 GB");
        }

        switch (storageType)
        {
            case ZOrderMode.Default:
                // Up to 2048 rows use one flat array. Larger grids use pages of ChunkSize rows, so
                // memory is only allocated for row blocks that hold non-empty values. Any
                // non-default ZOrderMode uses the sparse dictionary.
                this.array = rowCount <= 2048
                    ? new ArrayStorage(rowCount, columnCount, emptyCell)
                    : new ChunkedStorage(rowCount, columnCount, emptyCell, ChunkedStorage.ChunkSize,
                        itemAllocationMode);
                break;
            default:
                this.array = new DictionaryStorage(rowCount, columnCount, emptyCell);
                break;
        }

        this.rows = rowCount;
        this.columns = columnCount;

        // The bounds start inverted (Min past Max) so the first tracked write sets both ends. If
        // Min > Max, nothing has been written yet. For an empty grid, MinRow is -1.
        MinRow = rowCount - 1;
        MaxRow = 0;
        MinColumn = columnCount - 1;
        MaxColumn = 0;
    }

    private CellGrid3(Storage arr, int rows, int columns)
    {
        array = arr;
        this.rows = rows;
        this.columns = columns;
    }

    /// <summary>
    /// Converts a 2-dimensional C# array to the grid.
    /// </summary>
    /// <param name="a">Array of <see cref="CalcValue"/> objects.</param>
    /// <returns></returns>
    public static CellGrid3? FromArray(CalcValue[,]? a)
    {
        if (a == null)
        {
            return null;
        }

        CellGrid3 box = new CellGrid3(a.GetLength(0), a.GetLength(1));
        // The cursor path fills pages directly, so the used bounds are updated alongside each
        // write here.
        ChunkCursor? enumerator = box.RowRange(0, box.rows).GetChunkCursor();
        if (enumerator != null)
        {
            for (int row = 0; row < a.GetLength(0); row++)
            {
                for (int col = 0; col < a.GetLength(1); col++)
                {
                    enumerator.Advance();
                    enumerator.Current2 = a[row, col];
                    if (a[row, col].Kind != box.DefaultValue.Kind || !a[row, col].Equals(box.DefaultValue))
                    {
                        box.MinRow = Math.Min(row, box.MinRow);
                        box.MaxRow = Math.Max(row, box.MaxRow);
                        box.MinColumn = Math.Min(col, box.MinColumn);
                        box.MaxColumn = Math.Max(col, box.MaxColumn);
                    }
                }
            }

            return box;
        }

        // This is reached only when the range gives no chunk cursor. Every write goes through the
        // indexer, so the used bounds are updated here.
        for (int row = 0; row < a.GetLength(0); row++)
        {
            for (int col = 0; col < a.GetLength(1); col++)
            {
                box[row, col] = a[row, col];
            }
        }

        return box;
    }

    /// <summary>
    /// Creates a new copy of this range.
    /// </summary>
    /// <returns>A new range.</returns>
    public virtual CellGrid3 Clone()
    {
        // The copied storage owns its own arrays, so writes to the clone never reach this grid.
        return new CellGrid3(array.Copy(), rows, columns)
        {
            MinRow = MinRow,
            MaxRow = MaxRow,
            MinColumn = MinColumn,
            MaxColumn = MaxColumn,
        };
    }

    /// <summary>
    /// Retrieves a enumerator for an array.
    /// </summary>
    /// <returns></returns>
    public IEnumerator<CalcValue> GetEnumerator()
    {
        return AllCells.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Releases pooled memory held by the range.
    /// </summary>
    public virtual void Release()
    {
        array.Trim();
    }

    /// <summary>
    /// Returns a <see cref="CellRange3" /> over the populated part of the storage.
    /// </summary>
    public virtual CellRange3 PopulatedCells => array.Entries;

    /// <summary>
    /// Returns a <see cref="CellRange3" /> over all rows and columns.
    /// </summary>
    public virtual CellRange3 AllCells => array.RowRange(0, rows);

    /// <summary>
    /// The empty cell to be used in this array instead of uninitialized values.
    /// </summary>
    public CalcValue DefaultValue => array.DefaultValue;

    /// <summary>
    /// Returns a <see cref="CellRange3" /> for the rows with the specified indexes.
    /// </summary>
    /// <param name="zeroBasedFromRow">0-based index of the from row.</param>
    /// <param name="zeroBasedToRow">0-based index of the to row.</param>
    /// <returns></returns>
    public virtual CellRange3 RowRange(int zeroBasedFromRow, int zeroBasedToRow)
    {
        return array.RowRange(zeroBasedFromRow, zeroBasedToRow);
    }

    public virtual CellRange3 SubRange(int fromRow, int toRow, int fromColumn, int toColumn)
    {
        return array.SubRange(fromRow, toRow, fromColumn, toColumn);
    }

    private abstract class Storage
    {
        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <param name="row">0-based row index.</param>
        /// <param name="column">0-based column index.</param>
        [IndexerName("Entries2")]
        public abstract CalcValue this[int row, int column] { get; set; }

        public abstract Storage Copy();

        /// <summary>
        /// Returns a <see cref="CellRange3" /> over the populated part of this storage.
        /// </summary>
        public abstract CellRange3 Entries { get; }

        /// <summary>
        /// The empty cell.
        /// </summary>
        public abstract CalcValue DefaultValue { get; }

        public abstract void Trim();

        public abstract int RowCount { get; }

        public abstract int ColumnCount { get; }

        public virtual CellRange3 RowRange(int startRow, int endRow)
        {
            return new RangeView(this, startRow, endRow, 0, ColumnCount);
        }

        public virtual CellRange3 SubRange(int fromRow, int toRow, int fromColumn, int toColumn)
        {
            return new RangeView(this, fromRow, toRow, fromColumn, toColumn);
        }

        private sealed class RangeView : CellRange3
        {
            private readonly Storage storage;
            private readonly int beginRow;
            private readonly int endRow;
            private readonly int beginColumn;
            private readonly int endColumn;

            public RangeView(Storage outer, int beginRow, int endRow, int beginColumn, int endColumn)
            {
                this.storage = outer;
                this.beginRow = beginRow;
                this.endRow = endRow;
                this.beginColumn = beginColumn;
                this.endColumn = endColumn;
            }

            /// <inheritdoc />
            public override CalcValue this[int row, int column] => storage[row, column];

            /// <inheritdoc />
            public override int StartRow => beginRow;

            /// <inheritdoc />
            public override int StartColumn => beginColumn;

            /// <inheritdoc />
            public override int RowCount => endRow - beginRow;

            /// <inheritdoc />
            public override int ColumnCount => endColumn - beginColumn;
        }
    }

    private sealed class DictionaryStorage : Storage
    {
        private Dictionary<long, CalcValue> entries;
        private readonly int rowCount;
        private readonly int columnCount;
        private readonly CalcValue defaultValue;

        public DictionaryStorage(int rowCount, int columnCount, CalcValue defaultValue)
        {
            this.rowCount = rowCount;
            this.columnCount = columnCount;
            this.defaultValue = defaultValue;
        }

        public override CellRange3 Entries => new DictionaryRangeView(this);

        public override CalcValue DefaultValue => defaultValue;

        public override int RowCount => rowCount;

        public override int ColumnCount => columnCount;

        public override CalcValue this[int row, int column]
        {
            get
            {
                CheckBounds(row, column);
                if (entries == null)
                {
                    return defaultValue;
                }

                long key = GetKey(row, column);
                if (entries.TryGetValue(key, out CalcValue value))
                {
                    return value;
                }

                return defaultValue;
            }
            set
            {
                CheckBounds(row, column);
                // With no dictionary yet, a write of the default value is dropped without
                // allocating one.
                if (value.Equals(defaultValue) && entries == null)
                {
                    return;
                }

                if (entries == null)
                {
                    entries = new Dictionary<long, CalcValue>();
                }

                long key = GetKey(row, column);
                // Values equal to the default are removed instead of stored, so the dictionary
                // holds only non-default cells.
                if (value.Equals(defaultValue))
                {
                    entries.Remove(key);
                    return;
                }

                entries[key] = value;
            }
        }

        private static long GetKey(int row, int column)
        {
            // Row fills the low 32 bits and column the high 32 bits. The uint cast keeps the row's
            // sign bit out of the column half. For example, row 5 and column 2 give the key
            // 0x0000000200000005.
            return (uint)row | ((long)column << 32);
        }

        private void CheckBounds(int row, int column)
        {
            if (row < 0 || row >= rowCount)
            {
                throw new ArgumentOutOfRangeException(nameof(row));
            }

            if (column < 0 || column >= columnCount)
            {
                throw new ArgumentOutOfRangeException(nameof(column));
            }
        }

        public override Storage Copy()
        {
            return new DictionaryStorage(rowCount, columnCount, defaultValue)
            {
                entries = entries == null ? null : new Dictionary<long, CalcValue>(entries)
            };
        }

        public override void Trim()
        {
        }

        private sealed class DictionaryRangeView : CellRange3
        {
            private readonly DictionaryStorage storage;

            public DictionaryRangeView(DictionaryStorage o)
            {
                this.storage = o;
            }

            /// <inheritdoc />
            public override CalcValue this[int row, int column] => storage[row, column];

            /// <inheritdoc />
            public override int RowCount => storage.rowCount;

            /// <inheritdoc />
            public override int ColumnCount => storage.columnCount;

            /// <inheritdoc />
            public override int StartRow => 0;

            /// <inheritdoc />
            public override int StartColumn => 0;
        }
    }

    private sealed class ChunkedStorage : Storage
    {
        public const int ChunkSize = 1024;

        private readonly CalcValue[][] pages;
        private readonly CalcValue emptyCell;
        private readonly PoolMode allocationMode;
        private readonly int pageLength;
        private readonly int columns;
        private readonly int rows;
        private readonly ChunkAllocator memManager;

        private volatile bool returnToPool;

        public ChunkedStorage(
            int rows,
            int columns,
            CalcValue emptyCell,
            int pageLength = ChunkSize,
            PoolMode allocationMode = PoolMode.None)
        {
            // One page holds pageLength * columns cells in a single array, so that product has to
            // fit in an int.
            if ((long)pageLength * columns > int.MaxValue)
            {
                throw new ArgumentException(
                    "Column count exceeds maximum allowed size.", "columnCount");
            }

            this.pageLength = pageLength;
            this.columns = columns;
            this.rows = rows;

            // Rounds up so a last, partial page exists. For example, 2500 rows with 1024-row pages
            // gives 3 pages.
            pages = new CalcValue[(int)Math.Ceiling((double)rows / pageLength)][];
            this.emptyCell = emptyCell;

            this.allocationMode = allocationMode;
            if (allocationMode == PoolMode.None)
            {
                memManager = PlainAllocator.Instance;
                // Plain-allocated pages have nothing to return, so the finalizer is skipped.
                GC.SuppressFinalize(this);
                return;
            }

            memManager = PooledAllocator.Instance;
            // The finalizer returns the rented pages to the shared pool if Trim was never called.
            returnToPool = true;
        }

        // used for cloning
        private ChunkedStorage(
            CalcValue[][] pages,
            int pageLength,
            int columns,
            int rows,
            CalcValue emptyCell)
        {
            this.pages = pages;
            this.pageLength = pageLength;
            this.columns = columns;
            this.rows = rows;

            this.emptyCell = emptyCell;

            allocationMode = PoolMode.None;

            memManager = PlainAllocator.Instance;
            // A clone's pages are copied into plain arrays by ToArray, so the clone never returns
            // anything to the pool.
            GC.SuppressFinalize(this);
        }

        ~ChunkedStorage()
        {
            if (returnToPool)
            {
                ReleasePooledMemory(false);
            }
        }

        /// <summary>
        /// Gets or sets the value at the specified 0-based indexes.
        /// </summary>
        public override CalcValue this[int row, int column]
        {
            get
            {
                int numPage = row / pageLength;
                var page = pages[numPage];
                if (page == null)
                {
                    // A page that was never allocated reads as emptyCell for every cell in it.
                    return emptyCell;
                }

                int subIndex = row - pageLength * numPage;
                // Rented pool arrays can be longer than requested. Only the first pageLength *
                // columns cells are addressed.
                return page[subIndex * columns + column];
            }
            set
            {
                int numPage = row / pageLength;
                var page = this.pages[numPage];
                if (page == null)
                {
                    // page doesn't exist
                    if (emptyCell.Equals(value))
                    {
                        return;
                    }

                    page = memManager.Allocate(pageLength * columns, emptyCell);
                    this.pages[numPage] = page;
                }

                int subIndex = row - pageLength * numPage;
                page[subIndex * columns + column] = value;
            }
        }

        public override CellRange3 Entries => new PopulatedChunkView(this);

        public override CalcValue DefaultValue => emptyCell;

        public override int RowCount
        {
            get { return rows; }
        }

        public override int ColumnCount
        {
            get { return columns; }
        }

        public override Storage Copy()
        {
            var dest = new CalcValue[pages.Length][];
            for (int i = 0; i < pages.Length; i++)
            {
                var p = pages[i];
                if (p != null)
                {
                    dest[i] = p.ToArray();
                }
            }

            return new ChunkedStorage(dest, pageLength, columns, rows, emptyCell);
        }

        public override void Trim()
        {
            ReleasePooledMemory(true);
        }

        private void ReleasePooledMemory(bool suppressFinalize)
        {
            // Only PoolAllocatedItems storage returns pages to the pool. returnToPool makes sure
            // this runs once, whether it is called from Trim or from the finalizer.
            if (allocationMode != PoolMode.PoolAllocatedItems || !returnToPool)
            {
                return;
            }

            returnToPool = false;

            for (int i = 0; i < pages.Length; i++)
            {
                var p = pages[i];
                if (p != null)
                {
                    // The slot is cleared before the array is returned, so later reads see
                    // emptyCell rather than a pooled array that other code now uses.
                    pages[i] = null;
                    ArrayPool<CalcValue>.Shared.Return(p);
                }
            }

            if (suppressFinalize)
            {
                GC.SuppressFinalize(this);
            }
        }

        public override CellRange3 RowRange(int startRow, int endRow)
        {
            return new ChunkedRangeView(this, startRow, endRow, 0, ColumnCount);
        }

        public override CellRange3 SubRange(int fromRow, int toRow, int fromColumn, int toColumn)
        {
            return new ChunkedRangeView(this, fromRow, toRow, fromColumn, toColumn);
        }

        private sealed class PopulatedChunkView : CellRange3
        {
            private readonly ChunkedStorage storage;
            private readonly int rowCount;
            private readonly int firstRow;

            public PopulatedChunkView(ChunkedStorage o)
            {
                this.storage = o;

                CalcValue[][] p = o.pages;
                int length = p.Length;
                int firstRow = -1;
                int lastRow = -1;
                for (int i = 0; i < length; i++)
                {
                    if (p[i] == null)
                    {
                        continue;
                    }

                    if (firstRow == -1)
                    {
                        firstRow = i;
                    }

                    lastRow = i;
                }

                // If no page exists, StartRow and RowCount stay 0, so the view is empty.
                if (firstRow == -1)
                {
                    // empty, short-circuit
                    return;
                }

                // Row bounds are whole pages: from the first page that holds values to the end of
                // the last one. The end is capped at the grid's rows. For example, pages 1 and 2
                // with 1024-row pages over 2500 rows give start 1024 and count 1476.
                this.firstRow = firstRow * o.pageLength;

                rowCount = Math.Min(o.rows - StartRow, (lastRow - firstRow + 1) * o.pageLength);
            }

            /// <inheritdoc />
            public override CalcValue this[int row, int column] => storage[row, column];

            /// <inheritdoc />
            public override int RowCount => rowCount;

            /// <inheritdoc />
            public override int ColumnCount => storage.columns;

            /// <inheritdoc />
            public override int StartRow => firstRow;

            /// <inheritdoc />
            public override int StartColumn => 0;

            public override ChunkCursor GetChunkCursor()
            {
                var enumerable = storage.RowRange(StartRow, StartRow + RowCount);
                return enumerable.GetChunkCursor();
            }
        }

        private sealed class ChunkedRangeView : CellRange3
        {
            private readonly ChunkedStorage storage;
            private readonly int beginRow;
            private readonly int endRow;
            private readonly int beginColumn;
            private readonly int endColumn;

            public ChunkedRangeView(ChunkedStorage outer, int beginRow, int endRow, int beginColumn, int endColumn)
            {
                storage = outer;
                this.beginRow = beginRow;
                this.endRow = endRow;
                this.beginColumn = beginColumn;
                this.endColumn = endColumn;
            }

            /// <inheritdoc />
            public override CalcValue this[int row, int column] => storage[row, column];

            /// <inheritdoc />
            public override int StartRow => beginRow;

            /// <inheritdoc />
            public override int StartColumn => beginColumn;

            /// <inheritdoc />
            public override int RowCount => endRow - beginRow;

            /// <inheritdoc />
            public override int ColumnCount => endColumn - beginColumn;

            public override ChunkCursor? GetChunkCursor()
            {
                if (beginColumn != 0 || endColumn != storage.columns)
                {
                    return null;
                }

                return new ChunkCursor(storage.pages, storage.emptyCell, storage.pageLength, beginRow, beginColumn, storage.columns, storage.memManager);
            }
        }
    }

    private sealed class ArrayStorage : Storage
    {
        private readonly CalcValue[] array2d;
        private readonly int columns;
        private readonly int rows;

        private ArrayStorage(CalcValue[] source, CalcValue emptyCell, int rows, int columns)
        {
            array2d = source;
            DefaultValue = emptyCell;
            this.rows = rows;
            this.columns = columns;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ArrayStorage"/> with the specified defaults.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="emptyCell"></param>
        public ArrayStorage(int rows, int columns, CalcValue emptyCell)
        {
            array2d = new CalcValue[rows * columns];
            this.rows = rows;
            this.columns = columns;

            // A new array is already all default values, so filling is needed only for a
            // non-default empty cell. DefaultValue stays default in that case.
            if (emptyCell.RawKind != default)
            {
                array2d.AsSpan().Fill(emptyCell);
                DefaultValue = emptyCell;
            }
        }

        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <param name="row">0-based row index.</param>
        /// <param name="column">0-based column index.</param>
        public override CalcValue this[int row, int column]
        {
            get => array2d[row * columns + column];

            set => array2d[row * columns + column] = value;
        }

        public override CellRange3 Entries => new ArrayFullView(this);

        public override CalcValue DefaultValue { get; }

        public override int RowCount
        {
            get { return rows; }
        }

        public override int ColumnCount
        {
            get { return columns; }
        }

        public override Storage Copy()
        {
            return new ArrayStorage((CalcValue[])array2d.Clone(), DefaultValue, rows, columns);
        }

        public override void Trim()
        {
        }

        public override CellRange3 RowRange(int startRow, int endRow)
        {
            return new ArrayRangeView(this, startRow, endRow, 0, ColumnCount);
        }

        public override CellRange3 SubRange(int fromRow, int toRow, int fromColumn, int toColumn)
        {
            return new ArrayRangeView(this, fromRow, toRow, fromColumn, toColumn);
        }

        private sealed class ArrayFullView : CellRange3
        {
            private readonly ArrayStorage storage;

            public ArrayFullView(ArrayStorage o)
            {
                this.storage = o;
            }

            /// <inheritdoc />
            public override CalcValue this[int row, int column] => storage[row, column];

            /// <inheritdoc />
            public override int StartRow => 0;

            /// <inheritdoc />
            public override int StartColumn => 0;

            /// <inheritdoc />
            public override int RowCount => storage.rows;

            /// <inheritdoc />
            public override int ColumnCount => storage.columns;

            public override ChunkCursor? GetChunkCursor()
            {
                var enumerable = storage.RowRange(0, RowCount);
                return enumerable.GetChunkCursor();
            }
        }

        private sealed class ArrayRangeView : CellRange3
        {
            private readonly ArrayStorage storage;
            private readonly int beginRow;
            private readonly int endRow;
            private readonly int beginColumn;
            private readonly int endColumn;

            public ArrayRangeView(ArrayStorage outer, int beginRow, int endRow, int beginColumn, int endColumn)
            {
                storage = outer;
                this.beginRow = beginRow;
                this.endRow = endRow;
                this.beginColumn = beginColumn;
                this.endColumn = endColumn;
            }

            /// <inheritdoc />
            public override CalcValue this[int row, int column] => storage[row, column];

            /// <inheritdoc />
            public override int StartRow => beginRow;

            /// <inheritdoc />
            public override int StartColumn => beginColumn;

            /// <inheritdoc />
            public override int RowCount => endRow - beginRow;

            /// <inheritdoc />
            public override int ColumnCount => endColumn - beginColumn;

            public override ChunkCursor? GetChunkCursor()
            {
                if (beginColumn != 0 || endColumn != storage.columns)
                {
                    return null;
                }

                // The flat array acts as a single page of o.rows rows, so the cursor never wraps
                // to a missing next page within range.
                return new ChunkCursor(new[] { storage.array2d }, storage.DefaultValue, Math.Max(storage.rows, 1), beginRow, beginColumn, storage.columns, PlainAllocator.Instance);
            }
        }
    }
}

internal class SubGrid : CellGrid3
{
    private readonly CellGrid3 source;

    private readonly int firstRow;
    private readonly int lastRow;
    private readonly int firstColumn;
    private readonly int lastColumn;

    /// <summary>
    /// The base grid built here is allocated at the outer grid's full size. Reads and writes are
    /// shifted by the offsets and go to the outer grid instead.
    /// </summary>
    public SubGrid(CellGrid3 outer, int firstRow, int lastRow, int firstColumn, int lastColumn) : base(outer.Rows,
        outer.Columns, outer.DefaultValue, ZOrderMode.Default, PoolMode.None)
    {
        source = outer;
        this.firstRow = firstRow;
        this.lastRow = lastRow;
        this.firstColumn = firstColumn;
        this.lastColumn = lastColumn;

        // The tracked bounds are clamped to the window, though they are never updated afterward.
        // This override of the indexer bypasses the base bounds tracking.
        MinRow = Math.Max(firstRow, MinRow);
        MaxRow = Math.Min(lastRow, MaxRow);
        MinColumn = Math.Max(firstColumn, MinColumn);
        MaxColumn = Math.Min(lastColumn, MaxColumn);
    }

    /// <summary>
    /// The number of rows.
    /// </summary>
    public override int Rows => lastRow - firstRow + 1;

    /// <summary>
    /// The number of columns.
    /// </summary>
    public override int Columns => lastColumn - firstColumn + 1;

    /// <summary>
    /// Total number of cells in the array.
    /// </summary>
    public override int Size => Rows * Columns;

    /// <summary>
    /// Indicates whether the array is empty.
    /// </summary>
    public override bool IsEmpty => Rows == 0 || Columns == 0;

    /// <summary>
    /// Gets or sets the value at the given row and column indexes.
    /// </summary>
    /// <param name="row">0-based row index.</param>
    /// <param name="column">0-based column index.</param>
    /// <returns></returns>
    public override CalcValue this[int row, int column]
    {
        get => source[row + firstRow, column + firstColumn];
        set => source[row + firstRow, column + firstColumn] = value;
    }

    public override int GetLength(int dimension)
    {
        if (dimension == 0)
        {
            return Rows;
        }
        if (dimension == 1)
        {
            return Columns;
        }
        throw new ArgumentOutOfRangeException("dim");
    }

    public override CellGrid3 Clone()
    {
        // The clone is a window over a copy of the outer grid, so writes through it never reach
        // the original.
        return new SubGrid(source.Clone(), firstRow, lastRow, firstColumn, lastColumn);
    }

    /// <summary>
    ///  A range of the cells of the outer grid covered by this object.
    /// </summary>
    public override CellRange3 PopulatedCells => source.SubRange(firstRow, lastRow + 1, firstColumn, lastColumn + 1);

    /// <inheritdoc />
    public override CellRange3 AllCells => source.SubRange(firstRow, lastRow + 1, firstColumn, lastColumn + 1);

    /// <summary>
    /// Returns a <see cref="CellRange3" /> for the rows of this object with the specified indexes.
    /// </summary>
    /// <param name="zeroBasedFromRow"></param>
    /// <param name="zeroBasedToRow"></param>
    /// <returns></returns>
    public override CellRange3 RowRange(int zeroBasedFromRow, int zeroBasedToRow)
    {
        // The range reads the outer grid's cells within this window's columns.
        return source.SubRange(zeroBasedFromRow + firstRow, zeroBasedToRow + firstRow, firstColumn, lastColumn + 1);
    }

    public override CellRange3 SubRange(int fromRow, int toRow, int fromColumn, int toColumn)
    {
        return source.SubRange(fromRow + firstRow, toRow + firstRow, fromColumn + firstColumn, toColumn + firstColumn);
    }

    public override void Release()
    {
        source.Release();
    }
}

internal sealed class ChunkCursor
{
    public ChunkCursor(
        CalcValue[][] pages,
        CalcValue emptyItem,
        int pageLength,
        int zeroBasedIndex,
        int columnOffset,
        int columnCount,
        ChunkAllocator memManager)
    {
        this.pages = pages;
        this.emptyItem = emptyItem;
        // pageLength here is stored in cells, not rows: rows per page times columnCount, e.g. 1024
        // rows x 10 columns gives 10240. Advance and Allocate both rely on this cell count.
        this.pageLength = pageLength * columnCount;

        this.memManager = memManager;

        CurrentPage = zeroBasedIndex / pageLength;
        this.columnOffset = columnOffset;

        // Starting at row r, CurrentIndexInPage is set one cell before r's first cell, because the
        // first Advance steps onto it. Row 0 of a page uses -1. Row 3 with 10 columns uses 29, so
        // the first Advance lands on 30.
        int currentIndex = zeroBasedIndex % pageLength;
        if (currentIndex == 0)
        {
            // move to last element of previous page
            CurrentIndexInPage = -1;
        }
        else
        {
            CurrentIndexInPage = currentIndex * columnCount - 1;
        }

        currentPageArray = pages[CurrentPage];
        emptyPage = currentPageArray == null;
        // Skipping columnOffset cells puts the cursor one cell before the first wanted column.
        // When columnOffset is 0, the first Advance yields column 0 of the start row.
        for (int i = 0; i < columnOffset; i++)
        {
            Advance();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Advance()
    {
        // The walk goes through cells in stored row-major order. A range narrower than the full
        // width still steps through every column, because column limits are applied only at the
        // start and at page wraps.
        CurrentIndexInPage++;
        if (CurrentIndexInPage >= pageLength)
        {
            // page exhausted
            CurrentIndexInPage = columnOffset;
            CurrentPage++;

            // No bounds check is made here. Advancing past the last page indexes beyond the pages
            // array and throws.
            currentPageArray = pages[CurrentPage];
            emptyPage = currentPageArray == null;
        }
    }

    /// <summary>
    /// Sets or gets the current element.
    /// </summary>
    /// <remarks>
    /// No boundaries check is performed on <see cref="CurrentPage" /> or <see cref="CurrentIndexInPage" /> values.
    /// </remarks>
    public CalcValue Current2
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => emptyPage ? emptyItem : currentPageArray[CurrentIndexInPage];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            // Writing the empty value never allocates a page and never overwrites a stored value.
            // A non-empty cell cannot be reset to empty through the cursor.
            if (value.Equals(emptyItem))
            {
                return;
            }

            if (emptyPage)
            {
                emptyPage = false;
                // A page is allocated on the first non-empty write. It is stored back into the
                // shared pages array, so the owning storage sees it too.
                currentPageArray = memManager.Allocate(pageLength, emptyItem);
                pages[CurrentPage] = currentPageArray;
            }

            currentPageArray[CurrentIndexInPage] = value;
        }
    }

    private readonly CalcValue[][] pages;
    private readonly CalcValue emptyItem;
    private readonly int pageLength;
    private readonly ChunkAllocator memManager;
    private CalcValue[] currentPageArray;
    private int CurrentPage;
    private int columnOffset;
    private int CurrentIndexInPage;
    private bool emptyPage;

    public IEnumerator<CalcValue> Enumerate(int range)
    {
        return new ChunkCursorEnumerator(this, range);
    }

    private sealed class ChunkCursorEnumerator : IEnumerator<CalcValue>
    {
        private readonly ChunkCursor map;
        private readonly int range;
        private int index;

        public ChunkCursorEnumerator(ChunkCursor map, int range)
        {
            this.map = map;
            this.range = range;
        }

        object IEnumerator.Current => Current;

        public CalcValue Current => map.Current2;

        public void Dispose()
        {
            // nop
        }

        public bool MoveNext()
        {
            // Yields exactly range values. Each MoveNext advances before Current is read, which
            // matches the one-before-start position set by the constructor.
            if (index >= range)
            {
                return false;
            }

            index++;
            map.Advance();

            return true;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}

/// <summary>
/// Represents an object that enumerates cells of the underlying grid in the order they are stored.
/// </summary>
internal abstract class CellRange3 : IEnumerable<CalcValue>
{
    /// <summary>
    /// The first row in the enumeration.
    /// </summary>
    public abstract int StartRow { get; }

    /// <summary>
    /// The first column in the enumeration.
    /// </summary>
    public abstract int StartColumn { get; }

    /// <summary>
    /// The number of rows in the enumeration.
    /// </summary>
    public abstract int RowCount { get; }

    /// <summary>
    /// The number of columns in the enumeration.
    /// </summary>
    public abstract int ColumnCount { get; }

    /// <summary>
    /// The indexer with 2 indexes.
    /// </summary>
    [IndexerName("IndexOfIterableRange")]
    public abstract CalcValue this[int row, int column] { get; }

    /// <inheritdoc />
    public virtual IEnumerator<CalcValue> GetEnumerator()
    {
        ChunkCursor? dense = GetChunkCursor();
        if (dense != null)
        {
            // The count is RowCount * ColumnCount. A cursor is given only for ranges that span
            // every stored column, so the walk matches the range.
            int toRange = RowCount * ColumnCount;
            return dense.Enumerate(toRange);
        }

        return Enumerate();
    }

    private IEnumerator<CalcValue> Enumerate()
    {
        int firstRow = StartRow;
        int toRow = firstRow + RowCount;
        var firstColumn = StartColumn;
        var toColumn = firstColumn + ColumnCount;
        for (int row = firstRow; row < toRow; row++)
        {
            for (int col = firstColumn; col < toColumn; col++)
            {
                yield return this[row, col];
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public virtual ChunkCursor? GetChunkCursor()
    {
        return null;
    }
}

internal abstract class ChunkAllocator
{
    public abstract CalcValue[] Allocate(int length, CalcValue initialValue);
}

internal sealed class PlainAllocator : ChunkAllocator
{
    private PlainAllocator()
    {
    }

    private static readonly PlainAllocator instance = new PlainAllocator();

    public static PlainAllocator Instance => instance;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override CalcValue[] Allocate(int length, CalcValue emptyValue)
    {
        var res = new CalcValue[length];
        // A new array already holds default values, so the fill is skipped for a default empty
        // value.
        if (emptyValue.RawKind != default)
        {
            res.AsSpan().Fill(emptyValue);
        }

        return res;
    }
}

internal sealed class PooledAllocator : ChunkAllocator
{
    private PooledAllocator()
    {
    }

    private static readonly PooledAllocator instance = new PooledAllocator();

    public static PooledAllocator Instance => instance;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override CalcValue[] Allocate(int length, CalcValue initialValue)
    {
        // A rented array may be larger than length and may hold old contents, so it is always
        // filled with the initial value.
        var res = ArrayPool<CalcValue>.Shared.Rent(length);
        res.AsSpan().Fill(initialValue);

        return res;
    }
}
