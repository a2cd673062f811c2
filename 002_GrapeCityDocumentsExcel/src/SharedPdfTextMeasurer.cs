/*
 * Measures text with a PDF page renderer, so layout code can size strings without a screen
 * graphics device. Instance gives each thread its own measurer, because the backing field is
 * thread-static. The renderer behind a measurer is built lazily on a fresh one-page PDF document.
 * It is rebuilt whenever the workbook's fonts folder path no longer equals the path recorded at
 * the last build. MeasureText, MeasureTextWithOptions and Graphics all go through that renderer.
 */
using GrapeCity.Documents.Pdf;
using System;

namespace GrapeCity.Documents.Excel
{
  internal class SharedPdfTextMeasurer : TextMeasurerBase
  {
    #region TextMeasurerBase members

    /// <summary>
    /// ThreadStatic gives each thread its own copy of this field, so each thread creates and keeps
    /// a separate measurer; the lock only surrounds that creation.
    /// </summary>
    [ThreadStatic]private static SharedPdfTextMeasurer _proxy;
    private static readonly object _syncRoot = new object();

    public static SharedPdfTextMeasurer Instance
    {
      get
      {
        if (_proxy == null)
        {
          lock (_syncRoot)
          {
            if (_proxy == null)
            {
              _proxy = new SharedPdfTextMeasurer();
            }
          }
        }
        return _proxy;
      }
    }

    private TextMeasurerBase _gdiGraphicsProxy;
    private string _fontsFolderPath;

    /// <summary>
    /// Rebuilt when it is null or when IsSameFontsFolder reports a change, e.g. after
    /// Workbook.FontsFolderPath is set to another folder; the previous page and renderer are
    /// dropped.
    /// </summary>
    private TextMeasurerBase GdiGraphicsProxy
    {
      get
      {
        if (_gdiGraphicsProxy == null || !IsSameFontsFolder())
        {
          Page page = new GrapeCity.Documents.Pdf.EldeRaDocument(GrapeCity.Documents.Excel.PDF.PdfExporter.LicenseKey){PdfFontFormat = GrapeCity.Documents.Pdf.PdfFontFormat.Type0Identity}.Pages.Add();
          _gdiGraphicsProxy = new GrapeCity.Documents.Excel.PDF.PdfPageRenderer(page, GrapeCity.Documents.Excel.PDF.PdfExporter.GetFontCollection(), null, null, false);
          // The exporter's folder path is recorded, and the next call compares it with
          // Workbook.FontsFolderPath.
          _fontsFolderPath = GrapeCity.Documents.Excel.PDF.PdfExporter.FontsFolderPath;
        }
        return _gdiGraphicsProxy;
      }
    }

    public RenderTarget Graphics
    {
      get
      {
        return GdiGraphicsProxy.Graphics;
      }
    }

    private SharedPdfTextMeasurer()
    {
    }

    /// <summary>
    /// A null recorded path matches a null or empty workbook path, while a non-null recorded path
    /// must equal the workbook path exactly. Example: recorded null and workbook "" gives true, but
    /// recorded "" and workbook null gives false.
    /// </summary>
    private bool IsSameFontsFolder()
    {
      if (_fontsFolderPath == null)
      {
        if (string.IsNullOrEmpty(GrapeCity.Documents.Excel.Workbook.FontsFolderPath))
        {
          return true;
        }
      }
      else
      {
        if (_fontsFolderPath == GrapeCity.Documents.Excel.Workbook.FontsFolderPath)
        {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Forwards to the current renderer, which is first rebuilt if the fonts folder has changed.
    /// </summary>
    public  SizeD MeasureText(string text, double fontSizeInPoint, bool isBold, bool paperRendering)
    {
      return GdiGraphicsProxy.MeasureText(text, fontSizeInPoint, isBold, paperRendering);
    }

    public SizeD MeasureTextWithOptions(string text, FontInfo2 font, object textOptions = null, bool paperRendering = false, double angle = 0)
    {
      return GdiGraphicsProxy.MeasureTextWithOptions(text, font, textOptions, paperRendering, angle);
    }
    #endregion
  }
}
