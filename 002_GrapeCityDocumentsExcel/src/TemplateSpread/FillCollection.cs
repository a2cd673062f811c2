/*
 * Uses StyleCollection directly because the abstract FillDefinition cannot meet the new()
 * constraint of NamedStyleCollection.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class FillCollection : StyleCollection<FillDefinition>
    {
        public FillCollection(string name)
            : base(name)
        {
        }
    }
}
