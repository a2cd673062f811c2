/*
 * Groups a MathMatrixRowSettings under Matrix with Row, Column and Gap Shape2 values. Clone makes
 * a memberwise copy and replaces each of the four members that is non-null with its Clone()
 * result. MathMatrixRowSettings.Clone goes on to clone its own RowProperties and ColumnProperties.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathMatrixGroup
    {
        public MathMatrixRowSettings Matrix { get; set; }

        public Shape2 Row { get; set; }

        public Shape2 Column { get; set; }

        public Shape2 Gap { get; set; }

        public MathMatrixGroup Clone()
        {
            var item = (MathMatrixGroup)MemberwiseClone();
            if (Matrix != null)
            {
                item.Matrix = Matrix.Clone();
            }
            if (Row != null)
            {
                item.Row = Row.Clone();
            }
            if (Column != null)
            {
                item.Column = Column.Clone();
            }
            if (Gap != null)
            {
                item.Gap = Gap.Clone();
            }
            return item;
        }
    }
}
