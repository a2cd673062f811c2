namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2
    {
        /// <summary>
        /// A state a sheet hands on to its copies as it is (CloneSheet copies it with OutlineLevel);
        /// nothing else in this build sets or reads it, so it stays null unless a caller gives one.
        /// </summary>
        private object sharedState;
    }
}
