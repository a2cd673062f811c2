/*
 * Collects five lists of effects (fill, text, shadow, glow and soft edge), all created empty by
 * the constructor. ColorEntry2 holds one set. Clone builds a copy with new lists whose elements
 * are each cloned, so adding, removing or editing effects on the copy leaves the source set as it
 * was.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ShapeEffectSet
    {
        private List<FillEffect> fillEffects;
        private List<TextEffect> textEffects;
        private List<ShadowEffect> shadowEffects;
        private List<GlowEffect> glowEffects;
        private List<SoftEdgeEffect> softEdgeEffects;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeEffectSet" /> class.
        /// </summary>
        public ShapeEffectSet()
        {
            // Creating all five lists up front lets effects be added without null checks. Clone
            // still accepts a list that was later set to null.
            this.softEdgeEffects = new List<SoftEdgeEffect>();
            this.glowEffects = new List<GlowEffect>();
            this.shadowEffects = new List<ShadowEffect>();
            this.textEffects = new List<TextEffect>();
            this.fillEffects = new List<FillEffect>();
        }

        public ShapeEffectSet Clone()
        {
            // MemberwiseClone alone would leave both objects pointing at the same five lists, so
            // each list is rebuilt below.
            var result = (ShapeEffectSet)this.MemberwiseClone();
            if (this.fillEffects != null)
            {
                result.fillEffects = new List<FillEffect>();
                // Each element's own Clone is called. For example, a source with two fill effects
                // gives a copy with two new fill effect objects, not the same two.
                foreach (var v in this.fillEffects)
                {
                    result.fillEffects.Add(v.Clone());
                }
            }

            if (this.textEffects != null)
            {
                result.textEffects = new List<TextEffect>();
                foreach (var v in this.textEffects)
                {
                    result.textEffects.Add(v.Clone());
                }
            }

            if (this.shadowEffects != null)
            {
                result.shadowEffects = new List<ShadowEffect>();
                foreach (var v in this.shadowEffects)
                {
                    result.shadowEffects.Add(v.Clone());
                }
            }

            if (this.glowEffects != null)
            {
                result.glowEffects = new List<GlowEffect>();
                foreach (var v in this.glowEffects)
                {
                    result.glowEffects.Add(v.Clone());
                }
            }

            if (this.softEdgeEffects != null)
            {
                // A null list is skipped and stays null in the copy, because MemberwiseClone
                // copied the null reference.
                result.softEdgeEffects = new List<SoftEdgeEffect>();
                foreach (var v in this.softEdgeEffects)
                {
                    result.softEdgeEffects.Add(v.Clone());
                }
            }

            return result;
        }

        /// <summary>
        /// The setter stores the caller's list itself, so later changes to that list also show up
        /// in this set.
        /// </summary>
        public List<FillEffect> FillEffects
        {
            get
            {
                return this.fillEffects;
            }

            set
            {
                this.fillEffects = value;
            }
        }

        public List<TextEffect> TextEffects
        {
            get
            {
                return this.textEffects;
            }

            set
            {
                this.textEffects = value;
            }
        }

        public List<ShadowEffect> ShadowEffects
        {
            get
            {
                return this.shadowEffects;
            }

            set
            {
                this.shadowEffects = value;
            }
        }

        public List<GlowEffect> GlowEffects
        {
            get
            {
                return this.glowEffects;
            }

            set
            {
                this.glowEffects = value;
            }
        }

        public List<SoftEdgeEffect> SoftEdgeEffects
        {
            get
            {
                return this.softEdgeEffects;
            }

            set
            {
                this.softEdgeEffects = value;
            }
        }
    }
}
