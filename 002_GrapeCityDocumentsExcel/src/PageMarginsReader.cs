/*
 * Reads page margins and a few page setup extras. ReadAttribute writes the six margin values into
 * a PageMargins made by Reset, and Apply stores that on worksheet.PrintSetup.Scaling. ReadProperty
 * writes best fit, border, page range and quality factor settings straight into the worksheet's
 * PrintSetup.PaperSize, which PageSetupReader also uses and which is created here when null.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    internal class PageMarginsReader : SheetPartBase
    {
        /// <summary>
        /// One logger for the class, made once in the static constructor.
        /// </summary>
        private readonly static ILogger logger;

        private readonly Worksheet2 worksheet;

        private SheetPageSetup pageSetup;

        private PageMargins margins;

        static PageMarginsReader()
        {
            PageMarginsReader.logger = LoggerFactory.a<PageMarginsReader>();
        }

        public PageMarginsReader(Worksheet2 worksheet)
            : base()
        {
            // The page setup is captured once here, so this reader does not see a later
            // replacement of PrintSetup.PaperSize.
            bool mIsTheme = worksheet.PrintSetup.PaperSize == null;
            if (mIsTheme)
            {
                worksheet.PrintSetup.PaperSize = new SheetPageSetup();
            }
            this.pageSetup = worksheet.PrintSetup.PaperSize;
            this.worksheet = worksheet;
            base.b = "pageMargins";
            c = 2;
        }

        public override void Reset()
        {
            // A new PageMargins each time; margins missing from the input keep the PageMargins
            // defaults.
            this.margins = new PageMargins();
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str == "left")
            {
                this.margins.obp = reader.aal();
            }
            else if (str == "right")
            {
                this.margins.b = reader.aal();
            }
            else if (str == "top")
            {
                this.margins.c = reader.aal();
            }
            else if (str == "bottom")
            {
                this.margins.d = reader.aal();
            }
            else if (str == "header")
            {
                this.margins.e = reader.aal();
            }
            else if (str == "footer")
            {
                this.margins.f = reader.aal();
            }
        }

        public override void ReadProperty(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            // Names are matched with Contains and checked in this order. Any name containing
            // bestFitRows, including one with a prefix, takes the first branch, and the first
            // match wins.
            bool mIsTheme1 = mIsTheme.Contains("bestFitRows");
            if (mIsTheme1)
            {
                this.pageSetup.v = reader.aaj();
            }
            else
            {
                bool mIsTheme2 = mIsTheme.Contains("bestFitColumns");
                if (mIsTheme2)
                {
                    this.pageSetup.u = reader.aaj();
                }
                else
                {
                    bool mIsTheme3 = mIsTheme.Contains("showBorder");
                    if (mIsTheme3)
                    {
                        this.pageSetup.ShowBorder = reader.aaj();
                    }
                    else
                    {
                        bool mIsTheme4 = mIsTheme.Contains("useMax");
                        if (mIsTheme4)
                        {
                            this.pageSetup.UseMax = reader.aaj();
                        }
                        else
                        {
                            bool mIsTheme5 = mIsTheme.Contains("pageRange");
                            if (mIsTheme5)
                            {
                                this.pageSetup.PageRange = reader.aam();
                            }
                            else
                            {
                                bool mIsTheme6 = mIsTheme.Contains("qualityFactor");
                                if (mIsTheme6)
                                {
                                    // A value that aak cannot read as an integer is logged as a
                                    // warning with the sheet name and skipped, leaving
                                    // QualityFactor unchanged. The other properties are not
                                    // guarded this way.
                                    try
                                    {
                                        this.pageSetup.QualityFactor = reader.aak();
                                    }
                                    catch (Exception exception)
                                    {
                                        Exception ex = exception;
                                        string str = this.worksheet.Name;
                                        LoggerExtensions.LogWarning(PageMarginsReader.logger, ex, "Invalid quality factor value in the worksheet {SheetName}. It should be an integer.", new object[] { str });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void Apply()
        {
            // Apply replaces PrintSetup.Scaling with the margins object even when no margin was
            // read.
            this.worksheet.PrintSetup.Scaling = this.margins;
        }
    }
}
