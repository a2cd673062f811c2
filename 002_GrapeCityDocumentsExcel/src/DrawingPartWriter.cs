/*
 * Serializes in-memory drawing objects (shapes, connectors, pictures, graphic frames, groups and
 * slicers) as DrawingML XML through an XmlWriter. Nearly every method opens an element through
 * WriteStartElement with the caller's prefix, local name and namespace. It then writes optional
 * attributes from the model and hands each non-null child part to another writer in a fixed order
 * before closing the element. The cdr, xdr and a variants differ mainly in which prefix and
 * namespace they force onto the children. WriteGroupShape recurses into nested groups, and the
 * slicer writer emits a mostly literal markup-compatibility block that draws its shape id from the
 * DrawingContext.
 */
namespace GrapeCity.Documents.Excel;

using System;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Drawing;

internal partial class DrawingPartWriter
{
	/// <summary>
	/// Writes a shape whose children all use the cdr prefix and CdrNamespaceUri, whatever prefix
	/// the caller gave for the outer element. Children come out in the order non-visual, spPr,
	/// style, txBody. That order follows the schema sequence, so reordering the blocks would give
	/// an element that does not validate. Each child is skipped when its model field is null, so a
	/// shape with every field null becomes an empty element.
	/// </summary>
	public static void WriteCdrShape(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, ShapeBody shape, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		// A null macro or textlink omits the attribute entirely. An empty string still writes the
		// attribute with an empty value.
		if (shape.o != null)
		{
			writer.WriteAttributeString("macro", shape.o);
		}
		if (shape.p != null)
		{
			writer.WriteAttributeString("textlink", shape.p);
		}
		// The attribute is written only when q is false, so the value inside is always "0". When q
		// is true, nothing is written.
		if (!shape.q)
		{
			writer.WriteAttributeString("fLocksText", shape.q ? "1" : "0");
		}
		// The mirror case of the line above: fPublished appears only when r is true, and then
		// always as "1".
		if (shape.r)
		{
			writer.WriteAttributeString("fPublished", shape.r ? "1" : "0");
		}
		// The non-visual block goes through the cdr-specific writer so that its own cNvPr children
		// also carry the cdr prefix.
		if (shape.k != null)
		{
			WriteCdrShapeNonVisual(writer, "cdr", "nvSpPr", CdrNamespaceUri, shape.k, context);
		}
		if (shape.l != null)
		{
			WriteShapeProperties(writer, "cdr", "spPr", CdrNamespaceUri, shape.l, context, false);
		}
		if (shape.m != null)
		{
			WriteShapeStyle(writer, "cdr", "style", CdrNamespaceUri, shape.m);
		}
		if (shape.n != null)
		{
			WriteTextBody(writer, "cdr", "txBody", CdrNamespaceUri, shape.n, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Same attribute and child sequence as WriteCdrShape, but every child is written with the xdr
	/// prefix and SpreadsheetDrawingNamespace. A change to the attribute rules here usually needs
	/// the same change in the cdr twin.
	/// </summary>
	public static void WriteXdrShape(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, ShapeBody shape, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (shape.o != null)
		{
			writer.WriteAttributeString("macro", shape.o);
		}
		if (shape.p != null)
		{
			writer.WriteAttributeString("textlink", shape.p);
		}
		// As in the cdr version, fLocksText is emitted only as "0", and only when q is false.
		if (!shape.q)
		{
			writer.WriteAttributeString("fLocksText", shape.q ? "1" : "0");
		}
		if (shape.r)
		{
			writer.WriteAttributeString("fPublished", shape.r ? "1" : "0");
		}
		if (shape.k != null)
		{
			WriteXdrShapeNonVisual(writer, "xdr", "nvSpPr", SpreadsheetDrawingNamespace, shape.k, context);
		}
		if (shape.l != null)
		{
			WriteShapeProperties(writer, "xdr", "spPr", SpreadsheetDrawingNamespace, shape.l, context, false);
		}
		if (shape.m != null)
		{
			WriteShapeStyle(writer, "xdr", "style", SpreadsheetDrawingNamespace, shape.m);
		}
		if (shape.n != null)
		{
			WriteTextBody(writer, "xdr", "txBody", SpreadsheetDrawingNamespace, shape.n, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Writes the nvCxnSpPr wrapper with cNvPr first and cNvCxnSpPr second, both forced to the xdr
	/// prefix. The null argument passed to WriteNonVisualDrawingProperties is the same one every
	/// caller passes except WriteXdrPictureNonVisualLinked.
	/// </summary>
	public static void WriteXdrConnectorNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, ConnectorNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, "xdr", "cNvPr", SpreadsheetDrawingNamespace, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualConnectorProperties(writer, "xdr", "cNvCxnSpPr", SpreadsheetDrawingNamespace, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// The cdr twin of WriteXdrConnectorNonVisual: same two children in the same order, under
	/// CdrNamespaceUri.
	/// </summary>
	public static void WriteCdrConnectorNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, ConnectorNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, "cdr", "cNvPr", CdrNamespaceUri, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualConnectorProperties(writer, "cdr", "cNvCxnSpPr", CdrNamespaceUri, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// A connector has no text body or textlink, so unlike a shape it writes only macro and
	/// fPublished, then non-visual, spPr and style.
	/// </summary>
	public static void WriteXdrConnector(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, ConnectorData connector, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (connector.g != null)
		{
			writer.WriteAttributeString("macro", connector.g);
		}
		// fPublished is written only when true, which makes its value always "1".
		if (connector.i)
		{
			writer.WriteAttributeString("fPublished", connector.i ? "1" : "0");
		}
		// The nested call is the xdr-specific non-visual writer, so the whole connector subtree
		// stays in the xdr namespace.
		if (connector.a != null)
		{
			WriteXdrConnectorNonVisual(writer, "xdr", "nvCxnSpPr", SpreadsheetDrawingNamespace, connector.a, context);
		}
		if (connector.d != null)
		{
			WriteShapeProperties(writer, "xdr", "spPr", SpreadsheetDrawingNamespace, connector.d, context, false);
		}
		if (connector.f != null)
		{
			WriteShapeStyle(writer, "xdr", "style", SpreadsheetDrawingNamespace, connector.f);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Same layout as WriteXdrConnector, but all children use the cdr prefix and CdrNamespaceUri.
	/// </summary>
	public static void WriteCdrConnector(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, ConnectorData connector, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (connector.g != null)
		{
			writer.WriteAttributeString("macro", connector.g);
		}
		if (connector.i)
		{
			writer.WriteAttributeString("fPublished", connector.i ? "1" : "0");
		}
		if (connector.a != null)
		{
			WriteCdrConnectorNonVisual(writer, "cdr", "nvCxnSpPr", CdrNamespaceUri, connector.a, context);
		}
		if (connector.d != null)
		{
			WriteShapeProperties(writer, "cdr", "spPr", CdrNamespaceUri, connector.d, context, false);
		}
		if (connector.f != null)
		{
			WriteShapeStyle(writer, "cdr", "style", CdrNamespaceUri, connector.f);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Unlike the prefixed variants below, this writer passes the caller's prefix and namespace
	/// down to both children. Whatever namespace the parent uses therefore propagates to cNvPr and
	/// cNvPicPr.
	/// </summary>
	public static void WritePictureNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, PictureNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, prefix, "cNvPr", namespaceUri, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualPictureProperties(writer, prefix, "cNvPicPr", namespaceUri, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Both children are forced to the a prefix and ANamespaceUri, while the wrapper itself uses
	/// the caller's values.
	/// </summary>
	public static void WriteAPictureNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, PictureNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, "a", "cNvPr", ANamespaceUri, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualPictureProperties(writer, "a", "cNvPicPr", ANamespaceUri, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Forces both picture non-visual children into the cdr namespace.
	/// </summary>
	public static void WriteCdrPictureNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, PictureNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, "cdr", "cNvPr", CdrNamespaceUri, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualPictureProperties(writer, "cdr", "cNvPicPr", CdrNamespaceUri, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Forces both picture non-visual children into the xdr namespace and passes null as the extra
	/// argument to WriteNonVisualDrawingProperties.
	/// </summary>
	public static void WriteXdrPictureNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, PictureNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, "xdr", "cNvPr", SpreadsheetDrawingNamespace, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualPictureProperties(writer, "xdr", "cNvPicPr", SpreadsheetDrawingNamespace, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// The only variant that passes the PictureNonVisualData itself as the last argument to
	/// WriteNonVisualDrawingProperties. Every other caller in this class passes null there.
	/// </summary>
	public static void WriteXdrPictureNonVisualLinked(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, PictureNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			// The whole nonVisual object is passed along with its c field, so the callee can reach
			// data beyond cNvPr.
			WriteNonVisualDrawingProperties(writer, "xdr", "cNvPr", SpreadsheetDrawingNamespace, nonVisual.c, context, nonVisual);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualPictureProperties(writer, "xdr", "cNvPicPr", SpreadsheetDrawingNamespace, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Used for pictures inside groups. The wrapper, nvPicPr, blipFill and spPr all take the
	/// caller's prefix and namespace, while style is written with the a prefix.
	/// </summary>
	public static void WritePicture(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, Picture2 picture, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		// An empty or null macro is treated as absent, so no empty macro attribute is produced.
		// This differs from shapes and connectors, which check only for null.
		if (picture.i != "" && picture.i != null)
		{
			writer.WriteAttributeString("macro", picture.i);
		}
		if (picture.j)
		{
			writer.WriteAttributeString("fPublished", picture.j ? "1" : "0");
		}
		if (picture.a != null)
		{
			WritePictureNonVisual(writer, prefix, "nvPicPr", namespaceUri, picture.a, context);
		}
		if (picture.d != null)
		{
			WriteBlipFill(writer, prefix, "blipFill", namespaceUri, picture.d, context);
		}
		if (picture.f != null)
		{
			WriteShapeProperties(writer, prefix, "spPr", namespaceUri, picture.f, context, false);
		}
		if (picture.g != null)
		{
			// Style is written under ANamespaceUri, independent of the prefix used for the rest of
			// the picture.
			WriteShapeStyle(writer, "a", "style", ANamespaceUri, picture.g);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Every child of this picture is written with the cdr prefix and CdrNamespaceUri, including
	/// style.
	/// </summary>
	public static void WriteCdrPicture(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, Picture2 picture, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (picture.i != "" && picture.i != null)
		{
			writer.WriteAttributeString("macro", picture.i);
		}
		if (picture.j)
		{
			writer.WriteAttributeString("fPublished", picture.j ? "1" : "0");
		}
		if (picture.a != null)
		{
			WriteCdrPictureNonVisual(writer, "cdr", "nvPicPr", CdrNamespaceUri, picture.a, context);
		}
		if (picture.d != null)
		{
			WriteBlipFill(writer, "cdr", "blipFill", CdrNamespaceUri, picture.d, context);
		}
		if (picture.f != null)
		{
			WriteShapeProperties(writer, "cdr", "spPr", CdrNamespaceUri, picture.f, context, false);
		}
		if (picture.g != null)
		{
			WriteShapeStyle(writer, "cdr", "style", CdrNamespaceUri, picture.g);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Mixes namespaces: nvPicPr takes the xdr prefix, but its children, blipFill, spPr and style
	/// all use the a prefix and ANamespaceUri.
	/// </summary>
	public static void WriteXdrPicture(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, Picture2 picture, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (picture.i != "" && picture.i != null)
		{
			writer.WriteAttributeString("macro", picture.i);
		}
		if (picture.j)
		{
			writer.WriteAttributeString("fPublished", picture.j ? "1" : "0");
		}
		if (picture.a != null)
		{
			// WriteAPictureNonVisual receives the xdr prefix for the wrapper, but it writes cNvPr
			// and cNvPicPr under the a prefix itself.
			WriteAPictureNonVisual(writer, "xdr", "nvPicPr", SpreadsheetDrawingNamespace, picture.a, context);
		}
		if (picture.d != null)
		{
			// blipFill and spPr use the a prefix here, unlike WriteXdrPictureStyled, where both
			// use xdr.
			WriteBlipFill(writer, "a", "blipFill", ANamespaceUri, picture.d, context);
		}
		if (picture.f != null)
		{
			WriteShapeProperties(writer, "a", "spPr", ANamespaceUri, picture.f, context, false);
		}
		if (picture.g != null)
		{
			WriteShapeStyle(writer, "a", "style", ANamespaceUri, picture.g);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Writes nvPicPr, blipFill and spPr with the xdr prefix and style with the a prefix.
	/// </summary>
	public static void WriteXdrPictureStyled(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, Picture2 picture, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (picture.i != "" && picture.i != null)
		{
			writer.WriteAttributeString("macro", picture.i);
		}
		if (picture.j)
		{
			writer.WriteAttributeString("fPublished", picture.j ? "1" : "0");
		}
		if (picture.a != null)
		{
			WriteXdrPictureNonVisual(writer, "xdr", "nvPicPr", SpreadsheetDrawingNamespace, picture.a, context);
		}
		if (picture.d != null)
		{
			WriteBlipFill(writer, "xdr", "blipFill", SpreadsheetDrawingNamespace, picture.d, context);
		}
		if (picture.f != null)
		{
			WriteShapeProperties(writer, "xdr", "spPr", SpreadsheetDrawingNamespace, picture.f, context, false);
		}
		if (picture.g != null)
		{
			WriteShapeStyle(writer, "a", "style", ANamespaceUri, picture.g);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// The most complete xdr picture writer. It pre-scans the blip effects, uses the linked
	/// non-visual writer, and writes style in the xdr namespace.
	/// </summary>
	public static void WriteXdrPictureWithEffects(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, Picture2 picture, DrawingContext context)
	{
		// Computed before any output, because the answer is needed only later, when spPr is
		// written.
		bool hasBlipExtension = false;
		if (picture.d != null && picture.d.a != null && picture.d.a.ao != null)
		{
			// The scan stops at the first BlipExtension in picture.d.a.ao.b. For example, a list
			// holding one plain effect and then a BlipExtension sets the flag on the second item.
			// Any null link in the d.a.ao chain leaves it false.
			foreach (BlipEffectBase item in picture.d.a.ao.b)
			{
				if (item is BlipExtension)
				{
					hasBlipExtension = true;
					break;
				}
			}
		}
		// The start element is opened only after the scan, so the scan itself never writes
		// anything.
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (picture.i != "" && picture.i != null)
		{
			writer.WriteAttributeString("macro", picture.i);
		}
		if (picture.j)
		{
			writer.WriteAttributeString("fPublished", picture.j ? "1" : "0");
		}
		if (picture.a != null)
		{
			WriteXdrPictureNonVisualLinked(writer, "xdr", "nvPicPr", SpreadsheetDrawingNamespace, picture.a, context);
		}
		if (picture.d != null)
		{
			WriteBlipFill(writer, "xdr", "blipFill", SpreadsheetDrawingNamespace, picture.d, context);
		}
		if (picture.f != null)
		{
			// This is the one call in the class that can pass true as the last argument of
			// WriteShapeProperties. Every other call passes false.
			WriteShapeProperties(writer, "xdr", "spPr", SpreadsheetDrawingNamespace, picture.f, context, hasBlipExtension);
		}
		if (picture.g != null)
		{
			WriteShapeStyle(writer, "xdr", "style", SpreadsheetDrawingNamespace, picture.g);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Writes nvGraphicFramePr content under xdr: cNvPr first, then cNvGraphicFramePr.
	/// </summary>
	public static void WriteXdrGraphicFrameNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, GraphicFrameNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, "xdr", "cNvPr", SpreadsheetDrawingNamespace, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualGraphicFrameProperties(writer, "xdr", "cNvGraphicFramePr", SpreadsheetDrawingNamespace, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// The cdr twin of WriteXdrGraphicFrameNonVisual, with the same two children in the same order.
	/// </summary>
	public static void WriteCdrGraphicFrameNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, GraphicFrameNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, "cdr", "cNvPr", CdrNamespaceUri, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualGraphicFrameProperties(writer, "cdr", "cNvGraphicFramePr", CdrNamespaceUri, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Child order is non-visual, xfrm, graphic. The graphic always uses the a prefix regardless of
	/// the frame's own prefix.
	/// </summary>
	public static void WriteXdrGraphicFrame(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, GraphicFrame frame, DrawingContext context, bool omitNamespace = false)
	{
		// When omitNamespace is true, the helper gets a null namespace instead of namespaceUri.
		// The same flag is forwarded to WriteGraphic so the graphic subtree is handled
		// consistently.
		if (omitNamespace)
		{
			WriteStartElement(writer, prefix, localName, null);
		}
		else
		{
			WriteStartElement(writer, prefix, localName, namespaceUri);
		}
		if (frame.d != null)
		{
			writer.WriteAttributeString("macro", frame.d);
		}
		if (frame.f)
		{
			writer.WriteAttributeString("fPublished", frame.f ? "1" : "0");
		}
		if (frame.a != null)
		{
			WriteXdrGraphicFrameNonVisual(writer, "xdr", "nvGraphicFramePr", SpreadsheetDrawingNamespace, frame.a, context);
		}
		if (frame.b != null)
		{
			WriteTransform(writer, "xdr", "xfrm", SpreadsheetDrawingNamespace, frame.b);
		}
		if (frame.c != null)
		{
			// Only this writer forwards omitNamespace to WriteGraphic; the cdr variant always
			// passes false.
			WriteGraphic(writer, "a", "graphic", ANamespaceUri, frame.c, omitNamespace);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Same layout as WriteXdrGraphicFrame, minus the omitNamespace option, with the non-visual
	/// part and xfrm under the cdr prefix.
	/// </summary>
	public static void WriteCdrGraphicFrame(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, GraphicFrame frame, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (frame.d != null)
		{
			writer.WriteAttributeString("macro", frame.d);
		}
		if (frame.f)
		{
			writer.WriteAttributeString("fPublished", frame.f ? "1" : "0");
		}
		if (frame.a != null)
		{
			WriteCdrGraphicFrameNonVisual(writer, "cdr", "nvGraphicFramePr", CdrNamespaceUri, frame.a, context);
		}
		if (frame.b != null)
		{
			WriteTransform(writer, "cdr", "xfrm", CdrNamespaceUri, frame.b);
		}
		if (frame.c != null)
		{
			WriteGraphic(writer, "a", "graphic", ANamespaceUri, frame.c, false);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Both children inherit the caller's prefix and namespace, so a group's non-visual part
	/// matches the group element itself.
	/// </summary>
	public static void WriteGroupNonVisual(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, GroupNonVisualData nonVisual, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (nonVisual.c != null)
		{
			WriteNonVisualDrawingProperties(writer, prefix, "cNvPr", namespaceUri, nonVisual.c, context, null);
		}
		if (nonVisual.d != null)
		{
			WriteNonVisualGroupProperties(writer, prefix, "cNvGrpSpPr", namespaceUri, nonVisual.d, context);
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Writes a group element, its non-visual part and grpSpPr, then every child in list order.
	/// Nested groups recurse into this same method with the same prefix and namespace.
	/// </summary>
	public static void WriteGroupShape(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, GroupContainer group, DrawingContext context)
	{
		WriteStartElement(writer, prefix, localName, namespaceUri);
		if (group.a != null)
		{
			WriteGroupNonVisual(writer, prefix, "nvGrpSpPr", namespaceUri, group.a, context);
		}
		if (group.b != null)
		{
			WriteGroupShapeProperties(writer, prefix, "grpSpPr", namespaceUri, group.b, context);
		}
		// group.c is dereferenced without a null check, so it must be non-null even for an empty
		// group. An empty list produces a group with no child shapes.
		if (group.c.Count > 0)
		{
			// Dispatch goes by runtime type, and the first matching branch wins. Shapes become sp,
			// groups grpSp, frames graphicFrame, connectors cxnSp and pictures pic, all under the
			// group's prefix.
			foreach (IDrawingObjectData item in group.c)
			{
				if (item is ShapeBody)
				{
					WriteGroupedShape(writer, prefix, "sp", namespaceUri, item as ShapeBody, context, false);
					continue;
				}
				if (item is GroupContainer)
				{
					WriteGroupShape(writer, prefix, "grpSp", namespaceUri, item as GroupContainer, context);
					continue;
				}
				if (item is GraphicFrame)
				{
					WriteXdrGraphicFrame(writer, prefix, "graphicFrame", namespaceUri, item as GraphicFrame, context);
					continue;
				}
				if (item is ConnectorData)
				{
					WriteXdrConnector(writer, prefix, "cxnSp", namespaceUri, item as ConnectorData, context);
					continue;
				}
				if (item is Picture2)
				{
					WritePicture(writer, prefix, "pic", namespaceUri, item as Picture2, context);
					continue;
				}
				// Alternate content always goes to the mc prefix and MarkupCompatibilityNamespace,
				// whatever prefix the group uses.
				if (item is AlternateContentShape)
				{
					WriteAlternateContent(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, item as AlternateContentShape, context, false);
					continue;
				}
				// Any other item type aborts the write with NotSupportedException. The elements
				// already opened stay unclosed on the writer.
				throw new NotSupportedException();
			}
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Writes a slicer as mc:AlternateContent. The Choice part holds an xdr:graphicFrame that
	/// references the slicer by name, and the Fallback part holds a fixed rectangle shape whose
	/// text is chosen by slicer.d.
	/// </summary>
	private static void WriteSlicerAlternateContent(System.Xml.XmlWriter writer, string prefix, string localName, string namespaceUri, AlternateChartFrame slicer, DrawingContext context)
	{
		// When c is false the method returns before writing anything, so callers get no element at
		// all for this slicer.
		if (!slicer.c)
		{
			return;
		}
		// Declares the mc namespace on AlternateContent, so the Choice and Fallback elements
		// written later with a null namespace resolve the mc prefix from this scope.
		writer.WriteStartElement("mc", "AlternateContent", "http://schemas.openxmlformats.org/markup-compatibility/2006");
		string fallbackText = string.Empty;
		// d selects the variant. False gives a Choice that requires a14 and the first fallback
		// text, and true gives one that requires sle15 and the second text. Each branch declares
		// its own prefix on Choice before Requires names it.
		if (!slicer.d)
		{
			writer.WriteStartElement("mc", "Choice", "http://schemas.openxmlformats.org/markup-compatibility/2006");
			writer.WriteAttributeString("xmlns", "a14", null, "http://schemas.microsoft.com/office/drawing/2010/main");
			writer.WriteAttributeString("Requires", "a14");
			fallbackText = "This shape represents a slicer. Slicers are supported in Excel 2010 or later. If the shape was modified in an earlier version of Excel, or if the workbook was saved in Excel 2003 or earlier, the slicer cannot be used.";
		}
		else
		{
			writer.WriteStartElement("mc", "Choice", "http://schemas.openxmlformats.org/markup-compatibility/2006");
			writer.WriteAttributeString("xmlns", "sle15", null, "http://schemas.microsoft.com/office/drawing/2012/slicer");
			writer.WriteAttributeString("Requires", "sle15");
			fallbackText = "This shape represents a table slicer. Table slicers are supported in Excel 2013 or later. If the shape was modified in an earlier version of Excel, or if the workbook was saved in Excel 2007 or earlier, the slicer can't be used.";
		}
		// The id is taken from context.o.NextId with context.j.c before any frame content is
		// written, and it is written as the cNvPr id. The Fallback shape does not use it and
		// writes "0" instead.
		int shapeId = context.o.NextId(context.j.c);
		// Elements from here on pass a null namespace, so the XmlWriter resolves the xdr, a and
		// sle prefixes from declarations already in scope on enclosing elements.
		writer.WriteStartElement("xdr", "graphicFrame", null);
		writer.WriteAttributeString("macro", "");
		writer.WriteStartElement("xdr", "nvGraphicFramePr", null);
		writer.WriteStartElement("xdr", "cNvPr", null);
		writer.WriteAttributeString("id", shapeId.ToString());
		writer.WriteAttributeString("name", slicer.a);
		// Guards the deep chain a.f.a.c once, so the hidden, descr, title and extLst checks below
		// can share it. hidden is written only as "1", and descr and title only when non-empty.
		bool hasNonVisualProps = slicer != null && ((AlternateContentShape)slicer).a != null && ((AlternateContentShape)slicer).a.f != null && ((AlternateContentShape)slicer).a.f.a != null && ((AlternateContentShape)slicer).a.f.a.c != null;
		if (hasNonVisualProps && ((AlternateContentShape)slicer).a.f.a.c.q)
		{
			writer.WriteAttributeString("hidden", "1");
		}
		if (hasNonVisualProps && !string.IsNullOrEmpty(((AlternateContentShape)slicer).a.f.a.c.p))
		{
			writer.WriteAttributeString("descr", ((AlternateContentShape)slicer).a.f.a.c.p);
		}
		if (hasNonVisualProps && !string.IsNullOrEmpty(((AlternateContentShape)slicer).a.f.a.c.o))
		{
			writer.WriteAttributeString("title", ((AlternateContentShape)slicer).a.f.a.c.o);
		}
		if (hasNonVisualProps && ((AlternateContentShape)slicer).a.f.a.c.l != null)
		{
			WriteExtensionList(writer, "a", "extLst", ANamespaceUri, ((AlternateContentShape)slicer).a.f.a.c.l, context);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("xdr", "cNvGraphicFramePr", null);
		// The graphicFrameLocks element is written only when at least one of noMove or noResize is
		// set. With both false, cNvGraphicFramePr stays empty.
		if (slicer != null && ((AlternateContentShape)slicer).a != null && ((AlternateContentShape)slicer).a.f != null && ((AlternateContentShape)slicer).a.f.a != null && ((AlternateContentShape)slicer).a.f.a.d != null && ((AlternateContentShape)slicer).a.f.a.d.c != null && (((AlternateContentShape)slicer).a.f.a.d.c.m || ((AlternateContentShape)slicer).a.f.a.d.c.n))
		{
			writer.WriteStartElement("a", "graphicFrameLocks", null);
			if (((AlternateContentShape)slicer).a.f.a.d.c.m)
			{
				writer.WriteAttributeString("noMove", "1");
			}
			if (((AlternateContentShape)slicer).a.f.a.d.c.n)
			{
				writer.WriteAttributeString("noResize", "1");
			}
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		// Closes nvGraphicFramePr. The two preceding closes ended graphicFrameLocks or
		// cNvGraphicFramePr and cNvPr in turn.
		writer.WriteEndElement();
		// The offset and extent come from slicer.e and slicer.f. Either is omitted when null,
		// which can leave xfrm empty.
		writer.WriteStartElement("xdr", "xfrm", null);
		if (slicer.e != null)
		{
			WriteOffset(writer, "a", "off", ANamespaceUri, slicer.e);
		}
		if (slicer.f != null)
		{
			WriteExtent(writer, "a", "ext", ANamespaceUri, slicer.f);
		}
		writer.WriteEndElement();
		// The graphicData uri and the sle:slicer element carry the slicer name from slicer.b,
		// which is separate from the shape name in slicer.a written on cNvPr.
		writer.WriteStartElement("a", "graphic", null);
		writer.WriteStartElement("a", "graphicData", null);
		writer.WriteAttributeString("uri", "http://schemas.microsoft.com/office/drawing/2010/slicer");
		writer.WriteStartElement("sle", "slicer", "http://schemas.microsoft.com/office/drawing/2010/slicer");
		writer.WriteAttributeString("name", slicer.b);
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteEndElement();
		// The five closes end sle:slicer, graphicData, graphic, graphicFrame and Choice, in that
		// order. A miscount here would put the Fallback inside the Choice.
		writer.WriteEndElement();
		// The Fallback is a fixed shape with id "0", an empty name and text editing locked. None
		// of its geometry or styling is read from the slicer.
		writer.WriteStartElement("mc", "Fallback", null);
		writer.WriteStartElement("xdr", "sp", null);
		writer.WriteAttributeString("macro", "");
		writer.WriteAttributeString("textlink", "");
		writer.WriteStartElement("xdr", "nvSpPr", null);
		writer.WriteStartElement("xdr", "cNvPr", null);
		// A literal id of "0" is used here rather than a value from NextId.
		writer.WriteAttributeString("id", "0");
		writer.WriteAttributeString("name", "");
		writer.WriteEndElement();
		writer.WriteStartElement("xdr", "cNvSpPr", null);
		writer.WriteStartElement("a", "spLocks", null);
		writer.WriteAttributeString("noTextEdit", "1");
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteStartElement("xdr", "spPr", null);
		// The offset and extent below are literal values, independent of slicer.e and slicer.f, so
		// the fallback box does not follow the slicer's own xfrm.
		writer.WriteStartElement("a", "xfrm", null);
		writer.WriteStartElement("a", "off", null);
		writer.WriteAttributeString("x", "5076825");
		writer.WriteAttributeString("y", "2162175");
		writer.WriteEndElement();
		writer.WriteStartElement("a", "ext", null);
		writer.WriteAttributeString("cx", "1828800");
		writer.WriteAttributeString("cy", "2524125");
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteStartElement("a", "prstGeom", null);
		writer.WriteAttributeString("prst", "rect");
		writer.WriteStartElement("a", "avLst", null);
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteStartElement("a", "solidFill", null);
		writer.WriteStartElement("a", "prstClr", null);
		writer.WriteAttributeString("val", "white");
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteStartElement("a", "ln", null);
		writer.WriteAttributeString("w", "1");
		writer.WriteStartElement("a", "solidFill", null);
		writer.WriteStartElement("a", "prstClr", null);
		writer.WriteAttributeString("val", "green");
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteStartElement("xdr", "txBody", null);
		writer.WriteStartElement("a", "bodyPr", null);
		writer.WriteAttributeString("vertOverflow", "clip");
		writer.WriteAttributeString("horzOverflow", "clip");
		writer.WriteEndElement();
		writer.WriteStartElement("a", "lstStyle", null);
		writer.WriteEndElement();
		// A single paragraph with a single run carries the whole fallback text, with the run
		// properties set to lang en-US and sz 1100.
		writer.WriteStartElement("a", "p", null);
		writer.WriteStartElement("a", "r", null);
		writer.WriteStartElement("a", "rPr", null);
		writer.WriteAttributeString("lang", "en-US");
		writer.WriteAttributeString("sz", "1100");
		writer.WriteEndElement();
		writer.WriteStartElement("a", "t", null);
		// WriteString escapes the text, so any markup characters in the chosen fallback text
		// cannot break the XML.
		writer.WriteString(fallbackText);
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.WriteEndElement();
		// The closes run txBody, sp, Fallback and AlternateContent across these lines. The final
		// one balances the start element written at the top of the method.
		writer.WriteEndElement();
		writer.WriteEndElement();
		// Closes mc:AlternateContent. The method returns with the writer at the same depth it had
		// on entry.
		writer.WriteEndElement();
	}
}
