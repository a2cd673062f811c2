using System.Collections.Generic;
using GrapeCity.Documents.Excel.ViewModel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A box of the printed page's view model (a region, a band, a cell, a layer of borders or of the
    /// selection): where it stands in its parent (j, k; its size l, m), the boxes laid over it in
    /// drawing order (i), and the render items it builds (fq_). BuildPageContent builds this box's
    /// own layers, then stacks its children's content, each moved to its place.
    /// </summary>
    internal abstract class LayoutBase
    {
        /// <summary>The boxes inside this one, drawn in list order (the first at the bottom).</summary>
        protected internal readonly List<LayoutBase> i = new List<LayoutBase>();

        /// <summary>The render items this box draws itself with, once built.</summary>
        public RenderItem fq_;

        /// <summary>The left edge in the parent.</summary>
        public double j;

        /// <summary>The top edge in the parent.</summary>
        public double k;

        /// <summary>The width.</summary>
        public double l;

        /// <summary>The height.</summary>
        public double m;

        /// <summary>Whether the box draws its outer border.</summary>
        public bool f;

        /// <summary>Whether the box is drawn at all.</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>The render items this box draws itself with (fq_).</summary>
        public RenderItem Result
        {
            get { return this.fq_; }
            set { this.fq_ = value; }
        }

        /// <summary>The box in its parent's coordinates.</summary>
        public RectF d
        {
            get { return new RectF(this.j, this.k, this.l, this.m); }
            set
            {
                this.j = value.jbd;
                this.k = value.jbe;
                this.l = value.jbf;
                this.m = value.jbg;
            }
        }

        /// <summary>The box in its own coordinates (its top-left corner at 0, 0).</summary>
        public RectF e
        {
            get { return new RectF(0d, 0d, this.l, this.m); }
        }

        public double Width
        {
            get { return this.l; }
        }

        public double Height
        {
            get { return this.m; }
        }

        /// <summary>Builds the layers this box draws (Result); the base box has none of its own.</summary>
        protected virtual void BuildLayers()
        {
        }

        /// <summary>Builds the outline of the selection this box shows (fq_); the base box shows none.</summary>
        protected virtual void BuildSelectionBorder()
        {
        }

        /// <summary>Builds the shapes a cell box draws its value with (fq_); a box that is no cell has none.</summary>
        protected virtual void RenderCellShapes()
        {
        }

        /// <summary>Builds the text content of a cell box (fq_); a box that is no cell has none.</summary>
        protected virtual void BuildContent()
        {
        }

        /// <summary>
        /// This box's own render items, then each enabled child's content moved to the child's place,
        /// in one container.
        /// </summary>
        protected virtual RenderItem BuildPageContent()
        {
            // The hooks a kind of box overrides to make its own render items (fq_), in this order.
            this.BuildLayers();
            this.BuildSelectionBorder();
            this.RenderCellShapes();
            this.BuildContent();
            DeferredTransform content = new DeferredTransform();
            if (this.fq_ != null)
            {
                content.Children.Add(this.fq_);
            }
            foreach (LayoutBase child in this.i)
            {
                if (child == null || !child.Enabled)
                {
                    continue;
                }
                RenderItem item = child.BuildPageContent();
                if (item != null)
                {
                    item.Translate(child.j, child.k);
                    content.Children.Add(item);
                }
            }
            return content;
        }
    }
}

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>The base of the nodes of a render tree (RenderItem).</summary>
    internal abstract class NodeBase<T> where T : NodeBase<T>
    {
    }

    /// <summary>
    /// The children of a render tree node: a list that knows its owner; a read-only list refuses
    /// changes.
    /// </summary>
    internal class ChildList<TOwner, TItem> : System.Collections.ObjectModel.Collection<TItem>
    {
        private readonly TOwner owner;
        private readonly bool isReadOnly;

        public ChildList(TOwner owner, bool isReadOnly)
        {
            this.owner = owner;
            this.isReadOnly = isReadOnly;
        }

        public TOwner Owner
        {
            get { return this.owner; }
        }

        protected override void InsertItem(int index, TItem item)
        {
            this.CheckWritable();
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, TItem item)
        {
            this.CheckWritable();
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this.CheckWritable();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            this.CheckWritable();
            base.ClearItems();
        }

        private void CheckWritable()
        {
            if (this.isReadOnly)
            {
                throw new System.NotSupportedException("The list of children is read-only.");
            }
        }
    }
}
