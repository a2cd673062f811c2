using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The settings a fill format keeps, one bit each (the change flags of an ExtendedFillFormat).</summary>
    [Flags]
    internal enum FillProperty : ulong
    {
        None = 0,
        Type = 1,
        Visible = 2,
        Pattern = 4,
        Gradient = 8,
        Texture = 16,
    }

    /// <summary>How the colours of a gradient fill are given: one colour darkened, two colours, or a preset's stops.</summary>
    public enum GradientColorMode
    {
        OneColor,
        TwoColors,
        PresetColors,
    }

    /// <summary>One colour stop of a gradient fill: its colour and its position (0 to 1).</summary>
    internal class GradientStop : IGradientStop
    {
        private readonly ColorFill color;

        public GradientStop(object host, double position)
        {
            this.color = new ColorFill(host, null);
            this.Position = position;
        }

        public IColorFormat Color => this.color;

        /// <summary>The stop's colour as the drawing colour it is.</summary>
        internal ColorFill Fill => this.color;

        public double Position { get; set; }

        public double Transparency
        {
            get { return this.color.Transparency; }
            set { this.color.Transparency = value; }
        }
    }

    /// <summary>The colour stops of a gradient fill, by position.</summary>
    internal class GradientStopCollection : IGradientStops
    {
        private readonly List<GradientStop> stops = new List<GradientStop>();

        public int Count => this.stops.Count;

        public IGradientStop this[int index] => this.stops[index];

        /// <summary>Adds a stop at its place by position.</summary>
        public GradientStop Insert(object host, double position)
        {
            GradientStop stop = new GradientStop(host, position);
            int at = this.stops.FindIndex(s => s.Position > position);
            this.stops.Insert(at < 0 ? this.stops.Count : at, stop);
            return stop;
        }

        public void Clear()
        {
            this.stops.Clear();
        }

        public IEnumerator<IGradientStop> GetEnumerator()
        {
            foreach (GradientStop stop in this.stops)
            {
                yield return stop;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The fill of a shape or chart element (IFillFormat; the renderers name it ShapeFill): solid,
    /// patterned, gradient, picture or texture, or the group's. What it does not set itself it takes
    /// from its parent fill (Parent, also af: the style reference's fill, whose own parent is the
    /// group's). It loads the fill of a shape's properties with LoadFromModel (solid, pattern,
    /// gradient, picture or group fill) and saves it with ToModel; LoadStyleColor/ToStyleColor read
    /// and write the style matrix's colour; IsSet tells whether anything was set.
    /// </summary>
    internal class ExtendedFillFormat : FlagNode<FillProperty>, IFillFormat
    {
        private readonly object host;

        private readonly IContainer owner;

        private readonly ColorFill color;

        private readonly ColorFill patternColor;

        private FillType type = FillType.Automatic;

        private bool visible = true;

        private PatternType pattern;

        private GradientStopCollection stops;

        private GradientStyle gradientStyle;

        private int gradientVariant = 1;

        private double gradientAngle;

        private double gradientDegree = 0.5;

        private GradientColorMode colorMode = GradientColorMode.TwoColors;

        private GradientPathType pathType;

        private bool linear = true;

        private PictureFormat picture;

        private GradientFillProperties gradientModel;

        private TextureAlignment textureAlignment = TextureAlignment.TopLeft;

        private double textureHorizontalScale = 1d;

        private double textureVerticalScale = 1d;

        private double textureOffsetX;

        private double textureOffsetY;

        /// <summary>
        /// A fill of a shape, chart or sheet (host), under the fill it inherits from (parent), loaded
        /// from a model when one is given; owner is the shape a picture fill belongs to.
        /// </summary>
        public ExtendedFillFormat(object host, ExtendedFillFormat parent, ShapeFillBase model, IContainer owner)
            : base(parent)
        {
            this.host = host;
            this.owner = owner;
            this.color = new ColorFill(host, parent != null ? parent.color : null);
            this.patternColor = new ColorFill(host, parent != null ? parent.patternColor : null);
            if (model != null)
            {
                this.Load(model, null);
            }
        }

        /// <summary>The parent fill (the style reference's or the group's), or null.</summary>
        public ExtendedFillFormat Parent
        {
            get { return base.Parent as ExtendedFillFormat; }
            set { base.Parent = value; }
        }

        /// <summary>The parent fill, as the renderers walk a group fill up to the group's.</summary>
        public ExtendedFillFormat af => this.Parent;

        protected override void OnParentChanged(IChildNode<FillProperty> value)
        {
            ExtendedFillFormat parent = value as ExtendedFillFormat;
            this.color.Parent = parent != null ? parent.color : null;
            this.patternColor.Parent = parent != null ? parent.patternColor : null;
        }

        public FillType Type
        {
            get
            {
                if (!this.IsFlagSet(FillProperty.Type) && this.Parent != null)
                {
                    return this.Parent.Type;
                }
                return this.type;
            }
            set
            {
                this.type = value;
                this.Dirty(FillProperty.Type);
            }
        }

        /// <summary>Whether the fill is drawn; a hidden fill is written as no fill, its settings kept aside.</summary>
        public bool Visible
        {
            get
            {
                if (!this.IsFlagSet(FillProperty.Visible) && this.Parent != null)
                {
                    return this.Parent.Visible;
                }
                return this.visible;
            }
            set
            {
                this.visible = value;
                this.Dirty(FillProperty.Visible);
            }
        }

        public IColorFormat Color => this.color;

        public IColorFormat PatternColor => this.patternColor;

        public PatternType Pattern
        {
            get
            {
                if (!this.IsFlagSet(FillProperty.Pattern) && this.Parent != null)
                {
                    return this.Parent.Pattern;
                }
                return this.pattern;
            }
            set
            {
                this.pattern = value;
                this.type = FillType.Patterned;
                this.Dirty(FillProperty.Pattern | FillProperty.Type);
            }
        }

        private ExtendedFillFormat GradientSource
        {
            get
            {
                ExtendedFillFormat f = this;
                while (!f.IsFlagSet(FillProperty.Gradient) && f.Parent != null)
                {
                    f = f.Parent;
                }
                return f;
            }
        }

        public IGradientStops GradientStops
        {
            get
            {
                ExtendedFillFormat f = this.GradientSource;
                if (f.stops == null)
                {
                    f.stops = new GradientStopCollection();
                }
                return f.stops;
            }
        }

        public GradientStyle GradientStyle => this.GradientSource.gradientStyle;

        /// <summary>The variant of the gradient style, 1 to 4.</summary>
        public int GradientVariant => this.GradientSource.gradientVariant;

        /// <summary>The angle of a linear gradient, in degrees.</summary>
        public double GradientAngle => this.GradientSource.gradientAngle;

        /// <summary>How dark the second end of a one-colour gradient is (0 to 1).</summary>
        public double GradientDegree => this.GradientSource.gradientDegree;

        public GradientColorMode ColorMode => this.GradientSource.colorMode;

        /// <summary>Whether the gradient is linear (else it follows a path: GradientPath).</summary>
        public bool IsLinearGradient => this.GradientSource.linear;

        /// <summary>The path a non-linear gradient follows (circle, rect or shape).</summary>
        public GradientPathType GradientPath => this.GradientSource.pathType;

        /// <summary>How transparent the fill is (its colour's transparency), 0 to 1.</summary>
        public double Transparency
        {
            get { return this.color.Transparency; }
            set { this.color.Transparency = value; }
        }

        /// <summary>The picture of a picture or texture fill (made on first use, under the parent fill's picture).</summary>
        public PictureFormat ag
        {
            get
            {
                if (this.picture == null)
                {
                    PictureFormatKind kind = this.type == FillType.Textured ? PictureFormatKind.TextureFill : PictureFormatKind.PictureFill;
                    this.picture = new PictureFormat(kind, this.Parent != null ? this.Parent.ag : null);
                    if (this.owner != null)
                    {
                        this.picture.Shape = this.owner;
                    }
                }
                return this.picture;
            }
        }

        public PictureFormat Picture => this.ag;

        public TextureAlignment TextureAlignment => this.TextureSource.textureAlignment;

        public double TextureHorizontalScale => this.TextureSource.textureHorizontalScale;

        public double TextureVerticalScale => this.TextureSource.textureVerticalScale;

        /// <summary>The horizontal offset of the tiles, in points.</summary>
        public double TextureOffsetX => this.TextureSource.textureOffsetX;

        /// <summary>The vertical offset of the tiles, in points.</summary>
        public double TextureOffsetY => this.TextureSource.textureOffsetY;

        private ExtendedFillFormat TextureSource
        {
            get
            {
                ExtendedFillFormat f = this;
                while (!f.IsFlagSet(FillProperty.Texture) && f.Parent != null)
                {
                    f = f.Parent;
                }
                return f;
            }
        }

        public void Solid()
        {
            this.Type = FillType.Solid;
            if (this.color.ColorType == SolidColorType.None)
            {
                this.color.ColorType = SolidColorType.Automatic;
            }
        }

        /// <summary>Whether anything was set or loaded on the fill or its colours (on its parents too when asked).</summary>
        public bool IsSet(bool inclParent)
        {
            return this.HasChanges(inclParent) || this.color.IsSet(false) || this.patternColor.IsSet(false)
                || (this.picture != null && this.picture.HasChanges(false));
        }

        /// <summary>Loads a solid fill.</summary>
        public void LoadFromModel(ColorReference model, ICultureProvider context)
        {
            this.Load(model, context);
        }

        /// <summary>Loads a group fill: the shape takes its group's fill.</summary>
        public void LoadFromModel(GroupFill model, ICultureProvider context)
        {
            this.Load(model, context);
        }

        /// <summary>Loads a pattern fill: its pattern and its fore and back colours.</summary>
        public void LoadFromModel(GradientFillModel model, ICultureProvider context)
        {
            this.Load(model, context);
        }

        /// <summary>Loads a gradient fill: its stops (positions and colours), and its angle or its path.</summary>
        public void LoadFromModel(GradientFillProperties model, ICultureProvider context)
        {
            if (model == null)
            {
                return;
            }
            this.gradientModel = model;
            this.stops = new GradientStopCollection();
            LoadStops(this.stops, model.a, this.host);
            this.linear = model.c == null;
            this.pathType = model.c != null ? model.c.e : GradientPathType.rect;
            this.gradientAngle = model.b != null ? model.b.e / 60000d : 0d;
            this.gradientStyle = this.linear ? StyleOfAngle(this.gradientAngle) : GradientStyle.FromCenter;
            this.colorMode = this.stops.Count > 2 ? GradientColorMode.PresetColors : GradientColorMode.TwoColors;
            this.type = FillType.Gradient;
            this.Dirty(FillProperty.Gradient | FillProperty.Type);
        }

        /// <summary>The stops of a gradient list at their positions (thousandths of a percent), each in its colour.</summary>
        internal static void LoadStops(GradientStopCollection stops, GradientStopList list, object host)
        {
            if (list == null)
            {
                return;
            }
            foreach (GradientStopModel model in list.c)
            {
                if (model == null)
                {
                    continue;
                }
                GradientStop stop = stops.Insert(host, model.a != null ? model.a.b / 100000d : 0d);
                stop.Fill.LoadChoice(model);
            }
        }

        /// <summary>
        /// A gradient fill of the stops (their positions and colours), with the direction, path,
        /// tile box, flip and rotation of the template when one is given (else a linear gradient at
        /// the angle).
        /// </summary>
        internal static GradientFillProperties BuildGradient(IGradientStops stops, GradientFillProperties template, bool linear, double angle, GradientPathType pathType, ICultureProvider context, bool clone)
        {
            GradientFillProperties model = new GradientFillProperties();
            if (template != null)
            {
                model.d = template.d;
                model.e = template.e;
                model.g = template.g;
            }
            model.a = new GradientStopList();
            foreach (IGradientStop item in stops)
            {
                GradientStop stop = item as GradientStop;
                if (stop == null)
                {
                    continue;
                }
                ColorChoice choice = stop.Fill.BuildChoice(context, clone);
                model.a.c.Add(new GradientStopModel
                {
                    a = new PercentageValue { b = (int)Math.Round(stop.Position * 100000d) },
                    afp = choice.afp,
                    afq = choice.afq,
                    afr = choice.afr,
                    afs = choice.afs,
                    aft = choice.aft,
                    afu = choice.afu,
                });
            }
            if (linear)
            {
                model.b = new LinearGradient { e = (int)Math.Round(angle * 60000d), g = template != null && template.b != null && template.b.g };
            }
            else
            {
                model.c = new GradientPath { e = pathType, d = template != null && template.c != null ? template.c.d : null };
            }
            return model;
        }

        /// <summary>Loads a picture fill; a tiled one is a texture.</summary>
        public void LoadFromModel(BlipFill model, ICultureProvider context)
        {
            this.Load(model, context);
        }

        /// <summary>
        /// Lays a fill of the theme's format scheme on the fill (a style reference takes the fill its
        /// fillRef names): its kind and settings. Where phColor is set, the style's placeholder
        /// colour (phClr) is the fill's own colour (the fillRef's), with the style's changes.
        /// </summary>
        internal void ApplyFillStyle(ShapeFillBase style, ICultureProvider context, bool phColor)
        {
            ColorReference solid = style as ColorReference;
            GradientFillProperties gradient = style as GradientFillProperties;
            if (solid != null && phColor && ColorFill.IsPlaceholder(solid.aft))
            {
                this.color.ApplyChanges(solid.aft);
                this.Type = FillType.Solid;
            }
            else if (gradient != null && phColor)
            {
                ColorEntry own = this.color.Model;
                this.LoadFromModel(gradient, context);
                this.stops = new GradientStopCollection();
                foreach (GradientStopModel model in gradient.a != null ? gradient.a.c : new List<GradientStopModel>(0))
                {
                    if (model == null)
                    {
                        continue;
                    }
                    GradientStop stop = this.stops.Insert(this.host, model.a != null ? model.a.b / 100000d : 0d);
                    if (ColorFill.IsPlaceholder(model.aft))
                    {
                        stop.Fill.Model = own;
                        stop.Fill.ApplyChanges(model.aft);
                    }
                    else
                    {
                        stop.Fill.LoadChoice(model);
                    }
                }
            }
            else if (gradient != null)
            {
                this.LoadFromModel(gradient, context);
            }
            else if (style != null)
            {
                this.Load(style, context);
            }
        }

        private void Load(ShapeFillBase model, ICultureProvider context)
        {
            if (model is AxisLineFormat)
            {
                this.color.ColorType = SolidColorType.None;
                this.Type = FillType.Solid;
            }
            else if (model is ColorReference)
            {
                this.color.LoadFromFill(model, context);
                this.Type = FillType.Solid;
            }
            else if (model is GroupFill)
            {
                this.Type = FillType.Group;
            }
            else if (model is GradientFillModel)
            {
                GradientFillModel patternFill = (GradientFillModel)model;
                this.pattern = ToPatternType(patternFill.c);
                this.color.LoadChoice(patternFill.a);
                this.patternColor.LoadChoice(patternFill.b);
                this.type = FillType.Patterned;
                this.Dirty(FillProperty.Pattern | FillProperty.Type);
            }
            else if (model is BlipFill)
            {
                BlipFill blip = (BlipFill)model;
                this.type = blip.c != null ? FillType.Textured : FillType.Picture;
                this.Dirty(FillProperty.Type);
                this.ag.ApplyFromModel(blip, context);
                if (blip.c != null)
                {
                    this.LoadTile(blip.c);
                }
            }
        }

        private void LoadTile(TileFill tile)
        {
            this.textureOffsetX = FontMetrics.EmuToPoints(tile.m);
            this.textureOffsetY = FontMetrics.EmuToPoints(tile.o);
            this.textureHorizontalScale = tile.q != null ? tile.q.b / 100000d : 1d;
            this.textureVerticalScale = tile.s != null ? tile.s.b / 100000d : 1d;
            this.textureAlignment = (TextureAlignment)(int)tile.w;
            this.Dirty(FillProperty.Texture);
        }

        /// <summary>
        /// The fill to write into a shape's properties: a no-fill, a solid, pattern, gradient or
        /// picture fill, or the group's fill.
        /// </summary>
        public ShapeFillBase ToModel(ICultureProvider context, bool clone)
        {
            switch (this.Type)
            {
                case FillType.Group:
                    return new GroupFill();
                case FillType.Patterned:
                    return new GradientFillModel
                    {
                        a = this.color.BuildChoice(context, clone),
                        b = this.patternColor.BuildChoice(context, clone),
                        c = ToPresetPattern(this.Pattern),
                    };
                case FillType.Gradient:
                    ExtendedFillFormat g = this.GradientSource;
                    return BuildGradient(this.GradientStops, g.gradientModel, g.linear, g.gradientAngle, g.pathType, context, clone);
                case FillType.Picture:
                case FillType.Textured:
                    BlipFill blip = this.ag.BuildModel(context, clone);
                    if (this.Type == FillType.Textured && blip != null)
                    {
                        ExtendedFillFormat f = this.TextureSource;
                        blip.c = new TileFill
                        {
                            m = FontMetrics.PointsToEmu(f.textureOffsetX),
                            o = FontMetrics.PointsToEmu(f.textureOffsetY),
                            q = new PercentageValue { b = (int)Math.Round(f.textureHorizontalScale * 100000d) },
                            s = new PercentageValue { b = (int)Math.Round(f.textureVerticalScale * 100000d) },
                            w = (RectAlignment)(int)f.textureAlignment,
                        };
                    }
                    return blip;
                default:
                    return this.color.BuildModel(context, clone);
            }
        }

        /// <summary>Loads the style matrix's fill colour (a:fillRef's colour): a solid fill in it.</summary>
        public void LoadStyleColor(ColorEntry model, ICultureProvider context)
        {
            this.color.LoadFromModel(model, context);
            if (!this.IsFlagSet(FillProperty.Type))
            {
                this.Type = FillType.Solid;
            }
        }

        /// <summary>The fill's colour as the style matrix's colour.</summary>
        public ColorEntry ToStyleColor(ICultureProvider context, bool clone)
        {
            return this.color.ToModel(context, clone);
        }

        private static GradientStyle StyleOfAngle(double degree)
        {
            double a = ((degree % 360d) + 360d) % 360d;
            if (a == 90d || a == 270d)
            {
                return GradientStyle.Vertical;
            }
            if (a == 45d || a == 225d)
            {
                return GradientStyle.DiagonalDown;
            }
            if (a == 135d || a == 315d)
            {
                return GradientStyle.DiagonalUp;
            }
            return GradientStyle.Horizontal;
        }

        private static readonly PatternType[] Patterns =
        {
            PatternType.Percent5, PatternType.Percent10, PatternType.Percent20, PatternType.Percent25, PatternType.Percent30,
            PatternType.Percent40, PatternType.Percent50, PatternType.Percent60, PatternType.Percent70, PatternType.Percent75,
            PatternType.Percent80, PatternType.Percent90, PatternType.Horizontal, PatternType.Vertical, PatternType.LightHorizontal,
            PatternType.LightVertical, PatternType.DarkHorizontal, PatternType.DarkVertical, PatternType.NarrowHorizontal,
            PatternType.NarrowVertical, PatternType.DashedHorizontal, PatternType.DashedVertical, PatternType.Cross,
            PatternType.DownwardDiagonal, PatternType.UpwardDiagonal, PatternType.LightDownwardDiagonal,
            PatternType.LightUpwardDiagonal, PatternType.DarkDownwardDiagonal, PatternType.DarkUpwardDiagonal,
            PatternType.WideDownwardDiagonal, PatternType.WideUpwardDiagonal, PatternType.DashedDownwardDiagonal,
            PatternType.DashedUpwardDiagonal, PatternType.DiagonalCross, PatternType.SmallCheckerBoard,
            PatternType.LargeCheckerBoard, PatternType.SmallGrid, PatternType.LargeGrid, PatternType.DottedGrid,
            PatternType.SmallConfetti, PatternType.LargeConfetti, PatternType.HorizontalBrick, PatternType.DiagonalBrick,
            PatternType.SolidDiamond, PatternType.OutlinedDiamond, PatternType.DottedDiamond, PatternType.Plaid,
            PatternType.Sphere, PatternType.Weave, PatternType.Divot, PatternType.Shingle, PatternType.Wave,
            PatternType.Trellis, PatternType.ZigZag,
        };

        /// <summary>The pattern of a DrawingML preset pattern (the two lists run in the same order).</summary>
        internal static PatternType ToPatternType(PresetGeometry preset)
        {
            int i = (int)preset;
            return i >= 0 && i < Patterns.Length ? Patterns[i] : PatternType.Percent5;
        }

        /// <summary>The DrawingML preset pattern of a pattern.</summary>
        internal static PresetGeometry ToPresetPattern(PatternType pattern)
        {
            int i = Array.IndexOf(Patterns, pattern);
            return i < 0 ? PresetGeometry.pct5 : (PresetGeometry)i;
        }
    }
}
