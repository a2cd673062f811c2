/*
 * Declares int-backed enumerations used across the library's internal code. They hold no behavior,
 * so their numeric values are the whole contract, and any value stored or compared as an int
 * depends on them staying fixed. SelectionScope and WorkbookChangeFlags carry [Flags] and use
 * powers of two so their members combine with |; every other enum is a plain choice. Each enum has
 * a member at 0, which is what an unassigned field or default(T) yields.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal enum ListSeparator : int
    {
        Space = 0,
        Comma = 1,
    }

    /// <summary>
    /// Members are powers of two so scopes can be combined: Row | Column is 2 | 4 = 6.
    /// </summary>
    [Flags]
    internal enum SelectionScope : int
    {
        None = 0,
        Cell = 1,
        Row = 2,
        Column = 4,
        Sheet = 8,
    }

    internal enum Orientation2 : int
    {
        Column = 0,
        Row = 1,
    }

    internal enum SizeClass : int
    {
        None = 0,
        Wide = 4,
        Narrow = 8,
    }

    internal enum DefinedNameKind : int
    {
        PrintArea = 0,
        PrintTitles = 1,
        Rows = 2,
        Cols = 3,
        FilterData = 4,
    }

    internal enum CellValueType : int
    {
        Empty = 0,
        Number = 1,
        Text = 2,
        Logical = 3,
        Error = 4,
        Array = 5,
        UserDefined = 6,
        Lambda = 7,
    }

    internal enum DataSourceKind : int
    {
        None = 0,
        DataTable = 1,
        DataSet = 2,
        Variable = 3,
        Json = 4,
        Any = 5,
        TableDataSource = 6,
    }

    internal enum DataValidationFormulaPart : int
    {
        Formula1 = 0,
        Formula2 = 1,
    }

    internal enum ShapeKind : int
    {
        circle = 0,
        dogear = 1,
        icon = 2,
    }

    internal enum CornerAnchor : int
    {
        /// <summary>
        /// None is -1, so default(CornerAnchor) and an unassigned field hold TopLeft (0), not None.
        /// </summary>
        None = -1,
        TopLeft = 0,
        TopRight = 1,
        BottomRight = 2,
        BottomLeft = 3,
        OutsideLeft = 4,
        OutsideRight = 5,
    }

    internal enum ConditionalOperator : int
    {
        Between = 0,
        NotBetween = 1,
        Equal = 2,
        NotEqual = 3,
        GreaterThan = 4,
        LessThan = 5,
        GreaterThanOrEqual = 6,
        LessThanOrEqual = 7,
    }

    internal enum ValidationAlertLevel : int
    {
        Stop = 0,
        Warning = 1,
        Information = 2,
    }

    [Flags]
    internal enum WorkbookChangeFlags : int
    {
        None = 0,
        AddCanSpillDynamicArrayFormula = 1,
        ValueChanged = 2,
        InsertDelete = 4,
        MergeChanged = 8,
        TableChanged = 16,
        Dirty = 32,
        /// <summary>
        /// All is the OR of the six flags above, 1+2+4+8+16+32 = 63; a new flag at 64 is outside
        /// All unless this value is raised too.
        /// </summary>
        All = 63,
    }

    internal enum RelationTargetKind : int
    {
        m = 0,
        v = 1,
        s = 2,
        c = 3,
        r = 4,
        p = 5,
        k = 6,
    }

    internal enum PartKind : int
    {
        v = 0,
        g = 1,
        s = 2,
        t = 3,
        w = 4,
        m = 5,
    }

    internal enum ObjectKind : int
    {
        u = 0,
        a = 1,
        d = 2,
        aa = 3,
        ad = 4,
        na = 5,
        nd = 6,
    }
}
