/*
 * Describes an outline with a color entry, color settings, line settings, visible and dashed
 * flags, and three strings. ShapeProperties keeps one as Outline and copies it through Clone.
 * Clone gives the copy its own ColorEntry2, and with it its own effect set. colorSettings and
 * lineSettings are carried over by MemberwiseClone and have no Clone call of their own.
 */
#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class OutlineFormat
    {
        private ColorEntry2 colorEntry;
        private ColorSettings colorSettings;
        /// <summary>
        /// Defaults to false, so a new outline is not visible until this is set.
        /// </summary>
        private bool isVisible;
        private LineSettings lineSettings;
        private bool isDashed;
        private string styleName;
        private string description;
        private string tag;

        public OutlineFormat Clone()
        {
            // MemberwiseClone copies the two bools and the three strings as they are. The strings
            // are immutable, so sharing them cannot link the two objects.
            OutlineFormat result = (OutlineFormat)this.MemberwiseClone();
            if (this.colorEntry != null)
            {
                // ColorEntry2.Clone also clones its ShapeEffectSet, so the copy's color effects
                // are fully separate.
                result.colorEntry = this.colorEntry.Clone();
            }
            return result;
        }

        public ColorEntry2 ColorEntry
        {
            get
            {
                return this.colorEntry;
            }

            set
            {
                this.colorEntry = value;
            }
        }

        public ColorSettings ColorSettings
        {
            get
            {
                return this.colorSettings;
            }

            set
            {
                this.colorSettings = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                this.isVisible = value;
            }
        }

        public LineSettings LineSettings
        {
            get
            {
                return this.lineSettings;
            }

            set
            {
                this.lineSettings = value;
            }
        }

        public bool IsDashed
        {
            get
            {
                return this.isDashed;
            }

            set
            {
                this.isDashed = value;
            }
        }

        public string StyleName
        {
            get
            {
                return this.styleName;
            }

            set
            {
                this.styleName = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        public string Tag
        {
            get
            {
                return this.tag;
            }

            set
            {
                this.tag = value;
            }
        }
    }
}
