/*
 * Marker shape and fill flag with a field-by-field Clone.
 */
namespace GrapeCity.Documents.Excel
{
    internal class SeriesMarker
    {
        public string Shape;
        public bool IsFilled;

        public SeriesMarker Clone()
        {
            return (SeriesMarker)MemberwiseClone();
        }
    }
}
