/*
 * Appends showLabel, labelPosition, checkDigit, nwRatio and font to the base JSON. The hidden
 * members Kind, Color, BackgroundColor, Text and QuietZone hold these settings. Base keys such as
 * color or text come only from values set through a BarcodeBase reference.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class CodabarBarcode : BarcodeBase
    {
        private bool _showLabel;
        private string _labelPosition;
        private string _checkDigit;
        private string _nwRatio;
        private BarcodeFont _font;

        public new bool Kind { get => _showLabel; set => _showLabel = value; }
        public new string Color { get => _labelPosition; set => _labelPosition = value; }
        public new string BackgroundColor { get => _checkDigit; set => _checkDigit = value; }
        public new string Text { get => _nwRatio; set => _nwRatio = value; }
        public new BarcodeFont QuietZone { get => _font; set => _font = value; }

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
                jobj["checkDigit"] = BackgroundColor;
            }

            if (!string.IsNullOrEmpty(Text))
            {
                // Text here carries the nwRatio setting, not the barcode text.
                jobj["nwRatio"] = Text;
            }

            if (QuietZone != null)
            {
                jobj["font"] = QuietZone.ToJson();
            }

            return jobj;
        }
    }
}
