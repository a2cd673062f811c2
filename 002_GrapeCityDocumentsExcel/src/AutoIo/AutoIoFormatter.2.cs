/*
 * Gives the partial AutoIoFormatter, a SerializablePart subclass, an empty public parameterless
 * constructor.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
    internal partial class AutoIoFormatter : SerializablePart
    {
        public AutoIoFormatter()
        {
        }
    }
}
