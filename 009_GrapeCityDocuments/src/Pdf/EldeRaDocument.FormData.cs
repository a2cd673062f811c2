using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Text;

#pragma warning disable 1591

namespace GrapeCity.Documents.Pdf
{
	public partial class EldeRaDocument
	{
		#region Form data
		private static void CollectFieldEntries(IList<Field> fields, List<FieldEntry2> parentList, ExportFormDataOptions options, bool exportEmptyValue)
		{
			foreach (var field in fields)
			{
				if (string.IsNullOrEmpty(field.Name))
					continue;
				// For the XML formats, names with characters not allowed in XML are skipped,
				// because the name is written as an attribute or element name.
				if (exportEmptyValue && !IsXmlCompatibleText(field.Name))
					continue;

				field.UpdateAppearanceIfRequired();
				var value = field.PdfValue;
				if (value is PdfIndirectObjectBase)
					value = ((PdfIndirectObjectBase)value).Value;
				if (value == null)
					value = field.GetDefaultPdfValue();
				// A field is kept if it has a value or has children. For the XML formats
				// (exportEmptyValue true), dictionary values are not written.
				if ((value != null && !(value is IPdfDict && exportEmptyValue)) || field.Children.Count > 0)
				{
					var textField = field as TextField;
					// Password text fields are exported only when the options ask for it.
					if (textField == null || !textField.Password || options.ExportPasswordFields)
					{
						var fdItem = new FieldEntry2() { field = field, owner = value };
						if (textField != null)
							fdItem.fieldName = textField.RichTextValue;
						CollectFieldEntries(field.Children, fdItem.kids, options, exportEmptyValue);
						// Checked after recursion, so a valueless parent whose children were all
						// skipped is dropped too.
						if (value != null || fdItem.kids.Count > 0)
							parentList.Add(fdItem);
					}
				}
			}
		}

		private static void WriteFdfFields(PdfWriter writer, IList<FieldEntry2> treeList, PdfName listName, List<IPdfObject> objectList)
		{
			// Nothing is written for an empty list, so no empty /Fields or /Kids array appears.
			if (treeList == null || treeList.Count <= 0)
				return;

			writer.BeginArrayEntry(listName);
			foreach (var value in treeList)
			{
				writer.BeginDict();

				writer.AddDictEntryStringNotEmpty(PdfName.Std.T, value.field.Name);
				// A node with kids writes only /Kids. /V and /RV are written for leaves only.
				if (value.kids.Count > 0)
				{
					WriteFdfFields(writer, value.kids, PdfName.Std.Kids, objectList);
				}
				else
				{
					if (value.owner != null)
					{
						bool indirect = false;
						var dict = value.owner as IPdfDict;
						if (dict != null && dict.Indirect)
						{
							// add to objectList, so it will be written later
							var valueID = objectList.Count + 2;
							writer.AddDictEntryObjRef(PdfName.Std.V, valueID);

							objectList.Add(dict);
							indirect = true;
						}

						if (!indirect)
							writer.AddDictEntry(PdfName.Std.V, value.owner);
					}

					if (!string.IsNullOrEmpty(value.fieldName))
					{
						writer.AddDictEntryRichString(PdfName.Std.RV, value.fieldName);
					}
				}

				writer.EndDict();
			}
			writer.EndArrayEntry();
		}

