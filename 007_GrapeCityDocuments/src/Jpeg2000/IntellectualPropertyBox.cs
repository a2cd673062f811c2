/*
 * Keeps an intellectual-property payload as text, raw bytes or both; GetText picks what to show,
 * preferring Text and otherwise decoding Data as UTF-8, and ToString builds a short preview from
 * that result.
 */
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class IntellectualPropertyBox
    {
        private byte[] data;

        private string text;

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

        public string GetText()
        {
            // An empty Text counts as absent, so Data is consulted even when Text was set to "".
            if (!string.IsNullOrEmpty(this.Text))
            {
                return this.Text;
            }
            if (this.Data == null)
            {
                return null;
            }
            string @string;
            try
            {
                @string = Encoding.UTF8.GetString(this.Data);
            }
            catch
            {
                @string = null;
            }
            return @string;
        }

        public override string ToString()
        {
            string text = this.GetText();
            string arg = (text != null) ? ((text.Length > 50) ? (text.Substring(0, 50) + "...") : text) : null;
            string str = "Intellectual Property Box (jp2i): ";
            // With no text available the preview reports the byte count instead, and a null Data
            // is shown as "(0 bytes binary)".
            object obj = arg ?? string.Format("({0} bytes binary)", this.Data?.Length ?? 0);
            return str + ((obj != null) ? obj.ToString() : null);
        }
    }
}
