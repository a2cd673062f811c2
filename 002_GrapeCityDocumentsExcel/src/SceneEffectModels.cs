using GrapeCity.Documents.Excel.Drawing.OOModels;

// DrawingML effect models that the drawing model builds (picture effects) and reads back
// (shape shadows).
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An alpha modulate fixed effect (alphaModFix): the amount alpha is multiplied by.
    /// </summary>
    internal class AlphaModFixModel
    {
        /// <summary>amt: the amount</summary>
        public PercentageValue b;
    }

    /// <summary>
    /// A bi-level effect (biLevel): luminance at or above the threshold becomes white, below it black.
    /// </summary>
    internal class BiLevelModel
    {
        /// <summary>thresh: the threshold</summary>
        public PercentageValue b;
    }

    /// <summary>
    /// A greyscale effect (grayscl). The element has no attributes; its presence is the setting.
    /// </summary>
    internal class GrayscaleModel
    {
    }

    /// <summary>
    /// An inner shadow effect (innerShdw): blur radius, distance, direction and colour.
    /// </summary>
    internal class InnerShadowModel : ShadowEffectBase
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor j;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor k;
        /// <summary>hslClr colour</summary>
        public HslColor l;
        /// <summary>sysClr colour</summary>
        public SystemColor m;
        /// <summary>schemeClr colour</summary>
        public PresetColor n;
        /// <summary>prstClr colour</summary>
        public ColorTransforms o;
        /// <summary>blurRad (EMU)</summary>
        public long p;
        /// <summary>dist (EMU)</summary>
        public long q;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int r;
    }

    /// <summary>
    /// An outer shadow effect (outerShdw): blur, distance, direction, scale, skew, alignment and colour.
    /// </summary>
    internal class OuterShadowModel : ShadowEffectBase
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor p;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor q;
        /// <summary>hslClr colour</summary>
        public HslColor r;
        /// <summary>sysClr colour</summary>
        public SystemColor s;
        /// <summary>schemeClr colour</summary>
        public PresetColor t;
        /// <summary>prstClr colour</summary>
        public ColorTransforms u;
        /// <summary>blurRad (EMU)</summary>
        public long v;
        /// <summary>dist (EMU)</summary>
        public long w;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int x;
        /// <summary>sx: the horizontal scale</summary>
        public PercentageValue y;
        /// <summary>sy: the vertical scale</summary>
        public PercentageValue z;
        /// <summary>kx: the horizontal skew angle</summary>
        public int aa;
        /// <summary>ky: the vertical skew angle</summary>
        public int ab;
        /// <summary>algn: the alignment of the shadow</summary>
        public RectAlignment ac;
        /// <summary>rotWithShape: whether the shadow turns with the shape</summary>
        public bool ad;
    }

    /// <summary>
    /// A preset shadow effect (prstShdw): preset, distance, direction and colour.
    /// </summary>
    internal class PresetShadowModel : ShadowEffectBase
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor j;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor k;
        /// <summary>hslClr colour</summary>
        public HslColor l;
        /// <summary>sysClr colour</summary>
        public SystemColor m;
        /// <summary>schemeClr colour</summary>
        public PresetColor n;
        /// <summary>prstClr colour</summary>
        public ColorTransforms o;
        /// <summary>prst: the preset shadow</summary>
        public ShadowPreset p;
        /// <summary>dist (EMU)</summary>
        public long q;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int r;
    }
}
