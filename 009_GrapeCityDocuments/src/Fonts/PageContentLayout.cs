/*
 * Builds a text-and-image layout of a PDF page, either by running a content-stream processor over
 * the page (FromPage) or by walking a parsed operator list and recursing into form XObjects
 * (FromOperators). Each visible text run is split at spaces into TextLine2 pieces. Pieces and
 * images go into PageLayout2 blocks, one block per baseline angle, all held in Baselines; recorded
 * paths go to PathRecords. Analyze runs only after all content is added, because it needs the
 * complete line lists. It sorts lines, removes overlapping duplicates, merges close pieces, flags
 * images that touch text and assigns Order values to lines whose styles overlap.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Spec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// Acts as its own ILayoutOptions, so the factory methods can fall back to this instance when no
  /// options are passed.
  /// </summary>
  internal class PageContentLayout : ILayoutOptions
  {
    /// <summary>
    /// The explicit ILayoutOptions members below return literals, not these constants, so editing a
    /// constant does not change the defaults this instance supplies.
    /// </summary>
    public const float DefaultCoefPrecision = 0.25f;
    public const float DefaultCoefTokenization = 0.08f;
    public const bool DefaultMergeLines = true;
    public const bool DefaultKeepSeparate = false;
    public const float DefaultCoefDuplicateTokens = 0.85f;
    public const float DefaultCoefHorzOverlay = 0.1f;
    public const float DefaultCoefVertOverlay = 0.12f;
    public const bool DefaultDetectLayers = true;
    public const float DefaultAlignmentTolerance = 0.1f;
    /// <summary>
    /// AddImage and AddText put content whose baseline angle is within this many radians of an
    /// existing block's Angle into that block.
    /// </summary>
    public const float AngleToleranceRadians = 0.008726646f;

    float ILayoutOptions.CoefDuplicateTokens => 0.85f;
    float ILayoutOptions.CoefVertOverlay => 0.12f;
    float ILayoutOptions.CoefHorzOverlay => 0.1f;
    float ILayoutOptions.CoefPrecision => 0.25f;
    float ILayoutOptions.CoefTokenization => 0.08f;

    /// <summary>
    /// With these defaults, images and invisible text are collected, paths are not, and duplicate
    /// removal and layer detection both run.
    /// </summary>
    bool ILayoutOptions.IncludeImages => true;

    bool ILayoutOptions.IncludePaths => false;

    bool ILayoutOptions.IncludeInvisibleText => true;

    bool ILayoutOptions.DetectLayers => true;

    bool ILayoutOptions.RemoveDuplicates => true;

    /// <summary>
    /// One PageLayout2 per distinct baseline angle, holding that angle's lines and images.
    /// </summary>
    public readonly List<PageLayout2> Baselines = new List<PageLayout2>();
    /// <summary>
    /// Path operations stored as TextRun records: Text holds the painting or clipping operator name
    /// and Id holds the content index.
    /// </summary>
    public readonly List<TextRun> PathRecords = new List<TextRun>();

    /// <summary>
    /// Feeds text, images and, when enabled, paths into Result while the base ContentProcessor
    /// interprets the page stream in device space.
    /// </summary>
    internal class LayoutStreamProcessor : ContentProcessor
    {
      public LayoutStreamProcessor(ContentSource source, Matrix3x2 matrix, PageResources resources, PageContentLayout result, RectangleF bounds, RenderOptions renderOptions, ILayoutOptions options, ViewState viewState, bool flag)
        : base(source, matrix, resources, renderOptions, viewState)
      {
        this.Result = result;
        this._bounds = bounds;
        this._options = options;
        this._flag = flag;
      }
      public readonly PageContentLayout Result;
      /// <summary>
      /// Content sequence number. Text and image operators always advance it, even when nothing is
      /// recorded; path operators advance it only when a path is recorded.
      /// </summary>
      int _index;
      RectangleF _bounds;
      ILayoutOptions _options;
      bool _flag;
      /// <summary>
      /// Gives each open marked-content section a fresh id, which AddText stores on the lines it
      /// builds.
      /// </summary>
      readonly PageContentLayout.DepthTracker _depth = new PageContentLayout.DepthTracker();

      /// <summary>
      /// Both begin variants enter and EndMarkedContent exits, so the tracked depth follows
      /// BMC/BDC...EMC nesting.
      /// </summary>
      protected override void BeginMarkedContent(PdfName tag)
      {
        base.BeginMarkedContent(tag);
        _depth.Enter();
      }
      protected override void BeginMarkedContentWithParams(PdfName tag, IPdfDict properties, PdfName propertiesName)
      {
        base.BeginMarkedContentWithParams(tag, properties, propertiesName);
        _depth.Enter();
      }
      protected override void EndMarkedContent()
      {
        base.EndMarkedContent();
        _depth.Exit();
      }
      protected override void DoImage(PdfName name, GrapeCity.Documents.Pdf.Graphics.Images.PdfImageBase image)
      {
        // An image is recorded only when options allow images and the content is visible, but the
        // index advances either way.
        if (_options.IncludeImages && this.IsContentVisible())
          Result.AddImage(image, this.CurrentState, _bounds, _index);
        ++_index;
      }
      protected override void ShowTextArray(PdfArray array)
      {
        // Without a current font nothing is recorded, though the index still advances.
        if (TextState.Font != null)
        {
          // The text rendering matrix is read before the layout is built from the array.
          Matrix3x2 matrix = TextState.GetTextRenderingMatrix();
          GrapeCity.Documents.Pdf.Text.Font.TextLayout2 layout = TextState.Font.Layout(this, array, true);
          if (layout != null && layout.Count > 0 && this.IsContentVisible())
            Result.AddText(layout, TextState, matrix, _bounds, this._index, _options, _depth.CurrentDepth);
        }
        ++_index;
      }
      /// <summary>
      /// The op string is the standard PDF painting operator (S, s, f, f*, B, B*, b, b*). The close
      /// variants below close a clone, so CurrentPath itself stays open.
      /// </summary>
      protected override void Stroke()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        Result.AddPath(CurrentPath.Clone(), "S", CurrentState, _index++);
      }
      protected override void CloseAndStroke()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        PathBuilder path = CurrentPath.Clone();
        path.Close();
        Result.AddPath(path, "s", CurrentState, _index++);
      }
      protected override void Fill()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        Result.AddPath(CurrentPath.Clone(), "f", CurrentState, _index++);
      }
      protected override void FillEvenOdd()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        Result.AddPath(CurrentPath.Clone(), "f*", CurrentState, _index++);
      }
      protected override void FillAndStroke()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        Result.AddPath(CurrentPath.Clone(), "B", CurrentState, _index++);
      }
      protected override void FillAndStrokeEvenOdd()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        Result.AddPath(CurrentPath.Clone(), "B*", CurrentState, _index++);
      }
      protected override void CloseFillAndStroke()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        PathBuilder path = CurrentPath.Clone();
        path.Close();
        Result.AddPath(path, "b", CurrentState, _index++);
      }
      protected override void CloseFillAndStrokeEvenOdd()
      {
        if (!_options.IncludePaths || !IsContentVisible())
          return;
        PathBuilder path = CurrentPath.Clone();
        path.Close();
        Result.AddPath(path, "b*", CurrentState, _index++);
      }
      /// <summary>
      /// The no-paint path end (n) records nothing.
      /// </summary>
      protected override void EndPath() { }
      /// <summary>
      /// Clipping paths are recorded whenever paths are enabled, without the visibility check the
      /// painting operators use.
      /// </summary>
      protected override void ClipNonZero()
      {
        if (!_options.IncludePaths)
          return;
        Result.AddPath(CurrentPath.Clone(), "W", CurrentState, _index++);
      }
      protected override void ClipEvenOdd()
      {
        if (!_options.IncludePaths)
          return;
        Result.AddPath(CurrentPath.Clone(), "W*", CurrentState, _index++);
      }
    }

    //==================================================================

    private class LineNode
    {
      /// <summary>
      /// Neighbors holds the lines this line overlaps horizontally, as found by AssignLayers.
      /// </summary>
      public readonly TextLine2 Line;
      public readonly HashSet<TextLine2> Neighbors = new HashSet<TextLine2>();

      public LineNode(TextLine2 line) {this.Line = line;}
    }
    private class LineNodeCollection : System.Collections.ObjectModel.KeyedCollection<TextLine2, LineNode>
    {
      /// <summary>
      /// Nodes are keyed by their line, so each line has at most one node.
      /// </summary>
      protected override TextLine2 GetKeyForItem(LineNode item)
      {
        return item.Line;
      }
      public void Connect(TextLine2 first, TextLine2 second)
      {
        LineNode node;
        // KeyedCollection builds its lookup Dictionary lazily, so it is null until the first Add.
        // After the first branch has added a node, the Dictionary used below exists.
        if (Dictionary == null || !Dictionary.TryGetValue(first, out node))
        {
          node = new LineNode(first);
          Add(node);
        }
        // Neighbors is a HashSet, so connecting the same pair twice leaves one edge each way.
        node.Neighbors.Add(second);
        if (!Dictionary.TryGetValue(second, out node))
        {
          node = new LineNode(second);
          Add(node);
        }
        node.Neighbors.Add(first);
      }
    }

    //==================================================================

    private class LineGroup
    {
      /// <summary>
      /// Style is the attributes shared by the group. Lines holds every block line matching it.
      /// Order first holds a character count used for sorting.
      /// </summary>
      public readonly TextAttributes Style;
      public readonly List<TextLine2> Lines = new List<TextLine2>();
      public readonly List<LineNode> Nodes = new List<LineNode>();
      public int Order;

      public LineGroup(TextAttributes style) { this.Style = style; }
    }

    //==================================================================

    private class PositionComparer : IComparer<TextLine2>
    {
      public int Compare(TextLine2 x, TextLine2 y)
      {
        // Pieces starting at the same X (within FloatComparer tolerance) keep content-stream
        // order. For example, StartIndex 7 and 3 give 4, so the index-3 piece comes first.
        if (FloatComparer.AreEqual(x.FullBounds.X, y.FullBounds.X))
          return x.StartIndex - y.StartIndex;

        return Math.Sign(x.FullBounds.X - y.FullBounds.X);
      }

      public static readonly PositionComparer Instance = new PositionComparer();
    }

    private class BoundsLeftComparer : IComparer<TextLine2>
    {
      public int Compare(TextLine2 x, TextLine2 y)
      {
        // Only LineBounds.X is compared; equal lefts return 0, and List.Sort is unstable, so their
        // relative order is not fixed.
        return Math.Sign(x.LineBounds.X - y.LineBounds.X);
      }

      public static readonly BoundsLeftComparer Instance = new BoundsLeftComparer();
    }

    //==================================================================

    private class DepthTracker
    {
      /// <summary>
      /// _stack holds the ids of open sections. _counter never decreases, so every Enter gets a new
      /// id. For example, Enter, Enter, Exit, Enter gives depths 1, 2, 1, 3.
      /// </summary>
      readonly List<int> _stack = new List<int>();
      int _counter;

      int _current;
      public int CurrentDepth => _current;

      public void Enter()
      {
        _stack.Add(++_counter);
        _current = _counter;
      }
      public void Exit()
      {
        // An Exit with nothing open leaves the depth at 0, so unbalanced end markers are
        // tolerated.
        int count = _stack.Count;
        if (count > 0)
        {
          _stack.RemoveAt(count - 1);
          if (count > 1)
            _current = _stack[count - 2];
          else
            _current = 0;
        }
        else
          _current = 0;
      }
    }

    //==================================================================

    private static bool IsSpace(GrapeCity.Documents.Pdf.Text.Font.GlyphInfo2 glyph)
    {
      return glyph.IsWordSpace || glyph.Unicode == " ";
    }

    TextLine2 FindMatchingLine(TextAttributes style, IEnumerable<TextLine2> lines, float tolerance)
    {
      // Returns the first line whose attributes match within tolerance, or null when none match.
      return lines.FirstOrDefault(line => style.MatchesWithin(line.Attributes, tolerance));
    }
    bool AllMatch(TextAttributes style, IEnumerable<TextLine2> lines, float tolerance)
    {
      // An empty sequence yields true.
      foreach (var line in lines)
      {
        if (!style.MatchesWithin(line.Attributes, tolerance))
          return false;
      }
      return true;
    }
    void CollectMatching(TextAttributes style, IEnumerable<TextLine2> lines, IList<TextLine2> result, float tolerance)
    {
      foreach (var line in lines)
      {
        if (style.MatchesWithin(line.Attributes, tolerance))
          result.Add(line);
      }
    }
    static int CountCharacters(IEnumerable<TextLine2> lines)
    {
      // Counts the UTF-16 code units of each glyph's Unicode string; glyphs with no Unicode add
      // nothing.
      int count = 0;
      foreach (TextLine2 line in lines)
        for (var i = 0; i < line.Count; ++i)
        {
          var glyph = line[i];
          if (glyph.Glyph != null && glyph.Glyph.Unicode != null)
            count += glyph.Glyph.Unicode.Length;
        }

      return count;
    }

    void AddPath(ContentProcessor.PathBuilder path, string op, ContentProcessor.GraphicsContext state, int index)
    {
      // The TextRun fields are reused: Source holds the path, Transform the CTM, Text the operator
      // name and Id the content index.
      PathRecords.Add(new TextRun() { Source = path, Transform = state.Ctm, Text = op, Id = index });
    }

    void AddImage(Documents.Pdf.Graphics.Images.PdfImageBase image, ContentProcessor.GraphicsContext state, RectangleF bounds, int index)
    {
      // A missing image, a CTM that DMatrix cannot decompose, a zero scale, or an image that falls
      // outside the bounds all add nothing.
      if (image == null)
        return;
      DMatrix decomposed;
      if (!DMatrix.TryCreate(state.Ctm, out decomposed))
        return;
      if (decomposed.ScaleX == 0 || decomposed.ScaleY == 0)
        return;
      // The image occupies the unit square of image space. Mapping it through ImageSpaceMatrix and
      // then the CTM gives its quadrilateral on the page.
      Quadrilateral quad = Matrix3x2.Multiply(ContentProcessor.ImageSpaceMatrix, state.Ctm).Transform(new RectangleF(0, 0, 1, 1));
      if (!FloatComparer.Overlaps((Quadrilateral)bounds, quad))
        return;

      // The angle of the x axis image: a mirror (the y-down device space) turns nothing.
      float angle = (float)Math.Atan2(state.Ctm.M12, state.Ctm.M11);
      // Atan2 returns values in (-π, π]; adding 2π to negatives maps them to [0, 2π). For example,
      // -π/2 becomes 3π/2.
      if (angle < 0)
        angle = (float)(Math.PI * 2) + angle;
      // Rotating by -angle brings the block's content upright, so Rect below is an axis-aligned
      // box in the block's frame.
      var rotation = Matrix3x2.CreateRotation(-angle);

      PageLayout2 block = Baselines.FirstOrDefault(item => Math.Abs(item.Angle - angle) < AngleToleranceRadians);
      if (block == null)
      {
        block = new PageLayout2(angle);
        Baselines.Add(block);
      }

      // Bounds keeps the page quad; Rect is the box in the rotated block frame.
      ImageElement element = new ImageElement();
      element.Index = index;
      element.Bounds = quad;
      element.Rect = rotation.Transform(quad).ToRect();
      element.Image = image;
      element.Page = block;
      block.Images.Add(element);
    }

    void AddText(GrapeCity.Documents.Pdf.Text.Font.TextLayout2 layout, ContentProcessor.GraphicsContext state, Matrix3x2 matrix, RectangleF bounds, int index, ILayoutOptions options, int depth)
    {
      // Clip-only text is never recorded; invisible text is recorded only when the options include
      // it.
      TextRenderingMode mode = state.RenderingMode;
      if (mode == TextRenderingMode.Clip || mode == TextRenderingMode.Invisible && !options.IncludeInvisibleText)
        return;

      if (!FloatComparer.Overlaps((Quadrilateral)bounds, layout.GetQuad()))
        return;

      DMatrix decomposed;
      // A matrix that cannot be decomposed, or one with a zero scale, would give degenerate
      // geometry, so such runs are dropped.
      if (!DMatrix.TryCreate(matrix, out decomposed))
        return;
      if (decomposed.ScaleX == 0 || decomposed.ScaleY == 0)
        return;

      var isVertical = layout is GrapeCity.Documents.Pdf.Text.Font.VerticalLayout;

      // One attributes object is shared by every piece split from this run. Alphas in 0..1 are
      // rounded to bytes; for example, 0.5 gives 127.5 + 0.5 = 128.
      var attributes = new TextAttributes
      {
        Font = state.Font,
        HorizontalScale = Math.Abs(decomposed.ScaleX),
        VerticalScale = Math.Abs(decomposed.ScaleY),
        RenderingMode = mode, StrokeColorSpace = state.StrokePaint, StrokeColorValue = (byte)(state.StrokeAlpha * 255 + 0.5f), NonstrokeColorSpace = state.FillPaint, NonstrokeColorValue = (byte)(state.NonstrokeAlpha * 255 + 0.5f)
      };

      // The angle of the x axis image: a mirror (the y-down device space) turns nothing.
      float angle = (float)Math.Atan2(matrix.M12, matrix.M11);
      // The angle is normalized to [0, 2π) as in AddImage.
      if (angle < 0)
        angle = (float)(Math.PI * 2) + angle;

      // For vertical layouts the baseline runs a quarter turn plus the decomposed skew from the x
      // axis. For example, angle 0 with no skew gives π/2. The result wraps only when it is
      // strictly above 2π.
      if (isVertical)
      {
        angle = angle + (float)(Math.PI * 0.5d + decomposed.SkewX);
        if (angle > (Math.PI * 2))
          angle = angle - (float)(Math.PI * 2d);
      }
      var rotation = Matrix3x2.CreateRotation(-angle);

      PageLayout2 block = Baselines.FirstOrDefault(item => Math.Abs(item.Angle - angle) < AngleToleranceRadians);
      if (block == null)
      {
        block = new PageLayout2(angle);
        Baselines.Add(block);
      }

      // offset is the pen position in text space along the whole run and keeps growing across all
      // pieces, so each piece starts where the previous glyphs left off.
      float offset = 0;
      TextLine2 previous = null;

      // Each pass skips spaces and null glyphs, then builds one line from the following run of
      // non-space glyphs.
      for (int pos = 0; pos < layout.Count;)
      {
        bool hasSpace = false;
        // Skipped glyphs still move the pen. hasSpace becomes true only when an actual space glyph
        // is passed, not a null glyph.
        for (; pos < layout.Count; ++pos)
        {
          var glyph = layout[pos];
          if (glyph.Glyph != null && !IsSpace(glyph.Glyph))
            break;
          if (glyph.Glyph != null)
          {
            if (!IsSpace(glyph.Glyph))
              break;
            hasSpace = true;
          }
          offset += glyph.Advance + glyph.Offset;
        }
        // Trailing spaces or null glyphs end the run without creating a line.
        if (pos >= layout.Count)
          break;

        // Whether spaces separated two pieces is stored both on the previous piece (IsRightToLeft)
        // and on the new one (HasHyphen).
        if (previous != null)
          previous.IsRightToLeft = hasSpace;

        var line = new TextLine2();
        line.HasHyphen = hasSpace;

        Matrix3x2 lineMatrix;
        // In a vertical run the pen moves along y. The piece's Transform turns a quarter turn
        // clockwise about (offset, 0) before the run matrix is applied.
        if (isVertical)
        {
          lineMatrix = new Matrix3x2(1, 0, 0, 1, 0, offset) * matrix;
          line.Transform = Matrix3x2.CreateRotation((float)(Math.PI * -0.5d), new Vector2(offset, 0));
          line.Transform = line.Transform * matrix;
        }
        else
        {
          lineMatrix = new Matrix3x2(1, 0, 0, 1, offset, 0) * matrix;
          line.Transform = lineMatrix;
        }

        // StartIndex holds the content index and EndIndex holds the marked-content depth;
        // MergeLines only joins pieces whose EndIndex values are equal.
        line.StartIndex = index;
        line.EndIndex = depth;
        line.Attributes = attributes;

        // In the rotated frame the piece origin's Y is the baseline and its X is the left edge.
        var origin = lineMatrix.Transform(0, 0);
        var rotated = rotation.Transform(origin);

        line.Baseline = rotated.Y;
        line.FullBounds.X = rotated.X;
        var right = rotated.X;
        // Extremes are seeded so the first glyph sets them.
        var top = float.MaxValue;
        var bottom = float.MinValue;
        var fontBounds = line.Attributes.Font.RenderBounds;
        var verticalTop = float.MaxValue;
        var verticalBottom = float.MinValue;

        // The outer loop stopped at a non-null, non-space glyph, so this loop adds at least one
        // glyph and line[0] below exists.
        while (pos < layout.Count)
        {
          var glyph = layout[pos];
          if (glyph.Glyph == null || IsSpace(glyph.Glyph))
            break;

          var textGlyph = new TextGlyph() { Glyph = glyph.Glyph };
          PointF next;

          var glyphBounds = glyph.Glyph.GlyphBounds;
          if (isVertical)
          {
            // For vertical text the glyph box is turned: ascent minus the glyph top sets X and
            // bearing minus the glyph right sets Y, with the scales swapped between width and
            // height.
            next = rotation.Transform(matrix.Transform(0, offset + glyph.Advance));
            offset += glyph.Advance + glyph.Offset;
            textGlyph.Bounds.X = right + (glyph.Glyph.Ascent - glyphBounds.Top) * attributes.VerticalScale;
            textGlyph.Bounds.Y = rotated.Y + (glyph.Glyph.Bearing - glyphBounds.Right) * attributes.HorizontalScale;
            textGlyph.Bounds.Width = glyphBounds.Height * attributes.VerticalScale;
            textGlyph.Bounds.Height = glyphBounds.Width * attributes.HorizontalScale;
            verticalTop = Math.Min(verticalTop, textGlyph.Bounds.Top);
            verticalBottom = Math.Max(verticalBottom, textGlyph.Bounds.Bottom);
          }
          else
          {
            next = rotation.Transform(matrix.Transform(offset + glyph.Advance, 0));
            offset += glyph.Advance + glyph.Offset;
            textGlyph.Bounds.X = right + glyphBounds.Left * attributes.HorizontalScale;
            textGlyph.Bounds.Y = rotated.Y - glyphBounds.Top * attributes.VerticalScale;
            textGlyph.Bounds.Width = glyphBounds.Width * attributes.HorizontalScale;
            textGlyph.Bounds.Height = glyphBounds.Height * attributes.VerticalScale;
          }

          // The advance is measured in the rotated frame as the step from the current right edge
          // to the next pen X.
          textGlyph.Advance = next.X - right;
          right = next.X;
          top = Math.Min(top, textGlyph.Bounds.Top);
          bottom = Math.Max(bottom, textGlyph.Bounds.Bottom);
          line.Add(textGlyph);
          ++pos;

          // A glyph with a nonzero Offset ends the piece after itself, so an explicit shift starts
          // a new piece.
          if (glyph.Offset != 0)
            break;
        }

        // FullBounds for horizontal text spans the font's full RenderBounds height whatever glyphs
        // appear; vertical text uses the glyph extremes. LineBounds always uses the glyph boxes.
        if (isVertical)
        {
          line.FullBounds.Y = verticalTop;
          line.FullBounds.Height = verticalBottom - verticalTop;
        }
        else
        {
          line.FullBounds.Y = rotated.Y - fontBounds.Top * attributes.VerticalScale;
          line.FullBounds.Height = fontBounds.Height * attributes.VerticalScale;
        }
        line.FullBounds.Width = right - line.FullBounds.X;

        line.LineBounds.X = line[0].Bounds.X;
        line.LineBounds.Y = top;
        line.LineBounds.Width = line[line.Count - 1].Bounds.Right - line.LineBounds.X;
        line.LineBounds.Height = bottom - top;

        line.Block = block;
        block.Lines.Add(line);
        previous = line;
      }
    }

    bool GlyphsEqual(TextGlyph first, TextGlyph second)
    {
      // Glyphs count as equal only when they are the same glyph object and their advances match
      // within FloatComparer tolerance.
      if (!ReferenceEquals(first.Glyph, second.Glyph))
        return false;
      return FloatComparer.AreEqual(first.Advance, second.Advance);
    }
    // The second line is a string inside the first one.
    bool ContainsLine(TextLine2 line, TextLine2 other)
    {
      // Tries every start where other still fits. For example, 5 glyphs in line and 3 in other
      // gives last = 3, so starts 0, 1 and 2 are tried.
      var count = other.Count;
      if (count > line.Count)
        return false;

      var last = line.Count - count + 1;
      for (int start = 0; start < last; ++start)
      {
        int matched = 0;
        while (matched < count && GlyphsEqual(line[start + matched], other[matched]))
          ++matched;
        if (matched >= count)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Relies on Analyze having sorted lines by baseline, so the scan for each line stops at the
    /// first later line whose baseline differs by more than precision times the smaller vertical
    /// scale.
    /// </summary>
    void RemoveDuplicateLines(ILayoutOptions options)
    {
      float duplicateCoef = options.CoefDuplicateTokens;
      float precision = options.CoefPrecision;
      foreach (var block in Baselines)
      {
        for (int i = 0; i < block.Lines.Count;)
        {
          var line = block.Lines[i];
          var lineBounds = line.FullBounds;
          float baseline = line.Baseline;
          var lineArea = lineBounds.Width * lineBounds.Height;

          int j = i + 1;
          bool removeLine = false;
          for (; j < block.Lines.Count; ++j)
          {
            var other = block.Lines[j];
            float minScale = Math.Min(line.Attributes.VerticalScale, other.Attributes.VerticalScale);
            if (FloatComparer.IsGreater(Math.Abs(baseline - other.Baseline), precision * minScale))
              break;
            // Candidates must also have both scales within precision of each other, relative to
            // the smaller scale.
            if (!(Math.Abs(line.Attributes.VerticalScale - other.Attributes.VerticalScale) < Math.Min(line.Attributes.VerticalScale, other.Attributes.VerticalScale) * precision && Math.Abs(line.Attributes.HorizontalScale - other.Attributes.HorizontalScale) < Math.Min(line.Attributes.HorizontalScale, other.Attributes.HorizontalScale) * precision))
              continue;

            var otherBounds = other.FullBounds;
            if (!BitFlags.TryIntersect(lineBounds, otherBounds, out var overlap))
              continue;

            // A pair is a duplicate when the overlap covers more than duplicateCoef of either box.
            // For example, areas 100 and 200 with overlap 95 give ratios 0.95 and 0.475, so the
            // first line goes if its glyphs occur inside the other.
            var overlapArea = overlap.Width * overlap.Height;
            var lineRatio = overlapArea / lineArea;
            var otherRatio = overlapArea / (otherBounds.Width * otherBounds.Height);
            if (!(lineRatio > duplicateCoef || otherRatio > duplicateCoef))
              continue;

            if (lineRatio > otherRatio)
            {
              if (!ContainsLine(other, line))
                continue;
              removeLine = true;
              break;
            }
            else
            {
              if (!ContainsLine(line, other))
                continue;
              // Stepping j back keeps the scan on the line that slides into the removed slot.
              block.Lines.RemoveAt(j--);
            }
          }

          // When line i is removed, i stays put because the next line now sits at i.
          if (removeLine)
            block.Lines.RemoveAt(i);
          else
            ++i;
        }
      }
    }

    /// <summary>
    /// Expects lines in each baseline band ordered by X, so each line absorbs later pieces in
    /// reading order; after a merge j is not advanced and lineBounds is refreshed, so chains such
    /// as A+B+C collapse into A.
    /// </summary>
    void MergeLines(ILayoutOptions options)
    {
      float precision = options.CoefPrecision;
      float tokenization = options.CoefTokenization;
      foreach (var block in Baselines)
      {
        for (int i = 0; i < block.Lines.Count - 1; ++i)
        {
          var line = block.Lines[i];
          var lineBounds = line.FullBounds;
          for (int j = i + 1; j < block.Lines.Count;)
          {
            var next = block.Lines[j];

            float minHorzScale = Math.Min(line.Attributes.HorizontalScale, next.Attributes.HorizontalScale);
            float minVertScale = Math.Min(line.Attributes.VerticalScale, next.Attributes.VerticalScale);
            if (Math.Abs(line.Baseline - next.Baseline) > precision * minVertScale)
              break;
            if (!line.Attributes.MatchesWithin(next.Attributes, precision))
            {
              ++j;
              continue;
            }

            float left = lineBounds.Left;
            float right = lineBounds.Right;
            float nextLeft = next.FullBounds.X;
            float gap = nextLeft - right;

            // The next piece must start right of this one, within tokenization times the smaller
            // horizontal scale, at the same depth. For example, right 100, next left 100.05, scale
            // 10, coefficient 0.08 gives limit 0.8, so the pieces merge.
            if (nextLeft > left && gap < tokenization * minHorzScale && line.EndIndex == next.EndIndex)
            {
              // The gap goes into an advance so advances still add up across the join: a positive
              // gap widens this line's last glyph, an overlap shortens the next piece's first
              // glyph.
              if (gap > 0)
                line[line.Count - 1].Advance += gap;
              else
                next[0].Advance += gap;

              line.AddRange(next);

              float top = Math.Min(lineBounds.Top, next.FullBounds.Top);
              float bottom = Math.Max(lineBounds.Bottom, next.FullBounds.Bottom);
              line.FullBounds.Y = top;
              line.FullBounds.Height = bottom - top;
              line.FullBounds.Width = next.FullBounds.Right - line.FullBounds.Left;

              top = Math.Min(line.LineBounds.Top, next.LineBounds.Top);
              bottom = Math.Max(line.LineBounds.Bottom, next.LineBounds.Bottom);
              line.LineBounds.Y = top;
              line.LineBounds.Height = bottom - top;
              line.LineBounds.Width = next.LineBounds.Right - line.LineBounds.Left;

              line.StartIndex = Math.Min(line.StartIndex, next.StartIndex);

              block.Lines.RemoveAt(j);
              lineBounds = line.FullBounds;
              line.IsRightToLeft = next.IsRightToLeft;
            }
            else
              ++j;
          }
        }
      }

      // After merging, each image in every block is flagged when its quad intersects the full quad
      // of any line in any block.
      foreach (var block in Baselines)
      {
        foreach (var image in block.Images)
        {
          var imageBounds = image.Bounds;
          bool intersects = false;
          foreach (var other in Baselines)
          {
            foreach (var line in other.Lines)
            {
              if (FloatComparer.Intersects(imageBounds, line.GetFullQuad()))
              {
                intersects = true;
                break;
              }
            }
          }

          if (intersects)
            image.Flags |= Documents.Pdf.Recognition.Core.ImageFlags.IntersectsWithText;
        }
      }
    }

    /// <summary>
    /// Assigns Order values per block by building a graph of lines that overlap horizontally and
    /// vertically, then numbering the styles involved, starting from 1 in each block.
    /// </summary>
    void AssignLayers(ILayoutOptions options)
    {
      var tolerance = options.CoefPrecision;
      var horzOverlay = options.CoefHorzOverlay;
      var vertOverlay = options.CoefVertOverlay;

      var nodes = new LineNodeCollection();
      var groups = new List<LineGroup>();

      // Removes a node and its edges; neighbours left with no edges are dropped as well, so only
      // lines still in conflict stay in the graph.
      void RemoveNode(LineNode node)
      {
        nodes.Remove(node);
        foreach (var neighbor in node.Neighbors)
        {
          var neighborNode = nodes.FirstOrDefault(item => ReferenceEquals(item.Line, neighbor));
          neighborNode.Neighbors.Remove(node.Line);
          if (neighborNode.Neighbors.Count <= 0)
            nodes.Remove(neighborNode);
        }
      }

      for (int blockIndex = 0, count = Baselines.Count; blockIndex < count; ++blockIndex)
      {
        var block = Baselines[blockIndex];
        nodes.Clear();

        block.Lines.Sort(BoundsLeftComparer.Instance);
        int i, lineCount, k;
        for (i = 0, lineCount = block.Lines.Count; i < lineCount; ++i)
        {
          var line = block.Lines[i];
          var lineBounds = line.LineBounds;
          var maxGap = line.Attributes.HorizontalScale * horzOverlay;

          // Lines are sorted by left edge, so once one starts more than maxGap past this line's
          // right edge, every later one does too.
          k = i + 1;
          for (; k < lineCount; ++k)
          {
            var other = block.Lines[k];
            var otherBounds = other.LineBounds;
            var gap = otherBounds.Left - lineBounds.Right;
            if (gap > maxGap)
              break;
            var minScale = Math.Min(line.Attributes.HorizontalScale, other.Attributes.HorizontalScale);
            // A negative gap beyond horzOverlay times the smaller scale means real horizontal
            // overlap. The vertical overlap from BitFlags.Overlap must also exceed vertOverlay
            // before the two lines are connected.
            if (gap < -minScale * horzOverlay && BitFlags.Overlap(lineBounds.Top, lineBounds.Bottom, otherBounds.Top, otherBounds.Bottom) > vertOverlay)
              nodes.Connect(line, other);
          }
        }
        if (nodes.Count <= 0)
          continue;

        var order = 1;
        // First pass: a node whose neighbours partly share its style and partly do not gives every
        // block line of its style the next order, then leaves the graph. k is not advanced after a
        // removal because the list shifts.
        for (k = 0; k < nodes.Count;)
        {
          var node = nodes[k];
          var style = node.Line.Attributes;
          if (FindMatchingLine(style, node.Neighbors, tolerance) == null || AllMatch(style, node.Neighbors, tolerance))
          {
            ++k;
            continue;
          }
          foreach (var line in block.Lines)
          {
            if (style.MatchesWithin(line.Attributes, tolerance))
              line.Order = order;
          }

          RemoveNode(node);
          ++order;
        }
        if (nodes.Count <= 0)
          continue;

        // Second pass: the remaining nodes are grouped by style, and each group's Lines collects
        // every block line with that style.
        groups.Clear();
        for (k = 0; k < nodes.Count; ++k)
        {
          var node = nodes[k];
          LineGroup group = groups.FirstOrDefault(item => item.Style.MatchesWithin(node.Line.Attributes, tolerance));
          if (group == null)
          {
            group = new LineGroup(node.Line.Attributes);
            groups.Add(group);
            CollectMatching(group.Style, block.Lines, group.Lines, tolerance);
            group.Order = CountCharacters(group.Lines);
          }
          group.Nodes.Add(node);
        }

        // Groups are sorted by character count, so styles with less text get lower order numbers.
        // For example, groups of 40 and 300 characters get n and n+1. Lines of styles never
        // involved in an overlap keep their existing Order.
        groups.Sort((x, y) => Math.Sign(x.Order - y.Order));

        for (k = 0; nodes.Count > 0 && k < groups.Count; ++k)
        {
          var group = groups[k];

          for (var i2 = 0; i2 < group.Lines.Count; ++i2)
          {
            var line = group.Lines[i2];
            line.Order = order;
          }

          for (var i2 = 0; i2 < group.Nodes.Count; ++i2)
          {
            var node = group.Nodes[i2];
            RemoveNode(node);
          }

          ++order;
        }
      }
    }

    public PageContentLayout() { }

    /// <summary>
    /// Builds a new layout from each block clipped to the bounds, omitting blocks for which ClipTo
    /// returns null. PathRecords are not carried over and Analyze is not run again.
    /// </summary>
    public PageContentLayout ExtractRegion(RectangleF bounds, float tolerance)
    {
      var item = new PageContentLayout();
      for (var i = 0; i < Baselines.Count; ++i)
      {
        var block = Baselines[i];
        var clipped = block.ClipTo(bounds, tolerance);
        if (clipped != null)
          item.Baselines.Add(clipped);
      }
      return item;
    }

    /// <summary>
    /// Copies each block through PageLayout2.Clone; PathRecords are not carried over.
    /// </summary>
    public PageContentLayout Clone()
    {
      var item = new PageContentLayout();
      for (var i = 0; i < Baselines.Count; ++i)
      {
        var block = Baselines[i];
        item.Baselines.Add(block.Clone());
      }
      return item;
    }

    /// <summary>
    /// Walks parsed operators instead of a content stream. Form XObjects are processed recursively
    /// with the same index, state and depth, so numbering continues through them. Only text
    /// operators advance index here; images and paths take the current value.
    /// </summary>
    private void ProcessOperators(IList<OperatorBase> operators, RectangleF bounds, ref int index, ILayoutOptions options, GraphicsState state, DepthTracker depth)
    {
      bool includeImages = options.IncludeImages;
      bool includePaths = options.IncludePaths;
      
      // Visibility is recomputed from the current layer only when a layer begins or a
      // marked-content section ends; plain marked-content begins leave it unchanged.
      bool active = true;

      for (int i = 0; i < operators.Count; ++i)
      {
        var op = operators[i];
        if (op is BeginLayer opBeginLayer)
        {
          depth.Enter();
          state.BeginLayer((OptionalContentIdentifier)opBeginLayer.Layer, opBeginLayer.Active);
          active = state.CurrentLayer == null || state.CurrentLayer.IsVisible;
        }
        else if (op is BeginMarkedContentWithParams || op is BeginMarkedContent)
        {
          depth.Enter();
          state.BeginMarkedContent();
        }
        else if (op is EndMarkedContent)
        {
          depth.Exit();
          state.EndMarkedContent();
          active = state.CurrentLayer == null || state.CurrentLayer.IsVisible;
        }
        else if (op is ShowTextBase opShowText)
        {
          if (active)
            AddText(opShowText.GlyphRun, opShowText.TextState, opShowText.TextState.GetTextRenderingMatrix(), bounds, index, options, depth.CurrentDepth);
          ++index;
        }
        else if (op is DoFormXObject opDoXObject)
        {
          if (!active)
            continue;
          ProcessOperators(opDoXObject.Operators, bounds, ref index, options, state, depth);
        }
        else if (op is DoImage opDoImage)
        {
          if (!includeImages || !active)
            continue;
          var image = opDoImage.Image;
          var imageState = opDoImage.GraphicsState;
          this.AddImage(image, imageState, bounds, index);
        }
        else if (op is DoImageWrapper opDoWrapper)
        {
          if (!includeImages || !active)
            continue;
          var image = opDoWrapper.Image;
          var imageState = opDoWrapper.GraphicsState;
          this.AddImage(image, imageState, bounds, index);
        }
        else if (op is PathOperator pathOperator)
        {
          if (!includePaths || !active)
            continue;
          AddPath(pathOperator.Path, pathOperator.Name, pathOperator.GraphicsState, index);
        }
      }
    }

    /// <summary>
    /// With null options, the instance's own explicit ILayoutOptions members supply the settings,
    /// for both collection and analysis.
    /// </summary>
    public static PageContentLayout FromOperators(IList<OperatorBase> operators, RectangleF bounds, ILayoutOptions options = null, LayoutProgressCallback progress = null)
    {
      var ret = new PageContentLayout();

      int index = 0;

      var state = new GraphicsState();
      var depth = new DepthTracker();

      ret.ProcessOperators(operators, bounds, ref index, options ?? ret, state, depth);

      ret.Analyze(options ?? ret, progress);
      return ret;
    }
    /// <summary>
    /// Processes the page stream in device space for the given DPI, using the render size as the
    /// clipping bounds for collected content.
    /// </summary>
    public static PageContentLayout FromPage(Documents.Pdf.Page page, Documents.Pdf.Layers.ViewState viewState, float dpiX, float dpiY, RenderOptions renderOptions, bool flag, ILayoutOptions options = null, LayoutProgressCallback progress = null)
    {
      var ret = new PageContentLayout();

      System.IO.Stream stream = null;
      try
      {
        stream = page.GetStream();
        if (stream != null)
        {
          PageResources resources = page.InternalResources;
          var source = new ContentStream2(page.Doc, stream, false, resources);
          var matrix = page.GetUserToDeviceMatrix(dpiX, dpiY, false);
          var rsize = page.GetRenderSize(dpiX, dpiY);
          var renderBounds = new RectangleF(0, 0, rsize.Width, rsize.Height);
          new LayoutStreamProcessor(source, matrix, resources, ret, renderBounds, renderOptions, options ?? ret, viewState, flag).Process();
        }
      }
      catch (Exception exception)
      {
        Documents.Pdf.EldeRaDocument.ParserLog?.AddItem(new Documents.Pdf.Log.LogEntryException(Documents.Pdf.Log.LogEntrySeverity.Warning, $"Exception occurs when getting a page content stream.", exception));
        if (renderOptions == RenderOptions.ThrowExceptions)
          throw;
      }
      finally
      {
        stream?.Dispose();
      }
      
      ret.Analyze(options ?? ret, progress);
      return ret;
    }

    #region ==========   RECOGNITION   ==========

    /// <summary>
    /// Sorts each block's lines by baseline, then splits them into bands: a band runs while
    /// baselines stay within tolerance times the smaller vertical scale of the band's first line.
    /// For example, baselines 100, 100.5 and 101.2 with scale 4 and tolerance 0.25 (limit 1) put
    /// 101.2 in a new band. Each band is then ordered by PositionComparer.
    /// </summary>
    void Analyze(ILayoutOptions options, LayoutProgressCallback progress)
    {
      foreach (var block in Baselines)
      {
        block.Lines.Sort((x, y) => Math.Sign(x.Baseline - y.Baseline));
        int pos = 0;
        int count = block.Lines.Count;
        var tolerance = options.CoefPrecision;
        while (pos < count)
        {
          var start = pos;
          var first = block.Lines[pos];
          var scale = first.Attributes.VerticalScale;
          var baseline = first.Baseline;

          for (++pos; pos < count; ++pos)
          {
            var line = block.Lines[pos];
            var minScale = Math.Min(scale, line.Attributes.VerticalScale);
            if (FloatComparer.IsGreater(Math.Abs(baseline - line.Baseline), tolerance * minScale))
              break;
          }
          block.Lines.Sort(start, pos - start, PositionComparer.Instance);
        }
      }

      // The cleanup steps run in a fixed order: duplicate removal, merging, then layer detection,
      // reporting progress 0, 1 and 2 after each step that runs.
      if (options.RemoveDuplicates)
      {
        RemoveDuplicateLines(options);
        progress?.Invoke(this, 0);
      }

      MergeLines(options);
      progress?.Invoke(this, 1);

      if (options.DetectLayers)
      {
        AssignLayers(options);
        progress?.Invoke(this, 2);
      }
    }
    #endregion
  }


}
