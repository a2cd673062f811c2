/*
 * Appends ECC mode, symbol size, encoding mode, structure-append settings and file identifier to
 * the base JSON. Kind here is an EccMode that hides the base BarcodeType, so the base type key and
 * eccMode are separate values. The strings are optional, while the flag and number are always
 * present.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class EccBarcode : BarcodeBase
    {
        private EccMode _eccMode;
        private string _ecc200SymbolSize;
        private string _ecc200EndcodingMode;
        private string _ecc00140SymboleSize;
        private bool _structureAppend;
        private int _structureNumber;
        private string _fileIdentifier;

        public new EccMode Kind { get => _eccMode; set => _eccMode = value; }
        public new string Color { get => _ecc200SymbolSize; set => _ecc200SymbolSize = value; }
        public new string BackgroundColor { get => _ecc200EndcodingMode; set => _ecc200EndcodingMode = value; }
        public new string Text { get => _ecc00140SymboleSize; set => _ecc00140SymboleSize = value; }
        public new bool QuietZone { get => _structureAppend; set => _structureAppend = value; }
        public int StructureNumber { get => _structureNumber; set => _structureNumber = value; }
        public string FileIdentifier { get => _fileIdentifier; set => _fileIdentifier = value; }

        public override JObject ToJson()
        {
            var jobj = base.ToJson();

            // Always written as the enum member name, independent of the base type key.
            jobj["eccMode"] = Kind.ToString();
            if (!string.IsNullOrEmpty(Color))
            {
                jobj["ecc200SymbolSize"] = Color;
            }
            if (!string.IsNullOrEmpty(BackgroundColor))
            {
                jobj["ecc200EndcodingMode"] = BackgroundColor;
            }
            if (!string.IsNullOrEmpty(Text))
            {
                // The key strings are emitted exactly as written here.
                jobj["ecc00140SymboleSize"] = Text;
            }

            // Both the flag and the number are written unconditionally, so unset values appear as
            // false and 0.
            jobj["structureAppend"] = QuietZone;

            jobj["structureNumber"] = StructureNumber;

            if (!string.IsNullOrEmpty(FileIdentifier))
            {
                jobj["fileIdentifier"] = FileIdentifier;
            }

            return jobj;
        }
    }
}
