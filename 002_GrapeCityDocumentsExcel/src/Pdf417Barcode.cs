using GrapeCity.Documents.Excel;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Writes the error correction level, rows and columns as numbers when they are zero or
    /// greater, and as the Auto text when negative, plus the compact flag. The fields default to 0,
    /// so a fresh instance writes 0 for each rather than "auto"; rows set to -1 give "rows":
    /// "auto".
    /// </summary>
    internal class Pdf417Barcode : BarcodeBase
    {
        private int errorCorrectionLevel;
        private int rows;
        private int columns;
        private bool compact;

        public new int Color { get => errorCorrectionLevel; set => errorCorrectionLevel = value; }

        public new int BackgroundColor { get => rows; set => rows = value; }

        public new int Text { get => columns; set => columns = value; }

        /// <summary>
        /// Hides the base QuietZone, so the base quietZone object is still written if it was set
        /// through a BarcodeBase reference.
        /// </summary>
        public new bool QuietZone { get => compact; set => compact = value; }
        public override JObject ToJson()
        {
            var jobj = base.ToJson();

            if (Color >= 0)
            {
                jobj["errorCorrectionLevel"] = Color;
            }
            else
            {
                jobj["errorCorrectionLevel"] = Auto;
            }

            if (BackgroundColor >= 0)
            {
                jobj["rows"] = BackgroundColor;
            }
            else
            {
                jobj["rows"] = Auto;
            }

            if (Text >= 0)
            {
                jobj["columns"] = Text;
            }
            else
            {
                jobj["columns"] = Auto;
            }

            jobj["compact"] = QuietZone;

            return jobj;
        }

    }
}
