using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base of the three shadow effects of an effect list (innerShdw InnerShadowModel, outerShdw OuterShadowModel,
    /// prstShdw PresetShadowModel): the shape's shadow format keeps one of them.
    /// </summary>
    internal abstract class ShadowEffectBase
    {
        public ShadowEffectBase Clone()
        {
            return (ShadowEffectBase)this.MemberwiseClone();
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shadow of a shape: it keeps the shadow effect the shape was loaded with (inner, outer
    /// or preset) and writes it back into the shape's effect list.
    /// </summary>
    internal class ShapeShadow
    {
        private readonly Shape2 owner;
        private readonly object parent;
        private ShadowEffectBase model;

        public ShapeShadow(Shape2 owner, object parent)
        {
            this.owner = owner;
            this.parent = parent;
        }

        /// <summary>Loads the shadow effect (null: no shadow).</summary>
        public void baf(ShadowEffectBase a, RenderContext b)
        {
            this.model = a;
        }

        /// <summary>The shadow effect to write: the kept one, or a copy of it when b is false.</summary>
        public ShadowEffectBase bai(RenderContext a, bool b = true)
        {
            return b || this.model == null ? this.model : this.model.Clone();
        }
    }

    /// <summary>The glow of a shape: the glow effect it was loaded with, written back on save.</summary>
    internal class ShapeGlow
    {
        private readonly Shape2 owner;
        private readonly object parent;
        private ColorTransform model;

        public ShapeGlow(Shape2 owner, object parent)
        {
            this.owner = owner;
            this.parent = parent;
        }

        public void baf(ColorTransform a, RenderContext b)
        {
            this.model = a;
        }

        public ColorTransform bai(RenderContext a, bool b = true)
        {
            return b || this.model == null ? this.model : this.model.Clone();
        }
    }

    /// <summary>The soft edge of a shape: the radius it was loaded with, written back on save.</summary>
    internal class ShapeSoftEdge
    {
        private RadiusValue model;

        public void baf(RadiusValue a, RenderContext b)
        {
            this.model = a;
        }

        public RadiusValue bai(RenderContext a, bool b = true)
        {
            return b || this.model == null ? this.model : this.model.Clone();
        }
    }

    /// <summary>The reflection of a shape: the reflection effect it was loaded with, written back on save.</summary>
    internal class ShapeReflection
    {
        private readonly Shape2 owner;
        private readonly object parent;
        private GradientFillEffect model;

        public ShapeReflection(Shape2 owner, object parent)
        {
            this.owner = owner;
            this.parent = parent;
        }

        public void baf(GradientFillEffect a, RenderContext b)
        {
            this.model = a;
        }

        public GradientFillEffect bai(RenderContext a, bool b = true)
        {
            return b || this.model == null ? this.model : this.model.Clone();
        }
    }
}
