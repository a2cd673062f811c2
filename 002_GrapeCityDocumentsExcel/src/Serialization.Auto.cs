/*
 * Adds a public parameterless constructor to the partial AutoIoHandler class.
 */
namespace GrapeCity.Documents.Excel
{
    namespace AutoIo
    {
        internal partial class AutoIoHandler : SerializablePart
        {
            /// <summary>
            /// The body is empty, but the parameterless SerializablePart base constructor still
            /// runs implicitly.
            /// </summary>
            public AutoIoHandler()
            {
            }
        }
    }
}
