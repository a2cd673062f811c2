/*
 * Serializes the workbook's RichValueMetadata, taken from document.Renderer, into the
 * xl/metadata.xml package part. WriteMetadataPart opens the part, writes the root metadata element
 * with the xlrd and xda prefix declarations, and hands the writer to WriteMetadataContent. That
 * method writes each section only when its source collection is set, and most only when it is also
 * non-empty. The remaining methods each write one element type and call one another for nested
 * records, such as metadata records holding namespace or style records that in turn hold index
 * records. Most optional attributes are omitted when their value is zero, null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
	internal class MetadataXmlWriter
	{
		internal const string MetadataPartPath = "xl/metadata.xml";

		internal static void WriteMetadataPart(IPackage package, SpreadsheetDocument document)
		{
			RichValueMetadata metadata = document.Renderer;
			// No part is created when there is no metadata or it has no metadata types, so
			// metadata.xml is left out of the package entirely.
			if (metadata != null && metadata.Parts.Count != 0)
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				// The parameterless UTF8Encoding constructor emits no byte order mark, so the part
				// starts directly with the XML declaration.
				settings.Encoding = new System.Text.UTF8Encoding();
				using (Stream s = package.OpenEntry(MetadataPartPath).Open())
				using (XmlWriter xmlWriter = XmlWriter.Create(s, settings))
				{
					// Passing true writes standalone="yes" in the declaration; WriteEndDocument
					// later closes the root and any element still open.
					xmlWriter.WriteStartDocument(true);
					xmlWriter.WriteStartElement("metadata", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
					// The xlrd and xda prefixes must be declared on the root because the future
					// metadata writers start elements with a prefix and a null namespace, which
					// XmlWriter resolves from the prefixes in scope.
					xmlWriter.WriteAttributeString("xmlns", "xlrd", null, "http://schemas.microsoft.com/office/spreadsheetml/2017/richdata");
					xmlWriter.WriteAttributeString("xmlns", "xda", null, "http://schemas.microsoft.com/office/spreadsheetml/2017/dynamicarray");
					WriteMetadataContent(metadata, xmlWriter);
					xmlWriter.WriteEndDocument();
				}
			}
		}

		/// <summary>
		/// Child elements are emitted in a fixed order: metadataTypes, metadataStrings,
		/// mdxMetadata, futureMetadata, cellMetadata, valueMetadata. Keep this order when adding
		/// sections.
		/// </summary>
		internal static void WriteMetadataContent(RichValueMetadata metadata, XmlWriter writer)
		{
			if (metadata.Parts != null && metadata.Parts.Count > 0)
			{
				writer.WriteStartElement("metadataTypes");
				writer.WriteAttributeString("count", metadata.Parts.Count.ToString());
				foreach (MetadataType item in metadata.Parts)
				{
					WriteMetadataType(item, writer);
				}
				writer.WriteEndElement();
			}
			if (metadata.Styles != null && metadata.Styles.Items.Count > 0)
			{
				writer.WriteStartElement("metadataStrings");
				writer.WriteAttributeString("count", metadata.Styles.Items.Count.ToString());
				foreach (GrapeCity.Documents.Excel.Core.Style.SharedStringItem item3 in metadata.Styles.Items)
				{
					WriteSharedStringRecord(writer, "", "s", "", item3);
				}
				writer.WriteEndElement();
			}
			// mdxMetadata is written whenever Groups is set, even with no items, unlike the
			// count-checked sections around it.
			if (metadata.Groups != null)
			{
				WriteMdxMetadata(writer, "", "mdxMetadata", "", metadata.Groups);
			}
			if (metadata.Entries != null)
			{
				foreach (ContentPart item2 in metadata.Entries)
				{
					// Raw XML is checked before the types, so an entry with PartValue set is
					// written verbatim whatever its type; an entry that matches neither type
					// writes nothing.
					if (item2.PartValue != null)
					{
						WriteRawMetadata(item2, writer);
					}
					else if (item2 is DynamicArrayMetadata futureMetadata)
					{
						WriteDynamicArrayFutureMetadata(futureMetadata, writer);
					}
					else if (item2 is RichValueMetadata2 richValueMetadata)
					{
						WriteRichValueFutureMetadata(richValueMetadata, writer);
					}
				}
			}
			if (metadata.Links != null && metadata.Links.Count > 0)
			{
				writer.WriteStartElement("cellMetadata");
				writer.WriteAttributeString("count", metadata.Links.Count.ToString());
				WriteRecordCells(metadata.Links, writer);
				writer.WriteEndElement();
			}
			if (metadata.PendingLinks != null && metadata.PendingLinks.Count > 0)
			{
				writer.WriteStartElement("valueMetadata");
				writer.WriteAttributeString("count", metadata.PendingLinks.Count.ToString());
				WriteRecordCells(metadata.PendingLinks, writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// The count attribute comes from group.Id, not from the item count, and is omitted when it
		/// is 0; null items are skipped without affecting it.
		/// </summary>
		public static void WriteMdxMetadata(XmlWriter writer, string prefix, string localName, string ns, ElementGroup group)
		{
			writer.WriteStartElement(localName);
			if (group.Id != 0)
			{
				writer.WriteAttributeString("count", group.Id.ToString());
			}
			for (int index = 0; index < group.Items.Count; index++)
			{
				if (group.Items[index] != null)
				{
					WriteMetadataRecord(writer, "", "mdx", "", group.Items[index]);
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// n and f are always written. The first non-null of Kind, Layout, Key and Index then
		/// decides the single child element, and any later one is ignored.
		/// </summary>
		public static void WriteMetadataRecord(XmlWriter writer, string prefix, string localName, string ns, RichValueEntry entry)
		{
			writer.WriteStartElement(localName);
			writer.WriteAttributeString("n", entry.Flags.ToString());
			writer.WriteAttributeString("f", entry.Payload.ToString());
			if (entry.Kind != null)
			{
				WriteCellStyleRecord(writer, "", "t", "", entry.Kind);
			}
			else if (entry.Layout != null)
			{
				WriteMetadataNamespaceRecord(writer, "", "ms", "", entry.Layout);
			}
			else if (entry.Key != null)
			{
				WritePropertyRecord(writer, "", "p", "", entry.Key);
			}
			else if (entry.Index != null)
			{
				WritePropertyWithPartRecord(writer, "", "k", "", entry.Index);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// ns comes from block.StartRow, c and o are omitted when zero, and each non-null cell
		/// becomes an n child.
		/// </summary>
		public static void WriteMetadataNamespaceRecord(XmlWriter writer, string prefix, string localName, string ns, RowBlock block)
		{
			writer.WriteStartElement(localName);
			writer.WriteAttributeString("ns", block.StartRow.ToString());
			if (block.RowCount != 0)
			{
				writer.WriteAttributeString("c", block.RowCount.ToString());
			}
			if (block.Owner != 0)
			{
				writer.WriteAttributeString("o", block.Owner.ToString());
			}
			for (int index = 0; index < block.Cells.Count; index++)
			{
				if (block.Cells[index] != null)
				{
					WriteIndexRecord(writer, "", "n", "", block.Cells[index]);
				}
			}
			writer.WriteEndElement();
		}

		public static void WritePropertyRecord(XmlWriter writer, string prefix, string localName, string ns, RichValueKey key)
		{
			writer.WriteStartElement(localName);
			writer.WriteAttributeString("n", key.First.ToString());
			writer.WriteAttributeString("np", key.Second.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Same as WritePropertyRecord, with a p attribute added from reference.Data.
		/// </summary>
		public static void WritePropertyWithPartRecord(XmlWriter writer, string prefix, string localName, string ns, RichValueRef reference)
		{
			writer.WriteStartElement(localName);
			writer.WriteAttributeString("n", reference.FirstIndex.ToString());
			writer.WriteAttributeString("np", reference.SecondIndex.ToString());
			writer.WriteAttributeString("p", reference.Data.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// c is omitted at 0, and si and fi at 0 or below. The byte arrays are decoded as UTF-8
		/// text for bc and fc.
		/// </summary>
		public static void WriteCellStyleRecord(XmlWriter writer, string prefix, string localName, string ns, MetadataRecord record)
		{
			writer.WriteStartElement(localName);
			if (record.Index != 0)
			{
				writer.WriteAttributeString("c", record.Index.ToString());
			}
			if (record.Name != null)
			{
				writer.WriteAttributeString("ct", record.Name.ToString());
			}
			if (record.Width > 0)
			{
				writer.WriteAttributeString("si", record.Width.ToString());
			}
			if (record.Height > 0)
			{
				writer.WriteAttributeString("fi", record.Height.ToString());
			}
			if (record.Data != null)
			{
				writer.WriteAttributeString("bc", System.Text.Encoding.UTF8.GetString(record.Data, 0, record.Data.Length));
			}
			if (record.Checksum != null)
			{
				writer.WriteAttributeString("fc", System.Text.Encoding.UTF8.GetString(record.Checksum, 0, record.Checksum.Length));
			}
			// Flags are written only when set, so their value is always "1"; a cleared flag is
			// omitted rather than written as "0".
			if (record.IsHidden)
			{
				writer.WriteAttributeString("i", record.IsHidden ? "1" : "0");
			}
			if (record.IsLocked)
			{
				writer.WriteAttributeString("u", record.IsLocked ? "1" : "0");
			}
			if (record.IsVisible)
			{
				writer.WriteAttributeString("st", record.IsVisible ? "1" : "0");
			}
			if (record.IsDirty)
			{
				writer.WriteAttributeString("b", record.IsDirty ? "1" : "0");
			}
			// Null children are skipped; the rest become n elements through WriteIndexRecord.
			for (int index = 0; index < record.Children.Count; index++)
			{
				if (record.Children[index] != null)
				{
					WriteIndexRecord(writer, "", "n", "", record.Children[index]);
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// x is always written; s appears only for absolute references and then always holds 1.
		/// </summary>
		public static void WriteIndexRecord(XmlWriter writer, string prefix, string localName, string ns, IndexRecordRef cellRef)
		{
			writer.WriteStartElement(localName);
			writer.WriteAttributeString("x", cellRef.Column.ToString());
			if (cellRef.IsAbsolute)
			{
				writer.WriteAttributeString("s", cellRef.IsAbsolute ? "1" : "0");
			}
			writer.WriteEndElement();
		}

		public static void WriteSharedStringRecord(XmlWriter writer, string prefix, string localName, string ns, GrapeCity.Documents.Excel.Core.Style.SharedStringItem item)
		{
			// An s element is written even when Value is null, so the number of s elements matches
			// the count attribute taken from Items.Count.
			writer.WriteStartElement(localName);
			if (item.Value != null)
			{
				writer.WriteAttributeString("v", item.Value);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// name and minSupportedVersion are always present; each flag below adds its attribute as
		/// "1" when set and nothing when clear.
		/// </summary>
		internal static void WriteMetadataType(MetadataType type, XmlWriter writer)
		{
			writer.WriteStartElement("metadataType");
			writer.WriteAttributeString("name", type.FormatCode);
			writer.WriteAttributeString("minSupportedVersion", type.FontId.ToString());
			if (type.IsBold)
			{
				writer.WriteAttributeString("copy", "1");
			}
			if (type.IsItalic)
			{
				writer.WriteAttributeString("pasteAll", "1");
			}
			if (type.IsUnderline)
			{
				writer.WriteAttributeString("pasteValues", "1");
			}
			if (type.IsStrikethrough)
			{
				writer.WriteAttributeString("merge", "1");
			}
			if (type.IsWrapped)
			{
				writer.WriteAttributeString("splitFirst", "1");
			}
			if (type.IsShrunk)
			{
				writer.WriteAttributeString("rowColShift", "1");
			}
			if (type.IsLocked)
			{
				writer.WriteAttributeString("clearFormats", "1");
			}
			if (type.IsHiddenFormula)
			{
				writer.WriteAttributeString("clearComments", "1");
			}
			if (type.HasBorder)
			{
				writer.WriteAttributeString("assign", "1");
			}
			if (type.HasFill)
			{
				writer.WriteAttributeString("coerce", "1");
			}
			if (type.HasAlignment)
			{
				writer.WriteAttributeString("cellMeta", "1");
			}
			writer.WriteEndElement();
		}

		internal static void WriteDynamicArrayFutureMetadata(DynamicArrayMetadata metadata, XmlWriter writer)
		{
			writer.WriteStartElement("futureMetadata");
			writer.WriteAttributeString("name", metadata.PartName);
			writer.WriteAttributeString("count", metadata.Entries.Count.ToString());
			// Each entry gets its own bk (the count is the number of bk elements, which cell
			// metadata records index), holding an extLst with one ext.
			foreach (FlagPair2 flags in metadata.Entries)
			{
				writer.WriteStartElement("bk");
				writer.WriteStartElement("extLst");
				writer.WriteStartElement("ext");
				writer.WriteAttributeString("uri", "{bdbb8cdc-fa1e-496e-a857-3c3f30c029c3}");
				// The xda prefix with a null namespace resolves to the declaration on the root
				// element; if no declaration is in scope, XmlWriter throws.
				writer.WriteStartElement("xda", "dynamicArrayProperties", null);
				writer.WriteAttributeString("fDynamic", (flags.First ? "1" : "0"));
				writer.WriteAttributeString("fCollapsed", (flags.Second ? "1" : "0"));
				// The four end calls close dynamicArrayProperties, ext, extLst and bk, in that
				// order.
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		internal static void WriteRichValueFutureMetadata(RichValueMetadata2 metadata, XmlWriter writer)
		{
			writer.WriteStartElement("futureMetadata");
			writer.WriteAttributeString("name", metadata.PartName);
			writer.WriteAttributeString("count", metadata.Entries.Count.ToString());
			// As with dynamic arrays, every rich value entry gets its own bk, holding an rvb
			// element with its index.
			foreach (IndexEntry entry in metadata.Entries)
			{
				writer.WriteStartElement("bk");
				writer.WriteStartElement("extLst");
				writer.WriteStartElement("ext");
				writer.WriteAttributeString("uri", "{3e2802c4-a4d2-4d8b-9148-e3be6c30e623}");
				// Like xda above, the xlrd prefix must already be declared in scope for this call
				// to succeed.
				writer.WriteStartElement("xlrd", "rvb", null);
				writer.WriteAttributeString("i", entry.Value.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		internal static void WriteRawMetadata(ContentPart part, XmlWriter writer)
		{
			// WriteRaw writes the string without escaping or checking it, so PartValue must
			// already be a complete, well-formed XML fragment for this position.
			writer.WriteRaw(part.PartValue);
		}

		/// <summary>
		/// Writes only the bk children. Callers open the container element and set its count from
		/// ranges.Count, which matches the one bk written per item.
		/// </summary>
		internal static void WriteRecordCells(IList<RangeBounds> ranges, XmlWriter writer)
		{
			foreach (RangeBounds item in ranges)
			{
				writer.WriteStartElement("bk");
				writer.WriteStartElement("rc");
				// t holds the range's FirstIndex and v its LastIndex.
				writer.WriteAttributeString("t", item.FirstIndex.ToString());
				writer.WriteAttributeString("v", item.LastIndex.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
	}
}
