/*
 * Holds a JPR box payload as text, raw bytes or both; GetText prefers a non-empty Text and
 * otherwise decodes Data as UTF-8, and ToString previews that result.
 */
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class JprBox
    {
        private string text;

        private byte[] data;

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

        public byte[] Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        /// <summary>
        /// True whenever Data is set, even if Text is also set and GetText would return Text
        /// instead.
        /// </summary>
        public bool HasBinaryData
        {
            get
            {
                return this.Data != null;
            }
        }

        public string GetText()
        {
            if (!string.IsNullOrEmpty(this.Text))
            {
                return this.Text;
            }
            if (this.Data == null)
            {
                return null;
            }
            string text;
            try
            {
                text = Encoding.UTF8.GetString(this.Data);
            }
            catch
            {
                text = null;
            }
            return text;
        }

        public override string ToString()
        {
            string text = this.GetText();
            // Texts longer than 50 characters are cut to 50 plus "...", so a 60-character text
            // shows 53 characters; when no text can be produced the box shows "(binary data)".
            string text2 = (text != null) ? ((text.Length > 50) ? (text.Substring(0, 50) + "...") : text) : null;
            return "JPR Box: " + (text2 ?? "(binary data)");
        }
    }
}
