/*
 * Appends label, start/stop label, check digit, nwRatio, fullASCII and font settings to the base
 * JSON. Five of these sit in properties that hide base members, while FullAscii and Font are new
 * names that hide nothing. Each string is omitted when it is empty, and the flag is always
 * written.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class Code39Barcode : BarcodeBase
    {
        private bool _showLabel;
        private string _labelPosition;
        private string _labelWithStartAndStopCharacter;
        private string _checkDigit;
        private string _nwRatio;
        private string _fullASCII;
        private BarcodeFont _font;

        public new bool Kind { get => _showLabel; set => _showLabel = value; }
        public new string Color { get => _labelPosition; set => _labelPosition = value; }
        public new string BackgroundColor { get => _labelWithStartAndStopCharacter; set => _labelWithStartAndStopCharacter = value; }
        public new string Text { get => _checkDigit; set => _checkDigit = value; }
        /// <summary>
        /// This string hides the base QuietZone object. base.ToJson still emits the base quietZone
        /// object if it was set through a BarcodeBase reference, alongside nwRatio from this
        /// property.
        /// </summary>
        public new string QuietZone { get => _nwRatio; set => _nwRatio = value; }
        public string FullAscii { get => _fullASCII; set => _fullASCII = value; }
        public BarcodeFont Font { get => _font; set => _font = value; }

        public override JObject ToJson()
        {
            var jobj = base.ToJson();

            // Always written, so an unset flag appears as false.
            jobj["showLabel"] = Kind;

            if (!string.IsNullOrEmpty(Color))
            {
                jobj["labelPosition"] = Color;
            }

            if (!string.IsNullOrEmpty(BackgroundColor))
            {
                jobj["labelWithStartAndStopCharacter"] = BackgroundColor;
            }

            if (!string.IsNullOrEmpty(Text))
            {
                jobj["checkDigit"] = Text;
            }

            if (!string.IsNullOrEmpty(QuietZone))
            {
                jobj["nwRatio"] = QuietZone;
            }

            if (!string.IsNullOrEmpty(FullAscii))
            {
                jobj["fullASCII"] = FullAscii;
            }

            if (Font != null)
            {
                jobj["font"] = Font.ToJson();
            }

            return jobj;
        }
    }
}
