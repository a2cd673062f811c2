using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class PlotArea
    {
        private TextBlock layout;

        private List<Shape2> data;

        public TextBlock Layout { get => layout; set => layout = value; }

        public List<Shape2> Data { get => data ?? (data = new List<Shape2>()); set => data = value; }

        /// <summary>
        /// Layout and Data stay shared between the original and the copy, unless Data was never read;
        /// in that case each object later creates its own list.
        /// </summary>
        public PlotArea Clone()
        {
            return (PlotArea)MemberwiseClone();
        }
    }
}
