/*
 * Hashes a string by folding each UTF-16 code unit into a 32-bit value: XOR the unit in, then
 * multiply by a fixed constant.
 */
namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Computes a hash code for a string.
    /// </summary>
    internal sealed class StringHasher
    {
        internal static uint ComputeHash(string s)
        {
            uint num = 0u;
            // null hashes to 0, while an empty string returns the starting constant unchanged.
            if (s != null)
            {
                num = 2166136261u;
                for (int index = 0; index < s.Length; ++index)
                    num = ((uint)s[index] ^ num) * 16777619U;
            }
            return num;
        }
    }
}
