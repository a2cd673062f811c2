namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class PlotArea
    {
        private TextBlock layout;

        private Shape2 data;

        public TextBlock Layout { get => layout; set => layout = value; }

        public Shape2 Data { get => data; set => data = value; }

        /// <summary>
        /// Layout and Data stay shared between the original and the copy.
        /// </summary>
        public PlotArea Clone()
        {
            return (PlotArea)MemberwiseClone();
        }
    }
}
