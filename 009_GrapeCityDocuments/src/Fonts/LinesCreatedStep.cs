/*
 * Type of the LayoutStep.LinesCreated instance that LineBuilder reports after building lines.
 */
namespace GrapeCity.Documents.Fonts
{
    internal class LinesCreatedStep : LayoutStep
    {
        public LinesCreatedStep(string name, string description, int id) : base(name, description, id)
        {
        }
    }
}
