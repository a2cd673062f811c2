/*
 * Describes a colour of a template style as a property bag. Properties is the ColorKind under
 * ColorTypeKey, HasProperties is the integer under ValueKey and ReplaceOnMerge is the tint double
 * under TintKey. Inside this namespace the bare name resolves to this class rather than to
 * GrapeCity.Documents.Excel.ColorValue, which StyleSheet.GetColor returns and names in full.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class ColorValue : PropertyBag
    {
        public static readonly PropertyKey ColorTypeKey = PropertyKey.Define("ColorType", ColorKind.None, typeof(ColorKind), typeof(ColorValue));

        public static readonly PropertyKey ValueKey = PropertyKey.Define("Value", -1, typeof(int), typeof(ColorValue));

        public static readonly PropertyKey TintKey = PropertyKey.Define("Tint", 0.0, typeof(double), typeof(ColorValue));

        public ColorKind Properties
        {
            get
            {
                return this.GetValue<ColorKind>(ColorTypeKey);
            }
            set
            {
                this.SetValue(ColorTypeKey, value);
            }
        }

        public int HasProperties
        {
            get
            {
                return this.GetValue<int>(ValueKey);
            }
            set
            {
                this.SetValue(ValueKey, value);
            }
        }

        public double ReplaceOnMerge
        {
            get
            {
                return this.GetValue<double>(TintKey);
            }
            set
            {
                this.SetValue(TintKey, value);
            }
        }
    }
}
