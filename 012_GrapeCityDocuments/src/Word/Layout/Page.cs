/*
 * Holds one laid-out page and renders it to raster images (PNG, JPEG, TIFF) or to SVG/SVGZ. Each
 * page owns its own layout view and host, and the layout code fills the page's sections, header,
 * footer, object lists, text fragments, debug boxes and comment connectors. Every output path
 * converts points to pixels at zoom * 96 / 72, calls ClearPartElement on the shared
 * BrabeVelLayout, runs Draw, and then calls DisposeResources. Draw paints in a fixed back-to-front
 * order and toggles the layout's CanAddStructure flag around certain layers.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Rendering;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Xml;

namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>
  /// Represents a page written by <see cref="T:GrapeCity.Documents.Word.Layout.BrabeVelLayout" /> created by
  /// <see cref="T:GrapeCity.Documents.Word.Document" />.
  /// </summary>
  public class Page
  {
    /// <summary>
    /// Shared layout object; Draw reads its NotOk and CanAddStructure values, and every output
    /// method brackets drawing with its ClearPartElement and DisposeResources calls.
    /// </summary>
    private readonly BrabeVelLayout wordLayout;
    private readonly LayoutView view;
    private readonly List<PageSection> sections;
    /// <summary>
    /// Body margin rectangle; DrawPageBorders measures from it when BottomSet is true.
    /// </summary>
    private LayoutRect marginRect;
    private PageColumn header;
    private PageColumn footer;
    /// <summary>
    /// Always null; a named constant for callers that need an empty rectangle value.
    /// </summary>
    internal const LayoutRect emptyRect = null;
    private CellBorderStyle borderSettings;
    private readonly List<PlacedFragment> layoutItems;
    /// <summary>
    /// The object, text, debug and connector lists stay null until an Ensure or Add method creates
    /// them, and the drawing code skips a null list.
    /// </summary>
    private List<TextFragment> textFragments;
    private List<ColoredBoxElement> debugRects;
    private List<ObjectFragment> backgroundObjects;
    private List<ObjectFragment> foregroundObjects;
    private List<ObjectFragment> underlayObjects;
    private List<ObjectFragment> belowTextObjects;
    private List<ObjectFragment> aboveTextObjects;
    private List<ObjectFragment> inlineObjects;
    /// <summary>
    /// Overwritten with options.BackColor on each RenderBitmap call.
    /// </summary>
    private Color backgroundColor;
    private BorderedFillElement backgroundFill;
    private List<CommentLayout> solidConnectors;
    private List<CommentLayout> dashedConnectors;
    /// <summary>
    /// Extra horizontal space added to Width when sizing bitmap and SVG output, but not added to
    /// Height.
    /// </summary>
    private float extraWidth;
    private float leftOffset;
    private float topOffset;

    /// <summary>
    /// Each page gets a new LayoutHost and a view of the given size, so Width and Height come from
    /// the view and layout runs per page.
    /// </summary>
    internal Page(BrabeVelLayout wordLayout, float width, float height)
    {
      this.wordLayout = wordLayout;
      LayoutHost layoutHost = new LayoutHost();
      this.view = layoutHost.CreateView(width, height);
      this.sections = new List<PageSection>();
      this.layoutItems = new List<PlacedFragment>();
    }

    /// <summary>
    /// Gets the BrabeVelLayout object created by the <see cref="T:GrapeCity.Documents.Word.Document" />.GetLayout
    /// method.
    /// </summary>
    public BrabeVelLayout WordLayout => this.wordLayout;

    /// <summary>
    /// Gets the width of the page in points.
    /// </summary>
    public float Width => this.view.Width;

    /// <summary>Gets the height of the page in points.</summary>
    public float Height => this.view.Height;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public LayoutRect MarginRect
    {
      get => this.marginRect;
      internal set => this.marginRect = value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public List<PageSection> Sections => this.sections;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PageColumn Header
    {
      get => this.header;
      internal set => this.header = value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PageColumn Footer
    {
      get => this.footer;
      internal set => this.footer = value;
    }

    internal CellBorderStyle BorderSettings
    {
      get => this.borderSettings;
      set => this.borderSettings = value;
    }

    internal List<PlacedFragment> LayoutItems => this.layoutItems;

    internal BorderedFillElement BackgroundFill
    {
      get => this.backgroundFill;
      set => this.backgroundFill = value;
    }

    internal Color BackgroundColor
    {
      get => this.backgroundColor;
      set => this.backgroundColor = value;
    }

    internal List<CommentLayout> SolidConnectors => this.solidConnectors;

    internal List<CommentLayout> DashedConnectors => this.dashedConnectors;

    internal float ExtraWidth
    {
      get => this.extraWidth;
      set => this.extraWidth = value;
    }

    internal float LeftOffset
    {
      get => this.leftOffset;
      set => this.leftOffset = value;
    }

    internal float TopOffset
    {
      get => this.topOffset;
      set => this.topOffset = value;
    }

    /// <summary>
    /// Saves the page as a PNG image to the specified stream.
    /// </summary>
    /// <param name="stream">The stream to save the image to.</param>
    /// <param name="options">Rendering options.</param>
    public void SaveAsPng(Stream stream, ImageOutputSettings options = null)
    {
      // RenderBitmap is passed true so that layout resources are released, and the using block
      // disposes the bitmap once it has been encoded.
      using (GcBitmap gcBitmap = this.RenderBitmap(options, true))
        gcBitmap.SaveAsPng(stream);
    }

    /// <summary>
    /// Saves the page as a PNG image to the specified file.
    /// </summary>
    /// <param name="filePath">The file path to save the image to.</param>
    /// <param name="options">Rendering options.</param>
    public void SaveAsPng(string filePath, ImageOutputSettings options = null)
    {
      using (GcBitmap gcBitmap = this.RenderBitmap(options, true))
        gcBitmap.SaveAsPng(filePath);
    }

    /// <summary>
    /// Saves the page as a JPEG image to the specified stream.
    /// </summary>
    /// <param name="stream">The stream to save the image to.</param>
    /// <param name="options">Rendering options.</param>
    public void SaveAsJpeg(Stream stream, ImageOutputSettings options = null)
    {
      using (GcBitmap gcBitmap = this.RenderBitmap(options, true))
        gcBitmap.SaveAsJpeg(stream);
    }

    /// <summary>
    /// Saves the page as a JPEG image to the specified file.
    /// </summary>
    /// <param name="filePath">The file path to save the image to.</param>
    /// <param name="options">Rendering options.</param>
    public void SaveAsJpeg(string filePath, ImageOutputSettings options = null)
    {
      using (GcBitmap gcBitmap = this.RenderBitmap(options, true))
        gcBitmap.SaveAsJpeg(filePath);
    }

    /// <summary>
    /// Saves the page as a TIFF image to the specified stream.
    /// </summary>
    /// <param name="stream">The stream to save the image to.</param>
    /// <param name="options">Rendering options.</param>
    /// <param name="frameSettings">Image parameters.</param>
    public void SaveAsTiff(
      Stream stream,
      ImageOutputSettings options = null,
      TiffFrameSettings frameSettings = null)
    {
      using (GcBitmap gcBitmap = this.RenderBitmap(options, true))
      {
        // With no frame settings, Deflate is used, so the image is written in full colour.
        TiffCompression tiffCompression = frameSettings != null ? frameSettings.Compression : TiffCompression.Deflate;
        // Compressions other than CCITT G3, CCITT G4 and RLE can take the colour bitmap directly.
        if (tiffCompression != TiffCompression.CCITTG3 && tiffCompression != TiffCompression.CCITTG4 && tiffCompression != TiffCompression.RLE)
        {
          gcBitmap.SaveAsTiff(stream, frameSettings: frameSettings);
        }
        else
        {
          // CCITT and RLE TIFF compression handle only 1-bit images, so the page is converted to
          // grayscale and dithered before being reduced to a bilevel bitmap from its blue channel
          // (the channels are equal after grayscale).
          gcBitmap.ApplyEffect(GrayscaleEffect.Get());
          gcBitmap.ApplyEffect(DitheringEffect.Get());
          // The last argument is true only for RLE and is passed into the bilevel conversion.
          using (BilevelBitmap bilevelBitmap = gcBitmap.ToBilevelBitmap(ColorChannel.Blue, false, tiffCompression == TiffCompression.RLE))
          {
            // The bilevel frame is written through a GcTiffWriter on the same stream rather than
            // through the bitmap's own TIFF save.
            using (GcTiffWriter gcTiffWriter = new GcTiffWriter(stream, false, true))
              gcTiffWriter.AppendFrame(bilevelBitmap, frameSettings);
          }
        }
      }
    }

    /// <summary>
    /// Saves the page as a TIFF image to the specified file.
    /// </summary>
    /// <param name="filePath">The file path to save the image to.</param>
    /// <param name="options">Rendering options.</param>
    /// <param name="frameSettings">Image parameters.</param>
    public void SaveAsTiff(
      string filePath,
      ImageOutputSettings options = null,
      TiffFrameSettings frameSettings = null)
    {
      using (GcBitmap gcBitmap = this.RenderBitmap(options, true))
      {
        // Same choice as the stream overload: only CCITT G3, CCITT G4 and RLE take the grayscale,
        // dither and bilevel path, and the writer targets the file path.
        TiffCompression tiffCompression = frameSettings != null ? frameSettings.Compression : TiffCompression.Deflate;
        if (tiffCompression != TiffCompression.CCITTG3 && tiffCompression != TiffCompression.CCITTG4 && tiffCompression != TiffCompression.RLE)
        {
          gcBitmap.SaveAsTiff(filePath, frameSettings: frameSettings);
        }
        else
        {
          gcBitmap.ApplyEffect(GrayscaleEffect.Get());
          gcBitmap.ApplyEffect(DitheringEffect.Get());
          using (BilevelBitmap bilevelBitmap = gcBitmap.ToBilevelBitmap(ColorChannel.Blue, false, tiffCompression == TiffCompression.RLE))
          {
            using (GcTiffWriter gcTiffWriter = new GcTiffWriter(filePath, true))
              gcTiffWriter.AppendFrame(bilevelBitmap, frameSettings);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveAsSvg(Stream stream, ImageOutputSettings options = null, XmlWriterSettings xmlSettings = null)
    {
      // A null options value falls back to the default settings, so zoom and background always
      // come from somewhere.
      if (options == null)
        options = ImageOutputSettings.Default;
      this.wordLayout.ClearPartElement();
      // Scale from points to 96-dpi pixels; at Zoom 1 a 612-point-wide page gives 612 * 1.3333 =
      // 816 pixels.
      float num = options.Zoom * 96f / 72f;
      // Canvas size is in pixels and includes ExtraWidth, while drawing happens in points through
      // the scale transform below.
      float x = (this.Width + this.ExtraWidth) * num;
      float y = this.Height * num;
      using (GcSvgGraphics gcSvgGraphics = new GcSvgGraphics(x, y))
      {
        gcSvgGraphics.ApplyLicenseKey(Licensing.licenseKey);
        // Draw works in page points, and this transform maps them onto the pixel-sized SVG canvas.
        gcSvgGraphics.Transform = Matrix3x2.CreateScale(num);
        this.Draw(gcSvgGraphics);
        using (GcSvgDocument gcSvgDocument = gcSvgGraphics.ToSvgDocument())
        {
          // The background rectangle is added to the finished SVG document rather than drawn, and
          // only when BackColor is not fully transparent.
          Page.AddSvgBackground(gcSvgDocument, options.BackColor, x, y);
          gcSvgDocument.Save(stream, xmlSettings);
        }
      }
      // Resources are released after the document is saved, matching RenderBitmap when it is
      // called with disposeResources true.
      this.wordLayout.DisposeResources();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveAsSvg(
      string filePath,
      ImageOutputSettings options = null,
      XmlWriterSettings xmlSettings = null)
    {
      // Same sequence as the stream overload, except that the document is saved to a file path.
      if (options == null)
        options = ImageOutputSettings.Default;
      this.wordLayout.ClearPartElement();
      float num = options.Zoom * 96f / 72f;
      float x = (this.Width + this.ExtraWidth) * num;
      float y = this.Height * num;
      using (GcSvgGraphics gcSvgGraphics = new GcSvgGraphics(x, y))
      {
        gcSvgGraphics.ApplyLicenseKey(Licensing.licenseKey);
        gcSvgGraphics.Transform = Matrix3x2.CreateScale(num);
        this.Draw(gcSvgGraphics);
        using (GcSvgDocument gcSvgDocument = gcSvgGraphics.ToSvgDocument())
        {
          Page.AddSvgBackground(gcSvgDocument, options.BackColor, x, y);
          gcSvgDocument.Save(filePath, xmlSettings);
        }
      }
      this.wordLayout.DisposeResources();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte[] ToSvgz(ImageOutputSettings options = null)
    {
      // Same sequence as SaveAsSvg, but the document is returned as compressed SVGZ bytes instead
      // of being saved.
      if (options == null)
        options = ImageOutputSettings.Default;
      this.wordLayout.ClearPartElement();
      float num = options.Zoom * 96f / 72f;
      float x = (this.Width + this.ExtraWidth) * num;
      float y = this.Height * num;
      byte[] svgz;
      using (GcSvgGraphics gcSvgGraphics = new GcSvgGraphics(x, y))
      {
        gcSvgGraphics.ApplyLicenseKey(Licensing.licenseKey);
        gcSvgGraphics.Transform = Matrix3x2.CreateScale(num);
        this.Draw(gcSvgGraphics);
        using (GcSvgDocument gcSvgDocument = gcSvgGraphics.ToSvgDocument())
        {
          Page.AddSvgBackground(gcSvgDocument, options.BackColor, x, y);
          svgz = gcSvgDocument.ToSvgz();
        }
      }
      this.wordLayout.DisposeResources();
      return svgz;
    }

    /// <summary>
    /// Puts a full-canvas filled rectangle into the SVG root so that it renders behind all page
    /// content.
    /// </summary>
    private static void AddSvgBackground(GcSvgDocument document, Color backColor, float width, float height)
    {
      // An alpha of zero means a transparent background, so nothing is added.
      if (backColor.A <= 0)
        return;
      SvgElementCollection children = document.RootSvg.Children;
      int index;
      // Skips any leading defs, style and title elements; the rectangle goes right after them, or
      // at the end if the root holds only such elements.
      for (index = 0; index < children.Count; ++index)
      {
        SvgElementType elementType = children[index].ElementType;
        if (elementType != SvgElementType.Defs && elementType != SvgElementType.Style && elementType != SvgElementType.Title)
          break;
      }
      // SVG paints in document order, so inserting before the first drawn element puts the fill
      // underneath everything else.
      children.Insert(index, new SvgRectElement()
      {
        Width = new SvgLength?(new SvgLength(width, SvgLengthUnits.Number)),
        Height = new SvgLength?(new SvgLength(height, SvgLengthUnits.Number)),
        Fill = new SvgPaint(backColor)
      });
    }

    /// <summary>
    /// Renders the page into a new bitmap that the caller owns and must dispose. Passing false for
    /// disposeResources skips the DisposeResources call on the layout.
    /// </summary>
    internal GcBitmap RenderBitmap(ImageOutputSettings options, bool disposeResources)
    {
      if (options == null)
        options = ImageOutputSettings.Default;
      this.wordLayout.ClearPartElement();
      // Points-to-pixels factor at 96 dpi, multiplied by the zoom.
      float num1 = options.Zoom * 96f / 72f;
      float resolution = options.Resolution;
      // Pixel size scales with resolution / 96 and rounds up any fraction of 0.2 or more: at Zoom
      // 1 and 144 dpi, 612 points gives 816 * 1.5 = 1224, and 816.3 would become 817.
      int num2 = (int) ((this.Width + this.ExtraWidth) * num1 * resolution / 96f + 0.8f);
      int num3 = (int) (this.Height * num1 * resolution / 96f + 0.8f);
      GcBitmap gcBitmap = new GcBitmap(num2, num3, true, resolution, resolution, false);
      gcBitmap.ApplyLicenseKey(Licensing.licenseKey);
      // The page keeps this colour after rendering, and the graphics is created with it as its
      // fill colour.
      this.backgroundColor = options.BackColor;
      // The graphics is disposed before the bitmap is returned; the bitmap itself is not.
      using (GcBitmapGraphics gcBitmapGraphics = gcBitmap.CreateGraphics(this.backgroundColor))
      {
        gcBitmapGraphics.Transform = Matrix3x2.CreateScale(num1);
        this.Draw(gcBitmapGraphics);
      }
      if (disposeResources)
        this.wordLayout.DisposeResources();
      return gcBitmap;
    }

    /// <summary>
    /// Adds a coloured box to the debug list and attaches it to this page, then returns its layout
    /// rectangle so the caller can position it. With drawBorders true the box is drawn in the pass
    /// after text, and otherwise in the pass after section painting.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public LayoutRect CreateDebugRect(Color color, bool drawBorders = false)
    {
      ColoredBoxElement e = new ColoredBoxElement() { HasMinimumSize = color, IsVisible = drawBorders };
      this.EnsureDebugRects().Add(e);
      e.AttachToPage(this);
      return e.Rect;
    }

    /// <summary>
    /// Rectangles created here live in this page's view and take part in its PerformLayout runs.
    /// </summary>
    internal LayoutRect CreateRect(object tag) => this.view.CreateRect(tag);

    internal void DetachRect(LayoutRect rect) => rect.DetachFromView();

    /// <summary>
    /// Runs layout over every rectangle in this page's host.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void PerformLayout() => this.view.Host.PerformLayout();

    internal void FreezeHost() => this.view.Host.Freeze();

    /// <summary>
    /// Paints the whole page back to front, so each step covers the ones before it. Sections,
    /// header and footer are visited twice: Paint for backgrounds, then Draw for content.
    /// </summary>
    internal void Draw(GcGraphics graphics)
    {
      // Page fill goes first, under everything.
      this.backgroundFill?.Paint(graphics);
      // When RightSet is false, the page borders are drawn now, below all content; otherwise they
      // are drawn near the end, above it.
      CellBorderStyle f = this.BorderSettings;
      if (f != null && !f.RightSet)
        this.DrawPageBorders(graphics, f);
      // Each DrawObjects call may reorder its list by ZOrder before drawing it.
      Page.DrawObjects(graphics, this.backgroundObjects);
      // Both header and footer are painted before either one is drawn.
      this.header?.Paint(graphics);
      this.footer?.Paint(graphics);
      this.header?.Draw(graphics);
      this.footer?.Draw(graphics);
      Page.DrawObjects(graphics, this.underlayObjects);
      Page.DrawObjects(graphics, this.foregroundObjects);
      // CanAddStructure is true only while below-text objects, section content with inline
      // objects, and above-text objects are drawn, and false for the other layers.
      BrabeVelLayout layout = this.wordLayout;
      layout.CanAddStructure = true;
      Page.DrawObjects(graphics, this.belowTextObjects);
      layout.CanAddStructure = false;
      // First pass: Paint each visible section, before any section content is drawn.
      List<PageSection> c = this.sections;
      for (int index = 0; index < c.Count; ++index)
      {
        PageSection pageSection = c[index];
        if (pageSection.IsVisible)
          pageSection.Paint(graphics);
      }
      // Debug boxes whose IsVisible is false go here, between section painting and section
      // content.
      if (this.debugRects != null)
        this.DrawDebugRects(graphics, false);
      // Second pass: Draw the content of each visible section, then the inline objects.
      layout.CanAddStructure = true;
      for (int index = 0; index < c.Count; ++index)
      {
        PageSection pageSection = c[index];
        if (pageSection.IsVisible)
          pageSection.Draw(graphics);
      }
      Page.DrawObjects(graphics, this.inlineObjects);
      layout.CanAddStructure = false;
      // Text fragments are drawn after section content, with CanAddStructure turned off.
      if (this.textFragments != null)
        this.DrawTextFragments(graphics);
      layout.CanAddStructure = true;
      Page.DrawObjects(graphics, this.aboveTextObjects);
      layout.CanAddStructure = false;
      // Borders whose RightSet is true are drawn over the content.
      if (f != null && f.RightSet)
        this.DrawPageBorders(graphics, f);
      if (this.debugRects != null)
        this.DrawDebugRects(graphics, true);
      // One pen is shared by every connector; the dashed helper resets its dash style after each
      // use.
      Pen pen = new Pen(DocumentLayouter.AccentRed, 0.3f);
      // Separate lists of already drawn bracket points for solid and dashed connectors, so a
      // bracket at a repeated point is not drawn twice.
      List<Point> pointList1 = new List<Point>();
      List<Point> pointList2 = new List<Point>();
      if (this.solidConnectors != null)
      {
        for (int index = 0; index < this.solidConnectors.Count; ++index)
        {
          CommentLayout comment = this.solidConnectors[index];
          if (comment.Anchor.Rect != null)
            Page.DrawSolidConnector(graphics, comment.LeftBounds, pen, pointList1);
        }
      }
      if (this.dashedConnectors != null)
      {
        for (int index = 0; index < this.dashedConnectors.Count; ++index)
        {
          CommentLayout comment = this.dashedConnectors[index];
          LayoutRect rect = comment.Anchor.Rect;
          if (rect != null)
          {
            comment.Anchor.Draw(graphics);
            Page.DrawDashedConnector(graphics, rect, comment.RightBounds, pen, pointList2);
          }
        }
      }
      // NotOk values -1 and 1 add nothing; -2 selects one notice text and any other value selects
      // a second text, drawn on top of the page.
      switch (layout.NotOk)
      {
        case -2:
          this.DrawWatermark(graphics, "Created with expired evaluation copy of Document Solutions for Word. Contact us." + "sales@vendor.example to purchase license.");
          break;
        case -1:
        case 1:
          break;
        default:
          this.DrawWatermark(graphics, "Created with unlicensed copy of Document Solutions for Word. Contact us." + "sales@vendor.example to purchase license.");
          break;
      }
    }

    /// <summary>
    /// Draws centred OrangeRed Helvetica text at the top of the page, 18 points in from each side.
    /// </summary>
    private void DrawWatermark(GcGraphics graphics, string text)
    {
      TextLayout textLayout = graphics.CreateTextLayout();
      // Page width minus 36 leaves an 18-point margin each side, matching the x origin of 18 used
      // below.
      textLayout.MaxWidth = new float?(this.Width - 36f);
      textLayout.TextAlignment = TextAlignment.Center;
      textLayout.DefaultFormat.Font = StandardFonts.Helvetica;
      // Font size shrinks as resolution grows: 648 / 72 = 9 and 648 / 96 = 6.75.
      textLayout.DefaultFormat.FontSize = 648f / graphics.Resolution;
      textLayout.DefaultFormat.ForeColor = Color.OrangeRed;
      textLayout.Append(text);
      graphics.DrawTextLayout(textLayout, new PointF(18f, 10f));
    }

    /// <summary>
    /// Works out the border rectangle and hands it, with the four edges and the BottomSet flag, to
    /// BorderEdge.DrawEdges.
    /// </summary>
    private void DrawPageBorders(GcGraphics graphics, CellBorderStyle borders)
    {
      BorderEdge left = borders.LeftBorder;
      BorderEdge top = borders.TopBorder;
      BorderEdge right = borders.RightBorder;
      BorderEdge bottom = borders.BottomBorder;
      float x1;
      float x2;
      float y1;
      float y2;
      // BottomSet false: the page edges are moved inward by each edge's Padding, so with a
      // 612-point width and a right padding of 24, x2 is 588.
      if (!borders.BottomSet)
      {
        x1 = 0.0f;
        x2 = this.Width;
        y1 = 0.0f;
        y2 = this.Height;
        if (left != null)
          x1 += left.Padding;
        if (top != null)
          y1 += top.Padding;
        if (right != null)
          x2 -= right.Padding;
        if (bottom != null)
          y2 -= bottom.Padding;
      }
      else
      {
        // BottomSet true: the margin rectangle is moved outward by each padding, so a margin P0X
        // of 72 and a left padding of 24 give an x1 of 48.
        x1 = this.MarginRect.P0X;
        x2 = this.MarginRect.P1X;
        y1 = this.MarginRect.P0Y;
        y2 = this.MarginRect.P2Y;
        // DiagonalDown and DiagonalUp stretch the box to take in the top of a visible header or
        // the bottom of a visible footer; Min and Max mean it can only grow.
        if (borders.DiagonalDown && this.Header != null && this.Header.IsVisible)
          y1 = Math.Min(y1, this.Header.Rect.P0Y);
        if (borders.DiagonalUp && this.Footer != null && this.Footer.IsVisible)
          y2 = Math.Max(y2, this.Footer.Rect.P2Y);
        if (left != null)
          x1 -= left.Padding;
        if (top != null)
          y1 -= top.Padding;
        if (right != null)
          x2 += right.Padding;
        if (bottom != null)
          y2 += bottom.Padding;
      }
      // The width and height come from the corners, so a padding larger than half the page gives a
      // negative size.
      BorderEdge.DrawEdges(graphics, new RectangleF(x1, y1, x2 - x1, y2 - y1), left, right, top, bottom, borders.BottomSet);
    }

    /// <summary>
    /// Draws the debug boxes for one pass; a box belongs to the pass where its IsVisible equals
    /// aboveText.
    /// </summary>
    private void DrawDebugRects(GcGraphics graphics, bool aboveText)
    {
      List<ColoredBoxElement> d = this.debugRects;
      for (int index = 0; index < d.Count; ++index)
      {
        ColoredBoxElement box = d[index];
        // The cast uses the base LayoutElement HasMinimumSize check, so boxes that fail it are
        // skipped.
        if (box.IsVisible == aboveText && ((LayoutElement) box).HasMinimumSize)
          box.Draw(graphics);
      }
    }

    /// <summary>
    /// Only fragments whose IsVisible is true are drawn, in list order.
    /// </summary>
    private void DrawTextFragments(GcGraphics graphics)
    {
      List<TextFragment> n = this.textFragments;
      for (int index = 0; index < n.Count; ++index)
      {
        TextFragment textFragment = n[index];
        if (textFragment.IsVisible)
          textFragment.Draw(graphics);
      }
    }

    /// <summary>
    /// Draws a left bracket opening to the right, along the left edge of a comment's bounds, unless
    /// one was already drawn at the same rounded start point.
    /// </summary>
    private static void DrawSolidConnector(
      GcGraphics graphics,
      ShapeBounds bounds,
      Pen pen,
      List<Point> drawnPoints)
    {
      float startX = bounds.StartX;
      float startY = bounds.StartY;
      // Coordinates are rounded to whole points for the duplicate check, so brackets less than
      // half a point apart count as the same.
      Point point = new Point((int) (startX + 0.5f), (int) (startY + 0.5f));
      for (int index = drawnPoints.Count - 1; index >= 0; --index)
      {
        if (drawnPoints[index] == point)
          return;
      }
      float bottom = bounds.Bottom;
      // The bracket's corner length is 12% of the height: bounds 50 points high give 6-point
      // diagonal corners at top and bottom.
      float num = bounds.Height * 0.12f;
      graphics.DrawLines(new PointF[4]
      {
        new PointF(startX + num, startY),
        new PointF(startX, startY + num),
        new PointF(startX, bottom - num),
        new PointF(startX + num, bottom)
      }, pen);
      drawnPoints.Add(point);
    }

    /// <summary>
    /// Draws a right bracket on the comment bounds plus a dashed leader from the anchor down to the
    /// bracket's bottom edge. When a bracket is already drawn at the same point, only the leader
    /// segment is added.
    /// </summary>
    private static void DrawDashedConnector(
      GcGraphics graphics,
      LayoutRect anchorRect,
      ShapeBounds bounds,
      Pen pen,
      List<Point> drawnPoints)
    {
      float right = bounds.Right;
      float startY = bounds.StartY;
      float bottom = bounds.Bottom;
      float p0X = anchorRect.P0X;
      // The leader starts 6 points below the anchor's top-left corner and bends 28.5 points to the
      // left of it at the bracket's bottom.
      float p0Y = anchorRect.P0Y + 6f;
      float num1 = p0X - 28.5f;
      // Duplicates are detected by the rounded bottom-right corner, unlike the solid connector,
      // which uses the top-left start.
      Point point = new Point((int) (right + 0.5f), (int) (bottom + 0.5f));
      for (int index = drawnPoints.Count - 1; index >= 0; --index)
      {
        if (drawnPoints[index] == point)
        {
          // Repeated bracket: only the diagonal leader piece is drawn, because the horizontal run
          // to the bracket was drawn the first time.
          pen.DashPattern = new float[1]{ 6f };
          graphics.DrawLine(new PointF(p0X, p0Y), new PointF(num1, bottom), pen);
          // The shared pen must go back to solid, or later brackets and connectors would be
          // dashed.
          pen.DashStyle = DashStyle.Solid;
          return;
        }
      }
      float num2 = bounds.Height * 0.12f;
      graphics.DrawLines(new PointF[4]
      {
        new PointF(right - num2, startY),
        new PointF(right, startY + num2),
        new PointF(right, bottom - num2),
        new PointF(right - num2, bottom)
      }, pen);
      // A dash pattern of 6 is set only for the leader, after the solid bracket has been drawn.
      pen.DashPattern = new float[1]{ 6f };
      graphics.DrawLines(new PointF[3]
      {
        new PointF(p0X, p0Y),
        new PointF(num1, bottom),
        new PointF(right, bottom)
      }, pen);
      // Restores the solid style before the point is recorded and the pen is reused.
      pen.DashStyle = DashStyle.Solid;
      drawnPoints.Add(point);
    }

    /// <summary>
    /// Sorts the list in place by ZOrder if needed, then draws the fragments that pass their
    /// HasMinimumSize check; a null list draws nothing.
    /// </summary>
    private static void DrawObjects(GcGraphics graphics, List<ObjectFragment> objects)
    {
      if (objects == null)
        return;
      int count = objects.Count;
      // A list with one entry is already in order, so the sort is skipped.
      if (count >= 2)
        Page.SortByZOrder(objects, count);
      for (int index = 0; index < count; ++index)
      {
        ObjectFragment fragment = objects[index];
        if (fragment.HasMinimumSize)
          fragment.Draw(graphics);
      }
    }

    /// <summary>
    /// Scans the first count entries for any ZOrder that is lower than the previous one, and sorts
    /// only then; for 1, 3, 2 the sort starts at index 2, while 1, 2, 2 is left alone.
    /// </summary>
    internal static void SortByZOrder(List<ObjectFragment> objects, int count)
    {
      uint zOrder = objects[0].SharedObject.ZOrder;
      for (int index = 1; index < count; ++index)
      {
        uint zOrder1 = objects[index].SharedObject.ZOrder;
        if (zOrder > zOrder1)
        {
          // List.Sort is not stable, so fragments with equal ZOrder may change their relative
          // order.
          objects.Sort(0, count, new Page.ZOrderComparer());
          break;
        }
        zOrder = zOrder1;
      }
    }

    /// <summary>
    /// Creates the list on first request; the other Ensure methods follow the same pattern.
    /// </summary>
    internal List<TextFragment> EnsureTextFragments() => this.textFragments ?? (this.textFragments = new List<TextFragment>());

    internal List<ColoredBoxElement> DebugRects => this.debugRects;

    internal List<ColoredBoxElement> EnsureDebugRects() => this.debugRects ?? (this.debugRects = new List<ColoredBoxElement>());

    internal List<ObjectFragment> EnsureUnderlayObjects() => this.underlayObjects ?? (this.underlayObjects = new List<ObjectFragment>());

    internal List<ObjectFragment> EnsureBackgroundObjects() => this.backgroundObjects ?? (this.backgroundObjects = new List<ObjectFragment>());

    internal List<ObjectFragment> EnsureForegroundObjects() => this.foregroundObjects ?? (this.foregroundObjects = new List<ObjectFragment>());

    internal List<ObjectFragment> EnsureInlineObjects() => this.inlineObjects ?? (this.inlineObjects = new List<ObjectFragment>());

    internal List<ObjectFragment> EnsureBelowTextObjects() => this.belowTextObjects ?? (this.belowTextObjects = new List<ObjectFragment>());

    internal List<ObjectFragment> EnsureAboveTextObjects() => this.aboveTextObjects ?? (this.aboveTextObjects = new List<ObjectFragment>());

    /// <summary>
    /// Picks the list from the fragment's SharedObject flags: AboveText wins, then BelowText,
    /// otherwise the inline list. Background, foreground and underlay lists are never searched.
    /// </summary>
    internal bool RemoveObject(ObjectFragment fragment)
    {
      return !fragment.SharedObject.AboveText ? (!fragment.SharedObject.BelowText ? Page.RemoveFrom(fragment, this.inlineObjects) : Page.RemoveFrom(fragment, this.belowTextObjects)) : Page.RemoveFrom(fragment, this.aboveTextObjects);
    }

    /// <summary>
    /// Removes the first entry that is the same instance as the fragment and returns true; returns
    /// false for a null list or when the fragment is not found.
    /// </summary>
    private static bool RemoveFrom(ObjectFragment fragment, List<ObjectFragment> objects)
    {
      if (objects != null)
      {
        int count = objects.Count;
        for (int index = 0; index < count; ++index)
        {
          if (objects[index] == fragment)
          {
            objects.RemoveAt(index);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Both Add methods create their list on first use; the same comment can be added twice.
    /// </summary>
    internal void AddSolidConnector(CommentLayout comment) => (this.solidConnectors ?? (this.solidConnectors = new List<CommentLayout>())).Add(comment);

    internal void AddDashedConnector(CommentLayout comment) => (this.dashedConnectors ?? (this.dashedConnectors = new List<CommentLayout>())).Add(comment);

    /// <summary>
    /// Orders fragments by ascending SharedObject ZOrder, so lower values are drawn first and end
    /// up underneath.
    /// </summary>
    private class ZOrderComparer : Comparer<ObjectFragment>
    {
      public override int Compare(ObjectFragment x, ObjectFragment y)
      {
        if (x.SharedObject.ZOrder < y.SharedObject.ZOrder)
          return -1;
        return x.SharedObject.ZOrder > y.SharedObject.ZOrder ? 1 : 0;
      }
    }
  }
}
