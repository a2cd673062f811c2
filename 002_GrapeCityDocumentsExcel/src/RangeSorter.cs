// The sheet's sort takes its orientation under this name (WorksheetImpl.SortCore).
global using SheetSortOrientation = GrapeCity.Documents.Excel.SortOrientation;

using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The order a sort gives the rows (or the columns, for a sort by rows) of a block of a sheet
    /// (Worksheet2.ApplyValidation): the keys compared one after another, each by what its sort
    /// state sorts on: values (numbers, then texts, then logicals, then errors; blank cells last
    /// in either direction; a custom order first when there is one), a fill colour or a font
    /// colour (the cells that have it first, or last when descending), an icon of the cell's
    /// conditional formats. Equal rows keep their order; the skipped rows (hidden, outlined, the
    /// tails of merged cells) stay where they are.
    /// </summary>
    internal sealed class RangeSorter
    {
        private readonly SortState[] keys;

        private readonly Worksheet2 sheet;

        private readonly SortOrientation orientation;

        private readonly bool caseSensitive;

        public RangeSorter(SortState[] keys, Worksheet2 sheet, SortOrientation orientation, bool caseSensitive, int row, int column, int rowCount, int columnCount)
        {
            this.keys = keys ?? new SortState[0];
            this.sheet = sheet;
            this.orientation = orientation;
            this.caseSensitive = caseSensitive;
        }

        /// <summary>The culture texts are compared in.</summary>
        public FormatContext Culture { get; set; }

        /// <summary>
        /// For each slot of start..start+count-1, the index whose row (column) goes there: the
        /// skipped indices keep their slots, the others are sorted into the remaining slots.
        /// </summary>
        public int[] ComputeOrder(int start, int count, IList<int> skipped)
        {
            HashSet<int> fixedSlots = new HashSet<int>(skipped ?? new int[0]);
            List<int> moving = new List<int>();
            for (int i = start; i < start + count; i++)
            {
                if (!fixedSlots.Contains(i))
                {
                    moving.Add(i);
                }
            }
            // A stable sort: equal rows keep the order they had.
            int[] sorted = moving.ToArray();
            int[] ranks = new int[sorted.Length];
            for (int i = 0; i < ranks.Length; i++)
            {
                ranks[i] = i;
            }
            Array.Sort(ranks, (a, b) =>
            {
                int result = this.Compare(sorted[a], sorted[b]);
                return result != 0 ? result : a.CompareTo(b);
            });
            int[] order = new int[count];
            int next = 0;
            for (int i = 0; i < count; i++)
            {
                int slot = start + i;
                order[i] = fixedSlots.Contains(slot) ? slot : sorted[ranks[next++]];
            }
            return order;
        }

        /// <summary>The key cell of an index: its row's cell in the key's column (its column's cell in the key's row).</summary>
        private void KeyCell(SortState key, int index, out int row, out int column)
        {
            if (this.orientation == SortOrientation.Columns)
            {
                row = index;
                column = key.Range.Column;
            }
            else
            {
                row = key.Range.Row;
                column = index;
            }
        }

        private int Compare(int x, int y)
        {
            foreach (SortState key in this.keys)
            {
                bool descending = key.Condition != null && key.Condition.IsDescending;
                this.KeyCell(key, x, out int rowX, out int columnX);
                this.KeyCell(key, y, out int rowY, out int columnY);
                int result;
                switch (key.SortOn)
                {
                    case SortOnType.CellColor:
                        result = this.CompareMatch(this.HasFill(key, rowX, columnX), this.HasFill(key, rowY, columnY), descending);
                        break;
                    case SortOnType.FontColor:
                        result = this.CompareMatch(this.HasFontColor(key, rowX, columnX), this.HasFontColor(key, rowY, columnY), descending);
                        break;
                    case SortOnType.CellIcon:
                        result = this.CompareMatch(this.HasIcon(key, rowX, columnX), this.HasIcon(key, rowY, columnY), descending);
                        break;
                    default:
                        result = this.CompareValues(key, this.sheet.GetCellValue(rowX, columnX, false, false), this.sheet.GetCellValue(rowY, columnY, false, false), descending);
                        break;
                }
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>The cells that match come first (last when descending); the others keep their order.</summary>
        private int CompareMatch(bool x, bool y, bool descending)
        {
            if (x == y)
            {
                return 0;
            }
            int result = x ? -1 : 1;
            return descending ? -result : result;
        }

        private bool HasFill(SortState key, int row, int column)
        {
            CellFormat4 format = this.sheet.GetCellFormat(row, column);
            SortFormat fill = format != null ? format.Fill : null;
            return key.Style == null ? fill == null : key.Style.Equals(fill);
        }

        private bool HasFontColor(SortState key, int row, int column)
        {
            CellFormat4 format = this.sheet.GetCellFormat(row, column);
            if (format == null || format.Font == null)
            {
                return false;
            }
            ColorValue color = this.sheet.Book.Events.GetColorValue(format.Font.Color);
            return color.Equals(key.CustomList);
        }

        private bool HasIcon(SortState key, int row, int column)
        {
            object icon = this.sheet.GetDisplayValue(row, column);
            if (!(icon is IconSetSpec))
            {
                return false;
            }
            IconSetSpec spec = (IconSetSpec)icon;
            return spec.Icon == key.IconCriterion.Icon && spec.IconIndex == key.IconCriterion.IconIndex;
        }

        /// <summary>The kind of a value in the sort: numbers, texts, logicals, errors; blanks apart.</summary>
        private static int KindOf(object value)
        {
            if (value is double || value is int || value is long || value is float || value is decimal || value is DateTime || value is TimeSpan)
            {
                return 0;
            }
            if (value is bool)
            {
                return 2;
            }
            if (value is CalcError)
            {
                return 3;
            }
            return 1;
        }

        private static bool IsBlank(object value)
        {
            return value == null || value is string text && text.Length == 0;
        }

        private int CompareValues(SortState key, object x, object y, bool descending)
        {
            bool blankX = IsBlank(x);
            bool blankY = IsBlank(y);
            if (blankX || blankY)
            {
                // Blank cells go last whichever the direction.
                return blankX == blankY ? 0 : (blankX ? 1 : -1);
            }
            int result;
            if (key.CustomOrder != null && key.CustomOrder.Count > 0)
            {
                int positionX = this.PositionIn(key.CustomOrder, x);
                int positionY = this.PositionIn(key.CustomOrder, y);
                if (positionX >= 0 || positionY >= 0)
                {
                    result = positionX < 0 ? 1 : positionY < 0 ? -1 : positionX.CompareTo(positionY);
                    return descending ? -result : result;
                }
            }
            int kindX = KindOf(x);
            int kindY = KindOf(y);
            if (kindX != kindY)
            {
                result = kindX.CompareTo(kindY);
            }
            else if (kindX == 0)
            {
                result = ToNumber(x).CompareTo(ToNumber(y));
            }
            else if (kindX == 1)
            {
                result = this.CompareTexts(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
            }
            else if (kindX == 2)
            {
                result = ((bool)x).CompareTo((bool)y);
            }
            else
            {
                // Errors are equal to each other.
                result = 0;
            }
            return descending ? -result : result;
        }

        private static double ToNumber(object value)
        {
            if (value is DateTime date)
            {
                return date.ToOADate();
            }
            if (value is TimeSpan span)
            {
                return span.TotalDays;
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private int CompareTexts(string x, string y)
        {
            CultureInfo culture = this.Culture != null ? (CultureInfo)this.Culture : CultureInfo.InvariantCulture;
            CompareOptions options = this.caseSensitive ? CompareOptions.None : CompareOptions.IgnoreCase;
            return culture.CompareInfo.Compare(x, y, options);
        }

        /// <summary>The position of a value in a custom order (texts compared without case); -1 when it is not in it.</summary>
        private int PositionIn(IList<object> order, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            for (int i = 0; i < order.Count; i++)
            {
                if (string.Equals(Convert.ToString(order[i], CultureInfo.InvariantCulture), text, this.caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
