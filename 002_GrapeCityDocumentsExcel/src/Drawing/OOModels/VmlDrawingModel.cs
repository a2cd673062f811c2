// The package writer names a data chart part's payload VmlDrawingModel (new VmlDrawingPart(dataChart)): it is
// the VML drawing model that part writes.
global using VmlDrawingModel = GrapeCity.Documents.Excel.Drawing.OOModels.VmlDrawingModel;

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
