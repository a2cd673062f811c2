/*
 * Static default strings for a selection range and a line join style.
 */
namespace GrapeCity.Documents.Excel
{
    internal class DefaultValues
    {
        public static readonly string DefaultSelectionRange = "1 1";
        public static readonly string DefaultLineJoin = "round";
    }
}
