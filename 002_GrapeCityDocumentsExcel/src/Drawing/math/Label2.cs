/*
 * Wraps one string, and since strings are immutable, the MemberwiseClone copy behaves as an
 * independent copy.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Label2
    {
        private string text;

        public string Text { get => text; set => text = value; }

        public Label2 Clone()
        {
            return (Label2)MemberwiseClone();
        }
    }
}
