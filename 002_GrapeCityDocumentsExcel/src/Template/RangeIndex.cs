/*
 * Keeps TemplateNodes in a containment tree so the range that encloses a node can be looked up.
 * Insert rejects a node whose range partly crosses an existing one. Otherwise it hangs the node
 * under the deepest node whose range passes ai.b for its aa and z, and moves beneath it any of
 * that parent's children whose ranges it contains. Root carries a null Node, so neither search
 * ever returns it.
 */
using System;

namespace GrapeCity.Documents.Excel.Template
{
    internal class RangeIndex
    {
        public RangeNode Root = new RangeNode(null);

        public void Insert(TemplateNode node)
        {
            RangeNode overlapping = this.FindOverlapping(Root, node);
            if (overlapping != null)
            {
                // Partial overlap means f is true but neither range contains the other via c;
                // nested or disjoint ranges pass.
                throw new ArgumentException("Range of cell " + CellAddressHelper.a(overlapping.Node.z, overlapping.Node.aa) + " is intersect with range of cell " + CellAddressHelper.a(node.z, node.aa));
            }

            RangeNode added = new RangeNode(node);
            RangeNode parent = this.FindDeepestContaining(Root, node);
            if (parent == null)
            {
                parent = Root;
            }

            foreach (RangeNode child in parent.Children)
            {
                if (node.ai.c(child.Node.ai))
                {
                    added.Children.Add(child);
                }
            }

            // Adopted children are removed in a second loop because removing them from
            // parent.Children inside the first foreach would throw. Example: Root holds X and Y,
            // and the new node contains X; afterwards Root holds Y and the new node, which holds
            // X.
            foreach (RangeNode moved in added.Children)
            {
                parent.Children.Remove(moved);
            }

            parent.Children.Add(added);
        }

        public TemplateNode FindOwner(TemplateNode node)
        {
            RangeNode owner = this.FindDeepestContaining(Root, node);
            if (owner != null)
            {
                return owner.Node;
            }

            return null;
        }

        private RangeNode FindDeepestContaining(RangeNode current, TemplateNode node)
        {
            // Stopping at the node itself keeps it from being reported as its own container and
            // skips its subtree.
            if (object.ReferenceEquals(current.Node, node))
            {
                return null;
            }

            // Children are searched first, so the deepest match wins; among siblings, the first
            // match in list order is returned.
            foreach (RangeNode child in current.Children)
            {
                RangeNode found = this.FindDeepestContaining(child, node);
                if (found != null)
                {
                    return found;
                }
            }

            if (current.Node != null && current.Node.ai.b(node.aa, node.z) && !NodeRelations.bt(node, current.Node))
            {
                return current;
            }

            return null;
        }

        private RangeNode FindOverlapping(RangeNode current, TemplateNode node)
        {
            foreach (RangeNode child in current.Children)
            {
                RangeNode found = this.FindOverlapping(child, node);
                if (found != null)
                {
                    return found;
                }
            }

            if (current.Node != null && current.Node.ai.f(node.ai) && !current.Node.ai.c(node.ai) && !node.ai.c(current.Node.ai))
            {
                return current;
            }

            return null;
        }
    }
}
