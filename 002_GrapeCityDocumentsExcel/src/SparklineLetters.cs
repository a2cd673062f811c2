namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sparkline group's settings under the letters the sheet's sparkline pictures read them by
    /// (Worksheet2.CellValues.cs), in the order the group declares them: ae..ag the date range's link, the
    /// sparklines and the date range, ah..ao the series, negative, axis,
    /// first, last, high, low and marker colours, ap..au which points are marked, av/aw the manual
    /// bounds, ax the line weight, ay how blanks show, az the kind, ba right to left, bb the axis,
    /// bc hidden data, bd/be the scale kinds, bf whether the group was customized.
    /// </summary>
    internal partial class SparklineGroup
    {
        // ae its date range's formula link (null without one), af its sparklines, ag its date range.
        public CellItem ae => this.Formula;
        public System.Collections.Generic.List<Sparkline2> af => this.Sparklines;
        public CellResult ag => this.Cell;
        public ColorValue ah => this.SeriesFormat;
        public ColorValue ai => this.NegativeFormat;
        public ColorValue aj => this.AxisFormat;
        public ColorValue ak => this.FirstMarkerFormat;
        public ColorValue al => this.LastMarkerFormat;
        public ColorValue am => this.HighMarkerFormat;
        public ColorValue an => this.LowMarkerFormat;
        public ColorValue ao => this.MarkerFormat;
        public bool ap => this.ShowFirst;
        public bool aq => this.ShowLast;
        public bool ar => this.ShowNegative;
        public bool @as => this.ShowHigh;
        public bool at => this.ShowLow;
        public bool au => this.ShowMarkers;
        public double av => this.ManualMin;
        public double aw => this.ManualMax;
        public double ax => this.LineWeight;
        public DisplayBlanksAs ay => this.DisplayBlanksAs;
        public SparkType az => this.SparkType;
        public bool ba => this.IsRightToLeft;
        public bool bb => this.ShowAxis;
        public bool bc => this.ShowHiddenData;
        public string bd => this.MinScale;
        public string be => this.MaxScale;
        public bool bf => this.IsCustomized;
    }

    /// <summary>A sparkline's data reference (f) and its cell (g) under the letters the sheet reads them by.</summary>
    internal partial class Sparkline2
    {
        public CellResult f => this.Cell;

        public CellRange g => this.Range;
    }
}
