using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GrapeCity.Documents.Excel.Formulas;

namespace GrapeCity.Documents.Excel.Formulas
{
    /// <summary>
    /// A relative column of a reference written to a <see cref="GrapeCity.Documents.Excel.FormulaWriter"/>:
    /// the column's offset from the cell the formula is written for.
    /// </summary>
    internal readonly struct ColumnReference
    {
        public ColumnReference(int offset)
        {
            Offset = offset;
        }

        public int Offset { get; }
    }

    /// <summary>
    /// A relative row of a reference: the row's offset from the cell the formula is written for.
    /// </summary>
    internal readonly struct RowReference
    {
        public RowReference(int offset)
        {
            Offset = offset;
        }

        public int Offset { get; }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Collects a formula's text as its tokens write it (Append), with relative rows and
    /// columns kept as offsets (AppendOffset), so the one tree gives the text for any cell:
    /// <see cref="GetText"/> puts each offset at the given cell, wrapping around the sheet's
    /// 1048576 rows and 16384 columns as relative references do (a column offset of -1 from A1
    /// is XFD).
    /// </summary>
    internal class FormulaWriter
    {
        private const int MaxRows = 1048576;

        private const int MaxColumns = 16384;

        private readonly List<object> parts = new List<object>();

        public void Append(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                parts.Add(text);
            }
        }

        public void AppendOffset(ColumnReference column) => parts.Add(column);

        public void AppendOffset(RowReference row) => parts.Add(row);

        /// <summary>
        /// The formula's text for the cell at (row, column), both 0-based.
        /// </summary>
        public string GetText(int row, int column)
        {
            StringBuilder text = new StringBuilder();
            foreach (object part in parts)
            {
                if (part is ColumnReference)
                {
                    text.Append(ColumnName(Wrap(column + ((ColumnReference)part).Offset, MaxColumns)));
                }
                else if (part is RowReference)
                {
                    text.Append((Wrap(row + ((RowReference)part).Offset, MaxRows) + 1).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    text.Append((string)part);
                }
            }
            return text.ToString();
        }

        public override string ToString() => GetText(0, 0);

        private static int Wrap(int index, int count)
        {
            index %= count;
            return index < 0 ? index + count : index;
        }

        private static string ColumnName(int column)
        {
            StringBuilder name = new StringBuilder();
            for (int n = column + 1; n > 0; n = (n - 1) / 26)
            {
                name.Insert(0, (char)('A' + (n - 1) % 26));
            }
            return name.ToString();
        }
    }
}
