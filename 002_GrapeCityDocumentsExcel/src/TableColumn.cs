/*
 * Column position, width, row bounds and text captions, with a field-by-field Clone that needs no
 * deeper copy because every field is an int or a string.
 */
namespace GrapeCity.Documents.Excel
{
    internal class TableColumn
    {
        public int Position;
        public int Width;
        public int MinRow;
        public int MaxRow;
        public string Header;
        public string Footer;
        public string Label;
        public string Total;

        public TableColumn Clone()
        {
            return (TableColumn)MemberwiseClone();
        }
    }
}
