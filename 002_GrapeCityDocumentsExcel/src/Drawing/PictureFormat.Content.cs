namespace GrapeCity.Documents.Excel.Drawing
{
    internal partial class PictureFormat
    {
        /// <summary>
        /// The picture's content as the JSON form of the sheet gives it ("content"): kept as read
        /// and written back with the picture; null for a picture that came with none.
        /// </summary>
        internal string am;
    }
}
