using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A sheet's embedded objects (oleObjects) as the sheet keeps them (Worksheet2.Drawing, its
    /// drawing host's aai): those written twice for readers that know the x14 namespace
    /// (mc:AlternateContent, each with its choice and fallback) and the plain ones.
    /// </summary>
    internal class OleObjectList : IDrawingViewState
    {
        /// <summary>the plain oleObject elements</summary>
        public List<OleObjectElement> PlainObjects = new List<OleObjectElement>();
        /// <summary>the oleObject elements inside mc:AlternateContent</summary>
        public List<AlternateContent<OleObjectElement>> AlternateObjects = new List<AlternateContent<OleObjectElement>>();

        /// <summary>Every object of the list: the plain ones, then each choice and fallback.</summary>
        public IEnumerable<OleObjectElement> All()
        {
            foreach (OleObjectElement item in this.PlainObjects)
            {
                yield return item;
            }
            foreach (AlternateContent<OleObjectElement> item in this.AlternateObjects)
            {
                if (item.Choice != null)
                {
                    yield return item.Choice;
                }
                if (item.Fallback != null)
                {
                    yield return item.Fallback;
                }
            }
        }
    }

    /// <summary>
    /// An embedded object of a sheet (oleObject): the relationship id of its part (r:id), the
    /// part's path in the package (set by the loader from the sheet's relationships), the id of
    /// the shape that shows it (shapeId) and the picture shown for it (its relationship id as
    /// Name, its bytes as Payload).
    /// </summary>
    internal class OleObjectElement
    {
        /// <summary>r:id</summary>
        public string RelationshipId;
        /// <summary>the target of r:id</summary>
        public string PartPath;
        /// <summary>shapeId</summary>
        public int? ShapeId;
        /// <summary>objectPr's picture</summary>
        public DrawingInfo Picture;
    }
}
