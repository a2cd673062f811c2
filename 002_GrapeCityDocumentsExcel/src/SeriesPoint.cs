/*
 * Chart point with a key, label, text, unit, index and a list of markers.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class SeriesPoint
    {
        public string Key;
        public string Label;
        public string Text;
        public string Unit;
        public int Index;
        public List<SeriesMarker> Markers = new List<SeriesMarker>();

        public SeriesPoint Clone()
        {
            // Markers is rebuilt from cloned markers, so the copy owns its own list.
            SeriesPoint clone = (SeriesPoint)MemberwiseClone();
            clone.Markers = new List<SeriesMarker>();
            foreach (SeriesMarker item in Markers)
            {
                clone.Markers.Add(item.Clone());
            }
            return clone;
        }
    }
}
