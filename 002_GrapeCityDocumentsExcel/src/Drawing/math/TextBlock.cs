/*
 * Holds three Label2 references, a MathElementHolder, a MathContentHolder and a FillFormat, and
 * PlotArea uses it as its Layout.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class TextBlock
    {
        private Label2 caption;

        private Label2 subtitle;

        private Label2 title;

        private MathElementHolder font;

        private MathContentHolder style;

        private FillFormat fill;

        public Label2 Caption { get => caption; set => caption = value; }

        public Label2 Subtitle { get => subtitle; set => subtitle = value; }

        public Label2 Title { get => title; set => title = value; }

        public MathElementHolder Font { get => font; set => font = value; }

        public MathContentHolder Style { get => style; set => style = value; }

        public FillFormat Fill { get => fill; set => fill = value; }

        /// <summary>
        /// The clone points to the same Label2 and FillFormat objects as the original. Setting Text
        /// on the clone's Caption therefore also changes the original's Caption.
        /// </summary>
        public TextBlock Clone()
        {
            return (TextBlock)MemberwiseClone();
        }
    }
}
