/*
 * Turns one drawing entry into an OutlineShape render model when the view model updates. OnUpdate
 * clones the entry's paths and shifts them by the canvas origin, then copies line, fill and
 * effects. It adds a picture fill and a text cell where they apply, and maps each rotation centre
 * into canvas-local points. The text path runs BuildText, then ApplyBodyAlignment, ApplyTextInsets
 * (with optional clipping), and AddParagraphs, which calls ApplyParagraphFormat and AddBullet for
 * each paragraph. Colours pass through ApplyTransparency, which resolves them against the workbook
 * into plain RGB.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

#nullable disable
namespace GrapeCity.Documents.Excel.ViewModel;

/// <summary>
/// bounds is the shape's drawn box in points. canvasBounds is the canvas whose origin is subtracted
/// from coordinates so the output is canvas-local.
/// </summary>
internal class ShapeDrawingBuilder : ViewModelItem
{
  private readonly Shape2 shape;
  private readonly DrawingEntry entry;
  private RectD bounds;
  private RectD canvasBounds;
  private readonly ShapeModel shapeModel;
  private readonly PageSettings pageSettings;
  /// <summary>
  /// Percent values are stored in thousandths of a percent, so 100000 means 100%. For example, a
  /// bullet size of 75000 scales the run font by 0.75.
  /// </summary>
  private const int PercentScale = 100000;
  /// <summary>
  /// Holds geometry guide values by name. GetGuideValue parses the name itself as a number when the
  /// name is not in this dictionary.
  /// </summary>
  private readonly Dictionary<string, double> guideValues = new Dictionary<string, double>();

  public ShapeDrawingBuilder(DrawingEntry entry, RectD bounds, RectD canvasBounds, PageSettings pageSettings)
  {
    this.entry = entry;
    this.shape = entry.Shape;
    this.bounds = bounds;
    this.canvasBounds = canvasBounds;
    this.shapeModel = entry.Model;
    // Replaces the empty initializer dictionary with the entry's own dictionary instance.
    this.guideValues = entry.GuideValues;
    this.pageSettings = pageSettings;
  }

  protected override void OnUpdate()
  {
    OutlineShape outline = new OutlineShape();
    outline.Bounds = this.bounds;
    outline.Transform = this.entry.Transform;
    // OffsetPaths edits segment coordinates in place, and it is applied to these clones rather
    // than to entry.Paths.
    foreach (FreeformPath path in this.entry.Paths)
      outline.Paths.Add(path.Clone());
    // Path coordinates are in EMU while the canvas origin is in points, so OffsetPaths converts
    // the offset before subtracting it.
    this.OffsetPaths(outline.Paths, this.canvasBounds.X, this.canvasBounds.Y);
    outline.Line = this.shape.Line;
    outline.LineWeight = this.shape.Line.Weight;
    outline.Fill = this.shape.Fill;
    // This cast requires the shape's Fill to be a ShapeFill. ApplyPictureFill itself skips EMF and
    // WMF pictures.
    ShapeFill fill = (ShapeFill) this.shape.Fill;
    if (fill.Type == FillType.Picture || fill.Type == FillType.Textured)
      this.ApplyPictureFill(outline, fill);
    this.BuildText(outline);
    // && binds tighter than ||, so a connector alone qualifies. The AutoShapeElement cast is
    // reached only for AutoShape or Line shapes of rectangle type. Qualifying shapes are filled
    // solid with their line colour instead of their own fill.
    if (this.shape.Connector || (this.shape.Type == ShapeType.AutoShape || this.shape.Type == ShapeType.Line) && this.shape.AutoShapeType == AutoShapeType.Rectangle && ((AutoShapeElement) this.shape).ShapeData.l.r != null)
    {
      ShapeFill solidFill = new ShapeFill(this.shape, null, null, null);
      solidFill.Type = FillType.Solid;
      // Copies both the RGB value and the colour model of the line colour, so the new fill matches
      // the line.
      solidFill.Color.RGB = this.shape.Line.Color.RGB;
      ((ColorFill) solidFill.Color).Model = (this.shape.Line.Color as ColorFill).Model;
      outline.Fill = solidFill;
    }
    // Rotation centres arrive in EMU relative to the page and are converted to points minus the
    // canvas origin. For example, a centre 72 pt from the edge with the canvas at X = 10 ends at
    // 62.
    foreach (Tuple<double, int, Vector2> rotation in this.entry.Rotations)
    {
      Vector2 center = new Vector2((float) (FontMetrics.EmuToPoints((long) rotation.Item3.X) - this.canvasBounds.X), (float) (FontMetrics.EmuToPoints((long) rotation.Item3.Y) - this.canvasBounds.Y));
      outline.Rotations.Add(new Tuple<double, int, Vector2>(rotation.Item1, rotation.Item2, center));
    }
    var effects = this.shape.EffectModel;
    // A null EffectModel leaves whatever Effect the new OutlineShape starts with.
    if (effects != null)
      outline.Effect = effects;
    this.ModelContent = outline;
  }

  /// <summary>
  /// Appends a bullet run to data before AddParagraphs adds the text runs. NoBullet wins over
  /// everything, then a bullet character, then auto-numbering. The ref parameters carry numbering
  /// state between paragraphs. A paragraph without an auto-number returns before touching that
  /// state, so it does not break a running sequence.
  /// </summary>
  private void AddBullet(
    TextBody body,
    int index,
    ITextRange paragraph,
    ParagraphFormat format,
    ParagraphData data,
    ref string scheme,
    ref int startAt,
    ref int number)
  {
    ParagraphModel model = body.Paragraphs[index];
    ParagraphProperties properties = model.Properties;
    BulletChar bulletChar = properties.BulletChar;
    AutoNumber autoNumber = properties.AutoNumber;
    // An explicit NoBullet suppresses the bullet even when a bullet character or auto-number is
    // also set.
    if (properties.NoBullet != null)
      return;
    if (bulletChar != null)
    {
      data.Format.HasBullet = true;
      RunData run = new RunData() { Format = new RunFormat(format) };
      // With false, the font takes the bullet typeface when one is given; otherwise it uses the
      // first run's font name.
      FontInfo2 font = this.CreateBulletFont(model, paragraph, false);
      run.Format.Font = font;
      run.Text = bulletChar.Character;
      data.Runs.Add(run);
    }
    else
    {
      if (autoNumber == null)
        return;
      data.Format.HasBullet = true;
      RunData run = new RunData() { Format = new RunFormat(format) };
      FontInfo2 font = this.CreateBulletFont(model, paragraph, true);
      // The scheme is compared as a trimmed lowercase string, both against the previous
      // paragraph's scheme and inside AutoNumberFormatter.
      string schemeName = autoNumber.Scheme.ToString().Trim().ToLowerInvariant();
      int start = autoNumber.StartAt;
      // A StartAt of zero or below is treated as 1.
      if (start <= 0)
        start = 1;
      // Restarts the counter when the scheme or start value differs from the previous numbered
      // paragraph. For example, three paragraphs with StartAt 1 produce 1, 2, 3; a following
      // paragraph with StartAt 5 restarts the count at 5.
      if (!string.Equals(schemeName, scheme, StringComparison.Ordinal) || start != startAt)
      {
        number = start;
        startAt = start;
        scheme = schemeName;
      }
      run.Text = AutoNumberFormatter.Format(schemeName, number);
      // The counter advances only after the current number has been formatted, so the next
      // paragraph in the same sequence gets number + 1.
      number = number + 1;
      run.Format.Font = font;
      data.Runs.Add(run);
    }
  }

  /// <summary>
  /// Builds the PictureFillData for picture and texture fills and returns early for EMF or WMF
  /// images. The image rectangle is the shape origin plus the picture offsets, sized by the picture
  /// scale values, and it is clipped to the shape bounds. Rotations are collected separately by
  /// walking up the group chain.
  /// </summary>
  private void ApplyPictureFill(OutlineShape outline, ShapeFill fill)
  {
    PictureData picture = fill.Picture;
    if (picture.Type == Drawing.ImageType.EMF || picture.Type == Drawing.ImageType.WMF)
      return;
    double x = outline.Bounds.X + picture.GetOffsetX();
    double y = outline.Bounds.Y + picture.GetOffsetY();
    double width = picture.GetScaleX();
    double height = picture.GetScaleY();
    RectD imageBounds = new RectD(x, y, width, height);
    RectD shapeBounds = outline.Bounds;
    PictureFillData render = new PictureFillData(imageBounds);
    render.ClipRect = new RectD?(shapeBounds);
    render.ShapeBounds = shapeBounds;
    // Output is greyscale when the page prints in black and white or when the picture's own colour
    // type is greyscale or black-and-white.
    render.Grayscale = this.pageSettings.BlackAndWhite || picture.ColorType == PictureColorType.Grayscale || picture.ColorType == PictureColorType.BlackAndWhite;
    render.ImageData = picture.PictureData;
    render.PictureTransparency = fill.Transparency;
    render.Transform = outline.Transform;
    render.SourceRect = imageBounds;
    render.TextureAlignment = fill.TextureAlignment;
    render.TextureHorizontalScale = fill.TextureHorizontalScale;
    render.TextureVerticalScale = fill.TextureVerticalScale;
    render.TextureOffsetX = fill.TextureOffsetX;
    render.TextureOffsetY = fill.TextureOffsetY;
    render.TileInfo = picture.TileInfo;
    List<Tuple<double, int, Vector2>> result = new List<Tuple<double, int, Vector2>>();
    // Collects rotations from this shape up through its parent groups, innermost first.
    this.CollectRotations(result, this.shape, this.bounds, this.canvasBounds);
    render.Rotations = result;
    outline.PictureFill = render;
  }

  /// <summary>
  /// Builds outline.Text only when the text is not empty or whitespace and the range Type equals
  /// the enum's default value; otherwise outline.Text is left unset. The paragraph structure comes
  /// from the TextBody that ShapeTextBodies builds.
  /// </summary>
  private void BuildText(OutlineShape outline)
  {
    if (string.IsNullOrWhiteSpace(this.shape.TextFrame.TextRange.Text))
      return;
    TextCell cell = new TextCell();
    ITextRange textRange = this.shape.TextFrame.TextRange;
    // ShapeData.n is passed only for AutoShapeElement shapes; for other shapes it is null.
    TextBody body = ShapeTextBodies.Build(this.shape.TextFrame as TextFrame, (this.shape as AutoShapeElement)?.ShapeData?.n, this.shape.Worksheet.Workbook, false);
    if (textRange.Type == default(TextRangeType))
    {
      foreach (Tuple<double, int, Vector2> rotation in this.entry.Rotations)
      {
        Vector2 center = new Vector2((float) (FontMetrics.EmuToPoints((long) rotation.Item3.X) - this.canvasBounds.X), (float) (FontMetrics.EmuToPoints((long) rotation.Item3.Y) - this.canvasBounds.Y));
        cell.Rotations.Add(new Tuple<double, int, Vector2>(rotation.Item1, rotation.Item2, center));
      }
      // Text rotation centres are made canvas-local like the shape rotations. Their sizes are only
      // converted to points, with no offset.
      foreach (Tuple<double, Vector2, Vector2> textRotation in this.entry.TextRotations)
      {
        Vector2 center = new Vector2((float) (FontMetrics.EmuToPoints((long) textRotation.Item2.X) - this.canvasBounds.X), (float) (FontMetrics.EmuToPoints((long) textRotation.Item2.Y) - this.canvasBounds.Y));
        Vector2 size = new Vector2((float) FontMetrics.EmuToPoints((long) textRotation.Item3.X), (float) FontMetrics.EmuToPoints((long) textRotation.Item3.Y));
        cell.TextRotations.Add(new Tuple<double, Vector2, Vector2>(textRotation.Item1, center, size));
      }
      ((FontImpl) textRange.Font).DefaultFont = this.shape.StyleReference.FontFormat;
      FontInfo2 font = ((FormatConverter<FontInfo2>) textRange.Font).BuildModel(null, true);
      font.Compact();
      // This body-level font colour goes through the same transparency and RGB resolution as the
      // run colours.
      font.Color = this.ApplyTransparency(font.Color, ((FontImpl) textRange.Font).ColorFormat.Transparency);
      CellFormat4 cellFormat = new CellFormat4();
      cellFormat.Font = font;
      cellFormat.appliedFlags = StyleParts.Font;
      this.ApplyBodyAlignment(body, cellFormat);
      TextBodyData bodyData = new TextBodyData();
      bodyData.Format = cellFormat;
      cell.Body = bodyData;
      // Must follow the rotation loops because ApplyTextInsets reads cell.Rotations to mirror the
      // text rectangle for flipped shapes.
      this.ApplyTextInsets(cell, body);
      this.AddParagraphs(cell, textRange, body, bodyData);
      outline.Text = cell;
    }
  }

  /// <summary>
  /// Converts each Paragraph-type item of the range into a ParagraphData; items of other types are
  /// skipped. scheme, startAt and number are shared across all paragraphs through AddBullet's ref
  /// parameters, so numbering continues from one paragraph to the next.
  /// </summary>
  private void AddParagraphs(TextCell cell, ITextRange textRange, TextBody body, TextBodyData bodyData)
  {
    int count = textRange.Count;
    string scheme = "";
    int startAt = 1;
    int number = 1;
    for (int index = 0; index < count; ++index)
    {
      ITextRange paragraph = textRange[index];
      if (paragraph.Type == TextRangeType.Paragraph)
      {
        ParagraphData data = new ParagraphData();
        ParagraphFormat format = new ParagraphFormat(bodyData);
        // The index and count are passed on because ApplyParagraphFormat uses
        // body.Paragraphs[index] only when the body's paragraph count equals count.
        this.ApplyParagraphFormat(body, count, index, paragraph, format);
        data.Format = format;
        int runCount = paragraph.Runs.Count;
        // The guard is needed because CreateBulletFont reads Runs[0]. A paragraph with no runs
        // therefore gets no bullet.
        if (runCount > 0)
          this.AddBullet(body, index, paragraph, format, data, ref scheme, ref startAt, ref number);
        for (int runIndex = 0; runIndex < runCount; ++runIndex)
        {
          ITextRange run = paragraph.Runs[runIndex];
          // Non-run items and runs with empty text add nothing to the paragraph.
          if (run.Type == TextRangeType.Run && !string.IsNullOrEmpty(run.Text))
          {
            RunData runData = new RunData();
            RunFormat runFormat = new RunFormat(format);
            FontInfo2 font = ((FormatConverter<FontInfo2>) run.Font).BuildModel(null, true);
            // The colour falls back in order: the run's own colour, then the shape style font's
            // colour, then opaque black.
            if (font.Color.Kind == default(ColorKind))
              font.Color = ((FormatConverter<FontInfo2>) this.shape.StyleReference.FontFormat).BuildModel(null, true).Color;
            if (font.Color.Kind == default(ColorKind))
            {
              // Builds opaque black in ARGB and marks every colour component as set.
              font.ncs.Flags = ColorComponents.All;
              font.AppliedProperties |= FontProperties.Color;
              font.ncs.Value = ColorValue.FromArgb((int) byte.MaxValue, 0, 0, 0).Argb;
              font.ncs.Kind = ColorKind.RGB;
            }
            else
            {
              // Keeps the resolved colour and marks all of its components as applied.
              font.ncs.Flags = ColorComponents.All;
              font.AppliedProperties |= FontProperties.Color;
            }
            font.Color = this.ApplyTransparency(font.Color, ((FontImpl) run.Font).ColorFormat.Transparency);
            // Marks these properties as applied on the run font whether or not the run set them
            // explicitly.
            font.AppliedProperties |= FontProperties.Size | FontProperties.Name | FontProperties.Scheme | FontProperties.Bold | FontProperties.Italic | FontProperties.Underline | FontProperties.Strike;
            runFormat.Font = font;
            runData.Format = runFormat;
            runData.Text = run.Text;
            data.Runs.Add(runData);
          }
        }
        // An empty paragraph with end-paragraph run properties still emits a CRLF run, formatted
        // with the end-paragraph font when one exists.
        if (runCount == 0 && body.Paragraphs[index].EndParagraphRunProperties != null)
        {
          RunData lineBreak = new RunData();
          RunFormat lineBreakFormat = new RunFormat(format);
          IFontFormat endFont = ((TextRangeFormatter) paragraph).EndParagraphFont;
          if (endFont != null)
          {
            FontInfo2 font = ((FormatConverter<FontInfo2>) endFont).BuildModel(null, true);
            font.Compact();
            lineBreakFormat.Font = font;
          }
          lineBreak.Format = lineBreakFormat;
          lineBreak.Text = "\r\n";
          data.Runs.Add(lineBreak);
        }
        cell.Paragraphs.Add(data);
      }
    }
  }

  /// <summary>
  /// Builds the font for a bullet or number. When useRunFont is true (auto-numbers), bold, italic
  /// and name come from the first run. Otherwise the bullet typeface wins when present. Size,
  /// strikethrough and, by default, colour always follow the first run.
  /// </summary>
  private FontInfo2 CreateBulletFont(ParagraphModel model, ITextRange paragraph, bool useRunFont)
  {
    ParagraphProperties properties = model.Properties;
    RunProperties bulletFont = properties.BulletFont;
    IFontFormat runFont = paragraph.Runs[0].Font;
    FontInfo2 font = new FontInfo2();
    if (useRunFont)
    {
      font.Bold = runFont.Bold;
      font.Italic = runFont.Italic;
      font.Name = runFont.Name;
      font.AppliedProperties = FontProperties.Bold | FontProperties.Italic;
    }
    else
      font.Name = bulletFont != null ? bulletFont.Typeface : runFont.Name;
    SpacingInfo bulletSize = properties.BulletSize;
    // BulletSize is a percent of the run size. For example, an 11 pt run with 150000 gives a 16.5
    // pt bullet.
    font.Size = bulletSize == null ? runFont.Size : runFont.Size * (bulletSize.Percent.Value / (double) ShapeDrawingBuilder.PercentScale);
    font.Strikethrough = runFont.Strikethrough;
    if (bulletFont != null)
      font.CharSet = bulletFont.CharSet;
    font.Color = this.GetBulletColor(properties.BulletColor, paragraph);
    font.AppliedProperties |= FontProperties.Color | FontProperties.Size | FontProperties.Name | FontProperties.CharSet | FontProperties.Strike;
    return font;
  }

  /// <summary>
  /// Gives back a colour in one of four ways. With no colour, it resolves the first run's font
  /// colour to RGB. A scheme colour becomes a theme colour with a tint from GetSpacingFactor and is
  /// resolved. A raw RGB colour is returned unresolved. Anything else returns an empty ThemeColor2.
  /// </summary>
  private ThemeColor2 GetBulletColor(ColorModel color, ITextRange paragraph)
  {
    ThemeColor2 result = new ThemeColor2();
    if (color == null)
    {
      result = ((FormatConverter<ThemeColor2>) paragraph.Runs[0].Font.Color).BuildModel(null, true);
      result.Flags = ColorComponents.All;
      return this.ApplyTransparency(result, 0.0);
    }
    if (color.SchemeColor != null)
    {
      result.Kind = ColorKind.Theme;
      // Convert.ToInt32 on an enum value yields its underlying number, which is stored as the
      // theme index.
      result.Value = Convert.ToInt32((object) color.SchemeColor.Value);
      result.Tint = ShapeDrawingBuilder.GetSpacingFactor(color.SchemeColor.LumMod, color.SchemeColor.LumOff);
      result.Flags = ColorComponents.All;
      return this.ApplyTransparency(result, 0.0);
    }
    if (color.RgbColor != null)
    {
      result.Kind = ColorKind.RGB;
      // Bytes 0–2 are read as red, green and blue; FromArgb with three arguments makes the colour
      // fully opaque.
      result.Value = System.Drawing.Color.FromArgb((int) color.RgbColor.Bytes[0], (int) color.RgbColor.Bytes[1], (int) color.RgbColor.Bytes[2]).ToArgb();
      result.Flags = ColorComponents.All;
    }
    return result;
  }

  /// <summary>
  /// Reduces luminance modifiers to a single tint, using only the first element of each list. With
  /// both lists present, lumMod 60000 and lumOff 40000 give 0.4. With only lumMod, 75000 gives 0.75
  /// − 1 = −0.25. With neither, the result is 0.
  /// </summary>
  public static double GetSpacingFactor(
    List<ColorModifierModel> lumMod,
    List<ColorModifierModel> lumOff)
  {
    if (lumMod != null && lumMod.Count > 0 && lumOff != null && lumOff.Count > 0)
      return (double) lumOff[0].Value / 100000.0;
    if (lumMod != null && lumMod.Count > 0)
      return (double) lumMod[0].Value / 100000.0 - 1.0;
    return 0.0;
  }

  /// <summary>
  /// Always sets the paragraph font. Alignment, margins and spacing are set only when the body's
  /// paragraph list lines up one-to-one with the range. Percent spacing other than 100% becomes
  /// percent × 6 pt, and point spacing is read in hundredths of a point.
  /// </summary>
  private void ApplyParagraphFormat(TextBody body, int count, int index, ITextRange paragraph, ParagraphFormat format)
  {
    FontInfo2 font = ((FormatConverter<FontInfo2>) paragraph.Font).BuildModel(null, true);
    font.Compact();
    font.Color = this.ApplyTransparency(font.Color, ((FontImpl) paragraph.Font).ColorFormat.Transparency);
    format.Font = font;
    // When the counts differ, index cannot be trusted to point at the matching body paragraph, so
    // only the font is kept.
    if (body == null || body.Paragraphs.Count != count)
      return;
    AlignmentInfo alignment = new AlignmentInfo();
    TextDirection3? direction = body.BodyProperties.Vertical;
    // For vertical text, paragraph justification becomes vertical alignment, with Center mapped to
    // Center and Right mapped to Bottom. Horizontal text maps it to horizontal alignment.
    if (direction.HasValue && direction.GetValueOrDefault() != TextDirection3.horz)
    {
      switch (body.Paragraphs[index].Properties.Alignment)
      {
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.Center:
          alignment.VerticalAlign = VerticalAlignment.Center;
          break;
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.Right:
          alignment.VerticalAlign = VerticalAlignment.Bottom;
          break;
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.dist:
          alignment.VerticalAlign = VerticalAlignment.Distributed;
          break;
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.just:
          alignment.VerticalAlign = VerticalAlignment.Justify;
          break;
        default:
          alignment.VerticalAlign = VerticalAlignment.Top;
          break;
      }
      alignment.AppliedProperties = AlignmentProperties.VAlignment;
    }
    else
    {
      switch (body.Paragraphs[index].Properties.Alignment)
      {
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.Center:
          alignment.HorizontalAlign = HorizontalAlignment.Center;
          break;
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.Right:
          alignment.HorizontalAlign = HorizontalAlignment.Right;
          break;
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.dist:
          alignment.HorizontalAlign = HorizontalAlignment.Distributed;
          break;
        case GrapeCity.Documents.Excel.Drawing.OOModels.TextJustification.just:
          alignment.HorizontalAlign = HorizontalAlignment.Justify;
          break;
        default:
          alignment.HorizontalAlign = HorizontalAlignment.Left;
          break;
      }
      alignment.AppliedProperties = AlignmentProperties.HAlignment;
    }
    format.Alignment = alignment;
    if (body.Paragraphs[index].Properties != null)
    {
      // Margin and indent are added to whatever the format already holds, after conversion from
      // EMU to points.
      if (body.Paragraphs[index].Properties.LeftMargin.HasValue)
        format.LeftMargin += FontMetrics.EmuToPoints(body.Paragraphs[index].Properties.LeftMargin.GetValueOrDefault());
      if (body.Paragraphs[index].Properties.Indent.HasValue)
        format.Indent += FontMetrics.EmuToPoints(body.Paragraphs[index].Properties.Indent.GetValueOrDefault());
    }
    if (body.Paragraphs[index].Properties.SpaceBefore != null)
    {
      // Example: a SpaceBefore of 150000 adds 9 pt. When the spacing is given in points instead,
      // 1200 adds 12 pt, but point spacing is ignored for the first paragraph.
      if (body.Paragraphs[index].Properties.SpaceBefore.Percent != null && body.Paragraphs[index].Properties.SpaceBefore.Percent.Value.Value != ShapeDrawingBuilder.PercentScale)
        format.SpaceBefore += body.Paragraphs[index].Properties.SpaceBefore.Percent.Value.Value / 100000f * 6f;
      else if (body.Paragraphs[index].Properties.SpaceBefore.Points != null && index != 0)
        format.SpaceBefore += body.Paragraphs[index].Properties.SpaceBefore.Points.Value / 100f;
    }
    // A line spacing of 150% sets LineSpacing to 1.5 and also adds 9 pt to SpaceBefore.
    if (body.Paragraphs[index].Properties.LineSpacing != null && body.Paragraphs[index].Properties.LineSpacing.Percent != null && body.Paragraphs[index].Properties.LineSpacing.Percent.Value.Value != ShapeDrawingBuilder.PercentScale)
    {
      format.LineSpacing = body.Paragraphs[index].Properties.LineSpacing.Percent.Value.Value / 100000f;
      format.SpaceBefore += body.Paragraphs[index].Properties.LineSpacing.Percent.Value.Value / 100000f * 6f;
    }
    if (body.Paragraphs[index].Properties.SpaceAfter == null)
      return;
    // SpaceAfter is assigned rather than added, unlike SpaceBefore. A percent of exactly 100%
    // falls through to the points branch.
    if (body.Paragraphs[index].Properties.SpaceAfter.Percent != null && body.Paragraphs[index].Properties.SpaceAfter.Percent.Value.Value != ShapeDrawingBuilder.PercentScale)
      format.SpaceAfter = body.Paragraphs[index].Properties.SpaceAfter.Percent.Value.Value / 100000f * 6f;
    else
    {
      if (body.Paragraphs[index].Properties.SpaceAfter.Points == null)
        return;
      format.SpaceAfter = body.Paragraphs[index].Properties.SpaceAfter.Points.Value / 100f;
    }
  }

  /// <summary>
  /// Sets the body-level alignment from BodyProperties. Vertical text gets a rotation and reading
  /// order, and its anchor becomes horizontal alignment. Horizontal text's anchor becomes vertical
  /// alignment. Returns without changes when the body or its properties are null.
  /// </summary>
  private void ApplyBodyAlignment(TextBody body, CellFormat4 format)
  {
    if (body == null || body.BodyProperties == null)
      return;
    AlignmentInfo alignment = new AlignmentInfo();
    TextDirection3? direction = body.BodyProperties.Vertical;
    if (direction.HasValue && direction.GetValueOrDefault() != TextDirection3.horz)
    {
      // A vertical direction not listed here leaves Rotation and ReadingOrder at their
      // AlignmentInfo defaults.
      switch (direction.GetValueOrDefault())
      {
        case TextDirection3.eaVert:
          alignment.Rotation = 180.0;
          alignment.ReadingOrder = ReadingOrder.RightToLeft;
          break;
        case TextDirection3.vert:
          alignment.Rotation = 90.0;
          alignment.ReadingOrder = ReadingOrder.RightToLeft;
          break;
        case TextDirection3.vert270:
          alignment.Rotation = 270.0;
          alignment.ReadingOrder = ReadingOrder.LeftToRight;
          break;
        case TextDirection3.wordArtVert:
          alignment.Rotation = 255.0;
          alignment.ReadingOrder = ReadingOrder.LeftToRight;
          break;
        case TextDirection3.wordArtVertRtl:
          alignment.Rotation = 255.0;
          alignment.ReadingOrder = ReadingOrder.RightToLeft;
          break;
      }
      switch (body.BodyProperties.Anchor)
      {
        // A bottom anchor maps to Right for left-to-right reading and Left otherwise; the default
        // case mirrors this.
        case ParagraphAlign.b:
          if (alignment.ReadingOrder == ReadingOrder.LeftToRight)
            alignment.HorizontalAlign = HorizontalAlignment.Right;
          else
            alignment.HorizontalAlign = HorizontalAlignment.Left;
          break;
        case ParagraphAlign.ctr:
          alignment.HorizontalAlign = HorizontalAlignment.Center;
          break;
        case ParagraphAlign.dist:
          alignment.HorizontalAlign = HorizontalAlignment.Distributed;
          break;
        case ParagraphAlign.just:
          alignment.HorizontalAlign = HorizontalAlignment.Justify;
          break;
        default:
          if (alignment.ReadingOrder == ReadingOrder.LeftToRight)
            alignment.HorizontalAlign = HorizontalAlignment.Left;
          else
            alignment.HorizontalAlign = HorizontalAlignment.Right;
          break;
      }
      alignment.AppliedProperties = AlignmentProperties.HAlignment;
    }
    else
    {
      switch (body.BodyProperties.Anchor)
      {
        case ParagraphAlign.b:
          alignment.VerticalAlign = VerticalAlignment.Bottom;
          break;
        case ParagraphAlign.ctr:
          alignment.VerticalAlign = VerticalAlignment.Center;
          break;
        case ParagraphAlign.just:
          alignment.VerticalAlign = VerticalAlignment.Justify;
          break;
        case ParagraphAlign.dist:
          alignment.VerticalAlign = VerticalAlignment.Distributed;
          break;
        default:
          alignment.VerticalAlign = VerticalAlignment.Top;
          break;
      }
      alignment.AppliedProperties = AlignmentProperties.VAlignment;
      // Stays true only when no paragraph sets its own alignment; only then does AnchorCenter
      // choose the horizontal alignment.
      bool flag = true;
      if (body.Paragraphs != null)
      {
        foreach (ParagraphModel paragraph in body.Paragraphs)
        {
          if (paragraph.Properties.Alignment.HasValue)
          {
            flag = false;
            break;
          }
        }
      }
      if (flag)
      {
        bool? anchorCenter = body.BodyProperties.AnchorCenter;
        // A null or false AnchorCenter gives Left.
        alignment.HorizontalAlign = !anchorCenter.HasValue || !anchorCenter.Value ? HorizontalAlignment.Left : HorizontalAlignment.Center;
        alignment.AppliedProperties |= AlignmentProperties.HAlignment;
      }
    }
    TextWrapMode? wrap = body.BodyProperties.Wrap;
    // A null Wrap compares unequal to none, so missing wrap settings mean wrapped text.
    alignment.WrapText = wrap != TextWrapMode.none;
    format.Alignment = alignment;
    // This assignment replaces the flags set earlier by BuildText.
    format.appliedFlags = StyleParts.Alignment;
  }

  /// <summary>
  /// Computes the text rectangle in points. It starts from the default insets (0.1 in left and
  /// right, 0.05 in top and bottom, i.e. 7.2 pt and 3.6 pt), lets body insets given in EMU override
  /// them, and takes the edges from the shape's TextRect guides. It then marks overflow when the
  /// insets exceed the available room and applies clipping when either overflow mode is clip.
  /// </summary>
  private void ApplyTextInsets(TextCell cell, TextBody body)
  {
    double leftInset = FontMetrics.InchesToPoints(0.1);
    double rightInset = FontMetrics.InchesToPoints(0.1);
    double topInset = FontMetrics.InchesToPoints(0.05);
    double bottomInset = FontMetrics.InchesToPoints(0.05);
    if (body.BodyProperties != null)
    {
      if (body.BodyProperties.LeftInset.HasValue)
        leftInset = FontMetrics.EmuToPoints(body.BodyProperties.LeftInset.Value);
      if (body.BodyProperties.RightInset.HasValue)
        rightInset = FontMetrics.EmuToPoints(body.BodyProperties.RightInset.Value);
      if (body.BodyProperties.TopInset.HasValue)
        topInset = FontMetrics.EmuToPoints(body.BodyProperties.TopInset.Value);
      if (body.BodyProperties.BottomInset.HasValue)
        bottomInset = FontMetrics.EmuToPoints(body.BodyProperties.BottomInset.Value);
    }
    double left = 0.0;
    double right = this.bounds.Width;
    double top = 0.0;
    double bottom = this.bounds.Height;
    if (this.shapeModel.TextRect != null)
    {
      // TextRect edges are guide names or numeric literals, resolved by GetGuideValue in EMU
      // relative to the shape's own box.
      left = FontMetrics.EmuToPoints((long) this.GetGuideValue(this.shapeModel.TextRect.Left));
      right = FontMetrics.EmuToPoints((long) this.GetGuideValue(this.shapeModel.TextRect.Right));
      top = FontMetrics.EmuToPoints((long) this.GetGuideValue(this.shapeModel.TextRect.Top));
      bottom = FontMetrics.EmuToPoints((long) this.GetGuideValue(this.shapeModel.TextRect.Bottom));
    }
    foreach (Tuple<double, int, Vector2> tuple in cell.Rotations)
    {
      // Each rotation entry with flip code 1 or 2 mirrors the edges across the shape width while
      // keeping the width. For example, with width 100, left 10 and right 60 become left 40 and
      // right 90; two such entries cancel out.
      if (tuple.Item2 == 1 || tuple.Item2 == 2)
      {
        double oldLeft = left;
        left = this.bounds.Right - this.bounds.Left - right;
        right = right - oldLeft + left;
      }
    }
    RectD textBounds = new RectD(left + this.bounds.X + leftInset, top + this.bounds.Y + topInset, right - left - leftInset - rightInset, bottom - top - topInset - bottomInset);
    // Example: left 0, right 10 and 7.2 pt insets on each side give width −4.4. X then drops the
    // inset and HorizontalCenter becomes 5.
    if (textBounds.Width < 0.0)
    {
      cell.HorizontalOverflowed = true;
      textBounds.X = left + this.bounds.X;
      cell.HorizontalCenter = (right - left) / 2.0 + (leftInset - rightInset) / 2.0;
    }
    if (textBounds.Height < 0.0)
    {
      cell.VerticalOverflowed = true;
      textBounds.Y = top + this.bounds.Y;
      cell.VerticalCenter = (bottom - top) / 2.0 + (topInset - bottomInset) / 2.0;
    }
    cell.Bounds = textBounds;
    // Reads body.BodyProperties again; HorizontalOverflow and VerticalOverflow that are null count
    // as their default enum value.
    if (body.BodyProperties.HorizontalOverflow.GetValueOrDefault() == HorizontalOverflow.clip || body.BodyProperties.VerticalOverflow.GetValueOrDefault() == VerticalOverflow.clip)
      this.ApplyTextClip(cell, body, left, right, top, bottom);
  }

  /// <summary>
  /// Starts with a clip covering the whole canvas from (0,0) and narrows it only along the axes
  /// whose overflow mode is clip. For eaVert, vert and vert270, horizontal overflow narrows X and
  /// Width. For every other direction, including the WordArt vertical ones, horizontal overflow
  /// narrows Y and Height, and vertical overflow narrows X and Width.
  /// </summary>
  private void ApplyTextClip(TextCell cell, TextBody body, double left, double right, double top, double bottom)
  {
    RectD clip = new RectD(0.0, 0.0, this.canvasBounds.Width, this.canvasBounds.Height);
    TextDirection3 direction = body.BodyProperties.Vertical.GetValueOrDefault();
    if (direction == TextDirection3.eaVert || direction == TextDirection3.vert || direction == TextDirection3.vert270)
    {
      if (body.BodyProperties.HorizontalOverflow.GetValueOrDefault() == HorizontalOverflow.clip)
      {
        clip.X = left + this.bounds.X;
        clip.Width = right - left;
      }
      if (body.BodyProperties.VerticalOverflow.GetValueOrDefault() == VerticalOverflow.clip)
      {
        clip.Y = top + this.bounds.Y;
        clip.Height = bottom - top;
      }
    }
    else
    {
      if (body.BodyProperties.HorizontalOverflow.GetValueOrDefault() == HorizontalOverflow.clip)
      {
        clip.Y = top + this.bounds.Y;
        clip.Height = bottom - top;
      }
      if (body.BodyProperties.VerticalOverflow.GetValueOrDefault() == VerticalOverflow.clip)
      {
        clip.X = left + this.bounds.X;
        clip.Width = right - left;
      }
    }
    cell.ClipBounds = new RectD?(clip);
  }

  /// <summary>
  /// Resolves the colour through the workbook and scales its alpha by 1 − transparency, rounded;
  /// for example, alpha 255 with transparency 0.4 gives 153. An empty colour stays empty. The
  /// result is always of kind RGB and keeps the input's Flags.
  /// </summary>
  private ThemeColor2 ApplyTransparency(ThemeColor2 color, double transparency)
  {
    ColorValue resolved = ((Worksheet2) this.shape.Worksheet).Book.ResolveColor(color);
    ColorValue result = resolved;
    if (!resolved.IsEmpty)
      result = ColorValue.FromArgb((int) Math.Round((double) resolved.A * (1.0 - transparency)), resolved.R, resolved.G, resolved.B);
    return new ThemeColor2() { Flags = color.Flags, Kind = ColorKind.RGB, Value = result.Argb };
  }

  /// <summary>
  /// Subtracts the point offset, converted to EMU, from MoveTo and LnTo points and from every
  /// control point of cubic and quadratic Bézier segments. Segments with other commands are left as
  /// they are. Tuple points are replaced rather than changed, because tuples are immutable.
  /// </summary>
  private void OffsetPaths(List<FreeformPath> paths, double offsetX, double offsetY)
  {
    foreach (FreeformPath path in paths)
    {
      foreach (PathSegment segment in path.Segments)
      {
        if (segment.Command == PathCommand.MoveTo || segment.Command == PathCommand.LnTo)
        {
          ((PathPointSegment) segment).X = ((PathPointSegment) segment).X - FontMetrics.PointsToEmu(offsetX);
          ((PathPointSegment) segment).Y = ((PathPointSegment) segment).Y - FontMetrics.PointsToEmu(offsetY);
        }
        if (segment.Command == PathCommand.CubicBezTo || segment.Command == PathCommand.QuadBezTo)
        {
          for (int index = 0; index < ((CurvePathCommand) segment).Points.Count; ++index)
          {
            Tuple<double, double> tuple = ((CurvePathCommand) segment).Points[index];
            ((CurvePathCommand) segment).Points[index] = new Tuple<double, double>(tuple.Item1 - FontMetrics.PointsToEmu(offsetX), tuple.Item2 - FontMetrics.PointsToEmu(offsetY));
          }
        }
      }
    }
  }

  /// <summary>
  /// Adds an entry only when the shape is rotated or flipped and its fill picture has
  /// RotateWithShape set. Each entry's centre is the middle of currentBounds minus the canvas
  /// origin. The recursion passes each parent group's DrawnBox, so entries come innermost first.
  /// </summary>
  private void CollectRotations(List<Tuple<double, int, Vector2>> rotations, Shape2 current, RectD currentBounds, RectD canvas)
  {
    // Flip codes: 1 if the shape is flipped vertically, 2 if horizontally, 3 if both. The walk
    // continues up through parent groups so that nested rotations accumulate.
    if (current.Rotation != 0.0 || current.IsFlippedHorizontal || current.IsFlippedVertical)
    {
      double left = currentBounds.Left;
      double top = currentBounds.Top;
      double width = currentBounds.Width;
      double height = currentBounds.Height;
      Vector2 center;
      // Example: bounds at (20, 30) with size 40×10 and the canvas at (5, 5) give a centre of (35,
      // 30).
      center.X = (float) (left + width * 0.5 - canvas.X);
      center.Y = (float) (top + height * 0.5 - canvas.Y);
      int flip = 0;
      if (current.IsFlippedVertical && current.IsFlippedHorizontal)
        flip = 3;
      else if (current.IsFlippedVertical)
        flip = 1;
      else if (current.IsFlippedHorizontal)
        flip = 2;
      if (((ShapeFill) current.Fill).Picture.RotateWithShape)
        rotations.Add(new Tuple<double, int, Vector2>(current.Rotation, flip, center));
    }
    if (current.ParentGroup == null)
      return;
    this.CollectRotations(rotations, current.ParentGroup, current.ParentGroup.DrawnBox, canvas);
  }

  /// <summary>
  /// Returns the named guide when it exists, and otherwise parses the name as an invariant-culture
  /// number, so "0" gives 0. double.Parse throws a FormatException for a name that is neither a
  /// guide nor a number.
  /// </summary>
  private double GetGuideValue(string name)
  {
    double result;
    if (!this.guideValues.TryGetValue(name, out result))
      result = double.Parse(name, (IFormatProvider) CultureInfo.InvariantCulture);
    return result;
  }
}
