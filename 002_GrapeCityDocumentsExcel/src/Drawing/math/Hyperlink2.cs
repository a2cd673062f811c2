/*
 * Wraps one LimitLocation as Bookmark, and Frame holds this type. Clone copies the field as
 * MemberwiseClone does.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Hyperlink2
    {
        private LimitLocation bookmark;

        public LimitLocation Bookmark { get => bookmark; set => bookmark = value; }

        public Hyperlink2 Clone()
        {
            return (Hyperlink2)MemberwiseClone();
        }
    }
}
