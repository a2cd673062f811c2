namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sparkline group's settings under the names of the x14 sparkline group the JSON reader
    /// fills (ExtensionFormattingReader): the kind, how empty cells show, the axis, hidden data,
    /// the scale kinds, right to left, and the colours, which the group keeps as the colours the
    /// workbook's theme gives them.
    /// </summary>
    internal partial class SparklineGroup
    {
        public SparkType SparklineType
        {
            get { return this.SparkType; }
            set { this.SparkType = value; }
        }

        public DisplayBlanksAs DisplayEmptyCellsAs
        {
            get { return this.DisplayBlanksAs; }
            set { this.DisplayBlanksAs = value; }
        }

        public bool DisplayXAxis
        {
            get { return this.ShowAxis; }
            set { this.ShowAxis = value; }
        }

        public bool DisplayHidden
        {
            get { return this.ShowHiddenData; }
            set { this.ShowHiddenData = value; }
        }

        /// <summary>minAxisType: "individual", "group" or "custom".</summary>
        public string MinAxisType
        {
            get { return this.MinScale; }
            set { this.MinScale = value; }
        }

        /// <summary>maxAxisType: "individual", "group" or "custom".</summary>
        public string MaxAxisType
        {
            get { return this.MaxScale; }
            set { this.MaxScale = value; }
        }

        public bool RightToLeft
        {
            get { return this.IsRightToLeft; }
            set { this.IsRightToLeft = value; }
        }

        public ThemeColor2 SeriesColor
        {
            set { this.SeriesFormat = this.ResolveColor(value); }
        }

        public ThemeColor2 NegativeColor
        {
            set { this.NegativeFormat = this.ResolveColor(value); }
        }

        public ThemeColor2 AxisColor
        {
            set { this.AxisFormat = this.ResolveColor(value); }
        }

        public ThemeColor2 MarkersColor
        {
            set { this.MarkerFormat = this.ResolveColor(value); }
        }

        public ThemeColor2 FirstColor
        {
            set { this.FirstMarkerFormat = this.ResolveColor(value); }
        }

        public ThemeColor2 LastColor
        {
            set { this.LastMarkerFormat = this.ResolveColor(value); }
        }

        public ThemeColor2 HighColor
        {
            set { this.HighMarkerFormat = this.ResolveColor(value); }
        }

        public ThemeColor2 LowColor
        {
            set { this.LowMarkerFormat = this.ResolveColor(value); }
        }

        /// <summary>A colour of the file as the group keeps it: through the workbook's theme and palette (an RGB colour as it is, with its tint).</summary>
        private ColorValue ResolveColor(ThemeColor2 color)
        {
            SpreadsheetDocument book = this.nameStore?.cg_?.Book;
            if (book != null)
            {
                return book.Events.alz(color);
            }
            return color.Kind == ColorKind.RGB ? ColorValue.FromArgb(color.Value).o(color.Tint) : ColorValue.Empty;
        }
    }
}
