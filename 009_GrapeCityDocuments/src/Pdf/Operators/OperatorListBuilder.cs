using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Spec;
using PdfFont = GrapeCity.Documents.Pdf.Text.Font;

namespace GrapeCity.Documents.Pdf.Operators
{
    /// <summary>
    /// Reads a content stream into its operator model: an <see cref="OperatorList"/> in which
    /// each operator keeps the graphics state it ran in. Text shows hold their glyph runs, paths
    /// their outline, Do on a form the operators of the form (read with the form's resources and
    /// matrix), and state operators their typed operands; the rest are kept as read.
    /// </summary>
    internal class OperatorListBuilder : ContentProcessor
    {
        /// <summary>The operators read.</summary>
        public readonly OperatorList Result = new OperatorList();

        /// <summary>How deep forms may nest before their content is no longer read (forms that draw themselves).</summary>
        private const int MaxFormDepth = 32;

        private readonly int m_Depth;
        /// <summary>Whether the content of form XObjects is read into their Do operators.</summary>
        private bool m_ReadForms = true;
        private OperatorBase m_Made;
        private PdfFont.TextLayout2 m_Layout;
        private GraphicsContext m_LayoutState;
        private PathBuilder m_Path;
        private bool m_PathWritten;
        /// <summary>The marked content begun and not ended: BDC operators, null for BMC.</summary>
        private readonly List<BeginMarkedContentWithParams> m_OpenMarked = new List<BeginMarkedContentWithParams>();

        public OperatorListBuilder(ContentSource source, Matrix3x2 matrix, PageResources resources, RenderOptions options, ViewState viewState)
            : this(source, matrix, resources, options, viewState, 0)
        {
        }

        private OperatorListBuilder(ContentSource source, Matrix3x2 matrix, PageResources resources, RenderOptions options, ViewState viewState, int depth)
            : base(source, matrix, resources, options, viewState)
        {
            m_Depth = depth;
        }

        /// <summary>
        /// Reads the operators of a page: its content streams (as one), with its resources, in the
        /// page's space (y up, origin at the bottom left of the media box).
        /// </summary>
        public static OperatorList Build(Page page, ViewState viewState = null, RenderOptions options = RenderOptions.Ignore)
        {
            using (var stream = page.GetStream())
            {
                if (stream == null)
                    return new OperatorList();
                var builder = new OperatorListBuilder(new ContentSource(page.Doc, stream, (options & RenderOptions.Throw) == 0), Matrix3x2.Identity, page.InternalResources, options, viewState);
                builder.Process();
                return builder.Result;
            }
        }

        /// <summary>
        /// Reads the operators of a page in the device space of the given resolutions (pixels,
        /// origin at the top left of the shown page, y down), as the text map measures them.
        /// </summary>
        public static OperatorList Build(Page page, ViewState viewState, float dpiX, float dpiY, RenderOptions options)
        {
            using (var stream = page.GetStream())
            {
                if (stream == null)
                    return new OperatorList();
                var builder = new OperatorListBuilder(new ContentSource(page.Doc, stream, (options & RenderOptions.Throw) == 0), page.GetUserToDeviceMatrix(dpiX, dpiY, false), page.InternalResources, options, viewState);
                builder.Process();
                return builder.Result;
            }
        }

        /// <summary>
        /// Reads the operators of content with the given matrix and resources; without readForms
        /// the Do operators of forms are kept without the forms' operators.
        /// </summary>
        public static OperatorList Build(ContentSource content, Matrix3x2 matrix, PageResources resources, RenderOptions options, ViewState viewState, bool readForms)
        {
            var builder = new OperatorListBuilder(content, matrix, resources, options, viewState) { m_ReadForms = readForms };
            builder.Process();
            return builder.Result;
        }

        /// <summary>Reads the operators of a content stream with the given resources and matrix.</summary>
        public static OperatorList Build(EldeRaDocument doc, Stream content, PageResources resources, Matrix3x2 matrix, ViewState viewState = null, RenderOptions options = RenderOptions.Ignore)
        {
            var builder = new OperatorListBuilder(new ContentSource(doc, content, (options & RenderOptions.Throw) == 0), matrix, resources, options, viewState);
            builder.Process();
            return builder.Result;
        }

        private GraphicsContext Snapshot() => State.Copy();

        #region hooks

        protected override void ShowTextArray(PdfArray array)
        {
            m_LayoutState = Snapshot();
            m_Layout = State.Font?.Layout(this, array, true);
        }

        protected override void PaintPath(bool stroke, PaintMode? fill)
        {
            m_Path = CurrentPath.Clone();
        }

        protected override void EndPath()
        {
            m_Path = CurrentPath.Clone();
        }

        protected override void ClipNonZero()
        {
            m_Path = CurrentPath.Clone();
        }

        protected override void ClipEvenOdd()
        {
            m_Path = CurrentPath.Clone();
        }

