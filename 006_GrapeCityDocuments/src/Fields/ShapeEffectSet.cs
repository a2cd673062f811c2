/*
 * Collects the effects of a Word ShapeEffects into one object. The constructor tests each source
 * effect and builds the matching wrapper only when its checks pass. An effect that fails stays
 * null, so every property can return null and callers must test before use. shared and layout are
 * used only to build the overlay fill.
 */
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    internal class ShapeEffectSet
    {
        private readonly BlurEffect blur;

        private readonly FillBlend fillBlend;

        private readonly GlowEffect glow;

        private readonly InnerShadowEffect innerShadow;

        private readonly OuterShadowEffect outerShadow;

        private readonly PresetShadowEffect presetShadow;

        private readonly ReflectionEffect reflection;

        private readonly SoftEdgeEffect softEdge;

        internal BlurEffect Blur
        {
            get
            {
                return this.blur;
            }
        }

        internal FillBlend FillBlend
        {
            get
            {
                return this.fillBlend;
            }
        }

        internal GlowEffect Glow
        {
            get
            {
                return this.glow;
            }
        }

        internal InnerShadowEffect InnerShadow
        {
            get
            {
                return this.innerShadow;
            }
        }

        internal OuterShadowEffect OuterShadow
        {
            get
            {
                return this.outerShadow;
            }
        }

        internal PresetShadowEffect PresetShadow
        {
            get
            {
                return this.presetShadow;
            }
        }

        internal ReflectionEffect Reflection
        {
            get
            {
                return this.reflection;
            }
        }

        internal SoftEdgeEffect SoftEdge
        {
            get
            {
                return this.softEdge;
            }
        }

        internal ShapeEffectSet(ShapeEffects effects, SharedObject shared, ShapeLayoutInfo layout)
        {
            Blur blur = effects.Blur;
            // Blur and soft edge need only e to be true on the source.
            if (blur.e)
            {
                this.blur = new BlurEffect(blur);
            }
            FillOverlay overlay = effects.FillOverlay;
            // The overlay needs e on both the overlay and its Fill, and then FillStyle.Create must
            // return non-null; a null result leaves fillBlend null even though the overlay passed
            // its checks.
            if (overlay.e && overlay.Fill.e)
            {
                FillStyle fill = FillStyle.Create(overlay.Fill, shared, layout);
                if (fill != null)
                {
                    this.fillBlend = new FillBlend(fill, overlay.BlendMode);
                }
            }
            Glow glow = effects.Glow;
            // Glow, inner shadow, outer shadow and preset shadow also require Color.e, so their
            // constructors convert only colors that pass this test.
            if (glow.e && glow.Color.e)
            {
                this.glow = new GlowEffect(glow);
            }
            InnerShadow innerShadow = effects.InnerShadow;
            if (innerShadow.e && innerShadow.Color.e)
            {
                this.innerShadow = new InnerShadowEffect(innerShadow);
            }
            OuterShadow shadow = effects.Shadow;
            // HasValue is checked here because OuterShadowEffect reads Alignment.Value, which
            // throws for a null alignment; Reflection below has the same guard.
            if (shadow.e && shadow.Alignment.HasValue && shadow.Color.e)
            {
                this.outerShadow = new OuterShadowEffect(shadow);
            }
            PresetShadow presetShadow = effects.PresetShadow;
            // A NoShadow preset is treated as absent, so PresetShadow returns null for it.
            if (presetShadow.e && presetShadow.Type != PresetShadowType.NoShadow && presetShadow.Color.e)
            {
                this.presetShadow = new PresetShadowEffect(presetShadow);
            }
            Reflection reflection = effects.Reflection;
            if (reflection.e && reflection.Alignment.HasValue)
            {
                this.reflection = new ReflectionEffect(reflection);
            }
            SoftEdge softEdge = effects.SoftEdge;
            if (softEdge.e)
            {
                this.softEdge = new SoftEdgeEffect(softEdge);
            }
        }
    }
}
