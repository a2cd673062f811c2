/*
 * Wraps one unsigned value. Because that value type is the only field, MemberwiseClone gives a
 * fully independent copy.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class IndexValue
    {
        private uint value;

        public uint Value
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

        public IndexValue Clone()
        {
            return (IndexValue)this.MemberwiseClone();
        }
    }
}
