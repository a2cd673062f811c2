/*
 * Binds a VmlShape, a ShapeBody, a FormControlState and a ChartItem together. Only ShapeModel can
 * be replaced after construction; the other three are fixed by the constructor.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Forms
{
    internal class FormContextBinding
    {
        public FormContextBinding(VmlShape drawing, ShapeBody shapeModel, FormControlState parent, ChartItem shapeSettings)
        {
            Drawing = drawing;
            ShapeModel = shapeModel;
            Parent = parent;
            ShapeSettings = shapeSettings;
        }

        public VmlShape Drawing { get; }

        public ShapeBody ShapeModel { get; set; }

        public FormControlState Parent { get; }

        public ChartItem ShapeSettings { get; }

        public FormContextBinding Clone()
        {
            // Every member is dereferenced here, so Clone needs all four to be non-null.
            // ShapeModel is passed through its a() call, and the other three through their
            // Clone().
            return new FormContextBinding(Drawing.Clone(), ShapeModel.a(), Parent.Clone(), ShapeSettings.Clone());
        }
    }
}
