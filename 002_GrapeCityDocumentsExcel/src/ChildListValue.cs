using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An array property of a feature property bag (an "a" element): the values it holds in order,
    /// bag references among them. The writer calls the list a and the name b; the control mapper
    /// calls the list Bags.
    /// </summary>
    internal class ChildListValue : ValueBase
    {
        private readonly List<ValueBase> items = new List<ValueBase>();

        public List<ValueBase> Items => items;

        public List<ValueBase> Bags => items;

        public List<ValueBase> a => items;

        public string b => PropertyName;

        public override ValueKind DataType => ValueKind.Array;

        /// <summary>
        /// Clones each value, so the copy can be edited without changing the original.
        /// </summary>
        public override ValueBase Clone()
        {
            ChildListValue copy = new ChildListValue() { PropertyName = PropertyName };
            foreach (ValueBase item in items)
            {
                copy.items.Add(item != null ? item.Clone() : null);
            }
            return copy;
        }
    }
}
