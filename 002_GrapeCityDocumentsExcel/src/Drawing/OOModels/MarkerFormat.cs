/*
 * Has no fields, so Clone just returns a new, equivalent instance.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class MarkerFormat
    {
        public MarkerFormat Clone()
        {
            return (MarkerFormat)this.MemberwiseClone();
        }
    }
}
