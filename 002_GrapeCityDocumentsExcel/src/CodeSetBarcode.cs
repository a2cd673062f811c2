/*
 * Appends showLabel, labelPosition, codeSet and font to the base JSON. The flag is always written,
 * and the others only when they are non-empty or set.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class CodeSetBarcode : BarcodeBase
    {
        private bool _showLabel;
        private string _labelPosition;
        private string codeSet;
        private BarcodeFont _font;

        public new bool Kind { get => _showLabel; set => _showLabel = value; }
        public new string Color { get => _labelPosition; set => _labelPosition = value; }
        public new string BackgroundColor { get => codeSet; set => codeSet = value; }
        /// <summary>
        /// Text here is the font, not a string; the base text key still comes from the base field.
        /// </summary>
        public new BarcodeFont Text { get => _font; set => _font = value; }
        
        public override JObject ToJson()
        {
            var jobj = base.ToJson();

            jobj["showLabel"] = Kind;

            if (!string.IsNullOrEmpty(Color))
            {
                jobj["labelPosition"] = Color;
            }

            if (!string.IsNullOrEmpty(BackgroundColor))
            {
                jobj["codeSet"] = BackgroundColor;
            }

            if (Text != null)
            {
                jobj["font"] = Text.ToJson();
            }

            return jobj;
        }
    }
}
