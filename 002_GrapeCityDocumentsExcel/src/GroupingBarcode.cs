/*
 * Appends showLabel, labelPosition, grouping, groupNo and font to the base JSON. These live in
 * properties that hide base members, so base keys such as text come only from values set through a
 * BarcodeBase reference.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class GroupingBarcode : BarcodeBase
    {
        private bool _showLabel;
        private string _labelPosition;
        private string _grouping;
        private string _groupNo;
        private BarcodeFont _font;

        public new bool Kind { get => _showLabel; set => _showLabel = value; }
        public new string Color { get => _labelPosition; set => _labelPosition = value; }
        public new string BackgroundColor { get => _grouping; set => _grouping = value; }
        public new string Text { get => _groupNo; set => _groupNo = value; }
        public new BarcodeFont QuietZone { get => _font; set => _font = value; }

        public override JObject ToJson()
        {
            var jobj = base.ToJson();

            // Always written; the strings below are skipped when empty.
            jobj["showLabel"] = Kind;

            if (!string.IsNullOrEmpty(Color))
            {
                jobj["labelPosition"] = Color;
            }
            if (!string.IsNullOrEmpty(BackgroundColor))
            {
                jobj["grouping"] = BackgroundColor;
            }
            if (!string.IsNullOrEmpty(Text))
            {
                jobj["groupNo"] = Text;
            }
            if (QuietZone != null)
            {
                jobj["font"] = QuietZone.ToJson();
            }
            return jobj;
        }
    }
}
