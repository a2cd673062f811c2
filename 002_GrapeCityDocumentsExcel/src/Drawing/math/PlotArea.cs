/*
 * Holds a TextBlock layout and a Shape2 list. Unlike the lazily created lists in the other types,
 * this list is created when the object is constructed.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class PlotArea
    {
        private TextBlock layout;

        /// <summary>
        /// Data can still be set to null through its setter, and reading Data afterwards returns
        /// null rather than a new list.
        /// </summary>
        private List<Shape2> data = new List<Shape2>();

        public TextBlock Layout { get => layout; set => layout = value; }

        public List<Shape2> Data { get => data; set => data = value; }

        /// <summary>
        /// The clone shares the same Data list object, so adding or removing items through either
        /// one is visible in both.
        /// </summary>
        public PlotArea Clone()
        {
            return (PlotArea)MemberwiseClone();
        }
    }
}
