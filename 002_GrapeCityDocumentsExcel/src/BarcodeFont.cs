/*
 * Collects label font settings and serializes them into the nested "font" object that the
 * label-bearing barcode classes emit. String settings are included only when they are non-empty,
 * while the size is always included.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class BarcodeFont
    {
        private string _fontFamily;
        private string _fontStyle;
        private string _fontWeight;
        private string _textDecoration;
        private string _textAlign;
        /// <summary>
        /// Because this is a plain int, an unset size is 0.
        /// </summary>
        private int _fontSize;

        public string FontFamily { get => _fontFamily; set => _fontFamily = value; }
        public string FontStyle { get => _fontStyle; set => _fontStyle = value; }
        public string FontWeight { get => _fontWeight; set => _fontWeight = value; }
        public string TextDecoration { get => _textDecoration; set => _textDecoration = value; }
        public string TextAlign { get => _textAlign; set => _textAlign = value; }
        public int FontSize { get => _fontSize; set => _fontSize = value; }

        public JObject ToJson()
        {
            var jobj = new JObject();

            if (!string.IsNullOrEmpty(FontFamily))
            {
                jobj["fontFamily"] = FontFamily;
            }

            if (!string.IsNullOrEmpty(FontStyle))
            {
                jobj["fontStyle"] = FontStyle;
            }

            if (!string.IsNullOrEmpty(FontWeight))
            {
                jobj["fontWeight"] = FontWeight;
            }

            if (!string.IsNullOrEmpty(TextDecoration))
            {
                jobj["textDecoration"] = TextDecoration;
            }

            if (!string.IsNullOrEmpty(TextAlign))
            {
                jobj["textAlign"] = TextAlign;
            }

            // Written unconditionally, so an unset size yields "fontSize": 0 rather than an absent
            // key.
            jobj["fontSize"] = FontSize;

            return jobj;
        }
    }
}
