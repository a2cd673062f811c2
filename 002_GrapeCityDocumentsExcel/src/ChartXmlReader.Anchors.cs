/*
 * Parses DrawingML anchors, the shapes inside them, text paragraphs and Office Math content from
 * an XmlReader into model objects. ReadDrawingAnchors2 reads a whole drawing: it hands each
 * twoCellAnchor, oneCellAnchor, absoluteAnchor or AlternateContent child to its reader, then
 * filters the anchors through ShouldKeepAnchor. Most readers share one cursor pattern. Each
 * records the Depth of its start element, reads forward, and passes child elements by local name
 * to nested readers that consume them. Each stops once the reader returns to the starting depth.
 * The math readers call each other recursively and ignore elements outside MathNamespace.
 */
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
		/// Expects the reader on a twoCellAnchor start element. It parses the editAs attribute,
		/// then the child elements, and returns with the reader moved back to an element node. A
		/// bare empty element yields a default anchor.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor ReadTwoCellAnchor(XmlReader a)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor();

			// An empty element with no attributes has nothing to parse. An empty element that has
			// attributes still gets its attributes read before the second IsEmptyElement check
			// returns.
			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			while (a.MoveToNextAttribute())
			{
				// Enum.Parse is case-sensitive and throws ArgumentException for a value with no
				// matching EditAsMode name, so an unknown editAs aborts the whole anchor read.
				if (a.LocalName == "editAs")
					f.f = (GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode), a.ReadContentAsString());
			}

			// Attribute iteration leaves the reader on the last attribute. Returning to the
			// element is required so that IsEmptyElement and Depth describe the anchor element
			// itself.
			a.MoveToElement();
			if (a.IsEmptyElement)
				return f;

			// The anchor's own depth marks the boundary. Any node at this depth or shallower is
			// the anchor's end element or something after it, so reading must stop there.
			int level = a.Depth;
			bool HasBeenRead = false;
            // When HasBeenRead is true, the loop examines the node the reader already sits on
            // instead of advancing. This keeps a node that a child reader stopped on from being
            // skipped.
            while (HasBeenRead || a.Read())
            {
                HasBeenRead = false;

                // Catches the anchor's end tag, or any shallower node, reached by a plain Read.
                if (a.Depth <= level) break;

                // Text, whitespace and end-element nodes between children are passed over.
                // Elements with an unlisted local name are also passed over, and the loop then
                // descends into their children.
                if (a.NodeType != XmlNodeType.Element) continue;

				switch (a.LocalName)
				{
					case "from":
						f.c = ReadAnchorMarker(a);
						break;
					case "to":
						f.e = ReadAnchorMarker(a);
						break;
					case "sp":
						f.a = ReadShape2(a);
						break;
					case "grpSp":
						f.b = ReadGroupShape(a);
						break;
					// The cast writes the graphic frame into the member c declared on
					// DrawingAnchor, which is distinct from f.c assigned by "from".
					// ShouldKeepAnchor later inspects that DrawingAnchor member.
					case "graphicFrame":
						((Drawing.OOModels.DrawingAnchor)f).c = ReadGraphicFrame(a);
						break;
					case "cxnSp":
						((Drawing.OOModels.DrawingAnchor)f).e = ReadConnector(a);
						break;
					case "pic":
						f.v = ReadPicture(a);
						break;
					// The parsed content lands in w, which ShouldKeepAnchor checks for text.
					// HasBeenRead makes the next pass inspect the node ReadAlternateContent
					// stopped on before reading further.
					case "AlternateContent":
						f.w = ReadAlternateContent(a);
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(a);
						break;

				}

	            // A child reader may have left the reader at or above this anchor's depth.
	            // Stopping here keeps the loop from reading into sibling anchors.
	            if (a.Depth <= level) break;
			}

			a.MoveToElement(); //Moves the XmlReader to the containing element where the current attribute is positioned.
			return f;
		}


		/// <summary>
		/// Applies the same attribute handling, child dispatch and member assignments as
		/// ReadTwoCellAnchor, and leaves the reader in the same position.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor ReadGroupedTwoCellAnchor(XmlReader a)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			while (a.MoveToNextAttribute())
			{
				if (a.LocalName == "editAs")
					f.f = (GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.EditAsMode), a.ReadContentAsString());
			}

			a.MoveToElement();
			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
            {
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;

				switch (a.LocalName)
				{
					case "from":
						f.c = ReadAnchorMarker(a);
						break;
					case "to":
						f.e = ReadAnchorMarker(a);
						break;
					case "sp":
						f.a = ReadShape2(a);
						break;
					case "grpSp":
						f.b = ReadGroupShape(a);
						break;
					case "graphicFrame":
						((Drawing.OOModels.DrawingAnchor)f).c = ReadGraphicFrame(a);
						break;
					case "cxnSp":
						((Drawing.OOModels.DrawingAnchor)f).e = ReadConnector(a);
						break;
					case "pic":
						f.v = ReadPicture(a);
						break;
					case "AlternateContent":
						f.w = ReadAlternateContent(a);
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(a);
						break;

				}

				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads an mc:AlternateContent element, keeping the last Choice and the last Fallback
		/// child seen. Unlike the other readers, it does not call MoveToElement before returning.
		/// </summary>
		private static GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape ReadAlternateContent(XmlReader a)
		{
			var content = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape();

			if (a.IsEmptyElement)
				return content;

			int level = a.Depth;
			var isDescendantRead = false;
			while (a.Read())
			{
				// The first Read can land on a node at this depth when the element has no
				// children. isDescendantRead keeps that case from being taken as the end until a
				// child element has been seen.
				if (a.Depth <= level && isDescendantRead) break;
				if (a.NodeType == XmlNodeType.Element)
				{
					isDescendantRead = true;
					switch (a.LocalName)
					{
						// Each Choice replaces the previous one, so with several Choice children
						// only the last survives in member a.
						case "Choice":
							content.a = ReadAlternateChoice(a);
							break;
						// The fallback shape is read with ReadShape2 and stored on a new
						// AlternateFallback. A second Fallback would replace the first.
						case "Fallback":
							content.b = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateFallback();
							content.b.c = ReadShape2(a);
							break;
						default:
							break;
					}
				}
				// Stops on the AlternateContent end tag, or on any node a child reader left at or
				// above this depth. The reader is left on that node for the caller.
				if (a.Depth <= level) break;
			}
			return content;
		}

		/// <summary>
		/// Reads an mc:Choice element: the Requires attribute as plain text, plus the anchor or
		/// shape children that ReadDrawingAnchors2 later looks for in members j and k.
		/// </summary>
		private static GrapeCity.Documents.Excel.Drawing.OOModels.AlternateChoice ReadAlternateChoice(XmlReader a)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.AlternateChoice();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			while (a.MoveToNextAttribute())
			{
				// The string is stored unparsed. No check is made here on which namespaces it
				// names.
				if (a.LocalName == "Requires")
					f.i = a.ReadContentAsString();
			}

			a.MoveToElement();
			if (a.IsEmptyElement)
				return f;
            
			int level = a.Depth;
			bool HasBeenRead = false;
            // Follows the shared depth pattern. HasBeenRead is never set to true in this method,
            // so every pass advances the reader.
            while (HasBeenRead || a.Read())
            {
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType == XmlNodeType.Element)
                {
					switch (a.LocalName)
					{
						case "graphicFrame":
							f.f = ReadGraphicFrame(a);
							break;
						case "twoCellAnchor":
							f.j = ReadTwoCellAnchor(a);
							break;
						case "oneCellAnchor":
							f.k = ReadOneCellAnchor(a);
							break;
						case "pic":
							f.l = ReadPicture(a);
							break;
						case "grpSp":
							f.m = ReadGroupShape(a);
							break;
						case "sp":
							f.n = ReadShape2(a);
							break;
					}

					// Only element nodes reach this depth check. A child reader that left the
					// reader at this Choice's depth ends the loop here.
					if (a.Depth <= level) break;
				}
				// For non-element nodes the reader is already on the node itself, so this call
				// leaves the position unchanged.
				a.MoveToElement();
            }
			return f;
		}

		/// <summary>
		/// Reads a oneCellAnchor: a single "from" marker plus an "ext" size, and the same shape,
		/// picture, AlternateContent and clientData children as the two-cell reader. No attributes
		/// are parsed.
		/// </summary>
		public static OneCellAnchorShape ReadOneCellAnchor(XmlReader a)
		{
			var f = new OneCellAnchorShape();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
            {
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;

				switch (a.LocalName)
				{
					case "from":
						f.b = ReadAnchorMarker(a);
						break;
					case "ext":
						f.d = ReadSizeExtent(a);
						break;
					case "sp":
						((Drawing.OOModels.DrawingAnchor)f).a = ReadShape2(a);
						break;
					case "grpSp":
						((Drawing.OOModels.DrawingAnchor)f).b = ReadGroupShape(a);
						break;
					case "graphicFrame":
						f.c = ReadGraphicFrame(a);
						break;
					case "cxnSp":
						f.e = ReadConnector(a);
						break;
					case "pic":
						f.v = ReadPicture(a);
						break;
					case "AlternateContent":
						f.w = ReadAlternateContent(a);
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(a);
						break;

				}

				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads an absoluteAnchor, which is positioned by a "pos" offset and an "ext" size rather
		/// than by cell markers. Its shape children are handled as in the other anchor readers.
		/// </summary>
		public static AbsoluteAnchorShape ReadAbsoluteAnchor2(XmlReader a)
		{
			var f = new AbsoluteAnchorShape();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
            {
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;

				switch (a.LocalName)
				{
					// pos goes to member a of the AbsoluteAnchorShape. The sp child is written
					// through the DrawingAnchor cast to that type's own a.
					case "pos":
						f.a = ReadPointOffset(a);
						break;
					case "ext":
						f.b = ReadSizeExtent(a);
						break;
					case "sp":
						((Drawing.OOModels.DrawingAnchor)f).a = ReadShape2(a);
						break;
					case "grpSp":
						((Drawing.OOModels.DrawingAnchor)f).b = ReadGroupShape(a);
						break;
					case "graphicFrame":
						f.c = ReadGraphicFrame(a);
						break;
					case "cxnSp":
						f.e = ReadConnector(a);
						break;
					case "pic":
						f.v = ReadPicture(a);
						break;
					case "AlternateContent":
						f.w = ReadAlternateContent(a);
						HasBeenRead = true;
						break;
					case "clientData":
						f.x = ReadSheetLockFlags(a);
						break;

				}

				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Builds the WorksheetDrawing for one drawing element. Kept anchors collect in member c in
		/// document order. AlternateContent blocks that contain no usable anchor collect in member
		/// d.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.WorksheetDrawing ReadDrawingAnchors2(XmlReader a)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.WorksheetDrawing();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
            {
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;

				// Reset for every element, so an unrecognized child leaves anchor null and adds
				// nothing.
				Drawing.OOModels.DrawingAnchor anchor = null;
                switch (a.LocalName)
                {
                    case "twoCellAnchor":
						anchor = ReadTwoCellAnchor(a);
                        break;
                    case "oneCellAnchor":
						anchor = ReadOneCellAnchor(a);
                        break;
                    case "absoluteAnchor":
						anchor = ReadAbsoluteAnchor2(a);
                        break;
                    // Example: an AlternateContent whose Choice wraps a twoCellAnchor yields that
                    // anchor, with the whole AlternateContent attached as OOContent. A Choice with
                    // neither anchor kind sends the block to f.d unchanged.
                    case "AlternateContent":
                        var content = ReadAlternateContent(a);
						// The two-cell anchor in the Choice takes priority. The one-cell anchor is
						// used only when no two-cell anchor was parsed.
						anchor = content.a?.j;
						if (anchor == null)
							anchor = content.a?.k;
                        if (anchor != null)
                            anchor.OOContent = content;
                        else
                            f.d.Add(content);
                        break;
                }

				// The result of AnchorHelper.c is passed as the second argument to
				// ShouldKeepAnchor, so it decides whether the text check there applies.
				if (anchor != null)
				{
					var isChartAnchor = AnchorHelper.c(anchor);
					// A rejected anchor is dropped and the loop goes straight to the next Read,
					// skipping the depth check below.
					if (!ShouldKeepAnchor(anchor, isChartAnchor))
						continue;
					f.c.Add(anchor);
				}

				if (a.Depth <= level) break;
            }

			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Parses an XML string with a fresh reader and returns the last twoCellAnchor found in it,
		/// or null when none is present or the element is empty.
		/// </summary>
		private static GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor ParseTwoCellAnchorXml(string s)
		{
			GrapeCity.Documents.Excel.Drawing.OOModels.TwoCellAnchor f = null;

			using (var sr = new StringReader(s))
			using (var a = XmlReader.Create(sr))
			{
				// The parsed result is discarded. The call only advances the reader, and the loop
				// below continues from wherever it stops.
				ReadAlternateContent(a);

				if (a.IsEmptyElement)
					return null;

				int level = a.Depth;
				bool HasBeenRead = false;
                // HasBeenRead here marks that an element was seen. Only after that does a node at
                // the starting depth end the scan.
                while (a.Read())
                {
                    if (a.Depth <= level && HasBeenRead) break;
                    if (a.NodeType == XmlNodeType.Element)
                    {
                        HasBeenRead = true;
                        // Each match replaces f, so with several twoCellAnchor elements only the
                        // last is returned.
                        if (a.LocalName == "twoCellAnchor")
                            f = ReadTwoCellAnchor(a);
                    }
                }
			}

			return f;
		}

		/// <summary>
		/// Returns true when any item in the list reached through shape.v.a.d.e.b is a
		/// CameraToolExtension. Returns false when shape, v, a, e or b along that chain is null.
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

			// Stops at the first match, so only the presence of a CameraToolExtension matters, not
			// its position or how many there are.
			foreach (var o in supportedGeometries)
				if ((object)o is CameraToolExtension)
					return true;

			return false;
		}

		/// <summary>
		/// Decides whether ReadDrawingAnchors2 keeps an anchor. Two cases drop it. The first is
		/// text-less alternate content when bChartAnchor is false. The second is a graphic frame
		/// whose nested b member exists but has f, i and j all null. Every other anchor is kept.
		/// </summary>
		private static bool ShouldKeepAnchor(Drawing.OOModels.DrawingAnchor anchor, bool bChartAnchor)
        {
			// When bChartAnchor is true this test is skipped, so such an anchor survives even if
			// its alternate content has no text body or text field.
			if (!bChartAnchor
				&& anchor.w != null
				&& !HasTextBody(anchor.w)
				&& !HasTextField(anchor.w))
				return false;

			// Uses the DrawingAnchor member c, the one the anchor readers fill from graphicFrame.
			// Any null link before b means the anchor passes this test.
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
		/// Reads a DrawingML paragraph. Runs, line breaks, fields and a14 math are appended to
		/// member e in document order, so mixed content keeps its sequence. Paragraph and
		/// end-of-paragraph properties are stored separately.
		/// </summary>
		public static GrapeCity.Documents.Excel.Drawing.OOModels.ParagraphModel ReadParagraph(XmlReader a)
		{
			var f = new GrapeCity.Documents.Excel.Drawing.OOModels.ParagraphModel();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
            {
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;

				switch (a.LocalName)
				{
					case "pPr":
						f.d = ReadParagraphProperties(a);
						break;
					// Each reader result is cast to IParagraphItem. A result type that does not
					// implement it throws InvalidCastException at this point.
					case "r":
						f.e.Add((IParagraphItem)ReadTextRunText(a));
						break;
					case "br":
						f.e.Add((IParagraphItem)ReadTextLineBreak(a));
						break;
					case "fld":
						f.e.Add((IParagraphItem)ReadTextRun2(a));
						break;
					// The test is on the prefix text, not the namespace. An m element with any
					// other prefix is ignored, and the loop then descends into its children.
					case "m":
                        if (a.Prefix == "a14")
                            f.e.Add((IParagraphItem)ReadOfficeMathInline(a));
                        break;
					case "endParaRPr":
						// A later endParaRPr replaces an earlier one, so only the last is kept.
						f.EndParagraphRunProperties = ReadRunProperties2(a);
						break;
				}

				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}


		/// <summary>
		/// Reads an a14:m wrapper. Each oMathPara is added to member c and each oMath to member d,
		/// in document order.
		/// </summary>
		public static OfficeMathInline ReadOfficeMathInline(XmlReader a)
		{
			var f = new OfficeMathInline();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
			{
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;
				// Elements in other namespaces are skipped, but their children are still read. A
				// math element nested inside a foreign element is therefore still dispatched here.
				if (a.NamespaceURI != MathNamespace)
					continue;

				switch (a.LocalName)
				{
					case "oMathPara":
						f.c.Add(ReadOfficeMathParagraph(a));
						break;
					case "oMath":
						f.d.Add(ReadMathElementContainer(a));
						break;
				}

				if (a.Depth <= level) break;

			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads an oMathPara. Its properties element sets Type, and each oMath child is appended
		/// to Children.
		/// </summary>
		public static MathParagraph ReadOfficeMathParagraph(XmlReader a)
		{
			var f = new MathParagraph();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
			{
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;
				if (a.NamespaceURI != MathNamespace)
					continue;

				switch (a.LocalName)
				{
					// A repeated oMathParaPr replaces the earlier result.
					case "oMathParaPr":
						f.Type = ReadMathParagraphProperties(a);
						break;
					case "oMath":
						f.Children.Add(ReadMathElementContainer(a));
						break;
				}

				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Only a jc element in MathNamespace is read. Any other child leaves Properties untouched,
		/// so a properties element without jc returns a default MathRunSettings.
		/// </summary>
		public static MathRunSettings ReadMathParagraphProperties(XmlReader a)
		{
			var f = new MathRunSettings();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
			{
                HasBeenRead = false;

                if (a.Depth <= level) break;

                // Unlike the other math readers, this one uses a single combined test instead of
                // early continues, so no child type other than jc is ever dispatched.
                if (a.NodeType == XmlNodeType.Element
					&& a.NamespaceURI == MathNamespace
					&& a.LocalName == "jc")
				{
					f.Properties = ReadMathJustification(a);
				}
				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads the val attribute of a math jc element. There is no child loop, since the element
		/// carries its data only in attributes.
		/// </summary>
		public static Drawing.math.Gradient2 ReadMathJustification(XmlReader a)
		{
			var f = new Drawing.math.Gradient2();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			while (a.MoveToNextAttribute())
			{
				// Parsing ignores case, and an unrecognized value is skipped silently. For
				// example, val="CENTER" matches a Center member if MathJustification has one,
				// while a misspelled value leaves StartAlias at its default.
				if (a.LocalName == "val"
					&& Enum.TryParse(a.ReadContentAsString(), true, out MathJustification val))
					f.StartAlias = val;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads an oMath element, calling itself for nested oMath. Each recognized child is stored
		/// twice: in the list for its kind and in Objects. Example: children r, f, r give Patterns
		/// two items, DataLabels one, and Objects the three in order r, f, r.
		/// </summary>
		public static Drawing2 ReadMathElementContainer(XmlReader a)
		{
			var f = new Drawing2();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
			{
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;
				if (a.NamespaceURI != MathNamespace)
					continue;

				// Objects is the only list that keeps the relative order of children of different
				// kinds. The per-kind lists keep order only within their kind.
				switch (a.LocalName)
				{
					case "acc":
						var acc = ReadAccent(a);
						f.Bullets.Add(acc);
                        f.Objects.Add(acc);
						break;
					
					case "bar":
						var bar = ReadBar(a);
						f.Indents.Add(bar);
                        f.Objects.Add(bar);
						break;
					case "box":
						var box = ReadBox(a);
						f.Numberings.Add(box);
                        f.Objects.Add(box);
						break;
					case "borderBox":
						var borderBox = ReadBorderBox(a);
						f.Tabs.Add(borderBox);
                        f.Objects.Add(borderBox);
						break;
					case "d":
						var d = ReadDelimiter(a);
						f.PlotAreas.Add(d);
                        f.Objects.Add(d);
						break;
					case "eqArr":
						var eqArr = ReadEquationArray(a);
						f.SeriesCollections.Add(eqArr);
                        f.Objects.Add(eqArr);
						break;
					case "f":
						var f1 = ReadFraction(a);
						f.DataLabels.Add(f1);
                        f.Objects.Add(f1);
						break;
					case "func":
						var func = ReadFunction(a);
						f.Borders.Add(func);
                        f.Objects.Add(func);
						break;
					case "groupChr":
						var groupChr = ReadGroupCharacter(a);
						f.Trendlines.Add(groupChr);
                        f.Objects.Add(groupChr);
						break;
					case "limLow":
						var limLow = ReadLowerLimit(a);
						f.Shadows.Add(limLow);
                        f.Objects.Add(limLow);
						break;
					case "limUpp":
						var limUpp = ReadUpperLimit(a);
						f.Reflections.Add(limUpp);
                        f.Objects.Add(limUpp);
						break;
					case "m":
						var m = ReadMatrix(a);
						f.Paragraphs.Add(m);
                        f.Objects.Add(m);
						break;
					case "nary":
						var nary = ReadNary(a);
						f.Groups.Add(nary);
                        f.Objects.Add(nary);
						break;
					case "phant":
						var phant = ReadPhantom(a);
						f.Bevels.Add(phant);
                        f.Objects.Add(phant);
						break;
					case "rad":
						var rad = ReadRadical(a);
						f.Scenes.Add(rad);
                        f.Objects.Add(rad);
						break;
					case "sPre":
						var sPre = ReadPreSubSuperscript(a);
						f.Cameras.Add(sPre);
                        f.Objects.Add(sPre);
						break;
					case "sSub":
						var sSub = ReadSubScript(a);
						f.Lightings.Add(sSub);
                        f.Objects.Add(sSub);
						break;
					case "sSubSup":
						var sSubSup = ReadSubSuperscript(a);
						f.Materials.Add(sSubSup);
                        f.Objects.Add(sSubSup);
						break;
					case "sSup":
						var sSup = ReadSuperScript(a);
						f.Textures.Add(sSup);
                        f.Objects.Add(sSup);
						break;
					case "r":
						var r = ReadMathRun(a);
						f.Patterns.Add(r);
                        f.Objects.Add(r);
						break;
					case "oMathPara":
						var oMathPara = ReadOfficeMathParagraph(a);
						f.Sprites.Add(oMathPara);
                        f.Objects.Add(oMathPara);
						break;
					// Nested oMath recurses with the same reader. The inner call returns on the
					// inner element, whose depth is greater than level, so this loop continues
					// afterward.
					case "oMath":
						var oMath = ReadMathElementContainer(a);
						f.Drawings.Add(oMath);
                        f.Objects.Add(oMath);
						break;
				}

				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads a math element that has properties. Unlike the container reader, each kind has a
		/// single slot, so a second child of the same kind replaces the slot value while
		/// ObjectsAlias keeps both.
		/// </summary>
		public static Drawing.math.Shape2 ReadMathElementWithProperties(XmlReader a)
		{
			var f = new Drawing.math.Shape2();
			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
			{
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;
				if (a.NamespaceURI != MathNamespace)
					continue;

				// argPr and ctrlPr set properties only. They are never added to ObjectsAlias,
				// which holds just the content children.
				switch (a.LocalName)
				{
					case "argPr":
						f.PrimaryAlias = ReadMathArgumentProperties(a);
						break;
					case "acc":
						var acc = ReadAccent(a);
						f.BulletAlias = acc;
                        f.ObjectsAlias.Add(acc);
						break;
					case "bar":
						var bar = ReadBar(a);
						f.IndentAlias = bar;
                        f.ObjectsAlias.Add(bar);
						break;
					case "box":
						var box = ReadBox(a);
						f.NumberingAlias = box;
                        f.ObjectsAlias.Add(box);
						break;
					case "borderBox":
						var borderBox = ReadBorderBox(a);
						f.TabAlias = borderBox;
                        f.ObjectsAlias.Add(borderBox);
						break;
					case "d":
						var d = ReadDelimiter(a);
						f.PlotAreaAlias = d;
                        f.ObjectsAlias.Add(d);
						break;
					case "eqArr":
						var eqArr = ReadEquationArray(a);
						f.SeriesCollectionAlias = eqArr;
                        f.ObjectsAlias.Add(eqArr);
						break;
					case "f":
						var f1 = ReadFraction(a);
						f.DataLabelAlias = f1;
                        f.ObjectsAlias.Add(f1);
						break;
					case "func":
						var func = ReadFunction(a);
						f.BorderAlias = func;
                        f.ObjectsAlias.Add(func);
						break;
					case "groupChr":
						var groupChr = ReadGroupCharacter(a);
						f.TrendlineAlias = groupChr;
                        f.ObjectsAlias.Add(groupChr);
						break;
					case "limLow":
						var limLow = ReadLowerLimit(a);
						f.ShadowAlias = limLow;
                        f.ObjectsAlias.Add(limLow);
						break;
					case "limUpp":
						var limUpp = ReadUpperLimit(a);
						f.ReflectionAlias = limUpp;
                        f.ObjectsAlias.Add(limUpp);
						break;
					case "m":
						var m = ReadMatrix(a);
						f.ParagraphAlias = m;
                        f.ObjectsAlias.Add(m);
						break;
					case "nary":
						var nary = ReadNary(a);
						f.GroupAlias = nary;
                        f.ObjectsAlias.Add(nary);
						break;
					case "phant":
						var phant = ReadPhantom(a);
						f.BevelAlias = phant;
                        f.ObjectsAlias.Add(phant);
						break;
					case "rad":
						var rad = ReadRadical(a);
						f.SceneAlias = rad;
                        f.ObjectsAlias.Add(rad);
						break;
					case "sPre":
						var sPre = ReadPreSubSuperscript(a);
						f.CameraAlias = sPre;
                        f.ObjectsAlias.Add(sPre);
						break;
					case "sSub":
						var sSub = ReadSubScript(a);
						f.LightingAlias = sSub;
                        f.ObjectsAlias.Add(sSub);
						break;
					case "sSubSup":
						var sSubSup = ReadSubSuperscript(a);
						f.MaterialAlias = sSubSup;
                        f.ObjectsAlias.Add(sSubSup);
						break;
					case "sSup":
						var sSup = ReadSuperScript(a);
						f.TextureAlias = sSup;
                        f.ObjectsAlias.Add(sSup);
						break;
					case "r":
						var r = ReadMathRun(a);
						f.PatternAlias = r;
                        f.ObjectsAlias.Add(r);
						break;
					case "oMathPara":
						var oMathPara = ReadOfficeMathParagraph(a);
						f.SpriteAlias = oMathPara;
						f.ObjectsAlias.Add(oMathPara);
						break;
					case "oMath":
						var oMath = ReadMathElementContainer(a);
						f.DrawingAlias = oMath;
                        f.ObjectsAlias.Add(oMath);
						break;
					// The ctrlPr result is stored without being added to ObjectsAlias, and a later
					// ctrlPr replaces it.
					case "ctrlPr":
						f.FormatAlias = ReadRunElement(a);
						break;

				}

				if (a.Depth <= level) break;
			}
			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads argPr. Only the argSz child sets Rank, and other children are ignored.
		/// </summary>
		public static Placement2 ReadMathArgumentProperties(XmlReader a)
		{
			var f = new Placement2();

			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
			{
                HasBeenRead = false;

                if (a.Depth <= level) break;

                // This test checks no namespace, so an argSz element in any namespace is accepted.
                // When several are present the last one wins.
                if (a.NodeType == XmlNodeType.Element
					&& a.LocalName == "argSz")
					f.Rank = ReadClampedIntegerValue(a);

				if (a.Depth <= level) break;
			}

			a.MoveToElement();
			return f;
		}

		/// <summary>
		/// Reads a math run. A math t element sets Outline, and a later t replaces an earlier one.
		/// A non-math element other than a DrawingML rPr is skipped, and its children are still
		/// scanned.
		/// </summary>
		public static MathShapeInfo ReadMathRun(XmlReader a)
		{
			var f = new MathShapeInfo();
			if (a.IsEmptyElement && !a.HasAttributes)
				return f;

			if (a.IsEmptyElement)
				return f;

			int level = a.Depth;
			bool HasBeenRead = false;
            while (HasBeenRead || a.Read())
			{
                HasBeenRead = false;

                if (a.Depth <= level) break;

                if (a.NodeType != XmlNodeType.Element) continue;
				// rPr in the math namespace and rPr under DrawingPartWriter.ANamespaceUri are read by
				// different readers into different members.
				if (a.NamespaceURI == MathNamespace)
				{
					switch (a.LocalName)
					{
						case "rPr":
							f.Shape = ReadRunProperties(a);
							break;
						case "t":
							f.Outline = ReadTextElement(a);
							break;
					}
				}
				else if (a.NamespaceURI == DrawingPartWriter.ANamespaceUri && a.LocalName == "rPr")
					f.Fill = ReadRunProperties2(a);

				// A child reader that finished at or above this run's depth ends the loop, which
				// keeps the read from running into the next math element.
				if (a.Depth <= level) break;
			}

			a.MoveToElement();
			return f;
		}
	}

}
