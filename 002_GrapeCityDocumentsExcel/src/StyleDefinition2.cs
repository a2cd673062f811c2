/*
 * Named cell style in which every setting, including font size and indent, is held as a string.
 * Clone copies the fields, and because strings cannot change, the copies act independently.
 */
namespace GrapeCity.Documents.Excel
{
    internal class StyleDefinition2
    {
        public string Name;
        public string FontFamily;
        public string FontSize;
        public string Foreground;
        public string Background;
        public string BorderColor;
        public string BorderStyle;
        public string NumberFormat;
        public string Alignment;
        public string VerticalAlignment;
        public string Indent;

        public StyleDefinition2 Clone()
        {
            return (StyleDefinition2)MemberwiseClone();
        }
    }
}
