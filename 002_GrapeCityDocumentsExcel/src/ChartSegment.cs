/*
 * Named, coloured chart segment with a list of SeriesPoint values.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class ChartSegment
    {
        public string Name;
        public string Label;
        public bool IsVisible;
        public bool IsSelected;
        public List<SeriesPoint> Points = new List<SeriesPoint>();
        public string Color;

        public ChartSegment Clone()
        {
            // Points is rebuilt from cloned points, and SeriesPoint.Clone also copies its markers,
            // so the clone shares no list with the source.
            ChartSegment clone = (ChartSegment)MemberwiseClone();
            clone.Points = new List<SeriesPoint>();
            foreach (SeriesPoint item in Points)
            {
                clone.Points.Add(item.Clone());
            }
            return clone;
        }
    }
}
