/*
 * Writes DrawingML text formatting (run properties, paragraph properties, spacing, tabs, text runs
 * and fields) and turns a workbook's sheet drawings into package parts: drawing XML, chart XML,
 * chart style and colour-style parts, user-shape drawings, images and their .rels files.
 * WriteDrawingParts goes through each sheet's anchors, numbers the relationships with
 * AssignDrawingRelationIds, and then writes the drawing part. Writing a drawing part leads into
 * WritePackageRelationships. That method first writes each target part and collects its file name,
 * then emits one Relationship per target. Chart targets recurse: each chart gets its own image and
 * user-shape ids, its own part and its own .rels through the same method. ExportContext is passed
 * along every call and collects the written URIs and file-number counters.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;
using System;
using System.Xml;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// Emits a run-properties element in the caller's prefix and namespace. All attributes must
        /// be written before the first child element, because XmlWriter rejects attributes once
        /// element content has started. Each attribute appears only when its model field is set or
        /// non-default. The children come in the fixed order of the DrawingML character-properties
        /// sequence, and each child appears only when its model object is not null.
        /// </summary>
        public static void WriteRunProperties(XmlWriter writer, string prefix, string localName, string nsUri, RunPropertiesModel runProperties, Drawing.DrawingContext ctx)
        {
            WriteStartElement(writer, prefix, localName, nsUri);
            // Here the condition and the written value test the same flag, so kumimoji, when
            // present, is always "1"; the same holds for normalizeH, noProof and err below.
            if (runProperties.bs)
            {
                writer.WriteAttributeString("kumimoji", runProperties.bs ? "1" : "0");
            }
            if (runProperties.bt != null)
            {
                writer.WriteAttributeString("lang", runProperties.bt);
            }
            if (runProperties.bu != null)
            {
                writer.WriteAttributeString("altLang", runProperties.bu);
            }
            // A size of 0 counts as unset and is left out; a value such as 1100 is written as
            // "1100" through FormatContext.e, as every numeric attribute in this file is.
            if (runProperties.bv != 0)
            {
                writer.WriteAttributeString("sz", runProperties.bv.ToString(FormatContext.e));
            }
            // For b, i, u and strike, one field says whether the attribute is present and a second
            // field holds its value, so an explicit "0" or an explicit none can still be written.
            if (runProperties.by)
            {
                writer.WriteAttributeString("b", runProperties.bx ? "1" : "0");
            }
            if (runProperties.ca)
            {
                writer.WriteAttributeString("i", runProperties.bz ? "1" : "0");
            }
            if (runProperties.cc)
            {
                // The enum member name becomes the attribute text, so the member names have to
                // match the schema's underline tokens exactly.
                writer.WriteAttributeString("u", runProperties.cb.ToString());
            }
            if (runProperties.ce)
            {
                writer.WriteAttributeString("strike", runProperties.cd.ToString());
            }
            // kern and spc are nullable, so an explicit 0 is still written; only null leaves them
            // out.
            if (runProperties.cf != null)
            {
                writer.WriteAttributeString("kern", runProperties.cf.Value.ToString(FormatContext.e));
            }
            // cap is left out when its enum value is 0, and any other value is written by its
            // member name.
            if (runProperties.cg != 0)
            {
                writer.WriteAttributeString("cap", runProperties.cg.ToString());
            }
            if (runProperties.ch != null)
            {
                writer.WriteAttributeString("spc", runProperties.ch.Value.ToString(FormatContext.e));
            }
            if (runProperties.cj)
            {
                writer.WriteAttributeString("normalizeH", runProperties.cj ? "1" : "0");
            }
            // The baseline value is read from the nested field b of the spacing object, not from
            // the object itself.
            if (runProperties.ck != null)
            {
                writer.WriteAttributeString("baseline", runProperties.ck.b.ToString(FormatContext.e));
            }
            if (runProperties.cm)
            {
                writer.WriteAttributeString("noProof", runProperties.cm ? "1" : "0");
            }
            // dirty is written only when its flag is false, so the attribute, when present, is
            // always "0"; smtClean below works the same way.
            if (!runProperties.cn)
            {
                writer.WriteAttributeString("dirty", runProperties.cn ? "1" : "0");
            }
            if (runProperties.co)
            {
                writer.WriteAttributeString("err", runProperties.co ? "1" : "0");
            }
            if (!runProperties.cp)
            {
                writer.WriteAttributeString("smtClean", runProperties.cp ? "1" : "0");
            }
            if (runProperties.cq != 0)
            {
                writer.WriteAttributeString("smtId", runProperties.cq.ToString(FormatContext.e));
            }
            if (runProperties.cr != null)
            {
                writer.WriteAttributeString("bmk", runProperties.cr);
            }

            // a:ln
            if (runProperties.ay != null)
            {
                WriteLine(writer, "a", "ln", ANamespaceUri, runProperties.ay, ctx);
            }
            // a:noFill
            if (runProperties.az != null)
            {
                WriteNoFill(writer, "a", "noFill", ANamespaceUri, runProperties.az);
            }
            // a:solidFill
            if (runProperties.ba != null)
            {
                WriteSolidFill(writer, "a", "solidFill", ANamespaceUri, runProperties.ba);
            }
            // a:gradFill
            if (runProperties.bb != null)
            {
                WriteGradientFill(writer, "a", "gradFill", ANamespaceUri, runProperties.bb);
            }
            // a:blipFill
            if (runProperties.afr != null)
            {
                WriteBlipFill(writer, "a", "blipFill", ANamespaceUri, runProperties.afr, ctx);
            }
            // a:pattFill
            if (runProperties.bc != null)
            {
                WritePatternFill(writer, "a", "pattFill", ANamespaceUri, runProperties.bc);
            }
            // a:grpFill
            if (runProperties.bd != null)
            {
                WriteGroupFill(writer, "a", "grpFill", ANamespaceUri, runProperties.bd);
            }
            // a:effectLst
            if (runProperties.be != null)
            {
                WriteEffectList(writer, "a", "effectLst", ANamespaceUri, runProperties.be, ctx);
            }
            // a:effectDag
            if (runProperties.bf != null)
            {
                WriteEffectDag(writer, "a", "effectDag", ANamespaceUri, runProperties.bf, ctx);
            }
            // a:highlight
            if (runProperties.bg != null)
            {
                WriteColorElement(writer, "a", "highlight", ANamespaceUri, runProperties.bg);
            }
            // a:uLnTx
            if (runProperties.bh != null)
            {
                WriteEmptyElementS(writer, "a", "uLnTx", ANamespaceUri, runProperties.bh);
            }
            // a:uLn
            if (runProperties.bi != null)
            {
                WriteLine(writer, "a", "uLn", ANamespaceUri, runProperties.bi, ctx);
            }
            // a:uFillTx
            if (runProperties.bj != null)
            {
                WriteEmptyElementT(writer, "a", "uFillTx", ANamespaceUri, runProperties.bj);
            }
            // a:uFill
            if (runProperties.bk != null)
            {
                WriteFillProperties(writer, "a", "uFill", ANamespaceUri, runProperties.bk, ctx);
            }
            // a:latin
            if (runProperties.bl != null)
            {
                WriteTypeface(writer, "a", "latin", ANamespaceUri, runProperties.bl);
            }
            // a:ea
            if (runProperties.bm != null)
            {
                WriteTypeface(writer, "a", "ea", ANamespaceUri, runProperties.bm);
            }
            // a:cs
            if (runProperties.bn != null)
            {
                WriteTypeface(writer, "a", "cs", ANamespaceUri, runProperties.bn);
            }
            // a:sym
            if (runProperties.bo != null)
            {
                WriteTypeface(writer, "a", "sym", ANamespaceUri, runProperties.bo);
            }
            // a:hlinkClick
            if (runProperties.bp != null)
            {
                WriteHyperlink(writer, "a", "hlinkClick", ANamespaceUri, runProperties.bp, ctx);
            }
            // a:hlinkMouseOver
            if (runProperties.bq != null)
            {
                WriteHyperlink(writer, "a", "hlinkMouseOver", ANamespaceUri, runProperties.bq, ctx);
            }
            // a:extLst
            if (runProperties.br != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, runProperties.br, ctx);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a percentage element whose single val attribute comes from pct.b.b. It serves
        /// both spcPct inside line spacing and buSzPct for bullet size.
        /// </summary>
        public static void WriteSpacingPercent(XmlWriter writer, string prefix, string localName, string nsUri, SpacingInfo pct)
        {
            WriteStartElement(writer, prefix, localName, nsUri);

            writer.WriteAttributeString("val", pct.b.b.ToString(FormatContext.e));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a points element with a single val attribute. It serves both spcPts and buSzPts.
        /// </summary>
        public static void WriteSpacingPoints(XmlWriter writer, string prefix, string localName, string nsUri, SpacingPoints pts)
        {
            WriteStartElement(writer, prefix, localName, nsUri);

            writer.WriteAttributeString("val", pts.b.ToString(FormatContext.e));

            writer.WriteEndElement();
        }

        /// <summary>
        /// pos and algn are always written. algn is the enum member name, so those names must match
        /// the schema's tab alignment tokens.
        /// </summary>
        public static void WriteTab(XmlWriter writer, string prefix, string localName, string nsUri, TabStopModel tab)
        {
            WriteStartElement(writer, prefix, localName, nsUri);

            writer.WriteAttributeString("pos", tab.e.ToString(FormatContext.e));
            writer.WriteAttributeString("algn", tab.g.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Null entries in the list are skipped. An empty or all-null list still produces an empty
        /// tabLst element.
        /// </summary>
        public static void WriteTabList(XmlWriter writer, string prefix, string localName, string nsUri, TabStopListModel tabLst)
        {
            WriteStartElement(writer, prefix, localName, nsUri);
            for (int index1 = 0; index1 < tabLst.c.Count; index1++)
            {
                if (tabLst.c[index1] != null)
                {
                    WriteTab(writer, "a", "tab", ANamespaceUri, tabLst.c[index1]);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the given element with only an optional rPr child taken from br.b. The element
        /// has no attributes and no text.
        /// </summary>
        public static void WriteTextRunWrapper(XmlWriter writer, string prefix, string localName, string nsUri, TextLineBreak br, Drawing.DrawingContext ctx)
        {
            WriteStartElement(writer, prefix, localName, nsUri);
            if (br.b != null)
            {
                WriteRunProperties(writer, "a", "rPr", ANamespaceUri, br.b, ctx);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Used for lnSpc, spcBef and spcAft alike. Whichever of the percent and points children
        /// are set gets written, so the model decides which form appears.
        /// </summary>
        public static void WriteSpacing(XmlWriter writer, string prefix, string localName, string nsUri, LineSpacing lnSpc)
        {
            WriteStartElement(writer, prefix, localName, nsUri);

            // a:spcPct
            if (lnSpc.c != null)
            {
                WriteSpacingPercent(writer, "a", "spcPct", ANamespaceUri, lnSpc.c);
            }

            // a:spcPts
            if (lnSpc.d != null)
            {
                WriteSpacingPoints(writer, "a", "spcPts", ANamespaceUri, lnSpc.d);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Paragraph attributes are written before any child element, for the same XmlWriter reason
        /// as in WriteRunProperties. The children then follow the DrawingML paragraph-properties
        /// sequence, from line spacing through bullets and tabs to defRPr and extLst.
        /// </summary>
        public static void WriteParagraphProperties(XmlWriter writer, string prefix, string localName, string nsUri, ParagraphProperties pPr, Drawing.DrawingContext ctx)
        {
            WriteStartElement(writer, prefix, localName, nsUri);

            // marL and indent are nullable and are written even when 0. marR, lvl and defTabSz are
            // ints, and 0 leaves them out.
            if (pPr.at != null)
            {
                writer.WriteAttributeString("marL", pPr.at.Value.ToString(FormatContext.e));
            }
            if (pPr.au != 0)
            {
                writer.WriteAttributeString("marR", pPr.au.ToString(FormatContext.e));
            }
            if (pPr.av != 0)
            {
                writer.WriteAttributeString("lvl", pPr.av.ToString(FormatContext.e));
            }
            if (pPr.aw != null)
            {
                writer.WriteAttributeString("indent", pPr.aw.Value.ToString(FormatContext.e));
            }
            if (pPr.ax != null)
            {
                // The enum names its first three values Left/Center/Right; the schema's are l/ctr/r.
                writer.WriteAttributeString("algn", pPr.ax.Value == Drawing.OOModels.TextJustification.Left ? "l" : pPr.ax.Value == Drawing.OOModels.TextJustification.Center ? "ctr" : pPr.ax.Value == Drawing.OOModels.TextJustification.Right ? "r" : pPr.ax.Value.ToString());
            }
            if (pPr.ay != 0)
            {
                writer.WriteAttributeString("defTabSz", pPr.ay.ToString(FormatContext.e));
            }
            // rtl is the only attribute here that is always written; a false value produces
            // rtl="0".
            writer.WriteAttributeString("rtl", pPr.az ? "1" : "0");
            // eaLnBrk, latinLnBrk and hangingPunct are tested by the same flag they write, so they
            // only ever appear as "1".
            if (pPr.ba)
            {
                writer.WriteAttributeString("eaLnBrk", pPr.ba ? "1" : "0");
            }
            if (pPr.bb != 0)
            {
                writer.WriteAttributeString("fontAlgn", pPr.bb.ToString());
            }
            if (pPr.bc)
            {
                writer.WriteAttributeString("latinLnBrk", pPr.bc ? "1" : "0");
            }
            if (pPr.bd)
            {
                writer.WriteAttributeString("hangingPunct", pPr.bd ? "1" : "0");
            }

            // a:lnSpc
            if (pPr.ac != null)
            {
                WriteSpacing(writer, "a", "lnSpc", ANamespaceUri, pPr.ac);
            }

            // a:spcBef
            if (pPr.ad != null)
            {
                WriteSpacing(writer, "a", "spcBef", ANamespaceUri, pPr.ad);
            }

            // a:spcAft
            if (pPr.ae != null)
            {
                WriteSpacing(writer, "a", "spcAft", ANamespaceUri, pPr.ae);
            }

            // a:buClrTx
            if (pPr.af != null)
            {
                WriteEmptyElementH(writer, "a", "buClrTx", ANamespaceUri, pPr.af);
            }

            // a:buClr
            if (pPr.ag != null)
            {
                WriteColorElement(writer, "a", "buClr", ANamespaceUri, pPr.ag);
            }

            // a:buSzTx
            if (pPr.ah != null)
            {
                WriteEmptyElementI(writer, "a", "buSzTx", ANamespaceUri, pPr.ah);
            }

            // a:buSzPct
            if (pPr.ai != null)
            {
                WriteSpacingPercent(writer, "a", "buSzPct", ANamespaceUri, pPr.ai);
            }

            // a:buSzPts
            if (pPr.aj != null)
            {
                WriteSpacingPoints(writer, "a", "buSzPts", ANamespaceUri, pPr.aj);
            }

            // a:buFontTx
            if (pPr.ak != null)
            {
                WriteEmptyElementL(writer, "a", "buFontTx", ANamespaceUri, pPr.ak);
            }

            // a:buFont
            if (pPr.al != null)
            {
                WriteTypeface(writer, "a", "buFont", ANamespaceUri, pPr.al);
            }

            // a:buNone
            if (pPr.am != null)
            {
                WriteEmptyElementP(writer, "a", "buNone", ANamespaceUri, pPr.am);
            }

            // a:buAutoNum
            if (pPr.an != null)
            {
                WriteAutoNumber(writer, "a", "buAutoNum", ANamespaceUri, pPr.an);
            }

            // a:buChar
            if (pPr.ao != null)
            {
                WriteBulletChar(writer, "a", "buChar", ANamespaceUri, pPr.ao);
            }

            // a:buBlip
            if (pPr.ap != null)
            {
                WriteBlip(writer, "a", "buBlip", ANamespaceUri, pPr.ap, ctx);
            }

            // a:tabLst
            if (pPr.aq != null)
            {
                WriteTabList(writer, "a", "tabLst", ANamespaceUri, pPr.aq);
            }

            // a:defRPr
            if (pPr.ar != null)
            {
                WriteRunProperties(writer, prefix, "defRPr", nsUri, pPr.ar, ctx);
            }

            // a:extLst
            if (pPr.@as != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, pPr.@as, ctx);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a text field element with optional id and type attributes, then optional rPr, pPr
        /// and t children in that order.
        /// </summary>
        public static void WriteTextField(XmlWriter writer, string prefix, string localName, string nsUri, TextField tp, Drawing.DrawingContext ctx)
        {
            WriteStartElement(writer, prefix, localName, nsUri);

            if (tp.g != null)
            {
                writer.WriteAttributeString("id", tp.g);
            }
            if (tp.h != null)
            {
                writer.WriteAttributeString("type", tp.h);
            }

            // a:rPr
            if (tp.b != null)
            {
                WriteRunProperties(writer, "a", "rPr", ANamespaceUri, tp.b, ctx);
            }

            // a:pPr
            if (tp.e != null)
            {
                WriteParagraphProperties(writer, "a", "pPr", ANamespaceUri, tp.e, ctx);
            }

            // a:t
            if (tp.f != null)
            {
                // The t element is written with ANamespaceUri and no explicit prefix, so the
                // writer resolves the prefix from the namespaces already declared in scope.
                writer.WriteElementString("t", ANamespaceUri, tp.f);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Both rPr and t follow the prefix and namespace the caller passed, so the same method
        /// serves namespaced DrawingML text and text written with an empty namespace.
        /// </summary>
        public static void WriteTextRun(XmlWriter writer, string prefix, string localName, string nsUri, TextRunElement r, Drawing.DrawingContext ctx)
        {
            WriteStartElement(writer, prefix, localName, nsUri);

            // a:rPr
            if (r.b != null)
            {
                WriteRunProperties(writer, prefix, "rPr", nsUri, r.b, ctx);
            }

            // a:t
            if (r.a != null)
            {
                // With an empty nsUri the t element is written with no namespace at all, matching
                // a run element that was opened without one.
                if (string.IsNullOrEmpty(nsUri))
                {
                    writer.WriteElementString("t", r.a);
                }
                else
                {
                    writer.WriteElementString("t", nsUri, r.a);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Produces one drawing part for each sheet that has a drawing layer with at least one
        /// anchor whose d flag is false. Anchors with d set are left out of the written drawing.
        /// The returned ExportContext holds the URIs of every part written along the way.
        /// </summary>
        public static ExportContext WriteDrawingParts(IPackage part, SpreadsheetDocument coll, Drawing.DrawingPart2 themeContext)
        {
            ExportContext ret = new ExportContext();
            foreach (Worksheet2 item in coll.GetSheets(false))
            {
                // The Pictures collection is cast straight to the drawing-layer interface, so
                // every sheet's Pictures object must implement it.
                Drawing.ISheetDrawingLayer shape = (Drawing.ISheetDrawingLayer)item.Pictures;
                if (shape.HasDrawingPart)
                {
                    WorksheetDrawing wsDr = new WorksheetDrawing();
                    wsDr.d = shape.aeu;
                    foreach (Drawing.OOModels.DrawingAnchor anchor in shape.aet)
                    {
                        if (!anchor.d)
                        {
                            wsDr.c.Add(anchor);
                        }
                    }
                    // A sheet whose anchors are all filtered out gets no drawing part and no
                    // relationships.
                    if (wsDr.c.Count > 0)
                    {
                        // Relationship ids have to be set on the model before the drawing XML is
                        // written, because that XML carries the r:id references that the .rels
                        // file later matches.
                        AssignDrawingRelationIds(wsDr);
                        // The drawing context is looked up by the sheet's UsedRangeCount and is
                        // created through GetContext when no cached entry exists.
                        if (!themeContext.Contexts.TryGetValue(item.UsedRangeCount, out Drawing.DrawingContext thmContext))
                            thmContext = themeContext.GetContext(item.UsedRangeCount);
                        WriteDrawingPart(part, wsDr, thmContext, ret);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Numbers the relationships of a worksheet drawing, in the order GetDrawingRelations lists
        /// them.
        /// </summary>
        public static void AssignDrawingRelationIds(WorksheetDrawing wsDr)
        {
            AssignRelationIds(GetDrawingRelations(wsDr));
        }

        /// <summary>
        /// Numbers the relationships of a chart's user-shape drawing, in the same way as for a
        /// worksheet drawing.
        /// </summary>
        private static void AssignUserShapeRelationIds(UserShapeList drShape)
        {
            AssignRelationIds(GetUserShapeRelations(drShape));
        }
        /// <summary>
        /// Hands out ids rId1, rId2 and so on in list order. Charts, chart-ex objects and
        /// hyperlinks each take a new id. Images are deduplicated by their ImageSource2 key, so
        /// every reference to the same image shares one id. For example, [Chart, Blip(A), Blip(A),
        /// Hyperlink] gives rId1, rId2, rId2, rId3. Other relation types are passed over and take
        /// no id.
        /// </summary>
        private static void AssignRelationIds(List<CacheKey> list)
        {
            int id = 1;
            Dictionary<ImageSource2, string> imgDic = new Dictionary<ImageSource2, string>();

            foreach (CacheKey item in list)
            {
                switch (item.Owner)
                {
                    case DrawingRelationType.Chart:
                    case DrawingRelationType.ChartEx:
                        ((fst)item.Payload).f = $"rId{id}";
                        id++;
                        break;
                    case DrawingRelationType.Blip:
                        // A Blip entry can carry either BlipProperties or BlipExtension. Both are
                        // numbered against the same image dictionary, so a picture and a fill that
                        // use the same image get the same id.
                        if (item.Payload is BlipProperties)
                        {
                            BlipProperties fill = (BlipProperties)item.Payload;
                            if (imgDic.TryGetValue(fill.an, out string relStr))
                            {
                                fill.ap = relStr;
                            }
                            else
                            {
                                fill.ap = $"rId{id}";
                                imgDic[fill.an] = fill.ap;
                                id++;
                            }
                        }
                        else if (item.Payload is BlipExtension)
                        {
                            BlipExtension pic = (BlipExtension)item.Payload;
                            if (imgDic.TryGetValue(pic.a, out string relStr))
                            {
                                pic.b = relStr;
                            }
                            else
                            {
                                pic.b = $"rId{id}";
                                imgDic[pic.a] = pic.b;
                                id++;
                            }
                        }
                        break;
                    case DrawingRelationType.Hyperlink:
                        ((ffx)item.Payload).Id = $"rId{id}";
                        id++;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one worksheet drawing XML part, named from the counter state.k, for example
        /// drawing1.xml when k is 1. The URI is recorded in state.f, and then the part's .rels file
        /// is written next to it.
        /// </summary>
        static string WriteDrawingPart(IPackage part, WorksheetDrawing wsDr, Drawing.DrawingContext context, ExportContext state)
        {
            string fn = $"drawing{state.k}.xml";
            string uri = $"xl/drawings/{fn}";
            IPackageEntry drDataXml = part.OpenEntry(uri);
            XmlWriterSettings xws = new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding() };
            using (var stream = drDataXml.Open())
            using (var writer = XmlWriter.Create(stream, xws))
            {
                // WriteStartDocument(true) writes a declaration with standalone="yes".
                writer.WriteStartDocument(true);
                WriteWorksheetDrawing(writer, wsDr, context);
                writer.WriteEndDocument();
            }
            state.f.Add(uri);
            // This step also writes, recursively, every chart, image and user-shape part that the
            // drawing refers to.
            WriteDrawingRelationships(part, wsDr, fn, "drawings", state);
            return fn;
        }

        //シートグラフィックオブジェクトをパーツに出力する
        private static void WriteDrawingRelationships(IPackage part, WorksheetDrawing wsDr, string fileName, string curFolder, ExportContext state)
        {
            List<CacheKey> list = GetDrawingRelations(wsDr);
            if (list.Count == 0)
            {
                return;
            }
            WritePackageRelationships(part, list, curFolder, fileName, state);
        }

        /// <summary>
        /// 図表オブジェクトをパーツに出力する
        /// </summary>
        private static void WriteUserShapeRelationships(IPackage part, UserShapeList drShape, string fileName, string curFolder, ExportContext state)
        {
            List<CacheKey> list = GetUserShapeRelations(drShape);
            if (list.Count == 0)
            {
                return;
            }
            WritePackageRelationships(part, list, curFolder, fileName, state);
        }

        //シートグラフィックオブジェクトをパーツに出力する
        public static void WriteRelationships(IPackage part, List<CacheKey> list, string curFolder, string fileName, ExportContext state)
        {
            WritePackageRelationships(part, list, curFolder, fileName, state);
        }

        //シートグラフィックオブジェクト、または図表オブジェクトをパーツに出力する
        private static void WritePackageRelationships(IPackage part, List<CacheKey> list, string curFolder, string fileName, ExportContext state)
        {
            Dictionary<string, fst> linkChartDic = new Dictionary<string, fst>();
            Dictionary<string, object> linkPicDic = new Dictionary<string, object>();
            Dictionary<string, UserShapes> linkUsDic = new Dictionary<string, UserShapes>();
            List<ffx> hLinkList = new List<ffx>();

            Dictionary<string, ChartStyle> chStyleList = new Dictionary<string, ChartStyle>();
            Dictionary<string, DataLabelBlock> chColorStyleList = new Dictionary<string, DataLabelBlock>();

            foreach (CacheKey item in list)
            {
                switch (item.Owner)
                {
                    case DrawingRelationType.Chart:
                        fst chart = (fst)item.Payload;
                        // Chart-level image and user-shape ids are assigned before the chart XML
                        // is written, so the chart's r:id attributes and its own .rels agree.
                        AssignChartImageIds(chart.e as ChartDocument);
                        string chPath = WriteChartPart(part, chart.e as ChartDocument, false, state);
                        // Add throws if two charts come back with the same file name, so each
                        // chart part needs a distinct name.
                        linkChartDic.Add(chPath, chart);
                        break;
                    case DrawingRelationType.ChartEx:
                        fst chartEx = (fst)item.Payload;
                        AssignChartImageIds(chartEx.e as ChartDocument);
                        string exPath = WriteChartPart(part, chartEx.e as ChartDocument, true, state);
                        linkChartDic.Add(exPath, chartEx);
                        break;
                    case DrawingRelationType.Blip:
                        if (item.Payload is BlipProperties)
                        {
                            BlipProperties file = (BlipProperties)item.Payload;
                            // An image with no stored data is neither saved nor given a
                            // relationship.
                            if (file.an != null && file.an.c != null)//fileがストアされている場合
                            {
                                string imgPath = ImageCache.SaveImage(part, file.an);
                                // The indexer is used, so a second reference that saves to the
                                // same media path replaces the first entry. AssignRelationIds has
                                // already given such references the same id.
                                linkPicDic[imgPath] = file;
                            }
                        }
                        else
                        {
                            BlipExtension file = item.Payload as BlipExtension;
                            if (file != null && file.a != null && file.a.c != null)//fileがストアされている場合
                            {
                                string imgPath = ImageCache.SaveImage(part, file.a);
                                linkPicDic[imgPath] = file;
                            }
                        }
                        break;
                    case DrawingRelationType.ChartUserShape:
                        UserShapes charUserShape = (UserShapes)item.Payload;
                        // The user-shape drawing is numbered and written before it is recorded,
                        // which in turn writes that drawing's own .rels.
                        AssignUserShapeRelationIds(charUserShape.c);
                        string usPath = WriteUserShapesPart(part, charUserShape.c, state);
                        linkUsDic.Add(usPath, charUserShape);
                        break;
                    case DrawingRelationType.Hyperlink:
                        hLinkList.Add(item.Payload as ffx);
                        break;
                    case DrawingRelationType.ChartColorStyle:
                        DataLabelBlock colorStyle = item.Payload as DataLabelBlock;
                        string colorPath = WriteChartColorStyle(part, colorStyle, state);
                        chColorStyleList.Add(colorPath, colorStyle);
                        break;
                    case DrawingRelationType.ChartStyle:
                        ChartStyle style = item.Payload as ChartStyle;
                        string stylePath = WriteChartStyle(part, style, state);
                        chStyleList.Add(stylePath, style);
                        break;
                    default:
                        break;
                }
            }

            string target = @$"xl/{curFolder}/_rels/{fileName}.rels";
            IPackageEntry dcRel = part.OpenEntry(target);
            XmlWriterSettings xws = new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding() };
            List<string> sld = new List<string>();

            using (var stream = dcRel.Open())
            using (var writer = XmlWriter.Create(stream, xws))
            {
                writer.WriteStartDocument(true);
                writer.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
                foreach (KeyValuePair<string, fst> item in linkChartDic)
                {
                    writer.WriteStartElement("Relationship");
                    fst data = item.Value;
                    writer.WriteAttributeString("Id", data.f);
                    // Chart-ex parts are recognised by their file name: WriteChartPart names them
                    // chartEx{n}.xml, and that name contains "Ex".
                    if (item.Key.Contains("Ex"))
                    {
                        writer.WriteAttributeString("Type", "http://schemas.microsoft.com/office/2014/relationships/chartEx");
                    }
                    else
                    {
                        writer.WriteAttributeString("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart");
                    }

                    writer.WriteAttributeString("Target", "../charts/" + item.Key);
                    writer.WriteEndElement();
                }

                foreach (KeyValuePair<string, object> item in linkPicDic)
                {
                    writer.WriteStartElement("Relationship");
                    string relId = "";
                    if (item.Value is BlipProperties)
                        relId = (item.Value as BlipProperties).ap;
                    else if (item.Value is BlipExtension)
                        relId = (item.Value as BlipExtension).b;
                    writer.WriteAttributeString("Id", relId);
                    writer.WriteAttributeString("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
                    writer.WriteAttributeString("Target", "../media/" + item.Key);
                    writer.WriteEndElement();
                }
                foreach (KeyValuePair<string, UserShapes> item in linkUsDic)
                {
                    writer.WriteStartElement("Relationship");
                    UserShapes data = item.Value;
                    writer.WriteAttributeString("Id", data.d);
                    writer.WriteAttributeString("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chartUserShapes");
                    writer.WriteAttributeString("Target", "../drawings/" + item.Key);
                    writer.WriteEndElement();
                }
                // Shared image-style numbering can leave several hyperlinks with one Id. The sld
                // list makes sure only the first of them is written.
                foreach (ffx hLink in hLinkList)
                {
                    if (!sld.Contains(hLink.Id))
                    {
                        writer.WriteStartElement("Relationship");
                        writer.WriteAttributeString("Id", hLink.Id);
                        writer.WriteAttributeString("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink");
                        writer.WriteAttributeString("Target", hLink.o);
                        // A target that starts with '#' is a location inside the package and stays
                        // internal. Any other non-empty target is marked External, and an empty
                        // target gets no TargetMode.
                        if (hLink.o.Length > 0)
                        {
                            if (hLink.o[0] != '#')
                            {
                                writer.WriteAttributeString("TargetMode", "External");
                            }
                        }
                        writer.WriteEndElement();
                    }
                    sld.Add(hLink.Id);
                }
                // The colour-style and style relationships use fixed Ids rather than counter
                // values. Their targets are bare file names in the same charts folder.
                foreach (KeyValuePair<string, DataLabelBlock> item in chColorStyleList)
                {
                    writer.WriteStartElement("Relationship");
                    writer.WriteAttributeString("Id", "rId2");
                    writer.WriteAttributeString("Type", "http://schemas.microsoft.com/office/2011/relationships/chartColorStyle");
                    writer.WriteAttributeString("Target", item.Key);
                    writer.WriteEndElement();
                }

                foreach (KeyValuePair<string, ChartStyle> item in chStyleList)
                {
                    writer.WriteStartElement("Relationship");
                    writer.WriteAttributeString("Id", "rid1");
                    writer.WriteAttributeString("Type", "http://schemas.microsoft.com/office/2011/relationships/chartStyle");
                    writer.WriteAttributeString("Target", item.Key);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Numbers a chart's images and user-shape drawing starting at rId3. This stays above the
        /// fixed rId2 that WritePackageRelationships gives a colour-style relationship. Images are
        /// deduplicated by ImageSource2 as in AssignRelationIds. For example, Blip(A), Blip(A),
        /// ChartUserShape gives rId3, rId3, rId4.
        /// </summary>
        public static void AssignChartImageIds(ChartDocument chart)
        {
            int id = 3;
            List<CacheKey> list = GetChartRelations(chart, false);
            Dictionary<ImageSource2, string> imgDic = new Dictionary<ImageSource2, string>();
            foreach (CacheKey item in list)
            {
                switch (item.Owner)
                {
                    case DrawingRelationType.Blip:
                        // Unlike AssignRelationIds, this path handles only BlipProperties payloads
                        // and casts to that type directly.
                        BlipProperties fill = (BlipProperties)item.Payload;
                        if (imgDic.TryGetValue(fill.an, out string relStr))
                        {
                            fill.ap = relStr;
                        }
                        else
                        {
                            fill.ap = $"rId{id}";
                            imgDic[fill.an] = fill.ap;
                            id++;
                        }
                        break;
                    case DrawingRelationType.ChartUserShape:
                        ((UserShapes)item.Payload).d = $"rId{id}";
                        id++;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a Blip relation only when the whole chain afw, afw.a and afw.a.an is non-null. A
        /// null at any level adds nothing.
        /// </summary>
        private static void CollectPictureBlip(AxisStyle shapeProperty, List<CacheKey> list)
        {
            if (shapeProperty != null)
            {
                if (shapeProperty.afw != null)
                {
                    if (shapeProperty.afw.a != null)
                    {
                        if (shapeProperty.afw.a.an != null)
                        {
                            list.Add(new CacheKey(DrawingRelationType.Blip, shapeProperty.afw.a));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same walk as CollectPictureBlip, through the blip fill in afr of run properties.
        /// </summary>
        private static void CollectShapeBlip(RunPropertiesModel shapeProperty, List<CacheKey> list)
        {
            if (shapeProperty != null)
            {
                if (shapeProperty.afr != null)
                {
                    if (shapeProperty.afr.a != null)
                    {
                        if (shapeProperty.afr.a.an != null)
                        {
                            list.Add(new CacheKey(DrawingRelationType.Blip, shapeProperty.afr.a));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one chart part named from state.l, either chart{n}.xml or chartEx{n}.xml, using
        /// the chart-ex writer or the regular chart-space writer. The URI is recorded in state.g
        /// and the chart's own .rels is written, which may write nested image, user-shape and style
        /// parts.
        /// </summary>
        private static string WriteChartPart(IPackage part, ChartDocument obj, bool isEx, ExportContext state)
        {
            string fn = "";
            if (isEx)
            {
                fn = $"chartEx{state.l}.xml";
            }
            else
            {
                fn = $"chart{state.l}.xml";
            }
            string uri = $"xl/charts/{fn}";
            IPackageEntry chartXml = part.OpenEntry(uri);
            XmlWriterSettings xws = new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding() };
            using (var stream = chartXml.Open())
            using (var writer = XmlWriter.Create(stream, xws))
            {
                writer.WriteStartDocument(true);
                if (isEx)
                {
                    // Both writers receive an empty prefix and an empty namespace for the
                    // chartSpace root.
                    ChartExWriter.WriteChartSpace(writer, "", "chartSpace", "", obj);
                }
                else
                {
                    WriteChartSpace(writer, "", "chartSpace", "", obj);
                }

                writer.WriteEndDocument();
            }
            state.g.Add(uri);
            WriteChartRelationships(part, obj, fn, isEx, state);
            return fn;
        }

        /// <summary>
        /// The file number is one more than the number of colour-style parts already recorded, so
        /// the first is colors1.xml, and colors3.xml follows two earlier ones.
        /// </summary>
        private static string WriteChartColorStyle(IPackage part, DataLabelBlock color, ExportContext state)
        {
            string fn = $"colors{(state.i.Count + 1)}.xml";
            string uri = $"xl/charts/{fn}";
            IPackageEntry styleXml = part.OpenEntry(uri);
            // The colour style part (cs:colorStyle of the block) is written by its part writer.
            using (var stream = styleXml.Open())
            {
                new ColorStyleWriter(color).WriteTo(stream);
            }
            state.i.Add(uri);
            return fn;
        }

        /// <summary>
        /// Named style{n}.xml, with n one more than the number of style parts already recorded in
        /// state.h.
        /// </summary>
        private static string WriteChartStyle(IPackage part, ChartStyle style, ExportContext state)
        {
            string fn = $"style{(state.h.Count + 1)}.xml";
            string uri = $"xl/charts/{fn}";
            IPackageEntry styleXml = part.OpenEntry(uri);
            // Fragment conformance means no XML declaration and no document start are written; the
            // part holds just the cs:chartStyle element.
            XmlWriterSettings xws = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, Encoding = new System.Text.UTF8Encoding() };
            using (var stream = styleXml.Open())
            using (var writer = XmlWriter.Create(stream, xws))
            {
                WriteChartStyleElement(writer, "cs", "chartStyle", ChartStyleNamespace, style);
            }
            state.h.Add(uri);
            return fn;
        }

        /// <summary>
        /// Writes a chart's .rels from GetChartRelations and skips the file when the chart has no
        /// relations.
        /// </summary>
        private static void WriteChartRelationships(IPackage part, ChartDocument chart, string fileName, bool isEx, ExportContext state)
        {
            List<CacheKey> list = GetChartRelations(chart, isEx);
            if (list.Count == 0)
            {
                return;
            }
            WritePackageRelationships(part, list, "charts", fileName, state);
        }

        /// <summary>
        /// Writes a chart's user-shape drawing into xl/drawings, named from state.k like worksheet
        /// drawings, and records it in state.j.
        /// </summary>
        private static string WriteUserShapesPart(IPackage part, UserShapeList drShape, ExportContext state)
        {
            string fn = $"drawing{state.k}.xml";
            string uri = $"xl/drawings/{fn}";
            IPackageEntry drDataXml = part.OpenEntry(uri);
            // OmitXmlDeclaration suppresses the declaration that WriteStartDocument would
            // otherwise produce, so this part starts directly with the userShapes element.
            XmlWriterSettings xws = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = new System.Text.UTF8Encoding() };
            using (var stream = drDataXml.Open())
            using (var writer = XmlWriter.Create(stream, xws))
            {
                writer.WriteStartDocument();
                WriteUserShapes(writer, "", "userShapes", "", drShape);
                writer.WriteEndDocument();
            }
            state.j.Add(uri);
            // The user-shape drawing's own relations, such as its images and hyperlinks, go into a
            // .rels in the drawings folder under this file's name.
            WriteUserShapeRelationships(part, drShape, fn, "drawings", state);
            return fn;
        }
    }
}
