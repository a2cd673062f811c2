/*
 * Pairs a value with an index, which stays -1 when only the value is given.
 */
#nullable disable
namespace GrapeCity.Documents.Excel;

internal class IndexedValue
{
    public object Value;
    public int Index = -1;

    public IndexedValue(object value)
    {
        this.Value = value;
    }

    public IndexedValue(object value, int index)
    {
        this.Value = value;
        this.Index = index;
    }
}
