/*
 * Pairs a MathLayoutSettings under Layout with a Shape2 under Settings. Clone copies memberwise,
 * then gives the copy its own Layout and Settings from their Clone() calls whenever they are
 * non-null.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathEquationPart
    {
        public MathLayoutSettings Layout { get; set; }

        public Shape2 Settings { get; set; }

        public MathEquationPart Clone()
        {
            var item = (MathEquationPart)MemberwiseClone();
            if (Layout != null)
            {
                item.Layout = Layout.Clone();
            }
            if (Settings != null)
            {
                item.Settings = Settings.Clone();
            }
            return item;
        }
    }
}
