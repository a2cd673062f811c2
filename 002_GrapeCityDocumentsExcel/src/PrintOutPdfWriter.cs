using System;
using GrapeCity.Documents.Excel.PDF;
using GrapeCity.Documents.Pdf;
using System.IO;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Prints a workbook by rendering it to PDF in memory and sending that PDF to a System.Drawing
  /// printer.
  /// </summary>
  internal class PrintOutPdfWriter : PrintOutWriterBase, IDisposable
  {
    #region PrintOutWriterBase members

public void PrintOut(Workbook workbook, PdfExporterBase exporter, PrintOutOptions options, int? index=null)
    {
      SystemPrintDocument spd = new SystemPrintDocument
      {
        settings = new System.Drawing.Printing.PrinterSettings(),
        pageSettings = new System.Drawing.Printing.PageSettings()
      };

      spd.settings.PrinterName = options.ActivePrinter;
      spd.settings.Copies = (short)options.Copies;
      spd.settings.Collate = options.Collate;
      spd.settings.Duplex = options.Duplex;

      // Null leaves the collation choice to the print document; true asks for copies to be
      // collated manually.
      spd.ManualCollation = options.NeedsManualCollation ? (bool?)true : null;

      // A null index prints the active sheet's page setup; otherwise it uses the indexed
      // worksheet.
      IPageSetup sheet =
          (index == null) ? workbook.ActiveSheet.PageSetup : workbook.Worksheets[(int)index].PageSetup;

      bool landscape = (sheet.Orientation == PageOrientation.Landscape);
      // PaperWidth and PaperHeight are scaled by 100 to match System.Drawing paper units. For
      // example, 8.5 becomes 850.
      int width = (int)(sheet.PaperWidth * 100);
      int height = (int)(sheet.PaperHeight * 100);
      SetPaperSource(landscape, sheet.PaperSize, width, height, spd.pageSettings, spd.settings.PaperSizes, options.PaperSourceName, spd.settings.PaperSources, spd.settings.PrinterName);

      // 一旦PDFを作る
      MemoryStream ms = new MemoryStream();
      // The PDF is built after the paper is chosen, so the hard margins of the selected paper
      // apply.
      exporter.SaveAsPdfForPrint(ms, workbook, options, spd.pageSettings.HardMarginY, spd.pageSettings.HardMarginX, index);
      GrapeCity.Documents.Pdf.EldeRaDocument pdf = new GrapeCity.Documents.Pdf.EldeRaDocument(GrapeCity.Documents.Excel.PDF.PdfExporter.LicenseKey);
      pdf.PdfFontFormat = GrapeCity.Documents.Pdf.PdfFontFormat.Type0Identity;
      pdf.Load(ms);
      spd.pdf = pdf;

      // Each PDF page is scaled to fit the printable area, because the page margins are set to
      // zero.
      spd.printUsingPdfOption = GrapeCity.Documents.Excel.PDF.PrintUsingPdfOption.FitToPrintableArea;
      spd.Print();
    }

    private void SetPaperSource(bool landscape, PaperSize paperSize, int width, int height, System.Drawing.Printing.PageSettings pageSettings, System.Drawing.Printing.PrinterSettings.PaperSizeCollection paperSizes, string paperSourceName, System.Drawing.Printing.PrinterSettings.PaperSourceCollection paperSources, string printerName)
    {
      // A user-defined size is matched by exact width and height; if nothing matches, the
      // printer's default paper stays.
      if (paperSize == PaperSize.User)
      {
        //PaperSettingオブジェクトとPageSettingのPaperSizeは、PaperNameではなく、KindかWidth, Heightで比較する
        foreach (System.Drawing.Printing.PaperSize paper in paperSizes) {
          if ((paper.Width == width) && (paper.Height == height))
          {
            pageSettings.PaperSize = paper;
            break;
          }
        }
      }
      else
      {
        // Standard sizes are matched by PaperKind, relying on PaperSize values matching PaperKind
        // numbering.
        var paper= paperSizes.Cast<System.Drawing.Printing.PaperSize>().Where(p=>p.Kind==(System.Drawing.Printing.PaperKind)paperSize).FirstOrDefault();
        if (paper!=null)
        {
          pageSettings.PaperSize=paper;
        }
      }
      pageSettings.Landscape = landscape;
      System.Drawing.Printing.Margins margins = pageSettings.Margins;
      // Margins are zeroed because the PDF already carries the sheet's own margins.
      margins.Left = 0;
      margins.Top = 0;
      margins.Right = 0;
      margins.Bottom = 0;

      // A tray name is compared without regard to case, and a name the printer does not list
      // throws instead of quietly using the default tray.
      if (!string.IsNullOrEmpty(paperSourceName))
      {
        System.Drawing.Printing.PaperSource paperSourceFound = null;
        foreach (System.Drawing.Printing.PaperSource source in paperSources)
        {
          if (string.Equals(source.SourceName, paperSourceName, StringComparison.OrdinalIgnoreCase))
          {
            paperSourceFound = source;
            break;
          }
        }
        if (paperSourceFound == null)
        {
          throw new ArgumentException($"Paper source '{paperSourceName}' not found for printer '{printerName}'.");
        }
        pageSettings.PaperSource = paperSourceFound;
      }
    }

    #endregion

    #region IDisposable

    protected virtual void Dispose(bool disposing)
    {
     
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
