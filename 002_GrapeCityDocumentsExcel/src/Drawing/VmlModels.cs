// The legacy VML shape (v:shape) under the name the comment code and the VML reader use
// (Drawing.CommentShape); the form control and picture code of another version name it VmlShape,
// and its v:imagedata VmlImageRef (ImageDataModel). The parts it holds are in VmlParts.cs.
global using VmlShape = GrapeCity.Documents.Excel.Drawing.CommentShape;
global using VmlImageRef = GrapeCity.Documents.Excel.Drawing.ImageDataModel;

using System.IO;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The picture of a VML shape (v:imagedata): the relationship id, the title, the picture
    /// source once it is resolved, and the picture data to write.
    /// </summary>
    internal class ImageDataModel
    {
        /// <summary>o:relid</summary>
        public string srz;
        /// <summary>o:title</summary>
        public string b;
        /// <summary>the picture the relationship resolves to</summary>
        public ImageSource2 k;
        private BlipBlob data;

        public string RelationshipId { get { return this.srz; } set { this.srz = value; } }

        public string Title { get { return this.b; } set { this.b = value; } }

        public BlipBlob Data { get { return this.data; } set { this.data = value; } }
    }

    /// <summary>
    /// A legacy VML shape (v:shape) of a comment, a form control or a header/footer picture: its
    /// id and shape id, the drawing it belongs to, its colours, fill and stroke, style, lock,
    /// shadow, path, text box, picture and client data.
    /// </summary>
    internal class CommentShape
    {
        /// <summary>id</summary>
        public string aa;
        /// <summary>o:spid</summary>
        public string ab;
        /// <summary>the VML drawing it belongs to</summary>
        public DrawingKind ac;
        /// <summary>alt</summary>
        public string ad;
        /// <summary>fillcolor</summary>
        public string ae;
        /// <summary>strokecolor</summary>
        public string af;
        /// <summary>o:insetmode</summary>
        public string ag;
        /// <summary>filled</summary>
        public bool ai = true;
        /// <summary>stroked</summary>
        public bool aj = true;
        /// <summary>the picture's bytes (header and footer pictures)</summary>
        public byte[] al;
        /// <summary>v:path</summary>
        public PathModel am;
        /// <summary>strokeweight</summary>
        public FontSizeParser an = new FontSizeParser() { c = 0.75 };
        /// <summary>style</summary>
        public PlacementData ao = new PlacementData();
        /// <summary>v:fill</summary>
        public FillData ap = new FillData();
        /// <summary>o:lock</summary>
        public LockModel aq = new LockModel();
        /// <summary>v:shadow</summary>
        public ShadowModel ar;
        /// <summary>v:textbox</summary>
        public MarginData @as;
        /// <summary>x:ClientData</summary>
        public AnchorData at = new AnchorData();
        /// <summary>v:imagedata</summary>
        public ImageDataModel av = new ImageDataModel();
        /// <summary>v:stroke</summary>
        public LineStyleData? u = new LineStyleData();
        private string originalName;

        public string Id { get { return this.aa; } set { this.aa = value; } }

        /// <summary>The id, which a rename sets to the encoded new name.</summary>
        public string ObjectName { get { return this.aa; } set { this.aa = value; } }

        /// <summary>The id the shape had before its first rename.</summary>
        public string OriginalName { get { return this.originalName; } set { this.originalName = value; } }

        public string SpId { get { return this.ab; } set { this.ab = value; } }

        public DrawingKind Kind { get { return this.ac; } set { this.ac = value; } }

        public string FillColor { get { return this.ae; } set { this.ae = value; } }

        public string StrokeColor { get { return this.af; } set { this.af = value; } }

        public string InsetMode { get { return this.ag; } set { this.ag = value; } }

        public FontSizeParser StrokeWeight { get { return this.an; } set { this.an = value; } }

        public PlacementData Bounds { get { return this.ao; } set { this.ao = value; } }

        public PlacementData Style { get { return this.ao; } set { this.ao = value; } }

        public FillData FillSettings { get { return this.ap; } set { this.ap = value; } }

        public FillData Fill { get { return this.ap; } set { this.ap = value; } }

        public LineStyleData? LineStyle { get { return this.u; } set { this.u = value; } }

        public LineStyleData? Stroke { get { return this.u; } set { this.u = value; } }

        public MarginData Margins { get { return this.@as; } set { this.@as = value; } }

        public AnchorData ClientData { get { return this.at; } set { this.at = value; } }

        public AnchorData ControlFormat { get { return this.at; } set { this.at = value; } }

        public ImageDataModel ImageData { get { return this.av; } set { this.av = value; } }

        /// <summary>The row of the comment's cell (x:Row).</summary>
        public int Row { get { return this.at?.ba ?? 0; } }

        /// <summary>The column of the comment's cell (x:Column).</summary>
        public int Column { get { return this.at?.az ?? 0; } }

        public int y { get { return this.Row; } }

        public int z { get { return this.Column; } }

        /// <summary>A copy with its own style and client data.</summary>
        public CommentShape Clone()
        {
            CommentShape copy = (CommentShape)this.MemberwiseClone();
            copy.ao = this.ao?.Clone();
            copy.at = this.at?.Clone();
            return copy;
        }

        public CommentShape f()
        {
            return this.Clone();
        }

        /// <summary>The client data of the shape (x:ClientData), as a control's property record reads it.</summary>
        public AnchorData GetClientData()
        {
            return this.at;
        }

        /// <summary>Reads a picture's stream from its start into bytes.</summary>
        public static byte[] ReadPictureBytes(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
