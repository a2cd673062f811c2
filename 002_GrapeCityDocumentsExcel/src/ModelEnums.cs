using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The function of a pivot row or column item: a data item, a subtotal of one of the summary
    /// functions, the grand total, a blank line, a values (index) item or a plain total line.
    /// </summary>
    internal enum AggregateType
    {
        Data,
        Default,
        Sum,
        CountA,
        Avg,
        Max,
        Min,
        Product,
        Count,
        StdDev,
        StdDevP,
        Var,
        VarP,
        Grand,
        Blank,
        Index,
        Total,
    }

    /// <summary>
    /// The direction in which equal neighbouring cells are merged. The values are those of
    /// PivotAxis, which the auto merge info stores.
    /// </summary>
    public enum AutoMergeDirection
    {
        None = 0,
        Column = 1,
        Row = 2,
        ColumnRow = 3,
        RowColumn = 4,
    }

    /// <summary>
    /// Whether an auto merge looks at each column alone (Free) or is restricted by the merges of
    /// the previous column (Restricted). The values are those of ProtectionLevel.
    /// </summary>
    public enum AutoMergeMode
    {
        Free = 0,
        Restricted = 1,
    }

    /// <summary>
    /// Whether a selection in an auto merged range selects the source cell or the merged area. The
    /// values are those of CellSourceType.
    /// </summary>
    public enum AutoMergeSelectionMode
    {
        Source = 0,
        Merged = 1,
    }

    /// <summary>
    /// The kind of a value in a rich value property bag.
    /// </summary>
    internal enum BagValueKind
    {
        BagId,
        Array,
        Int,
        String,
        Bool,
        Decimal,
    }

    /// <summary>
    /// A cell attribute that HTML export can write on each cell's element.
    /// </summary>
    public enum CellAttribute
    {
        /// <summary>The cell's A1 address.</summary>
        Address,
    }

    /// <summary>
    /// The alignment of phonetic text over its base text; the member names are the values of the
    /// alignment attribute of phoneticPr, parsed by name.
    /// </summary>
    internal enum CellPlacement
    {
        noControl,
        left,
        center,
        distributed,
        right,
    }

    /// <summary>
    /// Whether the items of a check box list or radio button list cell are laid out across or down.
    /// </summary>
    public enum CellTypeDirection
    {
        Horizontal = 0,
        Vertical = 1,
    }

    /// <summary>
    /// On which side of its box the text of a check box or radio button item stands.
    /// </summary>
    public enum CellTypeTextAlign
    {
        Left = 0,
        Right = 1,
    }

    /// <summary>
    /// What a range style change also adjusts.
    /// </summary>
    [Flags]
    internal enum ChangeOptions
    {
        None = 0,
        /// <summary>Row heights and column widths follow the new style.</summary>
        Resize = 1,
    }

    /// <summary>
    /// The corner of a cell that a corner fold marks.
    /// </summary>
    public enum CornerPosition
    {
        None = 0,
        LeftTop = 1,
        RightTop = 2,
        LeftBottom = 3,
        RightBottom = 4,
    }

    /// <summary>
    /// The error correction level of a QR code: about 7, 15, 25 or 30 percent of the code words
    /// can be restored. Parsed by name from formula arguments.
    /// </summary>
    public enum ErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H,
    }

    /// <summary>
    /// What a data import does when the data source does not fit below or beside its target.
    /// </summary>
    public enum InsufficientSpaceHandling
    {
        /// <summary>The data is written over the cells in its way.</summary>
        Overwrite,
        /// <summary>Cells are inserted to make room for the data.</summary>
        InsertCells,
        /// <summary>The data is cut off where the room ends.</summary>
        Truncate,
    }

    /// <summary>
    /// Where a cell's watermark label stands; the member names are those of the JSON style.
    /// </summary>
    public enum LabelAlignment
    {
        topLeft = 0,
        topCenter = 1,
        topRight = 2,
        bottomLeft = 3,
        bottomCenter = 4,
        bottomRight = 5,
    }

    /// <summary>
    /// When a cell's watermark label shows; the member names are those of the JSON style.
    /// </summary>
    public enum LabelVisibility
    {
        visible = 0,
        hidden = 1,
        auto = 2,
    }

    /// <summary>
    /// The layout of a pivot row: compact, outline or tabular form.
    /// </summary>
    public enum LayoutRowType
    {
        CompactRow,
        OutlineRow,
        TabularRow,
    }

    /// <summary>
    /// Whether the item labels of the pivot fields are repeated on each row.
    /// </summary>
    public enum PivotFieldRepeatLabels
    {
        DoNotRepeatLabels,
        RepeatLabels,
    }

    /// <summary>
    /// Where a pivot cache takes its data from.
    /// </summary>
    internal enum PivotSourceType
    {
        Worksheet,
        DataManager,
    }

    /// <summary>
    /// Whether a chart's series are taken from the rows or the columns of its data.
    /// </summary>
    internal enum RowCol
    {
        Rows,
        Columns,
    }

    /// <summary>
    /// How the items of an OLAP slicer cache level are sorted (x14:level sortOrder):
    /// natural (the data source's order), ascending or descending.
    /// </summary>
    internal enum SlicerCacheExtensionSortKind
    {
        Natural,
        Ascending,
        Descending,
    }

    /// <summary>
    /// The cross filter of a slicer cache (how items without data show); written camel-cased as
    /// the crossFilter attribute (none, showItemsWithNoData, showItemsWithDataAtTop).
    /// </summary>
    internal enum SlicerSortOrderKind
    {
        None,
        ShowItemsWithNoData,
        ShowItemsWithDataAtTop,
    }

    /// <summary>
    /// The kind of a sparkline formula; the member names are the formula function names.
    /// </summary>
    internal enum SparklineKind
    {
        LINESPARKLINE,
        COLUMNSPARKLINE,
        WINLOSSSPARKLINE,
        CASCADESPARKLINE,
    }

    /// <summary>
    /// Whether a sparkline's values run across a row or down a column.
    /// </summary>
    internal enum SparklineOrientation
    {
        Vertical = 0,
        Horizontal = 1,
    }

    /// <summary>
    /// The state a licence check found: a = invalid or expired, b = evaluation (no key),
    /// c = licensed.
    /// </summary>
    internal enum LicenseStatus
    {
        a,
        b,
        c,
    }

    /// <summary>
    /// Where a find looks in each cell.
    /// </summary>
    public enum FindLookIn
    {
        /// <summary>The cell's formula (its value where it has none).</summary>
        Formulas,
        /// <summary>The cell's value.</summary>
        Values,
        /// <summary>The cell's note.</summary>
        Comments,
    }

    /// <summary>
    /// Whether a find matches the whole cell text or a part of it.
    /// </summary>
    public enum LookAt
    {
        /// <summary>The text may occur anywhere in the cell.</summary>
        Part,
        /// <summary>The text must be the whole cell.</summary>
        Whole,
    }

    /// <summary>
    /// The error checks a range ignores (the attributes of an ignoredError element).
    /// </summary>
    [Flags]
    public enum IgnoredErrorType
    {
        /// <summary>No check is ignored.</summary>
        None = 0,
        /// <summary>Formulas that evaluate to an error (evalError).</summary>
        EvaluationError = 1,
        /// <summary>Dates as text with two-digit years (twoDigitTextYear).</summary>
        TwoDigitTextYear = 2,
        /// <summary>Numbers stored as text (numberStoredAsText).</summary>
        NumberAsText = 4,
        /// <summary>Formulas unlike those of the cells around (formula).</summary>
        InconsistentFormula = 8,
        /// <summary>Formulas that omit adjacent cells (formulaRange).</summary>
        OmittedCells = 16,
        /// <summary>Unlocked cells that hold formulas (unlockedFormula).</summary>
        UnlockedFormulaCells = 32,
        /// <summary>Formulas that refer to empty cells (emptyCellReference).</summary>
        EmptyCellReferences = 64,
        /// <summary>Values a list validation does not allow (listDataValidation).</summary>
        ListDataValidation = 128,
        /// <summary>Formulas unlike their table column's formula (calculatedColumn).</summary>
        InconsistentTableFormula = 256,
        /// <summary>All checks.</summary>
        All = 511,
    }
}
