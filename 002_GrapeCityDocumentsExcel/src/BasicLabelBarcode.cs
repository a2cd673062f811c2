/*
 * Adds label settings to a barcode. Kind, Color and BackgroundColor here hide the base members and
 * hold the show-label flag, the label position and the font. ToJson appends these after the base
 * keys.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class BasicLabelBarcode : BarcodeBase
    {
        private bool _showLabel;
        private string _labelPosition;
        private BarcodeFont _font;

        public new bool Kind { get => _showLabel; set => _showLabel = value; }
        public new string Color { get => _labelPosition; set => _labelPosition = value; }
        public new BarcodeFont BackgroundColor { get => _font; set => _font = value; }

        public override JObject ToJson()
        {
            var jobj = base.ToJson();

            // Always written, so an unset flag appears as false.
            jobj["showLabel"] = Kind;

            if (!string.IsNullOrEmpty(Color))
            {
                jobj["labelPosition"] = Color;
            }

            if (BackgroundColor != null)
            {
                jobj["font"] = BackgroundColor.ToJson();
            }

            return jobj;
        }
    }
}
