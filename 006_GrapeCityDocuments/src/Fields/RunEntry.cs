/*
 * Immutable pairing of a Run with a hidden flag given at construction; the flag is stored as
 * passed, not derived from the run.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class RunEntry
    {
        public RunEntry(Run run, bool isHidden)
        {
            this.run = run;
            this.isHidden = isHidden;
        }

        public Run Run
        {
            get
            {
                return this.run;
            }
        }

        public bool IsHidden
        {
            get
            {
                return this.isHidden;
            }
        }

        private readonly Run run;

        private readonly bool isHidden;
    }
}
