using System;
using System.Drawing;
using System.IO;
using System.Numerics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A form XObject (PDF 32000-1, 8.10): a content stream with its own bounding box, matrix and
    /// resources, drawn by name from pages, annotations' appearances and other forms.
    /// </summary>
    public partial class FormXObject : PdfDictWrapper
    {
        internal static readonly PdfName s_XObject = PdfName.GetOrCreate("XObject");
        internal static readonly PdfName s_Form = PdfName.GetOrCreate("Form");
        internal static readonly PdfName s_BBox = PdfName.GetOrCreate("BBox");
        internal static readonly PdfName s_Matrix = PdfName.GetOrCreate("Matrix");
        internal static readonly PdfName s_FormType = PdfName.GetOrCreate("FormType");

        private EldeRaDocument m_Doc;
        private EldeRaGraphics m_Graphics;
        private MemoryStream m_GraphicsStream;

        /// <summary>Wraps the stream dictionary of a form read from a document.</summary>
        internal FormXObject(EldeRaDocument doc, IPdfDict dict) : base(dict)
        {
            m_Doc = doc;
        }

        /// <summary>Initializes a new, empty form with the given bounds (its BBox).</summary>
        public FormXObject(EldeRaDocument doc, RectangleF bounds) : base(NewStream())
        {
            m_Doc = doc;
            Bounds = bounds;
        }

        private static StreamPdfObject NewStream()
        {
            var s = new StreamPdfObject();
            s.Set(PdfName.Std.Type, s_XObject);
            s.Set(PdfName.Std.Subtype, s_Form);
            return s;
        }

        /// <summary>Gets the document of the form.</summary>
        public EldeRaDocument Doc => m_Doc;

        /// <summary>Gets or sets the bounding box of the form (BBox) in form space, y up.</summary>
        public RectangleF Bounds
        {
            get
            {
                var a = m_PdfObject.GetFloatArray(s_BBox, true);
                if (a == null || a.Length < 4)
                    return RectangleF.Empty;
                float x1 = Math.Min(a[0], a[2]), x2 = Math.Max(a[0], a[2]);
                float y1 = Math.Min(a[1], a[3]), y2 = Math.Max(a[1], a[3]);
                return new RectangleF(x1, y1, x2 - x1, y2 - y1);
            }
            set
            {
                m_PdfObject.Set(s_BBox, new PdfArray(value.Left, value.Top, value.Right, value.Bottom));
                if (m_Graphics != null)
                    m_Graphics.CanvasSize = value.Size;
            }
        }

        /// <summary>Gets or sets the matrix from form space to the space the form is drawn in (Matrix; identity when missing).</summary>
        public Matrix3x2 Matrix
        {
            get
            {
                var a = m_PdfObject.GetFloatArray(s_Matrix, true);
                if (a == null || a.Length < 6)
                    return Matrix3x2.Identity;
                return new Matrix3x2(a[0], a[1], a[2], a[3], a[4], a[5]);
            }
            set
            {
                if (value.IsIdentity)
                    m_PdfObject.Set(s_Matrix, null);
                else
                    m_PdfObject.Set(s_Matrix, new PdfArray(value.M11, value.M12, value.M21, value.M22, value.M31, value.M32));
            }
        }

        /// <summary>
        /// Gets the graphics that draws on the form, on a canvas of the size of <see cref="Bounds"/>
        /// with y going down from its top. Its drawing is appended to the form's content when the
        /// graphics is disposed or the form's content is read or set.
        /// </summary>
        public EldeRaGraphics Graphics
        {
            get
            {
                if (m_Graphics == null)
                {
                    m_GraphicsStream = new MemoryStream();
                    var resources = m_PdfObject.Get<IPdfDict>(PdfName.Std.Resources, true);
                    var g = new EldeRaGraphics(new ContentWriter(m_Doc, m_GraphicsStream, resources, false), Bounds.Size);
                    var fonts = resources?.Get<IPdfDict>(PdfName.Std.Font, true);
                    if (fonts != null)
                        foreach (var key in fonts.Dict.Keys)
                            g.ReserveResourceName(key.AsString());
                    g.Disposed += OnGraphicsDisposed;
                    m_Graphics = g;
                }
                return m_Graphics;
            }
        }

        private void OnGraphicsDisposed(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, m_Graphics))
                FlushGraphics();
        }

        /// <summary>Appends what the current graphics drew to the content, and its fonts, graphics states and images to the resources.</summary>
        internal void FlushGraphics()
        {
            var g = m_Graphics;
            if (g == null)
                return;
            m_Graphics = null;
            g.Disposed -= OnGraphicsDisposed;
            g.FinishContent();
            var bytes = m_GraphicsStream.ToArray();
            m_GraphicsStream = null;
            if (bytes.Length > 0)
                SetContentCore(new MemoryStream(bytes), true);
            AddFontResources(m_PdfObject, g);
        }

        /// <summary>
        /// Adds the fonts, graphics states and images a graphics drew with to the Font, ExtGState
        /// and XObject entries of a resources holder's Resources.
        /// </summary>
        internal static void AddFontResources(IPdfDict owner, EldeRaGraphics g)
        {
            AddResources(owner, PdfName.Std.Font, g.BuildFontResources());
            AddResources(owner, PdfName.Std.ExtGState, g.BuildExtGStateResources());
            AddResources(owner, PdfName.Std.XObject, g.BuildXObjectResources());
            AddResources(owner, PdfName.Std.Pattern, g.BuildPatternResources());
        }

        private static void AddResources(IPdfDict owner, PdfName category, PdfDict entries)
        {
            if (entries == null || entries.Dict.Count == 0)
                return;
            var resources = owner.Get<IPdfDict>(PdfName.Std.Resources, true);
            if (resources == null)
            {
                resources = new PdfDict();
                owner.Set(PdfName.Std.Resources, resources);
            }
            var dict = resources.Get<IPdfDict>(category, true);
            if (dict == null)
            {
                dict = new PdfDict();
                resources.Set(category, dict);
            }
            foreach (var kv in entries.Dict)
                dict.Set(kv.Key, kv.Value);
        }

        /// <summary>Gets the decoded content of the form (what a pending graphics drew included).</summary>
        public Stream GetStream()
        {
            FlushGraphics();
            return (m_PdfObject as PdfStreamObjectBase)?.GetStream() ?? new MemoryStream(Array.Empty<byte>(), false);
        }

        /// <summary>
        /// Sets the content of the form to the data of a stream (from its start), or empties it for
        /// null; with append the data goes after the content the form has. A graphics not yet
        /// disposed is finished first, so its drawing is kept (or dropped) like the old content.
        /// </summary>
        public void SetContent(Stream content, bool append)
        {
            FlushGraphics();
            SetContentCore(content, append);
        }

        private void SetContentCore(Stream content, bool append)
        {
            if (!(m_PdfObject is StreamPdfObject stream))
                throw new NotSupportedException("The content of this form cannot be replaced.");
            var ms = new MemoryStream();
            if (append)
            {
                var old = stream.GetData();
                if (old != null && old.Length > 0)
                {
                    ms.Write(old, 0, old.Length);
                    if (old[old.Length - 1] != (byte)'\n')
                        ms.WriteByte((byte)'\n');
                }
            }
            if (content != null)
            {
                if (content.CanSeek)
                    content.Seek(0, SeekOrigin.Begin);
                content.CopyTo(ms);
            }
            stream.SetData(ms);
        }
    }
}
