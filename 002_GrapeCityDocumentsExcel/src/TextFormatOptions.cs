/*
 * Text formatting options with row and column defaulting to -1, style flags, text pieces, an index
 * list and chart segments.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class TextFormatOptions
    {
        public string Title;
        public int Row = -1;
        public string Caption;
        public bool IsBold;
        public bool IsItalic;
        public int Size;
        public int Column = -1;
        public bool IsUnderlined;
        public bool IsSelectable = true;
        public bool IsLockedText = true;
        public bool IsStrikethrough;
        public bool IsWrapped;
        public string FontName;
        public string Color;
        public string Pattern;
        public string Prefix;
        public string Suffix;
        public string Format;
        public bool IsVisibleText;
        public bool IsRotated;
        public int Angle;
        public List<int> Indexes = new List<int>();
        public bool IsEnabled;
        public List<ChartSegment> Segments = new List<ChartSegment>();
        public string Language;

        public TextFormatOptions Clone()
        {
            // MemberwiseClone copies the flat fields. Indexes is then copied and each segment
            // cloned, which in turn clones its points and their markers, so no list is shared with
            // the source.
            TextFormatOptions clone = (TextFormatOptions)MemberwiseClone();
            clone.Indexes = new List<int>(Indexes);
            clone.Segments = new List<ChartSegment>();
            foreach (ChartSegment segment in Segments)
            {
                clone.Segments.Add(segment.Clone());
            }
            return clone;
        }
    }
}
