using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// What a break ends: the line, the column or the page.
    /// </summary>
    public enum BreakType
    {
        /// <summary>A line break.</summary>
        TextWrapping = 0,
        /// <summary>A column break.</summary>
        Column = 1,
        /// <summary>A page break.</summary>
        Page = 2,
    }

    /// <summary>
    /// A break in a run.
    /// </summary>
    public class Break : ContentObject
    {
        internal Break(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Break;

        /// <summary>
        /// Gets what the break ends (a line where the run says nothing).
        /// </summary>
        public BreakType Type
        {
            get
            {
                var type = (Element as W.Break)?.Type;
                if (type == null)
                    return BreakType.TextWrapping;
                if (type.Value == W.BreakValues.Page)
                    return BreakType.Page;
                if (type.Value == W.BreakValues.Column)
                    return BreakType.Column;
                return BreakType.TextWrapping;
            }
        }
    }

    /// <summary>
    /// A tab character in a run.
    /// </summary>
    public class Tab : ContentObject
    {
        internal Tab(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Tab;
    }
}
