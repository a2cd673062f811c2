/*
 * Groups a MathBarRunHolder under Bar with Numerator and Denominator Shape2 values. Clone begins
 * with a memberwise copy and replaces each non-null member with its Clone() result. Through
 * MathBarRunHolder.Clone the bar's FillFormat is cloned as well.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathFractionGroup
    {
        public MathBarRunHolder Bar { get; set; }

        public Shape2 Numerator { get; set; }

        public Shape2 Denominator { get; set; }

        public MathFractionGroup Clone()
        {
            var item = (MathFractionGroup)MemberwiseClone();
            if (Bar != null)
            {
                item.Bar = Bar.Clone();
            }
            if (Numerator != null)
            {
                item.Numerator = Numerator.Clone();
            }
            if (Denominator != null)
            {
                item.Denominator = Denominator.Clone();
            }
            return item;
        }
    }
}
