/*
 * Holds a scheme value string, an effect set and a label. OutlineFormat keeps one as its
 * ColorEntry and copies it through Clone, which copies the effect set deeply.
 */
#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ColorEntry2
    {
        private string schemeValue;
        private ShapeEffectSet effects;
        private string label;

        public ColorEntry2 Clone()
        {
            ColorEntry2 result = (ColorEntry2)this.MemberwiseClone();
            // Without this step the copy would share the ShapeEffectSet and its five lists with
            // the source. The two strings need no copy because they are immutable.
            if (this.effects != null)
            {
                result.effects = this.effects.Clone();
            }
            return result;
        }

        public string SchemeValue
        {
            get
            {
                return this.schemeValue;
            }

            set
            {
                this.schemeValue = value;
            }
        }

        public ShapeEffectSet Effects
        {
            get
            {
                return this.effects;
            }

            set
            {
                this.effects = value;
            }
        }

        public string Label
        {
            get
            {
                return this.label;
            }

            set
            {
                this.label = value;
            }
        }
    }
}
