/*
 * Describes one border line as a property bag holding a colour and a line style. Properties reads
 * and writes ColorKey as a ColorValue, which Define gives null. HasProperties reads and writes
 * StyleKey as a BorderLineStyle, which Define gives BorderLineStyle.None.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class BorderSide : PropertyBag
    {
        public static readonly PropertyKey ColorKey = PropertyKey.Define("Color", null, typeof(ColorValue), typeof(BorderSide));

        public static readonly PropertyKey StyleKey = PropertyKey.Define("Style", BorderLineStyle.None, typeof(BorderLineStyle), typeof(BorderSide));

        public ColorValue Properties
        {
            get
            {
                return this.GetValue<ColorValue>(ColorKey);
            }
            set
            {
                this.SetValue(ColorKey, value);
            }
        }

        public BorderLineStyle HasProperties
        {
            get
            {
                return this.GetValue<BorderLineStyle>(StyleKey);
            }
            set
            {
                this.SetValue(StyleKey, value);
            }
        }
    }
}
