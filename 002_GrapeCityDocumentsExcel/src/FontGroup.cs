using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A multiple implementation of <see cref="IFont"/>.
    /// </summary>
    internal class FontGroup : IFont
    {
        /// <summary>
        /// The list is held as given, not copied. FirstFont needs at least one entry, so every
        /// getter except Underline throws on an empty list.
        /// </summary>
        private readonly List<IFont> fonts;

        /// <summary>
        /// Initializes a new instance of the <see cref="FontGroup"/> class.
        /// </summary>
        /// <exclude/>
        public FontGroup(List<IFont> fonts)
        {
            this.fonts = fonts;
        }

        /// <summary>
        /// Gets or sets whether this font has a bold weight.
        /// </summary>
        public bool Bold
        {
            // Getters report only the first font, even when the fonts differ.
            get
            {
                return this.FirstFont().Bold;
            }
            set
            {
                foreach (IFont font in fonts)
                {
                    font.Bold = value;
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
                return this.FirstFont().Color;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.Color = value;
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
                return this.FirstFont().ColorIndex;
            }

            set
            {
                // The group validates before the loop, so an invalid value throws before any font
                // has changed rather than partway through the loop.
                if (value == -1 || value == -4142)
                {
                    return;
                }

                if (value < -1 || value > 56)
                {
                    if (value != -4105)
                    {
                        throw new ArgumentOutOfRangeException("value", value, "Color index must be between -1 and 56, or Automatic.");
                    }
                }

                foreach (IFont font in fonts)
                {
                    font.ColorIndex = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the font has an italic weight.
        /// </summary>
        public bool Italic
        {
            get
            {
                return this.FirstFont().Italic;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.Italic = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the font name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.FirstFont().Name;
            }

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    foreach (IFont font in fonts)
                    {
                        font.Name = value;
                    }

                    // Runs after the loop. Each font's Name setter already resets its own
                    // ThemeFont, so this assignment repeats that reset for the whole group.
                    ThemeFont = ThemeFont.None;
                }
            }
        }

        /// <summary>
        /// Gets or sets font size for the range.
        /// </summary>
        public double Size
        {
            get
            {
                return this.FirstFont().Size;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.Size = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the font is a striketrough.
        /// </summary>
        public bool Strikethrough
        {
            get
            {
                return this.FirstFont().Strikethrough;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.Strikethrough = value;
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
                return this.FirstFont().Subscript;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.Subscript = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the font is a superscript.
        /// </summary>
        public bool Superscript
        {
            get
            {
                return this.FirstFont().Superscript;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.Superscript = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the font color as a Theme color.
        /// </summary>
        public ThemeColor ThemeColor
        {
            get
            {
                return this.FirstFont().ThemeColor;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.ThemeColor = value;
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
                return this.FirstFont().TintAndShade;
            }

            set
            {
                // The group checks the range before the loop, so a bad value leaves every font
                // unchanged.
                if (value < -1.0f || value > 1.0f)
                {
                    throw new ArgumentOutOfRangeException("value", value, "TintAndShade must be between -1 and 1.");
                }

                foreach (IFont font in fonts)
                {
                    font.TintAndShade = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets font underlining.
        /// </summary>
        public UnderlineType Underline
        {
            get
            {
                // Underline is the only getter that handles a null or empty list. It returns None
                // when the fonts disagree.
                if (fonts == null || fonts.Count == 0)
                {
                    return UnderlineType.None;
                }

                UnderlineType ret = this.FirstFont().Underline;
                foreach (IFont font in fonts)
                {
                    // Null entries are skipped when comparing. The first font is read without a
                    // null check.
                    if (font != null && ret != font.Underline)
                    {
                        return UnderlineType.None;
                    }
                }

                return ret;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.Underline = value;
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
                return this.FirstFont().ThemeFont;
            }

            set
            {
                foreach (IFont font in fonts)
                {
                    font.ThemeFont = value;
                }
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the list is empty.
        /// </summary>
        private IFont FirstFont()
        {
            return fonts[0];
        }
    }
}
