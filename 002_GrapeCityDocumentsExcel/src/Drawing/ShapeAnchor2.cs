/*
 * Holds a two-corner anchor, a start and an end cell each given as row and column indices with an
 * offset inside that cell, and moves it to and from a comma-separated text form. Parse and
 * Serialize use the same eight-field order, but Serialize drops the fractional part of each
 * offset, so a round trip keeps only whole offsets.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Drawing
{
    internal partial class ShapeAnchor2
    {
        /// <summary>
        /// Nothing here checks that the to corner lies after the from corner, or that indices and
        /// offsets are non-negative.
        /// </summary>
        private int fromColumn;
        private double fromColumnOffset;
        private int fromRow;
        private double fromRowOffset;
        private int toColumn;
        private double toColumnOffset;
        private int toRow;
        private double toRowOffset;
        public int FromColumn
        {
            get
            {
                return fromColumn;
            }
            set
            {
                fromColumn = value;
            }
        }
        public double FromColumnOffset
        {
            get
            {
                return fromColumnOffset;
            }
            set
            {
                fromColumnOffset = value;
            }
        }
        public int FromRow
        {
            get
            {
                return fromRow;
            }
            set
            {
                fromRow = value;
            }
        }
        public double FromRowOffset
        {
            get
            {
                return fromRowOffset;
            }
            set
            {
                fromRowOffset = value;
            }
        }
        public int ToColumn
        {
            get
            {
                return toColumn;
            }
            set
            {
                toColumn = value;
            }
        }
        public double ToColumnOffset
        {
            get
            {
                return toColumnOffset;
            }
            set
            {
                toColumnOffset = value;
            }
        }
        public int ToRow
        {
            get
            {
                return toRow;
            }
            set
            {
                toRow = value;
            }
        }
        public double ToRowOffset
        {
            get
            {
                return toRowOffset;
            }
            set
            {
                toRowOffset = value;
            }
        }
        public static ShapeAnchor2 Parse(string text)
        {
            // Empty text splits into one field and so returns null; null text throws before the
            // count check.
            string[] array = text.Split(',', StringSplitOptions.None);
            // Any field count other than eight yields null, but a badly formed field makes
            // int.Parse or double.Parse throw instead.
            if (array.Length != 8)
            {
                return null;
            }
            ShapeAnchor2 anchor = new ShapeAnchor2();
            // The field order is row, row offset, column, column offset, first for the from corner
            // and then for the to corner.
            anchor.fromRow = int.Parse(array[0]);
            // Offsets parse with the invariant culture, so a decimal point is accepted whatever
            // the current culture.
            anchor.fromRowOffset = double.Parse(array[1], CultureInfo.InvariantCulture);
            anchor.fromColumn = int.Parse(array[2]);
            anchor.fromColumnOffset = double.Parse(array[3], CultureInfo.InvariantCulture);
            anchor.toRow = int.Parse(array[4]);
            anchor.toRowOffset = double.Parse(array[5], CultureInfo.InvariantCulture);
            anchor.toColumn = int.Parse(array[6]);
            anchor.toColumnOffset = double.Parse(array[7], CultureInfo.InvariantCulture);
            return anchor;
        }
        public string Serialize()
        {
            // Each offset is cast to int, which truncates toward zero: an offset of 12.7 is
            // written as 12, and -3.9 as -3.
            return fromRow.ToString() + "," + ((int)fromRowOffset).ToString() + "," + fromColumn.ToString() + "," + ((int)fromColumnOffset).ToString() + "," + toRow.ToString() + "," + ((int)toRowOffset).ToString() + "," + toColumn.ToString() + "," + ((int)toColumnOffset).ToString();
        }
        public ShapeAnchor2 Clone()
        {
            // Every field is a value type, so the copy shares no state with the original.
            return (ShapeAnchor2)MemberwiseClone();
        }
    }
}
