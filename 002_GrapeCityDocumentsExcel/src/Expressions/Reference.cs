namespace GrapeCity.Documents.Excel.Expressions
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// A cell, range, whole-row or whole-column reference, with its sheet (or span of sheets) and
    /// workbook. Rows and columns are zero-based; a relative part holds the offset from the base
    /// cell of the formula (with a zero base that is the row or column itself).
    /// </summary>
    public sealed class Reference : IEquatable<Reference>
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        private int m_row;
        private int m_column;
        private int m_lastRow;
        private int m_lastColumn;

        internal ReferenceFlags Flags { get; set; }

        public WorkbookReference Workbook { get; set; }

        public string WorksheetName { get; set; }

        public string LastWorksheetName { get; set; }

        public bool IsError
        {
            get { return (Flags & ReferenceFlags.Error) == ReferenceFlags.Error; }
        }

        public bool IsRange
        {
            get { return (Flags & ReferenceFlags.Range) == ReferenceFlags.Range; }
        }

        /// <summary>
        /// False for a whole-column reference such as A:C.
        /// </summary>
        public bool HasRow
        {
            get { return (Flags & ReferenceFlags.Row) == ReferenceFlags.Row; }
        }

        /// <summary>
        /// False for a whole-row reference such as 1:3.
        /// </summary>
        public bool HasColumn
        {
            get { return (Flags & ReferenceFlags.Column) == ReferenceFlags.Column; }
        }

        public bool IsRowRelative
        {
            get { return (Flags & ReferenceFlags.RowIsRelative) == ReferenceFlags.RowIsRelative; }
        }

        public bool IsColumnRelative
        {
            get { return (Flags & ReferenceFlags.ColumnIsRelative) == ReferenceFlags.ColumnIsRelative; }
        }

        public bool IsLastRowRelative
        {
            get { return (Flags & ReferenceFlags.LastRowIsRelative) == ReferenceFlags.LastRowIsRelative; }
        }

        public bool IsLastColumnRelative
        {
            get { return (Flags & ReferenceFlags.LastColumnIsRelative) == ReferenceFlags.LastColumnIsRelative; }
        }

        /// <summary>
        /// Gets or sets the first row; a whole-column reference starts at row 0.
        /// </summary>
        public int Row
        {
            get { return HasRow ? m_row : 0; }
            set { m_row = value; }
        }

        public int Column
        {
            get { return HasColumn ? m_column : 0; }
            set { m_column = value; }
        }

        /// <summary>
        /// Gets or sets the last row; a single cell ends on its own row and a whole-column
        /// reference on the sheet's last row.
        /// </summary>
        public int LastRow
        {
            get { return !HasRow ? MaxRows - 1 : (IsRange ? m_lastRow : m_row); }
            set { m_lastRow = value; }
        }

        public int LastColumn
        {
            get { return !HasColumn ? MaxColumns - 1 : (IsRange ? m_lastColumn : m_column); }
            set { m_lastColumn = value; }
        }

        public Reference Clone()
        {
            return (Reference)this.MemberwiseClone();
        }

        /// <summary>
        /// Adds the base cell to the relative parts, so the reference points at the same cells
        /// when read against a zero base.
        /// </summary>
        internal void Rebase(int baseRow, int baseColumn)
        {
            if (IsError)
            {
                return;
            }
            if (IsRowRelative)
            {
                m_row += baseRow;
            }
            if (IsLastRowRelative)
            {
                m_lastRow += baseRow;
            }
            if (IsColumnRelative)
            {
                m_column += baseColumn;
            }
            if (IsLastColumnRelative)
            {
                m_lastColumn += baseColumn;
            }
        }

        /// <summary>
        /// A sheet name needs quotes when it is not a plain identifier: it starts with a digit,
        /// holds a character other than a letter, digit, '_' or '.', or reads as a reference
        /// (e.g. A1 or R1C1).
        /// </summary>
        public static bool IsRequiredQuote(string sheetName)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                return false;
            }
            if (char.IsDigit(sheetName[0]))
            {
                return true;
            }
            foreach (char c in sheetName)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
                {
                    return true;
                }
            }
            return IsSingleReference(sheetName, new ParseContext()) || IsSingleReference(sheetName, new ParseContext() { IsR1C1 = true });
        }

        private static bool IsSingleReference(string text, ParseContext context)
        {
            System.Collections.Generic.IList<FormulaToken> tokens = new Tokenizer().Tokenize(text.ToCharArray(), context);
            return tokens != null && tokens.Count == 1 && tokens[0].IsReference;
        }

        /// <summary>
        /// Writes the reference in A1 style, e.g. 'My Sheet'!$A$1:B2, against the context's base
        /// cell. Callers write it as reference.ToString(builder, context) (ReferenceExtensions).
        /// </summary>
        internal void AppendA1(StringBuilder builder, UnParseContext context)
        {
            AppendSheetPrefix(builder, null);
            if (IsError)
            {
                builder.Append("#REF!");
                return;
            }
            int baseRow = context == null ? 0 : context.BaseRow;
            int baseColumn = context == null ? 0 : context.BaseColumn;
            if (!HasColumn)
            {
                AppendA1Row(builder, m_row, IsRowRelative, baseRow);
                builder.Append(':');
                AppendA1Row(builder, IsRange ? m_lastRow : m_row, IsRange ? IsLastRowRelative : IsRowRelative, baseRow);
                return;
            }
            if (!HasRow)
            {
                AppendA1Column(builder, m_column, IsColumnRelative, baseColumn);
                builder.Append(':');
                AppendA1Column(builder, IsRange ? m_lastColumn : m_column, IsRange ? IsLastColumnRelative : IsColumnRelative, baseColumn);
                return;
            }
            AppendA1Column(builder, m_column, IsColumnRelative, baseColumn);
            AppendA1Row(builder, m_row, IsRowRelative, baseRow);
            if (IsRange)
            {
                builder.Append(':');
                AppendA1Column(builder, m_lastColumn, IsLastColumnRelative, baseColumn);
                AppendA1Row(builder, m_lastRow, IsLastRowRelative, baseRow);
            }
        }

        /// <summary>
        /// Writes the reference in R1C1 style, e.g. R1C1:R[1]C[2]; the sheet prefix is left out
        /// when the sheet is currentSheetName.
        /// </summary>
        public string ToString(string currentSheetName, UnParseContext context)
        {
            StringBuilder builder = new StringBuilder();
            AppendSheetPrefix(builder, currentSheetName);
            if (IsError)
            {
                builder.Append("#REF!");
                return builder.ToString();
            }
            if (!HasColumn)
            {
                AppendR1C1Part(builder, 'R', m_row, IsRowRelative);
                builder.Append(':');
                AppendR1C1Part(builder, 'R', IsRange ? m_lastRow : m_row, IsRange ? IsLastRowRelative : IsRowRelative);
            }
            else if (!HasRow)
            {
                AppendR1C1Part(builder, 'C', m_column, IsColumnRelative);
                builder.Append(':');
                AppendR1C1Part(builder, 'C', IsRange ? m_lastColumn : m_column, IsRange ? IsLastColumnRelative : IsColumnRelative);
            }
            else
            {
                AppendR1C1Part(builder, 'R', m_row, IsRowRelative);
                AppendR1C1Part(builder, 'C', m_column, IsColumnRelative);
                if (IsRange)
                {
                    builder.Append(':');
                    AppendR1C1Part(builder, 'R', m_lastRow, IsLastRowRelative);
                    AppendR1C1Part(builder, 'C', m_lastColumn, IsLastColumnRelative);
                }
            }
            return builder.ToString();
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            AppendA1(builder, null);
            return builder.ToString();
        }

        private void AppendSheetPrefix(StringBuilder builder, string currentSheetName)
        {
            if (string.IsNullOrEmpty(WorksheetName) && Workbook == null)
            {
                return;
            }
            if (Workbook == null && LastWorksheetName == null && WorksheetName == currentSheetName)
            {
                return;
            }
            string prefix = (Workbook == null ? string.Empty : Workbook.ToString()) + WorksheetName;
            if (LastWorksheetName != null)
            {
                prefix += ":" + LastWorksheetName;
            }
            if (Workbook != null || IsRequiredQuote(WorksheetName) || IsRequiredQuote(LastWorksheetName))
            {
                prefix = "'" + prefix.Replace("'", "''") + "'";
            }
            builder.Append(prefix);
            builder.Append('!');
        }

        /// <summary>
        /// A relative part is moved by the base and wrapped into the sheet, as a copied formula
        /// wraps around its edges.
        /// </summary>
        private static int Resolve(int value, bool relative, int baseValue, int count)
        {
            if (!relative)
            {
                return value;
            }
            return ((value + baseValue) % count + count) % count;
        }

        private static void AppendA1Row(StringBuilder builder, int row, bool relative, int baseRow)
        {
            if (!relative)
            {
                builder.Append('$');
            }
            builder.Append((Resolve(row, relative, baseRow, MaxRows) + 1).ToString(CultureInfo.InvariantCulture));
        }

        private static void AppendA1Column(StringBuilder builder, int column, bool relative, int baseColumn)
        {
            if (!relative)
            {
                builder.Append('$');
            }
            int number = Resolve(column, relative, baseColumn, MaxColumns) + 1;
            int start = builder.Length;
            while (number > 0)
            {
                builder.Insert(start, (char)('A' + (number - 1) % 26));
                number = (number - 1) / 26;
            }
        }

        private static void AppendR1C1Part(StringBuilder builder, char letter, int value, bool relative)
        {
            builder.Append(letter);
            if (!relative)
            {
                builder.Append((value + 1).ToString(CultureInfo.InvariantCulture));
            }
            else if (value != 0)
            {
                builder.Append('[');
                builder.Append(value.ToString(CultureInfo.InvariantCulture));
                builder.Append(']');
            }
        }

        public bool Equals(Reference other)
        {
            if (other == null)
            {
                return false;
            }
            return Flags == other.Flags && Row == other.Row && Column == other.Column
                && LastRow == other.LastRow && LastColumn == other.LastColumn
                && WorksheetName == other.WorksheetName && LastWorksheetName == other.LastWorksheetName
                && System.Collections.Generic.EqualityComparer<WorkbookReference>.Default.Equals(Workbook, other.Workbook);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Reference);
        }

        public override int GetHashCode()
        {
            return ((int)Flags << 24) ^ (Row << 14) ^ Column ^ (LastRow << 7) ^ LastColumn;
        }
    }

    /// <summary>
    /// The A1 form of Reference.ToString, writing into a builder. It is an extension so that a call
    /// with a null sheet name, reference.ToString(null, context), stays with the R1C1 form.
    /// </summary>
    internal static class ReferenceExtensions
    {
        public static void ToString(this Reference reference, StringBuilder builder, UnParseContext context)
        {
            reference.AppendA1(builder, context);
        }
    }
}
