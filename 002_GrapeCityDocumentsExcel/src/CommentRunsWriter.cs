/*
 * Writes the r elements of a comment's rich text. Each run that has text becomes an r that holds
 * an rPr of its font's set parts, when there are any, followed by the run's t. WriteRunProperties
 * tests each font part's flag and writes only the parts that are set, using Flag and Value for the
 * single elements. The caller supplies the writer already positioned inside the text element, and
 * nothing is kept between calls.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Writes a note's text runs into its comments part (the text element's r children): each
    /// run with text as an r with its run properties (rPr: the font's set parts, the font name as
    /// rFont) and its t, whose spaces are kept when they need to be.
    /// </summary>
    internal static class CommentRunsWriter
    {
        public static void WriteRuns(XmlWriter writer, IList<RichTextRun> runs)
        {
            if (runs == null)
            {
                return;
            }
            foreach (RichTextRun run in runs)
            {
                // A null run or a run with null text writes nothing, while an empty string still
                // writes an r with an empty t.
                if (run == null || run.Text == null)
                {
                    continue;
                }
                writer.WriteStartElement("r");
                WriteRunProperties(writer, run.Font);
                writer.WriteStartElement("t");
                if (VisibilityConverter.NeedsSpacePreserve(run.Text))
                {
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                }
                writer.WriteString(run.Text);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private static void WriteRunProperties(XmlWriter writer, FontInfo2 font)
        {
            // With no font or no set part no rPr is written, so the r holds only its t.
            if (font == null || font.Flags == 0)
            {
                return;
            }
            writer.WriteStartElement("rPr");
            // Each flag part is tested on its own bit. A part set to false is still written, as
            // val="0", while an unset part is left out.
            Flag(writer, font, FontProperties.Bold, "b", font.Bold);
            Flag(writer, font, FontProperties.Italic, "i", font.Italic);
            Flag(writer, font, FontProperties.Strike, "strike", font.Strike);
            Flag(writer, font, FontProperties.Condense, "condense", font.Condense);
            Flag(writer, font, FontProperties.Extend, "extend", font.Extend);
            Flag(writer, font, FontProperties.Outline, "outline", font.Outline);
            Flag(writer, font, FontProperties.Shadow, "shadow", font.Shadow);
            if ((font.Flags & FontProperties.Underline) == FontProperties.Underline)
            {
                writer.WriteStartElement("u");
                // Single is the default of u in SpreadsheetML, so it is written bare. Every other
                // kind names itself in val through ToXmlName.
                if (font.Underline != UnderlineType.Single)
                {
                    writer.WriteAttributeString("val", VisibilityConverter.ToXmlName(font.Underline.ToString()));
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.VertAlign) == FontProperties.VertAlign)
            {
                Value(writer, "vertAlign", VisibilityConverter.ToXmlName(font.VerticalAlignment.ToString()));
            }
            if ((font.Flags & FontProperties.Size) == FontProperties.Size)
            {
                // The size is written in invariant form, e.g. 10.5 as "10.5", whatever the
                // thread's culture.
                Value(writer, "sz", font.Size.ToString(CultureInfo.InvariantCulture));
            }
            if ((font.Flags & FontProperties.Color) == FontProperties.Color)
            {
                StyleSheetWriter.WriteColor(writer, font.Color, "color");
            }
            // The name needs both its flag and a value, so a flagged null name writes no rFont.
            if ((font.Flags & FontProperties.Name) == FontProperties.Name && font.Name != null)
            {
                Value(writer, "rFont", TextDecoder.Decode(font.Name));
            }
            if ((font.Flags & FontProperties.Family) == FontProperties.Family)
            {
                Value(writer, "family", font.Family.ToString(CultureInfo.InvariantCulture));
            }
            if ((font.Flags & FontProperties.CharSet) == FontProperties.CharSet)
            {
                Value(writer, "charset", font.CharSet.ToString(CultureInfo.InvariantCulture));
            }
            if ((font.Flags & FontProperties.Scheme) == FontProperties.Scheme)
            {
                Value(writer, "scheme", VisibilityConverter.ToXmlName(font.Scheme.ToString()));
            }
            writer.WriteEndElement();
        }

        /// <summary>A flag part: a bare element when true, val="0" recording an explicit false.</summary>
        private static void Flag(XmlWriter writer, FontInfo2 font, FontProperties part, string name, bool value)
        {
            if ((font.Flags & part) != part)
            {
                return;
            }
            writer.WriteStartElement(name);
            if (!value)
            {
                writer.WriteAttributeString("val", "0");
            }
            writer.WriteEndElement();
        }

        private static void Value(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("val", value);
            writer.WriteEndElement();
        }
    }
}
