using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>
    /// The link annotation. Specifies behavior that triggers when an interactive element for the annotation is acted upon.
    /// </summary>
    /// <remarks>
    /// Berween <see cref="Action"/> and <see cref="Dest"/>, the <see cref="Action"/> property has the precedence.
    /// </remarks>
    public class LinkAnnotation : AnnotationBase
    {
        internal LinkAnnotation(IPdfDict pdfObject)
            : base(pdfObject)
        {
        }

        /// <summary>
        /// Create a link with no <see cref="AnnotationBase.Rect"/>, no <see cref="Action"/> and no <see cref="Dest"/>.
        /// </summary>
        /// <remarks>The <see cref="Border"/> of a created annotation consist of width 0 and no dash array. It usually requires a border to be drawn.</remarks>
        public LinkAnnotation()
            : base(PdfName.Std.Link)
        {
            // The three zeros form the PDF Border array: horizontal corner radius, vertical corner
            // radius and width. A width of 0 means a viewer draws no border of its own.
            m_PdfObject.Set(PdfName.Std.Border, new PdfArray(PdfNumber.Std.V0, PdfNumber.Std.V0, PdfNumber.Std.V0));
            // The default color comes from the virtual GetDefaultColor, so the color written here
            // depends on the type being constructed.
            SetColor(GetDefaultColor());
        }

        /// <summary>
        /// Create a link with no <see cref="Action"/> but the specified <paramref name="dest"/>.
        /// The target of the link can be specified by <see cref="Action"/> or <see cref="Dest"/>.
        /// If both are available, <see cref="Action"/> takes precedence.
        /// </summary>
        /// <param name="rect">The rectangle bounding the annotation.</param>
        /// <param name="dest">The destination this link targets.</param>
        public LinkAnnotation(RectangleF rect, DestinationBase dest) :
            this()
        {
            // Rect and Dest are set only after this() has written the Border and color entries.
            Rect = rect;
            Dest = dest;
        }

        /// <summary>
        /// Create a link with no <see cref="Dest"/> but the specified <paramref name="action"/>.
        /// The target of the link can be specified by <see cref="Action"/> or <see cref="Dest"/>.
        /// If both are available, <see cref="Action"/> takes precedence.
        /// </summary>
        /// <param name="rect">The rectangle bounding the annotation.</param>
        /// <param name="action">The action that triggers for this link.</param>
        public LinkAnnotation(RectangleF rect, ActionBase action) :
            this()
        {
            Rect = rect;
            Action = action;
        }

        private protected override void ApplyBorder()
        {
            base.ApplyBorder();
            // The base border is applied first, and then the annotation color is copied from the
            // border color. This keeps the annotation color in step with whatever ApplyBorder left
            // in Border.
            SetColor(Border.m_Color);
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            return new LinkAnnotation(null);
        }

        internal override bool VisitActions(Func<ActionBase, Action<ActionBase>, bool> visit)
        {
            if (!base.VisitActions(visit))
                return false;
            // With no A entry there is nothing to visit. Returning true lets the caller keep
            // walking.
            if (m_PdfObject.Get<IPdfObject>(PdfName.Std.A, true) == null)
                return true;
            // The visitor receives the current action and a setter, so it can replace the action
            // stored under A. Its result decides whether the walk goes on.
            return visit(Action, a => Action = a);
        }

        internal override void BuildAppearance()
        {
            if (Border.NoBorder(null))
                return;
            // An existing appearance form is reused rather than replaced, so other references to
            // it stay valid.
            var fxo = GetAppearanceXObject();
            if (fxo == null)
            {
                // There is no appearance yet, so a border form is created and attached before
                // drawing.
                fxo = CreateBorderXObject();
                SetAppearanceXObject(fxo);
            }
            else
            {
                // The form is sized to the annotation with its origin at 0,0. For example, a Rect
                // of (100, 200, 50, 20) gives bounds (0, 0, 50, 20). The content is then set to
                // null so the border below is the only drawing.
                var r = Rect;
                fxo.Bounds = new RectangleF(0f, 0f, r.Width, r.Height);
                fxo.SetContent(null, false);
            }
            // The identity matrix is used because the bounds are already in the form's own
            // coordinates.
            GcGraphicsExt.DrawBorder(fxo.Graphics, fxo.Bounds, Matrix3x2.Identity, Border);
        }

        internal override void DrawAppearance(Page page, GcGraphics g, Matrix3x2 m, Matrix3x2 dm)
        {
            if (Border.NoBorder(null))
                return;
            // The PDF rectangle is mapped to page coordinates first. Then m is applied while
            // drawing.
            var r = RectHelper.BoundRect(page, PdfRect);
            g.DrawBorder(r, m, Border);
        }

        /// <summary>
        /// Gets or sets a destination to be displayed when the annotation is activated.
        /// </summary>
        public DestinationBase Dest
        {
            get => GrapeCity.Documents.Fonts.PdfObjectHelper.Get<DestinationBase, IPdfObject>(m_PdfObject, PdfName.Std.Dest, Doc, DestinationBase.FromObject);
            set => m_PdfObject.Set(PdfName.Std.Dest, value);
        }

        /// <summary>
        /// Gets or sets an action to be performed when the annotation is activated.
        /// </summary>
        public ActionBase Action
        {
            get => GrapeCity.Documents.Fonts.PdfObjectHelper.Get<ActionBase, IPdfDict>(m_PdfObject, PdfName.Std.A, Doc, ActionBase.Create);
            set => m_PdfObject.Set(PdfName.Std.A, value);
        }

        /// <summary>
        /// Gets or sets the effects to be used when the mouse button is pressed inside the annotation's active area.
        /// </summary>
        public HighlightingMode Highlighting
        {
            get => GetHighlighting();
            set => SetHighlighting(value);
        }

        /// <summary>
        /// The border for the link widget.
        /// </summary>
        public Border Border
        {
            // Only the reference is stored; nothing is written to the dictionary here.
            get => m_Border;
            set => m_Border = value;
        }
    }
}
