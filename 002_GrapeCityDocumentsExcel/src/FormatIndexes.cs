/*
 * Keeps two int indexes, a standard one and an auto one, in a PropertyBag. Both keys are defined
 * with -1, and each property reads and writes its key through GetValue<int> and SetValue.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FormatIndexes : PropertyBag
    {
        public static readonly PropertyKey StandardFormatIndexProperty = PropertyKey.Define("StandardFormatIndex", -1, typeof(int), typeof(FormatIndexes));
        public static readonly PropertyKey AutoFormatIndexProperty = PropertyKey.Define("AutoFormatIndex", -1, typeof(int), typeof(FormatIndexes));
        public int StandardFormatIndex
        {
            get { return GetValue<int>(StandardFormatIndexProperty); }
            set { SetValue(StandardFormatIndexProperty, value); }
        }
        public int AutoFormatIndex
        {
            get { return GetValue<int>(AutoFormatIndexProperty); }
            set { SetValue(AutoFormatIndexProperty, value); }
        }
    }
}
