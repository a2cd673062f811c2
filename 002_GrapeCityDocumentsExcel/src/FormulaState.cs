/*
 * Base for states that can copy themselves and wrap a copy in a named StateBinding; AllowsCopy is
 * true unless a subclass overrides it.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class FormulaState
    {
        protected FormulaState()
        {
        }

        internal virtual bool AllowsCopy
        {
            get
            {
                return true;
            }
        }

        abstract internal StateBinding CreateBinding(string name);
        abstract internal FormulaState Copy();
    }
}
