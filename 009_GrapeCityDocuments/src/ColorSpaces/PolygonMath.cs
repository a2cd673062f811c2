using System.IO;

namespace GrapeCity.Documents.ColorSpaces
{
    /// <summary>
    /// Small helpers of the content and annotation code: bit flags kept in an int, and copying
    /// streams.
    /// </summary>
    internal static class PolygonMath
    {
        /// <summary>Returns true when all the bits of mask are set in flags.</summary>
        internal static bool HasAll(int flags, int mask) => (flags & mask) == mask;

        /// <summary>Sets (value true) or clears the bits of mask in flags.</summary>
        internal static void SetBits(ref int flags, int mask, bool value)
        {
            if (value)
                flags |= mask;
            else
                flags &= ~mask;
        }

        /// <summary>Copies the rest of src (from its position) to dest; with closeSource, src is disposed after.</summary>
        internal static void CopyFrom(Stream src, Stream dest, bool closeSource) => GrapeCity.Documents.Fonts.BitFlags.CopyStream(src, dest, closeSource);
    }
}
