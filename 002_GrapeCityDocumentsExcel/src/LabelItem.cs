/*
 * Key and text pair with a field-by-field Clone.
 */
namespace GrapeCity.Documents.Excel
{
    internal class LabelItem
    {
        public string Key;
        public string Text;

        public LabelItem Clone()
        {
            return (LabelItem)MemberwiseClone();
        }
    }
}
