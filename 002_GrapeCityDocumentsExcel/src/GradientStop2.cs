/*
 * Represents a single gradient stop: a double position defined with 0 and an int color index
 * defined with -1, kept under static keys and read and written through GetValue and SetValue.
 */
namespace GrapeCity.Documents.Excel
{
    internal class GradientStop2 : PropertyBag
    {
        public static readonly PropertyKey PositionProperty = PropertyKey.Define("Position", 0, typeof(double), typeof(GradientStop2));
        public static readonly PropertyKey ColorIndexProperty = PropertyKey.Define("ColorIndex", -1, typeof(int), typeof(GradientStop2));
        public double Position
        {
            get { return GetValue<double>(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
        public int ColorIndex
        {
            get { return GetValue<int>(ColorIndexProperty); }
            set { SetValue(ColorIndexProperty, value); }
        }
    }
}
