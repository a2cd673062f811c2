#nullable enable

using System;
using System.Drawing;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// How a link or widget looks while the mouse button is held down on it (H, PDF 1.7,
    /// table 173).
    /// </summary>
    public enum HighlightingMode
    {
        /// <summary>No highlighting (N).</summary>
        None,
        /// <summary>The contents of the annotation rectangle are inverted (I), the default.</summary>
        Invert,
        /// <summary>The border of the annotation is inverted (O).</summary>
        Outline,
        /// <summary>The annotation looks pushed below the surface of the page (P).</summary>
        Push,
    }

    public abstract partial class AnnotationBase
    {
        private static readonly PdfName s_H = PdfName.GetOrCreate("H");
        private static readonly PdfName s_Border = PdfName.GetOrCreate("Border");
        private static readonly PdfName s_W = PdfName.GetOrCreate("W");
        private static readonly PdfName s_D = PdfName.GetOrCreate("D");

        private Border? m_BorderValue;

        /// <summary>Gets or sets the border of the annotation, read from BS or Border when first needed.</summary>
        private protected Border m_Border
        {
            get => m_BorderValue ??= Border.FromDict(m_PdfObject);
            set => m_BorderValue = value;
        }

        /// <summary>
        /// Builds the normal appearance (the AP N form) of the annotation from its properties; the
        /// base has none to build. A kind that draws itself overrides it (a link draws its border).
        /// </summary>
        internal virtual void BuildAppearance()
        {
        }

        /// <summary>Gets the document of the annotation: that of its page; null when it is on none.</summary>
        internal EldeRaDocument? Doc => Page?.Doc;

        /// <summary>Gets the rectangle of the annotation in PDF space (Rect), y up.</summary>
        internal RectangleF PdfRect => Rect;

        private FormXObject? m_AppearanceXObject;

        /// <summary>Gets the normal appearance (AP N) as a form; null when it has none or it is a state dictionary.</summary>
        internal FormXObject? GetAppearanceXObject()
        {
            if (m_AppearanceXObject != null)
                return m_AppearanceXObject;
            if (!TryGetAppearanceDict(out var ap))
                return null;
            var n = ap.Get<IPdfDict>(PdfName.Std.N, true);
            if (n is PdfStreamObjectBase)
                m_AppearanceXObject = new FormXObject(Doc!, n);
            return m_AppearanceXObject;
        }

        /// <summary>Sets a form as the normal appearance (AP N); returns whether it changed.</summary>
        internal bool SetAppearanceXObject(FormXObject? fxo)
        {
            if (ReferenceEquals(fxo, m_AppearanceXObject) && fxo != null)
                return false;
            m_AppearanceXObject = fxo;
            var ap = m_PdfObject.Get<IPdfDict>(AnnotNames.AP, true);
            if (fxo == null)
            {
                ap?.Set(PdfName.Std.N, null);
                return true;
            }
            if (ap == null)
            {
                ap = new PdfDict();
                m_PdfObject.Set(AnnotNames.AP, ap);
            }
            ap.Set(PdfName.Std.N, fxo.PdfObject);
            return true;
        }

        /// <summary>Makes an empty form of the size of the annotation, for its appearance.</summary>
        internal FormXObject CreateBorderXObject()
        {
            var r = Rect;
            return new FormXObject(Doc!, new RectangleF(0f, 0f, r.Width, r.Height));
        }

        /// <summary>Rebuilds the appearance after a property changed; by default <see cref="BuildAppearance"/>.</summary>
        internal virtual void UpdateAppearance() => BuildAppearance();

        /// <summary>
        /// Draws the annotation straight on a page's graphics (when a page is rendered or its
        /// annotations are flattened) with m mapping the page to the graphics and dm the device
        /// matrix; the base draws nothing.
        /// </summary>
        internal virtual void DrawAppearance(Page page, GrapeCity.Documents.Drawing.GcGraphics g, System.Numerics.Matrix3x2 m, System.Numerics.Matrix3x2 dm)
        {
        }

        /// <summary>Draws the annotation on a page; by default <see cref="DrawAppearance"/>.</summary>
        internal virtual void DrawOnPage(Page page, GrapeCity.Documents.Drawing.GcGraphics g, System.Numerics.Matrix3x2 m, System.Numerics.Matrix3x2 dm)
            => DrawAppearance(page, g, m, dm);

        /// <summary>Gets the color a new annotation of the kind gets: black unless a kind says otherwise.</summary>
        private protected virtual Color GetDefaultColor() => Color.Black;

        /// <summary>Gets the color of the annotation (C).</summary>
        private protected Color GetColor() => j();

        /// <summary>Sets the color of the annotation (C); returns false when it was that color already.</summary>
        private protected bool SetColor(Color value)
        {
            if (GetColor().ToArgb() == value.ToArgb() && (value.A == 0) == !m_PdfObject.ContainsKey(PdfName.Std.C))
                return false;
            k(value);
            return true;
        }

        /// <summary>Gets the highlighting mode (H); Invert when not given.</summary>
        private protected HighlightingMode GetHighlighting()
        {
            switch (m_PdfObject.GetName(s_H)?.AsString())
            {
                case "N": return HighlightingMode.None;
                case "O": return HighlightingMode.Outline;
                case "P": return HighlightingMode.Push;
                default: return HighlightingMode.Invert;
            }
        }

        /// <summary>Sets the highlighting mode (H); Invert, the default, removes the entry.</summary>
        private protected void SetHighlighting(HighlightingMode value)
        {
            if (value == HighlightingMode.Invert)
                m_PdfObject.Remove(s_H);
            else
                m_PdfObject.Set(s_H, PdfName.GetOrCreate(value == HighlightingMode.None ? "N" : value == HighlightingMode.Outline ? "O" : "P"));
        }

        /// <summary>
        /// Writes the border into the dictionary: the border style dictionary (BS: width, style,
        /// dash pattern), and the width in the older Border array.
        /// </summary>
        private protected virtual void ApplyBorder()
        {
            var border = m_Border;
            var bs = new PdfDict();
            bs.Set(s_W, new PdfNumber(border.Width));
            string style = border.Style switch
            {
                BorderStyle.Dashed => "D",
                BorderStyle.Beveled => "B",
                BorderStyle.Inset => "I",
                BorderStyle.Underline => "U",
                _ => "S",
            };
            bs.Set(PdfName.Std.S, PdfName.GetOrCreate(style));
            if (border.Style == BorderStyle.Dashed && border.DashPattern != null && border.DashPattern.Length > 0)
                bs.Set(s_D, new PdfArray(border.DashPattern));
            m_PdfObject.Set(AnnotNames.BS, bs);
            m_PdfObject.Set(s_Border, new PdfArray(0f, 0f, border.Width));
        }

        /// <summary>
        /// Calls the visitor for each action of the annotation's additional actions (AA) with a
        /// setter that replaces it; stops and returns false as soon as the visitor does.
        /// </summary>
        internal virtual bool VisitActions(Func<ActionBase, Action<ActionBase>, bool> visit)
        {
            if (!m_PdfObject.TryGet<IPdfDict>(PdfName.Std.AA, out var aa, true))
                return true;
            foreach (var key in new System.Collections.Generic.List<PdfName>(aa.Dict.Keys))
            {
                var action = aa.Get<IPdfDict>(key, true) is IPdfDict dict ? ActionBase.FromPdfDict(Page?.Doc, dict) : null;
                if (action == null)
                    continue;
                var k = key;
                if (!visit(action, a => aa.Set(k, a)))
                    return false;
            }
            return true;
        }
    }
}
