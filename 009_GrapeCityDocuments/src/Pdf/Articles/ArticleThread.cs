using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Articles
{
    /// <summary>
    /// An article thread: a chain of beads, rectangles on pages read one after the other (a
    /// column continued on a later page). The beads are read from the chain of the file and
    /// linked again when the document is written.
    /// </summary>
    public class ArticleThread : PdfDictWrapper
    {
        private readonly List<ArticleBead> m_Beads = new List<ArticleBead>();

        public ArticleThread() : base(new PdfDictObject())
        {
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Thread);
        }

        internal ArticleThread(IPdfDict dict) : base(dict)
        {
            var visited = new HashSet<IPdfDict>();
            var first = dict.Get<IPdfDict>(PdfName.Std.F);
            for (var bead = first; bead != null && visited.Add(bead); bead = bead.Get<IPdfDict>(PdfName.Std.N))
                m_Beads.Add(new ArticleBead(bead));
        }

        internal static ArticleThread Create(EldeRaDocument doc, IPdfDict dict) => new ArticleThread(dict);

        /// <summary>The beads of the thread in reading order.</summary>
        public IList<ArticleBead> Beads => m_Beads;

        private IPdfDict Info
        {
            get
            {
                var info = m_PdfObject.Get<IPdfDict>(PdfName.Std.I);
                if (info == null)
                {
                    info = new PdfDict();
                    m_PdfObject.Set(PdfName.Std.I, info);
                }
                return info;
            }
        }

        public string Title
        {
            get => m_PdfObject.Get<IPdfDict>(PdfName.Std.I)?.GetString(PdfName.Std.Title, null);
            set => Info.SetString(PdfName.Std.Title, value);
        }

        public string Author
        {
            get => m_PdfObject.Get<IPdfDict>(PdfName.Std.I)?.GetString(PdfName.Std.Author, null);
            set => Info.SetString(PdfName.Std.Author, value);
        }

        public string Subject
        {
            get => m_PdfObject.Get<IPdfDict>(PdfName.Std.I)?.GetString(PdfName.Std.Subject, null);
            set => Info.SetString(PdfName.Std.Subject, value);
        }

        internal override bool Empty => m_Beads.Count == 0;

        /// <summary>Links the beads into a closed chain (N forward, V back, T the thread on the first).</summary>
        internal void PrepareToWrite()
        {
            m_PdfObject.Set(PdfName.Std.F, m_Beads.Count > 0 ? m_Beads[0] : null);
            for (int i = 0; i < m_Beads.Count; i++)
            {
                var bead = m_Beads[i];
                bead.Link(i == 0 ? this : null, m_Beads[(i + 1) % m_Beads.Count], m_Beads[(i + m_Beads.Count - 1) % m_Beads.Count]);
            }
        }
    }

    /// <summary>
    /// A bead of an article thread: a rectangle (in default user space) on a page.
    /// </summary>
    public class ArticleBead : PdfDictWrapper
    {
        public ArticleBead() : base(new PdfDictObject())
        {
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Bead);
        }

        internal ArticleBead(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>The rectangle of the bead (R) as left, bottom, right, top of the page's space.</summary>
        public RectangleF Bounds
        {
            get
            {
                var r = m_PdfObject.GetFloatArray(PdfName.Std.R);
                return r == null || r.Length < 4 ? RectangleF.Empty : RectangleF.FromLTRB(System.Math.Min(r[0], r[2]), System.Math.Min(r[1], r[3]), System.Math.Max(r[0], r[2]), System.Math.Max(r[1], r[3]));
            }
            set => m_PdfObject.Set(PdfName.Std.R, new PdfArray(value.Left, value.Top, value.Right, value.Bottom));
        }

        /// <summary>The page the bead is on (P).</summary>
        internal IPdfObject PageObject
        {
            get => m_PdfObject.Dict.TryGetValue(PdfName.Std.P, out var p) ? p : null;
            set => m_PdfObject.Set(PdfName.Std.P, value);
        }

        internal void Link(ArticleThread thread, ArticleBead next, ArticleBead previous)
        {
            m_PdfObject.Set(PdfName.Std.T, thread);
            m_PdfObject.Set(PdfName.Std.N, next);
            m_PdfObject.Set(PdfName.Std.V, previous);
        }
    }
}

namespace GrapeCity.Documents.Pdf
{
    using GrapeCity.Documents.Pdf.Articles;

    /// <summary>The article threads of the document (the catalog's Threads array).</summary>
    public class ArticleThreads : PdfCollection<ArticleThread>
    {
        public ArticleThreads()
        {
        }

        /// <summary>The threads stored under key in the catalog; a new empty list put there when missing.</summary>
        internal static ArticleThreads GetOrCreate(EldeRaDocument doc, IPdfDict catalog, PdfName key, PdfWrapperBase owner, bool forceDirect)
        {
            if (catalog.Dict.TryGetValue(key, out var entry) && entry is ArticleThreads existing)
                return existing;
            var threads = Create<ArticleThreads, ArticleThread, IPdfDict>(doc, entry, true, forceDirect, false, ArticleThread.Create);
            catalog.Dict[key] = threads;
            return threads;
        }

        /// <summary>Links the beads of every thread before the document is written.</summary>
        internal void PrepareToWrite()
        {
            foreach (var thread in this)
                thread.PrepareToWrite();
        }

        private protected override PdfCollection<ArticleThread> CreateForMerge(MergeDocumentsData data) => new ArticleThreads();
    }
}
