/*
 * Holds a link run's display text and target URL, with RunKind fixed to Link. BuildRuns in
 * CommentThread creates these runs from a comment's link ranges.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the ThreadedComment Runs.
    /// </summary>
    internal class LinkRun : IRichTextRun, ICloneable
    {
        private string text;

        private string url;

        public LinkRun(string text, string url)
        {
            this.Text = text;
            this.Url = url;
        }

        public RichTextKind RunKind { get => RichTextKind.Link; }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public string Url
        {
            get { return url;  }
            set { url = value; }
        }

        public IRichTextRun Clone()
        {
            // Builds a new LinkRun from the same Text and Url strings.
            return new LinkRun(this.Text, this.Url);
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
