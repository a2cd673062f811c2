using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A worksheet part's records under the letters its element readers use (SheetPropertiesReader,
    /// SheetViewsReader); each letter is the named member it stands for, in the schema's order.
    /// </summary>
    internal static class SheetPartNames
    {
        /// <summary>sheetPr: the sheet's properties (Worksheet2.Protection).</summary>
        extension(WorksheetSettings properties)
        {
            /// <summary>tabColor</summary>
            public ThemeColor2 k { get => properties.Sheet; set => properties.Sheet = value; }

            /// <summary>outlinePr</summary>
            public ViewSettings l => properties.View;

            /// <summary>pageSetUpPr</summary>
            public CalculationSettings m => properties.Calc;
        }

        /// <summary>outlinePr: how the sheet's outline shows (summaryBelow and summaryRight are the row and column outlines' own).</summary>
        extension(ViewSettings outline)
        {
            /// <summary>applyStyles</summary>
            public bool b { get => outline.ShowFormulas; set => outline.ShowFormulas = value; }

            /// <summary>showOutlineSymbols</summary>
            public bool c { get => outline.ShowGridlines; set => outline.ShowGridlines = value; }

            /// <summary>summaryBelow</summary>
            public bool d { get => outline.ShowRowHeaders; set => outline.ShowRowHeaders = value; }

            /// <summary>summaryRight</summary>
            public bool e { get => outline.ShowColumnHeaders; set => outline.ShowColumnHeaders = value; }
        }

        /// <summary>pageSetUpPr: how the sheet is paged.</summary>
        extension(CalculationSettings paging)
        {
            /// <summary>fitToPage</summary>
            public bool b { get => paging.Recalculate; set => paging.Recalculate = value; }

            /// <summary>autoPageBreaks</summary>
            public bool c { get => paging.AutoCalculate; set => paging.AutoCalculate = value; }
        }

        /// <summary>sheetViews: the sheet's views.</summary>
        extension(ViewOptionsCollection views)
        {
            public List<ViewOptions> b => views.Items;
        }
    }
}
