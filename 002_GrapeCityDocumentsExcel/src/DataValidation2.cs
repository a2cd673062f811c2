/*
 * Validation settings held as strings, an int kind and a flag. Clone copies the fields one by one,
 * and because strings cannot change, the copies act independently.
 */
namespace GrapeCity.Documents.Excel
{
    internal class DataValidation2
    {
        public string Name;
        public string Operator;
        public string Formula1;
        public string Formula2;
        public string ErrorTitle;
        public int Kind;
        public bool ShowError;
        public string ErrorMessage;

        public DataValidation2 Clone()
        {
            return (DataValidation2)MemberwiseClone();
        }
    }
}
