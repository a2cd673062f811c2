/*
 * Pairs a key, label and target kind with a StyleTable, and turns the table's entries into a
 * CellRange3 on request. GetStyles picks cell, row or column entries by the flags it receives.
 */
using System;
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel
{
    internal class StyleScope
    {
        private string key;

        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }

        private string label;

        public string Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }

        private StyleTargets scope;

        public StyleTargets Scope
        {
            get
            {
                return this.scope;
            }
            set
            {
                this.scope = value;
            }
        }

        public StyleTable Styles = new StyleTable();

        /// <summary>
        /// Flags are tested in the order cell, row, column, and only the first one set is used. If
        /// none is set, the result is null. Row and column requests return the table's own objects,
        /// so edits to the result change the table.
        /// </summary>
        public CellRange3 GetStyles(StyleTargets styleType)
        {
            CellRange3 result = null;
            if ((styleType & StyleTargets.CellStyle) == StyleTargets.CellStyle)
            {
                // Keys are sorted so that ranges are added in ascending order. For keys {5, 2},
                // the ranges 2 to 3 and then 5 to 6 are added.
                List<int> keys = new List<int>(this.Styles.CellStyles.Keys);
                keys.Sort();
                result = new CellRange3();
                foreach (int index in keys)
                {
                    FormattedRange range = new FormattedRange();
                    range.Set(index, (index + 1));
                    range.Formatting = this.Styles.CellStyles[index].ae();
                    result.Add(range, true);
                }
            }
            else if ((styleType & StyleTargets.RowStyle) == StyleTargets.RowStyle)
            {
                result = this.Styles.RowStyles;
            }
            else if ((styleType & StyleTargets.ColumnStyle) == StyleTargets.ColumnStyle)
            {
                result = this.Styles.ColumnStyles;
            }

            return result;
        }
    }
}
