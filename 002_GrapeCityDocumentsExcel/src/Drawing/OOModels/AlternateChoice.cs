// The shape reader and the control syncer name alternate content (mc:AlternateContent: its choice
// and fallback) AlternateContent; the drawing model holds it as AlternateContentShape.
global using AlternateContent = GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The choice of alternate content (mc:Choice): the namespaces it requires and what it holds
    /// for readers that know them: a graphic frame (a chartex chart, a slicer, a timeline), a
    /// two-cell or one-cell anchor, and the shape the sheet made of it.
    /// </summary>
    internal class AlternateChoice
    {
        /// <summary>Requires</summary>
        public string Requires;
        /// <summary>xdr:graphicFrame</summary>
        public GraphicFrame f;
        /// <summary>the two-cell anchor (xdr:twoCellAnchor)</summary>
        public AnchorBase j;
        /// <summary>the one-cell anchor (xdr:oneCellAnchor)</summary>
        public OneCellAnchorShape k;
        /// <summary>xdr:pic</summary>
        public Picture2 l;
        /// <summary>xdr:grpSp</summary>
        public GroupContainer m;
        /// <summary>the shape (xdr:sp) the choice holds, as the control syncer collects it</summary>
        public ShapeBody n;

        /// <summary>Requires, under the letter the readers and the control writer set it by.</summary>
        public string i
        {
            get { return this.Requires; }
            set { this.Requires = value; }
        }

        public GraphicFrame GraphicFrame
        {
            get { return this.f; }
            set { this.f = value; }
        }

        public AnchorBase TwoCellAnchor
        {
            get { return this.j; }
            set { this.j = value; }
        }

        public OneCellAnchorShape OneCellAnchor
        {
            get { return this.k; }
            set { this.k = value; }
        }
    }
}
