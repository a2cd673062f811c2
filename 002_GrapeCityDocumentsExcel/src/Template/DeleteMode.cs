/*
 * Actions for the no-repeat case: ClearCells (0), DeleteRows or DeleteColumns.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum NoRepeatAction
    {
        ClearCells,
        DeleteRows,
        DeleteColumns
    }
}
