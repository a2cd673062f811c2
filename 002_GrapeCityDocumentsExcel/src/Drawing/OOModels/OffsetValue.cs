/*
 * Wraps one double used by TransformSettings and SizeSettings. Since that double is a value,
 * MemberwiseClone copies it fully.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class OffsetValue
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

        public OffsetValue Clone()
        {
            return (OffsetValue)this.MemberwiseClone();
        }
    }
}
