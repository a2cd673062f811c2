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
    /// copied, the date axis values (z), the sparkline's values (av) and the value axis bounds its
    /// scaling gives (aw the maximum, ax the minimum; double.MinValue / MaxValue when no value counts).
    /// </summary>
    internal sealed class CellPicture2
    {
        /// <summary>The date axis values (the group's date range), or null when the group has none.</summary>
        public List<object> z;

        /// <summary>The series colour.</summary>
        public ColorValue aa;

        /// <summary>The colour of negative points.</summary>
        public ColorValue ab;

        /// <summary>The axis colour.</summary>
        public ColorValue ac;

        /// <summary>The first point's marker colour.</summary>
        public ColorValue ad;

        /// <summary>The last point's marker colour.</summary>
        public ColorValue ae;

        /// <summary>The high point's marker colour.</summary>
        public ColorValue af;

        /// <summary>The low point's marker colour.</summary>
        public ColorValue ag;

        /// <summary>Line, column or win/loss.</summary>
        public SparkType ah;

        /// <summary>The colour of the other markers.</summary>
        public ColorValue ai;

        /// <summary>The line weight in points.</summary>
        public double aj;

        /// <summary>Whether the first point is marked.</summary>
        public bool ak;

        /// <summary>Whether the last point is marked.</summary>
        public bool al;

        /// <summary>Whether negative points are marked.</summary>
        public bool am;

        /// <summary>Whether the high point is marked.</summary>
        public bool an;

        /// <summary>Whether the low point is marked.</summary>
        public bool ao;

        /// <summary>Whether every point is marked.</summary>
        public bool ap;

        /// <summary>How empty cells are drawn.</summary>
        public DisplayBlanksAs aq;

        /// <summary>Whether the points run right to left.</summary>
        public bool ar;

        /// <summary>Whether the horizontal axis is drawn.</summary>
        public bool @as;

        /// <summary>Whether the values of hidden cells count.</summary>
        public bool at;

        /// <summary>The group's last setting as Worksheet2.CellValues.cs copies it (SparklineGroup.bf).</summary>
        public bool au;

        /// <summary>The sparkline's values.</summary>
        public List<object> av;

        /// <summary>The value axis maximum.</summary>
        public double aw;

        /// <summary>The value axis minimum.</summary>
        public double ax;
    }
}
