/*
 * Grid of cell values with a value type, a value, a settable level and row and column counts;
 * values are read and written by index, sub-ranges, rows and copies can be taken, and two grids
 * compared.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal interface IValueGrid
    {
        CellValueType ValueType { get; }

        object Value { get; }

        int Level { get; set; }

        int RowCount { get; }

        int ColumnCount { get; }

        object GetValue(int index);

        IValueGrid GetSubRange(int start, int count);

        IValueGrid GetRow(int index);

        bool IsEqualTo(IValueGrid other);

        void SetLevel(int level);

        void SetValue(object value);

        void SetValueAt(int index, object value);

        IValueGrid Copy();
    }
}