        protected override void DoImage(PdfName name, PdfImageBase image)
        {
            m_Made = new DoImage(name, Snapshot(), Resources, image);
        }

        protected override void InlineImage(PdfDict dict, byte[] data)
        {
            m_Made = new InlineImage(new PdfInlineImage(Document, dict, data), Snapshot(), Resources);
        }

        protected override void DrawFormXObject(PdfName name, FormXObject form)
        {
            var state = Snapshot();
            var op = new DoFormXObject(name, state, Resources, form);
            if (m_ReadForms && m_Depth < MaxFormDepth)
            {
                var matrix = form.Matrix * State.Ctm;
                using (var stream = form.GetStream())
                {
                    var nested = new OperatorListBuilder(new ContentSource(Document, stream, (Options & RenderOptions.Throw) == 0), matrix, form.InternalResources ?? Resources, Options, ViewState, m_Depth + 1);
                    // The form runs with the state of the caller, its matrix put before the CTM.
                    nested.State.CopyFrom(State);
                    nested.State.Ctm = matrix;
                    nested.State.StartMatrix = matrix;
                    // The CTM relative to the page's space takes the form's matrix too, as the renderer does.
                    nested.State.RelativeCtm = form.Matrix * State.RelativeCtm;
                    nested.Process();
                    op.Operators = nested.Result;
                }
            }
            m_Made = AsImage(op) ?? (OperatorBase)op;
        }

        /// <summary>
        /// A form whose only painting is one image (with q, Q and cm around it) is seen as that
        /// image; null for other forms.
        /// </summary>
        private static DoImageWrapper AsImage(DoFormXObject op)
        {
            DoImage image = null;
            foreach (var inner in op.Operators)
            {
                if (inner is DoImage di && image == null)
                    image = di;
                else if (!(inner is GenericOperator g && (g.Name == "q" || g.Name == "Q" || g.Name == "cm")))
                    return null;
            }
            return image == null ? null : new DoImageWrapper(op.XObjectName, op.GraphicsState, op.ResourceContext, op.FormXObject, image);
        }

        protected override void BeginMarkedContent(PdfName tag)
        {
            base.BeginMarkedContent(tag);
            m_Made = new BeginMarkedContent(tag);
        }

        protected override void BeginMarkedContentWithParams(PdfName tag, IPdfDict properties, PdfName propertiesName)
        {
            base.BeginMarkedContentWithParams(tag, properties, propertiesName);
            if (tag != null && tag.AsString() == "OC" && properties is OptionalContentIdentifier layer)
                m_Made = new BeginLayer(tag, properties, propertiesName, layer, ViewState == null || ViewState.IsLayerActive(layer));
            else
                m_Made = new BeginMarkedContentWithParams(tag, properties, propertiesName);
        }

        protected override void EndMarkedContent()
        {
            base.EndMarkedContent();
            m_Made = new EndMarkedContent();
        }

        #endregion

        private static float Num(List<IPdfObject> ops, int fromEnd) => ops.Count > fromEnd && ops[ops.Count - 1 - fromEnd] is IPdfNumber n ? n.AsFloat() : 0f;

        private static PdfName LastName(List<IPdfObject> ops, int fromEnd = 0) => ops.Count > fromEnd ? ops[ops.Count - 1 - fromEnd] as PdfName : null;

        protected override void OperatorDone(string op, List<IPdfObject> operands)
        {
            var made = m_Made ?? Make(op, operands);
            m_Made = null;
            m_Layout = null;
            m_LayoutState = null;
            if (made == null)
                return;
            Result.Add(made);
            // Each open marked-content sequence (BDC) holds the operators up to its EMC too.
            if (made is EndMarkedContent)
            {
                if (m_OpenMarked.Count > 0)
                    m_OpenMarked.RemoveAt(m_OpenMarked.Count - 1);
            }
            foreach (var open in m_OpenMarked)
                if (open != null)
                    open.Operators.Add(made);
            if (made is BeginMarkedContentWithParams bdc)
                m_OpenMarked.Add(bdc);
            else if (made is BeginMarkedContent)
                m_OpenMarked.Add(null);
        }

