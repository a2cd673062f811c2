/*
 * Holds a shape reference plus lists of drawing elements and paragraphs. Both lists start empty,
 * while reference stays null until set, and no Clone method is defined.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class DrawingCollection
    {
        private ShapeReference reference;
        private List<DrawingElement> elements;

        private List<ParagraphItem> paragraphs;

        public DrawingCollection()
        {
            this.paragraphs = new List<ParagraphItem>();
            this.elements = new List<DrawingElement>();
        }

        public ShapeReference Reference { get => this.reference; set => this.reference = value; }

        public List<DrawingElement> Elements { get => this.elements; set => this.elements = value; }

        public List<ParagraphItem> Paragraphs { get => this.paragraphs; set => this.paragraphs = value; }
    }
}
