/*
 * Holds two ints; Equals compares both fields directly, without boxing.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    struct IntPair : IEquatable<IntPair>
    {
        public int First;
        public int Second;

        public bool Equals(IntPair other)
        {
            return First == other.First && Second == other.Second;
        }
    }
}
