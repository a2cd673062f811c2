/*
 * A plain pair of a display text and an arbitrary value for a combo box cell item; Value is stored
 * in the _key field.
 */
namespace GrapeCity.Documents.Excel
{
    // ReSharper disable InconsistentNaming
    public class ComboBoxCellItem
    {
        private object _key;
        private string _text;

        public object Value
        {
            get => _key;
            set => _key = value;
        }

        public string Text
        {
            get => _text;
            set => _text = value;
        }
    }
}
