/*
 * Exposes one rich-text run's font as an IFont that reads from a FontInfo2 it may share, and
 * switches to a per-run copy on the first real change. Each setter first compares the new value
 * with the current one and returns without effect when they match. Otherwise it calls
 * EnsureOwnCopy, which at most once swaps fontInfo for the nar of the run's a() result. Only then
 * does it write the field. Most setters also OR a FontProperties flag into ncr to record which
 * property was set; the colour setters do not.
 */
using System;
using System.Drawing;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the font for the character range.
    /// </summary>
    internal class CopyOnWriteFont : IFont
    {
        /// <summary>
        /// Replaced by EnsureOwnCopy, so any reference to it taken before the first change may not
        /// see later writes.
        /// </summary>
        private FontInfo2 fontInfo;

        private readonly Workbook workbook;

        private readonly IThemeColorSource themeSource;

        /// <summary>
        /// Used only by EnsureOwnCopy to produce the writable copy.
        /// </summary>
        private readonly RichTextRun run;

        /// <summary>
        /// True once fontInfo is writable for this run; the caller passes true when the supplied
        /// fontInfo already belongs to the run.
        /// </summary>
        private bool isOwnCopy;

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyOnWriteFont"/> class.
        /// </summary>
        /// <exclude/>
        public CopyOnWriteFont(RichTextRun run, Workbook workbook, FontInfo2 fontInfo, bool isOwnCopy)
        {
            this.fontInfo = fontInfo;
            this.workbook = workbook;
            // Captured once here and used by the ThemeFont setter to look up theme font names.
            this.themeSource = workbook.Model.Events.WorkbookTheme;
            this.run = run;
            this.isOwnCopy = isOwnCopy;
        }

        /// <summary>
        /// Must run before any write so that the write lands on the copied fontInfo. Later calls do
        /// nothing because isOwnCopy stays true.
        /// </summary>
        public void EnsureOwnCopy()
        {
            if (!isOwnCopy)
            {
                RichTextRun copy = run.a();
                this.fontInfo = copy.nar;
                isOwnCopy = true;
            }
        }

        /// <summary>
        /// Gets or sets whether this font has a bold weight.
        /// </summary>
        public bool Bold
        {
            get { return this.fontInfo.h; }
            set
            {
                if (fontInfo.h != value)
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.h = value;
                    fontInfo.ncr |= FontProperties.Bold;
                }
            }
        }

        /// <summary>
        /// Gets or sets font color.
        /// </summary>
        public Color Color
        {
            get
            {
                // Resolves the stored ThemeColor2 through the workbook, so theme and indexed
                // colours are also returned as a concrete Color.
                return (Color)workbook.GetModelStyle(this.fontInfo.ncs);
            }
            set
            {
                ThemeColor2 color = default(ThemeColor2);
                color.Kind = ColorKind.RGB;
                // Any previous theme kind or tint is replaced by a plain RGB entry.
                color.Value = ((ColorValue)value).fl;

                color.Flags = ColorComponents.All;
                if (!this.fontInfo.ncs.Equals(color))
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.ncs = color;
                }
            }
        }

        /// <summary>
        /// Gets or sets font color by color index.
        /// </summary>
        public int ColorIndex
        {
            get
            {
                ThemeColor2 ncs = this.fontInfo.ncs;

                if (ncs.Kind == ColorKind.Auto)
                {
                    // Reported for automatic colour, the same value the setter accepts as
                    // Automatic.
                    return -4105;
                }

                if (ncs.Kind == ColorKind.Index)
                {
                    // Stored values are offset by 7 from the public index, so a stored Value of 10
                    // reads back as 3.
                    return (int)(ncs.Value - 7);
                }

                // Returned for RGB and theme colours, which have no index.
                return -2;
            }
            set
            {
                // These two values are ignored silently and leave the colour as it is.
                if (value == -1 || value == -4142)
                {
                    return;
                }

                // Accepts -1 through 56, plus -4105. For example, 57 or -2 throws.
                if (value < -1 || value > 56)
                {
                    if (value != -4105)
                    {
                        throw new ArgumentOutOfRangeException("value", value, "Color index must be between -1 and 56, or Automatic.");
                    }
                }

                ThemeColor2 color = default(ThemeColor2);
                color.Kind = ColorKind.Index;
                // Both 0 and -4105 store an automatic colour with Value 0, so index 0 reads back
                // as -4105.
                if (value == -4105 || value == 0)
                {
                    color.Kind = ColorKind.Auto;
                    color.Value = 0;
                }
                else
                {
                    // For example, index 3 is stored as Value 10.
                    color.Value = value + 7;
                }

                color.Flags = ColorComponents.All;
                if (!this.fontInfo.ncs.Equals(color))
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.ncs = color;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the font has an italic weight.
        /// </summary>
        public bool Italic
        {
            get { return this.fontInfo.i; }
            set
            {
                if (fontInfo.i != value)
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.i = value;
                    fontInfo.ncr |= FontProperties.Italic;
                }
            }
        }

        /// <summary>
        /// Gets or sets the font name.
        /// </summary>
        public string Name
        {
            get { return this.fontInfo.ncu; }
            set
            {
                // Null, empty and whitespace-only names are ignored entirely. In that case even
                // ThemeFont is left alone.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (this.fontInfo.ncu != value)
                    {
                        this.EnsureOwnCopy();
                        this.fontInfo.ncu = value;
                        // Scheme is flagged together with Name because an explicit name detaches
                        // the font from the theme.
                        this.fontInfo.ncr = this.fontInfo.ncr | FontProperties.Name | FontProperties.Scheme;
                    }
                    // Runs even when the name is unchanged. Setting None does not touch ncu, so
                    // the name just written survives.
                    this.ThemeFont = ThemeFont.None;
                }
            }
        }

        /// <summary>
        /// Gets or sets font size for the range.
        /// </summary>
        public double Size
        {
            get { return this.fontInfo.r; }
            set
            {
                if (this.fontInfo.r != value)
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.r = value;
                    fontInfo.ncr |= FontProperties.Size;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the font is a striketrough.
        /// </summary>
        public bool Strikethrough
        {
            get { return this.fontInfo.k; }
            set
            {
                if (this.fontInfo.k != value)
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.k = value;
                    fontInfo.ncr |= FontProperties.Strike;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the font is a subscript.
        /// </summary>
        public bool Subscript
        {
            get
            {
                // Subscript and Superscript share the single field l, so at most one of them can
                // be true.
                return this.fontInfo.l == ScriptPosition.Subscript;
            }

            set
            {
                // Clearing Subscript while the font is superscript returns here, because the
                // getter already reads false, and the superscript is kept.
                if (value == this.Subscript)
                {
                    return;
                }

                this.EnsureOwnCopy();

                if (!value)
                {
                    // Clearing returns the text to the baseline. Setting true replaces any
                    // superscript.
                    this.fontInfo.l = ScriptPosition.Baseline;
                }
                else
                {
                    this.fontInfo.l = ScriptPosition.Subscript;
                }

                fontInfo.ncr |= FontProperties.VertAlign;
            }
        }

        /// <summary>
        /// Gets or sets whether the font is a superscript.
        /// </summary>
        public bool Superscript
        {
            get
            {
                return this.fontInfo.l == ScriptPosition.Superscript;
            }

            set
            {
                // Mirrors Subscript. Clearing Superscript on a subscript font changes nothing.
                if (value == this.Superscript)
                {
                    return;
                }

                this.EnsureOwnCopy();

                if (!value)
                {
                    this.fontInfo.l = ScriptPosition.Baseline;
                }
                else
                {
                    this.fontInfo.l = ScriptPosition.Superscript;
                }

                fontInfo.ncr |= FontProperties.VertAlign;
            }
        }

        /// <summary>
        /// Gets or sets the font color as a Theme color.
        /// </summary>
        public ThemeColor ThemeColor
        {
            get
            {
                if (this.fontInfo.ncs.Kind != ColorKind.Theme)
                {
                    // Non-theme colours read as None, whatever their stored Value.
                    return ThemeColor.None;
                }

                return (ThemeColor)this.fontInfo.ncs.Value;
            }

            set
            {
                ThemeColor2 color = default(ThemeColor2);
                color.Kind = ColorKind.Theme;
                // Starts with a fresh ThemeColor2, so any tint held by the current theme colour is
                // not carried over.
                color.Value = (int)value;
                color.Flags = ColorComponents.All;
                if (!this.fontInfo.ncs.Equals(color))
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.ncs = color;
                }
            }
        }

        /// <summary>
        /// Gets or sets the font color brightness, 1 being lighted and -1 being darkend, adjusting the Theme color.
        /// </summary>
        public double TintAndShade
        {
            get
            {
                if (this.fontInfo.ncs.Kind != ColorKind.Theme)
                {
                    // Tint is reported only for theme colours. For RGB, indexed or automatic
                    // colours this returns 0.
                    return 0;
                }

                return this.fontInfo.ncs.Tint;
            }
            set
            {
                // The bounds are inclusive, so -1 and 1 are accepted while 1.01 throws.
                if (value < -1.0f || value > 1.0f)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Tint must be between -1 and 1.");
                }

                ThemeColor2 color = default(ThemeColor2);
                color.Kind = ColorKind.Theme;
                color.Tint = value;
                color.Flags = ColorComponents.All;
                // Keeps the current theme colour. If the colour is not a theme colour, ThemeColor
                // reads None, and that value is stored with the tint.
                color.Value = (int)this.ThemeColor;
                if (!this.fontInfo.ncs.Equals(color))
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.ncs = color;
                }
            }
        }

        /// <summary>
        /// Gets or sets font underlining.
        /// </summary>
        public UnderlineType Underline
        {
            get { return this.fontInfo.j; }
            set
            {
                if (this.fontInfo.j != value)
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.j = value;
                    fontInfo.ncr |= FontProperties.Underline;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Theme font name.
        /// </summary>
        public ThemeFont ThemeFont
        {
            get
            {
                return fontInfo.g;
            }
            set
            {
                if (!fontInfo.g.Equals(value))
                {
                    this.EnsureOwnCopy();
                    this.fontInfo.g = value;
                    // Choosing a theme font also overwrites the stored name with the theme store's
                    // name for it, so Name follows the theme. Setting None keeps the current name.
                    if (value != ThemeFont.None)
                    {
                        this.fontInfo.ncu = this.themeSource.ThemeStore.n[value, workbook];
                        fontInfo.ncr |= FontProperties.Name;
                    }
                    // Scheme is flagged on every change, including a change back to None.
                    fontInfo.ncr |= FontProperties.Scheme;
                }
            }
        }
    }
}
