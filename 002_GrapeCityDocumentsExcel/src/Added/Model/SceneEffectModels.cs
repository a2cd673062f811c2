using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A preset camera of a 3-D scene (ST_PresetCameraType; parsed by name from the prst attribute).
    /// </summary>
    internal enum fuq
    {
        legacyObliqueTopLeft,
        legacyObliqueTop,
        legacyObliqueTopRight,
        legacyObliqueLeft,
        legacyObliqueFront,
        legacyObliqueRight,
        legacyObliqueBottomLeft,
        legacyObliqueBottom,
        legacyObliqueBottomRight,
        legacyPerspectiveTopLeft,
        legacyPerspectiveTop,
        legacyPerspectiveTopRight,
        legacyPerspectiveLeft,
        legacyPerspectiveFront,
        legacyPerspectiveRight,
        legacyPerspectiveBottomLeft,
        legacyPerspectiveBottom,
        legacyPerspectiveBottomRight,
        orthographicFront,
        isometricTopUp,
        isometricTopDown,
        isometricBottomUp,
        isometricBottomDown,
        isometricLeftUp,
        isometricLeftDown,
        isometricRightUp,
        isometricRightDown,
        isometricOffAxis1Left,
        isometricOffAxis1Right,
        isometricOffAxis1Top,
        isometricOffAxis2Left,
        isometricOffAxis2Right,
        isometricOffAxis2Top,
        isometricOffAxis3Left,
        isometricOffAxis3Right,
        isometricOffAxis3Bottom,
        isometricOffAxis4Left,
        isometricOffAxis4Right,
        isometricOffAxis4Bottom,
        obliqueTopLeft,
        obliqueTop,
        obliqueTopRight,
        obliqueLeft,
        obliqueRight,
        obliqueBottomLeft,
        obliqueBottom,
        obliqueBottomRight,
        perspectiveFront,
        perspectiveLeft,
        perspectiveRight,
        perspectiveAbove,
        perspectiveBelow,
        perspectiveAboveLeftFacing,
        perspectiveAboveRightFacing,
        perspectiveContrastingLeftFacing,
        perspectiveContrastingRightFacing,
        perspectiveHeroicLeftFacing,
        perspectiveHeroicRightFacing,
        perspectiveHeroicExtremeLeftFacing,
        perspectiveHeroicExtremeRightFacing,
        perspectiveRelaxed,
        perspectiveRelaxedModerately,
    }

    /// <summary>
    /// The direction a light rig shines from (ST_LightRigDirection: top left, top, top right, left, right, bottom left, bottom, bottom right).
    /// </summary>
    internal enum fus
    {
        tl,
        t,
        tr,
        l,
        r,
        bl,
        b,
        br,
    }

    /// <summary>
    /// A preset light rig of a 3-D scene (ST_LightRigType; parsed by name from the rig attribute).
    /// </summary>
    internal enum fut
    {
        legacyFlat1,
        legacyFlat2,
        legacyFlat3,
        legacyFlat4,
        legacyNormal1,
        legacyNormal2,
        legacyNormal3,
        legacyNormal4,
        legacyHarsh1,
        legacyHarsh2,
        legacyHarsh3,
        legacyHarsh4,
        threePt,
        balanced,
        soft,
        harsh,
        flood,
        contrasting,
        morning,
        sunrise,
        sunset,
        chilly,
        freezing,
        flat,
        twoPt,
        glow,
        brightRoom,
    }

    /// <summary>
    /// A preset bevel shape (ST_BevelPresetType; parsed by name from the prst attribute).
    /// </summary>
    internal enum fux
    {
        relaxedInset,
        circle,
        slope,
        cross,
        angle,
        softRound,
        convex,
        coolSlant,
        divot,
        riblet,
        hardEdge,
        artDeco,
    }

    /// <summary>
    /// A preset material of a 3-D shape (ST_PresetMaterialType; parsed by name from the prstMaterial attribute).
    /// </summary>
    internal enum fuz
    {
        legacyMatte,
        legacyPlastic,
        legacyMetal,
        legacyWireframe,
        matte,
        plastic,
        metal,
        warmMatte,
        translucentPowder,
        powder,
        dkEdge,
        softEdge,
        clear,
        flat,
        softmetal,
    }

    /// <summary>
    /// A preset shadow (ST_PresetShadowVal shdw1 to shdw20; parsed by name from the prst attribute).
    /// </summary>
    internal enum fvx
    {
        shdw1,
        shdw2,
        shdw3,
        shdw4,
        shdw5,
        shdw6,
        shdw7,
        shdw8,
        shdw9,
        shdw10,
        shdw11,
        shdw12,
        shdw13,
        shdw14,
        shdw15,
        shdw16,
        shdw17,
        shdw18,
        shdw19,
        shdw20,
    }

    /// <summary>
    /// A camera of a 3-D scene (camera): its preset, field of view, zoom and rotation.
    /// </summary>
    internal class fur
    {
        /// <summary>the rot child: the camera rotation</summary>
        public CameraRotation f;
        /// <summary>prst: the preset camera</summary>
        public fuq g;
        /// <summary>fov: the field of view, in 60000ths of a degree</summary>
        public int h;
        /// <summary>zoom: the zoom</summary>
        public PercentageValue j;
    }

    /// <summary>
    /// A light rig of a 3-D scene (lightRig): its rotation, rig type and direction.
    /// </summary>
    internal class fuu
    {
        /// <summary>the rot child: the rotation of the rig</summary>
        public CameraRotation d;
        /// <summary>rig: the preset rig</summary>
        public fut e;
        /// <summary>dir: where the light comes from</summary>
        public fus f;
    }

    /// <summary>
    /// A 3-D scene (scene3d): camera, light rig, backdrop and extensions.
    /// </summary>
    internal class fuv
    {
        /// <summary>the camera</summary>
        public fur e;
        /// <summary>the light rig</summary>
        public fuu f;
        /// <summary>the backdrop plane, or null</summary>
        public fuw g;
        /// <summary>the extension list, or null</summary>
        public ExtensionList h;
    }

    /// <summary>
    /// The backdrop plane of a 3-D scene (backdrop): its anchor point, normal and up vectors.
    /// </summary>
    internal class fuw
    {
        /// <summary>anchor</summary>
        public Point3D e;
        /// <summary>norm: the normal</summary>
        public Vector3D f;
        /// <summary>up: the up direction</summary>
        public Vector3D g;
        /// <summary>the extension list, or null</summary>
        public ExtensionList h;
    }

    /// <summary>
    /// A bevel of a 3-D shape (bevelT, bevelB): width, height (EMU) and preset.
    /// </summary>
    internal class fuy
    {
        /// <summary>w: the width</summary>
        public long d;
        /// <summary>h: the height</summary>
        public long e;
        /// <summary>prst: the preset bevel</summary>
        public fux f;
    }

    /// <summary>
    /// The 3-D properties of a shape (sp3d): depth, extrusion, contour, material, bevels and colours.
    /// </summary>
    internal class fva
    {
        /// <summary>bevelT: the top bevel</summary>
        public fuy j;
        /// <summary>bevelB: the bottom bevel</summary>
        public fuy k;
        /// <summary>extrusionClr: the extrusion colour</summary>
        public ColorChoice l;
        /// <summary>contourClr: the contour colour</summary>
        public ColorChoice m;
        /// <summary>the extension list, or null</summary>
        public ExtensionList n;
        /// <summary>z: the shape depth (EMU)</summary>
        public long o;
        /// <summary>extrusionH: the extrusion height (EMU)</summary>
        public long p;
        /// <summary>contourW: the contour width (EMU)</summary>
        public long q;
        /// <summary>prstMaterial: the preset material</summary>
        public fuz r;
    }

    /// <summary>
    /// Flat text of a 3-D scene (flatTx): the z coordinate the text is placed at.
    /// </summary>
    internal class fve
    {
        /// <summary>z</summary>
        public int b;
    }

    /// <summary>
    /// An alpha bi-level effect (alphaBiLevel): alpha at or above the threshold becomes opaque, below it transparent.
    /// </summary>
    internal class fvf
    {
        /// <summary>thresh: the luminance threshold</summary>
        public PercentageValue b;
    }

    /// <summary>
    /// An alpha ceiling effect (alphaCeiling): any alpha above zero becomes fully opaque. The element has no attributes; its presence is the setting.
    /// </summary>
    internal class fvg
    {
    }

    /// <summary>
    /// An alpha floor effect (alphaFloor): any alpha below full becomes fully transparent. The element has no attributes; its presence is the setting.
    /// </summary>
    internal class fvh
    {
    }

    /// <summary>
    /// An alpha inverse effect (alphaInv): its colour, one of the six colour models (the one that is not null).
    /// </summary>
    internal class fvi
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor g;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor h;
        /// <summary>hslClr colour</summary>
        public HslColor i;
        /// <summary>sysClr colour</summary>
        public SystemColor j;
        /// <summary>schemeClr colour</summary>
        public PresetColor k;
        /// <summary>prstClr colour</summary>
        public ColorTransforms l;
    }

    /// <summary>
    /// An alpha modulate fixed effect (alphaModFix): the amount alpha is multiplied by.
    /// </summary>
    internal class fvj
    {
        /// <summary>amt: the amount</summary>
        public PercentageValue b;
    }

    /// <summary>
    /// An alpha inset/outset effect (alphaOutset): how far the alpha is spread.
    /// </summary>
    internal class fvk
    {
        /// <summary>rad: the radius</summary>
        public long b;
    }

    /// <summary>
    /// An alpha replace effect (alphaRepl): the new alpha.
    /// </summary>
    internal class fvl
    {
        /// <summary> the alpha value</summary>
        public int c;
    }

    /// <summary>
    /// A bi-level effect (biLevel): luminance at or above the threshold becomes white, below it black.
    /// </summary>
    internal class fvm
    {
        /// <summary>thresh: the threshold</summary>
        public PercentageValue b;
    }

    /// <summary>
    /// A blur effect (blur): radius and whether the bounds grow.
    /// </summary>
    internal class fvn
    {
        /// <summary>rad: the blur radius (EMU)</summary>
        public long c;
        /// <summary>grow: whether the bounds grow by the radius</summary>
        public bool d;
    }

    /// <summary>
    /// A colour replace effect (clrRepl): the colour every pixel takes (alpha kept), one of the six colour models.
    /// </summary>
    internal class fvp
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor g;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor h;
        /// <summary>hslClr colour</summary>
        public HslColor i;
        /// <summary>sysClr colour</summary>
        public SystemColor j;
        /// <summary>schemeClr colour</summary>
        public PresetColor k;
        /// <summary>prstClr colour</summary>
        public ColorTransforms l;
    }

    /// <summary>
    /// A pair of colours (duotone): at most the first two colour children, in document order.
    /// </summary>
    internal class fvq
    {
        /// <summary>the two colours; an unread one stays null</summary>
        public ColorChoice[] c = new ColorChoice[2];
    }

    /// <summary>
    /// A glow effect (glow): radius and colour.
    /// </summary>
    internal class fvr
    {
        /// <summary>scrgbClr colour</summary>
        public RgbColor h;
        /// <summary>srgbClr colour</summary>
        public ExtendedColor i;
        /// <summary>hslClr colour</summary>
        public HslColor j;
        /// <summary>sysClr colour</summary>
        public SystemColor k;
        /// <summary>schemeClr colour</summary>
        public PresetColor l;
        /// <summary>prstClr colour</summary>
        public ColorTransforms m;
        /// <summary>rad: the glow radius (EMU)</summary>
        public long n;
    }

    /// <summary>
    /// A greyscale effect (grayscl). The element has no attributes; its presence is the setting.
    /// </summary>
    internal class fvs
    {
    }

    /// <summary>
    /// A hue/saturation/luminance effect (hsl).
    /// </summary>
    internal class fvt
    {
        /// <summary>hue: the hue shift, in 60000ths of a degree</summary>
        public int d;
        /// <summary>sat: the saturation change</summary>
        public PercentageValue e;
        /// <summary>lum: the luminance change</summary>
        public PercentageValue f;
    }

    /// <summary>
    /// An inner shadow effect (innerShdw): blur radius, distance, direction and colour.
    /// </summary>
    internal class fvu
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
    internal class fvw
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
        public int v;
        /// <summary>dist (EMU)</summary>
        public int w;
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
    internal class fvz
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
        public fvx p;
        /// <summary>dist (EMU)</summary>
        public long q;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int r;
    }

    /// <summary>
    /// A reflection effect (reflection): blur, start and end opacity and position, distance, directions, scale, skew and alignment.
    /// </summary>
    internal class fwa
    {
        /// <summary>blurRad (EMU)</summary>
        public long o;
        /// <summary>stA: the start opacity</summary>
        public PercentageValue p;
        /// <summary>stPos: the start position</summary>
        public PercentageValue q;
        /// <summary>endA: the end opacity</summary>
        public PercentageValue r;
        /// <summary>endPos: the end position</summary>
        public PercentageValue s;
        /// <summary>dist (EMU)</summary>
        public long t;
        /// <summary>dir, in 60000ths of a degree</summary>
        public int u;
        /// <summary>fadeDir, in 60000ths of a degree</summary>
        public int v;
        /// <summary>sx: the horizontal scale</summary>
        public PercentageValue w;
        /// <summary>sy: the vertical scale</summary>
        public PercentageValue x;
        /// <summary>kx: the horizontal skew angle</summary>
        public int y;
        /// <summary>ky: the vertical skew angle</summary>
        public int z;
        /// <summary>algn: the alignment</summary>
        public RectAlignment aa;
        /// <summary>rotWithShape: whether the reflection turns with the shape</summary>
        public bool ab;
    }

    /// <summary>
    /// A relative offset effect (relOff): the shift as fractions of the shape size.
    /// </summary>
    internal class fwb
    {
        /// <summary>tx: the horizontal shift</summary>
        public PercentageValue c;
        /// <summary>ty: the vertical shift</summary>
        public PercentageValue d;
    }

    /// <summary>
    /// A soft edge effect (softEdge) with its radius.
    /// </summary>
    internal class fwc
    {
        /// <summary>rad: the radius (EMU)</summary>
        public long b;
    }
}
