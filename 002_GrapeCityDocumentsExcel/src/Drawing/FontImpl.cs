using System;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The settings a shape font keeps, one bit each (the change flags of a FontImpl).</summary>
    [Flags]
    internal enum FontProperty : ulong
    {
        None = 0,
        Name = 1,
        Size = 2,
        Bold = 4,
        Italic = 8,
        Strikethrough = 16,
        Underline = 32,
        ThemeFont = 64,
        Script = 128,
    }

    /// <summary>
    /// The font of a shape's or chart element's text (IFontFormat): name or theme font, size,
    /// bold, italic, strikethrough, underline and colour. What it does not set itself it takes from
    /// its parent font (Parent, set with SetParent: a paragraph's for a run, the frame's for a paragraph), then
    /// from the shape's style font (DefaultFont). It reads and writes the run properties as a
    /// cell font (ApplyModel/BuildModel) and the style matrix's font colour (LoadStyleColor/ToStyleColor).
    /// </summary>
    internal class FontImpl : FlagNode<FontProperty>, IFontFormat, FormatConverter<FontInfo2>
    {
        private const double DefaultSize = 11d;

        private readonly object host;

        private readonly ColorFill color;

        private string name;

        private double size = DefaultSize;

        private bool bold;

        private bool italic;

        private bool strikethrough;

        private TextUnderlineType underline;

        private ThemeFont themeFont;

        private ScriptPosition script;

        private FontImpl defaultFont;

        /// <summary>A font of a shape, chart or sheet (host) under the font it inherits from (parent), loaded from a model when one is given.</summary>
        public FontImpl(object host, FontImpl parent, FontInfo2 model)
            : base(parent)
        {
            this.host = host;
            this.color = new ColorFill(host, parent != null ? parent.color : null);
            if (model != null)
            {
                this.ApplyModel(model, null);
            }
        }

        /// <summary>The parent font, or null.</summary>
        public FontImpl Parent
        {
            get { return base.Parent as FontImpl; }
            set { base.Parent = value; }
        }

        /// <summary>Puts the font under another parent font (null detaches it from its parent).</summary>
        public void SetParent(FontImpl parent)
        {
            this.Parent = parent;
        }

        protected override void OnParentChanged(IChildNode<FontProperty> value)
        {
            this.color.Parent = value is FontImpl parent ? parent.color : this.defaultFont?.color;
        }

        /// <summary>The shape's style font: what neither this font nor its parents set comes from it.</summary>
        public FontImpl DefaultFont
        {
            get { return this.defaultFont; }
            set
            {
                this.defaultFont = value;
                if (this.Parent == null)
                {
                    this.color.Parent = value != null ? value.color : null;
                }
            }
        }

        /// <summary>The font whose value of a setting counts: the nearest on the parent chain that sets it, else the style font's.</summary>
        private FontImpl Source(FontProperty prop)
        {
            for (FontImpl f = this; f != null; f = f.Parent)
            {
                if (f.IsFlagSet(prop))
                {
                    return f;
                }
            }
            for (FontImpl f = this; f != null; f = f.Parent)
            {
                if (f.defaultFont != null && f.defaultFont != f)
                {
                    return f.defaultFont.Source(prop);
                }
            }
            return this;
        }

        /// <summary>Whether a setting was given on this font itself (or on its parents, when asked).</summary>
        public bool IsPropertySet(FontProperty prop, bool inclParent)
        {
            return this.IsFlagSet(prop, inclParent);
        }

        /// <summary>The font name: the one set, or the theme's font when a theme font is chosen.</summary>
        public string Name
        {
            get
            {
                FontImpl f = this.Source(FontProperty.Name);
                if (f.name != null)
                {
                    return f.name;
                }
                ThemeFont theme = this.ThemeFont;
                IDrawingHost sheet = this.host as IDrawingHost ?? (this.host as Shape2)?.Worksheet;
                if (sheet != null)
                {
                    return sheet.GetThemeFontName(theme == ThemeFont.None ? ThemeFont.Minor : theme);
                }
                return theme == ThemeFont.Major ? "Calibri Light" : "Calibri";
            }
            set
            {
                this.name = value;
                this.Dirty(FontProperty.Name);
            }
        }

        public double Size
        {
            get { return this.Source(FontProperty.Size).size; }
            set
            {
                this.size = value;
                this.Dirty(FontProperty.Size);
            }
        }

        public bool Bold
        {
            get { return this.Source(FontProperty.Bold).bold; }
            set
            {
                this.bold = value;
                this.Dirty(FontProperty.Bold);
            }
        }

        public bool Italic
        {
            get { return this.Source(FontProperty.Italic).italic; }
            set
            {
                this.italic = value;
                this.Dirty(FontProperty.Italic);
            }
        }

        public bool Strikethrough
        {
            get { return this.Source(FontProperty.Strikethrough).strikethrough; }
            set
            {
                this.strikethrough = value;
                this.Dirty(FontProperty.Strikethrough);
            }
        }

        public TextUnderlineType Underline
        {
            get { return this.Source(FontProperty.Underline).underline; }
            set
            {
                this.underline = value;
                this.Dirty(FontProperty.Underline);
            }
        }

        /// <summary>The theme font (major or minor) the name follows, or none.</summary>
        public ThemeFont ThemeFont
        {
            get { return this.Source(FontProperty.ThemeFont).themeFont; }
            set
            {
                this.themeFont = value;
                this.Dirty(FontProperty.ThemeFont);
            }
        }

        /// <summary>Whether the text is set below the line, smaller.</summary>
        public bool Subscript
        {
            get { return this.Source(FontProperty.Script).script == ScriptPosition.Subscript; }
            set { this.SetScript(ScriptPosition.Subscript, value); }
        }

        /// <summary>Whether the text is set above the line, smaller.</summary>
        public bool Superscript
        {
            get { return this.Source(FontProperty.Script).script == ScriptPosition.Superscript; }
            set { this.SetScript(ScriptPosition.Superscript, value); }
        }

        private void SetScript(ScriptPosition position, bool on)
        {
            if (on)
            {
                this.script = position;
            }
            else if (this.script == position)
            {
                this.script = ScriptPosition.Baseline;
            }
            this.Dirty(FontProperty.Script);
        }

        public IColorFormat Color => this.color;

        /// <summary>The font's colour as the drawing colour it is.</summary>
        public ColorFill ColorFormat => this.color;

        /// <summary>Whether anything was set or loaded on the font or its colour (on its parents too when asked).</summary>
        public bool IsSet(bool inclParent)
        {
            return this.HasChanges(inclParent) || this.color.IsSet(false);
        }

        /// <summary>Loads the style matrix's font colour (a:fontRef's colour).</summary>
        public void LoadStyleColor(ColorEntry model, ICultureProvider context)
        {
            this.color.LoadFromModel(model, context);
        }

        /// <summary>The font's colour as the style matrix's colour.</summary>
        public ColorEntry ToStyleColor(ICultureProvider context, bool clone)
        {
            return this.color.ToModel(context, clone);
        }

        /// <summary>Takes the parts of a font that the font model says it applies.</summary>
        public void ApplyModel(FontInfo2 model, ICultureProvider context)
        {
            if (model == null)
            {
                return;
            }
            FontProperties parts = model.Flags;
            if ((parts & FontProperties.Name) != 0)
            {
                this.Name = model.Name;
            }
            if ((parts & FontProperties.Size) != 0)
            {
                this.Size = model.Size;
            }
            if ((parts & FontProperties.Bold) != 0)
            {
                this.Bold = model.Bold;
            }
            if ((parts & FontProperties.Italic) != 0)
            {
                this.Italic = model.Italic;
            }
            if ((parts & FontProperties.Strike) != 0)
            {
                this.Strikethrough = model.Strikethrough;
            }
            if ((parts & FontProperties.Underline) != 0)
            {
                this.Underline = model.Underline == UnderlineType.None ? TextUnderlineType.None
                    : (model.Underline == UnderlineType.Double || model.Underline == UnderlineType.DoubleAccounting ? TextUnderlineType.Double : TextUnderlineType.Single);
            }
            if ((parts & FontProperties.Scheme) != 0)
            {
                this.ThemeFont = model.Scheme;
            }
            if ((parts & FontProperties.VertAlign) != 0)
            {
                this.script = model.VerticalAlignment;
                this.Dirty(FontProperty.Script);
            }
            if ((parts & FontProperties.Color) != 0)
            {
                ThemeColor2 c = model.Color;
                if (c.Kind == ColorKind.Theme)
                {
                    this.color.ObjectThemeColor = (ThemeColor)c.Value;
                    this.color.TintAndShade = c.Tint;
                }
                else if (c.Kind == ColorKind.RGB)
                {
                    this.color.RgbValue = ColorValue.FromArgb(c.Value);
                }
                else if (c.Kind == ColorKind.Auto)
                {
                    this.color.ColorType = SolidColorType.Automatic;
                }
            }
        }

        /// <summary>The font as drawn (with what it inherits) as a cell font, every part applied.</summary>
        public FontInfo2 BuildModel(ICultureProvider context, bool reuse = true)
        {
            FontInfo2 model = new FontInfo2();
            model.Name = this.Name;
            model.Size = this.Size;
            model.Bold = this.Bold;
            model.Italic = this.Italic;
            model.Strikethrough = this.Strikethrough;
            model.Underline = this.Underline == TextUnderlineType.Double ? UnderlineType.Double
                : (this.Underline == TextUnderlineType.Single ? UnderlineType.Single : UnderlineType.None);
            model.Scheme = this.ThemeFont;
            model.VerticalAlignment = this.Source(FontProperty.Script).script;
            FontProperties parts = FontProperties.Name | FontProperties.Size | FontProperties.Bold | FontProperties.Italic
                | FontProperties.Strike | FontProperties.Underline | FontProperties.Scheme | FontProperties.VertAlign;
            ColorValue resolved = this.color.Resolve();
            if (!resolved.IsEmpty)
            {
                model.Color = new ThemeColor2 { Kind = ColorKind.RGB, Value = resolved.ToArgb() };
                parts |= FontProperties.Color;
            }
            model.Flags = parts;
            return model;
        }
    }
}