		private void WriteXfdfField(System.Xml.XmlWriter xw, FieldEntry2 value)
		{
			xw.WriteStartElement("field");
			xw.WriteAttributeString("name", value.field.Name);
			if (value.kids.Count > 0)
			{
				foreach (var value2 in value.kids)
					WriteXfdfField(xw, value2);
			}
			else
			{
				var valueArray = value.owner as IPdfArray;
				if (valueArray != null)
				{
					int iCount = valueArray.Count();
					for (int iIndex = 0; iIndex < iCount; iIndex++)
					{
						xw.WriteStartElement("value");
						var objValue = valueArray.Get<IPdfObject>(iIndex, true);
						xw.WriteString(ToStringValue(objValue));
						xw.WriteEndElement();
					}
				}
				else
				{
					if (value.owner != null)
					{
						xw.WriteStartElement("value");
						xw.WriteString(ToStringValue(value.owner));
						xw.WriteEndElement();
					}
					if (!string.IsNullOrEmpty(value.fieldName))
					{
						xw.WriteStartElement("value-richtext");
						string richTextXML = GeneralHelpers.WrapXmlBody(value.fieldName);
						// The markup is inserted inside an element with WriteRaw, which neither
						// escapes nor checks it. An XML declaration may only appear at the start
						// of a document, so it is removed here. ReadXfdfFields adds it back on
						// import.
						richTextXML = richTextXML.Replace("<?xml version=\"1.0\"?>", ""); // remove XML decl
						xw.WriteRaw(richTextXML);
						xw.WriteEndElement();
					}
				}
			}
			xw.WriteEndElement();
		}

		private static bool IsXmlCompatibleText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return true;

