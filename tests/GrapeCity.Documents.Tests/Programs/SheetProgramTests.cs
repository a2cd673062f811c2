using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Pdf;
using Xunit;

namespace GrapeCity.Documents.Tests.Programs
{
    /// <summary>Program 008 and the workbook's save to PDF with a page setup.</summary>
    [Collection("programs")]
    public class SheetProgramTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("jobs").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private static string[] PageTexts(string path)
        {
            var doc = new EldeRaDocument();
            using var fs = File.OpenRead(path);
            doc.Load(fs);
            return doc.Pages.Select(p => p.GetText()).ToArray();
        }

        [Fact]
        public void SheetToPdf_RepeatsTitlesAndNumbersEachPage()
        {
            ProgramRunner.Run("SheetToPdf", "008_part", _dir, "", "MonthlyClass6thAttendance.xlsx", "school-logo.png");

            var pages = PageTexts(Path.Combine(_dir, "MonthyClass6thAttendance.pdf"));
            // 16 pages of the attendance sheet, then the notes sheet, which keeps its own footer.
            Assert.Equal(17, pages.Length);
            for (int i = 0; i < 16; i++)
            {
                Assert.Contains($"{i + 1} of 17", pages[i]);
                // Rows 1:6 and columns A:B repeat: the school's name and the first pupil on each page;
                // columns AH:AK and row 47 repeat too: the totals and the attendance percentage.
                Assert.Contains("Greenfield Primary School", pages[i]);
                Assert.Contains("Aisha Khan", pages[i]);
                Assert.Contains("Attendance %", pages[i]);
                Assert.Contains("83.9", pages[i]);
            }
            Assert.Contains("Register kept by the class teacher.", pages[16]);
        }

        [Fact]
        public void Save_Pdf_BreaksRowsIntoPagesWithTheTitleRowOnEach()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Range["A1"].Value = "Register";
            for (int row = 2; row <= 120; row++)
            {
                sheet.Range[$"A{row}"].Value = row * 10;
            }
            sheet.Range["B120"].Formula = "=SUM(A2:A119)";
            sheet.PageSetup.PrintTitleRows = "$1:$1";
            sheet.PageSetup.CenterFooter = "&P of &N";
            var path = Path.Combine(_dir, "built.pdf");
            workbook.Save(path);

            var pages = PageTexts(path);
            Assert.True(pages.Length > 1);
            for (int i = 0; i < pages.Length; i++)
            {
                Assert.Contains($"{i + 1} of {pages.Length}", pages[i]);
                Assert.Contains("Register", pages[i]);
            }
            Assert.Contains("71390", pages[^1]);
        }
    }
}
