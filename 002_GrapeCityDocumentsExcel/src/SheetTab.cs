using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a tab of a worksheet.
    /// </summary>
    internal class SheetTab : ISheetTab
    {
        private IWorksheet2 worksheet;

        /// <summary>
        /// Gets the index of the object.
        /// </summary>
        public int Index => this.worksheet.Workbook.SheetTabs.IndexOf(this.worksheet);

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        public string Name => this.worksheet.Name;
        public SheetTabType SheetType
        {
            get
            {
                // Any outline level other than the three checked falls back to TableSheet.
                if (worksheet.OutlineLevel == (int)SheetTabType.TableSheet)
                {
                    return SheetTabType.TableSheet;
                }
                if (worksheet.OutlineLevel == (int)SheetTabType.GanttSheet)
                {
                    return SheetTabType.GanttSheet;
                }
                if (worksheet.OutlineLevel == (int)SheetTabType.ReportSheet)
                {
                    return SheetTabType.ReportSheet;
                }

                return SheetTabType.TableSheet;
            }
        }

        public SheetTab(IWorksheet2 worksheet)
        {
            this.worksheet = worksheet;
        }

    }
}
