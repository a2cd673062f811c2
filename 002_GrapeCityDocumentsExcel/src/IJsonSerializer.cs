namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Turns a value of some kind (rich text, images, arrays, errors, raw JSON) into its JSON text
    /// and back, for the cells and properties the workbook JSON holds as text.
    /// </summary>
    public interface IJsonSerializer
    {
        object Deserialize(string json);

        string Serialize(object value);
    }
}
