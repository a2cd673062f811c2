using System.Collections.Generic;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingXmlPart : IXlsxPart
    {
        /// <summary>The drawing part's wsDr element as the package's drawing part writes it.</summary>
        public void WriteXml(XmlWriter writer)
        {
            DrawingPartWriter.WriteWorksheetDrawing(writer, this.drawing, this.drawingContext);
        }

        /// <summary>The part's relationships (id, type, target, mode) as its JSON form lists them.</summary>
        public IEnumerable<string[]> GetRelationships()
        {
            return this.relationships;
        }
    }
}
