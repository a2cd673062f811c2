/*
 * Describes a pattern fill as a PropertyBag record: a FillPatternKind defined with None, and
 * foreground and background color indexes defined with -1. Each property reads and writes its
 * static key through GetValue and SetValue, and the constructor sets ReplaceOnMerge to true for
 * every instance.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FillRecord : StyleRecordBase
    {
        public static readonly PropertyKey PatternTypeProperty = PropertyKey.Define("PatterType", GrapeCity.Documents.Excel.AutoIo.Styles.FillPatternKind.None, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.FillPatternKind), typeof(FillRecord));
        public static readonly PropertyKey ForegroundIndexProperty = PropertyKey.Define("ForegroundIndex", -1, typeof(int), typeof(FillRecord));
        public static readonly PropertyKey BackgroundIndexProperty = PropertyKey.Define("BackgroundIndex", -1, typeof(int), typeof(FillRecord));
        public GrapeCity.Documents.Excel.AutoIo.Styles.FillPatternKind PatternType
        {
            get { return GetValue<GrapeCity.Documents.Excel.AutoIo.Styles.FillPatternKind>(PatternTypeProperty); }
            set { SetValue(PatternTypeProperty, value); }
        }
        public int ForegroundIndex
        {
            get { return GetValue<int>(ForegroundIndexProperty); }
            set { SetValue(ForegroundIndexProperty, value); }
        }
        public int BackgroundIndex
        {
            get { return GetValue<int>(BackgroundIndexProperty); }
            set { SetValue(BackgroundIndexProperty, value); }
        }
        /// <summary>
        /// Every new fill replaces (rather than merges into) the fill it is applied over. GradientFill does the same.
        /// </summary>
        public FillRecord()
        {
            // The constructor body runs before any object initializer, so an initializer that
            // assigns ReplaceOnMerge can still turn it off for that one instance.
            ReplaceOnMerge = true;
        }
    }
}
