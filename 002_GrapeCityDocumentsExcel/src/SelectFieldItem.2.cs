/*
 * A text and value pair for a select field item; the parameterless constructor leaves both null
 * for later assignment.
 */
namespace GrapeCity.Documents.Excel
{
    public class SelectFieldItem
    {
        private string _text;
        private object _value;

        public SelectFieldItem(string text, object value)
        {
            this.Text = text;
            this.Value = value;
        }

        public SelectFieldItem()
        {
        }

        public string Text
        {
            get => _text;
            set => _text = value;
        }

        public object Value
        {
            get => _value;
            set => _value = value;
        }
    }
}
