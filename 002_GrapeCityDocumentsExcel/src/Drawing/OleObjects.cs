using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A sheet's embedded objects (oleObjects) as the sheet keeps them (Worksheet2.Drawing, its
    /// drawing host's aai): those written twice for readers that know the x14 namespace
    /// (mc:AlternateContent; d, each with its choice f and fallback g) and the plain ones (c).
    /// </summary>
    internal class OleObjectList : IDrawingViewState
    {
        /// <summary>the plain oleObject elements</summary>
        public List<OleObjectElement> c = new List<OleObjectElement>();
        /// <summary>the oleObject elements inside mc:AlternateContent</summary>
        public List<AlternateContent<OleObjectElement>> d = new List<AlternateContent<OleObjectElement>>();

        /// <summary>Every object of the list: the plain ones, then each choice and fallback.</summary>
        public IEnumerable<OleObjectElement> All()
        {
            foreach (OleObjectElement item in this.c)
            {
                yield return item;
            }
            foreach (AlternateContent<OleObjectElement> item in this.d)
            {
                if (item.f != null)
                {
                    yield return item.f;
                }
                if (item.g != null)
                {
                    yield return item.g;
                }
            }
        }
    }

    /// <summary>
    /// An embedded object of a sheet (oleObject): the relationship id of its part (k, r:id), the
    /// part's path in the package (l, set by the loader from the sheet's relationships), the id of
    /// the shape that shows it (m, shapeId) and the picture shown for it (p: its relationship id
    /// as Name, its bytes as Payload).
    /// </summary>
    internal class OleObjectElement
    {
        /// <summary>r:id</summary>
        public string k;
        /// <summary>the target of r:id</summary>
        public string l;
        /// <summary>shapeId</summary>
        public int? m;
        /// <summary>objectPr's picture</summary>
        public DrawingInfo p;
    }
}
