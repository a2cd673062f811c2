/*
 * Parses DrawingML text and drawing XML from package parts into in-memory models, then links those
 * models to the parts their relationships point to. Each Read method starts with the XmlReader on
 * its element's start tag. Where attributes are read, it goes through them with MoveToAttribute
 * and returns with MoveToElement. Where children are read, a Read loop bounded by the element's
 * depth passes each known child to the matching Read method and passes over the rest. A child
 * reader returns on its own element or end tag, so the parent loop resumes with the next sibling.
 * ResolveDrawingParts and LoadDrawingParts parse a whole drawing part first, then call
 * ResolveRelationships to fill hyperlink addresses, charts and image bytes into the parsed anchors
 * by relationship id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.Core;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Builds a TextBody from its children and never reads the element's own attributes, so any
        /// self-closing element returns a TextBody with nothing set. bodyPr and lstStyle each
        /// replace a single stored value, so when one is repeated the last wins. Each p is appended
        /// to Paragraphs in document order. The loop ends on this element's end tag and the reader
        /// is returned there, ready for the caller's next Read.
        /// </summary>
        public static TextBody ReadTextBody(System.Xml.XmlReader reader)
        {
            var oObj = new TextBody();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            // Depth of this element's start tag. Children sit one level deeper, and the first node
            // found back at this depth is the matching end tag.
            var startDepth = reader.Depth;
            var notread = false;
            // notread lets a branch that has already moved the reader skip the next Read. No
            // branch in this method sets it, so every pass calls Read.
            while (notread || reader.Read())
            {
                notread = false;
                // Stops on this element's end tag before the switch could treat it as a child.
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        // Only the last bodyPr is kept, because each one found overwrites
                        // BodyProperties.
                        case "bodyPr":
                            var oT = ReadTextBodyProperties(reader);
                            oObj.BodyProperties = oT;
                            {
                            }
                            break;
                        case "lstStyle":
                            var oW = ReadTextListStyle(reader);
                            oObj.ListStyle = oW;
                            {
                            }
                            break;
                        case "p":
                            var oZ = ReadParagraph(reader);
                            // Paragraphs keep document order, so two p children give a list of
                            // two, first to last.
                            oObj.Paragraphs.Add(oZ);
                            break;
                    }
                }

                // Checked again after a child reader returns, so the loop exits without another
                // Read if that reader stopped on a node at or above this depth.
                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Returns a fresh EmptyElementH for every input: nothing in the element is read. The
        /// caller stores the instance, so a non-null field shows that the element appeared. Any
        /// attributes or children are left for the caller's Read loop to walk past.
        /// </summary>
        public static EmptyElementH ReadBulletColorFollowText(System.Xml.XmlReader reader)
        {
            var oObj = new EmptyElementH();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            return oObj;
        }
        /// <summary>
        /// Same shape as ReadBulletColorFollowText: a new EmptyElementI whose presence in the
        /// caller's field is its only information.
        /// </summary>
        public static EmptyElementI ReadBulletSizeFollowText(System.Xml.XmlReader reader)
        {
            var oObj = new EmptyElementI();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            return oObj;
        }
        /// <summary>
        /// Reads only the val attribute into a SpacingInfo, converting it with ReadPercentageValue.
        /// Other attributes are ignored, and a missing val leaves the field at its default.
        /// Children are not read; the reader ends back on the element, and the caller's loop
        /// carries on from there.
        /// </summary>
        public static SpacingInfo ReadBulletSizePercent(System.Xml.XmlReader reader)
        {
            var oObj = new SpacingInfo();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            // AttributeCount is zero for an element with no attributes, so a non-empty element
            // without them goes straight to MoveToElement.
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "val":
                        var oV = ReadPercentageValue(reader);
                        oObj.b = oV;
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Reads val as an xs:int into SpacingPoints.Value. Text that is not a valid integer, such
        /// as a decimal, makes ReadContentAsInt throw. Children are not read, and the reader ends
        /// on the element.
        /// </summary>
        public static SpacingPoints ReadBulletSizePoints(System.Xml.XmlReader reader)
        {
            var oObj = new SpacingPoints();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "val":
                        var oV = reader.ReadContentAsInt();
                        oObj.Value = (int)oV;
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Same shape as ReadBulletColorFollowText, returning a new EmptyElementL for any input.
        /// </summary>
        public static EmptyElementL ReadBulletFontFollowText(System.Xml.XmlReader reader)
        {
            var oObj = new EmptyElementL();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            return oObj;
        }
        /// <summary>
        /// Fills an AutoNumber from the type and startAt attributes, in whatever order they appear.
        /// startAt must be valid integer text. A missing attribute leaves its field at the
        /// AutoNumber default.
        /// </summary>
        public static AutoNumber ReadAutoNumberBullet(System.Xml.XmlReader reader)
        {
            var oObj = new AutoNumber();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "type":
                        var oY = reader.ReadContentAsString();
                        // Enum.Parse with this overload is case-sensitive and throws
                        // ArgumentException when the text is neither an AutoNumberScheme member
                        // name nor a number. A numeric string such as 3 is accepted as that
                        // underlying value even when no member has it.
                        oObj.Scheme = (AutoNumberScheme)Enum.Parse(typeof(AutoNumberScheme), oY);
                        {
                        }
                        break;
                    case "startAt":
                        var oZ = reader.ReadContentAsInt();
                        oObj.StartAt = (int)oZ;
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Copies the char attribute text unchanged into BulletChar.Char, whether it is one
        /// character or several. Without the attribute, Char keeps its default.
        /// </summary>
        public static BulletChar ReadCharBullet(System.Xml.XmlReader reader)
        {
            var oObj = new BulletChar();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "char":
                        var oY = reader.ReadContentAsString();
                        oObj.Char = oY;
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Keeps the last blip child, read by ReadBlipProperties. The element's own attributes are
        /// not read, and a self-closing element returns a BlipHolder with no Blip.
        /// </summary>
        public static BlipHolder ReadPictureBullet(System.Xml.XmlReader reader)
        {
            var oObj = new BlipHolder();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "blip":
                            var oW = ReadBlipProperties(reader);
                            oObj.Blip = oW;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Same shape as ReadBulletColorFollowText, returning a new EmptyElementP whose presence
        /// alone is recorded by the caller.
        /// </summary>
        public static EmptyElementP ReadNoBullet(System.Xml.XmlReader reader)
        {
            var oObj = new EmptyElementP();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            return oObj;
        }
        /// <summary>
        /// Shared by the latin, ea, cs and sym run fonts and by buFont. Each call produces a
        /// RunProperties that carries only the four font attributes. typeface and panose are kept
        /// as text. pitchFamily and charset go through sbyte.Parse, which accepts only -128 to 127:
        /// 128 throws OverflowException, and non-numeric text throws FormatException.
        /// </summary>
        public static RunProperties ReadTextFont(System.Xml.XmlReader reader)
        {
            var oObj = new RunProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "typeface":
                        var oY = reader.ReadContentAsString();
                        oObj.Typeface = oY;
                        {
                        }
                        break;
                    case "panose":
                        var oZ = reader.ReadContentAsString();
                        oObj.Panose = oZ;
                        break;
                    case "pitchFamily":
                        var o0 = reader.ReadContentAsString();
                        // sbyte.Parse is called without a hex number style, so only decimal text
                        // such as 34 is accepted here.
                        oObj.PitchFamily = (sbyte)sbyte.Parse(o0);
                        {
                        }
                        break;
                    case "charset":
                        var o1 = reader.ReadContentAsString();
                        oObj.Charset = (sbyte)sbyte.Parse(o1);
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Same shape as ReadBulletColorFollowText, returning a new EmptyElementS; the caller
        /// stores it for uLnTx.
        /// </summary>
        public static EmptyElementS ReadUnderlineFollowText(System.Xml.XmlReader reader)
        {
            var oObj = new EmptyElementS();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            return oObj;
        }
        /// <summary>
        /// Same shape as ReadBulletColorFollowText, returning a new EmptyElementT; the caller
        /// stores it for uFillTx.
        /// </summary>
        public static EmptyElementT ReadUnderlineFillFollowText(System.Xml.XmlReader reader)
        {
            var oObj = new EmptyElementT();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            return oObj;
        }
        /// <summary>
        /// Reads the fill-kind children of an element such as uFill into one FillProperties. Each
        /// kind has its own field, so several kinds listed together all stay set, and a repeated
        /// kind keeps the last. Unknown children are passed over, and a self-closing element
        /// returns an object with no fill set.
        /// </summary>
        public static FillProperties ReadFillProperties2(System.Xml.XmlReader reader)
        {
            var oObj = new FillProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "noFill":
                            var pa = ReadNoFill(reader);
                            oObj.NoFill = pa;
                            {
                            }
                            break;
                        case "solidFill":
                            var pb = ReadSolidFill(reader);
                            oObj.SolidFill = pb;
                            {
                            }
                            break;
                        case "gradFill":
                            var pc = ReadGradientFill(reader);
                            oObj.GradFill = pc;
                            {
                            }
                            break;
                        case "blipFill":
                            var pd = ReadBlipFill(reader);
                            oObj.BlipFill = pd;
                            {
                            }
                            break;
                        case "pattFill":
                            var pe = ReadPatternFill(reader);
                            oObj.PattFill = pe;
                            {
                            }
                            break;
                        case "grpFill":
                            var pf = ReadGroupFill(reader);
                            oObj.GrpFill = pf;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Builds a RunPropertiesModel in two passes: first every recognised attribute, then the
        /// child elements unless the element is self-closing. This file uses it for defRPr and for
        /// the rPr of line breaks, field runs and text runs. Flags must be xs:boolean (true, false,
        /// 1 or 0). sz, kern and spc must be xs:int. u, strike and cap must be exact member names
        /// or numbers, and smtId must be an unsigned 32-bit number. Any other text throws and ends
        /// the read.
        /// </summary>
        public static RunPropertiesModel ReadRunProperties2(System.Xml.XmlReader reader)
        {
            var oObj = new RunPropertiesModel();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "kumimoji":
                        var oW = reader.ReadContentAsBoolean();
                        oObj.bs = oW;
                        {
                        }
                        break;
                    case "lang":
                        var oX = reader.ReadContentAsString();
                        oObj.bt = oX;
                        {
                        }
                        break;
                    case "altLang":
                        var oY = reader.ReadContentAsString();
                        oObj.bu = oY;
                        {
                        }
                        break;
                    case "sz":
                        var oZ = reader.ReadContentAsInt();
                        oObj.bv = (int)oZ;
                        {
                        }
                        break;
                    // b, i, u and strike each also set a second field to true whenever the
                    // attribute appears, even for b="0". The other attributes set only their
                    // value.
                    case "b":
                        var o0 = reader.ReadContentAsBoolean();
                        oObj.bx = o0; oObj.by = true;
                        {
                        }
                        break;
                    case "i":
                        var o1 = reader.ReadContentAsBoolean();
                        oObj.bz = o1; oObj.ca = true;
                        {
                        }
                        break;
                    case "u":
                        var o2 = reader.ReadContentAsString();
                        // The flag is set before Enum.Parse runs, so for an unknown underline name
                        // the flag is already true when the ArgumentException leaves.
                        oObj.cc = true; oObj.cb = (UnderlineStyle)Enum.Parse(typeof(UnderlineStyle), o2);
                        {
                        }
                        break;
                    case "strike":
                        var o3 = reader.ReadContentAsString();
                        oObj.ce = true; oObj.cd = (StrikeStyle)Enum.Parse(typeof(StrikeStyle), o3);
                        {
                        }
                        break;
                    case "kern":
                        var o4 = reader.ReadContentAsInt();
                        oObj.cf = (int?)o4;
                        {
                        }
                        break;
                    case "cap":
                        var o5 = reader.ReadContentAsString();
                        oObj.cg = (CapsStyle)Enum.Parse(typeof(CapsStyle), o5);
                        {
                        }
                        break;
                    case "spc":
                        var o6 = reader.ReadContentAsInt();
                        oObj.ch = (int?)o6;
                        {
                        }
                        break;
                    case "normalizeH":
                        var o7 = reader.ReadContentAsBoolean();
                        oObj.cj = o7;
                        {
                        }
                        break;
                    case "baseline":
                        var o8 = ReadPercentageValue(reader);
                        oObj.ck = o8;
                        {
                        }
                        break;
                    case "noProof":
                        var o9 = reader.ReadContentAsBoolean();
                        oObj.cm = o9;
                        {
                        }
                        break;
                    case "dirty":
                        var pa = reader.ReadContentAsBoolean();
                        oObj.cn = pa;
                        {
                        }
                        break;
                    case "err":
                        var pb = reader.ReadContentAsBoolean();
                        oObj.co = pb;
                        {
                        }
                        break;
                    case "smtClean":
                        var pc = reader.ReadContentAsBoolean();
                        oObj.cp = pc;
                        {
                        }
                        break;
                    case "smtId":
                        var pd = reader.ReadContentAsString();
                        // uint.Parse rejects negative text and values above 4294967295, and parses
                        // with the current culture.
                        oObj.cq = uint.Parse(pd);
                        {
                        }
                        break;
                    case "bmk":
                        var pe = reader.ReadContentAsString();
                        oObj.cr = pe;
                        {
                        }
                        break;
                }
            }

            // Without this move, Depth would be that of the last attribute, one level below the
            // element. startDepth would then equal the children's depth, and the loop would stop
            // at the first child.
            reader.MoveToElement();
            // IsEmptyElement only describes the element node, so it is tested after the move. A
            // self-closing rPr with only lang and sz set ends here with just those attributes.
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "ln":
                            // ln and uLn both go through ReadLineProperties but are stored in
                            // different fields.
                            var pg = ReadLineProperties(reader);
                            oObj.ay = pg;
                            {
                            }
                            break;
                        case "noFill":
                            var ph = ReadNoFill(reader);
                            oObj.az = ph;
                            {
                            }
                            break;
                        case "solidFill":
                            var pi = ReadSolidFill(reader);
                            oObj.ba = pi;
                            {
                            }
                            break;
                        case "gradFill":
                            var pj = ReadGradientFill(reader);
                            oObj.bb = pj;
                            {
                            }
                            break;
                        case "blipFill":
                            var pk = ReadBlipFill(reader);
                            oObj.afr = pk;
                            {
                            }
                            break;
                        case "pattFill":
                            var pl = ReadPatternFill(reader);
                            oObj.bc = pl;
                            {
                            }
                            break;
                        case "grpFill":
                            var pm = ReadGroupFill(reader);
                            oObj.bd = pm;
                            {
                            }
                            break;
                        case "effectLst":
                            var pn = ReadEffectList(reader);
                            oObj.be = pn;
                            {
                            }
                            break;
                        case "effectDag":
                            var po = ReadEffectContainer(reader);
                            oObj.bf = po;
                            {
                            }
                            break;
                        case "highlight":
                            var pp = ReadColorChoice(reader);
                            oObj.bg = pp;
                            {
                            }
                            break;
                        case "uLnTx":
                            var pq = ReadUnderlineFollowText(reader);
                            oObj.bh = pq;
                            {
                            }
                            break;
                        case "uLn":
                            var pr = ReadLineProperties(reader);
                            oObj.bi = pr;
                            {
                            }
                            break;
                        case "uFillTx":
                            var ps = ReadUnderlineFillFollowText(reader);
                            oObj.bj = ps;
                            {
                            }
                            break;
                        case "uFill":
                            // uFill is read by ReadFillProperties2, which looks for the fill kinds
                            // as children of uFill.
                            var pt = ReadFillProperties2(reader);
                            oObj.bk = pt;
                            {
                            }
                            break;
                        case "latin":
                            // latin, ea, cs and sym each use ReadTextFont and fill separate
                            // fields, so the run can name a different font in each of the four
                            // elements.
                            var pu = ReadTextFont(reader);
                            oObj.bl = pu;
                            {
                            }
                            break;
                        case "ea":
                            var pv = ReadTextFont(reader);
                            oObj.bm = pv;
                            {
                            }
                            break;
                        case "cs":
                            var pw = ReadTextFont(reader);
                            oObj.bn = pw;
                            {
                            }
                            break;
                        case "sym":
                            var px = ReadTextFont(reader);
                            oObj.bo = px;
                            {
                            }
                            break;
                        case "hlinkClick":
                            var py = ReadHyperlink(reader);
                            oObj.bp = py;
                            {
                            }
                            break;
                        case "hlinkMouseOver":
                            // Both hyperlink elements use ReadHyperlink and keep separate fields;
                            // the later of two same-named elements wins.
                            var pz = ReadHyperlink(reader);
                            oObj.bq = pz;
                            {
                            }
                            break;
                        case "extLst":
                            var qa = ReadExtensionList(reader);
                            oObj.br = qa;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Reads the same way as ReadBulletSizePercent, into a SpacingPercent: only val, through
        /// ReadPercentageValue, and no children.
        /// </summary>
        public static SpacingPercent ReadSpacingPercent(System.Xml.XmlReader reader)
        {
            var oObj = new SpacingPercent();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "val":
                        var oV = ReadPercentageValue(reader);
                        oObj.b = oV;
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Same as ReadBulletSizePoints: val must be valid integer text, and any children are not
        /// read.
        /// </summary>
        public static SpacingPoints ReadSpacingPoints(System.Xml.XmlReader reader)
        {
            var oObj = new SpacingPoints();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "val":
                        var oV = reader.ReadContentAsInt();
                        oObj.Value = (int)oV;
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Reads one tab stop: pos as an integer and algn as a ParagraphAlignment2 member name. An
        /// algn value with no matching name throws ArgumentException from Enum.Parse. Either
        /// attribute may be missing, which leaves its field at the default.
        /// </summary>
        public static TabStopModel ReadTabStop(System.Xml.XmlReader reader)
        {
            var oObj = new TabStopModel();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "pos":
                        var oW = reader.ReadContentAsInt();
                        oObj.e = (int)oW;
                        {
                        }
                        break;
                    case "algn":
                        var oX = reader.ReadContentAsString();
                        oObj.g = (ParagraphAlignment2)Enum.Parse(typeof(ParagraphAlignment2), oX);
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Collects each tab child, in order, into the list held in c. Duplicates are kept, so two
        /// identical tab elements give two entries. A dumy child is read as an xs:boolean element
        /// value into Dummy.
        /// </summary>
        public static TabStopListModel ReadTabList(System.Xml.XmlReader reader)
        {
            var oObj = new TabStopListModel();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "tab":
                            var p0 = ReadTabStop(reader);
                            oObj.c.Add(p0);
                            {
                            }
                            break;
                        case "dumy":
                            // ReadElementContentAsBoolean reads the text and moves past the dumy
                            // end tag onto the next node. That node may already be the next
                            // sibling or this list's end tag.
                            var p1 = reader.ReadElementContentAsBoolean();
                            oObj.Dummy = p1;
                            // The reader already sits on the next node, so notread makes the while
                            // condition skip its Read. Without it, a self-closing tab right after
                            // dumy would be stepped over and lost.
                            notread = true;
                            {
                            }
                            break;
                    }
                }

                // When dumy was the last child, the reader is now on the end tag at startDepth,
                // and this check stops the loop there.
                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// A line break carries only optional run properties. The last rPr child is read by
        /// ReadRunProperties2 and assigned through IParagraphItem; the break's own attributes are
        /// not read.
        /// </summary>
        public static TextLineBreak ReadTextLineBreak(System.Xml.XmlReader reader)
        {
            var oObj = new TextLineBreak();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "rPr":
                            var p0 = ReadRunProperties2(reader);
                            ((IParagraphItem)oObj).RunProperties = p0;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Used for lnSpc, spcBef and spcAft alike. A spcPct child fills Percent and a spcPts child
        /// fills Points; both stay set if both appear. A self-closing element returns a LineSpacing
        /// with neither set.
        /// </summary>
        public static LineSpacing ReadLineSpacing(System.Xml.XmlReader reader)
        {
            var oObj = new LineSpacing();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "spcPct":
                            var p0 = ReadSpacingPercent(reader);
                            oObj.Percent = p0;
                            {
                            }
                            break;
                        case "spcPts":
                            var p1 = ReadSpacingPoints(reader);
                            oObj.Points = p1;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Builds ParagraphProperties from the pPr attributes, then from its children unless the
        /// element is self-closing. Integer attributes such as marL and indent must be valid xs:int
        /// text. algn must name a TextJustification member and fontAlgn a TextVerticalAlignment
        /// member, exactly. Each bullet child fills its own field, so buNone and buChar are both
        /// kept if both appear. Repeated children overwrite earlier ones, and unknown ones are
        /// passed over.
        /// </summary>
        public static ParagraphProperties ReadParagraphProperties(System.Xml.XmlReader reader)
        {
            var oObj = new ParagraphProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "marL":
                        var pa = reader.ReadContentAsInt();
                        oObj.at = (int?)pa;
                        {
                        }
                        break;
                    case "marR":
                        var pb = reader.ReadContentAsInt();
                        oObj.au = (int)pb;
                        {
                        }
                        break;
                    case "lvl":
                        var pc = reader.ReadContentAsInt();
                        oObj.av = (int)pc;
                        {
                        }
                        break;
                    case "indent":
                        var pd = reader.ReadContentAsInt();
                        oObj.Indent = (int?)pd;
                        {
                        }
                        break;
                    case "algn":
                        var pe = reader.ReadContentAsString();
                        oObj.ax = (Drawing.OOModels.TextJustification)Enum.Parse(typeof(Drawing.OOModels.TextJustification), pe);
                        {
                        }
                        break;
                    case "defTabSz":
                        var pf = reader.ReadContentAsInt();
                        oObj.ay = (int)pf;
                        {
                        }
                        break;
                    case "rtl":
                        var pg = reader.ReadContentAsBoolean();
                        oObj.az = pg;
                        {
                        }
                        break;
                    case "eaLnBrk":
                        var ph = reader.ReadContentAsBoolean();
                        oObj.ba = ph;
                        {
                        }
                        break;
                    case "fontAlgn":
                        var pi = reader.ReadContentAsString();
                        oObj.bb = (TextVerticalAlignment)Enum.Parse(typeof(TextVerticalAlignment), pi);
                        {
                        }
                        break;
                    case "latinLnBrk":
                        var pj = reader.ReadContentAsBoolean();
                        oObj.bc = pj;
                        {
                        }
                        break;
                    case "hangingPunct":
                        var pk = reader.ReadContentAsBoolean();
                        oObj.bd = pk;
                        {
                        }
                        break;
                }
            }

            // The same move back to the element as in ReadRunProperties2. It keeps startDepth at
            // the element's own depth, so a self-closing pPr with attributes can end on the next
            // line.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "lnSpc":
                            // The three spacing children share ReadLineSpacing and differ only in
                            // the field that receives the result.
                            var pn = ReadLineSpacing(reader);
                            oObj.LineSpacing = pn;
                            {
                            }
                            break;
                        case "spcBef":
                            var po = ReadLineSpacing(reader);
                            oObj.SpaceBefore = po;
                            {
                            }
                            break;
                        case "spcAft":
                            var pp = ReadLineSpacing(reader);
                            oObj.SpaceAfter = pp;
                            {
                            }
                            break;
                        case "buClrTx":
                            // buClrTx and buClr go to separate fields, and this reader does not
                            // clear one when the other appears.
                            var pq = ReadBulletColorFollowText(reader);
                            oObj.af = pq;
                            {
                            }
                            break;
                        case "buClr":
                            var pr = ReadColorChoice(reader);
                            oObj.BulletColor = pr;
                            {
                            }
                            break;
                        case "buSzTx":
                            var ps = ReadBulletSizeFollowText(reader);
                            oObj.ah = ps;
                            {
                            }
                            break;
                        case "buSzPct":
                            var pt = ReadBulletSizePercent(reader);
                            oObj.ai = pt;
                            {
                            }
                            break;
                        case "buSzPts":
                            var pu = ReadBulletSizePoints(reader);
                            oObj.aj = pu;
                            {
                            }
                            break;
                        case "buFontTx":
                            var pv = ReadBulletFontFollowText(reader);
                            oObj.ak = pv;
                            {
                            }
                            break;
                        case "buFont":
                            // buFont reuses ReadTextFont, so the bullet font follows the same
                            // typeface, panose, pitchFamily and charset rules as run fonts.
                            var pw = ReadTextFont(reader);
                            oObj.BulletFont = pw;
                            {
                            }
                            break;
                        case "buNone":
                            var px = ReadNoBullet(reader);
                            oObj.NoBullet = px;
                            {
                            }
                            break;
                        case "buAutoNum":
                            var py = ReadAutoNumberBullet(reader);
                            oObj.an = py;
                            {
                            }
                            break;
                        case "buChar":
                            var pz = ReadCharBullet(reader);
                            oObj.ao = pz;
                            {
                            }
                            break;
                        case "buBlip":
                            var qa = ReadPictureBullet(reader);
                            oObj.ap = qa;
                            {
                            }
                            break;
                        case "tabLst":
                            var qb = ReadTabList(reader);
                            oObj.aq = qb;
                            {
                            }
                            break;
                        case "defRPr":
                            // defRPr gets the full ReadRunProperties2 treatment, including its own
                            // fill, font and hyperlink children.
                            var qc = ReadRunProperties2(reader);
                            oObj.ar = qc;
                            {
                            }
                            break;
                        case "extLst":
                            var qd = ReadExtensionList(reader);
                            oObj.@as = qd;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Reads a field run into a TextField: the id and type attributes as raw strings, then the
        /// rPr, pPr and t children. The t text is read with ReadElementContentAsString, which
        /// decodes entities and throws XmlException if t holds child elements. A repeated t
        /// replaces the earlier text.
        /// </summary>
        public static TextField ReadTextRun2(System.Xml.XmlReader reader)
        {
            var oObj = new TextField();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            for (var iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
            {
                reader.MoveToAttribute(iAttr);
                switch (reader.LocalName)
                {
                    case "id":
                        var o_ = reader.ReadContentAsString();
                        oObj.g = o_;
                        {
                        }
                        break;
                    case "type":
                        var pa = reader.ReadContentAsString();
                        oObj.h = pa;
                        {
                        }
                        break;
                }
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "rPr":
                            var pf = ReadRunProperties2(reader);
                            ((IParagraphItem)oObj).RunProperties = pf;
                            {
                            }
                            break;
                        case "pPr":
                            var pg = ReadParagraphProperties(reader);
                            oObj.e = pg;
                            {
                            }
                            break;
                        case "t":
                            // Reads the t text and leaves the reader on the node after </t>, which
                            // is why notread is set below.
                            var ph = reader.ReadElementContentAsString();
                            oObj.f = ph;
                            // Skipping the next Read keeps a sibling right after t from being
                            // passed over. If t was the last child, the depth checks see the
                            // field's end tag and stop.
                            notread = true;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Reads a plain text run. rPr goes to the run properties through IParagraphItem and t goes
        /// to Text, as in ReadTextRun2 but with no attributes read and no pPr. A self-closing run
        /// element yields a TextRunElement with no text set.
        /// </summary>
        public static TextRunElement ReadTextRunText(System.Xml.XmlReader reader)
        {
            var oObj = new TextRunElement();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return oObj;
            if (reader.IsEmptyElement) return oObj;
            var startDepth = reader.Depth;
            var notread = false;
            while (notread || reader.Read())
            {
                notread = false;
                if (reader.Depth <= startDepth) break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "rPr":
                            var qc = ReadRunProperties2(reader);
                            ((IParagraphItem)oObj).RunProperties = qc;
                            {
                            }
                            break;
                        case "t":
                            var qd = reader.ReadElementContentAsString();
                            oObj.Text = qd;
                            // Same reason as in ReadTextRun2: the reader is already past </t>, so
                            // the next Read must be skipped.
                            notread = true;
                            {
                            }
                            break;
                    }
                }

                if (reader.Depth <= startDepth) break;
            }

            reader.MoveToElement();
            return oObj;
        }
        /// <summary>
        /// Parses a drawing part into the worksheet's Pictures collection. The parsed anchor
        /// properties replace AnchorProperties, and each parsed element is appended after any
        /// already present. The reader is disposed before ResolveRelationships runs. That method
        /// receives the entire Elements collection, not only the elements just added.
        /// </summary>
        internal static void ResolveDrawingParts(PackagePart zip, Worksheet2 graphicObject, OutputPackage context)
        {
            var sg = graphicObject.Pictures;
            using (var reader = System.Xml.XmlReader.Create(zip.GetStream()))
            {
                // MoveToContent skips the XML declaration, comments and whitespace, so
                // ReadDrawingAnchors2 starts on the root element.
                reader.MoveToContent();
                var txBodyOomodel = ReadDrawingAnchors2(reader);
                sg.AnchorProperties = txBodyOomodel.Properties;
                foreach (var p in txBodyOomodel.Elements)
                {
                    sg.Elements.Add(p);
                }
            }

            ResolveRelationships(zip, context, sg.Elements);
        }
        /// <summary>
        /// Parses a drawing part's absolute anchors, then its relative anchors, into a new
        /// UserShapes. Both kinds also go into one list, in that order, so their relationships are
        /// resolved in one pass. Relationships are resolved before the anchor count is checked. The
        /// method returns null only when the part holds no anchors of either kind.
        /// </summary>
        internal static UserShapes LoadDrawingParts(PackagePart zip, OutputPackage context)
        {
            var spOomodel = new UserShapes();
            spOomodel.Shapes = new UserShapeList();
            var list = new List<Drawing.OOModels.DrawingAnchor>();
            using (var reader = System.Xml.XmlReader.Create(zip.GetStream()))
            {
                reader.MoveToContent();
                var txBodyOomodel = ReadDrawingAnchors(reader);
                foreach (var para in txBodyOomodel.AbsoluteAnchors)
                {
                    list.Add(para);
                    spOomodel.Shapes.AbsoluteAnchors.Add(para);
                }

                foreach (var run in txBodyOomodel.RelativeAnchors)
                {
                    list.Add(run);
                    spOomodel.Shapes.RelativeAnchors.Add(run);
                }
            }

            ResolveRelationships(zip, context, list);
            // One anchor of either kind, for example a single relative anchor and no absolute
            // ones, is enough to return the model.
            if (list.Count > 0)
            {
                return spOomodel;
            }

            return null;
        }
        /// <summary>
        /// Links parsed anchors to the targets of this part's relationships. For hyperlink
        /// relationships, each hyperlink that FindHyperlinks returns for the id gets the raw Target
        /// as its Address. Every other relationship is turned into a part path under this part's
        /// folder and looked up in the package. The part is then used for chart, chartEx and image
        /// types in either the transitional schemas.openxmlformats.org namespace or the strict
        /// purl.oclc.org namespace. A relationship whose part is not found, or whose type is none
        /// of these, changes nothing.
        /// </summary>
        private static void ResolveRelationships(PackagePart zip, OutputPackage context, IList<Drawing.OOModels.DrawingAnchor> newshapes)
        {
            var rels = XmlEscaping.GetRelationships(context, zip);
            // With no relationships for this part there is nothing to link, and the anchors stay
            // as parsed.
            if (rels == null)
            {
                return;
            }

            var partName = zip.Name;
            var p = XmlEscaping.FindLastSeparator(partName, out var oObj);
            // -1 means the part name has no separator to give a base folder, and the method
            // returns without linking anything.
            if (p == -1)
            {
                return;
            }

            // Keeps only the characters before the last separator p, and passes them to
            // CombinePartPath as the base for each target. For example, p = 12 on
            // "/xl/drawings/drawing1.xml" gives "/xl/drawings".
            var nn = partName.Remove(p);
            foreach (var rel in rels)
            {
                var name = XmlEscaping.CombinePartPath(nn, rel.Target);
                // Hyperlinks get no part lookup; their target text is copied exactly as given.
                if (rel.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink")
                {
                    if (rel.Type ==
                        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink")
                    {
                        foreach (var htp in FindHyperlinks(rel.Id, newshapes))
                        {
                            // Every hyperlink found for this id gets the same address; when none
                            // is found, nothing changes.
                            htp.Address = rel.Target;
                        }
                    }
                }
                else
                {
                    // A target that does not combine into a part path is skipped.
                    if (name is null) continue;
                    var otherpart = context.GetPart(name);
                    if (otherpart is null)
                    {
                        // The second lookup is tried only for the transitional image type, and
                        // only when the path holds a doubled slash. Every other missing part is
                        // skipped.
                        if (rel.Type !=
                            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image" ||
                            !name.Contains("//"))
                        {
                            continue;
                        }

                        // Collapses doubled slashes in one pass: "/xl/media//image1.png" becomes
                        // "/xl/media/image1.png", but a triple slash still leaves a doubled one.
                        // The part is then looked up once more.
                        name = name.Replace("//", "/");
                        otherpart = context.GetPart(name);
                        if (otherpart is null)
                        {
                            continue;
                        }
                    }

                    switch (rel.Type)
                    {
                        case "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart":
                        case "http://schemas.microsoft.com/office/2014/relationships/chartEx":
                            // Several frames can share one relationship id. The chart part is read
                            // once, and that same object is assigned to each frame.
                            var granr = FindChartFrames(rel.Id, newshapes);
                            // With no frame for this id, ReadChart is not called at all.
                            if (granr is not null && granr.Count > 0)
                            {
                                var gdp = ReadChart(otherpart, context);
                                foreach (var gard in granr)
                                {
                                    gard.GraphicData.f.e = gdp;
                                }
                            }

                            break;

                        case "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image":
                            // Null entries from FindBlipBlobs are skipped. Each non-null blob gets
                            // its bytes from its own GetPartBytes call and a format taken from the
                            // target's extension, not from the bytes.
                            foreach (var pic in FindBlipBlobs(rel.Id, newshapes))
                            {
                                if (pic is not null)
                                {
                                    pic.Data = XmlEscaping.GetPartBytes(otherpart, context);
                                    // The extension comes from rel.Target rather than the resolved
                                    // name, so a doubled-slash retry does not change it.
                                    var extChart = Path.GetExtension(rel.Target);
                                    pic.Format = GetImageFormat(extChart);
                                }
                            }

                            break;
                        default:
                            break;
                    }

                    // Strict-namespace types reach this block after the switch, whose cases name
                    // only the transitional and 2014 chartEx types. Each relationship is therefore
                    // handled by at most one of the two blocks.
                    if (rel.Type.StartsWith("http://purl.oclc.org/ooxml/officeDocument/relationships/"))
                    {
                        if (rel.Type ==
                            "http://purl.oclc.org/ooxml/officeDocument/relationships/chart" ||
                            rel.Type ==
                            "http://purl.oclc.org/ooxml/officeDocument/relationships/chartEx")
                        {
                            // Same sharing as the transitional chart case: one ReadChart call
                            // serves every frame with this id.
                            var granr = FindChartFrames(rel.Id, newshapes);
                            if (granr is not null && granr.Count > 0)
                            {
                                var gdp = ReadChart(otherpart, context);
                                foreach (var gard in granr)
                                {
                                    gard.GraphicData.f.e = gdp;
                                }
                            }
                        }
                        else if (rel.Type == ("http://purl.oclc.org/ooxml/officeDocument/relationships/image"))
                        {
                            // The doubled-slash retry above is limited to the transitional image
                            // type, so this strict image part must be found on the first lookup.
                            foreach (var pic in FindBlipBlobs(rel.Id, newshapes))
                            {
                                if (pic is not null)
                                {
                                    pic.Data = XmlEscaping.GetPartBytes(otherpart, context);
                                    var extChart = Path.GetExtension(rel.Target);
                                    pic.Format = GetImageFormat(extChart);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps a file extension, with its leading dot, to an ImageFormat2 member, ignoring case
        /// through ToLowerInvariant, so ".JPG" gives jpg. ".jpeg" and ".jpg" map to different
        /// members, while ".tif" and ".tiff" both give tiff. Any other extension falls back to png,
        /// including the empty string that Path.GetExtension returns for a target with no dot.
        /// </summary>
        public static ImageFormat2 GetImageFormat(string extension)
        {
            // png is the value returned when no case matches, for example for ".gif" or ".bmp".
            var fd = ImageFormat2.png;
            switch (extension.ToLowerInvariant())
            {
                case ".png":
                    fd = ImageFormat2.png;
                    break;
                case ".jpeg":
                    fd = ImageFormat2.jpeg;
                    break;
                case ".jpg":
                    fd = ImageFormat2.jpg;
                    break;
                case ".emf":
                    fd = ImageFormat2.emf;
                    break;
                case ".wmf":
                    fd = ImageFormat2.wmf;
                    break;
                case ".svg":
                    fd = ImageFormat2.svg;
                    break;
                case ".tif":
                case ".tiff":
                    fd = ImageFormat2.tiff;
                    break;
                case ".ico":
                    fd = ImageFormat2.ico;
                    break;
            }

            return fd;
        }
    }
}
