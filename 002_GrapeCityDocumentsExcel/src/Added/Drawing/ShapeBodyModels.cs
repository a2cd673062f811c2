namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A shape of a drawing part (xdr:sp, cdr:sp): its non-visual properties (k, nvSpPr), shape
    /// properties (l, spPr), style (m), text (n, txBody), the macro it runs (o), the cell its text is
    /// linked to (p, textlink), whether its text is locked (q, fLocksText; true unless the file says
    /// 0) and whether it is published (r, fPublished).
    /// </summary>
    internal class ShapeBody : GroupNode
    {
        /// <summary>nvSpPr</summary>
        public fxw k;
        /// <summary>spPr</summary>
        public fxn l;
        /// <summary>style</summary>
        public ShapeStyle2 m;
        /// <summary>txBody</summary>
        public TextBody n;
        /// <summary>macro</summary>
        public string o;
        /// <summary>textlink</summary>
        public string p;
        /// <summary>fLocksText</summary>
        public bool q = true;
        /// <summary>fPublished</summary>
        public bool r;

        public fxw NonVisualShape { get { return this.k; } set { this.k = value; } }

        /// <summary>A copy of the shape with its own non-visual properties; the other parts are shared.</summary>
        public ShapeBody a()
        {
            ShapeBody copy = (ShapeBody)this.MemberwiseClone();
            if (this.k != null)
            {
                copy.k = this.k.Clone();
            }
            return copy;
        }
    }

    /// <summary>
    /// The non-visual properties of a shape (nvSpPr): its drawing properties (c, cNvPr: id, name,
    /// description ...) and its shape properties (d, cNvSpPr: text box, locks).
    /// </summary>
    internal class fxw
    {
        /// <summary>cNvPr</summary>
        public BodyModel c;
        /// <summary>cNvSpPr</summary>
        public fso d;

        public BodyModel Body { get { return this.c; } set { this.c = value; } }

        /// <summary>A copy with its own drawing properties.</summary>
        public fxw Clone()
        {
            fxw copy = (fxw)this.MemberwiseClone();
            copy.c = this.c?.Clone();
            return copy;
        }
    }
}
