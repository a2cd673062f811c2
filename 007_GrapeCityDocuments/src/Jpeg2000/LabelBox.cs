/*
 * Holds a box's text label and raw bytes and turns them into a display string. It prefers the
 * label and falls back to decoding the bytes as UTF-8, and ToString builds a short preview from
 * that text.
 */
namespace GrapeCity.Documents.Jpeg2000
{
    internal class LabelBox
    {
        public string Label { get; set; }
        public byte[] Data { get; set; }
        public bool HasData => this.Data != null;

        public string GetText()
        {
            // An empty label counts as absent, so the bytes are tried next. If Data is null too,
            // the result is null.
            if (!string.IsNullOrEmpty(this.Label))
                return this.Label;
            string text;
            if (this.Data != null)
            {
                try
                {
                    text = System.Text.Encoding.UTF8.GetString(this.Data);
                }
                catch
                {
                    text = null;
                }
            }
            else
            {
                return null;
            }
            return text;
        }

        public override string ToString()
        {
            string text = this.GetText();
            // Text over 50 characters is cut to its first 50 plus "...", so 60 characters become
            // 53. Null text passes through and is shown as binary data.
            string preview = text?.Length > 50 ? text.Substring(0, 50) + "..." : text;
            return "Label Box: " + (preview ?? "(binary data)");
        }
    }
}
