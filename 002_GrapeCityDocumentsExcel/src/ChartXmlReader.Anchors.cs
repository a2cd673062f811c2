using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.math;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using System.Collections.Generic;
using System.IO;
using System;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Reads the drawing structure of shapes from OOXML.
	/// </summary>
	internal partial class ChartXmlReader
	{
		/// <summary>
		/// Reads a twoCellAnchor: the editAs attribute, the from and to markers, one shape of each
		/// kind and client data. A repeated child of the same kind overwrites the earlier one. The
		/// reader is left on the anchor's closing node, or on the element itself when it is empty.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor ReadTwoCellAnchor(XmlReader reader)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor();

			// An empty element with no attributes yields an anchor with all defaults.
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			while (reader.MoveToNextAttribute())
			{
				// Enum.Parse is case-sensitive. A value that is not an EditAsMode name throws
				// ArgumentException, and the exception leaves this method.
				if (reader.LocalName == "editAs")
					f.f = (GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode), reader.ReadContentAsString());
			}

			// IsEmptyElement is false while the reader is on an attribute, so it must be back on
			// the element before this test.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            // Read is skipped for one pass when a child reader has already left the reader
            // positioned.
            while (HasBeenRead || reader.Read())
            {
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;

				switch (reader.LocalName)
				{
					case "from":
						f.c = ReadAnchorMarker(reader);
						break;
					case "to":
						f.e = ReadAnchorMarker(reader);
						break;
					case "sp":
						f.a = ReadShape2(reader);
						break;
					case "grpSp":
						f.b = ReadGroupShape(reader);
						break;
					case "graphicFrame":
						((Drawing.OOModels.DrawingAnchor)f).c = ReadGraphicFrame(reader);
						break;
					case "cxnSp":
						((Drawing.OOModels.DrawingAnchor)f).e = ReadConnector(reader);
						break;
					case "pic":
						f.v = ReadPicture(reader);
						break;
					case "AlternateContent":
						f.w = ReadAlternateContent(reader);
						// ReadAlternateContent returns with the reader still on the
						// AlternateContent closing node. The flag makes the next pass look at that
						// node before calling Read again.
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(reader);
						break;

				}

	            // A child reader may stop at or above this element's depth. Leaving here keeps the
	            // loop from reading into sibling anchors.
	            if (reader.Depth <= level) break;
			}

			reader.MoveToElement(); //Moves the XmlReader to the containing element where the current attribute is positioned.
			return f;
		}


		/// <summary>
		/// Same parsing as ReadTwoCellAnchor, but the result is a TwoCellAnchorShape.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor ReadGroupedTwoCellAnchor(XmlReader reader)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "editAs")
					f.f = (GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode), reader.ReadContentAsString());
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
            {
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;

				switch (reader.LocalName)
				{
					case "from":
						f.c = ReadAnchorMarker(reader);
						break;
					case "to":
						f.e = ReadAnchorMarker(reader);
						break;
					case "sp":
						f.a = ReadShape2(reader);
						break;
					case "grpSp":
						f.b = ReadGroupShape(reader);
						break;
					case "graphicFrame":
						((Drawing.OOModels.DrawingAnchor)f).c = ReadGraphicFrame(reader);
						break;
					case "cxnSp":
						((Drawing.OOModels.DrawingAnchor)f).e = ReadConnector(reader);
						break;
					case "pic":
						f.v = ReadPicture(reader);
						break;
					case "AlternateContent":
						f.w = ReadAlternateContent(reader);
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(reader);
						break;

				}

				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}

		/// <summary>
		/// Keeps only the last Choice and the last Fallback and ignores other children. The
		/// Fallback body is read as a single shape. The reader is left on the closing
		/// AlternateContent node, not moved past it.
		/// </summary>
		private static GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape ReadAlternateContent(XmlReader reader)
		{
			var content = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape();

			if (reader.IsEmptyElement)
				return content;

			int level = reader.Depth;
			var isDescendantRead = false;
			while (reader.Read())
			{
				if (reader.Depth <= level && isDescendantRead) break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					isDescendantRead = true;
					switch (reader.LocalName)
					{
						case "Choice":
							content.a = ReadAlternateChoice(reader);
							break;
						case "Fallback":
							content.b = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateFallback();
							content.b.c = ReadShape2(reader);
							break;
						default:
							break;
					}
				}
				// Unlike the check above, this exits even before any child element has been seen,
				// for example on the closing node of an element that holds only text.
				if (reader.Depth <= level) break;
			}
			return content;
		}

		/// <summary>
		/// Reads the Requires attribute and the content choices. For each kind, the last element
		/// wins.
		/// </summary>
		private static GrapeCity.Documents.Excel.Drawing.OOModels.AlternateChoice ReadAlternateChoice(XmlReader reader)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateChoice();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "Requires")
					f.i = reader.ReadContentAsString();
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return f;
            
			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
            {
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType == XmlNodeType.Element)
                {
					switch (reader.LocalName)
					{
						case "graphicFrame":
							f.f = ReadGraphicFrame(reader);
							break;
						case "twoCellAnchor":
							f.j = ReadTwoCellAnchor(reader);
							break;
						case "oneCellAnchor":
							f.k = ReadOneCellAnchor(reader);
							break;
						case "pic":
							f.l = ReadPicture(reader);
							break;
						case "grpSp":
							f.m = ReadGroupShape(reader);
							break;
						case "sp":
							f.n = ReadShape2(reader);
							break;
					}

					if (reader.Depth <= level) break;
				}
				// Returns to the owning element if a child reader stopped on an attribute. On any
				// other node this has no effect.
				reader.MoveToElement();
            }
			return f;
		}

		public static OneCellAnchorShape ReadOneCellAnchor(XmlReader reader)
		{
			var f = new OneCellAnchorShape();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
            {
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;

				switch (reader.LocalName)
				{
					case "from":
						f.b = ReadAnchorMarker(reader);
						break;
					case "ext":
						f.d = ReadSizeExtent(reader);
						break;
					case "sp":
						((Drawing.OOModels.DrawingAnchor)f).a = ReadShape2(reader);
						break;
					case "grpSp":
						((Drawing.OOModels.DrawingAnchor)f).b = ReadGroupShape(reader);
						break;
					case "graphicFrame":
						f.c = ReadGraphicFrame(reader);
						break;
					case "cxnSp":
						f.e = ReadConnector(reader);
						break;
					case "pic":
						f.v = ReadPicture(reader);
						break;
					case "AlternateContent":
						f.w = ReadAlternateContent(reader);
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(reader);
						break;

				}

				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}

		public static AbsoluteAnchorShape ReadAbsoluteAnchor2(XmlReader reader)
		{
			var f = new AbsoluteAnchorShape();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
            {
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;

				switch (reader.LocalName)
				{
					case "pos":
						f.a = ReadPointOffset(reader);
						break;
					case "ext":
						f.b = ReadSizeExtent(reader);
						break;
					case "sp":
						((Drawing.OOModels.DrawingAnchor)f).a = ReadShape2(reader);
						break;
					case "grpSp":
						((Drawing.OOModels.DrawingAnchor)f).b = ReadGroupShape(reader);
						break;
					case "graphicFrame":
						f.c = ReadGraphicFrame(reader);
						break;
					case "cxnSp":
						f.e = ReadConnector(reader);
						break;
					case "pic":
						f.v = ReadPicture(reader);
						break;
					case "AlternateContent":
						f.w = ReadAlternateContent(reader);
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(reader);
						break;

				}

				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}

		/// <summary>
		/// Collects the anchors under the drawing root in document order and drops those that
		/// ShouldKeepAnchor rejects.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.WorksheetDrawing ReadDrawingAnchors2(XmlReader reader)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.WorksheetDrawing();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
            {
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;

				Drawing.OOModels.DrawingAnchor anchor = null;
                switch (reader.LocalName)
                {
                    case "twoCellAnchor":
						anchor = ReadTwoCellAnchor(reader);
                        break;
                    case "oneCellAnchor":
						anchor = ReadOneCellAnchor(reader);
                        break;
                    case "absoluteAnchor":
						anchor = ReadAbsoluteAnchor2(reader);
                        break;
                    case "AlternateContent":
                        var content = ReadAlternateContent(reader);
						// Only a twoCellAnchor or oneCellAnchor inside Choice becomes an anchor,
						// and twoCellAnchor takes precedence. The wrapper is attached to that
						// anchor.
						anchor = content.a?.j;
						if (anchor == null)
							anchor = content.a?.k;
                        if (anchor != null)
                            anchor.OOContent = content;
                        else
                            f.d.Add(content);
                        break;
                }

				if (anchor != null)
				{
					var isChartAnchor = AnchorHelper.c(anchor);
					// A rejected anchor is skipped before it is added, and its AlternateContent
					// wrapper, if any, goes with it.
					if (!ShouldKeepAnchor(anchor, isChartAnchor))
						continue;
					f.c.Add(anchor);
				}

				if (reader.Depth <= level) break;
            }

			reader.MoveToElement();
			return f;
		}

		/// <summary>
		/// Parses a standalone XML string and returns the last twoCellAnchor found at any depth.
		/// Returns null when there is none or when the root element is empty.
		/// </summary>
		private static GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor ParseTwoCellAnchorXml(string s)
		{
			GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor f = null;

			using (var sr = new StringReader(s))
			using (var a = XmlReader.Create(sr))
			{
				// The result is discarded. The call only moves the reader forward before the scan
				// below.
				ReadAlternateContent(a);

				if (a.IsEmptyElement)
					return null;

				int level = a.Depth;
				bool HasBeenRead = false;
                while (a.Read())
                {
                    if (a.Depth <= level && HasBeenRead) break;
                    if (a.NodeType == XmlNodeType.Element)
                    {
                        HasBeenRead = true;
                        if (a.LocalName == "twoCellAnchor")
                            f = ReadTwoCellAnchor(a);
                    }
                }
			}

			return f;
		}

		/// <summary>
		/// True only when the chain shape.v.a.d.e.b exists and holds a CameraToolExtension item. A
		/// null link in the checked part of the chain gives false.
		/// </summary>
		private static bool HasPictureFill(Drawing.OOModels.DrawingAnchor shape)
        {
            List<BlipFillItem> supportedGeometries = null;
            if (shape != null
                && shape.v != null
                && shape.v.a != null
                && shape.v.a.d.e != null
                && shape.v.a.d.e.b != null)
            {
                supportedGeometries = shape.v.a.d.e.b;
            }
            else
            {
                return false;
            }

			foreach (var o in supportedGeometries)
				if ((object)o is CameraToolExtension)
					return true;

			return false;
		}

		/// <summary>
		/// Returns false in two cases. The first is a non-chart anchor that carries alternate
		/// content with neither a text body nor a text field. The second is any anchor whose
		/// graphic frame has c.c.b set while f, i and j are all null. Every other anchor is kept.
		/// </summary>
		private static bool ShouldKeepAnchor(Drawing.OOModels.DrawingAnchor anchor, bool bChartAnchor)
        {
			if (!bChartAnchor
				&& anchor.w != null
				&& !HasTextBody(anchor.w)
				&& !HasTextField(anchor.w))
				return false;

			if (anchor.c != null
				&& anchor.c.c != null
				&& anchor.c.c.b != null
				&& anchor.c.c.b.f == null
				&& anchor.c.c.b.i == null
				&& anchor.c.c.b.j == null)
				return false;
			return true;
		}

		/// <summary>
		/// Reads runs, line breaks, fields and inline math into one item list in document order.
		/// Paragraph properties and endParaRPr are stored apart from the items.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.ParagraphModel ReadParagraph(XmlReader reader)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.ParagraphModel();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
            {
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;

				switch (reader.LocalName)
				{
					case "pPr":
						f.d = ReadParagraphProperties(reader);
						break;
					case "r":
						f.e.Add((IParagraphItem)ReadTextRunText(reader));
						break;
					case "br":
						f.e.Add((IParagraphItem)ReadTextLineBreak(reader));
						break;
					case "fld":
						f.e.Add((IParagraphItem)ReadTextRun2(reader));
						break;
					case "m":
                        // This matches the literal prefix a14, not the namespace URI, so an m
                        // element with any other prefix is skipped.
                        if (reader.Prefix == "a14")
                            f.e.Add((IParagraphItem)ReadOfficeMathInline(reader));
                        break;
					case "endParaRPr":
						f.EndParagraphRunProperties = ReadRunProperties2(reader);
						break;
				}

				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}


		public static OfficeMathInline ReadOfficeMathInline(XmlReader reader)
		{
			var f = new OfficeMathInline();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
			{
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;
				// Elements outside the math namespace are skipped, but their subtrees are not. The
				// next Read enters them, so math children of a foreign wrapper are still picked
				// up.
				if (reader.NamespaceURI != MathNamespace)
					continue;

				switch (reader.LocalName)
				{
					case "oMathPara":
						f.c.Add(ReadOfficeMathParagraph(reader));
						break;
					case "oMath":
						f.d.Add(ReadMathElementContainer(reader));
						break;
				}

				if (reader.Depth <= level) break;

			}
			reader.MoveToElement();
			return f;
		}

		public static MathParagraph ReadOfficeMathParagraph(XmlReader reader)
		{
			var f = new MathParagraph();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
			{
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;
				if (reader.NamespaceURI != MathNamespace)
					continue;

				switch (reader.LocalName)
				{
					case "oMathParaPr":
						f.Type = ReadMathParagraphProperties(reader);
						break;
					case "oMath":
						f.Children.Add(ReadMathElementContainer(reader));
						break;
				}

				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}

		/// <summary>
		/// Only jc children in the math namespace are read. When there are several, the last one
		/// wins.
		/// </summary>
		public static MathRunSettings ReadMathParagraphProperties(XmlReader reader)
		{
			var f = new MathRunSettings();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
			{
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType == XmlNodeType.Element
					&& reader.NamespaceURI == MathNamespace
					&& reader.LocalName == "jc")
				{
					f.Properties = ReadMathJustification(reader);
				}
				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads only the val attribute. The parse ignores case, and an unknown value leaves
		/// StartAlias at its default instead of throwing. Child nodes are not consumed; the
		/// caller's loop walks over them.
		/// </summary>
		public static Drawing.math.Gradient2 ReadMathJustification(XmlReader reader)
		{
			var f = new Drawing.math.Gradient2();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			while (reader.MoveToNextAttribute())
			{
				if (reader.LocalName == "val"
					&& Enum.TryParse(reader.ReadContentAsString(), true, out MathJustification val))
					f.StartAlias = val;
			}
			reader.MoveToElement();
			return f;
		}

		/// <summary>
		/// Each child goes both into the list for its kind and into Objects. Only Objects keeps the
		/// order across kinds. An oMath child is read recursively.
		/// </summary>
		public static Drawing2 ReadMathElementContainer(XmlReader reader)
		{
			var f = new Drawing2();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
			{
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;
				if (reader.NamespaceURI != MathNamespace)
					continue;

				switch (reader.LocalName)
				{
					case "acc":
						var acc = ReadAccent(reader);
						f.Bullets.Add(acc);
                        f.Objects.Add(acc);
						break;
					
					case "bar":
						var bar = ReadBar(reader);
						f.Indents.Add(bar);
                        f.Objects.Add(bar);
						break;
					case "box":
						var box = ReadBox(reader);
						f.Numberings.Add(box);
                        f.Objects.Add(box);
						break;
					case "borderBox":
						var borderBox = ReadBorderBox(reader);
						f.Tabs.Add(borderBox);
                        f.Objects.Add(borderBox);
						break;
					case "d":
						var d = ReadDelimiter(reader);
						f.PlotAreas.Add(d);
                        f.Objects.Add(d);
						break;
					case "eqArr":
						var eqArr = ReadEquationArray(reader);
						f.SeriesCollections.Add(eqArr);
                        f.Objects.Add(eqArr);
						break;
					case "f":
						var f1 = ReadFraction(reader);
						f.DataLabels.Add(f1);
                        f.Objects.Add(f1);
						break;
					case "func":
						var func = ReadFunction(reader);
						f.Borders.Add(func);
                        f.Objects.Add(func);
						break;
					case "groupChr":
						var groupChr = ReadGroupCharacter(reader);
						f.Trendlines.Add(groupChr);
                        f.Objects.Add(groupChr);
						break;
					case "limLow":
						var limLow = ReadLowerLimit(reader);
						f.Shadows.Add(limLow);
                        f.Objects.Add(limLow);
						break;
					case "limUpp":
						var limUpp = ReadUpperLimit(reader);
						f.Reflections.Add(limUpp);
                        f.Objects.Add(limUpp);
						break;
					case "m":
						var m = ReadMatrix(reader);
						f.Paragraphs.Add(m);
                        f.Objects.Add(m);
						break;
					case "nary":
						var nary = ReadNary(reader);
						f.Groups.Add(nary);
                        f.Objects.Add(nary);
						break;
					case "phant":
						var phant = ReadPhantom(reader);
						f.Bevels.Add(phant);
                        f.Objects.Add(phant);
						break;
					case "rad":
						var rad = ReadRadical(reader);
						f.Scenes.Add(rad);
                        f.Objects.Add(rad);
						break;
					case "sPre":
						var sPre = ReadPreSubSuperscript(reader);
						f.Cameras.Add(sPre);
                        f.Objects.Add(sPre);
						break;
					case "sSub":
						var sSub = ReadSubScript(reader);
						f.Lightings.Add(sSub);
                        f.Objects.Add(sSub);
						break;
					case "sSubSup":
						var sSubSup = ReadSubSuperscript(reader);
						f.Materials.Add(sSubSup);
                        f.Objects.Add(sSubSup);
						break;
					case "sSup":
						var sSup = ReadSuperScript(reader);
						f.Textures.Add(sSup);
                        f.Objects.Add(sSup);
						break;
					case "r":
						var r = ReadMathRun(reader);
						f.Patterns.Add(r);
                        f.Objects.Add(r);
						break;
					case "oMathPara":
						var oMathPara = ReadOfficeMathParagraph(reader);
						f.Sprites.Add(oMathPara);
                        f.Objects.Add(oMathPara);
						break;
					case "oMath":
						var oMath = ReadMathElementContainer(reader);
						f.Drawings.Add(oMath);
                        f.Objects.Add(oMath);
						break;
				}

				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}

		/// <summary>
		/// Like ReadMathElementContainer, but each kind has a single slot. A later element of the
		/// same kind replaces the slot, while ObjectsAlias still keeps all of them in order. argPr
		/// and ctrlPr go to their own members and are not added to ObjectsAlias.
		/// </summary>
		public static Drawing.math.Shape2 ReadMathElementWithProperties(XmlReader reader)
		{
			var f = new Drawing.math.Shape2();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
			{
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;
				if (reader.NamespaceURI != MathNamespace)
					continue;

				switch (reader.LocalName)
				{
					case "argPr":
						f.PrimaryAlias = ReadMathArgumentProperties(reader);
						break;
					case "acc":
						var acc = ReadAccent(reader);
						f.BulletAlias = acc;
                        f.ObjectsAlias.Add(acc);
						break;
					case "bar":
						var bar = ReadBar(reader);
						f.IndentAlias = bar;
                        f.ObjectsAlias.Add(bar);
						break;
					case "box":
						var box = ReadBox(reader);
						f.NumberingAlias = box;
                        f.ObjectsAlias.Add(box);
						break;
					case "borderBox":
						var borderBox = ReadBorderBox(reader);
						f.TabAlias = borderBox;
                        f.ObjectsAlias.Add(borderBox);
						break;
					case "d":
						var d = ReadDelimiter(reader);
						f.PlotAreaAlias = d;
                        f.ObjectsAlias.Add(d);
						break;
					case "eqArr":
						var eqArr = ReadEquationArray(reader);
						f.SeriesCollectionAlias = eqArr;
                        f.ObjectsAlias.Add(eqArr);
						break;
					case "f":
						var f1 = ReadFraction(reader);
						f.DataLabelAlias = f1;
                        f.ObjectsAlias.Add(f1);
						break;
					case "func":
						var func = ReadFunction(reader);
						f.BorderAlias = func;
                        f.ObjectsAlias.Add(func);
						break;
					case "groupChr":
						var groupChr = ReadGroupCharacter(reader);
						f.TrendlineAlias = groupChr;
                        f.ObjectsAlias.Add(groupChr);
						break;
					case "limLow":
						var limLow = ReadLowerLimit(reader);
						f.ShadowAlias = limLow;
                        f.ObjectsAlias.Add(limLow);
						break;
					case "limUpp":
						var limUpp = ReadUpperLimit(reader);
						f.ReflectionAlias = limUpp;
                        f.ObjectsAlias.Add(limUpp);
						break;
					case "m":
						var m = ReadMatrix(reader);
						f.ParagraphAlias = m;
                        f.ObjectsAlias.Add(m);
						break;
					case "nary":
						var nary = ReadNary(reader);
						f.GroupAlias = nary;
                        f.ObjectsAlias.Add(nary);
						break;
					case "phant":
						var phant = ReadPhantom(reader);
						f.BevelAlias = phant;
                        f.ObjectsAlias.Add(phant);
						break;
					case "rad":
						var rad = ReadRadical(reader);
						f.SceneAlias = rad;
                        f.ObjectsAlias.Add(rad);
						break;
					case "sPre":
						var sPre = ReadPreSubSuperscript(reader);
						f.CameraAlias = sPre;
                        f.ObjectsAlias.Add(sPre);
						break;
					case "sSub":
						var sSub = ReadSubScript(reader);
						f.LightingAlias = sSub;
                        f.ObjectsAlias.Add(sSub);
						break;
					case "sSubSup":
						var sSubSup = ReadSubSuperscript(reader);
						f.MaterialAlias = sSubSup;
                        f.ObjectsAlias.Add(sSubSup);
						break;
					case "sSup":
						var sSup = ReadSuperScript(reader);
						f.TextureAlias = sSup;
                        f.ObjectsAlias.Add(sSup);
						break;
					case "r":
						var r = ReadMathRun(reader);
						f.PatternAlias = r;
                        f.ObjectsAlias.Add(r);
						break;
					case "oMathPara":
						var oMathPara = ReadOfficeMathParagraph(reader);
						f.SpriteAlias = oMathPara;
						f.ObjectsAlias.Add(oMathPara);
						break;
					case "oMath":
						var oMath = ReadMathElementContainer(reader);
						f.DrawingAlias = oMath;
                        f.ObjectsAlias.Add(oMath);
						break;
					case "ctrlPr":
						f.FormatAlias = ReadRunElement(reader);
						break;

				}

				if (reader.Depth <= level) break;
			}
			reader.MoveToElement();
			return f;
		}

		public static Placement2 ReadMathArgumentProperties(XmlReader reader)
		{
			var f = new Placement2();

			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
			{
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                // argSz is matched by local name in any namespace, unlike the math readers around
                // it.
                if (reader.NodeType == XmlNodeType.Element
					&& reader.LocalName == "argSz")
					f.Rank = ReadClampedIntegerValue(reader);

				if (reader.Depth <= level) break;
			}

			reader.MoveToElement();
			return f;
		}

		public static MathShapeInfo ReadMathRun(XmlReader reader)
		{
			var f = new MathShapeInfo();
			if (reader.IsEmptyElement && !reader.HasAttributes)
				return f;

			if (reader.IsEmptyElement)
				return f;

			int level = reader.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || reader.Read())
			{
                HasBeenRead = false;

                if (reader.Depth <= level) break;

                if (reader.NodeType != XmlNodeType.Element) continue;
				// rPr in the math namespace and rPr under DrawingPartWriter.ANamespaceUri are read by
				// different readers into different members.
				if (reader.NamespaceURI == MathNamespace)
				{
					switch (reader.LocalName)
					{
						case "rPr":
							f.Shape = ReadRunProperties(reader);
							break;
						case "t":
							f.Outline = ReadTextElement(reader);
							break;
					}
				}
				else if (reader.NamespaceURI == DrawingPartWriter.ANamespaceUri && reader.LocalName == "rPr")
					f.Fill = ReadRunProperties2(reader);

				if (reader.Depth <= level) break;
			}

			reader.MoveToElement();
			return f;
		}
	}

}
