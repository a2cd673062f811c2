using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A shape's text between its text frame and the text body model of its drawing part (a:txBody):
    /// Load takes a read text body into the frame (the body's insets, anchor, rotation and direction,
    /// then its paragraphs and runs with their fonts: typeface, size, bold, italic, underline,
    /// strike); Build gives the frame's text as a text body (the body properties and the paragraph
    /// properties of the body the shape was read with are kept where the paragraphs still match).
    /// </summary>
    internal static class ShapeTextBodies
    {
        /// <summary>Takes the text body read for a shape into its text frame (null leaves the frame as it is).</summary>
        public static void Load(TextFrame frame, TextBody body, ICultureProvider context)
        {
            if (frame == null || body == null)
            {
                return;
            }
            frame.LoadFromModel(new SeriesText { e = new TextPropertiesModel { BodyProperties = body.BodyProperties } }, context);
            TextRangeFormatter all = frame.Body.a;
            all.Clear();
            if (body.Paragraphs == null)
            {
                return;
            }
            foreach (ParagraphModel paragraphModel in body.Paragraphs)
            {
                TextRangeFormatter paragraph = all.AddParagraph(string.Empty, -1);
                paragraph.Clear();
                foreach (ParagraphRunBase item in paragraphModel.TextRuns)
                {
                    TextRunElement run = item as TextRunElement;
                    string text = run != null ? run.Text : (item is TextLineBreak ? "\n" : null);
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    TextRangeFormatter part = paragraph.InsertRun(text, -1);
                    ApplyRunProperties(part.OwnFont, item.RunProperties);
                }
                if (paragraphModel.EndParagraphRunProperties != null && paragraph.EndParagraphFont is FontImpl endFont)
                {
                    ApplyRunProperties(endFont, paragraphModel.EndParagraphRunProperties);
                }
            }
        }

        /// <summary>
        /// The frame's text as a text body: the source body's properties (a copy) with the frame's
        /// margins, anchors, rotation and direction, and a paragraph for each paragraph of the frame
        /// with its runs (text and font); a paragraph keeps the properties of the source paragraph at
        /// its place when the source has as many paragraphs. Null for no frame.
        /// </summary>
        public static TextBody Build(TextFrame frame, TextBody source, ICultureProvider context, bool clone)
        {
            if (frame == null)
            {
                return null;
            }
            TextBody body = source == null ? new TextBody() : (clone ? source : source.Clone());
            body.BodyProperties = body.BodyProperties == null ? new BodyProperties() : (clone ? body.BodyProperties : body.BodyProperties.Clone());
            BodyProperties properties = body.BodyProperties;
            SeriesText saved = frame.Body.ToModel(context, true);
            if (saved.e != null && saved.e.BodyProperties != null)
            {
                properties.Rotation = saved.e.BodyProperties.Rotation;
                properties.Vertical = saved.e.BodyProperties.Vertical;
            }
            if (!frame.UsesDefaultMargins)
            {
                properties.LeftInset = (int)FontMetrics.PointsToEmu(frame.MarginLeft);
                properties.TopInset = (int)FontMetrics.PointsToEmu(frame.MarginTop);
                properties.RightInset = (int)FontMetrics.PointsToEmu(frame.MarginRight);
                properties.BottomInset = (int)FontMetrics.PointsToEmu(frame.MarginBottom);
            }
            properties.Anchor = frame.VerticalAnchor == VerticalAnchor.Middle ? ParagraphAlign.ctr
                : (frame.VerticalAnchor == VerticalAnchor.Bottom ? ParagraphAlign.b : ParagraphAlign.t);
            properties.AnchorCenter = frame.HorizontalAnchor == HorizontalAnchor.Center;

            List<ParagraphModel> sourceParagraphs = source != null ? source.Paragraphs : null;
            TextRangeFormatter all = frame.Body.a;
            List<ParagraphModel> paragraphs = new List<ParagraphModel>();
            for (int p = 0; p < all.Count; p++)
            {
                TextRangeFormatter paragraph = (TextRangeFormatter)all[p];
                ParagraphModel model = new ParagraphModel();
                ParagraphModel kept = sourceParagraphs != null && sourceParagraphs.Count == all.Count ? sourceParagraphs[p] : null;
                model.Properties = kept != null && kept.Properties != null ? kept.Properties : new ParagraphProperties();
                for (int r = 0; r < paragraph.Count; r++)
                {
                    TextRangeFormatter run = (TextRangeFormatter)paragraph[r];
                    // A run that is a line break (Load takes a:br as one) goes back as a:br.
                    if (run.Text == "\n")
                    {
                        model.TextRuns.Add(new TextLineBreak { RunProperties = ToRunProperties(run.OwnFont) });
                        continue;
                    }
                    model.TextRuns.Add(new TextRunElement { Text = run.Text, RunProperties = ToRunProperties(run.OwnFont) });
                }
                if (paragraph.EndParagraphFont is FontImpl endFont)
                {
                    model.EndParagraphRunProperties = ToRunProperties(endFont);
                }
                paragraphs.Add(model);
            }
            body.Paragraphs = paragraphs;
            return body;
        }

        /// <summary>The parts of a run's properties (a:rPr) a text frame's font keeps: typeface, size, bold, italic, underline and strike.</summary>
        private static void ApplyRunProperties(FontImpl font, RunPropertiesModel properties)
        {
            if (font == null || properties == null)
            {
                return;
            }
            if (properties.bl != null && !string.IsNullOrEmpty(properties.bl.Typeface))
            {
                font.Name = properties.bl.Typeface;
            }
            if (properties.bv > 0)
            {
                font.Size = properties.bv / 100d;
            }
            if (properties.by)
            {
                font.Bold = properties.bx;
            }
            if (properties.ca)
            {
                font.Italic = properties.bz;
            }
            if (properties.cc)
            {
                font.Underline = properties.cb == UnderlineStyle.none ? TextUnderlineType.None
                    : (properties.cb == UnderlineStyle.dbl ? TextUnderlineType.Double : TextUnderlineType.Single);
            }
            if (properties.ce)
            {
                font.Strikethrough = properties.cd != StrikeStyle.noStrike;
            }
        }

        /// <summary>A run's properties (a:rPr) of a text frame's font as it is drawn.</summary>
        private static RunPropertiesModel ToRunProperties(FontImpl font)
        {
            RunPropertiesModel properties = new RunPropertiesModel();
            properties.bl = new RunProperties { Typeface = font.Name };
            properties.bv = (int)Math.Round(font.Size * 100d);
            properties.bx = font.Bold;
            properties.by = true;
            properties.bz = font.Italic;
            properties.ca = true;
            properties.cb = font.Underline == TextUnderlineType.Double ? UnderlineStyle.dbl
                : (font.Underline == TextUnderlineType.Single ? UnderlineStyle.sng : UnderlineStyle.none);
            properties.cc = true;
            properties.cd = font.Strikethrough ? StrikeStyle.sngStrike : StrikeStyle.noStrike;
            properties.ce = true;
            return properties;
        }
    }
}
