/*
 * One stop of a gradient. Properties is the position double under PositionKey, defined with -1,
 * and HasProperties is the ColorValue under ColorKey, defined with null. GradientFill keeps these
 * in its Stops list.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class GradientStop2 : PropertyBag
    {
        public static readonly PropertyKey PositionKey = PropertyKey.Define("Position", -1, typeof(double), typeof(GradientStop2));

        public static readonly PropertyKey ColorKey = PropertyKey.Define("Color", null, typeof(ColorValue), typeof(GradientStop2));

        public double Properties
        {
            get
            {
                return this.GetValue<double>(PositionKey);
            }
            set
            {
                this.SetValue(PositionKey, value);
            }
        }

        public ColorValue HasProperties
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
    }
}
