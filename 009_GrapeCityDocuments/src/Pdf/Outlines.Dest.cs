using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    // Reads destinations through DocAction.b (DocAction.Factory.cs).
    public partial class OutlineNode
    {
        /// <summary>Makes a node with the title, going to dest.</summary>
        public OutlineNode(string title, IDestination dest)
            : this()
        {
            Title = title;
            Dest = dest;
        }

        /// <summary>Where the node goes (the Dest entry: an explicit destination or a name); null when it does an action.</summary>
        public IDestination Dest
        {
            get
            {
                if (m_Dest == null && m_PdfObject.Get<IPdfObject>(PdfName.Std.Dest) is IPdfObject value)
                    m_Dest = DocAction.CreateDestination(m_Doc, value) as IDestination;
                return m_Dest;
            }
            set
            {
                m_Dest = value;
                m_PdfObject.Set(PdfName.Std.Dest, value as IPdfObject);
                if (value != null)
                {
                    m_Action = null;
                    m_PdfObject.Set(PdfName.Std.A, null);
                }
            }
        }
    }
}

namespace GrapeCity.Documents.Fonts
{
    using GrapeCity.Documents.Pdf;

    /// <summary>The named destinations of the Names dictionary (its Dests name tree).</summary>
    internal sealed class DestinationTree : NameTreeView<IDestination>
    {
        private DestinationTree(EldeRaDocument doc, IPdfDict dict)
            : base(doc, dict, Wrap)
        {
        }

        /// <summary>A value is a destination, or a dictionary whose D entry is one.</summary>
        private static IDestination Wrap(EldeRaDocument doc, IPdfObject value)
        {
            if (value is IPdfDict dict && !(value is IPdfArray))
                value = dict.Get<IPdfObject>(PdfName.Std.D);
            return value == null ? null : DocAction.CreateDestination(doc, value) as IDestination;
        }

        /// <summary>The tree stored under key in the Names dictionary, put there when missing.</summary>
        internal static DestinationTree GetOrCreate(EldeRaDocument doc, IPdfDict names, PdfName key)
        {
            return GetOrCreate(doc, names, key, (d, dict) => new DestinationTree(d, dict));
        }
    }
}
