/*
 * Holds an AxisOptions and a Shape2 list created on first read.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class SeriesCollection
    {
        private AxisOptions primary;

        private List<Shape2> items;

        public AxisOptions Primary { get => primary; set => primary = value; }

        public List<Shape2> Items { get => items ?? (items = new List<Shape2>()); set => items = value; }

        /// <summary>
        /// When items already exists, the clone holds the same list object, so adding a Shape2
        /// through either Items shows in both. When items is still null, the clone creates its own
        /// list on first read. The AxisOptions is shared either way.
        /// </summary>
        public SeriesCollection Clone()
        {
            return (SeriesCollection)MemberwiseClone();
        }
    }
}
