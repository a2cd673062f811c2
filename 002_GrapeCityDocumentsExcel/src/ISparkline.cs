namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the spark line group coordinates.
    /// </summary>
    public interface ISparkline
    {
        /// <summary>
        /// Gets and sets the spark line location.
        /// </summary>
        IRange Location { get; set; }

        /// <summary>
        /// Gets and sets the source data of the spark line.
        /// </summary>
        string SourceData { get; set; }

        /// <summary>
        /// From the data of Json format, it fills the most of the members of this Object.
        /// </summary>
        void FromJson(string json);

        /// <summary>
        /// Returns the driving data transmitted on objects content Json format.
        /// </summary>
        string ToJson();
  }
}
