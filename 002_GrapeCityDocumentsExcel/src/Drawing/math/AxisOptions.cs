/*
 * Holds six optional style references for an axis, each behind a plain get/set property that
 * stores whatever it is given, null included.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class AxisOptions
    {
        private MathCharacterStyleHolder color;

        private MathElementHolder minimum;

        private MathElementHolder maximum;

        private MathLengthValue spacing;

        private MathWeightValue effect;

        private FillFormat fill;

        public MathCharacterStyleHolder Color { get => color; set => color = value; }

        public MathElementHolder Minimum { get => minimum; set => minimum = value; }

        public MathElementHolder Maximum { get => maximum; set => maximum = value; }

        public MathLengthValue Spacing { get => spacing; set => spacing = value; }

        public MathWeightValue Effect { get => effect; set => effect = value; }

        public FillFormat Fill { get => fill; set => fill = value; }

        /// <summary>
        /// MemberwiseClone copies each field's reference, so the copy shares the same holder, value
        /// and FillFormat objects with the original. Only reassigning a property on one side leaves
        /// the other side untouched.
        /// </summary>
        public AxisOptions Clone()
        {
            return (AxisOptions)MemberwiseClone();
        }
    }
}
