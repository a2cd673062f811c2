/*
 * Describes a gradient fill as a FillDefinition holding a GradientFillType, a degree, four edge
 * positions and a list of GradientStop2 entries. Properties reads and writes FillTypeKey,
 * HasProperties uses DegreeKey, ReplaceOnMerge uses LeftKey and Json uses RightKey, while Top,
 * Bottom and Stops match their keys. Copying and equality come from FillDefinition, so it shares
 * the fills collection of StyleSheet with PatternFill.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class GradientFill : FillDefinition
    {
        public static readonly PropertyKey FillTypeKey = PropertyKey.Define("FillType", GradientFillType.None, typeof(GradientFillType), typeof(GradientFill));

        /// <summary>
        /// The degree and the four edges are doubles defined with -1. FillTypeKey is defined with
        /// GradientFillType.None.
        /// </summary>
        public static readonly PropertyKey DegreeKey = PropertyKey.Define("Degree", -1, typeof(double), typeof(GradientFill));

        public static readonly PropertyKey LeftKey = PropertyKey.Define("Left", -1, typeof(double), typeof(GradientFill));

        public static readonly PropertyKey RightKey = PropertyKey.Define("Right", -1, typeof(double), typeof(GradientFill));

        public static readonly PropertyKey TopKey = PropertyKey.Define("Top", -1, typeof(double), typeof(GradientFill));

        public static readonly PropertyKey BottomKey = PropertyKey.Define("Bottom", -1, typeof(double), typeof(GradientFill));

        /// <summary>
        /// Stops is typed as ParentedList&lt;GradientStop2&gt; and defined with null. Each element
        /// carries its own position and ColorValue.
        /// </summary>
        public static readonly PropertyKey StopsKey = PropertyKey.Define("Stops", null, typeof(ParentedList<GradientStop2>), typeof(GradientFill));

        public GradientFillType Properties
        {
            get
            {
                return this.GetValue<GradientFillType>(FillTypeKey);
            }
            set
            {
                this.SetValue(FillTypeKey, value);
            }
        }

        public double HasProperties
        {
            get
            {
                return this.GetValue<double>(DegreeKey);
            }
            set
            {
                this.SetValue(DegreeKey, value);
            }
        }

        public double ReplaceOnMerge
        {
            get
            {
                return this.GetValue<double>(LeftKey);
            }
            set
            {
                this.SetValue(LeftKey, value);
            }
        }

        public double Json
        {
            get
            {
                return this.GetValue<double>(RightKey);
            }
            set
            {
                this.SetValue(RightKey, value);
            }
        }

        public double Top
        {
            get
            {
                return this.GetValue<double>(TopKey);
            }
            set
            {
                this.SetValue(TopKey, value);
            }
        }

        public double Bottom
        {
            get
            {
                return this.GetValue<double>(BottomKey);
            }
            set
            {
                this.SetValue(BottomKey, value);
            }
        }

        public ParentedList<GradientStop2> Stops
        {
            get
            {
                return this.GetValue<ParentedList<GradientStop2>>(StopsKey);
            }
            set
            {
                this.SetValue(StopsKey, value);
            }
        }
    }
}
