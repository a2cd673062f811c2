
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A drawing part kept as the markup it was read with (a data chart's VML drawing), written back
    /// unchanged (Content).
    /// </summary>
    internal class VmlDrawingModel
    {
        public string Content { get; set; }
    }
}
