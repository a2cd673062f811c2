namespace GrapeCity.Documents.Excel.Expressions
{
    /// <summary>
    /// A node represents an empty 
    /// </summary>
    public sealed class EmptyNode : TerminalNode
    {
        /// <summary>
        /// Gets the singleton instance of the <see cref="EmptyNode"/>.
        /// </summary>
        public static EmptyNode Instance
        {
            get
            {
                return s_instance;
            }
        }

        private EmptyNode()
        {
        }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitEmpty(this);
        }

        /// <summary>
        /// The constructor is private, so this is the only instance and nodes can be compared by
        /// reference.
        /// </summary>
        private static readonly EmptyNode s_instance = new EmptyNode();
    }
}
