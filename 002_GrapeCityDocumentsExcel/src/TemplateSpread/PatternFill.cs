/*
 * Describes a pattern fill as a FillDefinition. Properties is the PatternType2 under
 * PatternTypeKey, defined with PatternType2.None; HasProperties is the foreground ColorValue and
 * ReplaceOnMerge the background ColorValue, both defined with null. StyleSheet's constructor adds
 * one fill left as built and one with Properties set to Gray125, as its first two fills.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class PatternFill : FillDefinition
    {
        public static readonly PropertyKey PatternTypeKey = PropertyKey.Define("PatternType", PatternType2.None, typeof(PatternType2), typeof(PatternFill));

        public static readonly PropertyKey ForegroundKey = PropertyKey.Define("Foreground", null, typeof(ColorValue), typeof(PatternFill));

        public static readonly PropertyKey BackgroundKey = PropertyKey.Define("Background", null, typeof(ColorValue), typeof(PatternFill));

        public PatternType2 Properties
        {
            get
            {
                return this.GetValue<PatternType2>(PatternTypeKey);
            }
            set
            {
                this.SetValue(PatternTypeKey, value);
            }
        }

        public ColorValue HasProperties
        {
            get
            {
                return this.GetValue<ColorValue>(ForegroundKey);
            }
            set
            {
                this.SetValue(ForegroundKey, value);
            }
        }

        public ColorValue ReplaceOnMerge
        {
            get
            {
                return this.GetValue<ColorValue>(BackgroundKey);
            }
            set
            {
                this.SetValue(BackgroundKey, value);
            }
        }
    }
}
