/*
 * Appends QR settings to the base JSON without hiding any base member, so the base color, text and
 * quietZone keys are written as well. Version and mask accept a negative marker for automatic.
 * connection and connectionNo are always present.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
#pragma warning disable CS1591
    internal class QrBarcode : BarcodeBase
    {
        private ErrorCorrectionLevel _errorCorrectionLevel;
        private int _model;
        private int _version;
        private int _mask;
        private bool _connection;
        private int _connectionNo;
        private string _charCode;
        private string _charSet;
        
        public ErrorCorrectionLevel CorrectionLevel { get => _errorCorrectionLevel; set => _errorCorrectionLevel = value; }
        public int Model { get => _model; set => _model = value; }
        public int Version { get => _version; set => _version = value; }
        public int Mask { get => _mask; set => _mask = value; }
        public bool Connection { get => _connection; set => _connection = value; }
        public int ConnectionNo { get => _connectionNo; set => _connectionNo = value; }
        public string CharCode { get => _charCode; set => _charCode = value; }
        public string CharSet { get => _charSet; set => _charSet = value; }

        public override JObject ToJson()
        {
            var jobj = base.ToJson();

            // Written as the enum member name.
            jobj["errorCorrectionLevel"] = CorrectionLevel.ToString();
            jobj["model"] = Model;
            // Any negative version, such as -3, becomes "auto", while 0 and up are written as
            // numbers.
            if (Version >= 0)
            {
                jobj["version"] = Version;
            }
            else
            {
                jobj["version"] = Auto;
            }

            // Unlike version, only exactly -1 maps to "auto"; a mask of -2 is written as -2.
            if (Mask == -1)
            {
                jobj["mask"] = "auto";
            }
            else
            {
                jobj["mask"] = Mask;
            }

            // Always written, so unset values appear as false and 0.
            jobj["connection"] = Connection;
            jobj["connectionNo"] = ConnectionNo;

            if (!string.IsNullOrEmpty(CharCode))
            {
                jobj["charCode"] = CharCode;
            }
            if (!string.IsNullOrEmpty(CharSet))
            {
                jobj["charSet"] = CharSet;
            }

            return jobj;
        }
    }
}
