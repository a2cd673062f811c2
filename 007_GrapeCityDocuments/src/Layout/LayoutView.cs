using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Layout
{
    /// <summary>
    /// A surface of a given size (a page, for example) holding <see cref="LayoutRect"/> objects.
    /// Rects anchored to null are anchored to the view's edges: left and top at 0, right at
    /// <see cref="Width"/>, bottom at <see cref="Height"/>.
    /// </summary>
    public class LayoutView
    {
        readonly LayoutHost host;
        readonly List<LayoutRect> rects = new List<LayoutRect>();
        readonly LayoutRect root;
        float width;
        float height;
        Matrix transform = Matrix.Identity;
        Matrix inverse = Matrix.Identity;

        internal LayoutView(LayoutHost host, float width, float height)
        {
            this.host = host;
            this.width = width;
            this.height = height;
            root = new LayoutRect(this, "root");
            UpdateRoot();
        }

        /// <summary>Gets the host that lays out this view.</summary>
        public LayoutHost Host => host;

        /// <summary>Gets or sets the width of the view.</summary>
        public float Width
        {
            get => width;
            set
            {
                if (width != value)
                {
                    width = value;
                    UpdateRoot();
                    host.Invalidate();
                }
            }
        }

        /// <summary>Gets or sets the height of the view.</summary>
        public float Height
        {
            get => height;
            set
            {
                if (height != value)
                {
                    height = value;
                    UpdateRoot();
                    host.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the transformation from the view's coordinates to the coordinates it is
        /// drawn in (identity by default).
        /// </summary>
        public Matrix Transform
        {
            get => transform;
            set
            {
                transform = value;
                inverse = value.Invert();
            }
        }

        /// <summary>Gets the transformation back from drawing coordinates to the view's.</summary>
        public Matrix InverseTransform => inverse;

        /// <summary>Gets the rect covering the whole view.</summary>
        public LayoutRect Root => root;

        /// <summary>Gets the rects of the view, in the order they were created.</summary>
        public IReadOnlyList<LayoutRect> Rects => rects;

        /// <summary>Creates a rect in this view; it has no constraints yet.</summary>
        public LayoutRect CreateRect(object tag = null)
        {
            var r = new LayoutRect(this, tag);
            rects.Add(r);
            host.Invalidate();
            return r;
        }

        internal void Remove(LayoutRect rect)
        {
            rects.Remove(rect);
        }

        void UpdateRoot()
        {
            root.x0 = 0f;
            root.y0 = 0f;
            root.x1 = width;
            root.y1 = height;
            root.resolved = true;
        }
    }
}
