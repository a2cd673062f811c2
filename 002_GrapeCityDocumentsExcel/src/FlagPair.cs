/*
 * Mutable pair of booleans, Enabled and Visible, both false on creation.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FlagPair
    {
        public bool Enabled;
        public bool Visible;
    }
}
