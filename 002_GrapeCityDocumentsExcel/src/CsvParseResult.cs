/*
 * Pairs a value parsed from CSV with the number format to apply to it. Unlike the parse context,
 * both properties can still be changed after construction.
 */
namespace GrapeCity.Documents.Excel
{
    public class CsvParseResult
    {
        private object value;
        private string numberFormat;

        public object Value { get => value; set => this.value = value; }

        public string NumberFormat { get => numberFormat; set => numberFormat = value; }

        internal CsvParseResult(object value, string numberFormat)
        {
            this.Value = value;
            this.NumberFormat = numberFormat;
        }
    }
}
