/*
 * Holds a list of values tied to an operand and returns those values as a value row. The worksheet
 * argument is not used when the values are read.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class FeatureItemList : IValueRow
    {
        private CalcOperand range;
        private System.Collections.Generic.List<object> items;
        public CalcOperand Range
        {
            get
            {
                return this.range;
            }
            set
            {
                this.range = value;
            }
        }
        public System.Collections.Generic.List<object> Items
        {
            get
            {
                return this.items;
            }
            private set
            {
                this.items = value;
            }
        }
        /// <summary>
        /// Items is set only here, through its private setter, so it is never null for callers.
        /// </summary>
        public FeatureItemList()
        {
            this.Items = new System.Collections.Generic.List<object>();
        }
        /// <summary>
        /// Returns the live Items list itself, so items added after this call also appear to the
        /// caller.
        /// </summary>
        public IEnumerable<object> GetValues(IWorksheet3 worksheet)
        {
            return this.Items;
        }
    }
}
