/*
 * Carries the row, column and text of one CSV cell being parsed. The setters are private, so the
 * values stay as the internal constructor set them.
 */
namespace GrapeCity.Documents.Excel
{
    public class CsvParseContext
    {
        private int row;
        private int column;
        private string text;

        public int Row { get => row; private set => row = value; }

        public int Column { get => column; private set => column = value; }

        public string Text { get => text; private set => text = value; }

        internal CsvParseContext(int row, int column, string text)
        {
            this.Row = row;
            this.Column = column;
            this.Text = text;
        }
    }
}
