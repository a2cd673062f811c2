/*
 * Caches, per Body, the list-number text of each paragraph that ListHelpers reports as a list
 * paragraph, formatted for the given culture. Populate must run for a body before
 * TryGetParagraphText can find anything there, and Reset, reached through ResetBroadcaster, drops
 * everything.
 */
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class ParagraphTextCache : ResetBroadcaster.IResettable
    {
        public void Reset()
        {
            this.texts.Clear();
        }

        public bool TryGetParagraphText(Paragraph paragraph, out string text)
        {
            Body parentBody = paragraph.ParentBody;
            Dictionary<Paragraph, string> bodyTexts;
            if (!this.texts.TryGetValue(parentBody, out bodyTexts))
            {
                text = null;
                return false;
            }
            return bodyTexts.TryGetValue(paragraph, out text);
        }

        /// <summary>
        /// A body counts as populated only once it has at least one entry, so a body with no list
        /// paragraphs is walked again on each call. A populated body is not refreshed until Reset.
        /// </summary>
        public void Populate(Body body, CultureInfo culture)
        {
            if (this.IsPopulated(body))
            {
                return;
            }
            ListNumberFormatter formatter = new ListNumberFormatter(culture);
            foreach (Paragraph paragraph in body.Paragraphs)
            {
                if (ListHelpers.ParagraphListRestart.IsLeadingListItem(paragraph) || ListHelpers.ParagraphListRestart.IsListParagraph(paragraph))
                {
                    string value = formatter.GetNumberText(paragraph);
                    if (!this.texts.ContainsKey(body))
                    {
                        this.texts[body] = new Dictionary<Paragraph, string>();
                    }
                    this.texts[body][paragraph] = value;
                }
            }
        }

        private bool IsPopulated(Body body)
        {
            return this.texts.ContainsKey(body);
        }

        private readonly Dictionary<Body, Dictionary<Paragraph, string>> texts = new Dictionary<Body, Dictionary<Paragraph, string>>();
    }
}
