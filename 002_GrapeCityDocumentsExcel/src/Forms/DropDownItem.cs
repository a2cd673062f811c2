/*
 * A concrete SelectorItem whose string constructor assigns Value through the base class setter.
 */
namespace GrapeCity.Documents.Excel.Forms
{
    public class DropDownItem : SelectorItem
    {
        public DropDownItem()
        {
        }

        public DropDownItem(string value)
        {
            Value = value;
        }
    }
}
