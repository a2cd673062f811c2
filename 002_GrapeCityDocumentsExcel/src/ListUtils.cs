using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>List helpers of the JSON readers: a validation rule met again merges its ranges into the rule that stands (WorkbookJsonSerializer).</summary>
    internal static class ListUtils
    {
        /// <summary>Appends the items to the list, in their order.</summary>
        public static void b<T>(IList<T> target, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                target.Add(item);
            }
        }
    }
}
