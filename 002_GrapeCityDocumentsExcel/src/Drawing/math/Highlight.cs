/*
 * Wraps one FractionType value, which Marker holds as its Symbol. Clone copies the field as
 * MemberwiseClone does.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Highlight
    {
        private FractionType margin;

        public FractionType Margin { get => margin; set => margin = value; }

        public Highlight Clone()
        {
            return (Highlight)MemberwiseClone();
        }
    }
}
