/*
 * Holds a MathRunSettings under Type and a list of Drawing2 children that is created on first
 * read.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathParagraph
    {
        private List<Drawing2> _children;

        public MathRunSettings Type { get; set; }

        public List<Drawing2> Children
        {
            // The getter never returns null; even after Children is set to null, the next read
            // creates and stores an empty list.
            get { return _children ?? (_children = new List<Drawing2>()); }
            set { _children = value; }
        }

        public MathParagraph Clone()
        {
            var item = (MathParagraph)MemberwiseClone();
            if (Type != null)
            {
                item.Type = Type.Clone();
            }
            // The clone gets a new list holding the same Drawing2 entries, so adding or removing
            // children on one side leaves the other unchanged. A null list stays null and is
            // created lazily per instance.
            item._children = _children == null ? null : new List<Drawing2>(_children);
            return item;
        }
    }
}
