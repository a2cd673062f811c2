/*
 * Wraps one double, used as the scale in TransformSettings and as the height in SizeSettings.
 * MemberwiseClone copies it completely.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ScaleValue
    {
        private double value;

        public double Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
            }
        }

        public ScaleValue Clone()
        {
            return (ScaleValue)this.MemberwiseClone();
        }
    }
}
