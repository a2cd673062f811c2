/*
 * Cursor over a settable record set that gives the index, the count and the current value.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal interface IRecordCursor
    {
        IRecordSet Records { get; set; }

        int GetIndex();

        int GetCount();

        object GetCurrent();
    }
}
