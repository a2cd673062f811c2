/*
 * Defines numbered, described layout stages; LineBuilder passes LayoutStep.LinesCreated to its
 * callback once lines are built.
 */
namespace GrapeCity.Documents.Fonts
{
    internal abstract class LayoutStep
    {
        public readonly string Name;
        public readonly string Description;
        public readonly int Id;

        public LayoutStep(string name, string description, int id)
        {
            this.Name = name;
            this.Description = description;
            this.Id = id;
        }

        public static readonly LinesCreatedStep LinesCreated = new LinesCreatedStep("Lines created", "Tokens merged into lines", 0);

        /// <summary>
        /// Must stay below LinesCreated, because static fields initialize in textual order and the
        /// array would otherwise hold null.
        /// </summary>
        public static readonly LayoutStep[] AllSteps = new LayoutStep[] { LinesCreated };
    }
}
