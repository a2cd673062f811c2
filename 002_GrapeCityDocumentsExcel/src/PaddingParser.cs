using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Four side lengths in pixels (Left, Right, Top, Bottom), read from and written
    /// to the style text of a cell padding or label margin: one to four numbers separated by spaces
    /// or commas, in the order top, right, bottom, left, where missing sides repeat the given ones
    /// (one number for all sides; two for top/bottom and left/right; three for top,
    /// left/right and bottom).
    /// </summary>
    internal class PaddingParser
    {
        internal int Left;
        internal int Right;
        internal int Top;
        internal int Bottom;

        public PaddingParser(int all)
            : this(all, all, all, all)
        {
        }

        public PaddingParser(int top, int right, int bottom, int left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }

        /// <summary>
        /// Reads a padding text. An empty or null text, or one that holds no number, gives zero on all
        /// sides; text that is not a number reads as zero for its side.
        /// </summary>
        public static PaddingParser Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new PaddingParser(0);
            string[] parts = text.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int[] values = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].EndsWith("px", StringComparison.OrdinalIgnoreCase) ? parts[i].Substring(0, parts[i].Length - 2) : parts[i];
                double number;
                values[i] = double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)Math.Round(number) : 0;
            }
            switch (values.Length)
            {
                case 0:
                    return new PaddingParser(0);
                case 1:
                    return new PaddingParser(values[0]);
                case 2:
                    return new PaddingParser(values[0], values[1], values[0], values[1]);
                case 3:
                    return new PaddingParser(values[0], values[1], values[2], values[1]);
                default:
                    return new PaddingParser(values[0], values[1], values[2], values[3]);
            }
        }

        /// <summary>
        /// Reads a padding text, as <see cref="Parse"/> does.
        /// </summary>
        public static PaddingParser b(string text)
        {
            return Parse(text);
        }

        /// <summary>
        /// Writes the shortest text that reads back to the same four sides.
        /// </summary>
        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            if (Top == Bottom && Left == Right)
            {
                if (Top == Left)
                    return Top.ToString(c);
                return Top.ToString(c) + " " + Left.ToString(c);
            }
            if (Left == Right)
                return Top.ToString(c) + " " + Left.ToString(c) + " " + Bottom.ToString(c);
            return Top.ToString(c) + " " + Right.ToString(c) + " " + Bottom.ToString(c) + " " + Left.ToString(c);
        }
    }
}
