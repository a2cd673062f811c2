using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Spec;
using PdfFont = GrapeCity.Documents.Pdf.Text.Font;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// How errors in content are handled and what is processed.
    /// </summary>
    [Flags]
    internal enum RenderOptions
    {
        /// <summary>Errors are skipped.</summary>
        Ignore = 0,
        /// <summary>Errors throw.</summary>
        Throw = 1,
        /// <summary>Errors throw with the operator and its position.</summary>
        Detailed = 2 | Throw,
        /// <summary>The same as <see cref="Throw"/>.</summary>
        ThrowExceptions = Throw,
        /// <summary>Operators are checked strictly (their operand counts and types).</summary>
        Strict = 4,
        /// <summary>Paint operators are carried out (not only state and text).</summary>
        Render = 8,
        /// <summary>Only text operators are carried out.</summary>
        TextOnly = 16,
        /// <summary>Ignore, as content scanners use it.</summary>
        b = Ignore,
        /// <summary>Ignore with the text operators only, as font scanners use it.</summary>
        c = TextOnly,
    }

    /// <summary>
    /// The fill rule of a path.
    /// </summary>
    internal enum PaintMode
    {
        /// <summary>Inside where the outline winds around a point a non-zero number of times (f, W).</summary>
        NonZero,
        /// <summary>Inside where a ray crosses the outline an odd number of times (f*, W*).</summary>
        EvenOdd,
    }

    /// <summary>
    /// Runs the operators of a content stream with their graphics state (PDF 1.7, 8 and 9): the
    /// current transformation matrix, the text state, colors, the path being built and the marked
    /// content; what is painted goes to the virtual methods that the subclasses (renderers, text
    /// and layout analysers, resource scanners) override.
    /// </summary>
    internal abstract partial class ContentProcessor
    {
        /// <summary>Maps the unit square of an image to its placement: y goes down in image space.</summary>
        internal static readonly Matrix3x2 ImageMatrix = new Matrix3x2(1, 0, 0, -1, 0, 1);

        /// <summary>The same matrix as <see cref="ImageMatrix"/>.</summary>
        internal static Matrix3x2 ImageSpaceMatrix => ImageMatrix;

        /// <summary>The same matrix as <see cref="ImageMatrix"/>.</summary>
        internal static Matrix3x2 r => ImageMatrix;

        private readonly List<IPdfObject> m_Operands = new List<IPdfObject>();
        private int m_MarkedDepth;
        /// <summary>The clip W or W* asked for, applied when the path is painted (or ended with n).</summary>
        private PaintMode? m_PendingClip;
        private readonly Stack<bool> m_MarkedVisible = new Stack<bool>();

        protected ContentProcessor(ContentSource source, Matrix3x2 matrix, PageResources resources, RenderOptions options, ViewState viewState)
        {
            Content = source;
            InitialMatrix = matrix;
            BaseMatrix = matrix;
            FormMatrix = matrix;
            Resources = resources;
            Options = options;
            ViewState = viewState;
            State = new GraphicsContext { Ctm = matrix, StartMatrix = matrix };
        }


        #region state

        /// <summary>Gets or sets the content being read.</summary>
        internal ContentSource Content { get; set; }

        /// <summary>Gets the document of the content.</summary>
        internal EldeRaDocument Document => Content?.Document;

        /// <summary>Gets or sets the resources the names of the content refer to.</summary>
        internal PageResources Resources { get; set; }

        internal RenderOptions Options { get; }

        internal ViewState ViewState { get; }

        /// <summary>The matrix the content started with (from its space to the device).</summary>
        internal Matrix3x2 InitialMatrix { get; }

        /// <summary>The matrix of the page, under any form being drawn.</summary>
        internal Matrix3x2 BaseMatrix { get; set; }

        /// <summary>The matrix of the page, under any form being drawn (the same as <see cref="BaseMatrix"/>; shading patterns map to it).</summary>
        internal Matrix3x2 b => BaseMatrix;

        /// <summary>The matrix of the form XObject being drawn (its CTM at the Do operator).</summary>
        internal Matrix3x2 FormMatrix { get; set; }

        /// <summary>Gets or sets the current graphics state.</summary>
        internal GraphicsContext State { get; set; }

        /// <summary>The current graphics state (the same as <see cref="State"/>).</summary>
        internal GraphicsContext CurrentState => State;

        /// <summary>The current text state, which is part of the graphics state.</summary>
        internal GraphicsContext TextState => State;

        /// <summary>The current graphics state (the name the font code uses).</summary>
        internal GraphicsContext d => State;

        /// <summary>The current graphics state (the name the image scanners use).</summary>
        internal GraphicsContext u => State;

        /// <summary>
        /// The resources of the content around the form being run (outermost first); a name not
        /// found in <see cref="Resources"/> is looked up in them, innermost first.
        /// </summary>
        internal readonly List<PageResources> ResourceStack = new List<PageResources>();

        /// <summary>Looks a resource up in the current resources, then in those of the content around them.</summary>
        private T Lookup<T>(Func<PageResources, T> get) where T : class
        {
            var found = Resources == null ? null : get(Resources);
            for (int i = ResourceStack.Count - 1; found == null && i >= 0; i--)
                if (ResourceStack[i] != null)
                    found = get(ResourceStack[i]);
            return found;
        }

        /// <summary>The saved graphics states (q).</summary>
        internal readonly Stack<GraphicsContext> StateStack = new Stack<GraphicsContext>();

        /// <summary>The path being built.</summary>
        internal PathBuilder CurrentPath { get; set; } = new PathBuilder();

        /// <summary>Saves the graphics state (q).</summary>
        internal void PushState()
        {
            StateStack.Push(State);
            State = State.Copy();
            State.ClipCount = 0;
            // Content run inside (a pattern cell, a glyph, a form painted as the path is) builds
            // its own paths: the path being painted is kept aside until Q.
            m_SavedPaths.Push((CurrentPath, m_PendingClip));
            CurrentPath = new PathBuilder();
            m_PendingClip = null;
        }

        /// <summary>Restores the graphics state saved last (Q), undoing the clips set since.</summary>
        internal void PopState()
        {
            if (StateStack.Count == 0)
                return;
            for (int i = 0; i < State.ClipCount; i++)
                PopClip();
            var mask = State.ActiveSoftMask;
            State = StateStack.Pop();
            // A soft mask set since the q ends with it: the surface gets back the one saved.
            if (!ReferenceEquals(mask, State.ActiveSoftMask))
                SetSoftMask(State.ActiveSoftMask);
            if (m_SavedPaths.Count > 0)
                (CurrentPath, m_PendingClip) = m_SavedPaths.Pop();
        }

        /// <summary>The paths (and pending clips) of the states saved by <see cref="PushState"/>.</summary>
        private readonly Stack<(PathBuilder, PaintMode?)> m_SavedPaths = new Stack<(PathBuilder, PaintMode?)>();

        /// <summary>Returns false while the content is in marked content of a hidden layer.</summary>
        internal bool IsContentVisible() => m_MarkedVisible.Count == 0 || m_MarkedVisible.Peek();

        /// <summary>Returns true when paint operators are to be carried out here.</summary>
        internal bool CanPaint() => IsContentVisible();

        /// <summary>Gets the text matrix (Tm).</summary>
        internal Matrix3x2 GetTextMatrix() => State.GetTextMatrix();

        /// <summary>Gets the text rendering matrix: text space to the device.</summary>
        internal Matrix3x2 GetTextRenderingMatrix() => State.GetTextRenderingMatrix();

        /// <summary>The text rendering matrix (<see cref="GetTextRenderingMatrix"/>).</summary>
        internal Matrix3x2 c() => State.GetTextRenderingMatrix();

        #endregion

        #region text advance

        /// <summary>The horizontal displacement of shown glyphs (see <see cref="GraphicsContext.HorizontalDisplacement"/>).</summary>
        internal float HorizontalDisplacement(float advances, int count, int spaces) => State.HorizontalDisplacement(advances, count, spaces);

        /// <summary>The vertical displacement of shown glyphs (see <see cref="GraphicsContext.VerticalDisplacement"/>).</summary>
        internal float VerticalDisplacement(float advances, int count, int spaces) => State.VerticalDisplacement(advances, count, spaces);

        /// <summary>
        /// Applies the numbers that stand before the first string of a TJ array of horizontal
        /// text (each moves the text position left by n/1000 of the font size, scaled by Tz);
        /// position is the index of the first string (the array's length when none).
        /// </summary>
        internal void ApplyHorizontalAdjustments(PdfArray array, out int position)
        {
            position = 0;
            while (position < array.Count && ((IPdfArray)array).TryGetFloat(position, out float adjustment, true))
            {
                MoveTextX(-adjustment / 1000f * State.bn * State.HorizontalScaling / 100f);
                position++;
            }
        }

        /// <summary>
        /// Applies the numbers that stand before the first string of a TJ array of vertical text
        /// (each moves the text position down by n/1000 of the font size); position is the index
        /// of the first string (the array's length when none).
        /// </summary>
        internal void ApplyVerticalAdjustments(PdfArray array, out int position)
        {
            position = 0;
            while (position < array.Count && ((IPdfArray)array).TryGetFloat(position, out float adjustment, true))
            {
                MoveTextY(-adjustment / 1000f * State.bn);
                position++;
            }
        }

        /// <summary>Moves the text matrix right by dx text space units.</summary>
        internal void MoveTextX(float dx) => State.TextMatrix = Matrix3x2.CreateTranslation(dx, 0) * State.TextMatrix;

        /// <summary>Moves the text matrix up by dy text space units (vertical writing goes down).</summary>
        internal void MoveTextY(float dy) => State.TextMatrix = Matrix3x2.CreateTranslation(0, dy) * State.TextMatrix;

        #endregion

        #region running the content

        /// <summary>Reads and runs all the operators of the content.</summary>
        internal void Process() => RenderContent();

        /// <summary>The same as <see cref="Process"/>.</summary>
        internal void dd() => RenderContent();

        /// <summary>Runs the content; renderers wrap it in their own set-up.</summary>
        public virtual void RenderContent() => ProcessContent();

        /// <summary>Reads and runs operators until the end of the content.</summary>
        internal void ProcessContent()
        {
            if (Content == null)
                return;
            while (Content.ReadOperator(m_Operands, out var op))
            {
                try
                {
                    RunOperator(op, m_Operands);
                    OperatorDone(op, m_Operands);
                }
                catch (Exception) when ((Options & RenderOptions.Throw) == 0)
                {
                    // An operator that cannot be carried out is skipped.
                }
            }
        }

        private float Num(List<IPdfObject> ops, int i) => i < ops.Count && ops[i] is IPdfNumber n ? n.AsFloat() : 0f;

        private float Num(List<IPdfObject> ops, int fromEnd, int count) => Num(ops, ops.Count - count + fromEnd);

        private PdfName NameAt(List<IPdfObject> ops, int i) => i >= 0 && i < ops.Count ? ops[i] as PdfName : null;

        private void RunOperator(string op, List<IPdfObject> ops)
        {
            switch (op)
            {
                // General graphics state.
                case "q": PushState(); break;
                case "Q": PopState(); break;
                case "cm":
                    {
                        var m = new Matrix3x2(Num(ops, 0, 6), Num(ops, 1, 6), Num(ops, 2, 6), Num(ops, 3, 6), Num(ops, 4, 6), Num(ops, 5, 6));
                        State.Ctm = m * State.Ctm;
                        State.RelativeCtm = m * State.RelativeCtm;
                    }
                    break;
                case "w": State.LineWidth = Num(ops, 0, 1); break;
                case "gs":
                    ApplyExtGState(NameAt(ops, ops.Count - 1));
                    break;

                // Path construction, in user space.
                case "m": CurrentPath.MoveTo(Num(ops, 0, 2), Num(ops, 1, 2)); break;
                case "l": CurrentPath.LineTo(Num(ops, 0, 2), Num(ops, 1, 2)); break;
                case "c": CurrentPath.CurveTo(Num(ops, 0, 6), Num(ops, 1, 6), Num(ops, 2, 6), Num(ops, 3, 6), Num(ops, 4, 6), Num(ops, 5, 6)); break;
                case "v":
                    {
                        var p = CurrentPath.CurrentPoint;
                        CurrentPath.CurveTo(p.X, p.Y, Num(ops, 0, 4), Num(ops, 1, 4), Num(ops, 2, 4), Num(ops, 3, 4));
                    }
                    break;
                case "y": CurrentPath.CurveTo(Num(ops, 0, 4), Num(ops, 1, 4), Num(ops, 2, 4), Num(ops, 3, 4), Num(ops, 2, 4), Num(ops, 3, 4)); break;
                case "h": CurrentPath.Close(); break;
                case "re": CurrentPath.AddRectangle(Num(ops, 0, 4), Num(ops, 1, 4), Num(ops, 2, 4), Num(ops, 3, 4)); break;

                // Path painting; the path is cleared after it, and a pending clip is applied.
                case "S": Stroke(); EndOfPath(); break;
                case "s": CloseAndStroke(); EndOfPath(); break;
                case "f":
                case "F": Fill(); EndOfPath(); break;
                case "f*": FillEvenOdd(); EndOfPath(); break;
                case "B": FillAndStroke(); EndOfPath(); break;
                case "B*": FillAndStrokeEvenOdd(); EndOfPath(); break;
                case "b": CloseFillAndStroke(); EndOfPath(); break;
                case "b*": CloseFillAndStrokeEvenOdd(); EndOfPath(); break;
                case "n": EndPath(); EndOfPath(); break;
                case "W": m_PendingClip = PaintMode.NonZero; ClipNonZero(); break;
                case "W*": m_PendingClip = PaintMode.EvenOdd; ClipEvenOdd(); break;

                // Text objects and state.
                case "BT":
                    State.TextMatrix = Matrix3x2.Identity;
                    State.TextLineMatrix = Matrix3x2.Identity;
                    break;
                case "ET":
                    FlushPendingClip();
                    break;
                case "Tc": State.CharSpacing = Num(ops, 0, 1); break;
                case "Tw": State.WordSpacing = Num(ops, 0, 1); break;
                case "Tz": State.HorizontalScaling = Num(ops, 0, 1); break;
                case "TL": State.Leading = Num(ops, 0, 1); break;
                case "Ts": State.TextRise = Num(ops, 0, 1); break;
                case "Tr": State.RenderingMode = (TextRenderingMode)(int)Num(ops, 0, 1); break;
                case "Tf":
                    {
                        var name = NameAt(ops, ops.Count - 2);
                        float size = Num(ops, 0, 1);
                        var font = name == null ? null : Lookup(r => r.GetFont(name));
                        State.FontName = name;
                        State.bn = size;
                        State.Font = font;
                        RecordFontUsage(name, font, size);
                    }
                    break;
                case "Td":
                    MoveText(Num(ops, 0, 2), Num(ops, 1, 2));
                    break;
                case "TD":
                    State.Leading = -Num(ops, 1, 2);
                    MoveText(Num(ops, 0, 2), Num(ops, 1, 2));
                    break;
                case "Tm":
                    State.TextLineMatrix = new Matrix3x2(Num(ops, 0, 6), Num(ops, 1, 6), Num(ops, 2, 6), Num(ops, 3, 6), Num(ops, 4, 6), Num(ops, 5, 6));
                    State.TextMatrix = State.TextLineMatrix;
                    break;
                case "T*":
                    MoveText(0, -State.Leading);
                    break;

                // Text showing: every form is passed on as a TJ array.
                case "Tj":
                    if (ops.Count > 0)
                        ShowTextArray(new PdfArray(ops[ops.Count - 1]));
                    break;
                case "'":
                    MoveText(0, -State.Leading);
                    if (ops.Count > 0)
                        ShowTextArray(new PdfArray(ops[ops.Count - 1]));
                    break;
                case "\"":
                    State.WordSpacing = Num(ops, 0, 3);
                    State.CharSpacing = Num(ops, 1, 3);
                    MoveText(0, -State.Leading);
                    if (ops.Count > 0)
                        ShowTextArray(new PdfArray(ops[ops.Count - 1]));
                    break;
                case "TJ":
                    if (ops.Count > 0 && ops[ops.Count - 1] is PdfArray array)
                        ShowTextArray(array);
                    break;

                // XObjects, shadings and inline images.
                case "Do":
                    {
                        var name = NameAt(ops, ops.Count - 1);
                        var xobject = name == null ? null : Lookup(r => r.GetXObject(name));
                        if (xobject is FormXObject form)
                            DrawFormXObject(name, form);
                        else if (xobject is PdfImageBase image)
                            DoImage(name, image);
                    }
                    break;
                case "sh":
                    {
                        var name = NameAt(ops, ops.Count - 1);
                        var shading = name == null ? null : Lookup(r => r.GetShading(name));
                        if (shading != null)
                            PaintShading(name, shading);
                    }
                    break;
                case "BI":
                    if (Content.ReadInlineImage(out var imageDict, out var imageData))
                        InlineImage(imageDict, imageData);
                    break;

                // Marked content.
                case "BMC":
                    BeginMarkedContent(NameAt(ops, ops.Count - 1));
                    break;
                case "BDC":
                    {
                        var tag = NameAt(ops, ops.Count - 2);
                        var last = ops.Count > 0 ? ops[ops.Count - 1] : null;
                        var propertiesName = last as PdfName;
                        IPdfDict properties = last as IPdfDict ?? (propertiesName != null ? Lookup(r => r.GetProperties(propertiesName)) : null);
                        BeginMarkedContentWithParams(tag, properties, propertiesName);
                    }
                    break;
                case "EMC":
                    EndMarkedContent();
                    break;

                default:
                    // Colors and line styles are kept in the state; they and the rest go on to
                    // the subclasses that need them.
                    SetColorOrLineStyle(op, ops);
                    OtherOperator(op, ops);
                    break;
            }
        }

        /// <summary>
        /// Carries out the color operators (CS, cs, SC, SCN, sc, scn, G, g, RG, rg, K, k) and the
        /// line style ones (J, j, M, d) on the current state; other operators are left alone.
        /// </summary>
        private void SetColorOrLineStyle(string op, List<IPdfObject> ops)
        {
            switch (op)
            {
                case "J": State.LineCap = (int)Num(ops, 0, 1); break;
                case "j": State.LineJoin = (int)Num(ops, 0, 1); break;
                case "M": State.MiterLimit = Num(ops, 0, 1); break;
                case "d":
                    if (ops.Count >= 2 && ops[ops.Count - 2] is IPdfArray dashes)
                    {
                        var lengths = new float[dashes.Array.Count];
                        for (int i = 0; i < lengths.Length; i++)
                            lengths[i] = dashes.Array[i].Resolve() is IPdfNumber n ? n.AsFloat() : 0f;
                        State.DashArray = lengths;
                        State.DashPhase = Num(ops, 0, 1);
                    }
                    break;
                case "CS":
                case "cs":
                    {
                        var name = NameAt(ops, ops.Count - 1);
                        var space = name == null ? null : (Lookup(r => r.GetColorSpace(name)) ?? ColorSpace2.Create(Document, name));
                        if (space == null)
                            break;
                        // A new space starts with its initial color: all components 0 (black in
                        // DeviceCMYK too, whose K is 1).
                        var components = new float[space.ComponentCount];
                        if (space == ColorSpace2.DeviceCmyk)
                            components[3] = 1f;
                        var paint = new ColorSpace2.PatternPaint(space, components);
                        if (op == "CS")
                            State.StrokePaint = paint;
                        else
                            State.FillPaint = paint;
                    }
                    break;
                case "SC":
                case "SCN":
                    State.StrokePaint = State.StrokePaint?.Space.TryParseColor(ops.ToArray(), 0, PatternResources()) ?? State.StrokePaint;
                    break;
                case "sc":
                case "scn":
                    State.FillPaint = State.FillPaint?.Space.TryParseColor(ops.ToArray(), 0, PatternResources()) ?? State.FillPaint;
                    break;
                case "G": State.StrokePaint = DevicePaint(ColorSpace2.DeviceGray, ops) ?? State.StrokePaint; break;
                case "g": State.FillPaint = DevicePaint(ColorSpace2.DeviceGray, ops) ?? State.FillPaint; break;
                case "RG": State.StrokePaint = DevicePaint(ColorSpace2.DeviceRgb, ops) ?? State.StrokePaint; break;
                case "rg": State.FillPaint = DevicePaint(ColorSpace2.DeviceRgb, ops) ?? State.FillPaint; break;
                case "K": State.StrokePaint = DevicePaint(ColorSpace2.DeviceCmyk, ops) ?? State.StrokePaint; break;
                case "k": State.FillPaint = DevicePaint(ColorSpace2.DeviceCmyk, ops) ?? State.FillPaint; break;
            }
        }

        /// <summary>The color of a device space from the last operands (as many as the space has components).</summary>
        private static ColorSpace2.PatternPaint DevicePaint(ColorSpace2 space, List<IPdfObject> ops)
            => space.TryParseColor(ops.ToArray(), ops.Count - space.ComponentCount, null);

        /// <summary>The Pattern dictionary of the resources, where scn looks up pattern names.</summary>
        private IPdfDict PatternResources() => (Resources as IPdfDict)?.Get<IPdfDict>(PdfName.Std.Pattern, true);

        /// <summary>
        /// Makes a pen of the given color and width with the line style of the state: line cap
        /// (J: butt, round, projecting square), line join (j: miter, round, bevel), miter limit
        /// (M) and dash pattern (d, in line widths as the pen takes it).
        /// </summary>
        internal GrapeCity.Documents.Drawing.Pen CreatePen(Color color, float lineWidth)
        {
            var pen = new GrapeCity.Documents.Drawing.Pen(color, lineWidth);
            switch (State.LineCap)
            {
                case 1: pen.LineCap = GrapeCity.Documents.Drawing.PenLineCap.Round; break;
                case 2: pen.LineCap = GrapeCity.Documents.Drawing.PenLineCap.Square; break;
                default: pen.LineCap = GrapeCity.Documents.Drawing.PenLineCap.Flat; break;
            }
            switch (State.LineJoin)
            {
                case 1: pen.LineJoin = GrapeCity.Documents.Drawing.PenLineJoin.Round; break;
                case 2: pen.LineJoin = GrapeCity.Documents.Drawing.PenLineJoin.Bevel; break;
                default: pen.LineJoin = GrapeCity.Documents.Drawing.PenLineJoin.Miter; break;
            }
            pen.MiterLimit = State.MiterLimit;
            var dashes = State.DashArray;
            // An empty array, or one of zeros only, draws a solid line.
            if (dashes != null && dashes.Length > 0 && Array.Exists(dashes, v => v > 0))
            {
                float unit = lineWidth > 0 ? lineWidth : 1f;
                var pattern = new float[dashes.Length];
                for (int i = 0; i < pattern.Length; i++)
                    pattern[i] = dashes[i] / unit;
                pen.DashPattern = pattern;
                pen.DashOffset = State.DashPhase / unit;
            }
            return pen;
        }

        private void MoveText(float tx, float ty)
        {
            State.TextLineMatrix = Matrix3x2.CreateTranslation(tx, ty) * State.TextLineMatrix;
            State.TextMatrix = State.TextLineMatrix;
        }

        private void EndOfPath()
        {
            // A clip takes effect after the painting of the path it was set on (PDF 1.7, 8.5.4),
            // and is undone with the graphics state it was set in.
            if (m_PendingClip.HasValue)
            {
                ClipToPath(CurrentPath, m_PendingClip.Value);
                State.ClipCount++;
                m_PendingClip = null;
            }
            CurrentPath.Clear();
        }

        #endregion

        #region hooks

        /// <summary>Called at Tf with the font resource name, the font (null when not found) and size.</summary>
        protected virtual void RecordFontUsage(PdfName name, PdfFont font, float size) { }

        /// <summary>Called for the strings (and positioning numbers) of Tj, ', " and TJ; by default shows them through <see cref="ApplyDashPattern"/>.</summary>
        protected virtual void ShowTextArray(PdfArray array) => s(array);

        /// <summary>The strings (and positioning numbers) of a text-showing operator (the name the document's scanners override); by default shown through <see cref="ApplyDashPattern"/>.</summary>
        protected virtual void s(PdfArray array) => ApplyDashPattern(array);

        /// <summary>Shows the strings (and positioning numbers) of a TJ array (the renderers' hook).</summary>
        protected virtual void ApplyDashPattern(PdfArray textArray) { }

        /// <summary>Called for a form XObject drawn with Do; by default painted through <see cref="PaintFormXObject"/>.</summary>
        protected virtual void DrawFormXObject(PdfName name, FormXObject form) => PaintFormXObject(name, form);

        /// <summary>Paints a form XObject (the renderers' hook).</summary>
        protected virtual void PaintFormXObject(PdfName name, FormXObject form) { }

        /// <summary>Called for an image XObject drawn with Do; by default painted through <see cref="PaintImage"/>.</summary>
        protected virtual void DoImage(PdfName name, PdfImageBase image) => OnImage(name, image);

        /// <summary>An image XObject drawn with Do (the name the image scanners override); by default painted through <see cref="PaintImage"/>.</summary>
        protected virtual void OnImage(PdfName name, PdfImageBase image) => PaintImage(name, image);

        /// <summary>Paints an image XObject (the renderers' hook).</summary>
        protected virtual void PaintImage(PdfName name, PdfImageBase image) { }

        /// <summary>Called for an inline image (BI ... ID data EI); by default painted through <see cref="PaintImage"/>.</summary>
        protected virtual void InlineImage(PdfDict dict, byte[] data) => PaintImage(null, new PdfInlineImage(Document, dict, data));

        /// <summary>Called for a shading painted with sh.</summary>
        protected virtual void PaintShading(PdfName name, PdfShading shading) { }

        /// <summary>
        /// Called for gs with the name of the graphics state parameters to apply; by default sets
        /// the alpha constants (CA, ca), the blend mode (BM, through <see cref="SetBlendMode"/>)
        /// and the soft mask (SMask: a mask dictionary built through <see cref="BuildSoftMask"/>,
        /// /None for none; set through <see cref="SetSoftMask"/>).
        /// </summary>
        protected virtual void ApplyExtGState(PdfName name)
        {
            var gs = name == null ? null : Lookup(r => r.GetExtGState(name));
            if (gs == null)
                return;
            if (gs.StrokeAlpha.HasValue)
                State.StrokeAlpha = gs.StrokeAlpha.Value;
            if (gs.FillAlpha.HasValue)
                State.FillAlpha = gs.FillAlpha.Value;
            if (gs.BlendMode.HasValue)
                SetBlendMode(gs.BlendMode.Value);
            var dict = (IPdfDict)gs;
            if (dict.Dict.ContainsKey(s_SMask))
            {
                var mask = dict.Get<IPdfDict>(s_SMask, true);
                State.ActiveSoftMask = mask == null ? null : BuildSoftMask(mask as SoftMask ?? new SoftMask(Document, mask));
                SetSoftMask(State.ActiveSoftMask);
            }
        }

        private static readonly PdfName s_SMask = PdfName.GetOrCreate("SMask");

        /// <summary>Sets the blend mode of what is painted next (the renderers' hook).</summary>
        protected virtual void SetBlendMode(PdfBlendMode blendMode) { }

        /// <summary>Makes the mask of a soft mask dictionary (the renderers' hook); null when none is made.</summary>
        protected virtual SoftMaskResult BuildSoftMask(SoftMask softMask) => null;

        /// <summary>Sets the soft mask of what is painted next; null for none (the renderers' hook).</summary>
        protected virtual void SetSoftMask(SoftMaskResult softMask) { }

        /// <summary>Paints the current path: stroked and/or filled with the given rule (the renderers' hook).</summary>
        protected virtual void PaintPath(bool stroke, PaintMode? fill) { }

        /// <summary>Adds the path to the clip with the given rule (the renderers' hook); undone by <see cref="PopClip"/>.</summary>
        protected virtual void ClipToPath(PathBuilder path, PaintMode mode) { }

        /// <summary>Called after each operator has been carried out, with its operands.</summary>
        protected virtual void OperatorDone(string op, List<IPdfObject> operands) { }

        /// <summary>Called for operators the base does not carry out (colors, line styles, ...).</summary>
        protected virtual void OtherOperator(string op, List<IPdfObject> operands) { }

        // The path painting operators; by default each paints through PaintPath, the closing ones
        // after closing the current sub-path.
        protected virtual void Stroke() => PaintPath(true, null);
        protected virtual void CloseAndStroke() { CurrentPath.Close(); PaintPath(true, null); }
        protected virtual void Fill() => PaintPath(false, PaintMode.NonZero);
        protected virtual void FillEvenOdd() => PaintPath(false, PaintMode.EvenOdd);
        protected virtual void FillAndStroke() => PaintPath(true, PaintMode.NonZero);
        protected virtual void FillAndStrokeEvenOdd() => PaintPath(true, PaintMode.EvenOdd);
        protected virtual void CloseFillAndStroke() { CurrentPath.Close(); PaintPath(true, PaintMode.NonZero); }
        protected virtual void CloseFillAndStrokeEvenOdd() { CurrentPath.Close(); PaintPath(true, PaintMode.EvenOdd); }
        protected virtual void EndPath() { }
        protected virtual void ClipNonZero() { }
        protected virtual void ClipEvenOdd() { }

        /// <summary>Applies the clips that text collected; called at ET.</summary>
        protected virtual void FlushPendingClip() { }

        /// <summary>Removes one clip set in the current state; called at Q for each.</summary>
        protected virtual void PopClip() { }

        /// <summary>Called at BMC.</summary>
        protected virtual void BeginMarkedContent(PdfName tag)
        {
            m_MarkedDepth++;
            m_MarkedVisible.Push(IsContentVisible());
        }

        /// <summary>
        /// Called at BDC; marked content of an optional content group (tag OC) that the view
        /// hides makes the content up to its EMC invisible.
        /// </summary>
        protected virtual void BeginMarkedContentWithParams(PdfName tag, IPdfDict properties, PdfName propertiesName)
        {
            m_MarkedDepth++;
            bool visible = IsContentVisible();
            // The properties of OC are an optional content group or membership dictionary, as the
            // resources wrap it.
            if (visible && ViewState != null && tag != null && tag.Value == "OC" && properties is OptionalContentIdentifier layer)
                visible = ViewState.IsLayerActive(layer);
            m_MarkedVisible.Push(visible);
        }

        /// <summary>Called at EMC.</summary>
        protected virtual void EndMarkedContent()
        {
            if (m_MarkedDepth == 0)
                return;
            m_MarkedDepth--;
            m_MarkedVisible.Pop();
        }

        #endregion

        /// <summary>
        /// The graphics state (PDF 1.7, 8.4) with the text state (9.3) in it.
        /// </summary>
        internal sealed class GraphicsContext
        {
            /// <summary>The current transformation matrix.</summary>
            public Matrix3x2 an = Matrix3x2.Identity;
            /// <summary>The matrix the content started with.</summary>
            public Matrix3x2 StartMatrix = Matrix3x2.Identity;
            /// <summary>The text matrix (Tm).</summary>
            public Matrix3x2 TextMatrix = Matrix3x2.Identity;
            /// <summary>The text line matrix.</summary>
            public Matrix3x2 TextLineMatrix = Matrix3x2.Identity;
            /// <summary>The current font.</summary>
            public PdfFont bl;
            /// <summary>The resource name of the current font.</summary>
            public PdfName FontName;
            /// <summary>The font size (Tfs); -1 before any Tf.</summary>
            public float bn = -1f;
            /// <summary>The character spacing (Tc).</summary>
            public float CharSpacing;
            /// <summary>The word spacing (Tw).</summary>
            public float WordSpacing;
            /// <summary>The horizontal scaling in percent (Tz).</summary>
            public float HorizontalScaling = 100f;
            /// <summary>The leading (TL).</summary>
            public float Leading;
            /// <summary>The text rise (Ts).</summary>
            public float TextRise;

            public TextRenderingMode RenderingMode;
            public float LineWidth = 1f;
            public float StrokeAlpha = 1f;
            public float FillAlpha = 1f;
            public int ClipCount;
            /// <summary>The soft mask set by gs (SMask); null for none. A saved state shares it; the renderer disposes it.</summary>
            public SoftMaskResult ActiveSoftMask;
            /// <summary>The line cap style (J), join style (j) and miter limit (M).</summary>
            public int LineCap;
            public int LineJoin;
            public float MiterLimit = 10f;
            /// <summary>The dash array and phase (d); null for a solid line.</summary>
            public float[] DashArray;
            public float DashPhase;
            /// <summary>The current stroking and nonstroking colors with their spaces; black in DeviceGray at first.</summary>
            public ColorSpace2.PatternPaint StrokePaint = new ColorSpace2.PatternPaint(ColorSpace2.DeviceGray, new float[] { 0f });
            public ColorSpace2.PatternPaint FillPaint = new ColorSpace2.PatternPaint(ColorSpace2.DeviceGray, new float[] { 0f });

            /// <summary>The stroking color with its space (the name the text layout reads it under).</summary>
            public ColorSpace2.PatternPaint StrokeColorSpace => StrokePaint;

            /// <summary>The nonstroking color with its space (the name the text layout reads it under).</summary>
            public ColorSpace2.PatternPaint NonstrokeColorSpace => FillPaint;

            /// <summary>Gets the nonstroking color with the alpha of ca; false for a paint of no single color (a pattern).</summary>
            public bool TryGetFillColor(out Color color) => TryGetColor(FillPaint, FillAlpha, out color);

            /// <summary>Gets the stroking color with the alpha of CA; false for a paint of no single color (a pattern).</summary>
            public bool TryGetStrokeColor(out Color color) => TryGetColor(StrokePaint, StrokeAlpha, out color);

            private static bool TryGetColor(ColorSpace2.PatternPaint paint, float alpha, out Color color)
            {
                color = Color.Empty;
                int a = (int)Math.Round(Math.Max(0f, Math.Min(1f, alpha)) * 255f);
                return paint != null && paint.TryGetColor(a, out color);
            }

            public Matrix3x2 Ctm { get => an; set => an = value; }
            public PdfFont Font { get => bl; set => bl = value; }
            public float FontSize { get => bn; set => bn = value; }
            public TextRenderingMode TextMode { get => RenderingMode; set => RenderingMode = value; }
            public float NonstrokeAlpha { get => FillAlpha; set => FillAlpha = value; }

            // The short names the text, font and layout code reads the state under.
            /// <summary>The text rendering mode (Tr).</summary>
            public TextRenderingMode bs { get => RenderingMode; set => RenderingMode = value; }
            /// <summary>The line width (w).</summary>
            public float ao { get => LineWidth; set => LineWidth = value; }
            /// <summary>The line cap style (J).</summary>
            public LineCapStyle ap { get => (LineCapStyle)LineCap; set => LineCap = (int)value; }
            /// <summary>The line join style (j).</summary>
            public LineJoinStyle aq { get => (LineJoinStyle)LineJoin; set => LineJoin = (int)value; }
            /// <summary>The miter limit (M).</summary>
            public float ar { get => MiterLimit; set => MiterLimit = value; }
            /// <summary>The dash array (d); null for a solid line.</summary>
            public float[] @as { get => DashArray; set => DashArray = value; }
            /// <summary>The dash phase (d).</summary>
            public float at { get => DashPhase; set => DashPhase = value; }
            /// <summary>The stroking alpha (CA).</summary>
            public float av { get => StrokeAlpha; set => StrokeAlpha = value; }
            /// <summary>The nonstroking alpha (ca).</summary>
            public float aw { get => FillAlpha; set => FillAlpha = value; }
            /// <summary>The stroking color with its space.</summary>
            public ColorSpace2.PatternPaint ax { get => StrokePaint; set => StrokePaint = value; }
            /// <summary>The nonstroking color with its space.</summary>
            public ColorSpace2.PatternPaint ay { get => FillPaint; set => FillPaint = value; }

            /// <summary>Gets the nonstroking color with the alpha of ca (<see cref="TryGetFillColor"/>).</summary>
            public bool d(out Color color) => TryGetFillColor(out color);

            /// <summary>Takes over all the values of another state (the caller's state a form is run with).</summary>
            public void CopyFrom(GraphicsContext other)
            {
                if (other == null)
                    return;
                an = other.an; StartMatrix = other.StartMatrix; TextMatrix = other.TextMatrix; TextLineMatrix = other.TextLineMatrix; RelativeCtm = other.RelativeCtm;
                bl = other.bl; FontName = other.FontName; bn = other.bn; CharSpacing = other.CharSpacing; WordSpacing = other.WordSpacing; HorizontalScaling = other.HorizontalScaling; Leading = other.Leading; TextRise = other.TextRise;
                RenderingMode = other.RenderingMode; LineWidth = other.LineWidth; StrokeAlpha = other.StrokeAlpha; FillAlpha = other.FillAlpha;
                ActiveSoftMask = other.ActiveSoftMask; LineCap = other.LineCap; LineJoin = other.LineJoin; MiterLimit = other.MiterLimit;
                DashArray = other.DashArray; DashPhase = other.DashPhase; StrokePaint = other.StrokePaint; FillPaint = other.FillPaint;
            }

            /// <summary>
            /// The CTM relative to the space of the content stream being run (the page's, a form's
            /// or a glyph's): the cm operators since that content began; identity at its start.
            /// </summary>
            public Matrix3x2 RelativeCtm = Matrix3x2.Identity;

            /// <summary>Gets the text matrix (Tm).</summary>
            public Matrix3x2 GetTextMatrix() => TextMatrix;

            /// <summary>
            /// The horizontal displacement of glyphs in text space: ((sum of advances) * Tfs +
            /// Tc * glyphs + Tw * spaces) * Th, where advances are in text space units per unit
            /// of font size.
            /// </summary>
            public float HorizontalDisplacement(float advances, int count, int spaces) => (advances * bn + CharSpacing * count + WordSpacing * spaces) * HorizontalScaling / 100f;

            /// <summary>The vertical displacement of glyphs: sum of advances * Tfs + Tc * glyphs + Tw * spaces.</summary>
            public float VerticalDisplacement(float advances, int count, int spaces) => advances * bn + CharSpacing * count + WordSpacing * spaces;

            /// <summary>The text rendering matrix: [Tfs*Th 0 0 Tfs 0 Trise] x Tm x CTM.</summary>
            public Matrix3x2 GetTextRenderingMatrix() => new Matrix3x2(bn * HorizontalScaling / 100f, 0, 0, bn, 0, TextRise) * TextMatrix * an;

            /// <summary>A copy of the state, as q saves it.</summary>
            public GraphicsContext Copy() => (GraphicsContext)MemberwiseClone();
        }

        /// <summary>
        /// A path as the content builds it, in user space: sub-paths of lines and cubic curves.
        /// </summary>
        internal sealed class PathBuilder
        {
            public readonly List<SubPath> SubPaths = new List<SubPath>();
            private SubPath m_Current;

            public PointF CurrentPoint => m_Current == null ? PointF.Empty : m_Current.LastPoint;

            public void MoveTo(float x, float y)
            {
                m_Current = new SubPath { StartX = x, StartY = y };
                SubPaths.Add(m_Current);
            }

            private SubPath Current
            {
                get
                {
                    if (m_Current == null)
                        MoveTo(0, 0);
                    return m_Current;
                }
            }

            public void LineTo(float x, float y) => Current.Commands.Add(new LineCommand { X = x, Y = y });

            public void CurveTo(float x1, float y1, float x2, float y2, float x3, float y3) =>
                Current.Commands.Add(new CurveCommand { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, X3 = x3, Y3 = y3 });

            /// <summary>Closes the current sub-path; the next segment starts a new one at its start.</summary>
            public void Close()
            {
                if (m_Current == null)
                    return;
                m_Current.Closed = true;
                var start = m_Current;
                m_Current = null;
                MoveTo(start.StartX, start.StartY);
                SubPaths.RemoveAt(SubPaths.Count - 1);
            }

            /// <summary>Adds a closed rectangle as a sub-path of its own (re).</summary>
            public void AddRectangle(float x, float y, float width, float height)
            {
                MoveTo(x, y);
                LineTo(x + width, y);
                LineTo(x + width, y + height);
                LineTo(x, y + height);
                m_Current.Closed = true;
                m_Current = null;
            }

            public void Clear()
            {
                SubPaths.Clear();
                m_Current = null;
            }

            public PathBuilder Clone()
            {
                var copy = new PathBuilder();
                foreach (var s in SubPaths)
                {
                    var sc = new SubPath { StartX = s.StartX, StartY = s.StartY, Closed = s.Closed };
                    sc.Commands.AddRange(s.Commands);
                    copy.SubPaths.Add(sc);
                }
                return copy;
            }
        }

        internal sealed class SubPath
        {
            public float StartX;
            public float StartY;
            public bool Closed;
            public readonly List<PathCommand> Commands = new List<PathCommand>();

            public PointF LastPoint
            {
                get
                {
                    if (Commands.Count == 0)
                        return new PointF(StartX, StartY);
                    var last = Commands[Commands.Count - 1];
                    return last is LineCommand l ? new PointF(l.X, l.Y) : new PointF(((CurveCommand)last).X3, ((CurveCommand)last).Y3);
                }
            }
        }

        internal abstract class PathCommand
        {
        }

        internal sealed class LineCommand : PathCommand
        {
            public float X;
            public float Y;
        }

        internal sealed class CurveCommand : PathCommand
        {
            public float X1, Y1, X2, Y2, X3, Y3;
        }
    }

    /// <summary>
    /// A content source of a page, form or appearance with the resources its names refer to.
    /// </summary>
    internal class ContentStream2 : ContentSource
    {
        public ContentStream2(EldeRaDocument doc, System.IO.Stream stream, bool suppressErrors, PageResources resources)
            : base(doc, stream, suppressErrors)
        {
            Resources = resources;
        }

        /// <summary>Gets the resources of the content.</summary>
        public PageResources Resources { get; }
    }
}
