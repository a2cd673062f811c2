namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The extensions (a:ext, by uri d) of a drawing element's extension list that the shapes read
    /// and write: a hidden 3-D scene (AltTextExtension, {31F19639-...}) and shape
    /// (HiddenShape3DExtension, {E45631CC-...}), a hidden line ({91240B29-...}), the creation id
    /// ({FF2B5EF4-...}), the decorative flag ({C183D7F6-...}), a linked picture's camera tool cell
    /// range ({84589F7E-...}) and a picture's SVG blip ({96DAC541-...}).
    /// </summary>
    internal class AltTextExtension : BlipFillItem
    {
        /// <summary>a14:hiddenScene3d's scene</summary>
        public Scene3D a;

        public Scene3D Scene3D { get { return this.a; } set { this.a = value; } }
    }

    /// <summary>The hidden 3-D shape of an element (a14:hiddenSp3d).</summary>
    internal class HiddenShape3DExtension : BlipFillItem
    {
        /// <summary>sp3d</summary>
        public Shape3D a;

        public Shape3D Shape3D { get { return this.a; } set { this.a = value; } }
    }

    /// <summary>The real line of a shape whose line is written hidden (a14:hiddenLine).</summary>
    internal class HiddenLineExtension : BlipFillItem
    {
        /// <summary>ln</summary>
        public AxisStyleSettings a;

        public AxisStyleSettings HiddenLine { get { return this.a; } set { this.a = value; } }
    }

    /// <summary>The creation id of an element (a16:creationId).</summary>
    internal class CreationIdExtension : BlipFillItem
    {
        /// <summary>creationId</summary>
        public ShapeIdentifier a;

        public ShapeIdentifier CreationId { get { return this.a; } set { this.a = value; } }
    }

    /// <summary>An element's creation id (a16:creationId id, a braced GUID).</summary>
    internal class ShapeIdentifier
    {
        /// <summary>id</summary>
        public string b;
    }

    /// <summary>Whether an element is decorative (adec:decorative val).</summary>
    internal class DecorativeExtension : BlipFillItem
    {
        /// <summary>decorative</summary>
        public BooleanFlag a;

        public BooleanFlag Decorative { get { return this.a; } set { this.a = value; } }
    }

    /// <summary>The cell range a linked picture shows (a14:cameraTool).</summary>
    internal class CameraToolExtension : BlipFillItem
    {
        /// <summary>cameraTool</summary>
        public CellShapeRange a;

        public CellShapeRange CameraTool { get { return this.a; } set { this.a = value; } }
    }

    /// <summary>A camera tool's cell range (cellRange, c) and the legacy shape it stands for (spid, d).</summary>
    internal class CellShapeRange
    {
        /// <summary>cellRange</summary>
        public string c;
        /// <summary>spid</summary>
        public string d;
    }

    /// <summary>A picture's SVG image (asvg:svgBlip): its bytes and format (a) and its relationship id (b).</summary>
    internal class SvgBlipExtension : BlipFillItem
    {
        /// <summary>the SVG image</summary>
        public ImageSource2 a;
        /// <summary>r:embed</summary>
        public string b;

        public string EmbedId { get { return this.b; } set { this.b = value; } }
    }
}
