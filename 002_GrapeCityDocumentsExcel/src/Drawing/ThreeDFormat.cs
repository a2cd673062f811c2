using System;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The 3-D format of a shape (IShape.ThreeD): whether its 3-D settings are shown.
    /// </summary>
    public interface IThreeDFormat
    {
        /// <summary>
        /// Whether the shape's 3-D settings (a:scene3d, a:sp3d) are written on the shape itself;
        /// when false they are kept in the shape's hidden extensions.
        /// </summary>
        bool Visible { get; set; }
    }

    /// <summary>The change flags of a shape's 3-D format (one bit a value).</summary>
    [Flags]
    internal enum ShapeState : ulong
    {
        None = 0,
        /// <summary>Visible was set on this format.</summary>
        Visible = 1,
        /// <summary>The 3-D scene (a:scene3d) was given to this format.</summary>
        Scene = 2,
        /// <summary>The 3-D shape properties (a:sp3d) were given to this format.</summary>
        Shape = 4,
    }

    /// <summary>
    /// The 3-D format of a shape: the scene (a:scene3d) and shape 3-D properties (a:sp3d) the
    /// shape's properties carry, and whether they are visible (al): the shape loads them with LoadFromModel
    /// (from the spPr or, when only the hidden extensions carry them, as not visible) and saves
    /// them with ToModel. A shape in a group has its group's format as parent (Parent): what it does not
    /// set itself, it takes from the group's.
    /// </summary>
    internal class ThreeDFormat : FlagNode<ShapeState>, IThreeDFormat
    {
        /// <summary>Whether the 3-D settings are written on the shape (true until a file says otherwise).</summary>
        public bool IsWritten = true;

        private readonly Shape2 shape;

        private Scene3D scene;

        private Shape3D shape3D;

        /// <summary>The format of the shape (the group's, for a shape in a group) this one inherits from.</summary>
        public ThreeDFormat(Shape2 shape, ThreeDFormat parent)
            : base(parent)
        {
            this.shape = shape;
        }

        /// <summary>The shape the format belongs to.</summary>
        public Shape2 Shape => this.shape;

        /// <summary>The parent format (the group's), or null.</summary>
        public ThreeDFormat Parent
        {
            get { return base.Parent as ThreeDFormat; }
            set { base.Parent = value; }
        }

        /// <summary>Whether the 3-D settings are visible: this format's own value when set, else its parent's.</summary>
        public bool Visible
        {
            get
            {
                if (!this.IsFlagSet(ShapeState.Visible) && this.Parent != null)
                {
                    return this.Parent.Visible;
                }
                return this.IsWritten;
            }
            set
            {
                this.IsWritten = value;
                this.Dirty(ShapeState.Visible);
            }
        }

        /// <summary>The 3-D scene: this format's own when given, else its parent's.</summary>
        public Scene3D Scene
        {
            get
            {
                if (!this.IsFlagSet(ShapeState.Scene) && this.Parent != null)
                {
                    return this.Parent.Scene;
                }
                return this.scene;
            }
            set
            {
                this.scene = value;
                this.SetFlag(ShapeState.Scene, value != null);
            }
        }

        /// <summary>The 3-D shape properties: this format's own when given, else its parent's.</summary>
        public Shape3D Shape3D
        {
            get
            {
                if (!this.IsFlagSet(ShapeState.Shape) && this.Parent != null)
                {
                    return this.Parent.Shape3D;
                }
                return this.shape3D;
            }
            set
            {
                this.shape3D = value;
                this.SetFlag(ShapeState.Shape, value != null);
            }
        }

        /// <summary>
        /// Takes the scene (e) and the shape 3-D properties (f) of a shape's properties as loaded;
        /// a part the model does not carry is left as it was.
        /// </summary>
        public void LoadFromModel(ShapeAltText model, ICultureProvider context)
        {
            if (model == null)
            {
                return;
            }
            if (model.e != null)
            {
                this.Scene = model.e;
            }
            if (model.f != null)
            {
                this.Shape3D = model.f;
            }
        }

        /// <summary>
        /// The scene and shape 3-D properties to write for the shape (its own or, where it sets
        /// none, its group's); the models are the format's, which the writers only read.
        /// </summary>
        public ShapeAltText ToModel(ICultureProvider context, bool clone)
        {
            return new ShapeAltText { e = this.Scene, f = this.Shape3D };
        }
    }
}
