/*
 * Three check states: Unchecked (0), Checked and Mixed.
 */
namespace GrapeCity.Documents.Excel.Forms
{
    internal enum CheckState
    {
        Unchecked,
        Checked,
        Mixed
    }
}
