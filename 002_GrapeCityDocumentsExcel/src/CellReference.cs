/*
 * Represents a cell, row, column or range reference, optionally qualified by sheet and book, and
 * renders it as R1C1, A1 or formula text. Flags records which axes are present, which ends are
 * relative, whether the reference is a range and whether it is a #REF! error. For an absent axis
 * the getters give 0 at the start and the last index (row 1048575, column 16383) at the end, so a
 * whole row or column reads as full width. Absolute values are zero-based indices, while relative
 * values are signed offsets that ToA1String, RowCountFrom and ToRectangle resolve against a passed
 * position. Offset, Resize, Normalize and ApplyRectangle edit the raw fields and flags in place,
 * and every renderer builds its sheet prefix with GetSheetPrefix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.Formulas;


namespace GrapeCity.Documents.Excel
{
    internal partial struct CellReference : IEquatable<CellReference>
    {
        // RemoteWorkbookName?!SheetName!CellReference:CellReference
        public string BookName;  // RemoteWorkbookName or RemoteSheetIndex as string
        /// <summary>
        /// A positive SheetIndex makes GetSheetPrefix write a format-supplied name or a bracketed
        /// index instead of BookName. It also makes IsInvalid true when SheetName is null or empty.
        /// </summary>
        public int SheetIndex; // null  RemoteWorkbookIndex or not defined, RemoteSheetIndex
        // when below are specified the value is 1 based index of IPageSetup.RemoteSheetList
        public string SheetName; // either RemoteSheetName or SheetName
        /// <summary>
        /// GetSheetPrefix writes it after a colon, as in Sheet1:Sheet3, and also checks whether it
        /// needs quoting.
        /// </summary>
        public string LastSheetName; // if not null, this is EndSheetName
        /// <summary>
        /// When SheetName equals this marker, ToR1C1String, ToA1String and WriteTo all output a
        /// bare "#REF!" with no prefix, and NeedsQuotes returns false for it.
        /// </summary>
        public const string RefErrorText = "#REF"; // in this case, others are null
        /// <summary>
        /// The Row and Column bits say which axes are stored. Without Row, the row getters give 0
        /// for the start and 1048575 for a range end, so a column-only range such as C:C spans
        /// every row.
        /// </summary>
        public CellReferenceFlags Flags;
        /// <summary>
        /// Raw storage that the public getters ignore unless the matching axis bit is set. Offset,
        /// Normalize, WriteTo and Equals read these raw fields directly.
        /// </summary>
        int startRow; // start row index
        int startColumn; // start column index
        int endRow; // end row index
        int endColumn; // end column index
        public bool HasRow => (Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row;

        public bool HasColumn => (Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column;

        /// <summary>
        /// Setting a start value also marks its axis as present; while the axis is absent, the
        /// getter reports 0. StartColumn follows the same rule.
        /// </summary>
        public int StartRow
        {
            get => (Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row ? startRow : 0;
            set
            {
                startRow = value;
                Flags |= CellReferenceFlags.Row;
            }
        }

        public int StartColumn
        {
            get => (Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column ? startColumn : 0;
            set
            {
                startColumn = value;
                Flags |= CellReferenceFlags.Column;
            }
        }

        public int EndRow
        {
            get
            {
                // A single reference returns its start, so callers can treat it as a one-cell
                // range. A range without a row axis ends at the last row index, so C:C gives
                // 1048575.
                if (IsRange)
                {
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                        return endRow;
                    else
                        return 1048575;
                }
                else
                    return StartRow;
            }
            set
            {
                // Setting an end also marks the row axis as present and turns the reference into a
                // range.
                endRow = value;
                Flags |= CellReferenceFlags.Row | CellReferenceFlags.Range;
            }
        }

        public int EndColumn
        {
            get
            {
                // Same rules as EndRow, with 16383 as the last column index; for example, the
                // whole row 3:3 ends at column 16383.
                if (IsRange)
                {
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                        return endColumn;
                    else
                        return 16383;
                }
                else
                    return StartColumn;
            }
            set
            {
                // Setting an end also marks the column axis as present and turns the reference
                // into a range.
                endColumn = value;
                Flags |= CellReferenceFlags.Column | CellReferenceFlags.Range;
            }
        }

        /// <summary>
        /// True when no present axis has a relative start or end. Absent axes do not count, so the
        /// whole column $C:$C is absolute, and a reference with no axes at all is too.
        /// </summary>
        public bool IsAbsolute
        {
            get
            {
                if (IsRange)
                {
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                    {
                        if (IsRowRelative || IsLastRowRelative)
                            return false;
                    }
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                    {
                        if (IsColumnRelative || IsLastColumnRelative)
                            return false;
                    }
                    return true;
                }
                else
                {
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row && IsRowRelative)
                        return false;
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column && IsColumnRelative)
                        return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// For a range, every present axis must be relative at both ends. A single reference must
        /// also have at least one axis, so one with no axes is not fully relative.
        /// </summary>
        public bool IsFullyRelative
        {
            get
            {
                if (IsRange)
                {
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                    {
                        if (!(IsRowRelative && IsLastRowRelative))
                            return false;
                    }
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                    {
                        if (!(IsColumnRelative && IsLastColumnRelative))
                            return false;
                    }
                    return true;
                }
                else
                {
                    if ((Flags & (CellReferenceFlags.Row | CellReferenceFlags.Column)) == 0)
                        return false;
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row && !IsRowRelative)
                        return false;
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column && !IsColumnRelative)
                        return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// Requires the Row bit as well, so a RowIsRelative bit on a reference with no row axis
        /// reads as not relative.
        /// </summary>
        public bool IsRowRelative => (Flags & (CellReferenceFlags.Row | CellReferenceFlags.RowIsRelative)) == (CellReferenceFlags.Row | CellReferenceFlags.RowIsRelative);

        public bool IsColumnRelative => (Flags & (CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative)) == (CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative);

        /// <summary>
        /// Looks only at rows: the columns may be relative while this is true.
        /// </summary>
        public bool IsRowAbsolute
        {
            get
            {
                if (IsRange)
                {
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                    {
                        if (IsRowRelative || IsLastRowRelative)
                            return false;
                    }
                    return true;
                }
                else
                {
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row && IsRowRelative)
                        return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// For a single reference this falls back to the start flag, so its one cell reads the same
        /// at both ends.
        /// </summary>
        public bool IsLastRowRelative
        {
            get
            {
                if (IsRange)
                    return (Flags & (CellReferenceFlags.Row | CellReferenceFlags.LastRowIsRelative)) == (CellReferenceFlags.Row | CellReferenceFlags.LastRowIsRelative);
                else
                    return IsRowRelative;
            }
        }

        /// <summary>
        /// Column form of IsLastRowRelative, with the same fallback to the start flag for a single
        /// reference.
        /// </summary>
        public bool IsLastColumnRelative
        {
            get
            {
                if (IsRange)
                    return (Flags & (CellReferenceFlags.Column | CellReferenceFlags.LastColumnIsRelative)) == (CellReferenceFlags.Column | CellReferenceFlags.LastColumnIsRelative);
                else
                    return IsColumnRelative;
            }
        }

        public bool IsRange
        {
            get => (Flags & CellReferenceFlags.Range) == CellReferenceFlags.Range;
            // Clearing keeps every other listed flag and drops only Range. endRow and endColumn
            // stay stored, but EndRow and EndColumn then report the start values.
            set
            {
                if (value)
                    Flags |= CellReferenceFlags.Range;
                else
                    Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Error;
            }
        }

        public int RowCount
        {
            get
            {
                // A range whose two row ends differ in relativity gets -1, because its height
                // depends on the position it is resolved at (see RowCountFrom). A range with no
                // row axis spans all 1048576 rows. For example, absolute rows 2 to 6 (indices 1 to
                // 5) give 5 - 1 + 1 = 5.
                if (IsRange)
                {
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                    {
                        if (IsRowRelative && IsLastRowRelative || !IsRowRelative && !IsLastRowRelative)
                            return EndRow - StartRow + 1;
                        else
                            return -1;
                    }
                    else
                        return 1048576;
                }
                else
                    return 1;
            }
        }

        public int ColumnCount
        {
            get
            {
                // Same as RowCount, with 16384 columns for a range that has no column axis.
                if (IsRange)
                {
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                    {
                        if (IsColumnRelative && IsLastColumnRelative || !IsColumnRelative && !IsLastColumnRelative)
                            return EndColumn - StartColumn + 1;
                        else
                            return -1;
                    }
                    else
                        return 16384;
                }
                else
                    return 1;
            }
        }

        /// <summary>
        /// Returns referenced row count.
        /// If not absolute, offset is added before counting.
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public int RowCountFrom(int offset)
        {
            // Only a mixed range changes here. For example, a relative start R[-2] with an
            // absolute end index 9 at offset 5 resolves the start to (-2 + 5) % 1048576 = 3, so
            // the count is 9 - 3 + 1 = 7.
            int ac = RowCount;
            if (ac < 0)
            {
                // row range that is not both relative nor both absolute
                if (IsRowRelative)
                {
                    // start reference is relative
                    ac = EndRow - (StartRow + offset) % 1048576 + 1;
                }
                else
                {
                    // end reference is relative
                    ac = (EndRow + offset) % 1048576 - StartRow + 1;
                }
            }
            return ac;
        }

        /// <summary>
        /// Returns referenced column count.
        /// If not absolute, offset is added before counting.
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public int ColumnCountFrom(int offset)
        {
            // Column form of RowCountFrom, wrapping at 16384. For example, an absolute start index
            // 2 with a relative end C[1] at offset 4 gives (1 + 4) % 16384 - 2 + 1 = 4.
            int ac = ColumnCount;
            if (ac < 0)
            {
                // column range that is not both relative nor both absolute
                if (IsColumnRelative)
                {
                    // start reference is relative
                    ac = EndColumn - (StartColumn + offset) % 16384 + 1;
                }
                else
                {
                    // end reference is relative
                    ac = (EndColumn + offset) % 16384 - StartColumn + 1;
                }
            }
            return ac;
        }

        public bool HasLastSheet => !string.IsNullOrEmpty(LastSheetName);

        /// <summary>
        /// Invalid when the Error bit is set, when SheetName is the #REF marker, or when a positive
        /// SheetIndex has no sheet name to go with it.
        /// </summary>
        public bool IsInvalid => (Flags & CellReferenceFlags.Error) == CellReferenceFlags.Error || SheetName == RefErrorText || (SheetIndex > 0 && string.IsNullOrEmpty(SheetName));

        /// <summary>
        /// Shifts the stored start, and the end for a range, on every present axis, whether
        /// relative or absolute. Absent axes are left untouched.
        /// </summary>
        public void Offset(int rows, int columns)
        {
            if (rows != 0)
            {
                if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                {
                    startRow += rows;
                    if (IsRange)
                        endRow += rows;
                }
            }
            if (columns != 0)
            {
                if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                {
                    startColumn += columns;
                    if (IsRange)
                        endColumn += columns;
                }
            }
        }

        /// <summary>
        /// Any axis whose two ends are both relative or both absolute needs a positive size.
        /// Otherwise Flags is replaced by Error alone, which drops all other flags and makes the
        /// reference render as #REF!.
        /// </summary>
        public void Resize(int rows, int columns)
        {
            if (IsRowRelative && IsLastRowRelative ||  (!IsRowRelative && !IsLastRowRelative))
            {
                if (rows <= 0)
                {
                    Flags = CellReferenceFlags.Error;
                    return;
                }
            }
            if (IsColumnRelative && IsLastColumnRelative || (!IsColumnRelative && !IsLastColumnRelative))
            {
                if (columns <= 0)
                {
                    Flags = CellReferenceFlags.Error;
                    return;
                }
            }
            if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
            {
                // The end is start + rows - 1; for example, start 4 with rows 3 gives end 6. A
                // size of 1 sets the end but leaves the Range bit as it was.
                endRow = startRow + rows - 1;
                if (rows > 1)
                {
                    // Both values are read before Range is set, so on a single reference they
                    // still reflect the start flags. They are then copied to the last-end flags so
                    // that the new end keeps the start's relativity.
                    bool tRelativeStart = IsLastRowRelative;
                    bool tRelativeEnd = IsLastColumnRelative;
                    Flags |= CellReferenceFlags.Range;
                    if (tRelativeStart)
                        Flags |= CellReferenceFlags.LastRowIsRelative;
                    if (tRelativeEnd)
                        Flags |= CellReferenceFlags.LastColumnIsRelative;
                }
            }
            if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
            {
                endColumn = startColumn + columns - 1;
                if (columns > 1)
                {
                    bool tRelativeStart = IsLastRowRelative;
                    bool tRelativeEnd = IsLastColumnRelative;
                    Flags |= CellReferenceFlags.Range;
                    if (tRelativeStart)
                        Flags |= CellReferenceFlags.LastRowIsRelative;
                    if (tRelativeEnd)
                        Flags |= CellReferenceFlags.LastColumnIsRelative;
                }
            }
        }

        /// <summary>
        /// Moves reference by rowOffset and columnOffset.
        /// This is used to move operator reference when an expression is moved by rowOffset and columnOffset.
        /// </summary>
        /// <param name="rowOffset"></param>
        /// <param name="columnOffset"></param>
        public void Normalize ( int rowOffset, int columnOffset)
        {
            // Only ranges change. On each present axis both ends are resolved at the offset, and
            // if the resolved start passes the end, the stored ends are swapped together with
            // their relative flags. For example, rows R[2]:R5 at offset 4 resolve to 6 and 4, so
            // they swap and the relative flag moves to the last row.
            if ( ( Flags & CellReferenceFlags.Range ) == CellReferenceFlags.Range)
            {
                if ( (Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                {
                    int ta = startRow, tb = endRow;
                    bool tRelativeStart = false, tRelativeEnd = false;
                    if ( ( Flags & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative)
                    {
                        ta += rowOffset;
                        tRelativeStart = true;
                    }
                    if ( (Flags & CellReferenceFlags.LastRowIsRelative) == CellReferenceFlags.LastRowIsRelative)
                    {
                        tb += rowOffset;
                        tRelativeEnd = true;
                    }
                    if (ta > tb)
                    {
                        int tTemp = startRow;
                        startRow = endRow;
                        endRow = tTemp;
                        // The flags move with the values: the new end is relative exactly when the
                        // old start was, and the new start exactly when the old end was.
                        if (tRelativeStart)
                            Flags |= CellReferenceFlags.LastRowIsRelative;
                        else
                            Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
                        if (tRelativeEnd)
                            Flags |= CellReferenceFlags.RowIsRelative;
                        else
                            Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
                    }
                }
                if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                {
                    int ta = startColumn, tb = endColumn;
                    bool tRelativeStart = false, tRelativeEnd = false;
                    if ((Flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative)
                    {
                        ta += columnOffset;
                        tRelativeStart = true;
                    }
                    if ((Flags & CellReferenceFlags.LastColumnIsRelative) == CellReferenceFlags.LastColumnIsRelative)
                    {
                        tb += columnOffset;
                        tRelativeEnd = true;
                    }
                    // Same swap for columns, keeping the resolved left edge at or before the right
                    // edge.
                    if (ta > tb)
                    {
                        int tTemp = startColumn;
                        startColumn = endColumn;
                        endColumn = tTemp;
                        if (tRelativeStart)
                            Flags |= CellReferenceFlags.LastColumnIsRelative;
                        else
                            Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
                        if (tRelativeEnd)
                            Flags |= CellReferenceFlags.ColumnIsRelative;
                        else
                            Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Range | CellReferenceFlags.Error;
                    }
                }
            }
        }

        /// <summary>
        /// Starts are compared through their getters and ends through the raw fields, and Flags
        /// must match exactly. BookName takes part in neither this nor the hash.
        /// </summary>
        public bool Equals(CellReference other) => SheetIndex == other.SheetIndex && SheetName == other.SheetName && LastSheetName == other.LastSheetName && Flags == other.Flags && StartRow == other.StartRow && StartColumn == other.StartColumn && endRow == other.endRow && endColumn == other.endColumn;

        public override bool Equals(object obj) => obj is CellReference ax && Equals(ax);

        public override int GetHashCode()
        {
            // XOR of the parts. Each sheet-name hash is mixed in only when that name is non-null.
            int ac = SheetIndex.GetHashCode() ^ Flags.GetHashCode() ^ StartRow.GetHashCode() ^ StartColumn.GetHashCode() ^ endRow.GetHashCode() ^ endColumn.GetHashCode();
            if (SheetName != null)
                ac ^= SheetName.GetHashCode();
            if (LastSheetName != null)
                ac ^= LastSheetName.GetHashCode();
            return ac;
        }

        public override string ToString() => ToR1C1String();

        /// <summary>
        /// Converts this object into string expression.
        /// </summary>
        /// <param name="sheetName"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public string ToR1C1String(string sheetName = null, IDisplayFormat2 format = null)
        {
            // Relative parts print as bracketed offsets, with a bare R or C for zero, and absolute
            // parts print as one-based numbers. For example, a relative start row 0 with absolute
            // column index 2 gives RC3.
            if (SheetName == RefErrorText)
            {
                return "#REF!";
            }
            else if ((Flags & CellReferenceFlags.Error) == CellReferenceFlags.Error)
            {
                return GetSheetPrefix(sheetName, format) + "#REF!";
            }
            else
            {
                string tResult = string.Empty;
                if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                {
                    int tValue = StartRow;
                    if (IsRowRelative)
                    {
                        if (tValue == 0)
                            tResult += "R";
                        else
                            tResult = $"{tResult}R[{tValue.ToString(CultureInfo.InvariantCulture)}]";
                    }
                    else
                        tResult = $"{tResult}R{(tValue + 1).ToString(CultureInfo.InvariantCulture)}";
                }
                if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                {
                    int tValue = StartColumn;
                    if (IsColumnRelative)
                    {
                        if (tValue == 0)
                            tResult += "C";
                        else
                            tResult = $"{tResult}C[{tValue.ToString(CultureInfo.InvariantCulture)}]";
                    }
                    else
                        tResult = $"{tResult}C{(tValue + 1).ToString(CultureInfo.InvariantCulture)}";
                }
                if (IsRange)
                {
                    bool tSingle = false;
                    // When only one axis is present and both ends match in value and relativity,
                    // the range prints as that single row or column; for example, R3 instead of
                    // R3:R3.
                    if ((Flags & (CellReferenceFlags.Row | CellReferenceFlags.Column)) != (CellReferenceFlags.Row | CellReferenceFlags.Column))
                    {
                        if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                        {
                            if ((IsRowRelative == IsLastRowRelative) && (StartRow == EndRow))
                                tSingle = true;
                        }
                        else
                        {
                            if ((IsColumnRelative == IsLastColumnRelative) && (StartColumn == EndColumn))
                                tSingle = true;
                        }
                    }
                    if (!tSingle)
                    {
                        // A dot before the colon is added only when a format is passed and its
                        // IsVisible is set.
                        if (format != null && format.IsVisible)
                            tResult += ".";
                        tResult += ":";
                        // The dot after the colon is the trailing trim (IsBold), as in WriteTo.
                        if (format != null && format.IsBold)
                            tResult += ".";
                        if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                        {
                            int tValue = EndRow;
                            if (IsLastRowRelative)
                            {
                                if (tValue == 0)
                                    tResult += "R";
                                else
                                    tResult = $"{tResult}R[{tValue.ToString(CultureInfo.InvariantCulture)}]";
                            }
                            else
                                tResult = $"{tResult}R{(tValue + 1).ToString(CultureInfo.InvariantCulture)}";
                        }
                        if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                        {
                            int tValue = EndColumn;
                            if (IsLastColumnRelative)
                            {
                                if (tValue == 0)
                                    tResult += "C";
                                else
                                    tResult = $"{tResult}C[{tValue.ToString(CultureInfo.InvariantCulture)}]";
                            }
                            else
                                tResult = $"{tResult}C{(tValue + 1).ToString(CultureInfo.InvariantCulture)}";
                        }
                    }
                }
                // sheetName from the arguments is used only when this reference has no SheetName
                // of its own.
                return GetSheetPrefix(sheetName, format) + tResult;
            }
        }

        /// <summary>
        /// Converts this object into string expression.
        /// </summary>
        /// <param name="rowOffset"></param>
        /// <param name="columnOffset"></param>
        /// <returns></returns>
        public string ToA1String(int rowOffset, int columnOffset, string sheetName = null)
        {
            // Relative parts are resolved by adding the offsets, and absolute parts get a leading
            // $. Unlike ToR1C1String, every range prints both ends. For example, a relative start
            // column 1 and row 0 at rowOffset 4 and columnOffset 2 give column index 3 and row
            // number 5.
            if (SheetName == RefErrorText)
            {
                return "#REF!";
            }
            else if ((Flags & CellReferenceFlags.Error) == CellReferenceFlags.Error)
            {
                return GetSheetPrefix(sheetName, null) + "#REF!";
            }
            else
            {
                string tResult = string.Empty;
                if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                {
                    int tValue = StartColumn;
                    if (IsColumnRelative)
                        tValue += columnOffset;
                    else
                        tResult += "$";
                    // Column letters come from CellReferenceHelper.e applied to the resolved
                    // zero-based index.
                    tResult += CellReferenceHelper.e(tValue);
                }
                if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                {
                    int tValue = StartRow;
                    if (IsRowRelative)
                        tValue += rowOffset;
                    else
                        tResult += "$";
                    tResult += (tValue + 1).ToString(CultureInfo.InvariantCulture);
                }
                if (IsRange)
                {
                    tResult += ":";
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                    {
                        int tValue = EndColumn;
                        if (IsLastColumnRelative)
                            tValue += columnOffset;
                        else
                            tResult += "$";
                        tResult += CellReferenceHelper.e(tValue);
                    }
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                    {
                        int tValue = EndRow;
                        if (IsLastRowRelative)
                            tValue += rowOffset;
                        else
                            tResult += "$";
                        tResult += (tValue + 1).ToString(CultureInfo.InvariantCulture);
                    }
                }
                return GetSheetPrefix(sheetName, null) + tResult;
            }
        }

        /// <summary>
        /// Adds expression in this object to passed writer.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="format"></param>
        public void WriteTo(FormulaWriter writer, IDisplayFormat2 format = null)
        {
            // Writes A1 form to the writer. Relative parts are passed raw, as ColumnReference or
            // RowReference, through AppendOffset, while absolute parts are written directly with $
            // and one-based rows.
            if (SheetName == RefErrorText)
            {
                writer.Append("#REF!");
            }
            else
            {
                // The prefix is written before the Error check, so an error reference still keeps
                // its sheet prefix before #REF!.
                writer.Append(GetSheetPrefix(null, format));
                if ((Flags & CellReferenceFlags.Error) == CellReferenceFlags.Error)
                {
                    writer.Append("#REF!");
                }
                else
                {
                    if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                    {
                        if (IsColumnRelative)
                            writer.AppendOffset(new ColumnReference(startColumn));
                        else
                            writer.Append("$" + CellReferenceHelper.e(startColumn));
                    }
                    if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                    {
                        if (IsRowRelative)
                            writer.AppendOffset(new RowReference(startRow));
                        else
                            writer.Append("$" + (startRow + 1).ToString(CultureInfo.InvariantCulture));
                    }
                    if (IsRange)
                    {
                        if (format != null && format.IsVisible)
                            writer.Append(".");
                        writer.Append(":");
                        if (format != null && format.IsBold)
                            writer.Append(".");
                        if ((Flags & CellReferenceFlags.Column) == CellReferenceFlags.Column)
                        {
                            if (IsLastColumnRelative)
                                writer.AppendOffset(new ColumnReference(endColumn));
                            else
                                writer.Append("$" + CellReferenceHelper.e(endColumn));
                        }
                        if ((Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                        {
                            if (IsLastRowRelative)
                                writer.AppendOffset(new RowReference(endRow));
                            else
                                writer.Append("$" + (endRow + 1).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates string representing top part of this instance(SheetName! or BookName!SheetName!) to output to formula.
        /// </summary>
        /// <returns></returns>
        private string GetSheetPrefix(string sheetName, IDisplayFormat2 format = null)
        {
            string tResult = string.Empty;
            bool tB = false;
            // A positive SheetIndex takes precedence over BookName. With a format whose Alignment
            // is Invalid and that is not locked, the format supplies the text; if SheetIndex
            // exceeds format.Decimals nothing is written; otherwise the index is written as "[n]".
            // For example, SheetIndex 2 with no format and SheetName "Data" gives "[2]Data!".
            if (SheetIndex > 0)
            {
                if (format != null && format.Alignment == OutputFormat.Invalid && !format.IsLocked)
                {
                    tResult = format.FormatWith(SheetIndex - 1, SheetName);
                    if (!string.IsNullOrEmpty(tResult))
                        tB = true;
                }
                else if (format != null && SheetIndex > format.Decimals)
                    tResult = string.Empty;
                else
                    tResult = "[" + SheetIndex.ToString(CultureInfo.InvariantCulture) + "]";
            }
            else if (!string.IsNullOrEmpty(BookName))
            {
                tResult = BookName;
                // A book name forces the whole prefix into quotes; for example, BookName "[b]"
                // with SheetName "s" gives "'[b]s'!".
                tB = true;
            }
            // The reference's own SheetName wins, and the argument is only a fallback when it is
            // null.
            string tS = SheetName;
            if (tS == null)
                tS = sheetName;
            if (!string.IsNullOrEmpty(tS))
            {
                // concatenate sheet name
                if (LastSheetName != null)
                    tResult = tResult + tS + ":" + LastSheetName;
                else
                    tResult += tS;
            }
            if (!string.IsNullOrEmpty(tResult))
            {
                // add quote and exclamation mark
                OutputFormat nCalcRef = (OutputFormat)(format != null ? format.Alignment : OutputFormat.Invalid);
                // Apostrophes inside the name are doubled within the quotes, so a sheet named it's
                // becomes 'it''s'!.
                if (tB || NeedsQuotes(tS) || NeedsQuotes(LastSheetName))
                    tResult = "'" + tResult.Replace("'", "''") + "'";
                tResult += "!";
            }
            else if (tS == string.Empty)
                tResult = "!";
            // An empty but non-null sheet name with nothing else to write yields a bare "!", while
            // a null name yields no prefix at all.
            return tResult;
        }

        /// <summary>
        /// Checks if a sheet name has to be quoted.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static bool NeedsQuotes(string name)
        {
            // Without quotes, the first character must be a letter or an underscore and the rest
            // must be ASCII letters, digits or underscores. A leading '[' is also accepted, and
            // after it one ']' from the third character on; for example, [1]Sheet needs no quotes.
            if (string.IsNullOrEmpty(name))
                return false;
            else
            {
                bool tMaybeBracket = false;
                if (name == RefErrorText)
                    return false;
                if (!char.IsLetter(name[0]) && name[0] != '_')
                {
                    if (name[0] == '[')
                        tMaybeBracket = true;
                    else
                        return true;
                }
                for (int i = 1; i < name.Length; i++)
                {
                    char tC = name[i];
                    if (tC < 'A' || tC > 'Z')
                    {
                        if (tC < 'a' || tC > 'z')
                        {
                            if (tC < '0' || tC > '9')
                            {
                                if (tC != '_')
                                {
                                    if (i > 1 && tMaybeBracket && tC == ']')
                                        tMaybeBracket = false;
                                    else
                                        return true;
                                }
                            }
                        }
                    }
                }
                // bool.TryParse ignores case, so sheet names such as true or FALSE are quoted.
                if (bool.TryParse(name, out bool tB))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Creates list of ref objects based on passed axis. The list will contain ColumnCount elements if Column is passed or RowCount elements if Row.
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public List<CellReference> SplitToSingles(AxisKind axis)
        {
            // Each element is a copy of this reference, with its sheet names and flags, narrowed
            // to one column or row; any axis other than Column is treated as rows. A mixed
            // relative/absolute span has a count of -1, so the loop adds nothing and the list is
            // empty.
            List<CellReference> tRefs = new List<CellReference>();
            if (axis == AxisKind.Column)
            {
                if (this.ColumnCount == 1)
                {
                    tRefs.Add(this);
                    return tRefs;
                }
                for (int i = 0; i < ColumnCount; i++)
                {
                    CellReference tRef = this;
                    // Setting EndColumn keeps the Range bit, so each element stays a one-column
                    // range; for example, columns 2 to 4 yield three copies spanning 2, 3 and 4.
                    tRef.StartColumn += i;
                    tRef.EndColumn = tRef.StartColumn;
                    tRefs.Add(tRef);
                }
            }
            else
            {
                if (RowCount == 1)
                {
                    tRefs.Add(this);
                    return tRefs;
                }
                for (int i = 0; i < RowCount; i++)
                {
                    CellReference tRef = this;
                    tRef.StartRow += i;
                    tRef.EndRow = tRef.StartRow;
                    tRefs.Add(tRef);
                }
            }
            return tRefs;
        }

        /// <summary>
        /// Gets the range of this ref with relative parts moved by offsetX rows and offsetY columns.
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <returns></returns>
        public CellRange5 ToRectangle(int offsetX, int offsetY)
        {
            // offsetX is added to relative rows and offsetY to relative columns. For example, a
            // relative start row 1 with an absolute end index 9 at offsetX 3 gives top 4, bottom 9
            // and height 6.
            int tTop = StartRow;
            if (IsRowRelative)
                tTop += offsetX;
            int tLeft = StartColumn;
            if (IsColumnRelative)
                tLeft += offsetY;
            int tBottom = EndRow;
            if (IsLastRowRelative)
                tBottom += offsetX;
            int tRight = EndColumn;
            if (IsLastColumnRelative)
                tRight += offsetY;
            return new CellRange5(tTop, tLeft, tBottom - tTop + 1, tRight - tLeft + 1);
        }

        /// <summary>
        /// Sets this ref to the passed range, subtracting the offset (rowOffset and columnOffset) from relative parts.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="rowOffset"></param>
        /// <param name="columnOffset"></param>
        public void ApplyRectangle(CellRange5 r, int rowOffset, int columnOffset)
        {
            // Reverses ToRectangle: the starts go through the setters, the ends are written raw
            // from r.EndRow - 1 and r.EndColumn - 1, and relative parts have the offsets
            // subtracted.
            if (HasRow)
            {
                StartRow = r.Row;
                if (IsRowRelative)
                    StartRow -= rowOffset;
            }
            if (HasColumn)
            {
                StartColumn = r.Column;
                if (IsColumnRelative)
                    StartColumn -= columnOffset;
            }
            endRow = r.EndRow - 1;
            // Read before Range may be set, so on a single reference these follow the start flags
            // and are carried over as last-end flags below.
            bool tRelative = IsLastRowRelative;
            if (tRelative)
                endRow -= rowOffset;
            endColumn = r.EndColumn - 1;
            bool tRelativeC = IsLastColumnRelative;
            if (tRelativeC)
                endColumn -= columnOffset;
            // A single-cell r leaves the Range bit as it was, while any wider r makes this a
            // range.
            if (r.RowCount > 1 || r.ColumnCount > 1)
            {
                Flags |= CellReferenceFlags.Range;
                if (tRelative)
                    Flags |= CellReferenceFlags.LastRowIsRelative;
                if (tRelativeC)
                    Flags |= CellReferenceFlags.LastColumnIsRelative;
            }
        }
    }
}
