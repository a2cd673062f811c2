// The parts of the legacy VML shape model (Drawing.CommentShape in VmlModels.cs): style, text box,
// lock, shadow, path and x:ClientData, under the names the comment code and the VML reader use
// (Drawing.AnchorData, Drawing.PlacementData). The form control and picture code of another
// version name the client data ControlFormatState and the style VmlShapeStyle; its x:Anchor is
// Drawing/ShapeAnchor2.cs's anchor (FillLineFormat).
global using ControlFormatState = GrapeCity.Documents.Excel.Drawing.AnchorData;
global using VmlShapeStyle = GrapeCity.Documents.Excel.Drawing.PlacementData;
global using FillLineFormat = GrapeCity.Documents.Excel.Drawing.ShapeAnchor2;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The VML drawing a legacy shape belongs to (comments, controls, header/footer pictures ...).</summary>
    internal enum DrawingKind
    {
        Empty,
        CommentsVmlDrawing,
        ControlVmlDrawing,
        GraphicVmlDrawing,
        AutoShapeVmlDrawing,
        LinkedPictureVmlDrawing,
    }

    /// <summary>A length of a VML style with its unit, e.g. 12.5 and "pt".</summary>
    internal class FontSizeParser
    {
        public double c;
        public string d = "pt";

        public double Value
        {
            get { return this.c; }
            set { this.c = value; }
        }

        public string Unit
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public FontSizeParser Clone()
        {
            return (FontSizeParser)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// The style of a VML shape: visibility, position kind, left, top, width and height, z-index
    /// and text wrapping.
    /// </summary>
    internal class PlacementData
    {
        /// <summary>visibility (false for hidden)</summary>
        public bool l = true;
        /// <summary>position</summary>
        public string m;
        /// <summary>margin-left</summary>
        public FontSizeParser n = new FontSizeParser();
        /// <summary>margin-top</summary>
        public FontSizeParser o = new FontSizeParser();
        /// <summary>width</summary>
        public FontSizeParser p = new FontSizeParser();
        /// <summary>height</summary>
        public FontSizeParser q = new FontSizeParser();
        /// <summary>z-index</summary>
        public int r;
        /// <summary>mso-wrap-style</summary>
        public string s;
        /// <summary>layout-flow ("vertical" for a button's vertical text)</summary>
        public string u;
        /// <summary>mso-layout-flow-alt ("bottom-to-top", "top-to-bottom")</summary>
        public string v;

        public bool Visible { get { return this.l; } set { this.l = value; } }

        public string Position { get { return this.m; } set { this.m = value; } }

        public FontSizeParser Left { get { return this.n; } set { this.n = value; } }

        public FontSizeParser MarginLeft { get { return this.n; } set { this.n = value; } }

        public FontSizeParser Top { get { return this.o; } set { this.o = value; } }

        public FontSizeParser MarginTop { get { return this.o; } set { this.o = value; } }

        public FontSizeParser Width { get { return this.p; } set { this.p = value; } }

        public FontSizeParser Height { get { return this.q; } set { this.q = value; } }

        public int ZIndex { get { return this.r; } set { this.r = value; } }

        public string WrapStyle { get { return this.s; } set { this.s = value; } }

        public PlacementData Clone()
        {
            PlacementData copy = (PlacementData)this.MemberwiseClone();
            copy.n = this.n?.Clone();
            copy.o = this.o?.Clone();
            copy.p = this.p?.Clone();
            copy.q = this.q?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The text box of a VML shape (v:textbox): its inset text, its style, the four insets (left,
    /// top, right, bottom, e.g. "3.6pt") and whether the insets are automatic.
    /// </summary>
    internal class MarginData
    {
        /// <summary>inset</summary>
        public string i;
        /// <summary>style</summary>
        public string j;
        /// <summary>left inset</summary>
        public string k;
        /// <summary>top inset</summary>
        public string l;
        /// <summary>right inset</summary>
        public string m;
        /// <summary>bottom inset</summary>
        public string n;
        private bool? autoInset;
        /// <summary>The text box's rich text (the div's content): a form control's text, kept
        /// with the VML shape when the control's Text is set.</summary>
        public TextRunProperties p;

        public string Inset { get { return this.i; } set { this.i = value; } }

        public bool? AutoInset { get { return this.autoInset; } set { this.autoInset = value; } }

        public string Left { get { return this.k; } set { this.k = value; } }

        public string Top { get { return this.l; } set { this.l = value; } }

        public string Right { get { return this.m; } set { this.m = value; } }

        public string Bottom { get { return this.n; } set { this.n = value; } }
    }

    /// <summary>
    /// The rich text of a VML text box (the text inside its div): a form control's text (h),
    /// as TextControlBase.Text sets it.
    /// </summary>
    internal class TextRunProperties
    {
        /// <summary>The text.</summary>
        public string h;
    }

    /// <summary>The shadow of a VML shape (v:shadow): on and colour, as written.</summary>
    internal class ShadowModel
    {
        /// <summary>on</summary>
        public string e;
        /// <summary>color</summary>
        public string f;
    }

    /// <summary>The lock of a VML shape (o:lock): its extension kind ("edit") and the locks.</summary>
    internal class LockModel
    {
        /// <summary>v:ext</summary>
        public string ssd;
        /// <summary>rotation</summary>
        public bool c;
        /// <summary>text</summary>
        public bool l;

        public string thg { get { return this.ssd; } set { this.ssd = value; } }
    }

    /// <summary>The path of a VML shape (v:path).</summary>
    internal class PathModel
    {
        public string e;
    }

    /// <summary>
    /// The client data of a VML shape (x:ClientData): the object type, the cell anchor, the
    /// anchor flags, the text alignment, the control settings (value, bounds, increments, list
    /// selection, links) and the comment's cell.
    /// </summary>
    internal class AnchorData
    {
        /// <summary>ObjectType</summary>
        public string au;
        /// <summary>Anchor</summary>
        public ShapeAnchor2 av;
        /// <summary>AutoFill</summary>
        public bool aw;
        /// <summary>TextHAlign</summary>
        public HorizontalAlignment ax = HorizontalAlignment.General;
        /// <summary>TextVAlign</summary>
        public VerticalAlignment ay = VerticalAlignment.Top;
        /// <summary>Column</summary>
        public int? az;
        /// <summary>Row</summary>
        public int? ba;
        /// <summary>Visible</summary>
        public bool bb;
        /// <summary>Locked</summary>
        public bool bc = true;
        /// <summary>NoThreeD</summary>
        public bool bd;
        /// <summary>MoveWithCells</summary>
        public bool be;
        /// <summary>SizeWithCells</summary>
        public bool bf;
        /// <summary>LockText</summary>
        public bool bg = true;
        /// <summary>AutoLine</summary>
        public bool bi;
        /// <summary>DropLines</summary>
        public int? bj;
        /// <summary>FmlaMacro</summary>
        public string bk;
        /// <summary>SelType</summary>
        public GrapeCity.Documents.Excel.Forms.ListSelectionMode bm;
        /// <summary>NoThreeD2 (drop-downs and lists)</summary>
        public bool bn;
        /// <summary>NoThreeD (other kinds)</summary>
        public bool bo;
        /// <summary>Sel (1-based)</summary>
        public int? bp;
        /// <summary>Dx</summary>
        public int? bq;
        /// <summary>Page</summary>
        public int? br;
        /// <summary>Inc</summary>
        public int? bs = 1;
        /// <summary>Val</summary>
        public int? bt;
        /// <summary>Min</summary>
        public int? bu;
        /// <summary>Max</summary>
        public int? bv = 100;
        /// <summary>FmlaLink</summary>
        public string bw;
        /// <summary>FmlaRange</summary>
        public string bx;
        /// <summary>Checked (0 unchecked, 1 checked, 2 mixed)</summary>
        public int by;
        /// <summary>Horiz</summary>
        public bool bz;
        /// <summary>Colored</summary>
        public bool ca;
        /// <summary>PrintObject</summary>
        public bool cf = true;
        /// <summary>Cancel</summary>
        public bool ch;
        /// <summary>Default</summary>
        public bool ci;
        /// <summary>Dismiss</summary>
        public bool cj;
        /// <summary>Help</summary>
        public bool ck;
        /// <summary>the selected items of a multi-select list (1-based)</summary>
        public List<int> cl = new List<int>();
        /// <summary>FmlaMacro: the macro the control runs</summary>
        public string bh;
        /// <summary>LCT: the list's type</summary>
        public string bl;
        /// <summary>CF: the clipboard format of a picture</summary>
        public string cb;
        /// <summary>DDE: the link is a DDE link</summary>
        public bool cd;
        /// <summary>Camera: the picture is a camera picture</summary>
        public bool ce;
        /// <summary>ListItem: the list's items</summary>
        public List<string> cg = new List<string>();
        /// <summary>FmlaPict: the picture's formula</summary>
        public string at;
        /// <summary>AutoPict: the picture is sized automatically</summary>
        public bool cc;

        public string ObjectType { get { return this.au; } set { this.au = value; } }

        public string ControlType { get { return this.au; } set { this.au = value; } }

        public ShapeAnchor2 Anchor { get { return this.av; } set { this.av = value; } }

        public int? Column { get { return this.az; } set { this.az = value; } }

        public int? Row { get { return this.ba; } set { this.ba = value; } }

        public bool Visible { get { return this.bb; } set { this.bb = value; } }

        public bool Locked { get { return this.bc; } set { this.bc = value; } }

        public bool MoveWithCells { get { return this.be; } set { this.be = value; } }

        public bool SizeWithCells { get { return this.bf; } set { this.bf = value; } }

        public int CurrentValue { get { return this.bt ?? 0; } set { this.bt = value; } }

        public bool IsHorizontal { get { return this.bz; } set { this.bz = value; } }

        public string ListFillRange { get { return this.bx; } set { this.bx = value; } }

        public int SelectedIndex { get { return this.bp ?? 0; } set { this.bp = value; } }

        public List<int> SelectedIndices { get { return this.cl; } set { this.cl = value; } }

        public List<string> ListItems { get { return this.cg; } set { this.cg = value; } }

        public string FormulaPicture { get { return this.at; } set { this.at = value; } }

        public bool AutoPicture { get { return this.cc; } set { this.cc = value; } }

        public AnchorData Clone()
        {
            AnchorData copy = (AnchorData)this.MemberwiseClone();
            copy.av = this.av?.Clone();
            copy.cl = new List<int>(this.cl);
            copy.cg = new List<string>(this.cg);
            return copy;
        }
    }
}
