// The chart style reader names a text body's properties TextBodyProperties: they are a:bodyPr,
// OOModels.BodyProperties.
global using TextBodyProperties = GrapeCity.Documents.Excel.Drawing.OOModels.BodyProperties;
// The form controls' text direction (ButtonControl: a:bodyPr vert, ST_TextVerticalType) is
// named TextVerticalType there: it is TextDirection3.
global using TextVerticalType = GrapeCity.Documents.Excel.Drawing.OOModels.TextDirection3;
// The form control importer names the text anchoring of a:bodyPr (anchor: t, ctr, b, just, dist)
// TextAnchoring: it is ParagraphAlign.
global using TextAnchoring = GrapeCity.Documents.Excel.ParagraphAlign;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>How text is anchored in its shape (ST_TextAnchoringType).</summary>
    internal enum ParagraphAlign
    {
        t,
        ctr,
        b,
        just,
        dist,
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>How text that does not fit goes on vertically (ST_TextVertOverflowType).</summary>
    internal enum VerticalOverflow
    {
        overflow,
        ellipsis,
        clip,
    }

    /// <summary>How text that does not fit goes on horizontally (ST_TextHorzOverflowType).</summary>
    internal enum HorizontalOverflow
    {
        overflow,
        clip,
    }

    /// <summary>The direction of text in a shape (ST_TextVerticalType).</summary>
    internal enum TextDirection3
    {
        horz,
        vert,
        vert270,
        wordArtVert,
        eaVert,
        mongolianVert,
        wordArtVertRtl,
    }

    /// <summary>Whether text wraps in its shape (ST_TextWrappingType).</summary>
    internal enum TextWrapMode
    {
        none,
        square,
    }

    /// <summary>No autofit of the text (a:noAutofit).</summary>
    internal class NoAutofit
    {
    }

    /// <summary>The shape grows to fit its text (a:spAutoFit).</summary>
    internal class ShapeAutofit
    {
    }

    /// <summary>
    /// The text shrinks to fit its shape (a:normAutofit): the font scale (100000 = 100%) and the
    /// line spacing reduction.
    /// </summary>
    internal class NormalAutofit
    {
        public int? FontScale { get; set; } = 100000;

        public int? LnSpcReduction { get; set; } = 0;
    }

    /// <summary>
    /// The properties of a text body (a:bodyPr): rotation, paragraph spacing, overflow, direction,
    /// wrapping, insets in EMUs, columns, anchoring, autofit, 3-D and extensions. The chart code
    /// and the drawing part writer name some of them differently; both names reach one value.
    /// </summary>
    internal partial class BodyProperties
    {
        private bool useParagraphSpacing;
        private TextDirection3? vertical;
        private TextWrapMode? wrap;
        private int? leftInset;
        private int? topInset;
        private int? rightInset;
        private int? bottomInset;
        private ParagraphAlign? anchor;
        private bool? anchorCenter;
        private ShapeAutofit autofit;

        /// <summary>rot</summary>
        public int? Rotation { get; set; }

        /// <summary>spcFirstLastPara</summary>
        public bool UseParagraphSpacing { get { return this.useParagraphSpacing; } set { this.useParagraphSpacing = value; } }

        public bool IsWordArtFormatting { get { return this.useParagraphSpacing; } set { this.useParagraphSpacing = value; } }

        /// <summary>vertOverflow</summary>
        public VerticalOverflow? VerticalOverflow { get; set; }

        /// <summary>horzOverflow</summary>
        public HorizontalOverflow? HorizontalOverflow { get; set; }

        /// <summary>vert</summary>
        public TextDirection3? Vertical { get { return this.vertical; } set { this.vertical = value; } }

        public TextDirection3? OrientationOnText { get { return this.vertical; } set { this.vertical = value; } }

        /// <summary>wrap</summary>
        public TextWrapMode? Wrap { get { return this.wrap; } set { this.wrap = value; } }

        public TextWrapMode? WrapingText { get { return this.wrap; } set { this.wrap = value; } }

        /// <summary>lIns</summary>
        public int? LeftInset { get { return this.leftInset; } set { this.leftInset = value; } }

        public int? LeftInsetEmu { get { return this.leftInset; } set { this.leftInset = value; } }

        /// <summary>tIns</summary>
        public int? TopInset { get { return this.topInset; } set { this.topInset = value; } }

        public int? TopInsetEmu { get { return this.topInset; } set { this.topInset = value; } }

        /// <summary>rIns</summary>
        public int? RightInset { get { return this.rightInset; } set { this.rightInset = value; } }

        public int? RightInsetEmu { get { return this.rightInset; } set { this.rightInset = value; } }

        /// <summary>bIns</summary>
        public int? BottomInset { get { return this.bottomInset; } set { this.bottomInset = value; } }

        public int? BottomInsetEmu { get { return this.bottomInset; } set { this.bottomInset = value; } }

        /// <summary>numCol</summary>
        public int ColumnNumber { get; set; }

        /// <summary>spcCol</summary>
        public int ColumnSpacingEmu { get; set; }

        /// <summary>rtlCol</summary>
        public bool? IsRightToLeftColumns { get; set; }

        /// <summary>fromWordArt</summary>
        public bool IsWordArtCompatible { get; set; }

        /// <summary>anchor</summary>
        public ParagraphAlign? Anchor { get { return this.anchor; } set { this.anchor = value; } }

        public ParagraphAlign? Hanging { get { return this.anchor; } set { this.anchor = value; } }

        /// <summary>anchorCtr</summary>
        public bool? AnchorCenter { get { return this.anchorCenter; } set { this.anchorCenter = value; } }

        // The attributes under the letters the form controls set them by, in the schema's order
        // from vert (an): tIns (aq), rIns (ar), bIns (as), anchor (ax).
        public TextDirection3? an { get { return this.vertical; } set { this.vertical = value; } }

        public int? aq { get { return this.topInset; } set { this.topInset = value; } }

        public int? ar { get { return this.rightInset; } set { this.rightInset = value; } }

        public int? @as { get { return this.bottomInset; } set { this.bottomInset = value; } }

        public ParagraphAlign? ax { get { return this.anchor; } set { this.anchor = value; } }

        public bool? CenterTextInSpace { get { return this.anchorCenter; } set { this.anchorCenter = value; } }

        /// <summary>forceAA</summary>
        public bool ForceAntiAliasing { get; set; }

        /// <summary>upright</summary>
        public bool UpRight { get; set; }

        /// <summary>compatLnSpc</summary>
        public bool FontSpacingCompat { get; set; }

        /// <summary>noAutofit</summary>
        public NoAutofit NoAutofit { get; set; }

        /// <summary>normAutofit</summary>
        public NormalAutofit NormAutofit { get; set; }

        /// <summary>spAutoFit</summary>
        public ShapeAutofit Autofit { get { return this.autofit; } set { this.autofit = value; } }

        public ShapeAutofit SpAutofit { get { return this.autofit; } set { this.autofit = value; } }

        /// <summary>scene3d</summary>
        public Scene3D Scene3d { get; set; }

        /// <summary>sp3d</summary>
        public Shape3D Sp3d { get; set; }

        /// <summary>flatTx: the depth the text stands at when the shape is 3-D (its z).</summary>
        public DepthValue FlatText { get; set; }

        /// <summary>extLst</summary>
        public OOModels.ExtensionList ExtensionList { get; set; }

        public BodyProperties Clone()
        {
            return (BodyProperties)this.MemberwiseClone();
        }
    }
}
