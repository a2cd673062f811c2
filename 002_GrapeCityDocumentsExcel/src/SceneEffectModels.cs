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
        public PercentageValue Amount;
    }

    /// <summary>
    /// A bi-level effect (biLevel): luminance at or above the threshold becomes white, below it black.
    /// </summary>
    internal class BiLevelModel
    {
        /// <summary>thresh: the threshold</summary>
        public PercentageValue Threshold;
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
        public RgbColor ScRgbClr;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor SRgbClr;
        /// <summary>hslClr colour</summary>
        public HslColor HslClr;
        /// <summary>sysClr colour</summary>
        public SystemColor SysClr;
        /// <summary>schemeClr colour</summary>
        public PresetColor SchemeClr;
        /// <summary>prstClr colour</summary>
        public ColorTransforms PrstClr;
        /// <summary>blurRad (EMU)</summary>
        public long BlurRadius;
        /// <summary>dist (EMU)</summary>
        public long Distance;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int Direction;
    }

    /// <summary>
    /// An outer shadow effect (outerShdw): blur, distance, direction, scale, skew, alignment and colour.
    /// </summary>
    internal class OuterShadowModel : ShadowEffectBase
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor ScRgbClr;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor SRgbClr;
        /// <summary>hslClr colour</summary>
        public HslColor HslClr;
        /// <summary>sysClr colour</summary>
        public SystemColor SysClr;
        /// <summary>schemeClr colour</summary>
        public PresetColor SchemeClr;
        /// <summary>prstClr colour</summary>
        public ColorTransforms PrstClr;
        /// <summary>blurRad (EMU)</summary>
        public long BlurRadius;
        /// <summary>dist (EMU)</summary>
        public long Distance;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int Direction;
        /// <summary>sx: the horizontal scale</summary>
        public PercentageValue ScaleX;
        /// <summary>sy: the vertical scale</summary>
        public PercentageValue ScaleY;
        /// <summary>kx: the horizontal skew angle</summary>
        public int SkewX;
        /// <summary>ky: the vertical skew angle</summary>
        public int SkewY;
        /// <summary>algn: the alignment of the shadow</summary>
        public RectAlignment Alignment;
        /// <summary>rotWithShape: whether the shadow turns with the shape</summary>
        public bool RotateWithShape;
    }

    /// <summary>
    /// A preset shadow effect (prstShdw): preset, distance, direction and colour.
    /// </summary>
    internal class PresetShadowModel : ShadowEffectBase
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor ScRgbClr;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor SRgbClr;
        /// <summary>hslClr colour</summary>
        public HslColor HslClr;
        /// <summary>sysClr colour</summary>
        public SystemColor SysClr;
        /// <summary>schemeClr colour</summary>
        public PresetColor SchemeClr;
        /// <summary>prstClr colour</summary>
        public ColorTransforms PrstClr;
        /// <summary>prst: the preset shadow</summary>
        public ShadowPreset Preset;
        /// <summary>dist (EMU)</summary>
        public long Distance;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int Direction;
    }
}
