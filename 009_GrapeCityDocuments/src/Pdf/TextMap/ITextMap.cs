using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.ColorSpaces;
using System.Diagnostics;

namespace GrapeCity.Documents.Pdf.TextMap
{
    /// <summary>
    /// Defines the rendering attributes (rendering mode, colors and alpha) for text.
    /// </summary>
    public class TextRenderingAttrs
    {
        float? m_StrokeAlpha;
        Documents.Drawing.Pen m_StrokePen;
        float? m_FillAlpha;
        Color? m_FillColor;
        TextRenderingMode? mRenderingMode;
        /// <summary>
        /// A value indicating the opacity for stroking colors or stroking patterns.
        /// </summary>
        /// <para>When null, the value set to the current graphics state or the current context is used.</para>
        public float? StrokeAlpha
        {
            get => m_StrokeAlpha;
            set => m_StrokeAlpha = value;
        }

        /// <summary>
        /// Describes the geometry of the stroking textlines, the color to use for stroking text lines, and the current alpha value for stroking textlines.
        /// </summary>
        /// <para>When null, the value set to the current graphics state or the current context is used.</para>
        public Pen StrokePen
        {
            get => m_StrokePen;
            set => m_StrokePen = value;
        }

        /// <summary>
        /// A value indicating the opacity for nonstroking colors or nonstroking patterns.
        /// </summary>
        /// <para>When null, the value set to the current graphics state or the current context is used.</para>
        public float? FillAlpha
        {
            get => m_FillAlpha;
            set => m_FillAlpha = value;
        }

        /// <summary>
        /// The color to use for filling text.
        /// </summary>
        /// <para>When null, the value set to the current graphics state or the current context is used.</para>
        public Color? FillColor
        {
            get => m_FillColor;
            set => m_FillColor = value;
        }

        /// <summary>
        /// The rendering mode to use for text glyphs.
        /// </summary>
        /// When null, the value set to the context using <see cref="GcTextFormat.RenderingMode"/> is used.
        public TextRenderingMode? RenderingMode
        {
            get => mRenderingMode;
            set => mRenderingMode = value;
        }

