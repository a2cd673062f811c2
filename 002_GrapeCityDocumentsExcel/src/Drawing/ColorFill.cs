// The view model and the shape collection name the drawing colour ShapeColor (Chart2's floor line,
// the style reference's fill and line colours around a batch of changes): it is ColorFill.
global using ShapeColor = GrapeCity.Documents.Excel.Drawing.ColorFill;
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The settings a drawing colour keeps, one bit each (the change flags of a ColorFill).</summary>
    [Flags]
    internal enum ColorFillProperty : ulong
    {
        None = 0,
        ColorType = 1,
        RGB = 2,
        ThemeColor = 4,
        TintAndShade = 8,
        Brightness = 16,
        Transparency = 32,
    }

    /// <summary>
    /// The colour of a shape's or chart element's fill, line or text (IColorFormat): how it is given
    /// (none, automatic, RGB or a theme colour), its tint or shade and its brightness. What it does
    /// not set itself it takes from its parent colour (Parent: the group's, or the style reference's);
    /// an automatic or unset colour is drawn in the default colour its owner gives (DefaultColorSource, e.g. a
    /// series' accent). It loads from and saves to the DrawingML colour choice (LoadFromModel/ToModel) and the
    /// solid fill of a shape's properties (LoadFromFill/BuildModel); IsSet tells whether anything was set.
    /// </summary>
    internal class ColorFill : FlagNode<ColorFillProperty>, IColorFormat, IModelHolder<ShapeFillBase>
    {
        private readonly object host;

        private SolidColorType colorType;

        private ColorValue rgb;

        private ThemeColor themeColor = ThemeColor.None;

        private double tintAndShade;

        private double brightness;

        private double transparency;

        /// <summary>The colour drawn when this one is automatic or unset (the owner's default).</summary>
        public Func<ColorFill> DefaultColorSource;

        /// <summary>Set on the line colour of a 3-D line series: the line is drawn in its series colour.</summary>
        public bool UseSeriesColor;

        /// <summary>A colour of a shape, chart or sheet (host), under a parent colour it inherits from (or null).</summary>
        public ColorFill(object host, ColorFill parent)
            : base(parent)
        {
            this.host = host;
        }

        /// <summary>The shape, chart or sheet the colour belongs to.</summary>
        public object Host => this.host;

        /// <summary>The parent colour (the group's or the style's), or null.</summary>
        public ColorFill Parent
        {
            get { return base.Parent as ColorFill; }
            set { base.Parent = value; }
        }

        public SolidColorType ColorType
        {
            get
            {
                if (!this.IsFlagSet(ColorFillProperty.ColorType) && this.Parent != null)
                {
                    return this.Parent.ColorType;
                }
                return this.colorType;
            }
            set
            {
                this.colorType = value;
                this.Changed(ColorFillProperty.ColorType);
            }
        }

        /// <summary>The colour as drawn: the RGB or theme colour with its tint, shade and brightness, or the default colour.</summary>
        public System.Drawing.Color RGB
        {
            get { return (System.Drawing.Color)this.Resolve(); }
            set { this.RgbValue = (ColorValue)value; }
        }

        /// <summary>The RGB value given (not resolved); setting it makes the colour an RGB colour.</summary>
        public ColorValue RgbValue
        {
            get
            {
                if (!this.IsFlagSet(ColorFillProperty.RGB) && this.Parent != null)
                {
                    return this.Parent.RgbValue;
                }
                return this.rgb;
            }
            set
            {
                this.rgb = value;
                this.colorType = SolidColorType.RGB;
                this.Changed(ColorFillProperty.RGB | ColorFillProperty.ColorType);
            }
        }

        public ThemeColor ObjectThemeColor
        {
            get
            {
                if (!this.IsFlagSet(ColorFillProperty.ThemeColor) && this.Parent != null)
                {
                    return this.Parent.ObjectThemeColor;
                }
                return this.themeColor;
            }
            set
            {
                this.themeColor = value;
                this.colorType = SolidColorType.Theme;
                this.Changed(ColorFillProperty.ThemeColor | ColorFillProperty.ColorType);
            }
        }

        /// <summary>Lighter (above 0, up to 1) or darker (below 0, down to -1).</summary>
        public double TintAndShade
        {
            get
            {
                if (!this.IsFlagSet(ColorFillProperty.TintAndShade) && this.Parent != null)
                {
                    return this.Parent.TintAndShade;
                }
                return this.tintAndShade;
            }
            set
            {
                this.tintAndShade = Clamp(value, -1d, 1d);
                this.Changed(ColorFillProperty.TintAndShade);
            }
        }

        /// <summary>The luminance change (lumMod/lumOff): above 0 towards white, below 0 towards black.</summary>
        public double Brightness
        {
            get
            {
                if (!this.IsFlagSet(ColorFillProperty.Brightness) && this.Parent != null)
                {
                    return this.Parent.Brightness;
                }
                return this.brightness;
            }
            set
            {
                this.brightness = Clamp(value, -1d, 1d);
                this.Changed(ColorFillProperty.Brightness);
            }
        }

        /// <summary>How transparent the colour is (the alpha it is written with), 0 opaque to 1 clear.</summary>
        public double Transparency
        {
            get
            {
                if (!this.IsFlagSet(ColorFillProperty.Transparency) && this.Parent != null)
                {
                    return this.Parent.Transparency;
                }
                return this.transparency;
            }
            set
            {
                this.transparency = Math.Max(0d, Math.Min(1d, value));
                this.Changed(ColorFillProperty.Transparency);
            }
        }

        /// <summary>
        /// The colour as a DrawingML colour choice (what ToModel writes); setting it loads one. A line's
        /// colour is copied to a fill this way.
        /// </summary>
        public ColorEntry Model
        {
            get { return this.ToModel(null, true); }
            set { this.LoadFromModel(value, null); }
        }

        /// <summary>Whether the colour was set or loaded (on itself, or on its parents too).</summary>
        public bool IsSet(bool inclParent)
        {
            return this.HasChanges(inclParent);
        }

        /// <summary>Forgets what was set on this colour, so that it is inherited again (or unset).</summary>
        public void Reset()
        {
            this.colorType = SolidColorType.None;
            this.rgb = ColorValue.Empty;
            this.themeColor = ThemeColor.None;
            this.tintAndShade = 0d;
            this.brightness = 0d;
            this.transparency = 0d;
            ColorFillProperty all = ColorFillProperty.ColorType | ColorFillProperty.RGB | ColorFillProperty.ThemeColor
                | ColorFillProperty.TintAndShade | ColorFillProperty.Brightness | ColorFillProperty.Transparency;
            this.SetFlag(all, false);
        }

        /// <summary>Lightens the colour by a DrawingML tint (the share of the colour kept, 0 to 100000).</summary>
        public void ApplyTint(int tint)
        {
            this.TintAndShade = 1d - Clamp(tint / 100000d, 0d, 1d);
        }

        /// <summary>Darkens the colour by a DrawingML shade (the share of the colour kept, 0 to 100000).</summary>
        public void ApplyShade(int shade)
        {
            this.TintAndShade = -(1d - Clamp(shade / 100000d, 0d, 1d));
        }

        /// <summary>
        /// The brightness that a luminance modulation and offset give (the last of each list): an
        /// offset lightens by itself (lumOff 40000 = 0.4), a modulation alone darkens (lumMod 75000 = -0.25).
        /// </summary>
        public double GetBrightness(List<PercentageTransform> lumMod, List<PercentageTransform> lumOff)
        {
            PercentageTransform mod = lumMod != null && lumMod.Count > 0 ? lumMod[lumMod.Count - 1] : null;
            PercentageTransform off = lumOff != null && lumOff.Count > 0 ? lumOff[lumOff.Count - 1] : null;
            if (off != null && off.b != 0)
            {
                return Clamp(off.b / 100000d, -1d, 1d);
            }
            if (mod != null)
            {
                return Clamp(mod.b / 100000d - 1d, -1d, 1d);
            }
            return 0d;
        }

        /// <summary>
        /// Starts a batch of changes that the child colours do not follow: a colour set on a shape
        /// stays when its style reference's colour changes under it.
        /// </summary>
        public void BeginUpdate()
        {
            this.BeginSuspend();
        }

        /// <summary>Ends a batch of changes begun with BeginUpdate.</summary>
        public void EndUpdate()
        {
            if (this.IsSuspended)
            {
                this.EndSuspend();
            }
        }

        private void Changed(ColorFillProperty props)
        {
            this.SetFlag(props, true);
        }

        /// <summary>The colour to draw: RGB or theme colour with tint, shade and brightness; the default colour when automatic or unset.</summary>
        internal ColorValue Resolve()
        {
            ColorValue color;
            switch (this.ColorType)
            {
                case SolidColorType.RGB:
                    color = this.RgbValue;
                    break;
                case SolidColorType.Theme:
                    color = ResolveThemeColor(this.host, this.ObjectThemeColor);
                    break;
                default:
                    ColorFill fallback = this.DefaultColor();
                    if (fallback != null)
                    {
                        return fallback.Resolve();
                    }
                    return this.ColorType == SolidColorType.Automatic ? ColorValue.Black : ColorValue.Empty;
            }
            if (color.IsEmpty)
            {
                return color;
            }
            color = ApplyBrightness(color.ApplyTint(this.TintAndShade), this.Brightness);
            if (this.Transparency > 0d)
            {
                color = ColorValue.FromArgb((int)Math.Round(color.A * (1d - this.Transparency)), color.R, color.G, color.B);
            }
            return color;
        }

        private ColorFill DefaultColor()
        {
            for (ColorFill c = this; c != null; c = c.Parent)
            {
                if (c.DefaultColorSource != null)
                {
                    ColorFill made = c.DefaultColorSource();
                    return made != this ? made : null;
                }
            }
            return null;
        }

        /// <summary>A theme colour as the host's theme gives it (the Office theme without a host).</summary>
        internal static ColorValue ResolveThemeColor(object host, ThemeColor theme)
        {
            if (theme == ThemeColor.None)
            {
                return ColorValue.Empty;
            }
            ThemeColor2 key = new ThemeColor2 { Kind = ColorKind.Theme, Value = (int)theme };
            IDrawingHost sheet = host as IDrawingHost ?? (host as Shape2)?.Worksheet;
            if (sheet != null)
            {
                ColorValue color = sheet.GetThemeColor(key);
                if (!color.IsEmpty)
                {
                    return color;
                }
            }
            return BuiltinThemes.Get(ThemeName.OfficeTheme).ClrScheme[theme];
        }

        /// <summary>Moves the luminance towards white (brightness above 0) or black (below 0), as lumMod/lumOff do.</summary>
        internal static ColorValue ApplyBrightness(ColorValue color, double brightness)
        {
            if (brightness == 0d || color.IsEmpty)
            {
                return color;
            }
            double r = color.R / 255d, g = color.G / 255d, b = color.B / 255d;
            double hi = Math.Max(r, Math.Max(g, b)), lo = Math.Min(r, Math.Min(g, b));
            double l = (hi + lo) / 2d, h = 0d, s = 0d;
            if (hi != lo)
            {
                double d = hi - lo;
                s = l > 0.5d ? d / (2d - hi - lo) : d / (hi + lo);
                h = hi == r ? (g - b) / d + (g < b ? 6d : 0d) : hi == g ? (b - r) / d + 2d : (r - g) / d + 4d;
                h /= 6d;
            }
            l = brightness > 0d ? l * (1d - brightness) + brightness : l * (1d + brightness);
            l = Clamp(l, 0d, 1d);
            if (s == 0d)
            {
                int grey = (int)Math.Round(l * 255d);
                return ColorValue.FromArgb(color.A, grey, grey, grey);
            }
            double q = l < 0.5d ? l * (1d + s) : l + s - l * s;
            double p2 = 2d * l - q;
            return ColorValue.FromArgb(color.A, Channel(p2, q, h + 1d / 3d), Channel(p2, q, h), Channel(p2, q, h - 1d / 3d));
        }

        private static int Channel(double p, double q, double t)
        {
            if (t < 0d) t += 1d;
            if (t > 1d) t -= 1d;
            double v = t < 1d / 6d ? p + (q - p) * 6d * t : t < 0.5d ? q : t < 2d / 3d ? p + (q - p) * (2d / 3d - t) * 6d : p;
            return (int)Math.Round(Clamp(v, 0d, 1d) * 255d);
        }

        private static double Clamp(double v, double lo, double hi)
        {
            return v < lo ? lo : (v > hi ? hi : v);
        }

        /// <summary>Loads a DrawingML colour choice (a style reference's, a font's): its colour and its changes.</summary>
        public void LoadFromModel(ColorEntry model, ICultureProvider context)
        {
            if (model == null)
            {
                return;
            }
            this.Load(model.afk, model.afl, model.afm, model.afn, model.afo);
        }

        /// <summary>The colour as a DrawingML colour choice: an sRGB or scheme colour with its changes, or none.</summary>
        public ColorEntry ToModel(ICultureProvider context, bool clone)
        {
            ColorEntry entry = new ColorEntry();
            switch (this.ColorType)
            {
                case SolidColorType.RGB:
                    entry.afl = this.BuildRgb();
                    break;
                case SolidColorType.Theme:
                    entry.afo = this.BuildScheme();
                    break;
                case SolidColorType.Automatic:
                    ColorFill fallback = this.DefaultColor();
                    if (fallback != null && fallback.ColorType != SolidColorType.Automatic)
                    {
                        return fallback.ToModel(context, clone);
                    }
                    break;
            }
            return entry;
        }

        /// <summary>Loads the solid fill (or the no-fill) of a shape's properties.</summary>
        public void LoadFromFill(ShapeFillBase model, ICultureProvider context)
        {
            if (model is AxisLineFormat)
            {
                this.ColorType = SolidColorType.None;
                return;
            }
            ColorReference solid = model as ColorReference;
            if (solid != null)
            {
                this.Load(solid.afp, solid.afq, solid.afr, solid.afs, solid.aft);
            }
        }

        /// <summary>The colour as a shape's solid fill, or a no-fill when there is no colour.</summary>
        public ShapeFillBase BuildModel(DrawingContext2 context, bool reuse = true)
        {
            if (this.ColorType == SolidColorType.None)
            {
                return new AxisLineFormat();
            }
            ColorEntry entry = this.ToModel(context, reuse);
            if (entry.afl == null && entry.afo == null)
            {
                return new AxisLineFormat();
            }
            return new ColorReference { afq = entry.afl, aft = entry.afo };
        }

        /// <summary>Loads a colour choice of a pattern fill (its fore or back colour).</summary>
        public void LoadChoice(ColorChoice choice)
        {
            if (choice != null)
            {
                this.Load(choice.afp, choice.afq, choice.afr, choice.afs, choice.aft);
            }
        }

        /// <summary>The colour as a colour choice of a pattern fill.</summary>
        public ColorChoice BuildChoice(ICultureProvider context, bool clone)
        {
            ColorEntry entry = this.ToModel(context, clone);
            return new ColorChoice { afp = entry.afk, afq = entry.afl, afr = entry.afm, afs = entry.afn, aft = entry.afo };
        }

        private void Load(RgbColor scRgb, ExtendedColor sRgb, HslColor hsl, SystemColor system, PresetColor scheme)
        {
            ColorTransformLists changes = null;
            if (scheme != null)
            {
                this.ObjectThemeColor = AnchorHelper.ToThemeColor(scheme.bf);
                changes = scheme;
            }
            else if (sRgb != null)
            {
                byte[] hex = sRgb.ValHex;
                this.RgbValue = hex != null && hex.Length >= 3 ? ColorValue.FromRgb(hex[0], hex[1], hex[2]) : ColorValue.Black;
                changes = sRgb;
            }
            else if (scRgb != null)
            {
                this.RgbValue = ColorValue.FromRgb(Percent(scRgb.R), Percent(scRgb.G), Percent(scRgb.B));
                changes = scRgb;
            }
            else if (system != null)
            {
                byte[] last = system.LastClr;
                this.RgbValue = last != null && last.Length >= 3 ? ColorValue.FromRgb(last[0], last[1], last[2]) : ColorValue.Black;
                changes = system;
            }
            else if (hsl != null)
            {
                double sat = hsl.Saturation != null ? hsl.Saturation.b / 100000d : 0d;
                double lum = hsl.Luminance != null ? hsl.Luminance.b / 100000d : 0d;
                this.RgbValue = HslToRgb(hsl.Hue / 21600000d, sat, lum);
                changes = hsl;
            }
            else
            {
                this.ColorType = SolidColorType.None;
                return;
            }
            this.ApplyChanges(changes);
        }

        /// <summary>Whether a scheme colour is the placeholder of a theme style (phClr), which the style reference's colour stands for.</summary>
        internal static bool IsPlaceholder(PresetColor scheme)
        {
            return scheme != null && scheme.bf == PresetColorName.phClr;
        }

        /// <summary>Takes a colour's tint or shade, its luminance change and its alpha onto the colour as it is.</summary>
        internal void ApplyChanges(ColorTransformLists changes)
        {
            if (changes.TintSequence.Count > 0 && changes.TintSequence[0].b != null)
            {
                this.ApplyTint(changes.TintSequence[0].b.b);
            }
            else if (changes.ShadeSequence.Count > 0 && changes.ShadeSequence[0].b != null)
            {
                this.ApplyShade(changes.ShadeSequence[0].b.b);
            }
            if (changes.LumModSequence.Count > 0 || changes.LumOffSequence.Count > 0)
            {
                this.Brightness = this.GetBrightness(changes.LumModSequence, changes.LumOffSequence);
            }
            if (changes.AlphaSequence.Count > 0 && changes.AlphaSequence[0].b != null)
            {
                this.Transparency = 1d - changes.AlphaSequence[0].b.b / 100000d;
            }
        }

        private static int Percent(PercentageValue value)
        {
            return value == null ? 0 : (int)Math.Round(Clamp(value.b / 100000d, 0d, 1d) * 255d);
        }

        private static ColorValue HslToRgb(double h, double s, double l)
        {
            if (s == 0d)
            {
                int grey = (int)Math.Round(Clamp(l, 0d, 1d) * 255d);
                return ColorValue.FromRgb(grey, grey, grey);
            }
            double q = l < 0.5d ? l * (1d + s) : l + s - l * s;
            double p2 = 2d * l - q;
            return ColorValue.FromRgb(Channel(p2, q, h + 1d / 3d), Channel(p2, q, h), Channel(p2, q, h - 1d / 3d));
        }

        private ExtendedColor BuildRgb()
        {
            ColorValue color = this.RgbValue;
            ExtendedColor model = new ExtendedColor { ValHex = new byte[] { color.R, color.G, color.B } };
            this.WriteChanges(model);
            return model;
        }

        private PresetColor BuildScheme()
        {
            PresetColor model = new PresetColor { bf = ToSchemeName(this.ObjectThemeColor) };
            this.WriteChanges(model);
            return model;
        }

        /// <summary>Writes the tint or shade, the brightness and the alpha as the colour's changes.</summary>
        private void WriteChanges(ColorTransformLists model)
        {
            double tint = this.TintAndShade;
            if (tint > 0d)
            {
                model.TintSequence.Add(new FactorTransform { b = new PercentageValue { b = (int)Math.Round((1d - tint) * 100000d) } });
            }
            else if (tint < 0d)
            {
                model.ShadeSequence.Add(new FactorTransform { b = new PercentageValue { b = (int)Math.Round((1d + tint) * 100000d) } });
            }
            double bright = this.Brightness;
            if (bright > 0d)
            {
                model.LumModSequence.Add(new PercentageTransform { b = (int)Math.Round((1d - bright) * 100000d) });
                model.LumOffSequence.Add(new PercentageTransform { b = (int)Math.Round(bright * 100000d) });
            }
            else if (bright < 0d)
            {
                model.LumModSequence.Add(new PercentageTransform { b = (int)Math.Round((1d + bright) * 100000d) });
            }
            if (this.Transparency > 0d)
            {
                model.AlphaSequence.Add(new FactorTransform { b = new PercentageValue { b = (int)Math.Round((1d - this.Transparency) * 100000d) } });
            }
        }

        /// <summary>The scheme colour name of a theme colour (text and background names for the dark and light ones).</summary>
        internal static PresetColorName ToSchemeName(ThemeColor theme)
        {
            switch (theme)
            {
                case ThemeColor.Light1: return PresetColorName.bg1;
                case ThemeColor.Dark1: return PresetColorName.tx1;
                case ThemeColor.Light2: return PresetColorName.bg2;
                case ThemeColor.Dark2: return PresetColorName.tx2;
                case ThemeColor.Accent1: return PresetColorName.accent1;
                case ThemeColor.Accent2: return PresetColorName.accent2;
                case ThemeColor.Accent3: return PresetColorName.accent3;
                case ThemeColor.Accent4: return PresetColorName.accent4;
                case ThemeColor.Accent5: return PresetColorName.accent5;
                case ThemeColor.Accent6: return PresetColorName.accent6;
                case ThemeColor.Hyperlink: return PresetColorName.hlink;
                case ThemeColor.FollowedHyperlink: return PresetColorName.folHlink;
                default: return PresetColorName.tx1;
            }
        }
    }
}
