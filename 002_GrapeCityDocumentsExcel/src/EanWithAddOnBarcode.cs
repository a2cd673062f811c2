/*
 * Appends showLabel, labelPosition, addOn, addOnLabelPosition and font to the base JSON. These are
 * held in properties that hide the base Kind, Color, BackgroundColor, Text and QuietZone, so base
 * keys come only from values set through a BarcodeBase reference.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class EanWithAddOnBarcode : BarcodeBase
    {
        private bool _showLabel;
        private string _labelPosition;
        private string addOn;
        private string addOnLabelPosition;
        private BarcodeFont _font;

        public new bool Kind { get => _showLabel; set => _showLabel = value; }
        public new string Color { get => _labelPosition; set => _labelPosition = value; }
        public new string BackgroundColor { get => addOn; set => addOn = value; }
        public new string Text { get => addOnLabelPosition; set => addOnLabelPosition = value; }
        public new BarcodeFont QuietZone { get => _font; set => _font = value; }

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
                jobj["addOn"] = BackgroundColor;
            }
            // Text here holds the add-on label position, and it is skipped when it is null or
            // empty.
            if (!string.IsNullOrEmpty(Text))
            {
                jobj["addOnLabelPosition"] = Text;
            }
            if (QuietZone != null)
            {
                jobj["font"] = QuietZone.ToJson();
            }
            return jobj;
        }
    }
}