        /// <summary>
        /// Returns true if all of the properties of the TextRenderingAttrs object are null.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // True means every rendering value comes from the graphics state or the context.
            return m_StrokeAlpha == null &&
                    m_StrokePen == null &&
                    m_FillAlpha == null &&
                    m_FillColor == null &&
                mRenderingMode == null;
        }
    }

    /// <summary>
    /// Provides information about a text map.
    /// </summary>
    public static class ITextMapExt
    {
        // 计算与 bounds 的重叠区域>50%的行
        /// <summary>
        /// Returns the lines in the text map that have an overlap area of more than 50% with the specified bounds.
        /// </summary>
        /// <param name="tm">The ITextMap instance.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns>A TextMapFragment instance that describes the lines in the text map that have an overlap area of more than 50% with the specified bounds.</returns>
        public static TextMapFragment GetFragmentFromRect(this ITextMap tm, RectangleF bounds)
        {
            return tm.GetFragmentFromQuadrilateral(new Quadrilateral(bounds));
        }

        /// <summary>
        /// Returns the lines in the text map that have an overlap area of more than 50% with the specified Quadrilateral.
        /// </summary>
        /// <param name="tm">The ITextMap instance.</param>
        /// <param name="bounds">The Quadrilateral.</param>
        /// <returns>A TextMapFragment instance that describes the lines in the text map that have an overlap area of more than 50% with the specified bounds.</returns>
        public static TextMapFragment GetFragmentFromQuadrilateral(this ITextMap tm, Quadrilateral bounds)
        {
            // Runs in two passes. First it collects, per line, the indices of letters whose
            // overlap with bounds is more than half of the letter's own area. Then it turns each
            // line's sorted indices into runs of consecutive indices.
            int tmCount = tm.Count;
            var tlMap = new Dictionary<int, HashSet<int>>();

            for (int i = 0; i < tmCount; i++)
            {
                ITextLine tl = tm[i];
                // Whole-line test first, so the letters of lines that miss bounds are never
                // measured.
                if (!tl.GetCoords().Intersects(bounds))
                    continue;
                HashSet<int> tlIndices = null;
                for (int j = 0, tlCount = tl.Count; j < tlCount; j++)
                {
                    Quadrilateral bd = tl.GetCoords(j, TextMapCoordinateKind.Letter);
                    var inter = bounds.IntersectTo(bd);
                    if (inter == null)
                        continue;
                    // The ratio is taken against the letter's area, not against bounds. For
                    // example, a 10x10 letter with 51 units inside is kept, and one with 50 units
                    // is skipped.
                    if (inter.GetArea() / bd.GetArea() <= 0.5f)
                        continue;

                    // The set is created at the first letter that qualifies, so lines with no
                    // qualifying letter get no entry.
                    if (tlIndices == null && !tlMap.TryGetValue(i, out tlIndices))
                    {
                        tlIndices = new HashSet<int>();
                        tlMap.Add(i, tlIndices);
                    }
                    tlIndices.Add(j);
                }
            }

            // Returns null, not an empty fragment, when no letter qualifies.
            if (tlMap.Count <= 0)
                return null;

            var rangeRes = new TextMapFragment();
            // Dictionary order is not defined, so entries are sorted to emit fragments in line
            // order.
            foreach (var keyValue in tlMap.OrderBy(p => p.Key).ToArray())
            {
                int[] wordNos = keyValue.Value.OrderBy(n => n).ToArray();
                int wordNo = wordNos[0];
                // Each gap closes the current run. For example, indices {2,3,4,7,8} first emit
                // (line, 2, 3), then start a new run at 7.
                for (int i = 1; i < wordNos.Length; i++)
                {
                    if (wordNos[i] != wordNos[i - 1] + 1)
                    {
                        rangeRes.Add(new TextLineFragment(keyValue.Key, wordNo, wordNos[i - 1] - wordNo + 1));
                        wordNo = wordNos[i];
                    }
                }
                var end = wordNos[wordNos.Length - 1];
                // Only the last run can reach the line's final letter. Such a run gets length -1,
                // the open-ended form that Normalize also keeps. For example, in a line of 10
                // letters, {7,8,9} gives (line, 7, -1) and {7,8} gives (line, 7, 2).
                if (end >= tm[keyValue.Key].Count - 1)
                {
                    rangeRes.Add(new TextLineFragment(keyValue.Key, wordNo, -1));
                }
                else
                {
                    rangeRes.Add(new TextLineFragment(keyValue.Key, wordNo, end - wordNo + 1));
                }
            }

            return rangeRes;
        }

        /// <summary>
        /// Returns the string content of the text lines defined in the specified fragment.
        /// </summary>
        /// <param name="tm">The ITextMap instance.</param>
        /// <param name="fragment">The <see cref="TextMapFragment"/> instance.</param>
        /// <returns>A List of strings, each representing the text in a text line.</returns>
        public static List<string> GetLines(this ITextMap tm, TextMapFragment fragment)
        {
            // Returns one string per fragment item, in the fragment's order. Two items on the same
            // line give two strings. A null fragment throws.
            List<string> res = new List<string>();
            foreach (var tlf in fragment)
                res.Add(tm.GetText(tlf));
            return res;
        }

        /// <summary>
        /// Returns the entire string content of the text lines in the specified fragment.
        /// </summary>
        /// <param name="tm">The ITextMap instance.</param>
        /// <param name="fragment">The <see cref="TextMapFragment"/> instance.</param>
        /// <returns>A string including the text in all the text lines, with newline characters in between two neighbour lines.</returns>
        public static string GetText(this ITextMap tm, TextMapFragment fragment)
        {
            var lines = GetLines(tm, fragment);
            if (lines.Count <= 0)
                return string.Empty;
            // An empty fragment gives an empty string. Lines are joined with CR LF, with no
            // separator after the last one.
            var sb = new System.Text.StringBuilder(lines[0]);
            for (int i = 1; i < lines.Count; i++)
            {
                sb.Append("\r\n");
                sb.Append(lines[i]);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Provides information about characters in a text run fragment.
    /// </summary>
    public static class ITextRunFragmentExt
    {
        /// <summary>
        /// Returns the points defining the bounding quadrilaterals of the characters in this fragment.
        /// </summary>
        /// <param name="runFragment">The <see cref="ITextRunFragment"/> instance.</param>
        /// <returns>An array of <see cref="PointF"/>.</returns>
        public static PointF[] GetPoints(this ITextRunFragment runFragment)
        {
            var line = runFragment.Line;
            int startIndex = 0;
            var runs = line.RunFragments;
            // The start index is the sum of the counts of the runs before this one, matched by
            // reference. For example, with runs of 3 and 5 letters, the third run starts at 8. A
            // run not found in the line starts at the line's total count.
            for (int i = 0; i < runs.Count && runs[i] != runFragment; i++)
            {
                startIndex += runs[i].Count;
            }
            return runFragment.Line.GetPoints(startIndex, runFragment.Count);
        }

        /// <summary>
        /// Returns the bounding quadrilateral of the characters in this fragment.
        /// </summary>
        /// <param name="runFragment">The <see cref="ITextRunFragment"/> instance.</param>
        /// <returns>A <see cref="Quadrilateral"/>.</returns>
        public static Quadrilateral GetBounds(this ITextRunFragment runFragment)
        {
            var line = runFragment.Line;
            int startIndex = 0;
            var runs = line.RunFragments;
            // Same offset rule as GetPoints: the sum of the counts of the preceding runs.
            for (int i = 0; i < runs.Count && runs[i] != runFragment; i++)
            {
                startIndex += runs[i].Count;
            }
            return runFragment.Line.GetCoords(startIndex, runFragment.Count);
        }
    }

    /// <summary>
    /// A structure that defines the position of a character in a text map.
    /// </summary>
    public struct MapPos
    {
        /// <summary>
        /// Gets or sets the index of the text line containing the character.
        /// </summary>
        public int LineIndex;

        /// <summary>
        /// Gets or sets the index of the character in the text line.
        /// </summary>
        public int CharIndex;

        /// <summary>
        /// Gets or sets a value indicating whether the character is the leading character or the trailing character.
        /// </summary>
        public bool IsTrailing;

        /// <summary>
        /// Gets the index of the character in a string containing all the characters in the line.
        /// </summary>
        public int PosInLine => IsTrailing ? CharIndex + 1 : CharIndex;
    }

    /// <summary>
    /// A struct that defines a part of a text line.
    /// </summary>
    public struct TextLineFragment : IEquatable<TextLineFragment>
    {
        /// <summary>
        /// The index of the text line.
        /// </summary>
        public int LineIndex;

        /// <summary>
        /// The index of the first phonic glyph in the fragment.
        /// </summary>
        public int StartIndex;

        /// <summary>
        /// The number of phonic glyphs in the fragment.
        /// </summary>
        public int Length;

        /// <summary>
        /// Initializes a new instance of the TextLineFragment struct.
        /// </summary>
        /// <param name="lineIndex">The index of the text line.</param>
        /// <param name="startIndex">The index of the first phonic glyph in the fragment.</param>
        /// <param name="length">The number of phonic glyphs in the fragment.</param>
        public TextLineFragment(int lineIndex, int startIndex, int length)
        {
            LineIndex = lineIndex;
            StartIndex = startIndex;
            Length = length;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">an object to compare with this object.</param>
        /// <returns>true if the current object is equal to the other parameter; otherwise, false.</returns>
        public bool Equals(TextLineFragment other)
        {
            return LineIndex == other.LineIndex &&
                   StartIndex == other.StartIndex &&
                   Length == other.Length;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // XOR keeps equal fragments on equal hashes, but distinct ones can collide. For
            // example, (1,2,3) and (3,2,1) both hash to 0.
            return LineIndex ^ StartIndex ^ Length;
        }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>true if obj is an instance of Point and equals the value of this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is TextLineFragment))
                return false;

            return Equals((TextLineFragment)obj);
        }

        /// <summary>
        /// Returns a value indicating whether two TextLineFragments are equal
        /// </summary>
        /// <param name="v1">The first instance</param>
        /// <param name="v2">The second instance</param>
        /// <returns>True if the two TextLineFragment instances are equal, otherwise false.</returns>
        public static bool operator ==(TextLineFragment v1, TextLineFragment v2)
        {
            return v1.Equals(v2);
        }

        /// <summary>
        /// Returns a value indicating whether two TextLineFragments are NOT equal
        /// </summary>
        /// <param name="v1">The first instance</param>
        /// <param name="v2">The second instance</param>
        /// <returns>True if the two TextLineFragment instances are different, otherwise false.</returns>
        public static bool operator !=(TextLineFragment v1, TextLineFragment v2)
        {
            return !v1.Equals(v2);
        }
    }

    /// <summary>
    /// A List of <see cref="TextLineFragment"/> instances.
    /// </summary>
    public class TextMapFragment : List<TextLineFragment>
    {
        /// <summary>
        /// Initializes a new instance of TextMapFragment class.
        /// </summary>
        public TextMapFragment() { }

        /// <summary>
        /// Initializes a new instance of TextMapFragment class.
        /// </summary>
        /// <param name="tlf">The <see cref="TextLineFragment"/> instance to be added to the List.</param>
        public TextMapFragment(TextLineFragment tlf)
        {
            Add(tlf);
        }

        /// <summary>
        /// Initializes a new instance of TextMapFragment class.
        /// </summary>
        /// <param name="tlfs">The <see cref="TextLineFragment"/> instances to be added to the List.</param>
        public TextMapFragment(params TextLineFragment[] tlfs)
        {
            AddRange(tlfs);
        }

        /// <summary>
        /// Adds a TextMapFragment to the current List.
        /// </summary>
        /// <param name="other">The TextMapFragment instance to be added.</param>
        public void Add(TextMapFragment other)
        {
            AddRange(other);
        }

        /// <summary>
        /// Sorts the items stored in the current List in ascending order,
        /// and merges successive items specifying TextLineFragment instances that are in the same line and that do not have blank words between them.
        /// </summary>
        /// <param name="textMap">The ITextMap instance.</param>
        /// <returns>A TextMapFragment instance with ascending and normalized items.</returns>
        public TextMapFragment Normalize(ITextMap textMap)
        {
            // Works on a copy, so this list is left unchanged.
            var res = new TextMapFragment();
            res.AddRange(this);
            // Sorted by line, then start, then length, so the items of one line are adjacent and
            // the merge below only needs to look at neighbours. A length of -1 sorts before any
            // positive length with the same start.
            res.Sort((a, b) =>
            {
                var d = a.LineIndex - b.LineIndex;
                if (d != 0)
                    return d;

                d = a.StartIndex - b.StartIndex;
                if (d != 0)
                    return d;

                d = a.Length - b.Length;
                return d;
            });

            int index = 0;
            while (index < res.Count)
            {
                var tlf = res[index];
                // Zero-length items and items beyond the map are dropped. The index stays put
                // because the next item shifts into this slot.
                if (tlf.Length == 0 || tlf.LineIndex >= textMap.Count)
                {
                    res.RemoveAt(index);
                    continue;
                }

                if (index < res.Count - 1)
                {
                    var line = textMap[tlf.LineIndex];
                    Debug.Assert(tlf.StartIndex < line.Count);
                    var tlf2 = res[index + 1];
                    if (tlf.LineIndex == tlf2.LineIndex)
                    {
                        // An open-ended item absorbs the following item on the same line, since
                        // that item starts no earlier.
                        if (tlf.Length < 0)
                        {
                            tlf.Length = -1;
                            res[index] = tlf;
                            res.RemoveAt(index + 1);
                            continue;
                        }

                        var endIndex = tlf.StartIndex + tlf.Length;
                        // Touching counts as overlap. For example, (2,3) ends at 5 and merges with
                        // (5,4) into (2,7). A contained item such as (3,2) leaves (2,6) as it is.
                        if (endIndex >= tlf2.StartIndex)
                        {
                            if (tlf2.Length < 0)
                            {
                                // If the following item is open-ended, the merged item becomes
                                // open-ended too.
                                tlf.Length = -1;
                            }
                            else
                            {
                                tlf.Length = Math.Max(tlf2.StartIndex + tlf2.Length, endIndex) - tlf.StartIndex;
                            }
                            res[index] = tlf;
                            res.RemoveAt(index + 1);
                            // The index does not advance, so the merged item is also compared with
                            // the item after it.
                            continue;
                        }
                    }
                }
                index++;
            }

            return res;
        }

        /// <summary>
        /// Returns a boolean indicating whether two TextMapFragment instances are the same.
        /// </summary>
        /// <param name="tlf1">The first TextMapFragment instance.</param>
        /// <param name="tlf2">The second TextMapFragment instance.</param>
        /// <returns>True if the two TextMapFragment instances are the same, otherwise false.</returns>
        public static bool AreSame(TextMapFragment tlf1, TextMapFragment tlf2)
        {
            // Null and empty compare as the same. Items are compared position by position, so the
            // same items in another order are not the same.
            var count1 = tlf1 == null ? 0 : tlf1.Count;
            var count2 = tlf2 == null ? 0 : tlf2.Count;
            if (count1 != count2)
                return false;
            for (int i = 0; i < count1; i++)
            {
                if (tlf1[i] != tlf2[i])
                    return false;
            }
            return true;
        }
    }
}
