using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A range's address as a form control stores it (its linked cell, its list's range): the areas as
    /// GetAddress gives them, each with the range's sheet name in front when that sheet is not the given one.
    /// </summary>
    internal partial class RangeImpl
    {
        /// <summary>
        /// The areas' reference (as GetAddress(4)), each area prefixed with this range's sheet name
        /// ('Sheet 2'!$A$1, quoted when the name needs it) when the range is on another sheet than sheet.
        /// </summary>
        public string GetAddress(bool rowAbsolute, bool columnAbsolute, ReferenceStyle referenceStyle, IRange relativeTo, IWorksheet sheet)
        {
            if (sheet == null || ReferenceEquals(sheet, this.sheet))
            {
                return this.GetAddress(rowAbsolute, columnAbsolute, referenceStyle, relativeTo);
            }
            string name = this.sheet.Name;
            string prefix = (CellReference.NeedsQuotes(name) ? "'" + name.Replace("'", "''") + "'" : name) + "!";
            int baseRow = relativeTo != null ? relativeTo.Row : 0;
            int baseColumn = relativeTo != null ? relativeTo.Column : 0;
            StringBuilder text = new StringBuilder();
            foreach (CellRange5 area in this.areas)
            {
                if (text.Length > 0)
                {
                    text.Append(',');
                }
                text.Append(prefix);
                text.Append(referenceStyle == ReferenceStyle.R1C1
                    ? FormatR1C1(area, rowAbsolute, columnAbsolute, baseRow, baseColumn)
                    : FormatA1(area, rowAbsolute, columnAbsolute));
            }
            return text.ToString();
        }

        /// <summary>The address with the sheet name when on another sheet (GetAddress with five arguments).</summary>
        public string a(bool rowAbsolute, bool columnAbsolute, ReferenceStyle referenceStyle, IRange relativeTo, IWorksheet sheet)
        {
            return this.GetAddress(rowAbsolute, columnAbsolute, referenceStyle, relativeTo, sheet);
        }
    }
}
