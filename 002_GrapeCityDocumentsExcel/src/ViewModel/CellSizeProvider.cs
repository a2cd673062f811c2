/*
 * Reports text sizes for one fixed font by handing work to a text measurer. Width and Height
 * measure from the font's name, size, bold and italic flags alone, with no text. The string and
 * span methods measure given text through MeasureTextWithOptions, and ClipsText is always false.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class CellSizeProvider : RoundingMode
    {
        private readonly TextMeasurerBase measurer;

        private readonly FontStyle2 font;

        public CellSizeProvider(TextMeasurerBase measurer, FontStyle2 font)
        {
            this.measurer = measurer;
            this.font = font;
        }

        public double Width
        {
            get
            {
                return this.measurer.MeasureText(this.font.Name, this.font.Size, this.font.Bold, this.font.Italic).Width;
            }
        }

        public double Height
        {
            get
            {
                return this.measurer.MeasureText(this.font.Name, this.font.Size, this.font.Bold, this.font.Italic).Height;
            }
        }

        public bool ClipsText
        {
            get
            {
                return false;
            }
        }

        public double MeasureTextWidth(string text)
        {
            return this.measurer.MeasureTextWithOptions(text, this.font, null, false, 0).Width;
        }

        public SizeD MeasureText(string text)
        {
            return this.measurer.MeasureTextWithOptions(text, this.font, null, false, 0);
        }

        public double MeasureSpanWidth(ICharSource source)
        {
            // The buffer is sized from source.Length and filled by the source, then measured as
            // one string; a zero-length source is measured as the empty string.
            char[] chrArray = new char[source.Length];
            source.Fill(chrArray);
            return this.MeasureTextWidth(new string(chrArray));
        }
    }
}
