/*
 * ShapeGroup collects ShapeAnchor entries, each pairing a placeholder TemplateNode with a target
 * worksheet.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal class ShapeGroup
    {
        public List<ShapeAnchor> Items = new List<ShapeAnchor>();
    }

    internal class ShapeAnchor
    {
        TemplateNode anchorNode;
        public TemplateNode AnchorNode
        {
            get { return this.anchorNode; }
            private set { this.anchorNode = value; }
        }

        public IWorksheet2 Target;

        /// <summary>
        /// The anchor node starts with z and aa set to -1. The private setter stops callers from
        /// replacing the node, though its fields stay writable.
        /// </summary>
        public ShapeAnchor()
        {
            this.AnchorNode = new TemplateNode();
            this.AnchorNode.z = -1;
            this.AnchorNode.aa = -1;
        }
    }
}
