using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Comments
{
    /// <summary>
    /// The text record of a comment's content, created on the first set of one of its parts:
    /// h = caption, i = caption colour, j = footer, k = footer colour, l = text font.
    /// </summary>
    internal class CommentText2
    {
        public string h;
        public ElementModel i;
        public string j;
        public ElementModel k;
        public BoxSizeInfo l;
    }

    /// <summary>
    /// The wrapped parts of a comment element, created on the first set of one of them:
    /// i = subject (the cell reference), j = subject colour (the author index), k = header,
    /// l = header colour (the thread id), n = style.
    /// </summary>
    internal class CommentWrapper
    {
        public string i;
        public ElementModel j;
        public string k;
        public ElementModel l;
        public CommentStyle n;
    }

    /// <summary>
    /// The root element of a comments part (comments), holding its sections in writing order.
    /// </summary>
    internal class CommentsRoot
    {
        public string ElementName { get; set; }

        public IReadOnlyList<CommentSection> Sections { get; set; }
    }

    /// <summary>
    /// A section of a comments part (authors or commentList) and its elements.
    /// </summary>
    internal class CommentSection
    {
        public string ElementName { get; set; }

        public List<CommentCollection> Items { get; set; }
    }

    /// <summary>
    /// The rich text of a comment (text), as its runs: the element a reply of a comment holds
    /// (CommentReply.Owner), under that model's name.
    /// </summary>
    internal class CommentAuthor
    {
        public string ElementName { get; set; }

        public List<CommentRunElement> Runs { get; set; }
    }

    /// <summary>
    /// One run of a comment's rich text (r): its property group followed by its text group.
    /// </summary>
    internal class CommentRunElement
    {
        public string ElementName { get; set; }

        public List<CommentGroup> Parts { get; set; }
    }
}
