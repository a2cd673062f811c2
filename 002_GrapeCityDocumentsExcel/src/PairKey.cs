/*
 * Pairs two BorderPosition values as one key compared field by field.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    struct PairKey : IEquatable<PairKey>
    {
        public BorderPosition First, Second;

        public bool Equals(PairKey o) => o.First == First && o.Second == Second;
    }
}