			foreach (var c in text)
			{
				if (!System.Xml.XmlConvert.IsXmlChar(c))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Drops whitespace and any character that is not valid in an XML NCName, and requires a
		/// valid start character first. For example, "1st name" becomes "stname". An empty result
		/// becomes "field". A name already in the set gets the lowest free numeric suffix from 1
		/// ("stname1", "stname2"). The result is added to the set.
		/// </summary>
		private static string MakeUniqueXmlName(string name, HashSet<string> names)
		{
			var sb = new System.Text.StringBuilder();
			foreach (var c in name)
			{
				if (System.Xml.XmlConvert.IsWhitespaceChar(c))
					continue;

				if (sb.Length == 0)
				{
					if (!System.Xml.XmlConvert.IsStartNCNameChar(c))
						continue;
				}
				else
				{
					if (!System.Xml.XmlConvert.IsNCNameChar(c))
						continue;
				}

				sb.Append(c);
			}

			name = sb.ToString();
			if (string.IsNullOrEmpty(name))
				name = "field";
			if (names.Contains(name))
			{
				var index = 1;
				while (names.Contains(name + index.ToString()))
					index++;
				name += index.ToString();
			}
			names.Add(name);

			return name;
		}

		private void WriteXmlFieldNode(System.Xml.XmlWriter xw, FieldEntry2 value, HashSet<string> parentNames)
		{
			string name = MakeUniqueXmlName(value.field.Name, parentNames);
			xw.WriteStartElement(name);
			// The source name is kept only when it was altered. ReadXmlFields reads it back as the
			// key, which restores the field name on import.
			if (name != value.field.Name)
				xw.WriteAttributeString("xfdf", "original", null, value.field.Name);
			if (value.kids.Count > 0)
			{
				// Names only need to be unique among siblings, so each level gets its own set.
				var childrenNames = new HashSet<string>();
				foreach (var value2 in value.kids)
					WriteXmlFieldNode(xw, value2, childrenNames);
			}
			else
			{
				var valueArray = value.owner as IPdfArray;
				if (valueArray != null)
				{
					int iCount = valueArray.Count();
					for (int iIndex = 0; iIndex < iCount; iIndex++)
					{
						xw.WriteStartElement("value");
						var objValue = valueArray.Get<IPdfObject>(iIndex, true);
						xw.WriteString(ToStringValue(objValue));
						xw.WriteEndElement();
					}
				}
				else if (value.owner != null)
				{
					// A single value is written as element text. Arrays are written as <value>
					// children, which matches what ReadXmlFields expects.
					xw.WriteString(ToStringValue(value.owner));
				}
			}
			xw.WriteEndElement();
		}

		private void ApplyFieldValues(IList<Field> fields, List<FieldEntry> items)
		{
			foreach (var item in items)
			{
				// Each level matches the first field with that name. Items with no matching field
				// are ignored along with their children.
				var field = fields.FirstOrDefault(f => f.Name == item.key);
				if (field == null)
					continue;

				// field data has higher priority
				IPdfObject newValue;
				// When SetPdfValue returns false, the current value is kept.
				if (field.SetPdfValue(item.values, out newValue))
				{
					field.PdfValue = newValue;
				}

				var pdfTextField = field as TextField;
				if (pdfTextField != null)
				{
					// Rich text is assigned for every matched text field, including null when the
					// source had none.
					pdfTextField.RichTextValue = item.richText;
				}

				ApplyFieldValues(field.Children, item.children);
			}
		}

		private void ReadXfdfFields(System.Xml.XmlNodeList nodeList, List<FieldEntry> items, System.Xml.XmlNamespaceManager nsmgr)
		{
			foreach (System.Xml.XmlNode node in nodeList)
			{
				var name = node.Attributes.GetNamedItem("name") as System.Xml.XmlAttribute;
				if (name == null || string.IsNullOrEmpty(name.Value))
					continue;

				var values = node.SelectNodes("x:value", nsmgr);
				var children = node.SelectNodes("x:field", nsmgr);
				var richNode = node.SelectNodes("x:value-richtext", nsmgr);
				// Field elements with no value, rich text or child fields are skipped.
				if ((values != null && values.Count > 0) || (richNode != null && richNode.Count > 0) || (children != null && children.Count > 0))
				{
					var item = new FieldEntry();
					item.key = name.Value;
					if (values != null)
					{
						foreach (System.Xml.XmlNode value in values)
						{
							item.values.Add(value.InnerText);
						}
					}
					// Rich text is taken only when there is exactly one value-richtext element.
					// With two or more, it is left null.
					if (richNode != null && richNode.Count == 1)
					{
						var rt = richNode[0].InnerXml;
						// Restores the declaration removed on export, so the stored rich text has
						// the same form in both directions.
						if (!rt.StartsWith("<?xml version=\"1.0\"?>"))
							rt = "<?xml version=\"1.0\"?>" + rt;
						item.richText = rt;
					}
					if (children != null)
						ReadXfdfFields(children, item.children, nsmgr);
					items.Add(item);
				}
			}
		}

		private void ReadXmlFields(System.Xml.XmlNodeList nodeList, List<FieldEntry> items, System.Xml.XmlNamespaceManager nsmgr)
		{
			foreach (System.Xml.XmlNode node in nodeList)
			{
				var item = new FieldEntry();
				// The xfdf:original attribute takes precedence over the element name, because the
				// element name may have been rewritten by MakeUniqueXmlName.
				var ori = node.Attributes.GetNamedItem("original", "http://ns.adobe.com/xfdf-transition/") as System.Xml.XmlAttribute;
				if (ori != null)
					item.key = ori.Value;
				else
					item.key = node.Name;
				// Layout is decided in this order: <value> children give a list of values, a
				// leading child element gives nested fields, and otherwise the element text is a
				// single value.
				var values = node.SelectNodes("value");
				if (values != null && values.Count > 0)
				{
					foreach (System.Xml.XmlNode value in values)
					{
						item.values.Add(value.InnerText);
					}
				}
				else if (node.HasChildNodes && node.FirstChild is System.Xml.XmlElement)
					ReadXmlFields(node.ChildNodes, item.children, nsmgr);
				else
					item.values.Add(node.InnerText);

				items.Add(item);
			}
		}

		private static void ReadFdfFields(IPdfArray dicts, List<FieldEntry> items)
		{
			var count = dicts.Count();
			for (int iIndex = 0; iIndex < count; iIndex++)
			{
				IPdfDict dict;
				IPdfString strName;
				// Array items that are not dictionaries, or that lack a string /T, are skipped.
				if (dicts.TryGet<IPdfDict>(iIndex, out dict, true) &&
					dict.TryGet<IPdfString>(PdfName.Std.T, out strName, false))
				{
					var name = strName.AsString();
					if (string.IsNullOrEmpty(name))
						continue;

					var item = new FieldEntry() { key = name };
					IPdfObject value;
					if (dict.TryGet<IPdfObject>(PdfName.Std.V, out value, true))
					{
						var valueArray = value as IPdfArray;
						if (valueArray != null)
						{
							foreach (IPdfObject obj in valueArray.Array)
							{
								item.values.Add(ToStringValue(obj));
							}
						}
						else
							item.values.Add(ToStringValue(value));
					}
					item.richText = dict.GetString(PdfName.Std.RV, null);
					IPdfArray children;
					if (dict.TryGet(PdfName.Std.Kids, out children, true))
					{
						ReadFdfFields(children, item.children);
					}

					// Entries with neither values nor kids are dropped. An /RV alone does not keep
					// an entry.
					if (item.values.Count > 0 || item.children.Count > 0)
						items.Add(item);
				}
			}
		}

		/// <summary>
		/// Exports data from the form fields of the document to FDF format.
		/// </summary>
		/// <param name="fileName">file name of the FDF file to write.</param>
		/// <param name="options">export options</param>
		/// <remarks>
		/// FDF stands for Forms Data Format, which consists of
		/// a subset of PDF syntax.
		/// </remarks>
		public void ExportFormDataToFDF(string fileName, ExportFormDataOptions options = null)
		{
			// FileMode.Create overwrites an existing file.
			using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
			{
				ExportFormDataToFDF(fs, options);
			}
		}

		/// <summary>
		/// Exports data from the form fields of the document to FDF format.
		/// </summary>
		/// <param name="stream">stream to write the FDF data to.</param>
		/// <param name="options">export options</param>
		/// <remarks>
		/// FDF stands for Forms Data Format, which consists of
		/// a subset of PDF syntax.
		/// </remarks> 
		public void ExportFormDataToFDF(Stream stream, ExportFormDataOptions options = null)
		{
			if (options == null)
				options = ExportFormDataOptions.Default;

			IsIncrementalUpdate = false;
			CrossReferences.Reset();
			var writer = new PdfWriter(this, stream);
			writer.Write("%FDF-1.2\r\n");
			// A comment of four characters with codes above 127 follows the header, as in PDF
			// files, so the file is treated as binary.
			writer.Write(string.Format("%{0}{1}{2}{3}\r\n", '\u00e2', '\u00e3', '\u00cf', '\u00d3'));

			int rootID = 1;
			writer.BeginIndirect(rootID); // 1 0 obj
			// <</Type /Catalog /FDF <</Fields [...] /ID [<...> <...>]>>>>
			writer.BeginDict();
			writer.AddDictEntry(PdfName.Std.Type, PdfName.Std.Catalog);
			writer.BeginDictEntry(PdfName.Std.FDF);

			var dataTree = new List<FieldEntry2>();
			CollectFieldEntries(AcroForm.Fields, dataTree, options, false);
			var objectList = new List<IPdfObject>();
			// The /Fields array is omitted entirely when no field has data.
			if (dataTree.Count > 0)
				WriteFdfFields(writer, dataTree, PdfName.Std.Fields, objectList);

			writer.AddDictEntry(PdfName.Std.ID, fileIdentifier);

			writer.EndDictEntry();
			writer.EndDict();
			writer.EndIndirect();

			for (int iIndex = 0; iIndex < objectList.Count; iIndex++)
			{
				// Object numbers follow the same rule as in WriteFdfFields (index + 2), so each /V
				// reference points at the object written here.
				writer.BeginIndirect(iIndex + 2);
				objectList[iIndex].Write(writer);
				writer.EndIndirect();
			}
			// write the trailer
			writer.Write(MaskConstants.TRAILER);
			writer.Write(MaskConstants.LF);
			writer.BeginDict();
			writer.AddDictEntryObjRef(PdfName.Std.Root, rootID);
			writer.EndDict();
			// add such EOL as AR can't process the file when only one EOL after the end dict.
			writer.Write(MaskConstants.LF);
			writer.Write(MaskConstants.EOF);
			writer.Write(MaskConstants.LF);
		}

		/// <summary>
		/// Exports data from the form fields of the document to XFDF format.
		/// </summary>
		/// <param name="fileName">file name of the XFDF file to write.</param>
		/// <param name="options">export options</param>
		/// <remarks>
		/// XFDF stands for XML Forms Data Format.It's the XML syntax of FDF.
		/// </remarks>
		public void ExportFormDataToXFDF(string fileName, ExportFormDataOptions options = null)
		{
			using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
			{
				ExportFormDataToXFDF(fs, options);
			}
		}

		/// <summary>
		/// Exports data from the form fields of the document to XFDF format.
		/// </summary>
		/// <param name="stream">stream to write the XFDF data to.</param>
		/// <param name="options">export options</param>
		/// <remarks>
		/// XFDF stands for XML Forms Data Format.It's the XML syntax of FDF.
		/// </remarks>
		public void ExportFormDataToXFDF(Stream stream, ExportFormDataOptions options = null)
		{
			if (options == null)
				options = ExportFormDataOptions.Default;

			var settings = new System.Xml.XmlWriterSettings();
			settings.Indent = true;
			// The caller's stream stays open after the writer is disposed.
			settings.CloseOutput = false;
			settings.Encoding = Encoding.UTF8;
			using (var xw = System.Xml.XmlWriter.Create(stream, settings))
			{
				// The root element is in the XFDF namespace. Import looks up fields under
				// /xfdf/fields in that namespace only.
				xw.WriteStartElement("xfdf", "http://ns.adobe.com/xfdf/");

				// xml:space="preserve" keeps whitespace in values exactly as written.
				xw.WriteAttributeString("xml", "space", null, "preserve");
				var fields = new List<FieldEntry2>();
				CollectFieldEntries(AcroForm.Fields, fields, options, true);
				if (fields.Count > 0)
				{
					xw.WriteStartElement("fields");
					foreach (var field in fields)
					{
						WriteXfdfField(xw, field);
					}
					xw.WriteEndElement();
				}

				if (fileIdentifier != null)
				{
					xw.WriteStartElement("ids");
					xw.WriteAttributeString("original", GeneralHelpers.ToHexString(fileIdentifier.PermanentID));
					xw.WriteAttributeString("modified", GeneralHelpers.ToHexString(fileIdentifier.PermanentID));
					xw.WriteEndElement();
				}

				xw.WriteEndElement();
			}
		}

		/// <summary>
		/// Exports data from the form fields of the document to an XML file.
		/// </summary>
		/// <param name="fileName">file name of the XML file to write.</param>
		/// <remarks>
		/// The XML file structure:
		/// </remarks>
		/// <example>
		/// <![CDATA[
		/// <?xml version="1.0" encoding="UTF-8"?>
		/// <fields xmlns:xfdf="http://ns.adobe.com/xfdf-transition/">
		///   <toplevelArray>
		///     <value>Value 1</value>
		///     <value>Value 2</value>
		///   </toplevelArray>
		///   <toplevelString xfdf:original="BROADCAST">TV</toplevelString>
		/// </fields>
		/// ]]>
		/// </example>
		public void ExportFormDataToXML(string fileName, ExportFormDataOptions options = null)
		{
			using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
			{
				ExportFormDataToXML(fs, options);
			}
		}

		/// <summary>
		/// Exports data from the form fields of the document to an XML file.
		/// </summary>
		/// <param name="stream">stream to write the XML data to.</param>
		/// <remarks>
		/// The XML file structure:
		/// </remarks>
		/// <example>
		/// <![CDATA[
		/// <?xml version="1.0" encoding="UTF-8"?>
		/// <fields xmlns:xfdf="http://ns.adobe.com/xfdf-transition/">
		///   <toplevelArray>
		///     <value>Value 1</value>
		///     <value>Value 2</value>
		///   </toplevelArray>
		///   <toplevelString xfdf:original="BROADCAST">TV</toplevelString>
		/// </fields>
		/// ]]>
		/// </example>
		public void ExportFormDataToXML(Stream stream, ExportFormDataOptions options = null)
		{
			if (options == null)
				options = ExportFormDataOptions.Default;

			var settings = new System.Xml.XmlWriterSettings();
			settings.Indent = true;
			settings.CloseOutput = false;
			settings.Encoding = Encoding.UTF8;
			using (var xw = System.Xml.XmlWriter.Create(stream, settings))
			{
				var fields = new List<FieldEntry2>();
				CollectFieldEntries(AcroForm.Fields, fields, options, true);
				if (fields.Count > 0)
				{
					xw.WriteStartElement("fields");
					// Declares the xfdf prefix once at the root for the xfdf:original attributes
					// written on child elements.
					xw.WriteAttributeString("xmlns", "xfdf", null, "http://ns.adobe.com/xfdf-transition/");

					var namesUsed = new HashSet<string>();
					foreach (var field in fields)
					{
						WriteXmlFieldNode(xw, field, namesUsed);
					}
					xw.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Imports data into the form fields of the document from XFDF format.
		/// </summary>
		/// <param name="stream">stream to read the XFDF data from.</param>
		public void ImportFormDataFromXFDF(Stream stream)
		{
			var doc = new System.Xml.XmlDocument();
			// No resolver is set, so external DTDs and entities referenced by the input are not
			// fetched.
			doc.XmlResolver = null;
			doc.Load(stream);
			var nsmgr = new System.Xml.XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("x", "http://ns.adobe.com/xfdf/");
			var nodes = doc.SelectNodes("/x:xfdf/x:fields/x:field", nsmgr);
			if (nodes != null && nodes.Count > 0)
			{
				var items = new List<FieldEntry>();
				ReadXfdfFields(nodes, items, nsmgr);
				ApplyFieldValues(AcroForm.Fields, items);
			}
		}

		/// <summary>
		/// Imports data into the form fields of the document from XFDF format.
		/// </summary>
		/// <param name="fileName">file name of the XFDF file to read.</param>
		public void ImportFormDataFromXFDF(string fileName)
		{
			using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
			{
				ImportFormDataFromXFDF(fs);
			}
		}

		/// <summary>
		/// Imports data into the form fields of the document from an XML file.
		/// </summary>
		/// <param name="stream">stream to read the XML data from.</param>
		public void ImportFormDataFromXML(Stream stream)
		{
			var doc = new System.Xml.XmlDocument();
			doc.XmlResolver = null;
			doc.Load(stream);
			var nsmgr = new System.Xml.XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("xfdf", "http://ns.adobe.com/xfdf-transition/");
			// The root must be an unqualified <fields> element. Anything else imports nothing.
			var root = doc.SelectSingleNode("/fields");
			if (root != null && root.HasChildNodes)
			{
				var items = new List<FieldEntry>();
				ReadXmlFields(root.ChildNodes, items, nsmgr);
				ApplyFieldValues(AcroForm.Fields, items);
			}
		}

		/// <summary>
		/// Imports data into the form fields of the document from an XML file.
		/// </summary>
		/// <param name="fileName">file name of the XML file to read.</param>
		public void ImportFormDataFromXML(string fileName)
		{
			using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
			{
				ImportFormDataFromXML(fs);
			}
		}

		/// <summary>
		/// Imports data into the form fields of the document from FDF format.
		/// </summary>
		/// <param name="stream">stream to read the FDF data from.</param>
		public void ImportFormDataFromFDF(Stream stream)
		{
			var reader = new FdfReader(stream);
			IPdfDict fdf;
			IPdfArray fields;
			// Nothing is imported if the data cannot be read or has no /FDF /Fields array.
			if (reader.Read() &&
				reader.Root.TryGet<IPdfDict>(PdfName.Std.FDF, out fdf, true) &&
				fdf.TryGet<IPdfArray>(PdfName.Std.Fields, out fields, true))
			{
				var items = new List<FieldEntry>();
				ReadFdfFields(fields, items);
				ApplyFieldValues(AcroForm.Fields, items);
			}
		}

		/// <summary>
		/// Imports data into the form fields of the document from FDF format.
		/// </summary>
		/// <param name="fileName">file name of the FDF file to read.</param>
		public void ImportFormDataFromFDF(string fileName)
		{
			using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
			{
				ImportFormDataFromFDF(fs);
			}
		}

		/// <summary>
		/// Imports data into the form fields of the document from a collection
		/// of field names and values.
		/// </summary>
		/// <param name="fieldValues">field names and their values.</param>
		public void ImportFormDataFromCollection(KeyValuePair<string, IList<string>>[] fieldValues)
		{
			var fields = new List<Field>();
			var items = new List<FieldEntry>();
			var names = new List<string>();
			foreach (var pair in fieldValues)
			{
				fields.Clear();
				// One name can match several fields, and each match gets its own path in the tree.
				AcroForm.Fields.FindByName(pair.Key, fields);
				foreach (var field in fields)
				{
					names.Clear();
					names.Add(field.Name);
					// Builds the path from the root down. For example, field "c" under "b" under
					// "a" gives [a, b, c].
					for (var parent = field.Parent; parent != null; parent = parent.Parent)
						names.Insert(0, parent.Name);

					var list = items;
					for (int index = 0; index < names.Count; index++)
					{
						var item = list.FirstOrDefault(e => e.key == names[index]);
						if (item == null)
						{
							item = new FieldEntry() { key = names[index] };
							list.Add(item);
							// Values are attached only when the node is created here. If an
							// earlier pair already created this path, it keeps the earlier values.
							if (index == names.Count - 1)
								item.values.AddRange(pair.Value);
						}
						list = item.children;
					}
				}
			}
			ApplyFieldValues(AcroForm.Fields, items);
		}

		/// <summary>
		/// Imports data into the form fields of the document from a collection
		/// of field name paths and values.
		/// </summary>
		/// <param name="fieldValues">field name paths and their values.</param>
		public void ImportFormDataFromCollection(KeyValuePair<IList<string>, IList<string>>[] fieldValues)
		{
			var items = new List<FieldEntry>();
			foreach (var pair in fieldValues)
			{
				var names = pair.Key;
				var list = items;
				for (int index = 0; index < names.Count; index++)
				{
					var item = list.FirstOrDefault(e => e.key == names[index]);
					if (item == null)
					{
						item = new FieldEntry() { key = names[index] };
						list.Add(item);
						// As above, for a repeated path the first pair's values are the ones kept.
						if (index == names.Count - 1)
							item.values.AddRange(pair.Value);
					}
					list = item.children;
				}
			}
			ApplyFieldValues(AcroForm.Fields, items);
		}
		#endregion

		#region Licensing
		internal LicenseValidator LicenseInfo
		{
			get { return licenseValidator; }
		}

		/// <summary>
		/// Gets a value indicating whether a valid license key has been set.
		/// </summary>
		[Browsable(false)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsLicensed
		{
			get { return LicenseInfo.IsValid; }
		}

		private void ApplyTrialWatermark()
		{
			if (!LicenseInfo.IsValid)
			{
				bool firstPageOnly;
				string text = LicenseInfo.GetWatermarkText(out firstPageOnly);
				if (!string.IsNullOrEmpty(text))
				{
					PageCollection pages = Pages;
					int count = firstPageOnly ? 1 : pages.Count;
					for (int i = 0; i < count; i++)
						DrawWatermarkText(pages[i].Graphics, text);
				}
			}
		}

		internal void DrawWatermarkText(EldeRaGraphics graphics, string text)
		{
			var font = StandardFonts.Helvetica;
			var tl = graphics.CreateTextLayout();
			// Keeps an 18-point margin on each side. For example, a 612-wide page gives a layout
			// width of 576, right-aligned from x = 18.
			tl.MaxWidth = graphics.CanvasSize.Width - 18f - 18f;
			tl.MaxHeight = null;
			tl.TextAlignment = TextAlignment.Trailing;
			tl.DefaultFormat.Font = font;
			tl.DefaultFormat.FontSize = 9f;
			tl.DefaultFormat.ForeColor = System.Drawing.Color.OrangeRed;
			tl.Append(text);
			tl.PerformLayout(true);
			// Clears any soft mask in the graphics state so it does not affect the notice.
			graphics.SoftMask = SoftMaskBase.None;
			graphics.DrawTextLayout(tl, new System.Drawing.PointF(18f, 10f));
		}

		/// <summary>
		/// Sets the license key.
		/// </summary>
		/// <param name="key">The license key for GrapeCity.Documents.Pdf.
		/// Specify null or an empty string to remove the current license key.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetLicenseKey(string key)
		{
			var liceVersion = LicenseHelper.GetLicenseVersion(Assembly.GetCallingAssembly(), true);
			LicenseHelper.ValidateLicenseKey(liceVersion, key, true);
			// The flag returned for the calling assembly decides which of the two stored keys is
			// replaced. A null key clears it.
			if (liceVersion)
				designTimeLicenseKey = key;
			else
				runtimeLicenseKey = key;
		}
		#endregion

		#region Serialization

		private int GetEntrySize(int items)
		{
			// This equals 22 + items * 4, computed in integer arithmetic. For example, 3 items
			// gives 22 + 96 / 8 = 34.
			return 22 + items * 2 * 2 * 2 * 4 / 8;
		}

		private bool IsNotPage(LinearizedStreamWriter writer, IPdfObject obj)
		{
			return !(obj is Page);
		}

		private bool IsNotFormField(LinearizedStreamWriter writer, IPdfObject obj)
		{
			return !(obj is Field);
		}

		private StreamPositionTracker CreateXrefWriter(LinearizedStreamWriter writer, OutlineTree outline)
		{
			writer.IndirectSerializationFilter = IsNotPage;
			var tracker = new StreamPositionTracker(writer);

			writer.WriteObject(outline);
			tracker.Capture(writer);

			// The filter is cleared so later serialization on this writer includes every object
			// again.
			writer.IndirectSerializationFilter = null;

			return tracker;
		}

		private static void WriteInt32(Stream output, int value)
		{
			// Big-endian order, most significant byte first. For example, 0x01020304 is written as
			// 01 02 03 04, and negative values are written as their two's-complement bits.
			UInt32 valueShort = (UInt32)value;
			output.WriteByte((byte)(valueShort >> 24));
			output.WriteByte((byte)((valueShort >> 16) & 0xFF));
			output.WriteByte((byte)((valueShort >> 8) & 0xFF));
			output.WriteByte((byte)(valueShort & 0xFF));
		}

		private static void WriteInt16(Stream output, short value)
		{
			// Big-endian order, two bytes.
			UInt16 valueShort = (UInt16)value;
			output.WriteByte((byte)((valueShort >> 8) & 0xFF));
			output.WriteByte((byte)(valueShort & 0xFF));
		}

		/// <summary>
		/// Each entry is 16 bytes: four big-endian 32-bit integers.
		/// </summary>
		private void WriteXrefEntry(StreamPositionTracker tracker, Stream output, int[] objOffset, long nEntriesOffset)
		{
			WriteInt32(output, objOffset[tracker.startIndex]);
			// The position is stored relative to nEntriesOffset and cut down to 32 bits.
			WriteInt32(output, (int)(tracker.startPosition - nEntriesOffset));
			WriteInt32(output, tracker.endIndex);
			WriteInt32(output, (int)tracker.byteCount);
		}
		#endregion
	}
}
