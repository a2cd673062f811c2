using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// The parts a form control of a sheet is written with: its anchor in the drawing part (g,
    /// Anchor), its control properties part (h, ControlPr: ctrlProp), its legacy VML shape (f,
    /// ClientShape: the shape id and the client data with the linked cell), and its entry in the
    /// sheet's x14 controls (i, ShapeInfo: the shape id and name).
    /// </summary>
    internal class ControlProperties
    {
        /// <summary>the VML shape</summary>
        public CommentShape f;
        /// <summary>the drawing anchor</summary>
        public Drawing.OOModels.DrawingAnchor g;
        /// <summary>the control properties (ctrlProp)</summary>
        public FormControlState h;
        /// <summary>the x14 control entry</summary>
        public SheetControl i;

        public ControlProperties(Drawing.OOModels.DrawingAnchor anchor, FormControlState controlPr, CommentShape clientShape, SheetControl shapeInfo)
        {
            this.g = anchor;
            this.h = controlPr;
            this.f = clientShape;
            this.i = shapeInfo;
        }

        public Drawing.OOModels.DrawingAnchor Anchor
        {
            get { return this.g; }
        }

        public FormControlState ControlPr
        {
            get { return this.h; }
        }

        public CommentShape ClientShape
        {
            get { return this.f; }
        }

        public SheetControl ShapeInfo
        {
            get { return this.i; }
        }

        /// <summary>A copy whose parts are copies, so a control made from it changes none of this one's.</summary>
        public ControlProperties Clone()
        {
            return new ControlProperties(
                (Drawing.OOModels.DrawingAnchor)this.g?.Clone(),
                this.h?.Clone(),
                this.f?.Clone(),
                this.i?.Clone());
        }
    }
}
