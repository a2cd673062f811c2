/*
 * Page settings that use -1 as the unset value for each int, with header and footer text and an
 * optional IndexMatrix of breaks.
 */
namespace GrapeCity.Documents.Excel
{
    internal class PageSetup
    {
        public int FirstPage = -1;
        public int Copies = -1;
        public int Zoom = -1;
        public int Width = -1;
        public int Height = -1;
        public string Header;
        public string Footer;
        public int Quality = -1;
        public IndexMatrix Breaks;

        public PageSetup Clone()
        {
            // Breaks is cloned when present, so the copy gets separate break rows; a null Breaks
            // stays null.
            object clone = MemberwiseClone();
            if (Breaks != null)
            {
                ((PageSetup)clone).Breaks = Breaks.Clone();
            }
            return (PageSetup)clone;
        }
    }
}
