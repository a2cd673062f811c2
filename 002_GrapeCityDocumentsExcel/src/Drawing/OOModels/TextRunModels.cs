// The chart style entries' default run properties (cs:defRPr) reach the run properties by this
// name outside namespace OOModels.
global using RunPropertiesModel = GrapeCity.Documents.Excel.Drawing.OOModels.RunPropertiesModel;
// The text list styles and text fields name the run and paragraph properties outside
// namespace OOModels.
global using ParagraphProperties = GrapeCity.Documents.Excel.Drawing.OOModels.ParagraphProperties;

using System.Collections.Generic;

// The text of drawing shapes (a:p, a:pPr, a:rPr and their parts) as the drawing part writer and the
// shape view model read it: run properties (RunPropertiesModel), spacing (LineSpacing), tab stops
// (TabStopListModel, TabStopModel), bullets, fonts (RunProperties = a:latin/a:ea/a:cs/a:sym/a:buFont),
// and the empty flag elements. Its enumerations are the first commit's OOModels enums
// (ParagraphAlignment2, TextJustification, TextVerticalAlignment, UnderlineStyle, StrikeStyle, CapsStyle).
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>A font of a run or a bullet (a:latin, a:ea, a:cs, a:sym, a:buFont).</summary>
    internal class RunProperties
    {
        public string Typeface { get; set; }

        public string Panose { get; set; }

        public int PitchFamily { get; set; }

        public int Charset { get; set; } = 1;

        public int CharSet { get { return this.Charset; } set { this.Charset = value; } }

        public RunProperties Clone()
        {
            return (RunProperties)this.MemberwiseClone();
        }
    }

    /// <summary>A percentage of spacing or bullet size (a:spcPct, a:buSzPct: val, 100000 = 100%).</summary>
    internal class SpacingInfo
    {
        /// <summary>val</summary>
        public PercentageValue b;

        public int? Amount
        {
            get { return this.b == null ? (int?)null : this.b.b; }
            set { this.b = value.HasValue ? new PercentageValue() { b = value.Value } : null; }
        }

        public int? Percent { get { return this.Amount; } set { this.Amount = value; } }

        public int? Value { get { return this.Amount; } set { this.Amount = value; } }
    }

    /// <summary>A spacing or bullet size in hundredths of a point (a:spcPts, a:buSzPts: val).</summary>
    internal class SpacingPoints
    {
        /// <summary>val</summary>
        public int b;

        public int Points { get { return this.b; } set { this.b = value; } }

        public int Value { get { return this.b; } set { this.b = value; } }
    }

    /// <summary>A line or paragraph spacing (a:lnSpc, a:spcBef, a:spcAft): a percentage or points.</summary>
    internal class LineSpacing
    {
        /// <summary>spcPct</summary>
        public SpacingInfo c;
        /// <summary>spcPts</summary>
        public SpacingPoints d;

        public SpacingInfo Percent { get { return this.c; } set { this.c = value; } }

        public SpacingPoints Points { get { return this.d; } set { this.d = value; } }
    }

    /// <summary>A tab stop (a:tab): its position in EMUs and alignment.</summary>
    internal class TabStopModel
    {
        /// <summary>pos</summary>
        public int e;
        /// <summary>algn</summary>
        public ParagraphAlignment2 g;
    }

    /// <summary>The tab stops of a paragraph (a:tabLst).</summary>
    internal partial class TabStopListModel
    {
        public List<TabStopModel> c = new List<TabStopModel>();
    }

    /// <summary>A character bullet (a:buChar char).</summary>
    internal class BulletChar
    {
        private string character;

        public string Char { get { return this.character; } set { this.character = value; } }

        public string Character { get { return this.character; } set { this.character = value; } }
    }

    /// <summary>A picture bullet (a:buBlip).</summary>
    internal class BlipHolder
    {
        public BlipProperties Blip { get; set; }
    }

    /// <summary>The bullet colour follows the text (a:buClrTx).</summary>
    internal class EmptyElementH
    {
    }

    /// <summary>The bullet size follows the text (a:buSzTx).</summary>
    internal class EmptyElementI
    {
    }

    /// <summary>The bullet font follows the text (a:buFontTx).</summary>
    internal class EmptyElementL
    {
    }

    /// <summary>No bullet (a:buNone).</summary>
    internal class EmptyElementP
    {
    }

    /// <summary>The underline line follows the text (a:uLnTx).</summary>
    internal class EmptyElementS
    {
    }

    /// <summary>The underline fill follows the text (a:uFillTx).</summary>
    internal class EmptyElementT
    {
    }

    /// <summary>
    /// The properties of a run (a:rPr, a:defRPr, a:endParaRPr): its line, fill, effects,
    /// highlight, underline line and fill, fonts, links and extensions, and its attributes
    /// (kumimoji, lang, altLang, size, bold, italic, underline, strike, kern, caps, spacing,
    /// normalizeH, baseline, noProof, dirty, err, smtClean, smtId, bmk) with the flags that say
    /// whether bold, italic, underline and strike were given.
    /// </summary>
    internal partial class RunPropertiesModel
    {
        /// <summary>ln</summary>
        public AxisStyleSettings ay;
        /// <summary>noFill</summary>
        public AxisLineFormat az;
        /// <summary>solidFill</summary>
        public ColorReference ba;
        /// <summary>gradFill</summary>
        public GradientFillProperties bb;
        /// <summary>pattFill</summary>
        public GradientFillModel bc;
        /// <summary>grpFill</summary>
        public GroupFill bd;
        /// <summary>blipFill</summary>
        public BlipFill afr;
        /// <summary>effectLst</summary>
        public EffectList be;
        /// <summary>effectDag</summary>
        public EffectContainer bf;
        /// <summary>highlight</summary>
        public ColorChoice bg;
        /// <summary>uLnTx</summary>
        public EmptyElementS bh;
        /// <summary>uLn</summary>
        public AxisStyleSettings bi;
        /// <summary>uFillTx</summary>
        public EmptyElementT bj;
        /// <summary>uFill</summary>
        public FillProperties bk;
        /// <summary>latin</summary>
        public RunProperties bl;
        /// <summary>ea</summary>
        public RunProperties bm;
        /// <summary>cs</summary>
        public RunProperties bn;
        /// <summary>sym</summary>
        public RunProperties bo;
        /// <summary>hlinkClick</summary>
        public Hyperlink2 bp;
        /// <summary>hlinkMouseOver</summary>
        public Hyperlink2 bq;
        /// <summary>extLst</summary>
        public ExtensionList br;
        /// <summary>kumimoji</summary>
        public bool bs;
        /// <summary>lang</summary>
        public string bt;
        /// <summary>altLang</summary>
        public string bu;
        /// <summary>sz (hundredths of a point)</summary>
        public int bv;
        /// <summary>b</summary>
        public bool bx;
        /// <summary>b was given</summary>
        public bool by;
        /// <summary>i</summary>
        public bool bz;
        /// <summary>i was given</summary>
        public bool ca;
        /// <summary>u</summary>
        public UnderlineStyle cb;
        /// <summary>u was given</summary>
        public bool cc;
        /// <summary>strike</summary>
        public StrikeStyle cd;
        /// <summary>strike was given</summary>
        public bool ce;
        /// <summary>kern</summary>
        public int? cf;
        /// <summary>cap</summary>
        public CapsStyle cg;
        /// <summary>spc</summary>
        public int? ch;
        /// <summary>normalizeH</summary>
        public bool cj;
        /// <summary>baseline</summary>
        public PercentageValue ck;
        /// <summary>noProof</summary>
        public bool cm;
        /// <summary>dirty</summary>
        public bool cn = true;
        /// <summary>err</summary>
        public bool co;
        /// <summary>smtClean</summary>
        public bool cp = true;
        /// <summary>smtId</summary>
        public uint cq;
        /// <summary>bmk</summary>
        public string cr;

        /// <summary>sz, in hundredths of a point (900 = 9 pt)</summary>
        public int FontSize { get { return this.bv; } set { this.bv = value; } }
    }

    /// <summary>
    /// The properties of a paragraph (a:pPr): spacing, bullets, tab stops, default run
    /// properties, extensions, and its attributes (margins, level, indent, alignment, default tab
    /// size, right-to-left, line breaking, font alignment, hanging punctuation).
    /// </summary>
    internal class ParagraphProperties
    {
        /// <summary>lnSpc</summary>
        public LineSpacing ac;
        /// <summary>spcBef</summary>
        public LineSpacing ad;
        /// <summary>spcAft</summary>
        public LineSpacing ae;
        /// <summary>buClrTx</summary>
        public EmptyElementH af;
        /// <summary>buClr</summary>
        public ColorChoice ag;
        /// <summary>buSzTx</summary>
        public EmptyElementI ah;
        /// <summary>buSzPct</summary>
        public SpacingInfo ai;
        /// <summary>buSzPts</summary>
        public SpacingPoints aj;
        /// <summary>buFontTx</summary>
        public EmptyElementL ak;
        /// <summary>buFont</summary>
        public RunProperties al;
        /// <summary>buNone</summary>
        public EmptyElementP am;
        /// <summary>buAutoNum</summary>
        public AutoNumber an;
        /// <summary>buChar</summary>
        public BulletChar ao;
        /// <summary>buBlip</summary>
        public BlipHolder ap;
        /// <summary>tabLst</summary>
        public TabStopListModel aq;
        /// <summary>defRPr</summary>
        public RunPropertiesModel ar;
        /// <summary>extLst</summary>
        public ExtensionList @as;
        /// <summary>marL</summary>
        public int? at;
        /// <summary>marR</summary>
        public int au;
        /// <summary>lvl</summary>
        public int av;
        /// <summary>indent</summary>
        public int? aw;
        /// <summary>algn</summary>
        public TextJustification? ax;
        /// <summary>defTabSz</summary>
        public int ay;
        /// <summary>rtl</summary>
        public bool az;
        /// <summary>eaLnBrk</summary>
        public bool ba = true;
        /// <summary>fontAlgn</summary>
        public TextVerticalAlignment bb;
        /// <summary>latinLnBrk</summary>
        public bool bc;
        /// <summary>hangingPunct</summary>
        public bool bd = true;

        public AutoNumber AutoNumber { get { return this.an; } set { this.an = value; } }

        public BulletChar BulletChar { get { return this.ao; } set { this.ao = value; } }

        public ColorChoice BulletColor { get { return this.ag; } set { this.ag = value; } }

        public RunProperties BulletFont { get { return this.al; } set { this.al = value; } }

        public SpacingInfo BulletSize { get { return this.ai; } set { this.ai = value; } }

        public EmptyElementP NoBullet { get { return this.am; } set { this.am = value; } }

        public TextJustification? Alignment { get { return this.ax; } set { this.ax = value; } }

        public int? LeftMargin { get { return this.at; } set { this.at = value; } }

        public int? Indent { get { return this.aw; } set { this.aw = value; } }

        public LineSpacing LineSpacing { get { return this.ac; } set { this.ac = value; } }

        public LineSpacing SpaceBefore { get { return this.ad; } set { this.ad = value; } }

        public LineSpacing SpaceAfter { get { return this.ae; } set { this.ae = value; } }
    }

    /// <summary>
    /// A text run of shape text (a:r): its text (a, a:t) and its run properties (b, a:rPr). The
    /// paragraph's run list holds it with the line breaks and fields (ParagraphRunBase).
    /// </summary>
    internal class TextRunElement : ParagraphRunBase
    {
        /// <summary>t</summary>
        public string a;
        /// <summary>rPr</summary>
        public RunPropertiesModel b;

        public string Text { get { return this.a; } set { this.a = value; } }

        public override RunPropertiesModel RunProperties { get { return this.b; } set { this.b = value; } }
    }

    /// <summary>
    /// A paragraph of shape text (a:p): its properties, its runs (text runs, line breaks,
    /// fields) and the properties of its end mark.
    /// </summary>
    internal class ParagraphModel
    {
        private ParagraphProperties properties;

        public ParagraphProperties ParagraphProperties { get { return this.properties; } set { this.properties = value; } }

        public ParagraphProperties Properties { get { return this.properties; } set { this.properties = value; } }

        public List<ParagraphRunBase> TextRuns { get; set; } = new List<ParagraphRunBase>();

        public RunPropertiesModel EndParagraphRunProperties { get; set; }

        /// <summary>The properties (pPr) under the letter the form control readers read them by.</summary>
        public ParagraphProperties d { get { return this.properties; } set { this.properties = value; } }

        /// <summary>The runs under the letter the form control readers read them by.</summary>
        public List<ParagraphRunBase> e { get { return this.TextRuns; } set { this.TextRuns = value; } }
    }
}
