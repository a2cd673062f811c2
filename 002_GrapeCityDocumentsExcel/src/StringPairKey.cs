/*
 * A mutable string pair usable as a hash key. Equals compares both fields ordinally, and
 * GetHashCode mixes both with multiply-and-add, so instances with equal First and Second match,
 * null fields included. Changing a field after insertion into a hashed collection changes its
 * hash.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class StringPairKey
    {
        public string Second;

        public string First;

        public override bool Equals(object obj)
        {
            if (!(obj is StringPairKey tKey))
                return false;
            return this.Second == tKey.Second && this.First == tKey.First;
        }

        public StringPairKey()
        {

        }

        public StringPairKey(string first, string second)
        {
            this.First = first;
            this.Second = second;
        }

        public override int GetHashCode()
        {
            int tHash = 523252594;
            tHash = tHash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Second);
            tHash = tHash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(First);
            return tHash;
        }
    }
}
