/*
 * Groups a string key with two values of the same type. The collections here read First for
 * enumeration and id checks, and RelationCollection also numbers Second.
 */
namespace GrapeCity.Documents.Excel.Drawing;

internal class Pair<T>
{
    public const string MarkupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    private string _key;
    private T _first;
    private T _second;

    public Pair()
    {
    }

    public Pair(string key, T first, T second)
    {
        Key = key;
        First = first;
        Second = second;
    }

    public string Key
    {
        get => _key;
        set => _key = value;
    }

    public T First
    {
        get => _first;
        set => _first = value;
    }

    public T Second
    {
        get => _second;
        set => _second = value;
    }
}
