// The layout properties of a chartex series (cx:layoutPr, OOModels.ShapeProperties) and the
// entries of a shape effect set (OOModels.ShapeEffectSet), with the copies their owners make.
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>How the labels of parent nodes are laid out (ST_ParentLabelLayout).</summary>
    internal enum LabelAlignment2
    {
        none,
        banner,
        overlapping,
    }

    /// <summary>The parent label layout of a treemap series (cx:parentLabelLayout val).</summary>
    internal class ParentLabelLayout
    {
        /// <summary>val</summary>
        public LabelAlignment2 b = LabelAlignment2.overlapping;

        public ParentLabelLayout Clone()
        {
            return (ParentLabelLayout)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// What a box and whisker series shows (cx:visibility): connector lines, mean line, mean
    /// marker, inner points and outliers.
    /// </summary>
    internal class StatisticsVisibility
    {
        /// <summary>connectorLines</summary>
        public bool k;
        /// <summary>meanLine</summary>
        public bool m;
        /// <summary>meanMarker</summary>
        public bool o;
        /// <summary>nonoutliers</summary>
        public bool q;
        /// <summary>outliers</summary>
        public bool s;

        public StatisticsVisibility Clone()
        {
            return (StatisticsVisibility)this.MemberwiseClone();
        }
    }

    /// <summary>An entry of a series' layout properties (cx:layoutPr), copied with them.</summary>
    internal class GeometrySettings
    {
        public GeometrySettings Clone()
        {
            return (GeometrySettings)this.MemberwiseClone();
        }
    }

    /// <summary>An entry of a series' layout properties (cx:layoutPr), copied with them.</summary>
    internal class ReflectionSettings
    {
        public ReflectionSettings Clone()
        {
            return (ReflectionSettings)this.MemberwiseClone();
        }
    }

    /// <summary>An entry of a series' layout properties (cx:layoutPr), copied with them.</summary>
    internal class SceneSettings
    {
        public SceneSettings Clone()
        {
            return (SceneSettings)this.MemberwiseClone();
        }
    }

    /// <summary>The id of a data set a chartex series takes its values from (cx:dataId val).</summary>
    internal class DataId
    {
        /// <summary>val</summary>
        public uint b;

        public uint Id
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public DataId Clone()
        {
            return (DataId)this.MemberwiseClone();
        }
    }

    /// <summary>A soft edge of an effect set: its radius in EMUs.</summary>
    internal class GlowEffect
    {
        /// <summary>rad</summary>
        public long b;

        public GlowEffect Clone()
        {
            return (GlowEffect)this.MemberwiseClone();
        }
    }

    /// <summary>The line settings of an outline format, carried with it (OutlineFormat.LineSettings).</summary>
    internal class LineSettings
    {
    }

    /// <summary>The protection of a shape of the chartex model (Protection), carried with the shape.</summary>
    internal class ShapeProtection
    {
    }

    /// <summary>A fill effect of an effect set.</summary>
    internal class FillEffect
    {
        public FillEffect Clone()
        {
            return (FillEffect)this.MemberwiseClone();
        }
    }

    /// <summary>A text effect of an effect set.</summary>
    internal class TextEffect
    {
        public TextEffect Clone()
        {
            return (TextEffect)this.MemberwiseClone();
        }
    }

    /// <summary>A shadow effect of an effect set.</summary>
    internal class ShadowEffect
    {
        public ShadowEffect Clone()
        {
            return (ShadowEffect)this.MemberwiseClone();
        }
    }

    /// <summary>A soft edge effect of an effect set.</summary>
    internal class SoftEdgeEffect
    {
        public SoftEdgeEffect Clone()
        {
            return (SoftEdgeEffect)this.MemberwiseClone();
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>A paragraph of a drawing element's text, copied with the element.</summary>
    internal class ParagraphItem
    {
        public ParagraphItem Clone()
        {
            return (ParagraphItem)this.MemberwiseClone();
        }
    }
}
