using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Wraps one barcode as a named sparkline value for a cell.
    /// </summary>
    internal class BarcodeSparkline : RawJsonBase
    {
        private string _name;
        private BarcodeBase _value;
        private const string barcodeSparklineValType = "SparklineExValue";

        #region ctor
        /// <summary>
        /// Initializes a new instance of BarcodeSparkline
        /// </summary>
        public BarcodeSparkline(BarcodeBase value) : base()
        {
            _value = value;
            // The default name is taken from the barcode type in upper case; for a type member
            // QRCode it is BC_QRCODE.
            _name = "BC_" + value.Kind.ToString().ToUpperInvariant();
        }
        #endregion

        #region public properties
        /// <summary>
        /// Gets or sets the barcode name.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Gets or sets the barcode value.
        /// </summary>
        public BarcodeBase Value
        {
            get => _value;

            set 
            { 
                _value = value; 
            }
        }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        public string TypeName
        {
            get
            {
                return barcodeSparklineValType;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Gets the JSON object.
        /// </summary>
        public JObject ToJson()
        {
            var jobj = new JObject();

            jobj["name"] = Name;
            // Value.ToJson is virtual, so the subclass fields are included.
            jobj["value"] = Value.ToJson();

            jobj["typeName"] = TypeName;

            return jobj;
        }

        /// <summary>
        /// Gets the JSON string.
        /// </summary>
        public string ToJsonString()
        {
            // Written without indentation, as a single line.
            return ToJson().ToString(Newtonsoft.Json.Formatting.None);
        }
        #endregion
    }
}
