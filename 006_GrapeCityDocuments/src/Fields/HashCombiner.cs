namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Folds values into a running hash code, one at a time, so that a hash built from the same
    /// values in the same order is always the same (equal objects give equal hashes).
    /// </summary>
    internal static class HashCombiner
    {
        /// <summary>
        /// Folds another hash code into a running one.
        /// </summary>
        public static int Combine(int hash, int value)
        {
            unchecked
            {
                return hash * 31 + value;
            }
        }

        /// <summary>
        /// Folds a value's hash code into a running one; null counts as 0.
        /// </summary>
        public static int Combine(object value, int hash)
        {
            return Combine(hash, value == null ? 0 : value.GetHashCode());
        }
    }
}
