namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Options of a field kind that write themselves as the code of a field (ToString gives the code).
    /// </summary>
    public interface IFieldOptions
    {
        /// <summary>
        /// Writes the options as the code of the complex field.
        /// </summary>
        void Save(ComplexField field);
    }
}
