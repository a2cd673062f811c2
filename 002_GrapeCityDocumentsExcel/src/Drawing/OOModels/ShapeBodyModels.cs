// The drawing part writer names a picture's non-visual properties PictureNonVisualData and a
// connector's ConnectorNonVisualData.
global using PictureNonVisualData = GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps;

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
        public NonVisualShapeModel k;
        /// <summary>spPr</summary>
        public AxisStyle l;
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
        /// <summary>
        /// the legacy settings of a form control the shape stands for (its stored properties,
        /// anchor, colour sources and print flag), until the importer has made the control of them
        /// </summary>
        public ControlDefinition u;
        /// <summary>the legacy form control state the shape was written with (7 for a round-tripped control, 0 once imported)</summary>
        public int v;
        /// <summary>kept as it is while its group is copied (a form control's shape), and made into a shape after the copy</summary>
        public bool x;
        /// <summary>what a kept shape stands for (the form control), which the copy makes its shape from</summary>
        public object y;

        public NonVisualShapeModel NonVisualShape { get { return this.k; } set { this.k = value; } }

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
    internal class NonVisualShapeModel
    {
        /// <summary>cNvPr</summary>
        public BodyModel c;
        /// <summary>cNvSpPr</summary>
        public NonVisualShapeProperties d;

        public BodyModel Body { get { return this.c; } set { this.c = value; } }

        /// <summary>A copy with its own drawing properties.</summary>
        public NonVisualShapeModel Clone()
        {
            NonVisualShapeModel copy = (NonVisualShapeModel)this.MemberwiseClone();
            copy.c = this.c?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A picture of a drawing part (xdr:pic, cdr:pic): its non-visual properties (a, nvPicPr), its
    /// picture fill (d, blipFill), shape properties (f, spPr), style (g), the macro it runs (i) and
    /// whether it is published (j, fPublished). (The picture's image data of the renderers is
    /// Drawing.PictureData, another class.)
    /// </summary>
    internal class Picture2 : GroupNode
    {
        /// <summary>nvPicPr</summary>
        public NonVisualPictureProps a;
        /// <summary>blipFill</summary>
        public BlipFill d;
        /// <summary>spPr</summary>
        public AxisStyle f;
        /// <summary>style</summary>
        public ShapeStyle2 g;
        /// <summary>macro</summary>
        public string i;
        /// <summary>fPublished</summary>
        public bool j;

        public NonVisualPictureProps NonVisualProperties { get { return this.a; } set { this.a = value; } }

        public BlipFill BlipFill { get { return this.d; } set { this.d = value; } }

        public AxisStyle ShapeProperties { get { return this.f; } set { this.f = value; } }

        /// <summary>A copy with its own non-visual properties; the fill, shape properties and style are shared.</summary>
        public Picture2 Clone()
        {
            Picture2 copy = (Picture2)this.MemberwiseClone();
            copy.a = this.a?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The non-visual properties of a picture (nvPicPr): its drawing properties (c, cNvPr) and its
    /// picture properties (d, cNvPicPr).
    /// </summary>
    internal class NonVisualPictureProps
    {
        /// <summary>cNvPr</summary>
        public BodyModel c;
        /// <summary>cNvPicPr</summary>
        public PictureProperties d;

        public BodyModel DrawingProperties { get { return this.c; } set { this.c = value; } }

        public PictureProperties PictureProperties { get { return this.d; } set { this.d = value; } }

        public NonVisualPictureProps Clone()
        {
            NonVisualPictureProps copy = (NonVisualPictureProps)this.MemberwiseClone();
            copy.c = this.c?.Clone();
            copy.d = this.d?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The picture properties of a picture (cNvPicPr): whether it resizes relative to its original
    /// size (c, preferRelativeResize; true unless the file says 0), its locks (d, picLocks) and its
    /// extensions (e, extLst; a linked picture's camera tool formula stands there).
    /// </summary>
    internal class PictureProperties
    {
        /// <summary>preferRelativeResize</summary>
        public bool c = true;
        /// <summary>picLocks</summary>
        public PictureLocks d;
        /// <summary>extLst</summary>
        public ExtensionList e;

        public bool PreferRelativeResize { get { return this.c; } set { this.c = value; } }

        public PictureLocks PictureLocks { get { return this.d; } set { this.d = value; } }

        public ExtensionList ExtensionList { get { return this.e; } set { this.e = value; } }

        /// <summary>A copy with its own extension list.</summary>
        public PictureProperties Clone()
        {
            PictureProperties copy = (PictureProperties)this.MemberwiseClone();
            if (this.e != null)
            {
                copy.e = new ExtensionList();
                copy.e.b.AddRange(this.e.b);
            }
            return copy;
        }
    }

    /// <summary>
    /// A connector of a drawing part (xdr:cxnSp): its non-visual properties (a, nvCxnSpPr), shape
    /// properties (d, spPr), style (f), the macro it runs (g) and whether it is published (i).
    /// </summary>
    internal class ConnectorData : GroupNode
    {
        /// <summary>nvCxnSpPr</summary>
        public ConnectorNonVisualData a;
        /// <summary>spPr</summary>
        public AxisStyle d;
        /// <summary>style</summary>
        public ShapeStyle2 f;
        /// <summary>macro</summary>
        public string g;
        /// <summary>fPublished</summary>
        public bool i;

        /// <summary>A copy with its own non-visual properties; the shape properties and style are shared.</summary>
        public ConnectorData Clone()
        {
            ConnectorData copy = (ConnectorData)this.MemberwiseClone();
            if (this.a != null)
            {
                copy.a = new ConnectorNonVisualData() { c = this.a.c?.Clone(), d = this.a.d };
            }
            return copy;
        }
    }

    /// <summary>
    /// The non-visual properties of a connector (nvCxnSpPr): its drawing properties (c, cNvPr) and
    /// its connection properties (d, cNvCxnSpPr: the shapes it starts and ends at).
    /// </summary>
    internal class ConnectorNonVisualData
    {
        /// <summary>cNvPr</summary>
        public BodyModel c;
        /// <summary>cNvCxnSpPr</summary>
        public ConnectorProperties d;

        /// <summary>A copy with its own drawing properties (the connection properties are shared).</summary>
        public ConnectorNonVisualData a()
        {
            ConnectorNonVisualData copy = (ConnectorNonVisualData)this.MemberwiseClone();
            copy.c = this.c?.a();
            return copy;
        }
    }

    /// <summary>
    /// The locks of a picture (a:picLocks) as the picture format reads them: whether its aspect ratio
    /// is locked (q, noChangeAspect).
    /// </summary>
    internal class PictureLocks
    {
        /// <summary>noChangeAspect</summary>
        public bool q;

        public bool NoChangeAspect { get { return this.q; } set { this.q = value; } }

        public bool NoGroup { get; set; }

        public bool NoSelect { get; set; }

        public bool NoRotate { get; set; }

        public bool NoMove { get; set; }

        public bool NoResize { get; set; }

        public bool NoEditPoints { get; set; }

        public bool NoAdjustHandles { get; set; }

        public bool NoChangeArrowheads { get; set; }

        public bool NoChangeShapeType { get; set; }

        public bool NoCrop { get; set; }

        /// <summary>extLst</summary>
        public ExtensionList ExtensionList { get; set; }

        /// <summary>A copy of the locks.</summary>
        public PictureLocks Clone()
        {
            return (PictureLocks)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// The connection properties of a connector (cNvCxnSpPr): the shapes and connection sites it
    /// starts at (stCxn) and ends at (endCxn); null where it is not glued.
    /// </summary>
    internal class ConnectorProperties
    {
        public ShapeIdReference StartConnection { get; set; }

        public ShapeIdReference EndConnection { get; set; }

        /// <summary>cxnSpLocks: the connector's locks (the same flags as a shape's).</summary>
        public ShapeLocks ConnectorShapeLocks { get; set; }

        /// <summary>extLst</summary>
        public ExtensionList ExtensionList { get; set; }
    }

    /// <summary>A connection of a connector (a:stCxn, a:endCxn): the shape (id) and its connection site (idx).</summary>
    internal class ShapeIdReference
    {
        public uint Id { get; set; }

        public uint Index { get; set; }
    }
}
