using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The drawn parts of a cell's view beside its text, in the order the other version's cell
    /// renderer draws them (its button cell type's buttons, data bar, icon, sparkline, outline
    /// controls): the HTML export draws a cell that has one as a picture of its view
    /// (HtmlSheetExporter.FillCell). Each is null while the cell's layout draws no such part.
    /// </summary>
    internal abstract partial class CellView
    {
        /// <summary>The cell's data bar, as its conditional formats give it (ConditionalFormat.DataBar).</summary>
        public DataBarRule DataBar;

        /// <summary>The sparkline drawn in the cell.</summary>
        public ISparkline Sparkline;

        /// <summary>The buttons of the cell's button cell type, left to right.</summary>
        public List<GrapeCity.Documents.Excel.AutoIo.Styles.CellButton> Buttons;
    }
}
