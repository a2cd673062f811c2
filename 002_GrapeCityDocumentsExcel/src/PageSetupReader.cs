/*
 * Reads pageSetup attributes and the customPaperSize property straight into the worksheet's
 * SheetPageSetup, which Reset takes from PrintSetup.PaperSize and creates when null. The class has
 * no Apply, because every value is written as soon as it is read. Enum-valued attributes are
 * matched by name, ignoring case. Some numeric attributes are adjusted at their own case, and DPI
 * values are mapped through GetPrintDpi.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class PageSetupReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;

        private SheetPageSetup pageSetup;

        public PageSetupReader(Worksheet2 worksheet)
            : base()
        {
            this.worksheet = worksheet;
            base.b = "pageSetup";
            c = 2;
        }

        public override void Reset()
        {
            // ReadAttribute and ReadProperty both use pageSetup, which only this method assigns.
            bool mIsTheme = this.worksheet.PrintSetup.PaperSize == null;
            if (mIsTheme)
            {
                this.worksheet.PrintSetup.PaperSize = new SheetPageSetup();
            }
            this.pageSetup = this.worksheet.PrintSetup.PaperSize;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            switch (str)
            {
                case "paperSize":
                    {
                        int mNum = 0;
                        // A value that is not an integer leaves mNum at 0, and 0 is turned into 1,
                        // so paperSize "abc" and "0" both store (PaperSize)1.
                        int.TryParse(reader.aam(), out mNum);
                        if (mNum == 0)
                        {
                            mNum = 1;
                        }
                        this.pageSetup.obq = (PaperSize)mNum;
                        return;
                    }
                case "scale":
                    {
                        // scale is stored as read, without the clamping used for fitToWidth and
                        // fitToHeight.
                        this.pageSetup.Scale = reader.aak();
                        return;
                    }
                case "firstPageNumber":
                    {
                        // The value is read as a 64-bit number so that one above int.MaxValue can
                        // be wrapped into the int range: 4294967295 becomes 4294967295 -
                        // 4294967296 = -1. Convert.ToInt64 throws FormatException for non-numeric
                        // text.
                        long mNum1 = Convert.ToInt64(reader.aam());
                        bool mIsTheme1 = mNum1 <= (long)2147483647;
                        if (mIsTheme1)
                        {
                            this.pageSetup.FirstPageNumber = (int)mNum1;
                        }
                        else
                        {
                            this.pageSetup.FirstPageNumber = (int)(mNum1 - (long)4294967296);
                        }
                        return;
                    }
                case "fitToWidth":
                    {
                        // Negative counts are raised to 0, so fitToWidth -2 stores 0.
                        this.pageSetup.FitToPagesWide = Math.Max(0, reader.aak());
                        return;
                    }
                case "fitToHeight":
                    {
                        this.pageSetup.FitToPagesTall = Math.Max(0, reader.aak());
                        return;
                    }
                case "pageOrder":
                    {
                        this.pageSetup.PageOrder = (PageOrder)Enum.Parse(typeof(PageOrder), reader.aam(), true);
                        return;
                    }
                case "orientation":
                    {
                        string _String = reader.aam();
                        // default, in any casing, means Portrait. Any other text must name a
                        // PageOrientation2 member, ignoring case, or Enum.Parse throws
                        // ArgumentException.
                        bool mIsTheme2 = string.Compare("default", _String, StringComparison.OrdinalIgnoreCase) == 0;
                        if (mIsTheme2)
                        {
                            this.pageSetup.Orientation = PageOrientation2.Portrait;
                        }
                        else
                        {
                            this.pageSetup.Orientation = (PageOrientation2)Enum.Parse(typeof(PageOrientation2), _String, true);
                        }
                        return;
                    }
                case "usePrinterDefaults":
                    {
                        this.pageSetup.UsePrinterDefaults = reader.aaj();
                        return;
                    }
                case "blackAndWhite":
                    {
                        this.pageSetup.BlackAndWhite = reader.aaj();
                        return;
                    }
                case "draft":
                    {
                        this.pageSetup.Draft = reader.aaj();
                        return;
                    }
                // cellComments and errors are parsed the same way, into CommentPlacement and
                // ErrorDisplayMode.
                case "cellComments":
                    {
                        this.pageSetup.PrintComments = (CommentPlacement)Enum.Parse(typeof(CommentPlacement), reader.aam(), true);
                        return;
                    }
                case "useFirstPageNumber":
                    {
                        this.pageSetup.UseFirstPageNumber = reader.aaj();
                        return;
                    }
                case "errors":
                    {
                        this.pageSetup.PrintErrors = (ErrorDisplayMode)Enum.Parse(typeof(ErrorDisplayMode), reader.aam(), true);
                        return;
                    }
                case "horizontalDpi":
                    {
                        // Both DPI attributes go through GetPrintDpi, so values outside its list
                        // become Dpi600.
                        this.pageSetup.HorizontalDpi = PageSetupReader.GetPrintDpi(reader.aak());
                        return;
                    }
                case "verticalDpi":
                    {
                        this.pageSetup.VerticalDpi = PageSetupReader.GetPrintDpi(reader.aak());
                        return;
                    }
                case "copies":
                    {
                        // copies is stored as read, with no range check.
                        this.pageSetup.Copies = reader.aak();
                        return;
                    }
            }
        }

        public override void ReadProperty(JsonReader reader)
        {
            // mIsTheme keeps aah at entry, and the loop below ends at the EndObject with that same
            // aah.
            int mIsTheme = reader.aah();
            string str = reader.aao() as string;
            bool mIsTheme1 = str == "customPaperSize";
            if (mIsTheme1)
            {
                // Moves past the property name. If the value is not an object, nothing changes,
                // not even the paper size.
                reader.aai();
                bool mIsTheme2 = reader.aaq() == JsonTokenType.StartObject;
                if (mIsTheme2)
                {
                    // Paper size is set to User as soon as the object starts, even if the object
                    // holds no width or height.
                    this.pageSetup.obq = PaperSize.User;
                    while (reader.aai())
                    {
                        bool mIsTheme3 = reader.aaq() == JsonTokenType.EndObject && mIsTheme == reader.aah();
                        if (mIsTheme3)
                        {
                            break;
                        }
                        bool mIsTheme4 = reader.aaq() == JsonTokenType.PropertyName;
                        if (mIsTheme4)
                        {
                            string mIsTheme5 = reader.aao() as string;
                            string str1 = mIsTheme5;
                            if (str1 == "width")
                            {
                                // Width and height are divided by 100 before they are stored, so
                                // 2100 becomes 21.
                                this.pageSetup.PaperWidth = reader.aal() / 100;
                            }
                            else
                            {
                                if (str1 != "height")
                                {
                                    continue;
                                }
                                this.pageSetup.PaperHeight = reader.aal() / 100;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a DPI number to the PrintDpi member of the same value. Any other number, such as
        /// 150 or 0, gets Dpi600, the same result as 600 itself.
        /// </summary>
        private static PrintDpi GetPrintDpi(int dpi)
        {
            PrintDpi item;
            switch (dpi)
            {
                case 72:
                    {
                        item = PrintDpi.Dpi72;
                        break;
                    }
                case 96:
                    {
                        item = PrintDpi.Dpi96;
                        break;
                    }
                case 144:
                    {
                        item = PrintDpi.Dpi144;
                        break;
                    }
                case 200:
                    {
                        item = PrintDpi.Dpi200;
                        break;
                    }
                case 300:
                    {
                        item = PrintDpi.Dpi300;
                        break;
                    }
                case 600:
                    {
                        item = PrintDpi.Dpi600;
                        break;
                    }
                case 1200:
                    {
                        item = PrintDpi.Dpi1200;
                        break;
                    }
                case 2400:
                    {
                        item = PrintDpi.Dpi2400;
                        break;
                    }
                default:
                    {
                        item = PrintDpi.Dpi600;
                        break;
                    }
            }
            return item;
        }
    }
}