        private OperatorBase Make(string op, List<IPdfObject> ops)
        {
            switch (op)
            {
                case "Tj":
                    return ops.Count > 0 && ops[ops.Count - 1] is PdfString s1 ? new ShowText(m_Layout, m_LayoutState, s1) : Generic(op, ops);
                case "'":
                    return ops.Count > 0 && ops[ops.Count - 1] is PdfString s2 ? new ShowText1(m_Layout, m_LayoutState, s2) : Generic(op, ops);
                case "\"":
                    return ops.Count > 0 && ops[ops.Count - 1] is PdfString s3 ? new ShowText2(Num(ops, 2), Num(ops, 1), m_Layout, m_LayoutState, s3) : Generic(op, ops);
                case "TJ":
                    return ops.Count > 0 && ops[ops.Count - 1] is PdfArray a ? new ShowTextGlyphPositioning(m_Layout, m_LayoutState, a) : Generic(op, ops);

                case "S": case "s": case "f": case "F": case "f*": case "B": case "B*": case "b": case "b*": case "n":
                    {
                        var path = new PathOperator(op, m_Path ?? new PathBuilder(), Snapshot());
                        // After W or W* the path was written with the clip operator.
                        path.WritesPath = !m_PathWritten;
                        m_Path = null;
                        m_PathWritten = false;
                        return path;
                    }
                case "W": case "W*":
                    {
                        var path = new PathOperator(op, m_Path ?? new PathBuilder(), Snapshot());
                        m_Path = null;
                        m_PathWritten = true;
                        return path;
                    }
                // Path construction is kept in the path of the operator that ends it.
                case "m": case "l": case "c": case "v": case "y": case "h": case "re":
                    return null;

                case "Tc": return new SetCharacterSpacing(Num(ops, 0));
                case "Tw": return new SetWordSpacing(Num(ops, 0));
                case "w": return new SetLineWidth(Num(ops, 0));
                case "M": return new SetMiterLimit(Num(ops, 0));
                case "J": return new SetLineCapStyle((LineCapStyle)(int)Num(ops, 0));
                case "j": return new SetLineJoinStyle((LineJoinStyle)(int)Num(ops, 0));
                case "T*": return MoveToStartNextLine.Instance;
                case "Tr": return new SetTextRenderingMode((int)Num(ops, 0));
                case "d": return new SetLineDashPattern(State.DashPhase, State.DashArray);
                case "Tm": return new SetTextMatrix(State.TextLineMatrix);
                case "Tf": return new SetTextFontAndSize(State.Font, LastName(ops, 1), Num(ops, 0));
                case "gs":
                    {
                        var name = LastName(ops);
                        return new SetGraphicsState(name, name == null ? null : Resources?.GetExtGState(name));
                    }
                case "CS":
                    return new SetColorSpaceStroking(LastName(ops), State.StrokePaint?.Space);
                case "cs":
                    return new SetColorSpaceNonStroking(LastName(ops), State.FillPaint?.Space);
                case "SC": return new SetColor1Stroking(State.StrokePaint);
                case "SCN": return new SetColor2Stroking(State.StrokePaint);
                case "sc": return new SetColor1NonStroking(State.FillPaint);
                case "scn": return new SetColor2NonStroking(State.FillPaint);
                case "G": return new SetColorGrayStroking(State.StrokePaint);
                case "g": return new SetColorGrayNonStroking(State.FillPaint);
                case "RG": return new SetColorRGBStroking(State.StrokePaint);
                case "rg": return new SetColorRGBNonStroking(State.FillPaint);
                case "K": return new SetColorCMYKStroking(State.StrokePaint);
                case "k": return new SetColorCMYKNonStroking(State.FillPaint);
            }
            return Generic(op, ops);
        }

        private static OperatorBase Generic(string op, List<IPdfObject> ops) => new GenericOperator(op, ops.ToArray());
    }

    /// <summary>
    /// The optional content state of a walk over an operator list: the layers begun (BDC /OC) and
    /// the other marked content between them, so that the layer of an operator and whether it
    /// shows are known.
    /// </summary>
    internal class GraphicsState
    {
        /// <summary>A begun layer: the group (or membership) and whether it shows with its parents.</summary>
        internal sealed class LayerEntry
        {
            public readonly OptionalContentIdentifier Layer;
            public readonly bool IsVisible;

            public LayerEntry(OptionalContentIdentifier layer, bool isVisible)
            {
                Layer = layer;
                IsVisible = isVisible;
            }
        }

        // One entry per begun marked content: the layer for BDC /OC, null for other marked content.
        private readonly List<LayerEntry> m_Stack = new List<LayerEntry>();

        /// <summary>Gets the innermost layer begun; null when the content is in no layer.</summary>
        public LayerEntry CurrentLayer
        {
            get
            {
                for (int i = m_Stack.Count - 1; i >= 0; i--)
                    if (m_Stack[i] != null)
                        return m_Stack[i];
                return null;
            }
        }

        /// <summary>Begins a layer; it shows only when it is active and the layer around it shows.</summary>
        public void BeginLayer(OptionalContentIdentifier layer, bool active)
        {
            var parent = CurrentLayer;
            m_Stack.Add(new LayerEntry(layer, active && (parent == null || parent.IsVisible)));
        }

        /// <summary>Begins marked content that is no layer.</summary>
        public void BeginMarkedContent() => m_Stack.Add(null);

        /// <summary>Ends the innermost marked content (a layer or other).</summary>
        public void EndMarkedContent()
        {
            if (m_Stack.Count > 0)
                m_Stack.RemoveAt(m_Stack.Count - 1);
        }
    }
}
