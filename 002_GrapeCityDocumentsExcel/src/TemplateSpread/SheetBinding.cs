/*
 * Pairs a worksheet with an optional CellFormatList<CellKey> and turns a row and column into an
 * index through whichever of the two is available.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class SheetBinding
    {
        private Worksheet3 sheet;

        private CellFormatList<CellKey> cellMap;

        public Worksheet3 Sheet
        {
            get
            {
                return this.sheet;
            }
            private set
            {
                this.sheet = value;
            }
        }

        public CellFormatList<CellKey> CellMap
        {
            get
            {
                return this.cellMap;
            }
            private set
            {
                this.cellMap = value;
            }
        }

        /// <summary>
        /// The constructor takes a Worksheet2 but stores it through the Worksheet3 Sheet property.
        /// ResolveIndex casts it back to Worksheet2.
        /// </summary>
        public SheetBinding(Worksheet2 sheet, CellFormatList<CellKey> cellMap)
        {
            this.Sheet = sheet;
            this.CellMap = cellMap;
        }

        /// <summary>
        /// When a cell map is present, the index comes from CellMap.Positions. Without one, the
        /// method asks the sheet's Charts through GetCellIndex.
        /// </summary>
        public int ResolveIndex(int row, int column)
        {
            if (this.CellMap != null)
            {
                return this.CellMap.Positions.c(row, column);
            }

            return (this.Sheet as Worksheet2).Charts.GetCellIndex(row, column);
        }
    }
}
