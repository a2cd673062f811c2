/*
 * Wraps a DefinedName2 as a comment author. Name and Label both read and write the same wrapped
 * name, and Email returns its Id. The string constructor builds a new DefinedName2 from the id and
 * name.
 */
namespace GrapeCity.Documents.Excel
{
    internal class CommentAuthor : IAuthor
    {
        private DefinedName2 _author;

        public CommentAuthor(string name, string id)
        {
            _author = new DefinedName2(id, name);
        }

        public CommentAuthor(DefinedName2 author)
        {
            _author = author;
        }

        public string Name
        {
            get => _author.Name;
            set => _author.Name = value;
        }

        public string Label
        {
            get => _author.Name;
            set => _author.Name = value;
        }

        public string Email => _author.Id;
    }
}
