/*
 * Holds two optional flags, LayoutFlag and DisplayFlag, as nullable booleans, so that an unset
 * flag (null) stays distinct from an explicit true or false.
 */
namespace GrapeCity.Documents.Excel
{
    internal class BoolOptions
    {
        private bool? layoutFlag;
        private bool? displayFlag;
        public bool? LayoutFlag
        {
            get
            {
                return this.layoutFlag;
            }
            set
            {
                this.layoutFlag = value;
            }
        }

        public bool? DisplayFlag
        {
            get
            {
                return this.displayFlag;
            }
            set
            {
                this.displayFlag = value;
            }
        }
    }
}
