/*
 * Gathers a shape's fill, geometry, light, reflection and scene settings, its outline, text
 * format, index list and paragraphs. Clone copies each non-null one through its own Clone and
 * rebuilds the paragraph list, so two ShapeProperties objects never hold the same instance of
 * these directly. How deep each copy goes still depends on that nested type's Clone.
 * DrawingElement.CloneElement calls this Clone for its ShapeProperties.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    ///  Represents the theoretical CT_ShapeProperties Parent element
    /// </summary>
    internal class ShapeProperties
    {
        private ParentLabelLayout fillSettings;
        private GeometrySettings geometrySettings;
        private StatisticsVisibility lightSettings;
        private ReflectionSettings reflectionSettings;
        private SceneSettings sceneSettings;
        private OutlineFormat outline;
        private TextFormat2 text;
        private IndexList indexList;
        private List<ParagraphItem> paragraphs;

        public ShapeProperties()
        {
            // Only the paragraph list is created by the constructor. Every other setting stays
            // null until assigned, and Clone skips the null ones.
            this.paragraphs = new List<ParagraphItem>();
        }

        public ShapeProperties Clone()
        {
            // MemberwiseClone gives a copy that still shares all nine reference fields. Each step
            // below replaces one of them.
            var result = (ShapeProperties)this.MemberwiseClone();
            if (this.fillSettings != null)
            {
                result.fillSettings = this.fillSettings.Clone();
            }

            if (this.geometrySettings != null)
            {
                result.geometrySettings = this.geometrySettings.Clone();
            }

            if (this.lightSettings != null)
            {
                result.lightSettings = this.lightSettings.Clone();
            }

            if (this.reflectionSettings != null)
            {
                result.reflectionSettings = this.reflectionSettings.Clone();
            }

            if (this.sceneSettings != null)
            {
                result.sceneSettings = this.sceneSettings.Clone();
            }

            if (this.outline != null)
            {
                // OutlineFormat.Clone deep-copies only its ColorEntry2, so the outline's
                // colorSettings and lineSettings remain shared objects.
                result.outline = this.outline.Clone();
            }

            if (this.text != null)
            {
                // TextFormat2.Clone is a MemberwiseClone, so the copied text format still refers
                // to the same TextSettings.
                result.text = this.text.Clone();
            }

            if (this.indexList != null)
            {
                // IndexList.Clone copies its uint list, so the copy's indices can change on their
                // own.
                result.indexList = this.indexList.Clone();
            }

            if (this.paragraphs != null)
            {
                // Paragraphs are cloned one by one into a new list, so removing one from the copy
                // leaves the source list intact.
                result.paragraphs = new List<ParagraphItem>();
                foreach (var v in this.paragraphs)
                {
                    result.paragraphs.Add(v.Clone());
                }
            }

            return result;
        }

        public ParentLabelLayout FillSettings
        {
            get
            {
                return this.fillSettings;
            }

            set
            {
                this.fillSettings = value;
            }
        }

        public GeometrySettings GeometrySettings
        {
            get
            {
                return this.geometrySettings;
            }

            set
            {
                this.geometrySettings = value;
            }
        }

        public StatisticsVisibility LightSettings
        {
            get
            {
                return this.lightSettings;
            }

            set
            {
                this.lightSettings = value;
            }
        }

        public ReflectionSettings ReflectionSettings
        {
            get
            {
                return this.reflectionSettings;
            }

            set
            {
                this.reflectionSettings = value;
            }
        }

        public SceneSettings SceneSettings
        {
            get
            {
                return this.sceneSettings;
            }

            set
            {
                this.sceneSettings = value;
            }
        }

        public OutlineFormat Outline
        {
            get
            {
                return this.outline;
            }

            set
            {
                this.outline = value;
            }
        }

        public TextFormat2 Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
            }
        }

        public IndexList IndexList
        {
            get
            {
                return this.indexList;
            }

            set
            {
                this.indexList = value;
            }
        }

        /// <summary>
        /// A list assigned here is stored as it is, not copied, so the caller and this object share
        /// it until Clone is called.
        /// </summary>
        public List<ParagraphItem> Paragraphs
        {
            get
            {
                return this.paragraphs;
            }

            set
            {
                this.paragraphs = value;
            }
        }
    }
}
