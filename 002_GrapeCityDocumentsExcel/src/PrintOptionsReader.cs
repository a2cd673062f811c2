/*
 * Reads printOptions into a GridPrintOptions made by Reset, and keeps row and column header
 * settings in two int fields. On Apply it stores the options on worksheet.PrintSetup.Orientation
 * and writes those header values into g and h.
 */
namespace GrapeCity.Documents.Excel
{
    internal class PrintOptionsReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;

        private GridPrintOptions options;

        private int rowHeader;

        private int columnHeader;

        public PrintOptionsReader(Worksheet2 worksheet)
            : base()
        {
            // The header fields start at 1 here and are changed only by the reads below; Reset
            // leaves them alone.
            this.rowHeader = 1;
            this.columnHeader = 1;
            this.worksheet = worksheet;
            base.b = "printOptions";
            c = 2;
        }

        public override void Reset()
        {
            this.options = new GridPrintOptions();
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str == "gridLines")
            {
                this.options.nnu = reader.aaj();
            }
            else if (str == "gridLinesSet")
            {
                this.options.PrintGridlines_Set = reader.aaj();
            }
            else if (str == "headings")
            {
                bool mIsTheme1 = reader.aaj();
                // headings sets both header fields to 2 when true and to 1 when false.
                // showRowHeader and showColumnHeader set them one at a time, and whichever value
                // is read later wins.
                this.rowHeader = (mIsTheme1 ? 2 : 1);
                this.columnHeader = (mIsTheme1 ? 2 : 1);
            }
            else if (str == "horizontalCentered")
            {
                this.options.e = reader.aaj();
            }
            else if (str == "verticalCentered")
            {
                this.options.f = reader.aaj();
            }
        }

        public override void ReadProperty(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str == "showRowHeader")
            {
                this.rowHeader = reader.aak();
                return;
            }
            if (str == "showColumnHeader")
            {
                this.columnHeader = reader.aak();
            }
        }

        public override void Apply()
        {
            this.worksheet.PrintSetup.Orientation = this.options;
            // The header values are written after the options are stored, into the same options
            // field.
            this.options.g = this.rowHeader;
            this.options.h = this.columnHeader;
        }
    }
}
