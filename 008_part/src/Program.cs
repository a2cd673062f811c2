using GrapeCity.Documents.Excel;

class Program
{
    static void Main(string[] args)
    {
        Workbook workbook = new Workbook();
        // The file is opened from the working directory by a relative name, and the settings below
        // apply only to the first worksheet.
        workbook.Open("MonthlyClass6thAttendance.xlsx");

        IWorksheet worksheet = workbook.Worksheets[0];

        // Gridlines are turned off so the PDF shows only the sheet's own borders.
        worksheet.PageSetup.PrintGridlines = false;

        //page header/footer

        //The string &P of &N is identified as follows: &P represents the page number, and &N represents the total number
        //of pages. By using this string, the resulting footer will display information about the current page number
        //and the total number of pages, we can get the result, the example is "2 of 4" and so on. (2 represents the page
        //number and the 4 represents the total number pages.

        //The string &G is an Excel picture placeholder, a special string. It is used as a placeholder for inserting an
        //image into the page header or footer. When you use "&G" in a page header or footer, it allows you to reference
        //a picture that you want to include in your printouts.

        //In the context of page setup or header/footer setup, you might use "&G" as part of a custom header or footer 
        //string. It signifies where the image should be placed. This placeholder is particularly useful when you want
        //to include a logo, watermark, or any other image that should appear consistently across multiple pages of your
        //printout.

        //setup the page footer for the bottom, and the &P will setup the page number, the &N will setup the total pages as
        //well

        worksheet.PageSetup.RightFooter = "&P of &N";

        //setup the picture for the right header
        //&G is an Excel picture placeholder

        worksheet.PageSetup.RightHeader = "&G";

        //set up page header picture filename with the image path is enough. large size of the image can not fit
        //the page header, so you should set width and height of the picture with relevant smaller values, or post source
        //image with smaller size.

        worksheet.PageSetup.RightHeaderPicture.Filename = "school-logo.png";
        // Width and height replace the image's own size so the logo fits the header band; changing
        // one without the other can distort the logo.
        worksheet.PageSetup.RightHeaderPicture.Width = 120;
        worksheet.PageSetup.RightHeaderPicture.Height = 100;

        //There are four margins affect the whole pages, top, left, right, bottom. SetUp the value to fit the header and footer
        //total height, get result PDF document keep the sheet content away from the header and footer

        worksheet.PageSetup.TopMargin = 20;
        // Margins apply to every page, so title and tail rows and columns must fit inside what
        // remains.
        worksheet.PageSetup.LeftMargin = 20;
        worksheet.PageSetup.RightMargin = 20;
        // The bottom margin matches the top one and reserves space below the content for the
        // "&P of &N" footer.
        worksheet.PageSetup.BottomMargin = 20;



        //send title columns recur in each page, we can use the absolute address for PageSetup.PrintTitleColumns
        //which is the second page with the repeat columns.

        worksheet.PageSetup.PrintTitleColumns = "$A:$B";

        //send title rows recur in each page, we can use the absolute address for PageSetup.PrintTitleRows
        //which is the second page with the repeat rows.

        worksheet.PageSetup.PrintTitleRows = "$1:$6";

        //send tail columns recur in each page, we can use the absolute address for PageSetup.PrintTailColumns
        //which is the second page has the repeat columns.

        worksheet.PageSetup.PrintTailColumns = "$AH:$AK";

        //send tail rows recur in each page, we can use the absolute address for PageSetup.PrintTailRows
        //which is the second page has the repeat rows.

        worksheet.PageSetup.PrintTailRows = "$47:$47";

        // The .pdf extension is what selects PDF output here, so the page setup above shapes the
        // saved pages; the file name differs from the input name.
        workbook.Save("MonthyClass6thAttendance.pdf");
    }
}
