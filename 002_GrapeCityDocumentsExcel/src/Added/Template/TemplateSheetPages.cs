namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The page a template sheet prints on, as the processor splits a report by paper size: the
    /// printable area of the sheet's page setup in points (the paper, turned for landscape, less
    /// the left and right and the top and bottom margins) and the print scale in percent (100 when
    /// the sheet is fitted to pages rather than scaled).
    /// </summary>
    internal static class TemplateSheetPages
    {
        private const double PointsPerInch = 72d;

        extension(Worksheet3 sheet)
        {
            public SizeD GetPageSize()
            {
                PageSetupImpl setup = new PageSetupImpl(sheet as IWorksheet2);
                bool landscape = setup.Orientation == PageOrientation.Landscape;
                double paperWidth = (landscape ? setup.PaperHeight : setup.PaperWidth) * PointsPerInch;
                double paperHeight = (landscape ? setup.PaperWidth : setup.PaperHeight) * PointsPerInch;
                return new SizeD(paperWidth - setup.LeftMargin - setup.RightMargin, paperHeight - setup.TopMargin - setup.BottomMargin);
            }

            public int GetPrintZoom()
            {
                PageSetupImpl setup = new PageSetupImpl(sheet as IWorksheet2);
                return setup.IsPercentScale ? setup.Zoom : 100;
            }
        }
    }
}
