namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Object is capable of serializing data of JSON formatted by this interface implementation.
    /// </summary>
    public interface ISparkLineObject
    {
        /// <summary>
        /// Serializes the Json data for this object.
        /// </summary>
        string ToJson();
    }
}
