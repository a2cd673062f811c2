/*
 * Object linked to a settable Parent of the same interface type.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal interface IChainable
    {
        IChainable Parent { get; set; }
    }
}
