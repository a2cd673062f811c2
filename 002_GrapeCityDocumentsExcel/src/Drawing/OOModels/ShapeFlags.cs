/*
 * Holds six boolean flags for a shape, all false on a new instance. ShapeDefinition and ShapeGroup
 * each own one and call its Clone when they are copied.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ShapeFlags
    {
        private bool isLocked;
        private bool isSelected;
        private bool isVisible;
        private bool isEditable;
        private bool isPrintable;
        private bool isDecorative;

        public ShapeFlags Clone()
        {
            // Every field is a bool, so MemberwiseClone alone gives a fully independent copy.
            // Changing a flag on the copy never affects the source.
            return (ShapeFlags)this.MemberwiseClone();
        }

        /// <summary>
        /// No setter looks at the other flags. For example, IsLocked and IsEditable can both be
        /// true at the same time.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }

            set
            {
                this.isLocked = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                this.isSelected = value;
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

        public bool IsEditable
        {
            get
            {
                return this.isEditable;
            }

            set
            {
                this.isEditable = value;
            }
        }

        public bool IsPrintable
        {
            get
            {
                return this.isPrintable;
            }

            set
            {
                this.isPrintable = value;
            }
        }

        public bool IsDecorative
        {
            get
            {
                return this.isDecorative;
            }

            set
            {
                this.isDecorative = value;
            }
        }
    }
}
