namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The page a template sheet prints on, as the processor splits a report by paper size: the
    /// printable area of the sheet's page setup in points (the paper, turned for landscape, less
    /// the left and right and the top and bottom margins) and the print scale in percent (100 when
    /// the sheet is fitted to pages rather than scaled); and the rows printed at the top and at
    /// the bottom of every page (GetPrintHeader, GetPrintFooter) as runs of rows.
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
    
        extension(Worksheet2 sheet)
        {
            /// <summary>The rows printed at the top of every page (the sheet's print title rows) as runs of rows.</summary>
            public LabelList<int> GetPrintHeader()
            {
                return RowRuns(new PageSetupImpl(sheet).PrintTitleRows);
            }

            /// <summary>The rows printed at the bottom of every page (the sheet's print tail rows) as runs of rows.</summary>
            public LabelList<int> GetPrintFooter()
            {
                return RowRuns(new PageSetupImpl(sheet).PrintTailRows);
            }
        }

        extension<T>(LabelList<T> runs)
        {
            /// <summary>The number of runs (h).</summary>
            public int Count => runs.Count;
        }

        /// <summary>The row runs of a rows text such as "$1:$6" or "Sheet1!$1:$2,$8:$9" (1-based rows in the text).</summary>
        private static LabelList<int> RowRuns(string text)
        {
            LabelList<int> runs = new LabelList<int>(0, false);
            if (string.IsNullOrEmpty(text))
            {
                return runs;
            }
            foreach (string area in text.Split(','))
            {
                string rows = area;
                int bang = rows.LastIndexOf('!');
                if (bang >= 0)
                {
                    rows = rows.Substring(bang + 1);
                }
                string[] parts = rows.Replace("$", string.Empty).Split(':');
                int first;
                int last;
                if (parts.Length == 0 || !int.TryParse(parts[0].Trim(), out first))
                {
                    continue;
                }
                if (parts.Length < 2 || !int.TryParse(parts[1].Trim(), out last))
                {
                    last = first;
                }
                runs.Add(new LabelSpan<int> { Start = first - 1, End = last, Label = 0 }, true);
            }
            return runs;
        }
    }
}
