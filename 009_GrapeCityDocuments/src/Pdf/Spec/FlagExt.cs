namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>Bits of an int of state flags (the m_PdfFlags of wrappers).</summary>
    public static class FlagExt
    {
        public static bool GetFlag(this int flags, int mask) => (flags & mask) != 0;

        public static void SetFlag(this ref int flags, int mask, bool on)
        {
            flags = on ? flags | mask : flags & ~mask;
        }
    }
}
