/*
 * Emits a VML drawing part by passing the drawing model's stored Content straight to the writer as
 * a raw value, without building or checking any structure.
 */
using System.Buffers;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Writer
{
    internal class VmlDrawingPart : ExportPart
    {
        private GrapeCity.Documents.Excel.Drawing.OOModels.VmlDrawingModel drawing;

        public VmlDrawingPart(VmlDrawingModel drawing)
            : base(null)
        {
            this.drawing = drawing;
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WriteRawValue2(this.drawing.Content);
        }
    }
}
