using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Pdf.Recognition
{
    /// <summary>
    /// The settings of table extraction: the smallest rows and columns, and the gaps that split
    /// the text of a table area into rows and columns.
    /// </summary>
    public class TableExtractOptions
    {
        /// <summary>
        /// The settings used where none are given.
        /// </summary>
        public static readonly TableExtractOptions Default = new TableExtractOptions();

        /// <summary>
        /// Gets or sets the smallest height of a row; lower bands join the row before them.
        /// </summary>
        public float MinimumRowHeight { get; set; } = 2f;

        /// <summary>
        /// Gets or sets the smallest width of a column; narrower bands join the column before them.
        /// </summary>
        public float MinimumColWidth { get; set; } = 2f;

        /// <summary>
        /// Gets or sets the gap between rows, as a part of the usual line height, from which text
        /// is split into rows.
        /// </summary>
        public float CoefMinimumDistanceBetweenRows { get; set; } = 0.5f;

        /// <summary>
        /// Gets or sets the gap between columns, as a part of the usual character width, from
        /// which text is split into columns.
        /// </summary>
        public float CoefMinimumDistanceBetweenCols { get; set; } = 1.5f;

        /// <summary>
        /// Gives the smallest vertical gap that separates two rows, from the heights of the text
        /// lines in the table area.
        /// </summary>
        public virtual float GetMinimumDistanceBetweenRows(IEnumerable<float> rowHeights)
        {
            return Median(rowHeights) * CoefMinimumDistanceBetweenRows;
        }

        /// <summary>
        /// Gives the smallest horizontal gap that separates two columns, from the widths of the
        /// characters in the table area.
        /// </summary>
        public virtual float GetMinimumDistanceBetweenCols(IEnumerable<float> charWidths)
        {
            return Median(charWidths) * CoefMinimumDistanceBetweenCols;
        }

        /// <summary>
        /// The middle of the positive values, 0 when there are none.
        /// </summary>
        private static float Median(IEnumerable<float> values)
        {
            var sorted = values.Where(v => v > 0).OrderBy(v => v).ToList();
            if (sorted.Count == 0)
                return 0;
            int mid = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2;
        }
    }
}
