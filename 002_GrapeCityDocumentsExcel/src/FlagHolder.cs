/*
 * Holds a single mutable boolean flag, which is false until IsEnabled is set.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FlagHolder
    {
        private bool enabled;

        internal bool IsEnabled
        {
            get { return this.enabled; }

            set { this.enabled = value; }
        }
    }
}
