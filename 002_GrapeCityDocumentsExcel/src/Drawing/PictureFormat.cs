/*
 * Holds a picture's image bytes, type, color adjustments, crop and optional cell-range link, and
 * converts them to and from the BlipFill model. Many getters fall back to a parent PictureFormat
 * when bbf reports the property false for this instance, and the matching setters store the field
 * and call bbg. ApplyFromModel reads a BlipFill (blip effects, SVG extension or blob, tile, source
 * or fill rectangle) into fields and crop values and keeps the model in sourceModel, which
 * BuildModel then reuses as the base it writes over. A formula set through Reference is evaluated
 * and, whenever PictureData is read, its range is rendered to PNG by RecalculateImage,
 * re-evaluating after the linked cell item raises its change event. Crop math needs an owner
 * shape, whose point size anchors both the crop and the rectangle percentages.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
  using Microsoft.Extensions.Logging;
  using GrapeCity.Documents.Drawing;
  using System.Drawing;
  using System;
  using System.IO;
  using System.Collections.Generic;
  using GrapeCity.Documents.Svg;
  using GrapeCity.Documents.Excel.Drawing.OOModels;
  using GrapeCity.Documents.Excel.Resources;
  internal partial class PictureFormat : FormatBase<PictureProperty>, IPictureFormatCore, IPictureFormat, IModelHolder<BlipFill>
  {
    private static readonly ILogger logger = AppLogger.CreateLogger<PictureFormat>();
    private static readonly string licenseKey = "<license-key>";
    /// <summary>
    /// Bitmap size in pixels that ConvertSvgToPng uses when an SVG reports an empty intrinsic size.
    /// </summary>
    private static readonly SizeF defaultSvgSize = new SizeF(500, 500);
    private byte[] imageData;
    private ImageType imageType;
    private PictureFormatKind formatKind;
    /// <summary>
    /// Brightness and contrast of 0.5 count as unchanged: CreateBlipProperties writes a luminance
    /// effect only when either differs from 0.5.
    /// </summary>
    private double brightness = 0.5;
    private double contrast = 0.5;
    private PictureColorType colorType;
    private double transparency = 0.0;
    private int transparencyColor;
    private bool transparentBackground;
    private bool decorative = false;
    private bool isBackground;
    private ImageLayout layout = ImageLayout.Stretch;
    private int zOrder;
    /// <summary>
    /// Fallback source for the inherited getters; set by the constructor and by SetParent.
    /// </summary>
    private PictureFormat parent;
    /// <summary>
    /// The BlipFill last passed to ApplyFromModel; BuildModel, CreateBlipProperties,
    /// CreateBlipBlob, CreateSvgExtension and CreateTileFill start from its parts, so model content
    /// not held in fields here is written back.
    /// </summary>
    private BlipFill sourceModel;
    /// <summary>
    /// Cleared to an empty string when Fill is assigned; Url returns it.
    /// </summary>
    internal string linkedUrl;
    private DrawingShape owner;
    private PictureCrop crop;
    /// <summary>
    /// Cached result of the linked formula; RecalculateImage and GetFormulaValue re-evaluate only
    /// when its iwg is Empty or formulaDirty is set.
    /// </summary>
    private CellResult formulaResult;
    /// <summary>
    /// Cell item created from the Reference formula; its m event sets formulaDirty, and
    /// ReleaseFormulaLink hands it back to the sheet through ahp.
    /// </summary>
    private CellItem formulaLink;
    private string referenceKey;
    private string altText;
    private bool isSupported = true;
    private bool textureTile;
    /// <summary>
    /// Set by OnFormulaLinkChanged so the next read evaluates again instead of reusing
    /// formulaResult.
    /// </summary>
    private bool formulaDirty;
    /// <summary>
    /// Reentrancy guard for RecalculateImage: because the PictureData getter calls
    /// RecalculateImage, a nested call made while evaluating or exporting returns at once.
    /// </summary>
    private bool canRecalculate = true;
    /// <summary>
    /// Passes the parent to the base and keeps it for inherited getters; InitializeBackground then
    /// picks the transparent-background default from the kind.
    /// </summary>
    public PictureFormat(PictureFormatKind kind = PictureFormatKind.PictureShape, PictureFormat parent = null) : base(parent)
    {
      this.formatKind = kind;
      this.parent = parent;
      this.InitializeBackground();
    }
    internal bool TextureTile
    {
      get
      {
        // Inherits from the parent when bbf reports TextureTile false here; otherwise the local
        // field wins, even when it is false.
        if (!this.bbf(PictureProperty.TextureTile, false) && this.parent != null)
        {
          return this.parent.TextureTile;
        }
        return this.textureTile;
      }
      set
      {
        this.textureTile = value;
        this.bbg(PictureProperty.TextureTile, true);
      }
    }
    internal static string LicenseKey
    {
      get
      {
        return PictureFormat.licenseKey;
      }
    }
    internal string ReferenceKey
    {
      get
      {
        return this.referenceKey;
      }
      set
      {
        this.referenceKey = value;
      }
    }
    /// <summary>
    /// Unlike the adjustment properties it neither inherits from the parent nor calls bbg; 0 means
    /// opaque, and CreateBlipProperties writes it as an alpha amount.
    /// </summary>
    public double Transparency
    {
      get
      {
        return this.transparency;
      }
      set
      {
        this.transparency = value;
      }
    }
    public bool Decorative
    {
      get
      {
        return this.decorative;
      }
      set
      {
        this.decorative = value;
      }
    }
    /// <summary>
    /// Whether the picture is a background picture of its sheet (added to the sheet's
    /// BackgroundPictures): its shape is ordered and deleted there, not among the sheet's shapes.
    /// </summary>
    public bool IsBackground
    {
      get { return this.isBackground; }
      internal set { this.isBackground = value; }
    }
    public ImageLayout Layout
    {
      get
      {
        return this.layout;
      }
      set
      {
        this.layout = value;
      }
    }
    public int ZOrder
    {
      get
      {
        return this.zOrder;
      }
      set
      {
        this.zOrder = value;
      }
    }
    public double Brightness
    {
      get
      {
        if (!this.bbf(PictureProperty.Brightness, false) && this.parent != null)
        {
          return this.parent.Brightness;
        }
        return this.brightness;
      }
      set
      {
        // The range is inclusive, so AdjustBrightness with 0.9 + 0.2 throws here and leaves the
        // value unchanged.
        if (value < 0 || value > 1)
          throw new ArgumentOutOfRangeException("value", value, "Brightness must be between 0 and 1.");
        this.brightness = value;
        this.bbg(PictureProperty.Brightness, true);
      }
    }
    public PictureColorType ColorType
    {
      get
      {
        if (!this.bbf(PictureProperty.ColorType, false) && this.parent != null)
        {
          return this.parent.ColorType;
        }
        return this.colorType;
      }
      set
      {
        // Automatic and Watermark overwrite the local brightness and contrast fields directly,
        // without bbg, so those properties still inherit from a parent unless set themselves;
        // other types leave them alone.
        if (value == PictureColorType.Automatic)
        {
          this.brightness = 0.5;
          this.contrast = 0.5;
        }
        else if (value == PictureColorType.Watermark)
        {
          this.brightness = 0.85;
          this.contrast = 0.15;
        }
        this.colorType = value;
        this.bbg(PictureProperty.ColorType, true);
      }
    }
    public double Contrast
    {
      get
      {
        if (!this.bbf(PictureProperty.Contrast, false) && this.parent != null)
        {
          return this.parent.Contrast;
        }
        return this.contrast;
      }
      set
      {
        if (value < 0 || value > 1)
          throw new ArgumentOutOfRangeException("value", value, "Contrast must be between 0 and 1.");
        this.contrast = value;
        this.bbg(PictureProperty.Contrast, true);
      }
    }
    /// <summary>
    /// Reading this creates the PictureCrop bound to the owner at that moment; a later owner change
    /// does not rebind it.
    /// </summary>
    public ICrop Crop => this.CropInfo;
    private PictureCrop CropInfo
    {
      get
      {
        if (this.crop == null)
        {
          this.crop = new PictureCrop(this.owner);
        }
        return this.crop;
      }
    }
    /// <summary>
    /// Converts between the crop's point spaces and the image's own size: the getter divides by the
    /// height ratio, the setter multiplies. E.g. an image 100 pt tall shown 200 pt tall gives a
    /// ratio of 2, so a bottom space of 20 pt reads as 10.
    /// </summary>
    public double CropBottom
    {
      get
      {
        return this.CropInfo.GetBottomSpace() / this.GetHeightRatio();
      }
      set
      {
        this.CropInfo.SetBottomCrop(value * this.GetHeightRatio());
      }
    }
    public double CropLeft
    {
      get
      {
        return this.CropInfo.GetLeftSpace() / this.GetWidthRatio();
      }
      set
      {
        this.CropInfo.SetLeftCrop(value * this.GetWidthRatio());
      }
    }
    public double CropRight
    {
      get
      {
        return this.CropInfo.GetRightSpace() / this.GetWidthRatio();
      }
      set
      {
        this.CropInfo.SetRightCrop(value * this.GetWidthRatio());
      }
    }
    public double CropTop
    {
      get
      {
        return this.CropInfo.GetTopSpace() / this.GetHeightRatio();
      }
      set
      {
        this.CropInfo.SetTopCrop(value * this.GetHeightRatio());
      }
    }
    /// <summary>
    /// Ratio of the displayed picture width to the image's intrinsic width in points, both read
    /// again on each call.
    /// </summary>
    private double GetWidthRatio()
    {
      var size = this.GetImageSize();
      return GetRatio(CropInfo.PictureWidth, size.Width);
    }
    private double GetHeightRatio()
    {
      var size = this.GetImageSize();
      return GetRatio(CropInfo.PictureHeight, size.Height);
    }
    /// <summary>
    /// Falls back to 1 when the intrinsic size is zero or negative (including SizeF.Empty from a
    /// failed read), or the quotient is NaN, infinite or below the threshold in magnitude, so crops
    /// pass through unscaled. E.g. 200 / 100 gives 2, 50 / 0 gives 1.
    /// </summary>
    private static double GetRatio(double picW, double orgW)
    {
      double ans = picW / orgW;
      if (orgW <= 0 || double.IsNaN(ans) || double.IsInfinity(ans) || Math.Abs(ans) < 2.2250738585072014e-308)
      {
        return 1.0d;
      }
      return ans;
    }
    /// <summary>
    /// Intrinsic size in points: SVGs report it directly, raster images convert pixels by 72 over
    /// their resolution, e.g. 960 px at 96 dpi is 720 pt. Reading PictureData here may first run
    /// RecalculateImage.
    /// </summary>
    private SizeF GetImageSize()
    {
      var fill = PictureData;
      if (fill == null)
      {
        return SizeF.Empty;
      }

      try
      {
        using (var ms = new MemoryStream(fill))
        {
          if (this.PictureType == ImageType.SVG)
          {
            var doc = GcSvgDocument.FromStream(ms);
            return doc.GetIntrinsicSize(SvgLengthUnits.Points);
          }
          else
          {
            using (var image = GrapeCity.Documents.Drawing.Image.FromStream(ms, false, 0))
            {
              return new SizeF(
                  image.Width * 72.0f / image.HorizontalResolution,
                  image.Height * 72.0f / image.VerticalResolution);
            }
          }
        }
      }
#pragma warning disable CA1031 // Do not catch general exception types
      catch (Exception ex) when (!(ex is OutOfMemoryException))
      {
        return SizeF.Empty;
      }
#pragma warning restore CA1031 // Do not catch general exception types
    }
    public int TransparencyColor
    {
      get
      {
        // Holds 0xRRGGBB as packed by SetTransparencyColorFromRgb; a value of 0 makes
        // CreateBlipProperties skip the color change.
        if (!this.bbf(PictureProperty.TransparencyColor, false) && this.parent != null)
        {
          return this.parent.TransparencyColor;
        }
        return this.transparencyColor;
      }
      set
      {
        this.transparencyColor = value;
        this.bbg(PictureProperty.TransparencyColor, true);
      }
    }
    public bool TransparentBackground
    {
      get
      {
        if (!this.bbf(PictureProperty.TransparentBackground, false) && this.parent != null)
        {
          return this.parent.TransparentBackground;
        }
        return this.transparentBackground;
      }
      set
      {
        // Compares against the local field, not the inherited value, so assigning a value equal to
        // the field does nothing even when a parent supplies a different one.
        if (value == this.transparentBackground) return;

        this.transparentBackground = value;
        // Turning it off paints the owner shape solid white; turning it on resets the fill color,
        // and only that branch calls bbg. Both branches dereference the owner.
        if (!this.transparentBackground)
        {
          this.owner.Fill.Solid();
          this.owner.Fill.Color.RGB = System.Drawing.Color.White;
        }
        else
        {
          (this.owner.Fill.Color as ColorFill).Reset();
          this.bbg(PictureProperty.TransparentBackground, true);
        }
      }
    }
    /// <summary>
    /// Assigning bytes replaces any link URL with an empty string; reading goes through
    /// PictureData, so a linked range may be re-rendered first.
    /// </summary>
    public byte[] Fill
    {
      get { return this.PictureData; }
      set
      {
        this.linkedUrl = string.Empty;
        this.PictureData = value;
      }
    }
    public ImageType Type
    {
      get { return this.PictureType; }
    }
    #region Internal
    internal IContainer Shape
    {
      get { return this.owner; }
      set
      {
        this.owner = value as DrawingShape;
      }
    }
    /// <summary>
    /// The getter runs RecalculateImage before answering, so a dirty linked formula refreshes
    /// imageData on read; inheritance from the parent is checked after that.
    /// </summary>
    internal byte[] PictureData
    {
      get
      {
        this.RecalculateImage();
        if (!this.bbf(PictureProperty.PictureFill, false) && this.parent != null)
        {
          return this.parent.PictureData;
        }
        return this.imageData;
      }
      set
      {
        this.imageData = value;
        this.bbg(PictureProperty.PictureFill, true);
      }
    }
    internal ImageType PictureType
    {
      get
      {
        if (!this.bbf(PictureProperty.PicType, false) && this.parent != null)
        {
          return this.parent.PictureType;
        }
        return this.imageType;
      }
      set
      {
        this.imageType = value;
        this.bbg(PictureProperty.PicType, true);
      }
    }
    #endregion

    /// <summary>
    /// Picture shapes start with a transparent background, other kinds with an opaque one; the
    /// constructor calls this after storing the kind.
    /// </summary>
    private void InitializeBackground()
    {
      if (this.formatKind == PictureFormatKind.PictureShape)
      {
        this.transparentBackground = true;
      }
      else
      {
        this.transparentBackground = false;
      }
    }

    /// <summary>
    /// Drops the stored model here and in each child in aer, so a later BuildModel starts from a
    /// new BlipFill.
    /// </summary>
    internal void ClearSourceModel()
    {
      this.sourceModel = null;
      foreach (IChildNode<PictureProperty> item in this.aer)
      {
        ((PictureFormat)item).ClearSourceModel();
      }
    }
    internal PictureFormatKind PictureFormatType
    {
      get
      {
        // A PictureShape kind never inherits; other kinds take the parent's kind when bbf reports
        // this property false.
        if (this.formatKind != PictureFormatKind.PictureShape && !this.bbf(PictureProperty.PictureFormatType, false) && this.parent != null)
        {
          return this.parent.PictureFormatType;
        }
        return this.formatKind;
      }
      set
      {
        formatKind = value;
        this.bbg(PictureProperty.PictureFormatType, true);
      }
    }


    internal bool IsSupported => isSupported;

    /// <summary>
    /// Whether the picture turns with its shape (the fill's rotWithShape, which IsSupported mirrors:
    /// a fill read with rotWithShape cleared is kept cleared), as the PDF export reads it.
    /// </summary>
    internal bool RotateWithShape => this.IsSupported;

    /// <summary>
    /// The tile of a texture fill (its a:tile as read, or one made as BuildModel writes it), which
    /// the page drawing tiles the picture by; null for a stretched picture.
    /// </summary>
    internal object TileInfo
    {
      get
      {
        if (this.PictureFormatType != PictureFormatKind.TextureFill)
          return null;
        if (this.sourceModel != null && this.sourceModel.c != null)
          return this.sourceModel.c;
        return this.CreateTileFill();
      }
    }

    /// <summary>RotateWithShape as the PDF export reads it.</summary>
    internal bool iu_ => this.RotateWithShape;



    public string Url => linkedUrl;

    /// <summary>
    /// Rendered from the link's formula by ahq with a leading '=', or empty when no formula is
    /// linked.
    /// </summary>
    public string Reference
    {
      get
      {
        var formula = GetFormula();
        if (!string.IsNullOrEmpty(formula))
        {
          return "=" + formula;
        }
        return string.Empty;
      }
      set
      {
        // Clearing refreshes the picture from the current link once more and then releases the
        // link, so the last rendered image stays as the picture data.
        if (string.IsNullOrEmpty(value))
        {
          RecalculateImage();
          ReleaseFormulaLink();
          return;
        }
        else
        {
          // A leading '=' is optional; both forms evaluate the same text.
          if (value.StartsWith("=", StringComparison.Ordinal))
          {
            value = value.Substring(1);
          }

          try
          {
            // Evaluation runs before the link is made, so a formula that throws
            // InvalidFormulaException only gets a link under Preserve handling.
            this.formulaResult = EvaluateFormula(this.owner.OwnerSheet, value);
            this.formulaLink = CreateFormulaLink(value);
          }

          catch (InvalidFormulaException ex)
          {
            // mw selects the recovery: Preserve keeps a link with an empty result, the two discard
            // modes log and drop any link, and with no owner sheet or any other mode the exception
            // is rethrown.
            if (owner.OwnerSheet != null && mw == InvalidFormulaHandling.Preserve)
            {
              formulaResult = default(CellResult);
              this.formulaLink = CreateFormulaLink(value);
              return;
            }
            if (owner.OwnerSheet != null && (mw == InvalidFormulaHandling.DiscardFormulaOnly || mw == InvalidFormulaHandling.Discard))
            {
              logger.LogWarning(ex, "Catch InvalidFormulaException in linked picture formula[{Formula}], handling[{Handling}]", value, mw);
              formulaResult = default(CellResult);
              ReleaseFormulaLink();
              return;
            }
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Returns the link to the owner sheet through ahp and forgets it; does nothing when no link is
    /// held.
    /// </summary>
    internal void ReleaseFormulaLink()
    {
      if (this.formulaLink != null)
      {
        this.owner.OwnerSheet.ahp(this.formulaLink);
        this.formulaLink = null;
      }
    }

    /// <summary>
    /// Releases any current link first so only one cell item is held, then creates one with aho.
    /// The change handler is attached only when the new item's formula is not an error, but the
    /// item is returned either way; without an owner sheet the result is null.
    /// </summary>
    private CellItem CreateFormulaLink(string a)
    {
      if (this.owner.OwnerSheet != null)
      {
        this.ReleaseFormulaLink();
        CellItem link = this.owner.OwnerSheet.aho(a, 0, 0, false, false);
        if (link != null && !link.Formula.IsError)
        {
          link.m += OnFormulaLinkChanged;
        }
        return link;
      }
      return null;
    }

    /// <summary>
    /// Formula text of the link as produced by ahq, without a leading '='; null when there is no
    /// link or the link has no formula.
    /// </summary>
    private string GetFormula()
    {
      if (this.formulaLink != null && this.formulaLink.Formula != null)
      {
        return this.owner.OwnerSheet.ahq(this.formulaLink.Formula, 0, 0, new bool?(false), false);
      }
      return null;
    }

    /// <summary>
    /// Only marks the cached result stale; the work happens on the next RecalculateImage or
    /// GetFormulaValue call.
    /// </summary>
    private void OnFormulaLinkChanged(object a, EventArgs b)
    {
      this.formulaDirty = true;
    }

    /// <summary>
    /// Re-renders the linked range as PNG picture data. It returns early, before touching the
    /// guard, when the link's formula is an error, a nested call is running, there is no formula,
    /// or the formula text is #REF!.
    /// </summary>
    internal void RecalculateImage()
    {
      if (this.formulaLink != null && this.formulaLink.Formula != null && this.formulaLink.Formula.IsError)
      {
        return;
      }
      var formula = GetFormula();
      if (!this.canRecalculate || string.IsNullOrEmpty(formula))
      {
        return;
      }
      if (string.Equals("#REF!", formula, System.StringComparison.OrdinalIgnoreCase))
      {
        return;
      }
      //防止在调用Evaluate的过程中重复调用这个函数
      this.canRecalculate = false;

      // Re-evaluates only when nothing is cached or the link changed, and only with calculation
      // enabled; otherwise the cached result is rendered again.
      if (this.formulaResult.iwg == CellResultKind.Empty || this.formulaDirty)
      {
        //only refresh picture if workbook enable calculation
        if (this.owner.OwnerSheet.Workbook.EnableCalculation)
        {
          try
          {
            this.formulaResult = EvaluateFormula(this.owner.OwnerSheet, formula);
          }
          catch
          {
            // Restores the guard before rethrowing so later calls can evaluate again.
            this.canRecalculate = true;
            throw;
          }
          this.formulaDirty = false;
        }
      }

      // A positive iwd ends the refresh and keeps the previous image.
      if (this.formulaResult.iwd > 0)
      {
        this.canRecalculate = true;
        return;
      }

      // The range is built from m and n with y and z each capped at 40; e.g. a y of 100 becomes
      // 40.
      var mmsp = new CellRange5(formulaResult.m, formulaResult.n, Math.Min(formulaResult.y, 40), Math.Min(formulaResult.z, 40));
      using (var ms = new MemoryStream())
      {
        string sn = null;
        // An empty iwe means the range lies on the owner's own sheet.
        if (string.IsNullOrEmpty(this.formulaResult.iwe))
        {
          sn = this.owner.OwnerSheet.Name;
        }
        else
        {
          sn = this.formulaResult.iwe;
        }
        ((IImageExporter)owner.OwnerSheet.bp).ExportImage(ms, sn, mmsp, this.transparentBackground);

        // Rewinds the stream written by the exporter before reading its bytes; they are stored
        // through PictureData and PictureType, whose setters call bbg.
        if (ms.CanSeek)
          ms.Seek(0, SeekOrigin.Begin);
        byte[] ba = XmlEscaping.ReadAllBytes(ms);
        this.PictureData = ba;
        this.PictureType = ImageType.PNG;
      }
      this.canRecalculate = true;
    }

    /// <summary>
    /// Uses the same evaluation rule as RecalculateImage but without rendering or the reentrancy
    /// guard; returns a default result when the link is an error or iwd is positive.
    /// </summary>
    public CellResult GetFormulaValue()
    {
      if (this.formulaLink != null && this.formulaLink.Formula != null && this.formulaLink.Formula.IsError)
      {
        return default(CellResult);
      }

      var formula = this.GetFormula();

      if (this.formulaResult.iwg == CellResultKind.Empty || this.formulaDirty)
      {
        //only refresh picture if workbook enable calculation
        if (this.owner.OwnerSheet.Workbook.EnableCalculation)
        {
          this.formulaResult = EvaluateFormula(this.owner.OwnerSheet, formula);
          this.formulaDirty = false;
        }
      }

      if (this.formulaResult.iwd > 0)
      {
        return default(CellResult);
      }

      return this.formulaResult;
    }

    /// <summary>
    /// Strips one leading '=', returns an Empty-kind result when calculation is off, and wraps any
    /// exception from Evaluate into InvalidFormulaException carrying the formula. A list with
    /// exactly one CellResult returns that item; CalcError.Ref becomes an Error-kind result; any
    /// other value, such as a list of two results, throws.
    /// </summary>
    public static CellResult EvaluateFormula(IDrawingHost fso, string strFormula)
    {
      if (strFormula.StartsWith("=", StringComparison.Ordinal))
      {
        strFormula = strFormula.Substring(1);
      }
      if (!fso.Workbook.EnableCalculation)
      {
        return new CellResult() { iwg = CellResultKind.Empty };
      }
      object value = null;
      try
      {
        value = fso.Evaluate(strFormula, false);
      }
      catch (Exception)
      {
        throw new InvalidFormulaException(strFormula);
      }
      if (value is List<CellResult> && (value as List<CellResult>).Count == 1)
      {
        return (value as List<CellResult>)[0];
      }
      else if (value is CalcError && (CalcError)value == CalcError.Ref)
      {
        return new CellResult() { iwg = CellResultKind.Error };
      }
      else
      {
        throw new InvalidFormulaException(ResourceStrings.ExceptionInvalidLinkedPictureFormula2);
      }
    }

    public string AltText
    {
      get { return this.altText; }
      set { this.altText = value; }
    }

    #region OOXML
    /// <summary>
    /// True when bbf reports any of the five color-related properties as set on this instance.
    /// </summary>
    private bool HasColorAdjustments()
    {
      return this.bbf(PictureProperty.Brightness, false)
          || this.bbf(PictureProperty.ColorType, false)
          || this.bbf(PictureProperty.Contrast, false)
          || this.bbf(PictureProperty.TransparencyColor, false)
          || this.bbf(PictureProperty.TransparentBackground, false);
    }

    /// <summary>
    /// Each value goes through its property setter, so each one calls bbg.
    /// </summary>
    internal void SetImageData(byte[] ms, ImageType saveFormat, PictureFormatKind format)
    {
      this.PictureData = ms;
      this.PictureType = saveFormat;
      this.PictureFormatType = format;
    }

    ///<inheritdoc/>
    public void AdjustBrightness(double deltaBrightness)
    {
      // Adds to the effective value, which may come from the parent, and stores the sum locally; a
      // sum outside [0, 1] throws from the setter.
      this.Brightness = this.Brightness + deltaBrightness;
    }

    ///<inheritdoc/>
    public void AdjustContrast(double deltaContrast)
    {
      // Same rule as AdjustBrightness: a sum outside [0, 1] throws and the contrast stays as it
      // was.
      this.Contrast = this.Contrast + deltaContrast;
    }

    /// <summary>
    /// Keeps sp even when null, so a later BuildModel starts fresh. Blip effects and image bytes
    /// are read before the owner check; the tile kind and the crop need an owner.
    /// </summary>
    public void ApplyFromModel(BlipFill sp, ICultureProvider wb)
    {
      this.sourceModel = sp;
      if (sp == null)
        return;

      // A cleared g is remembered as unsupported, which BuildModel writes back and RotateWithShape
      // reports.
      if (!sp.g)
        this.isSupported = false;

      this.ApplyBlipProperties(sp.a);
      if (this.owner == null)
        return;

      // A tile element switches the kind to TextureFill, so neither rectangle below is read.
      if (sp.c != null)
      {
        this.TextureTile = true;
        this.PictureFormatType = PictureFormatKind.TextureFill;
      }

      // The crop starts at the shape's size; ApplySourceRect or ApplyFillRect then derive the full
      // picture size and offset from the stored percentages.
      this.Crop.PictureWidth = this.owner.WidthInPoints;
      this.Crop.PictureHeight = this.owner.HeightInPoints;
      if (this.PictureFormatType == PictureFormatKind.PictureShape)
        this.ApplySourceRect(sp.b);
      else if (this.PictureFormatType == PictureFormatKind.PictureFill)
        this.ApplyFillRect(sp.d.b);
    }

    /// <summary>
    /// With clone true the stored source model itself is modified and returned; with false its
    /// Clone() copy is. A new BlipFill is used when nothing was read.
    /// </summary>
    public BlipFill BuildModel(ICultureProvider wb, bool clone = true)
    {
      BlipFill sp = null;
      if (this.sourceModel != null)
      {
        sp = clone ? this.sourceModel : this.sourceModel.Clone();
      }
      else
      {
        sp = new BlipFill();
      }

      sp.a = this.CreateBlipProperties(clone);

      // Without an owner only the blip properties are written, since the rectangles come from crop
      // values tied to the shape.
      if (this.owner == null)
        return sp;

      if (!this.IsSupported)
        sp.g = false;

      // A picture shape writes its crop as the source rectangle with an empty stretch rectangle; a
      // picture fill does the reverse; a texture fill keeps or rebuilds the tile and drops both.
      if (this.PictureFormatType == PictureFormatKind.PictureShape)
      {
        sp.b = this.CreateSourceRect();
        sp.d = new StretchFill();
        sp.d.b = new Rectangle2();
      }
      else if (this.PictureFormatType == PictureFormatKind.PictureFill)
      {
        sp.d = new StretchFill();
        sp.d.b = this.CreateFillRect();
        sp.b = new Rectangle2();
      }
      else if (this.PictureFormatType == PictureFormatKind.TextureFill)
      {
        if (this.sourceModel != null)
        {
          sp.c = clone ? this.sourceModel.c : this.sourceModel.c.a();
        }
        else
        {
          sp.c = this.CreateTileFill();
        }
        sp.d = null;
        sp.b = null;
      }

      return sp;
    }

    /// <summary>
    /// When the owner has no ExtensionData yet and _.d exists, stores 0 if _.d.q is set and true
    /// otherwise. The first CameraToolExtension found then sets Reference, which evaluates and
    /// links its formula.
    /// </summary>
    public void ApplyReference(PictureProperties _)
    {
      if (this.owner.ExtensionData == null && _ != null
        && _.d != null)
      {
        this.owner.ExtensionData = _.d.q ? (object)0 : (object)true;
      }

      if (_ == null || _.e == null || _.e.b == null || _.e.b.Count == 0)
      {
        return;
      }

      foreach (BlipFillItem a in _.e.b)
      {
        if (a is CameraToolExtension)
        {
          CameraToolExtension linkedPicture = (CameraToolExtension)a;
          this.Reference = linkedPicture.a.c;
          break;
        }
      }
    }
    /// <summary>
    /// Always replaces a.e with a new list, so an unlinked picture writes an empty list; a linked
    /// one adds a single extension holding the '='-prefixed Reference and ReferenceKey.
    /// </summary>
    public void WriteReference(PictureProperties a)
    {
      a.e = new ExtensionList();
      if (string.IsNullOrEmpty(this.GetFormula()))
        return;

      a.e.b.Add(new CameraToolExtension()
      {
        d = "{84589F7E-364E-4C9E-8A38-B11213B215E9}",
        a = new CellShapeRange()
        {
          c = this.Reference,
          d = this.ReferenceKey
        }
      });
    }

    private void ApplyBlipProperties(BlipProperties fill)
    {
      if (fill == null)
        return;

      if (fill.ab != null)
      {
        // The alpha amount maps to transparency as 1 - amount / 100000; e.g. 60000 gives 0.4.
        this.transparency = 1 - (fill.ab.b.b / 100000d);
      }

      ApplyColorChange(fill.af);

      // Goes through the Brightness and Contrast setters, so an out-of-range converted value
      // throws here.
      ApplyLuminance(fill.al);

      // Grayscale wins when both grayscale and bi-level are present; neither type overwrites the
      // brightness and contrast just read from the luminance effect.
      if (fill.aj != null)
      {
        this.ColorType = PictureColorType.Grayscale;
      }
      else if (fill.ad != null)
      {
        this.ColorType = PictureColorType.BlackAndWhite;
      }

      // An SVG extension with a blob takes priority: its bytes and type are used and the main
      // blob, which BuildModel fills with a PNG rendering, is skipped.
      if (fill.ao != null)
      {
        foreach (BlipFillItem a in fill.ao.b)
        {
          var blip = a as SvgBlipExtension;
          if (blip != null && blip.a != null)
          {
            this.imageData = blip.a.c;
            this.Dirty(PictureProperty.PictureFill);

            this.imageType = AnchorHelper.df(blip.a.d);
            this.Dirty(PictureProperty.PicType);
            return;
          }
        }
      }
      this.ApplyBlipBlob(fill.an);
    }

    /// <summary>
    /// Starts from the stored blip (itself or its copy, by clone) and overlays each setting that
    /// differs from its default; settings at their default leave whatever the stored blip held.
    /// </summary>
    private BlipProperties CreateBlipProperties(bool clone = true)
    {
      BlipProperties fill = null;
      if (this.sourceModel != null && this.sourceModel.a != null)
      {
        fill = clone ? this.sourceModel.a : this.sourceModel.a.a();
      }
      else
      {
        fill = new BlipProperties();
      }
      if (this.Transparency != 0)
      {
        if (fill.ab == null)
        {
          fill.ab = new AlphaModFixModel();
        }
        // E.g. transparency 0.4 writes (1 - 0.4) * 100000 = 60000.
        fill.ab.b.b = (int)((1 - this.transparency) * 100000);
      }
      if (this.TransparencyColor != 0)
      {
        fill.af = this.CreateColorChange();
      }
      if (this.Brightness != 0.5 || this.Contrast != 0.5)
      {
        fill.al = this.CreateLuminance();
      }
      if (this.ColorType == PictureColorType.Grayscale)
      {
        fill.aj = new GrayscaleModel();
      }
      else if (this.ColorType == PictureColorType.BlackAndWhite)
      {
        // The bi-level threshold 50000 is half of the 100000 scale used for the alpha amount.
        fill.ad = new BiLevelModel() { b = new PercentageValue() { b = 50000 } };
      }
      // SVG pictures keep their own bytes in an extension while CreateBlipBlob below puts a PNG
      // rendering in the main blob.
      if (this.PictureType == ImageType.SVG)
      {
        fill.ao = CreateSvgExtension(clone);
      }
      fill.an = CreateBlipBlob(clone);
      if (this.sourceModel != null && this.sourceModel.a != null)
      {
        // ap is carried over from the source model unchanged.
        fill.ap = this.sourceModel.a.ap;
      }
      return fill;
    }

    private void ApplyColorChange(BlipColorChange effList)
    {
      if (effList == null)
        return;

      // Only the from-color is read back, into the field directly without bbg.
      if (effList.d != null && effList.d.afq != null)
      {
        SetTransparencyColorFromRgb(effList.d.afq.bj);
      }
    }

    /// <summary>
    /// Writes the same color as both from and to; the to-color carries one FactorTransform with a
    /// default PercentageValue.
    /// </summary>
    private BlipColorChange CreateColorChange()
    {
      //Gets hex of selected color
      var bgr = ToRgbBytes(this.transparencyColor);
      return new BlipColorChange()
      {
        d = new ColorChoice()
        {
          afq = new ExtendedColor()
          {
            //transparency color effect
            bj = bgr
          }
        },
        e = new ColorChoice()
        {
          afq = new ExtendedColor() { bj = bgr, am = new List<FactorTransform> { new FactorTransform() { b = new PercentageValue() } } }
        }
      };
    }

    /// <summary>
    /// Reverses the first three bytes into the low bytes of an int: on a little-endian machine the
    /// bytes 0x11, 0x22, 0x33 become 0x112233; any fourth byte is ignored.
    /// </summary>
    private void SetTransparencyColorFromRgb(byte[] rgba)
    {
      var a = new byte[4];
      for (int i = 0; i < 3; i++)
      {
        a[i] = rgba[2 - i];
      }
      this.transparencyColor = BitConverter.ToInt32(a, 0);
    }

    /// <summary>
    /// Inverse of SetTransparencyColorFromRgb: 0x112233 yields 0x11, 0x22, 0x33 on a little-endian
    /// machine, dropping the top byte.
    /// </summary>
    private byte[] ToRgbBytes(int value)
    {
      var a = BitConverter.GetBytes(value);
      var b = new byte[3];
      //Reversed big endian to little endian
      for (int i = 0; i < b.Length; i++)
      {
        b[i] = a[b.Length - 1 - i];
      }
      return b;
    }

    private void ApplyLuminance(LuminanceEffect effectLst)
    {
      if (effectLst == null)
        return;

      this.Brightness = LineDashConverter.FromLuminanceValue(effectLst.c.b);
      this.Contrast = LineDashConverter.FromLuminanceValue(effectLst.d.b);
    }

    /// <summary>
    /// Writes both values even when only one of them differs from 0.5.
    /// </summary>
    private LuminanceEffect CreateLuminance()
    {
      //Brightness and Contrast of effect. -50% – 50%
      return new LuminanceEffect
      {
        c =
                {
                    b = LineDashConverter.ToLuminanceValue(Brightness),
                },
        d =
                {
                    b = LineDashConverter.ToLuminanceValue(Contrast),
                },
      };
    }

    /// <summary>
    /// Stores bytes and type directly in the fields without bbg and calls Dirty for each instead.
    /// </summary>
    private void ApplyBlipBlob(BlipBlob picFill)
    {
      if (picFill == null)
        return;

      this.imageData = picFill.c;
      this.Dirty(PictureProperty.PictureFill);

      this.imageType = AnchorHelper.df(picFill.d);
      this.Dirty(PictureProperty.PicType);
    }

    /// <summary>
    /// Writes the field only: unlike the property it neither changes the owner's fill nor calls
    /// bbg.
    /// </summary>
    public void SetTransparentBackground(bool transparentBackground)
    {
      this.transparentBackground = transparentBackground;
    }

    public void WriteBackgroundFill(AxisStyle r)
    {
      // Always replaces r.ad, so an opaque background writes an empty list.
      r.ad = new ExtensionList();
      if (this.transparentBackground)
      {
        //If transparent background, White color
        r.ad.b.Add(new HiddenFillExtension()
        {
          d = "{909E8E84-426E-40DD-AFC4-6F175D3DCCD1}",
          a = new FillProperties
          {
            h = new ColorReference
            {
              afq = new ExtendedColor { bj = new byte[] { 255, 255, 255 } }
            }
          }
        });
      }
    }

    private BlipBlob CreateBlipBlob(bool clone = true)
    {
      BlipBlob blipFill = null;
      if (this.sourceModel != null
          && this.sourceModel.a != null
          && this.sourceModel.a.an != null)
      {
        blipFill = clone ? this.sourceModel.a.an : this.sourceModel.a.an.a();
      }
      else
      {
        blipFill = new BlipBlob();
      }

      // SVG data goes out as a PNG made by ConvertSvgToPng with format png; other types keep their
      // bytes with the format from AnchorHelper.de.
      if (this.PictureType == ImageType.SVG)
      {
        blipFill.c = ConvertSvgToPng(this.PictureData);
        blipFill.d = ImageFormat2.png;
        return blipFill;
      }

      blipFill.c = this.PictureData;
      blipFill.d = AnchorHelper.de(this.PictureType);
      if (!string.IsNullOrEmpty(this.GetFormula()))
      {
        blipFill.d = ImageFormat2.emf;
      }

      return blipFill;
    }

    /// <summary>
    /// Reuses the stored extension list and puts the current SVG bytes into its first
    /// SvgBlipExtension, appending one when none exists, so the list holds the new blob instead of
    /// the old.
    /// </summary>
    private ExtensionList CreateSvgExtension(bool clone = true)
    {
      ExtensionList ext = null;
      BlipBlob img = new BlipBlob();
      if (this.sourceModel != null
          && this.sourceModel.a != null
          && this.sourceModel.a.ao != null)
      {
        ext = clone ? this.sourceModel.a.ao : this.sourceModel.a.ao.a();
      }
      else
      {
        ext = new ExtensionList();
      }
      var blip = new SvgBlipExtension()
      {
        d = "{96DAC541-7B7A-43D3-8B79-37D633B846F1}",
      };
      img.c = this.PictureData;
      img.d = AnchorHelper.de(this.PictureType);
      blip.a = img;

      //set unique extension
      for (int a = 0; a < ext.b.Count; a++)
      {
        if (ext.b[a] != null && ext.b[a] is SvgBlipExtension)
        {
          ext.b[a] = blip;
          return ext;
        }
      }
      ext.b.Add(blip);
      return ext;
    }

    /// <summary>
    /// Measures at 96 dpi and renders at the SVG's intrinsic pixel size, truncated to whole pixels,
    /// or 500 by 500 when that size is empty, onto a transparent bitmap whose PNG bytes are
    /// returned.
    /// </summary>
    public static byte[] ConvertSvgToPng(byte[] svg)
    {
      var ms = new MemoryStream(svg);
      Stream dest = new MemoryStream();
      var svgDoc = GcSvgDocument.FromStream(ms);
      svgDoc.Measure(new PointF(0, 0), 96);
      var imgSize = svgDoc.GetIntrinsicSize(SvgLengthUnits.Pixels);
      GrapeCity.Documents.Imaging.GcBitmap emfBmp;
      if (imgSize.IsEmpty)
      {
        emfBmp = new GrapeCity.Documents.Imaging.GcBitmap((int)defaultSvgSize.Width, (int)defaultSvgSize.Height, false, 96, 96);
      }
      else
      {
        emfBmp = new GrapeCity.Documents.Imaging.GcBitmap((int)imgSize.Width, (int)imgSize.Height, false, 96, 96);
      }
      emfBmp.ApplyLicenseKey(licenseKey);
      byte[] data;
      using (var emfcg = emfBmp.CreateGraphics(Color.Transparent))
      {
        emfcg.DrawSvg(svgDoc, new PointF(0, 0));
      }
      emfBmp.SaveAsPng(dest);
      // Rewinds the output before copying all of it into the array.
      dest.Position = 0;
      data = new byte[dest.Length];
      dest.Read(data, 0, data.Length);
      return data;
    }

    /// <summary>
    /// Inverts the source rectangle: the shape shows the fraction 1 - l - r of the picture. E.g. l
    /// = 0.2, r = 0 and a shape 80 pt wide give PictureWidth 100 and PictureOffsetX (100 - 80) / 2
    /// - 0.2 * 100 = -10. An l + r of 1 gives an infinite width rather than an exception.
    /// </summary>
    public void ApplySourceRect(Rectangle2 a)
    {
      if (a == null || this.owner == null)
        return;

      double l = a.f.b / 100000d;
      double r = a.h.b / 100000d;
      double t = a.g.b / 100000d;
      double b = a.i.b / 100000d;
      this.Crop.PictureWidth = this.owner.WidthInPoints / (1 - l - r);
      this.Crop.PictureHeight = this.owner.HeightInPoints / (1 - t - b);
      this.Crop.PictureOffsetX = ((Crop.PictureWidth - owner.WidthInPoints) / 2) - l * Crop.PictureWidth;
      this.Crop.PictureOffsetY = ((Crop.PictureHeight - owner.HeightInPoints) / 2) - t * Crop.PictureHeight;
    }

    /// <summary>
    /// Picture width in screen units, dividing by the ratio of WidthInPoints to ScreenBounds.jbf.
    /// E.g. 80 pt shown at jbf 160 gives 0.5, so a 100 pt picture becomes 200; a NaN or infinite
    /// result becomes 0.
    /// </summary>
    internal double GetScaleX()
    {
      var shapeToPictureRatio = owner.WidthInPoints / owner.ScreenBounds.jbf;
      var w = this.Crop.PictureWidth / shapeToPictureRatio;

      if (double.IsInfinity(w) || double.IsNaN(w))
        w = 0;

      return w;
    }

    internal double GetScaleY()
    {
      var shapeToPictureRatio = owner.HeightInPoints / owner.ScreenBounds.jbg;
      var h = this.Crop.PictureHeight / shapeToPictureRatio;

      if (double.IsInfinity(h) || double.IsNaN(h))
        h = 0;

      return h;
    }

    /// <summary>
    /// PictureOffsetX less the centering term is minus the left crop in points, then converted to
    /// screen units; with the ApplySourceRect example, (-10 - 10) / 0.5 = -40.
    /// </summary>
    internal double GetOffsetX()
    {
      var shapeToPictureRatio = owner.WidthInPoints / owner.ScreenBounds.jbf;
      return (this.Crop.PictureOffsetX - (Crop.PictureWidth - owner.WidthInPoints) / 2) / shapeToPictureRatio;
    }

    internal double GetOffsetY()
    {
      var shapeToPictureRatio = owner.HeightInPoints / owner.ScreenBounds.jbg;
      return (this.Crop.PictureOffsetY - (Crop.PictureHeight - owner.HeightInPoints) / 2) / shapeToPictureRatio;
    }

    /// <summary>
    /// Inverse of ApplySourceRect using ShapeWidth and ShapeHeight: PictureWidth 100, ShapeWidth 80
    /// and PictureOffsetX -10 give left (10 + 10) / 100 = 0.2 and right 0, written as 20000 and 0.
    /// A zero shape size returns the rectangle as newly made.
    /// </summary>
    private Rectangle2 CreateSourceRect()
    {
      Rectangle2 a = new Rectangle2();

      if (this.owner == null || Crop.ShapeHeight == 0 || Crop.ShapeWidth == 0)
      {
        return a;
      }
      double left = (((Crop.PictureWidth - Crop.ShapeWidth) / 2) - Crop.PictureOffsetX) / Crop.PictureWidth;
      double right = (((Crop.PictureWidth - Crop.ShapeWidth) / 2) + Crop.PictureOffsetX) / Crop.PictureWidth;
      double top = (((Crop.PictureHeight - Crop.ShapeHeight) / 2) - Crop.PictureOffsetY) / Crop.PictureHeight;
      double bottom = (((Crop.PictureHeight - Crop.ShapeHeight) / 2) + Crop.PictureOffsetY) / Crop.PictureHeight;
      a.f.b = (int)(left * 100000);
      a.h.b = (int)(right * 100000);
      a.g.b = (int)(top * 100000);
      a.i.b = (int)(bottom * 100000);
      return a;
    }

    /// <summary>
    /// Fill-rectangle values are negated fractions of the shape: f of -10000 gives l = 0.1; with r
    /// = 0.1 and an 80 pt shape the picture is 96 pt wide, offset by 80 * (r - l) / 2 = 0.
    /// </summary>
    private void ApplyFillRect(Rectangle2 rect)
    {
      if (rect == null || owner == null)
        return;

      double l = -1 * rect.f.b / 100000d;
      double r = -1 * rect.h.b / 100000d;
      double t = -1 * rect.g.b / 100000d;
      double b = -1 * rect.i.b / 100000d;
      this.Crop.PictureWidth = this.owner.WidthInPoints * (1 + l + r);
      this.Crop.PictureHeight = this.owner.HeightInPoints * (1 + t + b);
      this.Crop.PictureOffsetX = this.owner.WidthInPoints * ((r - l) / 2);
      this.Crop.PictureOffsetY = this.owner.HeightInPoints * ((b - t) / 2);
    }

    /// <summary>
    /// Divides by the shape size rather than the picture size, then negates; the 96 pt example
    /// under ApplyFillRect gives left (8 - 0) / 80 = 0.1, written as -10000.
    /// </summary>
    private Rectangle2 CreateFillRect()
    {
      Rectangle2 a = new Rectangle2();

      if (this.owner == null || Crop.ShapeHeight == 0 || Crop.ShapeWidth == 0)
      {
        return a;
      }
      double left = (((Crop.PictureWidth - Crop.ShapeWidth) / 2) - Crop.PictureOffsetX) / Crop.ShapeWidth;
      double right = (((Crop.PictureWidth - Crop.ShapeWidth) / 2) + Crop.PictureOffsetX) / Crop.ShapeWidth;
      double top = (((Crop.PictureHeight - Crop.ShapeHeight) / 2) - Crop.PictureOffsetY) / Crop.ShapeHeight;
      double bottom = (((Crop.PictureHeight - Crop.ShapeHeight) / 2) + Crop.PictureOffsetY) / Crop.ShapeHeight;
      a.f.b = -1 * (int)(left * 100000);
      a.h.b = -1 * (int)(right * 100000);
      a.g.b = -1 * (int)(top * 100000);
      a.i.b = -1 * (int)(bottom * 100000);
      return a;
    }

    /// <summary>
    /// Copies each of the twelve tile fields from the stored tile into a new TileFill; without a
    /// stored model the new TileFill is returned as made.
    /// </summary>
    private TileFill CreateTileFill()
    {
      var rectangle = new TileFill();
      if (this.sourceModel != null)
      {
        var tile = this.sourceModel.c;
        rectangle.w = tile.w;
        rectangle.x = tile.x;
        rectangle.u = tile.u;
        rectangle.v = tile.v;
        rectangle.q = tile.q;
        rectangle.r = tile.r;
        rectangle.s = tile.s;
        rectangle.t = tile.t;
        rectangle.m = tile.m;
        rectangle.n = tile.n;
        rectangle.o = tile.o;
        rectangle.p = tile.p;
      }
      return rectangle;
    }
    #endregion

    #region Internal
    /// <summary>
    /// Shares the image byte array and deep-copies the crop; transparency, layout, z-order, alt
    /// text, the formula link, the parent and the source model are not copied, so the clone holds
    /// their defaults.
    /// </summary>
    internal PictureFormat Clone()
    {
      return new PictureFormat(PictureFormatKind.PictureShape)
      {
        brightness = this.brightness,
        contrast = this.contrast,
        colorType = this.colorType,
        crop = this.crop?.Clone(),
        imageData = this.imageData,
        formatKind = this.formatKind,
        imageType = this.imageType,
        owner = this.owner,
        transparencyColor = this.transparencyColor,
        transparentBackground = this.transparentBackground,
        isBackground = this.isBackground
      };
    }
    #endregion

    /// <summary>
    /// Rebinds the parent consulted by the inherited getters; a node of another type sets it to
    /// null.
    /// </summary>
    protected override void SetParent(IChildNode<PictureProperty> other)
    {
      this.parent = other as PictureFormat;
    }
  }
}
