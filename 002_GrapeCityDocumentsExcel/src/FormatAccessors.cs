using System;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The borders of a format target (a range, a conditional format, a display format): each
    /// edge is a RangeBorder over the target; the collection's own colour and line style read the
    /// left edge and write the four outer edges.
    /// </summary>
    internal class BordersImpl : IBorders
    {
        /// <summary>The edges the collection's setters give to the whole range: its outline and its inside lines.</summary>
        private static readonly BordersIndex[] Outline =
        {
            BordersIndex.EdgeLeft, BordersIndex.EdgeTop, BordersIndex.EdgeBottom, BordersIndex.EdgeRight,
            BordersIndex.InsideHorizontal, BordersIndex.InsideVertical,
        };

        private readonly IFormatTarget target;

        private readonly IRange range;

        public BordersImpl(IFormatTarget target, IRange range)
        {
            this.target = target;
            this.range = range;
        }

        public IBorder this[BordersIndex index] => new RangeBorder(target, index, range);

        /// <summary>The edges: the four outer ones, the two inner ones and the two diagonals.</summary>
        public int Count => 8;

        public Color Color
        {
            get => this[BordersIndex.EdgeLeft].Color;
            set
            {
                foreach (var index in Outline)
                    this[index].Color = value;
            }
        }

        public int ColorIndex
        {
            get => this[BordersIndex.EdgeLeft].ColorIndex;
            set
            {
                foreach (var index in Outline)
                    this[index].ColorIndex = value;
            }
        }

        public BorderLineStyle LineStyle
        {
            get => this[BordersIndex.EdgeLeft].LineStyle;
            set
            {
                foreach (var index in Outline)
                    this[index].LineStyle = value;
            }
        }

        public ThemeColor ThemeColor
        {
            get => this[BordersIndex.EdgeLeft].ThemeColor;
            set
            {
                foreach (var index in Outline)
                    this[index].ThemeColor = value;
            }
        }

        public double TintAndShade
        {
            get => this[BordersIndex.EdgeLeft].TintAndShade;
            set
            {
                foreach (var index in Outline)
                    this[index].TintAndShade = value;
            }
        }
    }

    /// <summary>
    /// The interior of a format target: the pattern fill of its cell format. For a solid fill the
    /// colour is the fill's foreground; for the other patterns the colour is the background and
    /// the pattern colour the foreground. A display format may give the colour as drawn (the
    /// result of conditional formats), which then wins.
    /// </summary>
    internal class InteriorImpl : IInterior
    {
        private readonly IFormatTarget target;

        private readonly ColorValue? shownColor;

        public InteriorImpl(IFormatTarget target)
        {
            this.target = target;
        }

        public InteriorImpl(DisplayFormat target, ColorValue color)
        {
            this.target = target;
            shownColor = color;
        }

        private PatternFill Fill => target.GetFormat()?.Fill as PatternFill;

        private bool IsSolid => Fill == null || Fill.ncj == PatternType2.Solid || Fill.ncj == PatternType2.None;

        private ThemeColor2 CellColor => Fill == null ? default(ThemeColor2) : (IsSolid ? Fill.nck : Fill.ncl);

        private ThemeColor2 ForeColor => Fill == null ? default(ThemeColor2) : Fill.nck;

        private void Apply(PatternFill fill)
        {
            var format = new CellFormat4();
            format.Fill = fill;
            format.appliedFlags = StyleParts.Fill;
            target.ApplyFormat(format, true);
        }

        /// <summary>Sets the cell colour: a solid fill unless a pattern is set, then its background.</summary>
        private void ApplyCellColor(ThemeColor2 color)
        {
            var fill = new PatternFill();
            if (IsSolid)
            {
                fill.ncj = PatternType2.Solid;
                fill.nck = color;
                fill.nci = FillParts.PatterType | FillParts.Foreground;
            }
            else
            {
                fill.ncl = color;
                fill.nci = FillParts.Background;
            }
            Apply(fill);
        }

        private static ThemeColor2 Rgb(Color value)
        {
            return new ThemeColor2 { Kind = ColorKind.RGB, Value = ((ColorValue)value).fl, Flags = ColorComponents.All };
        }

        private static ThemeColor2 Indexed(int index)
        {
            // The public index is offset by 7 from the stored one, as for borders and fonts.
            return new ThemeColor2 { Kind = ColorKind.Index, Value = index + 7, Flags = ColorComponents.All };
        }

        private static int ToIndex(ThemeColor2 color)
        {
            if (color.Kind == ColorKind.Auto)
                return -4105;
            if (color.Kind == ColorKind.Index)
                return color.Value - 7;
            if (color.Kind == ColorKind.None)
                return -4142;
            return -2;
        }

        public Color Color
        {
            get
            {
                if (shownColor.HasValue)
                    return (Color)shownColor.Value;
                var color = CellColor;
                if (color.Kind == ColorKind.None)
                    return Color.White;
                return (Color)target.ToColor(color);
            }
            set => ApplyCellColor(Rgb(value));
        }

        public int ColorIndex
        {
            get => ToIndex(CellColor);
            set
            {
                if (value == -4142)
                {
                    Pattern = Pattern.None;
                    return;
                }
                // As for border colours: -1 is ignored, 0 and -4105 are the automatic colour, and
                // the indexes run to 65.
                if (value == -1)
                    return;
                if ((value < 0 || value > 65) && value != -4105)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Color index must be between -1 and 65, or Automatic/None.");
                ApplyCellColor(value == -4105 || value == 0 ? new ThemeColor2 { Kind = ColorKind.Auto, Flags = ColorComponents.All } : Indexed(value));
            }
        }

        public Pattern Pattern
        {
            get => Fill == null ? Pattern.None : StyleConverter3.ToPattern(Fill.ncj);
            set
            {
                var fill = new PatternFill { ncj = StyleConverter3.FromPattern(value), nci = FillParts.PatterType };
                if (value == Pattern.None)
                {
                    fill.nci = FillParts.All;
                }
                Apply(fill);
            }
        }

        public Color PatternColor
        {
            get
            {
                var color = ForeColor;
                if (color.Kind == ColorKind.None || color.Kind == ColorKind.Auto)
                    return Color.Black;
                return (Color)target.ToColor(color);
            }
            set => Apply(new PatternFill { nck = Rgb(value), nci = FillParts.Foreground });
        }

        public int PatternColorIndex
        {
            get => ToIndex(ForeColor);
            set => Apply(new PatternFill
            {
                nck = value == -4105 ? new ThemeColor2 { Kind = ColorKind.Auto, Flags = ColorComponents.All } : Indexed(value),
                nci = FillParts.Foreground,
            });
        }

        public ThemeColor ThemeColor
        {
            get
            {
                var color = CellColor;
                return color.Kind == ColorKind.Theme ? (ThemeColor)color.Value : ThemeColor.None;
            }
            set => ApplyCellColor(new ThemeColor2 { Kind = ColorKind.Theme, Value = (int)value, Flags = ColorComponents.All });
        }

        public double TintAndShade
        {
            get
            {
                var color = CellColor;
                return color.Kind == ColorKind.None ? 0 : color.Tint;
            }
            set
            {
                if (value < -1 || value > 1)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "TintAndShade must be between -1 and 1.");
                var color = new ThemeColor2 { Tint = value, Flags = ColorComponents.Tint };
                var fill = new PatternFill();
                if (IsSolid)
                {
                    fill.nck = color;
                    fill.nci = FillParts.Foreground;
                }
                else
                {
                    fill.ncl = color;
                    fill.nci = FillParts.Background;
                }
                Apply(fill);
            }
        }
    }
}
