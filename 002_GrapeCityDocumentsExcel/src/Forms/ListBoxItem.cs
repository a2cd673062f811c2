/*
 * Another concrete SelectorItem; its string constructor also goes through the base Value setter.
 */
namespace GrapeCity.Documents.Excel.Forms
{
    public class ListBoxItem : SelectorItem
    {
        public ListBoxItem()
        {
        }

        public ListBoxItem(string value)
        {
            Value = value;
        }
    }
}
