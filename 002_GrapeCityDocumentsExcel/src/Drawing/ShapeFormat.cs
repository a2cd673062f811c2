
namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A shape of a sheet as the public API sees it (IShape) over the drawing model's shape (Inner,
    /// also a and jx_): its name, kind, lock and placement, its place in the sheet's z-order, the
    /// form control it draws, its fill, line, picture and text, moving it in the z-order and deleting
    /// it.
    /// </summary>
    internal class ShapeFormat : IShape
    {
        private readonly Shape2 inner;

        public ShapeFormat(Shape2 inner)
        {
            this.inner = inner;
        }

        /// <summary>The drawing model's shape.</summary>
        public double Left
        {
            get { return this.inner.Left; }
            set { this.inner.Left = value; }
        }

        public double Top
        {
            get { return this.inner.Top; }
            set { this.inner.Top = value; }
        }

        public double Width
        {
            get { return this.inner.Width; }
            set { this.inner.Width = value; }
        }

        public double Height
        {
            get { return this.inner.Height; }
            set { this.inner.Height = value; }
        }

        public Shape2 Inner
        {
            get { return this.inner; }
        }

        /// <summary>The drawing model's shape (Inner), as the PDF export names it.</summary>
        public Shape2 a
        {
            get { return this.inner; }
        }

        /// <summary>The drawing model's shape (Inner), as the serializers name it.</summary>
        public Shape2 jx_
        {
            get { return this.inner; }
        }

        /// <summary>The drawing model's shape (Inner) as the cells anchor it, as the sheet's clear names it (RemoveInRanges).</summary>
        internal Shape2 Anchor
        {
            get { return this.inner; }
        }

        public string Name
        {
            get { return this.inner.Name; }
            set { this.inner.Name = value; }
        }

        public ShapeType Type
        {
            get { return this.inner.Type; }
        }

        public bool Locked
        {
            get { return this.inner.Locked; }
            set { this.inner.Locked = value; }
        }

        public Placement Placement
        {
            get { return this.inner.PlacementOption; }
            set { this.inner.PlacementOption = value; }
        }

        /// <summary>The shape's position in the z-order of its sheet (group members counted).</summary>
        public int ZOrderPosition
        {
            get { return this.inner.ZOrder; }
        }

        /// <summary>The form control the shape draws (null for a shape that is no form control).</summary>
        public GrapeCity.Documents.Excel.Forms.IControl Control
        {
            get
            {
                if (this.inner.Type != ShapeType.FormControl)
                {
                    return null;
                }
                IWorksheet sheet = this.inner.Worksheet.bp as IWorksheet;
                if (sheet == null)
                {
                    return null;
                }
                foreach (GrapeCity.Documents.Excel.Forms.IControl control in sheet.Controls)
                {
                    GrapeCity.Documents.Excel.Forms.ControlBase item = control as GrapeCity.Documents.Excel.Forms.ControlBase;
                    if (item != null && ReferenceEquals(item.DrawingShape, this.inner))
                    {
                        return control;
                    }
                }
                return null;
            }
        }

        public IFillFormat Fill
        {
            get { return this.inner.Fill; }
        }

        public ILineFormat Line
        {
            get { return this.inner.Line; }
        }

        /// <summary>The shape's picture (null when its fill holds none).</summary>
        public IPictureFormat PictureFormat
        {
            get { return this.inner.PictureFormat as IPictureFormat; }
        }

        public ITextFrame TextFrame
        {
            get { return this.inner.TextFrame; }
        }

        public void ZOrder(ZOrderType type)
        {
            this.inner.SetZOrder(type);
        }

        public void Delete()
        {
            this.inner.Delete();
        }

        public IGroupShapes GroupItems
        {
            get { return new GroupShapes(this.inner.GroupItems); }
        }
    }

    /// <summary>The shapes of a group (its GroupItemCollection) as public faces (ShapeFormat), in the group's order.</summary>
    internal class GroupShapes : IGroupShapes
    {
        private readonly GroupItemCollection items;

        public GroupShapes(GroupItemCollection items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return this.items.Items.Count; }
        }

        public IShape this[int index]
        {
            get { return new ShapeFormat(this.items.Items[index]); }
        }

        public System.Collections.Generic.IEnumerator<IShape> GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
