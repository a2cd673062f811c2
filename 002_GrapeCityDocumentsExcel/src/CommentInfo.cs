/*
 * Author and text pair with a field-by-field Clone.
 */
namespace GrapeCity.Documents.Excel
{
    internal class CommentInfo
    {
        public string Author;
        public string Text;

        public CommentInfo Clone()
        {
            return (CommentInfo)MemberwiseClone();
        }
    }
}
