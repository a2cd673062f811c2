using System;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The settings a line format keeps, one bit each (the change flags of a LineFormat).</summary>
    [Flags]
    internal enum LinePropertyKind : ulong
    {
        None = 0,
        Type = 1,
        Visible = 2,
        Weight = 4,
        Style = 8,
        DashStyle = 16,
        CapStyle = 32,
        JoinStyle = 64,
    }

    /// <summary>
    /// The outline of a shape or chart element (ILineFormat; the comment shapes name it
    /// LineFormatImpl): its fill (solid, gradient or pattern, or none), weight, compound style,
    /// dashes, caps and joins. What it does not set itself it takes from its parent line (Parent: the
    /// style reference's line, or the group's). It loads the a:ln of a shape's properties with LoadFromModel
    /// and writes it with ToModel; IsSet tells whether anything was set.
    /// </summary>
    internal class LineFormat : FlagNode<LinePropertyKind>, ILineFormat
    {
        private readonly object host;

        private readonly ColorFill color;

        private readonly ColorFill patternColor;

        private readonly GradientStopCollection stops = new GradientStopCollection();

        private FillType type = FillType.Solid;

        private bool visible = true;

        private double weight = 0.75d;

        private LineStyle style;

        private LineDashStyle dashStyle;

        private LineCapStyle capStyle = LineCapStyle.Flat;

        private LineJoinStyle joinStyle = LineJoinStyle.Round;

        private PatternType pattern;

        private AxisStyleSettings source;

        /// <summary>A line of a shape, chart or sheet (host), under the line it inherits from (parent), loaded from a model when one is given.</summary>
        public LineFormat(object host, LineFormat parent, AxisStyleSettings model)
            : base(parent)
        {
            this.host = host;
            this.color = new ColorFill(host, parent != null ? parent.color : null);
            this.patternColor = new ColorFill(host, parent != null ? parent.patternColor : null);
            if (model != null)
            {
                this.LoadFromModel(model, null);
            }
        }

        /// <summary>The parent line (the style reference's or the group's), or null.</summary>
        public LineFormat Parent
        {
            get { return base.Parent as LineFormat; }
            set { base.Parent = value; }
        }

        protected override void OnParentChanged(IChildNode<LinePropertyKind> value)
        {
            LineFormat parent = value as LineFormat;
            this.color.Parent = parent != null ? parent.color : null;
            this.patternColor.Parent = parent != null ? parent.patternColor : null;
        }

        /// <summary>The line's colour (the colour the style matrix loads into).</summary>
        public ColorFill u => this.color;

        public IColorFormat Color => this.color;

        public IColorFormat PatternColor => this.patternColor;

        public IGradientStops GradientStops
        {
            get
            {
                if (this.stops.Count == 0 && !this.IsFlagSet(LinePropertyKind.Type) && this.Parent != null)
                {
                    return this.Parent.GradientStops;
                }
                return this.stops;
            }
        }

        /// <summary>Whether one of the line's settings was given on this line itself (not inherited).</summary>
        public bool IsPropertySet(LinePropertyKind kind, bool inclParent)
        {
            return this.IsFlagSet(kind, inclParent);
        }

        public FillType Type
        {
            get { return this.IsFlagSet(LinePropertyKind.Type) || this.Parent == null ? this.type : this.Parent.Type; }
            set
            {
                this.type = value;
                this.Dirty(LinePropertyKind.Type);
            }
        }

        public bool Visible
        {
            get { return this.IsFlagSet(LinePropertyKind.Visible) || this.Parent == null ? this.visible : this.Parent.Visible; }
            set
            {
                this.visible = value;
                this.Dirty(LinePropertyKind.Visible);
            }
        }

        /// <summary>The width in points.</summary>
        public double Weight
        {
            get { return this.IsFlagSet(LinePropertyKind.Weight) || this.Parent == null ? this.weight : this.Parent.Weight; }
            set
            {
                this.weight = Math.Max(0d, value);
                this.Dirty(LinePropertyKind.Weight);
            }
        }

        public LineStyle Style
        {
            get { return this.IsFlagSet(LinePropertyKind.Style) || this.Parent == null ? this.style : this.Parent.Style; }
            set
            {
                this.style = value;
                this.Dirty(LinePropertyKind.Style);
            }
        }

        public LineDashStyle DashStyle
        {
            get { return this.IsFlagSet(LinePropertyKind.DashStyle) || this.Parent == null ? this.dashStyle : this.Parent.DashStyle; }
            set
            {
                this.dashStyle = value;
                this.Dirty(LinePropertyKind.DashStyle);
            }
        }

        public LineCapStyle CapStyle
        {
            get { return this.IsFlagSet(LinePropertyKind.CapStyle) || this.Parent == null ? this.capStyle : this.Parent.CapStyle; }
            set
            {
                this.capStyle = value;
                this.Dirty(LinePropertyKind.CapStyle);
            }
        }

        public LineJoinStyle JoinStyle
        {
            get { return this.IsFlagSet(LinePropertyKind.JoinStyle) || this.Parent == null ? this.joinStyle : this.Parent.JoinStyle; }
            set
            {
                this.joinStyle = value;
                this.Dirty(LinePropertyKind.JoinStyle);
            }
        }

        /// <summary>How transparent the line is (its colour's transparency), 0 to 1.</summary>
        public double Transparency
        {
            get { return this.color.Transparency; }
            set { this.color.Transparency = value; }
        }

        /// <summary>Whether anything was set or loaded on the line or its colours (on its parents too when asked).</summary>
        public bool IsSet(bool inclParent)
        {
            return this.HasChanges(inclParent) || this.color.IsSet(false) || this.patternColor.IsSet(false);
        }

        /// <summary>Loads the a:ln of a shape's properties: its fill, width, compound style, dash, cap and join.</summary>
        public void LoadFromModel(AxisStyleSettings model, ICultureProvider context)
        {
            if (model == null)
            {
                return;
            }
            this.source = model;
            if (model.q != null)
            {
                this.color.ColorType = SolidColorType.None;
                this.Type = FillType.Solid;
            }
            else if (model.r != null)
            {
                this.color.LoadFromFill(model.r, context);
                this.Type = FillType.Solid;
            }
            else if (model.s != null)
            {
                this.stops.Clear();
                ExtendedFillFormat.LoadStops(this.stops, model.s.a, this.host);
                this.Type = FillType.Gradient;
            }
            else if (model.t != null)
            {
                this.pattern = ExtendedFillFormat.ToPatternType(model.t.c);
                this.color.LoadChoice(model.t.a);
                this.patternColor.LoadChoice(model.t.b);
                this.Type = FillType.Patterned;
            }
            if (model.ad > 0)
            {
                this.Weight = FontMetrics.EmuToPoints(model.ad);
            }
            this.Style = ToLineStyle(model.af);
            this.CapStyle = model.ae == LineCapType.rnd ? LineCapStyle.Round : (model.ae == LineCapType.sq ? LineCapStyle.Square : LineCapStyle.Flat);
            if (model.x != null)
            {
                this.JoinStyle = LineJoinStyle.Round;
            }
            else if (model.y != null)
            {
                this.JoinStyle = LineJoinStyle.Bevel;
            }
            else if (model.z != null)
            {
                this.JoinStyle = LineJoinStyle.Miter;
            }
            if (model.u != null)
            {
                this.DashStyle = ToDashStyle(model.u.c);
            }
        }

        /// <summary>
        /// Lays a line of the theme's format scheme on the line (a style reference takes the line its
        /// lnRef names): its fill, width, compound style, dash, cap and join. Where phColor is set,
        /// the style's placeholder colour (phClr) is the line's own colour (the lnRef's), with the
        /// style's changes.
        /// </summary>
        internal void ApplyLineStyle(AxisStyleSettings style, ICultureProvider context, bool phColor)
        {
            if (style == null)
            {
                return;
            }
            ColorEntry own = phColor ? this.color.Model : null;
            this.LoadFromModel(style, context);
            if (own != null && style.r != null && ColorFill.IsPlaceholder(style.r.aft))
            {
                this.color.Model = own;
                this.color.ApplyChanges(style.r.aft);
            }
        }

        /// <summary>
        /// The a:ln to write: the loaded one (changed in place when clone is set, else a copy) with
        /// the line's fill, width, compound style, dash, cap and join.
        /// </summary>
        public AxisStyleSettings ToModel(ICultureProvider context, bool clone)
        {
            AxisStyleSettings model = clone && this.source != null ? this.source : new AxisStyleSettings();
            if (this.source != null && model != this.source)
            {
                model.v = this.source.v;
                model.aa = this.source.aa;
                model.ab = this.source.ab;
                model.ac = this.source.ac;
                model.ag = this.source.ag;
            }
            model.q = null;
            model.r = null;
            model.s = null;
            model.t = null;
            switch (this.Type)
            {
                case FillType.Gradient:
                    GradientFillProperties loaded = this.source != null ? this.source.s : null;
                    bool linear = loaded == null || loaded.c == null;
                    double angle = loaded != null && loaded.b != null ? loaded.b.e / 60000d : 0d;
                    GradientPathType path = loaded != null && loaded.c != null ? loaded.c.e : GradientPathType.rect;
                    model.s = ExtendedFillFormat.BuildGradient(this.GradientStops, loaded, linear, angle, path, context, clone);
                    break;
                case FillType.Patterned:
                    model.t = new GradientFillModel
                    {
                        a = this.color.BuildChoice(context, clone),
                        b = this.patternColor.BuildChoice(context, clone),
                        c = ExtendedFillFormat.ToPresetPattern(this.pattern),
                    };
                    break;
                default:
                    ShapeFillBase fill = this.color.BuildModel(context, clone);
                    model.q = fill as AxisLineFormat;
                    model.r = fill as ColorReference;
                    break;
            }
            model.ad = FontMetrics.PointsToEmu(this.Weight);
            model.af = ToCompound(this.Style);
            model.ae = this.CapStyle == LineCapStyle.Round ? LineCapType.rnd : (this.CapStyle == LineCapStyle.Square ? LineCapType.sq : LineCapType.flat);
            model.x = this.JoinStyle == LineJoinStyle.Round ? new RoundJoin() : null;
            model.y = this.JoinStyle == LineJoinStyle.Bevel ? new BevelJoin() : null;
            model.z = this.JoinStyle == LineJoinStyle.Miter ? new MiterJoin() : null;
            if (this.IsFlagSet(LinePropertyKind.DashStyle, true) || model.u != null)
            {
                model.u = new PresetDash { c = ToPresetDash(this.DashStyle) };
                model.v = null;
            }
            return model;
        }

        private static LineStyle ToLineStyle(CompoundLineType compound)
        {
            switch (compound)
            {
                case CompoundLineType.dbl: return LineStyle.ThinThin;
                case CompoundLineType.thickThin: return LineStyle.ThickThin;
                case CompoundLineType.thinThick: return LineStyle.ThinThick;
                case CompoundLineType.tri: return LineStyle.ThickBetweenThin;
                default: return LineStyle.Single;
            }
        }

        private static CompoundLineType ToCompound(LineStyle style)
        {
            switch (style)
            {
                case LineStyle.ThinThin: return CompoundLineType.dbl;
                case LineStyle.ThickThin: return CompoundLineType.thickThin;
                case LineStyle.ThinThick: return CompoundLineType.thinThick;
                case LineStyle.ThickBetweenThin: return CompoundLineType.tri;
                default: return CompoundLineType.sng;
            }
        }

        /// <summary>The dash style of a DrawingML preset dash (solid, dot, dash, lgDash, ... sysDashDotDot).</summary>
        internal static LineDashStyle ToDashStyle(PresetDashType dash)
        {
            switch (dash)
            {
                case PresetDashType.dot: return LineDashStyle.RoundDot;
                case PresetDashType.dash: return LineDashStyle.Dash;
                case PresetDashType.lgDash: return LineDashStyle.LongDash;
                case PresetDashType.dashDot: return LineDashStyle.DashDot;
                case PresetDashType.lgDashDot: return LineDashStyle.LongDashDot;
                case PresetDashType.lgDashDotDot: return LineDashStyle.LongDashDotDot;
                case PresetDashType.sysDash: return LineDashStyle.SysDash;
                case PresetDashType.sysDot: return LineDashStyle.SysDot;
                case PresetDashType.sysDashDot: return LineDashStyle.SysDashDot;
                case PresetDashType.sysDashDotDot: return LineDashStyle.DashDotDot;
                default: return LineDashStyle.Solid;
            }
        }

        /// <summary>The DrawingML preset dash of a dash style (a square dot is the system dot).</summary>
        internal static PresetDashType ToPresetDash(LineDashStyle dash)
        {
            switch (dash)
            {
                case LineDashStyle.RoundDot: return PresetDashType.dot;
                case LineDashStyle.SquareDot: return PresetDashType.sysDot;
                case LineDashStyle.Dash: return PresetDashType.dash;
                case LineDashStyle.DashDot: return PresetDashType.dashDot;
                case LineDashStyle.DashDotDot: return PresetDashType.sysDashDotDot;
                case LineDashStyle.LongDash: return PresetDashType.lgDash;
                case LineDashStyle.LongDashDot: return PresetDashType.lgDashDot;
                case LineDashStyle.LongDashDotDot: return PresetDashType.lgDashDotDot;
                case LineDashStyle.SysDash: return PresetDashType.sysDash;
                case LineDashStyle.SysDot: return PresetDashType.sysDot;
                case LineDashStyle.SysDashDot: return PresetDashType.sysDashDot;
                default: return PresetDashType.solid;
            }
        }
    }
}
