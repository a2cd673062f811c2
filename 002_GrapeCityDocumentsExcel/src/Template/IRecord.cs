/*
 * One record: its value form and category, settable Data, and its row, column and depth sizes.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal interface IRecord
    {
        ValueForm ValueForm { get; }

        ValueCategory ValueType { get; }

        object Data { get; set; }

        int RowCount { get; }

        int ColumnCount { get; }

        int Depth { get; }
    }
}
