using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The picture a sparkline formula gives a cell (CascadeSparkline is one): an image value of the
    /// kind given at its making. The sheet JSON writes it as a SparklineExValue named by its kind
    /// (SheetSerializer.ValuesAndObjects.cs) and tags its own JSON with the kind (base.c).
    /// </summary>
    internal abstract class ShapeInfo : ImageBase
    {
        protected ShapeInfo(SparklineKind kind)
        {
            this.c = kind;
        }

        /// <summary>The sparkline formula the picture is of.</summary>
        public SparklineKind c { get; }

        public SparklineKind Kind => this.c;
    }

    /// <summary>
    /// A cell's sparkline as the cell's view draws it (CellData.Picture, filled by Worksheet2.CellValues.cs
    /// from the sparkline group whose sparkline sits in exactly that cell): the group's settings
    /// copied, the date axis values (DateValues), the sparkline's values (Values) and the value axis bounds its
    /// scaling gives (Maximum, Minimum; double.MinValue / MaxValue when no value counts).
    /// </summary>
    internal sealed class CellPicture2
    {
        /// <summary>The date axis values (the group's date range), or null when the group has none.</summary>
        public List<object> DateValues;

        /// <summary>The series colour.</summary>
        public ColorValue SeriesColor;

        /// <summary>The colour of negative points.</summary>
        public ColorValue NegativeColor;

        /// <summary>The axis colour.</summary>
        public ColorValue AxisColor;

        /// <summary>The first point's marker colour.</summary>
        public ColorValue FirstMarkerColor;

        /// <summary>The last point's marker colour.</summary>
        public ColorValue LastMarkerColor;

        /// <summary>The high point's marker colour.</summary>
        public ColorValue HighMarkerColor;

        /// <summary>The low point's marker colour.</summary>
        public ColorValue LowMarkerColor;

        /// <summary>Line, column or win/loss.</summary>
        public SparkType Type;

        /// <summary>The colour of the other markers.</summary>
        public ColorValue MarkersColor;

        /// <summary>The line weight in points.</summary>
        public double LineWeight;

        /// <summary>Whether the first point is marked.</summary>
        public bool ShowFirst;

        /// <summary>Whether the last point is marked.</summary>
        public bool ShowLast;

        /// <summary>Whether negative points are marked.</summary>
        public bool ShowNegative;

        /// <summary>Whether the high point is marked.</summary>
        public bool ShowHigh;

        /// <summary>Whether the low point is marked.</summary>
        public bool ShowLow;

        /// <summary>Whether every point is marked.</summary>
        public bool ShowMarkers;

        /// <summary>How empty cells are drawn.</summary>
        public DisplayBlanksAs DisplayBlanksAs;

        /// <summary>Whether the points run right to left.</summary>
        public bool RightToLeft;

        /// <summary>Whether the horizontal axis is drawn.</summary>
        public bool DisplayXAxis;

        /// <summary>Whether the values of hidden cells count.</summary>
        public bool DisplayHidden;

        /// <summary>The group's last setting as Worksheet2.CellValues.cs copies it (SparklineGroup.bf).</summary>
        public bool IsCustomized;

        /// <summary>The sparkline's values.</summary>
        public List<object> Values;

        /// <summary>The value axis maximum.</summary>
        public double Maximum;

        /// <summary>The value axis minimum.</summary>
        public double Minimum;
    }
}
