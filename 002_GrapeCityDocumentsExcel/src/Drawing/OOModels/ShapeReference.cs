/*
 * Holds a location and a list of paragraphs that starts empty. DrawingCollection keeps one as its
 * Reference, and no Clone method is defined.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ShapeReference
    {
        private PictureShapeProperties location;

        private List<ParagraphItem> paragraphs;

        public ShapeReference()
        {
            this.paragraphs = new List<ParagraphItem>();
        }

        public PictureShapeProperties Location { get => this.location; set => this.location = value; }

        public List<ParagraphItem> Paragraphs { get => this.paragraphs; set => this.paragraphs = value; }
    }
}
