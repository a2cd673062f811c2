// The shapes name their style state FormatBase (new FormatBase(this, 1, 2, 0): the shape, the fill,
// line and text colour kinds it starts with): it is ShapeStyleState.
global using FormatBase = GrapeCity.Documents.Excel.Drawing.ShapeStyleState;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A node of a tree of change flags (FlagNode and the shape formats implement it): its flags
    /// (one bit a value of T), read on their own or with those of the nodes above, its parent and
    /// children. Setting or clearing a flag clears it on the children. Another version names it fbl.
    /// </summary>
    internal interface IChildNode<T>
    {
        IChildNode<T> Parent { get; set; }

        void SetFlag(T prop, bool hasProp);

        bool IsFlagSet(T prop, bool inclParent = false);

        bool HasFlagOrParent(T prop, bool inclParent);

        bool HasChanges(bool inclParent = false);

        void AddChild(IChildNode<T> child);

        void RemoveChild(IChildNode<T> child);
    }

    /// <summary>
    /// A format of a shape that is a node of its parent format's change-flag tree (a picture format
    /// under its shape's format): its child formats (aer) and the parent it is told of (SetParent)
    /// whenever its place in the tree changes.
    /// </summary>
    internal abstract class FormatBase<T> : FlagNode<T>
    {
        protected FormatBase(IChildNode<T> parent = null)
            : base(parent)
        {
        }

        /// <summary>The child formats.</summary>
        public IChildNode<T>[] aer
        {
            get { return this.Children; }
        }

        protected override void OnParentChanged(IChildNode<T> value)
        {
            base.OnParentChanged(value);
            this.SetParent(value);
        }

        /// <summary>The format now stands under another parent (or none).</summary>
        protected abstract void SetParent(IChildNode<T> other);
    }

    /// <summary>A shape's connector settings; only connectors have them (ConnectorFormat).</summary>
    internal interface IConnectorFormat
    {
    }

    /// <summary>
    /// The parts of a shape's style (ShapeStyleState, the a:style references) as change flags of
    /// its node: the fill, the line and the font reference. Each is a bit of the node's mask.
    /// </summary>
    [System.Flags]
    internal enum ShapeStyleParts
    {
        None = 0,
        Fill = 1,
        Line = 2,
        Font = 4,
    }
}
