namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The vertical metrics BitmapRenderer reads when it draws vertical runs: whether the font has
    /// vertical metrics (vmtx) and vertical origins (VORG) to load, and the vertical origin of a
    /// font without them. The renderer's versions name them HasVerticalMetrics/fixMetrics
    /// and DefaultVerticalAdvance.
    /// </summary>
    public partial class Font
    {
        /// <summary>True when the font has a vmtx table.</summary>
        internal bool HasVerticalMetrics => HasVheaTable;

        internal bool fixMetrics => HasVheaTable;

        /// <summary>
        /// The distance in font units from the vertical origin down to the baseline of a glyph of a
        /// font without vertical metrics: the ascender, so the em box hangs from the origin.
        /// </summary>
        internal int DefaultVerticalAdvance => HorizontalAscender;
    }
}
