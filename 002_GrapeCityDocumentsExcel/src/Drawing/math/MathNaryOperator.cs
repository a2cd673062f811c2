/*
 * Holds several holder objects plus a Rotation. Clone is memberwise only, so the copy points at
 * the same MathElementHolder, MathFunctionHolder and MathBoxGroup objects as the source.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathNaryOperator
    {
        public MathElementHolder Center { get; set; }

        public MathElementHolder CenterOffset { get; set; }

        public MathFunctionHolder Script { get; set; }

        public MathBoxGroup Limit { get; set; }

        public Rotation Radical { get; set; }

        public MathElementHolder Accent { get; set; }

        public MathNaryOperator Clone()
        {
            var item = (MathNaryOperator)MemberwiseClone();
            return item;
        }
    }
}
