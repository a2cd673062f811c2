/*
 * Pairs a MathElementHolder under RowProperties with a FillFormat under ColumnProperties. Clone
 * copies memberwise, then gives the copy its own instance of each non-null member through that
 * member's Clone().
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathMatrixRowSettings
    {
        public MathElementHolder RowProperties { get; set; }

        public FillFormat ColumnProperties { get; set; }

        public MathMatrixRowSettings Clone()
        {
            var item = (MathMatrixRowSettings)MemberwiseClone();
            if (RowProperties != null)
            {
                item.RowProperties = RowProperties.Clone();
            }
            if (ColumnProperties != null)
            {
                item.ColumnProperties = ColumnProperties.Clone();
            }
            return item;
        }
    }
}
