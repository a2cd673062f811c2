/*
 * Holds text settings and a hidden flag. Clone is only a MemberwiseClone, so the copy and the
 * source refer to the same TextSettings object, while isHidden is copied on its own.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class TextFormat2
    {
        private TextSettings textSettings;
        private bool isHidden;

        public TextFormat2 Clone()
        {
            return (TextFormat2)this.MemberwiseClone();
        }

        public TextSettings TextSettings
        {
            get
            {
                return this.textSettings;
            }

            set
            {
                this.textSettings = value;
            }
        }

        public bool IsHidden
        {
            get
            {
                return this.isHidden;
            }

            set
            {
                this.isHidden = value;
            }
        }
    }
}
