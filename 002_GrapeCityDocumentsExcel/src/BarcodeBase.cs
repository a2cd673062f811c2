/*
 * Holds the properties shared by the barcode classes and serializes them into a JObject. Each
 * subclass ToJson calls this base ToJson first and then adds its own keys. Several subclasses hide
 * Kind, Color, Text and other members with new properties of a different type and meaning. These
 * members are not virtual, so base.ToJson still reads this class's fields. A value set through a
 * subclass reference lands in the subclass field, and one set through a BarcodeBase reference
 * lands here.
 */
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
#pragma warning disable CA1310 // Specify StringComparison for correctness
#pragma warning disable CA1401 // P/Invokes should not be visible
#pragma warning disable CA1044 // Properties should not be write only
#pragma warning disable CA1720 // Identifiers should not contain type names
#pragma warning disable CA2211 // Non-constant fields should not be visible
#pragma warning disable CA1069 // Enums values should not be duplicated
#pragma warning disable CA1815 // Override equals and operator equals on value types
#pragma warning disable CA1700 // Do not name enum values 'Reserved'
#pragma warning disable CA2225 // Operator overloads have named alternates
#pragma warning disable CA1305 // Specify IFormatProvider
#pragma warning disable CA1850 // Prefer static HashData method over ComputeHash
#pragma warning disable CA1042 // Do not make enum flags
    internal class BarcodeBase
    {
        /// <summary>
        /// Pdf417Barcode and QrBarcode write this text in place of negative numeric settings.
        /// </summary>
        public static string Auto = "auto";

        private BarcodeType _type;
        private string _color;
        private string _backgroundColor;
        private string _text;
        private QuietZone _codeQuietZone;

        public BarcodeType Kind { get => _type; set => _type = value; }
        public string Color { get => _color; set => _color = value; }
        public string BackgroundColor { get => _backgroundColor; set => _backgroundColor = value; }
        public string Text { get => _text; set => _text = value; }
        public QuietZone QuietZone { get => _codeQuietZone; set => _codeQuietZone = value; }

        public virtual JObject ToJson()
        {
            var jobj = new JObject();

            // The type key is always present and holds the enum member name, so renaming an enum
            // member changes the JSON.
            jobj["type"] = Kind.ToString();

            // Null and empty strings are both omitted, so an empty color can never be written
            // explicitly.
            if(!string.IsNullOrEmpty(Color))
            {
                jobj["color"] = Color;
            }
            if (!string.IsNullOrEmpty(BackgroundColor))
            {
                jobj["backgroundColor"] = BackgroundColor;
            }
            if (!string.IsNullOrEmpty(Text))
            {
                jobj["text"] = Text;
            }
            // This nested object is written whenever the zone is set, even if no side has a value;
            // in that case it is {}.
            if (QuietZone is not null)
                jobj["quietZone"] = QuietZone.ToJson();
            return jobj;

        }
    }
}
