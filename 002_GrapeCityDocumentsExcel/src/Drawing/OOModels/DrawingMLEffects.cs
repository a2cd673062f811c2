// The shadows of an effect list stand under the effect models' letter names (src/
// SceneEffectModels.cs); the JSON drawing reader (DrawingSave.ve.cs) and the XML shape parser
// (ShapeXmlParser.cs) name them by the element they read: innerShdw (InnerShadowModel), outerShdw (OuterShadowModel) and
// prstShdw (PresetShadowModel).
global using OuterShadow = GrapeCity.Documents.Excel.InnerShadowModel;
global using ReflectionEffect = GrapeCity.Documents.Excel.OuterShadowModel;
global using PresetShadow = GrapeCity.Documents.Excel.PresetShadowModel;

using System.Collections.Generic;

// DrawingML effects and the 3-D scene and shape (a:effectLst, a:scene3d, a:sp3d) as the shape
// model, the JSON drawing reader and the XML shape parser hold them. Angles are in 60000ths of a
// degree, lengths in EMUs, percentages in 1000ths of a percent.
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The preset light rigs (ST_LightRigType), in the schema's order.</summary>
    internal enum LightRigPreset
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

    /// <summary>The directions a light rig shines from (ST_LightRigDirection).</summary>
    internal enum LightDirection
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
    /// The alignments of a rectangle (ST_RectAlignment), the point a shadow or reflection is
    /// scaled and skewed about.
    /// </summary>
    internal enum RectAlignment
    {
        tl,
        t,
        tr,
        l,
        ctr,
        r,
        bl,
        b,
        br,
    }

    /// <summary>The preset cameras (ST_PresetCameraType), in the schema's order.</summary>
    internal enum CameraPreset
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

    /// <summary>A rotation in space (a:rot: latitude, longitude, revolution).</summary>
    internal class CameraRotation
    {
        /// <summary>lat</summary>
        public int d;
        /// <summary>lon</summary>
        public int e;
        /// <summary>rev</summary>
        public int f;
    }

    /// <summary>The camera of a 3-D scene (a:camera): rotation, preset, field of view, zoom.</summary>
    internal class Camera3D
    {
        /// <summary>rot</summary>
        public CameraRotation f;
        /// <summary>prst</summary>
        public CameraPreset g;
        /// <summary>fov</summary>
        public int h;
        /// <summary>zoom (100000 = 100%)</summary>
        public int j = 100000;
    }

    /// <summary>The light rig of a 3-D scene (a:lightRig): rotation, preset and direction.</summary>
    internal class LightRig
    {
        /// <summary>rot</summary>
        public CameraRotation d;
        /// <summary>rig</summary>
        public LightRigPreset e;
        /// <summary>dir</summary>
        public LightDirection f;
    }

    /// <summary>
    /// The backdrop plane of a 3-D scene (a:backdrop): its anchor point, normal and up vectors
    /// (x, y, z in EMUs) and extensions.
    /// </summary>
    internal class Backdrop
    {
        /// <summary>anchor</summary>
        public Point3D e;
        /// <summary>norm</summary>
        public Vector3D f;
        /// <summary>up</summary>
        public Vector3D g;
        /// <summary>extLst</summary>
        public ExtensionList h;
    }

    /// <summary>A 3-D scene (a:scene3d): camera, light rig, backdrop, extensions.</summary>
    internal class Scene3D
    {
        /// <summary>camera</summary>
        public Camera3D e;
        /// <summary>lightRig</summary>
        public LightRig f;
        /// <summary>backdrop</summary>
        public Backdrop g;
        /// <summary>extLst</summary>
        public ExtensionList h;
    }

    /// <summary>A bevel of a 3-D shape (a:bevelT, a:bevelB): width, height and preset.</summary>
    internal class Bevel2
    {
        /// <summary>w</summary>
        public long d = 76200;
        /// <summary>h</summary>
        public long e = 76200;
        /// <summary>prst</summary>
        public BevelPreset f = BevelPreset.circle;
    }

    /// <summary>
    /// The 3-D properties of a shape (a:sp3d): bevels, extrusion and contour colours and sizes,
    /// depth and material.
    /// </summary>
    internal class Shape3D
    {
        /// <summary>bevelT</summary>
        public Bevel2 j;
        /// <summary>bevelB</summary>
        public Bevel2 k;
        /// <summary>extrusionClr</summary>
        public ColorChoice l;
        /// <summary>contourClr</summary>
        public ColorChoice m;
        /// <summary>extLst</summary>
        public ExtensionList n;
        /// <summary>z</summary>
        public long o;
        /// <summary>extrusionH</summary>
        public long p;
        /// <summary>contourW</summary>
        public long q;
        /// <summary>prstMaterial</summary>
        public MaterialPreset r = MaterialPreset.warmMatte;
    }

    /// <summary>A depth (a z coordinate in EMUs).</summary>
    internal class DepthValue
    {
        /// <summary>z</summary>
        public long b;
    }

    /// <summary>An effect element without settings (e.g. a:grayscl).</summary>
    internal class EmptyElement
    {
    }

    /// <summary>A line element without settings.</summary>
    internal class EmptyLine
    {
    }

    /// <summary>A marker element without settings.</summary>
    internal class EmptyMarker
    {
    }

    /// <summary>An effect with an amount (amt, 100000 = 100%).</summary>
    internal class AmountEffect
    {
        /// <summary>amt</summary>
        public int b;
    }

    /// <summary>A soft edge (a:softEdge): its radius in EMUs.</summary>
    internal class RadiusValue
    {
        /// <summary>rad</summary>
        public long b;

        public RadiusValue Clone()
        {
            return (RadiusValue)this.MemberwiseClone();
        }
    }

    /// <summary>An alpha modulation with a fixed amount (a).</summary>
    internal class AlphaModulation
    {
        /// <summary>a</summary>
        public int c = 100000;
    }

    /// <summary>A black and white threshold effect (thresh).</summary>
    internal class ThresholdEffect
    {
        /// <summary>thresh</summary>
        public int b;
    }

    /// <summary>A blur (a:blur): radius and whether the bounds grow.</summary>
    internal class BlurEffect
    {
        /// <summary>rad</summary>
        public long c;
        /// <summary>grow</summary>
        public bool d = true;
    }

    /// <summary>A glow (a:glow): its colour (one of the six kinds) and radius.</summary>
    internal class ColorTransform
    {
        /// <summary>scrgbClr</summary>
        public RgbColor h;
        /// <summary>srgbClr</summary>
        public ExtendedColor i;
        /// <summary>hslClr</summary>
        public HslColor j;
        /// <summary>sysClr</summary>
        public SystemColor k;
        /// <summary>schemeClr</summary>
        public PresetColor l;
        /// <summary>prstClr</summary>
        public ColorTransforms m;
        /// <summary>rad</summary>
        public long n;

        public ColorTransform Clone()
        {
            return (ColorTransform)this.MemberwiseClone();
        }
    }

    /// <summary>A hue, saturation and luminance change (a:hsl).</summary>
    internal class HslAdjust
    {
        /// <summary>hue</summary>
        public int d;
        /// <summary>sat</summary>
        public int e;
        /// <summary>lum</summary>
        public int f;
    }

    /// <summary>A brightness and contrast change (bright, contrast).</summary>
    internal class BrightnessContrast
    {
        /// <summary>bright</summary>
        public int c;
        /// <summary>contrast</summary>
        public int d;
    }

    /// <summary>
    /// A reflection (a:reflection): blur, start and end alpha and positions, distance,
    /// direction, fade direction, scale, skew, alignment.
    /// </summary>
    internal class GradientFillEffect
    {
        /// <summary>blurRad</summary>
        public long o;
        /// <summary>stA</summary>
        public int p = 100000;
        /// <summary>stPos</summary>
        public int q;
        /// <summary>endA</summary>
        public int r;
        /// <summary>endPos</summary>
        public int s = 100000;
        /// <summary>dist</summary>
        public long t;
        /// <summary>dir</summary>
        public int u;
        /// <summary>fadeDir</summary>
        public int v = 5400000;
        /// <summary>sx</summary>
        public int w = 100000;
        /// <summary>sy</summary>
        public int x = 100000;
        /// <summary>kx</summary>
        public int y;
        /// <summary>ky</summary>
        public int z;
        /// <summary>algn</summary>
        public RectAlignment aa = RectAlignment.b;
        /// <summary>rotWithShape</summary>
        public bool ab = true;

        public GradientFillEffect Clone()
        {
            return (GradientFillEffect)this.MemberwiseClone();
        }
    }

    /// <summary>A relative offset (tx, ty).</summary>
    internal class OffsetEffect
    {
        /// <summary>tx</summary>
        public int c;
        /// <summary>ty</summary>
        public int d;
    }

    /// <summary>A tint (a:tint): hue and amount.</summary>
    internal class HueSaturation
    {
        /// <summary>hue</summary>
        public int c;
        /// <summary>amt</summary>
        public int d;
    }

    /// <summary>
    /// The effect list of a shape (a:effectLst): glow, the three shadow kinds, reflection and
    /// soft edge.
    /// </summary>
    internal class EffectList
    {
        /// <summary>blur</summary>
        public BlurEffect i;
        /// <summary>fillOverlay</summary>
        public FillOverlay j;
        /// <summary>glow</summary>
        public ColorTransform k;
        /// <summary>innerShdw</summary>
        public InnerShadowModel l;
        /// <summary>outerShdw</summary>
        public OuterShadowModel m;
        /// <summary>prstShdw</summary>
        public PresetShadowModel n;
        /// <summary>reflection</summary>
        public GradientFillEffect o;
        /// <summary>softEdge</summary>
        public RadiusValue p;
    }

    /// <summary>
    /// A theme colour (a:schemeClr): the scheme slot and the changes applied to it, each kind in the
    /// order it comes (ColorTransformLists); ai keeps them as one list in reading order.
    /// </summary>
    internal class PresetColor : GrapeCity.Documents.Excel.ColorTransformLists
    {
        /// <summary>val</summary>
        public PresetColorName bf;
        /// <summary>the colour changes (tint, shade, lumMod ...)</summary>
        public List<FactorTransform> ai = new List<FactorTransform>();
    }

    /// <summary>A preset colour of an effect (a:prstClr); the effects carry it as read.</summary>
    internal partial class ColorTransforms
    {
    }
}
