/*
 * Groups a path, an unsigned index and a location. AnchorPointList keeps these in a list that
 * starts empty, and no Clone method is defined.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class AnchorPoint
    {
        private ExtensionModel path;
        private uint index;
        private PictureShapeProperties location;

        public ExtensionModel Path { get => this.path; set => this.path = value; }

        public uint Index { get => this.index; set => this.index = value; }

        public PictureShapeProperties Location { get => this.location; set => this.location = value; }
    }
}
