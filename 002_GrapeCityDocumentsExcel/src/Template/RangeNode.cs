/*
 * Tree node used by RangeIndex that wraps one TemplateNode; the root uses a null Node.
 */
namespace GrapeCity.Documents.Excel.Template
{
    using System.Collections.Generic;

    internal class RangeNode
    {
        private List<RangeNode> children;
        public TemplateNode Node;
        public IList<RangeNode> Children
        {
            // The list is created on first access, so Children never returns null.
            get
            {
                if (this.children == null)
                {
                    this.children = new List<RangeNode>();
                }

                return this.children;
            }
        }
        public RangeNode(TemplateNode node)
        {
            this.Node = node;
        }
    }
}
