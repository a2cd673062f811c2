using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The colours a number format code names in brackets ([Red], [Blue], ...), in the order of the
    /// palette's first eight entries (the sheet takes a named colour as palette index (int)name).
    /// </summary>
    internal enum ColorName
    {
        Black,
        White,
        Red,
        Green,
        Blue,
        Yellow,
        Magenta,
        Cyan,
        /// <summary>No colour of its own: the text keeps the cell's colour.</summary>
        Transparent,
    }

    /// <summary>What a number format gives back for a value.</summary>
    internal enum FormatResultKind
    {
        /// <summary>A text (a number or text formatted by the code).</summary>
        NumberOrText,

        /// <summary>A text with a colour for the whole of it.</summary>
        Color,

        /// <summary>Pieces of text, each with its own colour.</summary>
        ColorizedSections,
    }

    /// <summary>A piece of formatted text and its colour (a/Text, b/Color; null keeps the cell's).</summary>
    internal sealed class FormattedSection
    {
        public string a;

        public ColorName? b;

        public string Text
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public ColorName? Color
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public override string ToString()
        {
            return this.a;
        }
    }

    /// <summary>
    /// A value as a number format shows it: the pieces of text, split where the format repeats a
    /// fill character (the "*" of a code) to fill the cell: Positive before it, Negative after it,
    /// Fill the character; without a fill every piece is in Positive (g reads and sets them).
    /// </summary>
    internal sealed class FormatResult
    {
        public List<FormattedSection> Positive { get; set; }

        public List<FormattedSection> Negative { get; set; }

        /// <summary>The character repeated to fill the cell, or '\0' for none.</summary>
        public char Fill { get; set; }

        public FormattedSection[] g
        {
            get { return this.Positive == null ? new FormattedSection[0] : this.Positive.ToArray(); }
            set { this.Positive = value == null ? null : new List<FormattedSection>(value); }
        }

        /// <summary>The whole text, the fill character once where it stands.</summary>
        public override string ToString()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            if (this.Positive != null)
            {
                foreach (FormattedSection section in this.Positive)
                {
                    text.Append(section.a);
                }
            }
            if (this.Fill != '\0')
            {
                text.Append(this.Fill);
            }
            if (this.Negative != null)
            {
                foreach (FormattedSection section in this.Negative)
                {
                    text.Append(section.a);
                }
            }
            return text.ToString();
        }
    }
}
