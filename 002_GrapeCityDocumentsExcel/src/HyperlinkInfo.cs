/*
 * Link address parts, display text and an internal flag, with a field-by-field Clone.
 */
namespace GrapeCity.Documents.Excel
{
    internal class HyperlinkInfo
    {
        public bool IsInternal;
        public string Address;
        public string SubAddress;
        public string DisplayText;

        public HyperlinkInfo Clone()
        {
            return (HyperlinkInfo)MemberwiseClone();
        }
    }
}
