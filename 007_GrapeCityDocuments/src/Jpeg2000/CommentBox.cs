/*
 * Holds one text comment with a language tag, defaulting to "en", and a binary flag that is only
 * stored here; Jp2Boxes.AddComment creates these and EnumerateTexts reads their Text.
 */
using System;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class CommentBox
    {
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }

        public string Language
        {
            get
            {
                return this.language;
            }
            set
            {
                this.language = value;
            }
        }

        public bool IsBinary
        {
            get
            {
                return this.isBinary;
            }
            set
            {
                this.isBinary = value;
            }
        }

        public override string ToString()
        {
            // The preview keeps at most the first 50 characters and always appends "...", so a
            // short comment still ends in dots and a null Text gives "Comment[en]: ...".
            string text = this.Text;
            return "Comment[" + this.Language + "]: " + ((text != null) ? text.Substring(0, Math.Min(50, this.Text.Length)) : null) + "...";
        }

        private string text;

        private string language = "en";

        private bool isBinary = false;
    }
}
