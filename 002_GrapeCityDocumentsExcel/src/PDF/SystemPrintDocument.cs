using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>How a PDF page is placed on the printed sheet.</summary>
    internal enum PrintUsingPdfOption
    {
        /// <summary>At its own size from the sheet's top-left corner.</summary>
        ActualSize,

        /// <summary>Scaled, keeping its proportions, to the printer's printable area.</summary>
        FitToPrintableArea,
    }

    /// <summary>
    /// Sends the pages of a PDF (Workbook.PrintOut's export) to a printer: each page is drawn as a
    /// picture at the printer's resolution. With ManualCollation the copies are printed one set
    /// after the other by this document instead of the printer.
    /// </summary>
    internal class SystemPrintDocument : PrintDocument
    {
        public System.Drawing.Printing.PrinterSettings settings;

        public System.Drawing.Printing.PageSettings pageSettings;

        public EldeRaDocument pdf;

        public PrintUsingPdfOption printUsingPdfOption;

        /// <summary>True: the copies are collated here; null: as the printer settings say.</summary>
        public bool? ManualCollation { get; set; }

        private readonly List<byte[]> pages = new List<byte[]>();

        private int nextPage;

        private int copiesLeft;

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            this.PrinterSettings = this.settings;
            this.DefaultPageSettings = this.pageSettings;
            if (this.ManualCollation == true)
            {
                this.copiesLeft = this.settings.Copies;
                this.PrinterSettings.Copies = 1;
            }
            else
            {
                this.copiesLeft = 1;
            }
            this.pages.Clear();
            int dpi = this.pageSettings.PrinterResolution == null || this.pageSettings.PrinterResolution.X <= 0
                ? 300
                : this.pageSettings.PrinterResolution.X;
            SaveAsImageOptions options = new SaveAsImageOptions { Resolution = dpi, Print = true };
            this.pdf.SaveAsImage(OutputRange.All, options, (bitmap, pageIndex, index) =>
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.SaveAsPng(stream);
                    this.pages.Add(stream.ToArray());
                }
            });
            this.nextPage = 0;
            base.OnBeginPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            if (this.pages.Count == 0)
            {
                e.HasMorePages = false;
                return;
            }
            using (MemoryStream stream = new MemoryStream(this.pages[this.nextPage]))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
            {
                // Page units are hundredths of an inch; the picture's size comes from its resolution.
                float width = image.Width * 100f / image.HorizontalResolution;
                float height = image.Height * 100f / image.VerticalResolution;
                if (this.printUsingPdfOption == PrintUsingPdfOption.FitToPrintableArea)
                {
                    System.Drawing.RectangleF area = e.PageSettings.PrintableArea;
                    if (e.PageSettings.Landscape)
                    {
                        area = new System.Drawing.RectangleF(area.Y, area.X, area.Height, area.Width);
                    }
                    float scale = System.Math.Min(area.Width / width, area.Height / height);
                    e.Graphics.DrawImage(image, 0f, 0f, width * scale, height * scale);
                }
                else
                {
                    e.Graphics.DrawImage(image, 0f, 0f, width, height);
                }
            }
            this.nextPage++;
            if (this.nextPage >= this.pages.Count)
            {
                this.copiesLeft--;
                this.nextPage = 0;
            }
            e.HasMorePages = this.copiesLeft > 0;
        }

        protected override void OnEndPrint(PrintEventArgs e)
        {
            this.pages.Clear();
            base.OnEndPrint(e);
        }
    }
}
