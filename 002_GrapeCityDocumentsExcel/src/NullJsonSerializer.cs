/*
 * Do-nothing serializer returned by SerializerFactory when nothing in the JSON is recognised;
 * ArrayJsonSerializer tests for it by identity with Instance.
 */
namespace GrapeCity.Documents.Excel;

internal class NullJsonSerializer : IJsonSerializer
{
    public static readonly NullJsonSerializer Instance = new NullJsonSerializer();

    public object Deserialize(string json)
    {
        return null;
    }

    public string Serialize(object value)
    {
        return null;
    }
}
