/*
 * Named foreground and background colours with an optional automatic flag; Clone is a
 * field-by-field copy.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ColorScheme
    {
        public string Name;
        public string Foreground;
        public string Background;
        public bool? IsAutomatic;

        public ColorScheme Clone()
        {
            return (ColorScheme)MemberwiseClone();
        }
    }
}
