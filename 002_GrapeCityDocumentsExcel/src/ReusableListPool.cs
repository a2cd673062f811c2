using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Manages a very small pool of reusable lists.
    /// Use a list pool if you need to allocate and discard many lists continually,
    /// as it can significantly reduce the garbage collector load and decrease the chance of CPU pauses.
    /// </summary>
    internal static class ReusableListPool
    {
        /// <summary>
        /// Each thread holds at most one spare list, so no locking is needed.
        /// </summary>
        [ThreadStatic] private static List<FormattedSection> s_pool;

        public static List<FormattedSection> Take()
        {
            if (s_pool != null)
            {
                var item = s_pool;
                // Cleared so that the same list cannot be handed out twice.
                s_pool = null;

                return item;
            }

            return new List<FormattedSection>();
        }

        /// <summary>
        /// A later Return replaces any list already held. The list is not cleared here, so the
        /// caller has to clear it.
        /// </summary>
        public static void Return(List<FormattedSection> list)
        {
            s_pool = list;
        }
    }
}
