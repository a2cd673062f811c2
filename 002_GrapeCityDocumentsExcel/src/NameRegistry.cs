/*
 * Keeps a set of distinct names; lookups are ordinal and case-sensitive.
 */
namespace GrapeCity.Documents.Excel {
    using System.Collections.Generic;
    internal class NameRegistry {
        public HashSet<string> Names = new HashSet<string>();
    }
}
