/*
 * Converts document-model formatting into input for a text layout. CreateTextFormat builds a
 * TextFormat for a run from its font, paragraph, shading and layout state, and calls CreatePen and
 * the two gradient-brush builders for outlined or gradient-filled text. AppendTextRuns and
 * AppendFieldRun then feed text into a TextLayout. AppendTextRuns splits a run wherever the font
 * or the complex-script flag changes and uses WithComplexScriptFont to switch size and style.
 * AppendFloatingObject places a shape either inline or as an anchored object, with sizes and
 * distances that depend on direction, and AppendTable builds a TableFragment with its grid, rows,
 * header count and borders, then adds one layout item for it to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using GrapeCity.Documents.Word.Layout.Localization;
using Font = GrapeCity.Documents.Word.Font;
using GradientStop = GrapeCity.Documents.Word.GradientStop;

namespace GrapeCity.Documents.Rendering
{
  internal partial class DocumentLayouter
  {
    /// <summary>
    /// Returns a new format on each call. When fontSize or fontSizeBi is non-null it overrides the
    /// font's own size, and complexScript picks which set of size, italic and bold values is used.
    /// </summary>
    private static TextFormat CreateTextFormat(Font font, bool complexScript, ParagraphBox paragraph, RunLayout run, LayoutState state, float? fontSize, float? fontSizeBi)
    {
      TextFormat textFormat = new TextFormat();
      // Scaling is a percentage: 100 gives a factor of 1.0 and 150 gives 1.5.
      textFormat.CharWidthFactor = 0.01f * font.Scaling;
      textFormat.GlyphAdvanceOffset = font.Spacing;
      textFormat.TransverseOffset = font.Position;
      textFormat.Underline = font.Underline != Underline.None;
      textFormat.Strikethrough = font.StrikeThrough;
      textFormat.UseHorizontalMetricsForVerticalText = true;
      // Standard and contextual ligatures are switched off in every format built here.
      textFormat.FontFeatures = new FontFeature[2]
      {
        new FontFeature(FeatureTag.Standard_ligature, false),
        new FontFeature(FeatureTag.Contextual_ligature, false)
      };
      TextFormat format = textFormat;
      if (!complexScript)
      {
        format.FontSize = fontSize ?? font.Size;
        format.FontItalic = font.Italic;
        format.FontBold = font.Bold;
      }
      else
      {
        format.FontSize = fontSizeBi ?? font.SizeBi;
        format.FontItalic = font.ItalicBi;
        format.FontBold = font.BoldBi;
      }
      // Small caps shrink the chosen size to three quarters after the complex-script choice, so
      // 12pt becomes 9pt.
      if (font.SmallCaps)
        format.FontSize *= 0.75f;
      if (font.EastAsianLayout.HorizontalInVertical)
      {
        format.UprightInVerticalText = true;
        format.TextRunAsCluster = true;
      }
      format.BackColor = Color.Empty;
      // Precedence for the background is: the override colour when state.comments is set, then the font
      // highlight, then the run shading. Shading only applies while BackColor is still empty.
      if (state != null && state.comments != null)
      {
        format.BackColor = HighlightOverrideColor;
      }
      else
      {
        if (font != null)
        {
          HighlightColor highlightColor = font.HighlightColor;
          if (highlightColor != HighlightColor.None)
            format.BackColor = HighlightPalette[(int) highlightColor];
        }
      }
      // Run shading is resolved only when neither the override colour nor a highlight has set the
      // background.
      if (run != null && run.Shading != null && format.BackColor.IsEmpty)
        format.BackColor = run.Shading.ResolveColor();
      // An empty font colour leaves the foreground open. A non-empty paragraph foreground is used
      // first; otherwise black or white is picked from the brightness of the background behind the
      // text.
      format.ForeColor = font.Color.RGB;
      if (format.ForeColor.IsEmpty)
      {
        if (paragraph != null && !paragraph.ForeColor.IsEmpty)
        {
          format.ForeColor = paragraph.ForeColor;
        }
        else
        {
          // The run's own background is tried first, then the paragraph shading, then the
          // paragraph's back colour.
          Color color = format.BackColor;
          if (color.IsEmpty && paragraph != null)
          {
            color = paragraph.Shading.ResolveColor();
            if (color.IsEmpty)
              color = paragraph.BackColor;
          }
          // A weighted brightness of 0.299R + 0.587G + 0.114B above 90 picks black text. Yellow
          // (255,255,0) gives about 226, so the text is black; navy (0,0,128) gives about 15, so
          // it is white.
          if (!color.IsEmpty)
            format.ForeColor = (double) (color.R * 0.299f + color.G * 0.587f + color.B * 0.114f) > 90.0 ? Color.Black : Color.White;
          else
            format.ForeColor = Color.Black;
        }
      }
      // A solid font fill only replaces the alpha and keeps the RGB chosen above. A Transparency
      // of 0.25 gives 0.75 * 255 + 0.5 = 191.75, which truncates to 191.
      FillFormat colorFill = font.Fill;
      if (colorFill != null && colorFill.Type == FillType.Solid)
        format.ForeColor = Color.FromArgb((int) ((1f - colorFill.SolidFill.Transparency) * 255f + 0.5f), format.ForeColor);
      LineFormatBase line = font.Line;
      // A solid outline fill gives the glyphs a stroke pen; other outline fill types leave
      // StrokePen unset.
      if (line.Fill.Type == FillType.Solid)
        format.StrokePen = CreatePen(line);
      FillFormat fill = font.Fill;
      // With no fill but a stroke pen, the glyphs are drawn hollow. A gradient fill gets a brush,
      // and any gradient type other than radial or linear leaves FillBrush unset.
      if (fill.Type == FillType.NoFill && format.StrokePen != null)
      {
        format.Hollow = true;
      }
      else
      {
        if (fill.Type == FillType.Gradient)
        {
          GradientFill gradientFill = fill.GradientFill;
          if (gradientFill.Type == GradientType.Radial)
            format.FillBrush = CreateRadialGradientBrush(gradientFill);
          else if (gradientFill.Type == GradientType.Linear)
            format.FillBrush = CreateLinearGradientBrush(gradientFill);
        }
      }
      // Any other vertical position leaves both the superscript and subscript flags as they were
      // created.
      switch (font.VerticalPosition)
      {
        case VerticalTextPosition.Superscript:
          format.Superscript = true;
          break;
        case VerticalTextPosition.Subscript:
          format.Subscript = true;
          break;
      }
      return format;
    }

    /// <summary>
    /// Builds a pen from the solid fill of the line. Its alpha comes from the fill's transparency,
    /// rounded the same way as the text fill, and cap and join types fall back to Flat and Bevel
    /// when they are not matched.
    /// </summary>
    private static Pen CreatePen(LineFormatBase line)
    {
      Color color = line.Fill.SolidFill.RGB;
      Color penColor = Color.FromArgb((int) ((1f - line.Fill.SolidFill.Transparency) * 255f + 0.5f), color);
      Pen pen = new Pen(penColor, line.Width);
      switch (line.CapType)
      {
        case LineCapType.Round:
          pen.LineCap = PenLineCap.Round;
          break;
        case LineCapType.Square:
          pen.LineCap = PenLineCap.Square;
          break;
        default:
          pen.LineCap = PenLineCap.Flat;
          break;
      }
      switch (line.JoinType)
      {
        case LineJoinType.Round:
          pen.LineJoin = PenLineJoin.Round;
          break;
        case LineJoinType.Miter:
          pen.LineJoin = PenLineJoin.Miter;
          break;
        default:
          pen.LineJoin = PenLineJoin.Bevel;
          break;
      }
      // line.MiterLimit is scaled by 0.01 to give the miter limit.
      pen.MiterLimit = line.MiterLimit * 0.01f;
      LineDashType dashType = line.DashType;
      // Only dash types 1 through 10 index the pattern tables; any other value keeps the pen's
      // default pattern. A round or square cap reads the round table, and a flat cap reads the
      // flat table.
      if ((int) dashType >= 1 && (int) dashType <= 10)
        pen.DashPattern = pen.LineCap != PenLineCap.Flat ? LineStyle2.RoundDashPatterns[(int) dashType] : LineStyle2.FlatDashPatterns[(int) dashType];
      return pen;
    }

    /// <summary>
    /// The first and last stops become the brush's two end colours, and only the stops between them
    /// go into GradientStops, so with two stops the list stays null. With a single stop both ends
    /// use stops[0]. The stop list must not be empty.
    /// </summary>
    private static LinearGradientBrush CreateLinearGradientBrush(GradientFill fill)
    {
      GradientStopList stops = fill.Stops;
      int lastIndex = stops.Count - 1;
      List<Drawing.GradientStop> gradientStops = null;
      if (lastIndex > 1)
      {
        gradientStops = new List<Drawing.GradientStop>(lastIndex - 1);
        for (int index = 1; index < lastIndex; ++index)
        {
          GradientStop gradientStop = stops[index];
          // Stop positions are percentages scaled to the 0..1 range, so 50 becomes 0.5.
          gradientStops.Add(new Drawing.GradientStop(ModelConverter.ToDrawingColor(gradientStop.Color), gradientStop.Position * 0.01f));
        }
      }
      // Adding 360 before taking Abs makes angles down to -360 non-negative. The angle is then
      // split into a 45-degree octant and a remainder within it.
      float angle = Math.Abs(fill.Angle + 360f);
      int octant = (int) (angle / 45f);
      float remainder = angle - 45f * octant;
      float x1;
      float y1;
      float x2;
      float y2;
      // Each octant picks a start corner of the unit square and places the end point on an edge
      // using the tangent of the remainder. For Angle 30: 390 gives octant 8 and remainder 30,
      // which is case 0, so the line runs from (0,0) to (1, about 0.577). For Angle 90: 450 gives
      // octant 10 and remainder 0, which is case 2, so it runs from (1,0) to (1,1).
      switch (octant % 8)
      {
        case 0:
          x1 = 0.0f;
          y1 = 0.0f;
          x2 = 1f;
          y2 = (float) Math.Tan(remainder * 0.017453292f);
          break;
        case 1:
          x1 = 0.0f;
          y1 = 0.0f;
          x2 = (float) Math.Tan((45f - remainder) * 0.017453292f);
          y2 = 1f;
          break;
        case 2:
          x1 = 1f;
          y1 = 0.0f;
          x2 = 1f - (float) Math.Tan(remainder * 0.017453292f);
          y2 = 1f;
          break;
        case 3:
          x1 = 1f;
          y1 = 0.0f;
          x2 = 0.0f;
          y2 = (float) Math.Tan((45f - remainder) * 0.017453292f);
          break;
        case 4:
          x1 = 1f;
          y1 = 1f;
          x2 = 0.0f;
          y2 = 1f - (float) Math.Tan(remainder * 0.017453292f);
          break;
        case 5:
          x1 = 1f;
          y1 = 1f;
          x2 = 1f - (float) Math.Tan((45f - remainder) * 0.017453292f);
          y2 = 0.0f;
          break;
        case 6:
          x1 = 0.0f;
          y1 = 1f;
          x2 = (float) Math.Tan(remainder * 0.017453292f);
          y2 = 0.0f;
          break;
        default:
          x1 = 0.0f;
          y1 = 1f;
          x2 = 1f;
          y2 = 1f - (float) Math.Tan((45f - remainder) * 0.017453292f);
          break;
      }
      Color color1 = ModelConverter.ToDrawingColor(stops[0].Color);
      PointF point1 = new PointF(x1, y1);
      Color color2 = ModelConverter.ToDrawingColor(stops[lastIndex].Color);
      PointF point2 = new PointF(x2, y2);
      return new LinearGradientBrush(color1, point1, color2, point2)
      {
        GradientStops = gradientStops
      };
    }

    /// <summary>
    /// Splits the stops the same way as the linear brush. The centre of the start circle comes from
    /// the fill-rectangle edges, given in percent, as (left + 100 - right) * 0.005: all-zero edges
    /// give 0.5, and left 50 with right 0 gives 0.75.
    /// </summary>
    private static RadialGradientBrush CreateRadialGradientBrush(GradientFill fill)
    {
      GradientStopList stops = fill.Stops;
      int lastIndex = stops.Count - 1;
      List<Drawing.GradientStop> gradientStops = null;
      if (lastIndex > 1)
      {
        gradientStops = new List<Drawing.GradientStop>(lastIndex - 1);
        for (int index = 1; index < lastIndex; ++index)
        {
          GradientStop gradientStop = stops[index];
          gradientStops.Add(new Drawing.GradientStop(ModelConverter.ToDrawingColor(gradientStop.Color), gradientStop.Position * 0.01f));
        }
      }
      EdgeExtent fillRectangle = fill.FillRectangle;
      float left = fillRectangle.LeftEdge;
      float right = fillRectangle.RightEdge;
      float top = fillRectangle.TopEdge;
      float bottom = fillRectangle.BottomEdge;
      return new RadialGradientBrush(ModelConverter.ToDrawingColor(stops[0].Color), ModelConverter.ToDrawingColor(stops[lastIndex].Color))
      {
        GradientStops = gradientStops,
        CenterOfStartCircle = new PointF?(new PointF((left + 100f - right) * 0.005f, (top + 100f - bottom) * 0.005f)),
        CoverRectangle = true
      };
    }

    /// <summary>
    /// Appends runs.Codepoints as consecutive segments and starts a new segment whenever the
    /// complex-script flag or the font object changes. Fonts are compared by reference, so equal
    /// but distinct instances still cause a split; fonts A, A, B under one script give the segments
    /// [0,2) and [2,3). The caller's format has its Font overwritten and ends up holding the last
    /// segment's font.
    /// </summary>
    private static void AppendTextRuns(TextLayout layout, TextFormat format, ScriptFontRun runs, Font font, LayoutState state)
    {
      format.Font = runs.Fonts[0];
      // A character counts as complex script only when the font is not Bidi and its script entry
      // equals ScriptDirection.d.
      bool complexScript = !font.Bidi && runs.Scripts[0] == ScriptDirection.d;
      int startIndex = 0;
      int length = runs.Length;
      for (int index = 1; index < length; ++index)
      {
        bool nextComplexScript = !font.Bidi && runs.Scripts[index] == ScriptDirection.d;
        if (nextComplexScript != complexScript || !ReferenceEquals(runs.Fonts[index], format.Font))
        {
          layout.Append(runs.Codepoints, startIndex, index - startIndex, WithComplexScriptFont(format, font, complexScript), (IGcTag) state);
          format.Font = runs.Fonts[index];
          complexScript = nextComplexScript;
          startIndex = index;
        }
      }
      // The final segment is appended after the loop; when nothing changed, it covers the whole
      // run.
      layout.Append(runs.Codepoints, startIndex, length - startIndex, WithComplexScriptFont(format, font, complexScript), (IGcTag) state);
    }

    /// <summary>
    /// Formats a number with the mark's format and appends it as text in the mark's font. The
    /// resulting run is recorded in fieldResults, together with its format and item, only when the
    /// mark is enabled.
    /// </summary>
    private void AppendFieldRun(ParagraphLayoutItem item, TextFormat format, FormattedMarkLayout mark, LayoutState state)
    {
      int value;
      if (mark.Enabled)
      {
        // The three cases call mark.Format.FormatNumber with 88, with context.PageNumber, or with 100. The last case
        // also sets hasFontOverride.
        value = 88;
      }
      else if (!this.isRightToLeft)
      {
        value = this.context.PageNumber;
      }
      else
      {
        this.hasFontOverride = true;
        value = 100;
      }
      string text = mark.Format.FormatNumber(value);
      format.Font = mark.TextFont;
      TextRun textRun = item.TextLayout.Append(text, format, (IGcTag) state);
      if (mark.Enabled)
        this.fieldResults.Add(new TextRunContext() { Format = mark.Format, Decoration = item, Run = textRun });
    }

    /// <summary>
    /// Returns the given format unchanged for text that is not complex script. For complex script
    /// it copies the format first, so the shared instance passed in by AppendTextRuns keeps its own
    /// size and style. The size is taken from font.SizeBi.
    /// </summary>
    private static TextFormat WithComplexScriptFont(TextFormat format, Font font, bool complexScript)
    {
      if (complexScript)
      {
        format = new TextFormat(format);
        format.FontSize = font.SizeBi;
        format.FontItalic = font.ItalicBi;
        format.FontBold = font.BoldBi;
      }
      return format;
    }

    /// <summary>
    /// Places a shape in the paragraph's text layout. A shape with WrapType.Inline becomes an
    /// inline object; every other shape becomes an anchored object that is added to the item.
    /// </summary>
    private static void AppendFloatingObject(ParagraphLayoutItem item, TextDirection direction, TextFormat format, ShapeLayout shape, LayoutState state, bool keepInBounds)
    {
      TextLayout textLayout = item.TextLayout;
      SharedObject sharedObject = shape.SharedObject;
      WrapType wrapType = shape.WrapType;
      float width;
      float height;
      // Directions a and e use the shape's bounds as they are, while b, c and d swap width and
      // height. Any other direction throws NotSupportedException.
      switch (direction)
      {
        case TextDirection.a:
        case TextDirection.e:
          width = sharedObject.BoundsWidthWithExtent;
          height = sharedObject.BoundsHeightWithExtent;
          break;
        case TextDirection.b:
        case TextDirection.c:
        case TextDirection.d:
          height = sharedObject.BoundsWidthWithExtent;
          width = sharedObject.BoundsHeightWithExtent;
          break;
        default:
          throw new NotSupportedException();
      }
      if (wrapType == WrapType.Inline)
      {
        textLayout.AppendInlineObject(sharedObject, width, height, format, (IGcTag) state);
      }
      else
      {
        // The anchor is applied for the current direction before the anchored object is created.
        shape.ApplyAnchor(direction);
        AnchoredObject anchoredObject;
        if (wrapType == WrapType.None)
        {
          // WrapType.None passes false to AppendAnchoredObject and sets no distances, wrap side or
          // bounds flags.
          anchoredObject = textLayout.AppendAnchoredObject(width, height, false);
        }
        else
        {
          anchoredObject = textLayout.AppendAnchoredObject(width, height, true);
          // The shape's four distances are rotated to match the direction. For b and d the left
          // distance comes from ShapeBottom, for c it comes from ShapeRight, and the other sides
          // follow the same turn.
          switch (direction)
          {
            case TextDirection.a:
            case TextDirection.e:
              anchoredObject.DistanceLeft = sharedObject.ShapeLeft;
              anchoredObject.DistanceTop = sharedObject.ShapeTop;
              anchoredObject.DistanceRight = sharedObject.ShapeRight;
              anchoredObject.DistanceBottom = sharedObject.ShapeBottom;
              break;
            case TextDirection.b:
            case TextDirection.d:
              anchoredObject.DistanceLeft = sharedObject.ShapeBottom;
              anchoredObject.DistanceTop = sharedObject.ShapeRight;
              anchoredObject.DistanceRight = sharedObject.ShapeLeft;
              anchoredObject.DistanceBottom = sharedObject.ShapeTop;
              break;
            case TextDirection.c:
              anchoredObject.DistanceLeft = sharedObject.ShapeRight;
              anchoredObject.DistanceTop = sharedObject.ShapeBottom;
              anchoredObject.DistanceRight = sharedObject.ShapeTop;
              anchoredObject.DistanceBottom = sharedObject.ShapeLeft;
              break;
          }
          // Any Geometry value not listed keeps the anchored object's default WrapSide.
          switch (sharedObject.Geometry)
          {
            case WrapSideKind.a:
              anchoredObject.WrapSide = Text.WrapSide.Left;
              break;
            case WrapSideKind.b:
              anchoredObject.WrapSide = Text.WrapSide.Right;
              break;
            case WrapSideKind.c:
              anchoredObject.WrapSide = Text.WrapSide.Largest;
              break;
            case WrapSideKind.d:
              anchoredObject.WrapSide = Text.WrapSide.Both;
              break;
            case WrapSideKind.e:
              anchoredObject.WrapSide = Text.WrapSide.Smallest;
              break;
          }
          // Each bounds flag is set only when its corresponding end differs from
          // HorizontalRelativeTo.d.
          if (keepInBounds)
          {
            if (sharedObject.HeadEnd != HorizontalRelativeTo.d)
              anchoredObject.KeepInHorizontalBounds = true;
            if (sharedObject.TailEnd != HorizontalRelativeTo.d)
              anchoredObject.KeepInVerticalBounds = true;
          }
        }
        // The object is added to the item before its Object is assigned, and both steps run for
        // every anchored shape.
        item.AddAnchoredObject(anchoredObject);
        anchoredObject.Object = sharedObject;
      }
    }

    /// <summary>
    /// Builds a TableFragment from the table model and adds one item for it to items. Nothing is
    /// added when the table has no rows or when none of its rows has cells, and a table that mixes
    /// empty and non-empty rows throws.
    /// </summary>
    private void AppendTable(List<LayoutItemBase> items, TableModel table)
    {
      TableFragment tableFragment = new TableFragment(table.SourceTable);
      TableFormat format = table.SourceTable.Format;
      tableFragment.IsFixedLayout = format.AllowAutoFit;
      tableFragment.IsReversed = format.Bidi;
      tableFragment.ContentOffset = format.Indent;
      tableFragment.BorderThickness = format.Spacing;
      tableFragment.Shading = ModelConverter.ToShadingInfo(format.Shading);
      switch (format.Alignment)
      {
        case TableAlignment.Left:
          tableFragment.FragmentState = ColumnWidthMode.Left;
          break;
        case TableAlignment.Center:
          tableFragment.FragmentState = ColumnWidthMode.Center;
          break;
        case TableAlignment.Right:
          tableFragment.FragmentState = ColumnWidthMode.Right;
          break;
      }
      // Percent and Points both store the value in SpecifiedWidth and differ only in IsContinued.
      // Auto and None clear IsWidthSpecified.
      PreferredWidth preferredWidth = format.PreferredWidth;
      switch (preferredWidth.Type)
      {
        case PreferredWidthType.Auto:
        case PreferredWidthType.None:
          tableFragment.IsWidthSpecified = false;
          break;
        case PreferredWidthType.Percent:
          tableFragment.SpecifiedWidth = preferredWidth.Value;
          tableFragment.IsContinued = true;
          break;
        case PreferredWidthType.Points:
          tableFragment.SpecifiedWidth = preferredWidth.Value;
          tableFragment.IsContinued = false;
          break;
      }
      CellPadding padding = format.Padding;
      tableFragment.CaptionSpacing.SetBounds(padding.Left, padding.Right, padding.Top, padding.Bottom);
      TablePosition position = format.Position;
      // Position data is read only for tables that wrap around text and have a non-default
      // position. HasOverflow, set here, later selects TableFragmentItem over TableCellItem.
      if (format.WrapAroundText && ModelConverter.HasNonDefaultPosition(position))
      {
        tableFragment.HasOverflow = true;
        CellPadding distance = position.Distance;
        tableFragment.CellSpacing.SetBounds(distance.Left, distance.Right, distance.Top, distance.Bottom);
        TableHorizontalPosition horizontal = position.Horizontal;
        tableFragment.BottomOffset = horizontal.Offset;
        switch (horizontal.RelativeTo)
        {
          case TableHorizontalRelativePosition.Margin:
            tableFragment.HorizontalTrack = Rendering.AnchorReference.Column;
            break;
          case TableHorizontalRelativePosition.Page:
            tableFragment.HorizontalTrack = Rendering.AnchorReference.Cell2;
            break;
          case TableHorizontalRelativePosition.Column:
            tableFragment.HorizontalTrack = Rendering.AnchorReference.Page2;
            break;
        }
        // A Points position always uses Near; otherwise the alignment value chooses the padding.
        if (horizontal.Type == TablePositionType.Points)
        {
          tableFragment.StartPadding = FragmentAlignment.Near;
        }
        else
        {
          switch (horizontal.Alignment)
          {
            case TableHorizontalRelativeAlignment.Left:
              tableFragment.StartPadding = FragmentAlignment.Near;
              break;
            case TableHorizontalRelativeAlignment.Right:
              tableFragment.StartPadding = FragmentAlignment.Far;
              break;
            case TableHorizontalRelativeAlignment.Center:
              tableFragment.StartPadding = FragmentAlignment.Center;
              break;
            case TableHorizontalRelativeAlignment.Inside:
              tableFragment.StartPadding = FragmentAlignment.Start;
              break;
            case TableHorizontalRelativeAlignment.Outside:
              tableFragment.StartPadding = FragmentAlignment.End;
              break;
          }
        }
        TableVerticalPosition vertical = position.Vertical;
        tableFragment.TopOffset = vertical.Offset;
        switch (vertical.RelativeTo)
        {
          case TableVerticalRelativePosition.Margin:
            tableFragment.VerticalTrack = Rendering.AnchorReference.Column;
            break;
          case TableVerticalRelativePosition.Page:
            tableFragment.VerticalTrack = Rendering.AnchorReference.Cell2;
            break;
          case TableVerticalRelativePosition.Paragraph:
            tableFragment.VerticalTrack = Rendering.AnchorReference.Page2;
            break;
        }
        if (vertical.Type == TablePositionType.Points)
        {
          tableFragment.EndPadding = FragmentAlignment.Near;
        }
        else
        {
          switch (vertical.Alignment)
          {
            case TableVerticalRelativeAlignment.Top:
            case TableVerticalRelativeAlignment.Inline:
              tableFragment.EndPadding = FragmentAlignment.Near;
              break;
            case TableVerticalRelativeAlignment.Center:
              tableFragment.EndPadding = FragmentAlignment.Far;
              break;
            case TableVerticalRelativeAlignment.Bottom:
              tableFragment.EndPadding = FragmentAlignment.Center;
              break;
            case TableVerticalRelativeAlignment.Inside:
              tableFragment.EndPadding = FragmentAlignment.Start;
              break;
            case TableVerticalRelativeAlignment.Outside:
              tableFragment.EndPadding = FragmentAlignment.End;
              break;
          }
        }
      }
      List<RowModel> rows = table.Rows;
      int rowCount = rows.Count;
      if (rowCount == 0)
        return;
      ICollection<TableColumn> columns = tableFragment.Columns;
      int columnCount = 0;
      int widestRowIndex = 0;
      bool hasEmptyRow = false;
      // The column count is the largest sum of grid spans over all rows, where a span below 1
      // counts as 1, so cells spanning 1, 2 and 1 give 4. The first row that reaches the maximum
      // becomes the widest row, because only a strictly larger sum replaces it.
      for (int rowIndex = 0; rowIndex < rowCount; ++rowIndex)
      {
        List<CellModel> rowCells = rows[rowIndex].Cells;
        int cellCount = rowCells.Count;
        if (cellCount == 0)
          hasEmptyRow = true;
        int spanCount = 0;
        for (int cellIndex = 0; cellIndex < cellCount; ++cellIndex)
          spanCount += Math.Max(1, rowCells[cellIndex].WordCell.Format.GridSpan);
        if (columnCount < spanCount)
        {
          columnCount = spanCount;
          widestRowIndex = rowIndex;
        }
      }
      // This return comes before the empty-row check, so a table whose rows all lack cells is
      // skipped rather than rejected.
      if (columnCount == 0)
        return;
      if (hasEmptyRow)
        throw new Exception(Strings.TableRowWithoutCells);
      List<CellModel> widestCells = rows[widestRowIndex].Cells;
      int widestCount = widestCells.Count;
      List<TableGridColumn> gridColumns = tableFragment.GridColumns;
      // One grid column and one TableColumn are added for each spanned column of the widest row,
      // and both branches give the same count; a cell spanning 3 adds three of each.
      for (int cellIndex = 0; cellIndex < widestCount; ++cellIndex)
      {
        uint gridSpan = Math.Max(1U, (uint)widestCells[cellIndex].WordCell.Format.GridSpan);
        if (gridSpan == 1U)
        {
          gridColumns.Add(new TableGridColumn(tableFragment));
          columns.Add(new TableColumn());
        }
        else
        {
          for (uint spanIndex = 0; spanIndex < gridSpan; ++spanIndex)
          {
            gridColumns.Add(new TableGridColumn(tableFragment));
            columns.Add(new TableColumn());
          }
        }
      }
      // One extra grid column follows the last one, so gridColumns ends with columnCount + 1
      // entries while columns has columnCount. Grid rows likewise get one entry per row plus a
      // trailing one.
      gridColumns.Add(new TableGridColumn(tableFragment));
      List<TableGridRow> gridRows = tableFragment.GridRows;
      // EndsNewPage counts the leading header rows. A heading row adds one while the header is
      // still open. The first non-heading row closes the header unless one of its cells has a
      // RowIndex other than this row, in which case that row is counted too and the scan goes on.
      // Once the header is closed, later heading rows are not counted.
      bool inHeader = true;
      for (int rowIndex = 0; rowIndex < rowCount; ++rowIndex)
      {
        gridRows.Add(new TableGridRow(tableFragment));
        TableRow row = this.AppendRow(tableFragment, rows[rowIndex], columnCount);
        if (row.HeadingRow)
        {
          if (inHeader)
            ++tableFragment.EndsNewPage;
        }
        else if (inHeader)
        {
          IList<TableCell> rowLayoutCells = row.Cells;
          inHeader = false;
          // Reads columnCount cells, so AppendRow must return at least that many cells for each
          // row.
          for (int cellIndex = 0; cellIndex < columnCount; ++cellIndex)
          {
            if (rowLayoutCells[cellIndex].RowIndex != rowIndex)
            {
              inHeader = true;
              ++tableFragment.EndsNewPage;
              break;
            }
          }
        }
      }
      gridRows.Add(new TableGridRow(tableFragment));
      TableBorderCollection borders = format.Borders;
      BorderEdge left = ModelConverter.ToBorderLine(borders.Left);
      BorderEdge right = ModelConverter.ToBorderLine(borders.Right);
      BorderEdge start;
      BorderEdge end;
      // In a reversed table the left and right borders swap, so start becomes the right border and
      // end the left.
      if (!tableFragment.IsReversed)
      {
        start = left;
        end = right;
      }
      else
      {
        start = right;
        end = left;
      }
      BorderEdge top = ModelConverter.ToBorderLine(borders.Top);
      BorderEdge bottom = ModelConverter.ToBorderLine(borders.Bottom);
      BorderEdge insideHorizontal = ModelConverter.ToBorderLine(borders.InsideHorizontal);
      BorderEdge insideVertical = ModelConverter.ToBorderLine(borders.InsideVertical);
      ResolveBorderGrid(tableFragment, start, end, top, bottom, insideHorizontal, insideVertical);
      if (tableFragment.HasOverflow)
      {
        items.Add(new TableFragmentItem(tableFragment));
      }
      else
      {
        // keepWithNext is taken from the last layout item in the first cell of the last row; if
        // that cell has no items it stays false.
        bool keepWithNext = false;
        List<LayoutItemBase> lastCellItems = tableFragment.Rows[rowCount - 1].Cells[0].CellItems;
        if (lastCellItems.Count != 0)
          keepWithNext = lastCellItems[lastCellItems.Count - 1].KeepWithNext;
        items.Add(new TableCellItem(tableFragment, keepWithNext));
      }
    }
  }
}
