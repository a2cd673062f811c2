/*
 * Builds the vertical and horizontal AxisLayout for the same region or group, and arranges both
 * from a starting row and column. The positions are advanced in local copies, so the callers' row
 * and column values stay unchanged.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal class AxisPair
    {
        private AxisLayout verticalAxis;

        private AxisLayout horizontalAxis;

        public AxisLayout VerticalAxis
        {
            get => verticalAxis;
            private set => verticalAxis = value;
        }

        public AxisLayout HorizontalAxis
        {
            get => horizontalAxis;
            private set => horizontalAxis = value;
        }

        public AxisPair(TemplateRegion region)
        {
            VerticalAxis = new AxisLayout(region, ExpansionDirection.V);
            HorizontalAxis = new AxisLayout(region, ExpansionDirection.H);
        }

        public AxisPair(LayoutGroup group)
        {
            VerticalAxis = new AxisLayout(group, ExpansionDirection.V);
            HorizontalAxis = new AxisLayout(group, ExpansionDirection.H);
        }

        public void Arrange(int row, int column)
        {
            VerticalAxis.Arrange(ref row);
            HorizontalAxis.Arrange(ref column);
        }
    }
}
