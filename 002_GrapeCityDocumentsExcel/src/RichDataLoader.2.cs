/*
 * Loads the workbook's rich-value parts under xl/richData into a ValueTable, which LoadRichData
 * stores on document.Protection.u only after every read has finished. The value part and the
 * structure part are required: if either is absent, u stays null and no later part is read. The
 * web image part and the rel part are resolved against their relationship parts into ContentEntry
 * objects, which are appended to document.Protection.db and dc rather than to the table. The
 * array, supporting structure and property bag parts fill the remaining table lists, and each of
 * those three readers rethrows any failure as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
	internal class RichDataLoader
	{
		internal static void LoadRichData(IPackage package, SpreadsheetDocument document)
		{
			// Cleared first so that, when a required part is missing, u is left null rather than
			// holding a table from an earlier load.
			document.Protection.u = null;
			ValueTable table = new ValueTable();
			table.RowRecords = ReadRichValues(package);
			if (table.RowRecords == null)
			{
				return;
			}
			table.UniqueItems = ReadStructures(package);
			if (table.UniqueItems == null)
			{
				return;
			}
			// These two readers write into the document's db and dc collections, not into table,
			// and they return quietly when their part or its relationships are missing.
			ReadWebImages(package, document);
			ReadRichValueRels(package, document);
			table.ExtensionGroups = ReadArrays(package);
			table.OtherItems = ReadSupportingStructures(package);
			ReadSupportingPropertyBags(package, table);
			document.Protection.u = table;
		}

		/// <summary>
		/// Returns null when rdrichvalue.xml is absent, which LoadRichData takes to mean there is
		/// no rich data. Each rv element becomes a RowRecord whose Row comes from its s attribute
		/// and whose Values hold the v texts in document order.
		/// </summary>
		private static List<RowRecord> ReadRichValues(IPackage package)
		{
			IPackageEntry entry = package.GetEntry("xl/richData/rdrichvalue.xml");
			if (entry == null)
			{
				return null;
			}
			// DTD processing is prohibited and the resolver is null, so this reader neither
			// processes DTDs nor fetches external resources.
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			xmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
			xmlReaderSettings.XmlResolver = null;
			List<RowRecord> list = new List<RowRecord>();
			using (Stream input = entry.Open())
			{
				using (XmlReader xmlReader = XmlReader.Create(input, xmlReaderSettings))
				{
					while (xmlReader.Read())
					{
						if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "rv")
						{
							RowRecord record = new RowRecord();
							// Parse errors here, such as a missing or non-numeric s, are not
							// caught in this method and propagate out of LoadRichData.
							record.Row = int.Parse(xmlReader.GetAttribute("s"));
							int depth = xmlReader.Depth;
							// Consumes the rv's descendants and stops at the first node back at
							// the rv's own depth.
							while (xmlReader.Read() && xmlReader.Depth > depth)
							{
								if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "v")
								{
									// An empty v, or a v whose first child is not a text node,
									// adds an empty string, so Values keeps one entry per v; for
									// example, <v/> gives "" and <v>12</v> gives "12".
									if (!xmlReader.IsEmptyElement && xmlReader.Read() && xmlReader.NodeType == XmlNodeType.Text)
									{
										record.Values.Add(xmlReader.Value);
									}
									else
									{
										record.Values.Add(string.Empty);
									}
								}
							}
							list.Add(record);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Returns null when the part is absent. Each s element becomes a structure whose jhs is
		/// its t attribute; each k child adds a key with n in a and t in b.
		/// </summary>
		private static List<RichValueStructure> ReadStructures(IPackage package)
		{
			IPackageEntry entry = package.GetEntry("xl/richData/rdrichvaluestructure.xml");
			if (entry == null)
			{
				return null;
			}
			List<RichValueStructure> list = new List<RichValueStructure>();
			using (Stream input = entry.Open())
			{
				using (XmlReader xmlReader = XmlReader.Create(input))
				{
					while (xmlReader.Read())
					{
						if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "s")
						{
							RichValueStructure structure = new RichValueStructure();
							structure.jhs = xmlReader.GetAttribute("t");
							int depth = xmlReader.Depth;
							while (xmlReader.Read() && xmlReader.Depth > depth)
							{
								if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "k")
								{
									RichValueKey2 key = new RichValueKey2();
									key.a = xmlReader.GetAttribute("n");
									key.b = xmlReader.GetAttribute("t");
									structure.jht.Add(key);
								}
							}
							list.Add(structure);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Builds one id pair and one ContentEntry per webImageSrd element, in document order. The
		/// part's relationships then fill in the matching entries: hyperlinks set Key, and images
		/// set Payload. All entries, filled or not, are added to db with a count of 1.
		/// </summary>
		private static void ReadWebImages(IPackage package, SpreadsheetDocument document)
		{
			IPackageEntry entry = package.GetEntry("xl/richData/rdRichValueWebImage.xml");
			if (entry == null)
			{
				return;
			}
			// The two lists run in parallel: index i in each belongs to the i-th webImageSrd.
			List<Tuple<string, string>> list = new List<Tuple<string, string>>();
			List<ContentEntry> list2 = new List<ContentEntry>();
			using (XmlReader xmlReader = XmlReader.Create(entry.Open()))
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "webImageSrd")
					{
						string value = null;
						string value2 = null;
						int depth = xmlReader.Depth;
						while (xmlReader.Read() && xmlReader.Depth > depth)
						{
							if (xmlReader.NodeType == XmlNodeType.Element)
							{
								if (xmlReader.LocalName == "address")
								{
									// GetAttribute with "r:id" matches by qualified name, so an id
									// written under any other prefix reads as null.
									value = xmlReader.GetAttribute("r:id");
								}
								if (xmlReader.LocalName == "blip")
								{
									value2 = xmlReader.GetAttribute("r:id");
								}
							}
						}
						Tuple<string, string> item = new Tuple<string, string>(value, value2);
						list.Add(item);
						list2.Add(new ContentEntry());
					}
				}
			}
			// Without a relationships part the method returns before db is touched, so no entries
			// are added, not even empty ones.
			IList<Relationship> list3 = XmlEscaping.GetRelationships(package, entry);
			if (list3 == null)
			{
				return;
			}
			string entryName = entry.Name;
			// Relationship targets are combined with the entry name cut at the index
			// FindLastSeparator returns; a -1 result ends the method before anything is added.
			int port = XmlEscaping.FindLastSeparator(entryName, out _);
			if (port == -1)
			{
				return;
			}
			string text = entryName.Remove(port);
			foreach (Relationship item2 in list3)
			{
				string target = XmlEscaping.CombinePartPath(text, item2.Target);
				// Hyperlinks, and any relationship whose target cannot be combined into a part
				// path, are matched by their address id and keep the raw Target as Key.
				if (item2.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink" || target == null)
				{
					// FindIndex fills only the first entry carrying a given id, so a later
					// webImageSrd with a duplicate id stays empty.
					int num = list.FindIndex((Tuple<string, string> x) => string.Equals(x.Item1, item2.Id));
					if (num != -1)
					{
						list2[num].Key = item2.Target;
					}
				}
				else if (item2.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image")
				{
					// Image relationships are matched by their blip id, and Payload receives the
					// bytes of the part at the combined path.
					int num2 = list.FindIndex((Tuple<string, string> x) => string.Equals(x.Item2, item2.Id));
					if (num2 != -1)
					{
						IPackageEntry imageEntry = package.GetEntry(target);
						list2[num2].Payload = XmlEscaping.GetPartBytes(imageEntry, package);
					}
				}
			}
			foreach (ContentEntry item3 in list2)
			{
				document.Protection.db.AddValue(item3, 1);
			}
		}

		/// <summary>
		/// Follows the same pattern as ReadWebImages for the rel elements under richValueRels, but
		/// only image relationships are resolved, and the entries go to dc.
		/// </summary>
		private static void ReadRichValueRels(IPackage package, SpreadsheetDocument document)
		{
			IPackageEntry entry = package.GetEntry("xl/richData/richValueRel.xml");
			if (entry == null)
			{
				return;
			}
			List<string> list = new List<string>();
			List<ContentEntry> list2 = new List<ContentEntry>();
			using (XmlReader xmlReader = XmlReader.Create(entry.Open()))
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "richValueRels")
					{
						string item = null;
						int depth = xmlReader.Depth;
						while (xmlReader.Read() && xmlReader.Depth > depth)
						{
							if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "rel")
							{
								// Every rel gets its own ContentEntry, even when ids repeat; only
								// the first rel with a given id can receive a Payload.
								item = xmlReader.GetAttribute("r:id");
								list.Add(item);
								list2.Add(new ContentEntry());
							}
						}
					}
				}
			}
			IList<Relationship> list3 = XmlEscaping.GetRelationships(package, entry);
			if (list3 == null)
			{
				return;
			}
			string entryName = entry.Name;
			int port = XmlEscaping.FindLastSeparator(entryName, out _);
			if (port == -1)
			{
				return;
			}
			string text = entryName.Remove(port);
			foreach (Relationship item2 in list3)
			{
				string target = XmlEscaping.CombinePartPath(text, item2.Target);
				if (item2.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image")
				{
					int num = list.FindIndex((string x) => string.Equals(x, item2.Id));
					if (num != -1)
					{
						IPackageEntry imageEntry = package.GetEntry(target);
						list2[num].Payload = XmlEscaping.GetPartBytes(imageEntry, package);
					}
				}
			}
			foreach (ContentEntry item3 in list2)
			{
				document.Protection.dc.AddValue(item3, 1);
			}
		}

		/// <summary>
		/// Each a element becomes an ExtensionGroup, with Id from r and Count from c when those
		/// attributes are present. Each v child adds a NamedValue with t as Key and its text as
		/// Value.
		/// </summary>
		private static List<ExtensionGroup> ReadArrays(IPackage package)
		{
			IPackageEntry entry = package.GetEntry("xl/richData/rdarray.xml");
			if (entry == null)
			{
				return null;
			}
			try
			{
				List<ExtensionGroup> list = new List<ExtensionGroup>();
				using (XmlReader xmlReader = XmlReader.Create(entry.Open()))
				{
					while (xmlReader.Read())
					{
						if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "a")
						{
							ExtensionGroup group = new ExtensionGroup();
							string attribute = xmlReader.GetAttribute("r");
							if (attribute != null)
							{
								group.Id = int.Parse(attribute);
							}
							string attribute2 = xmlReader.GetAttribute("c");
							if (attribute2 != null)
							{
								group.Count = int.Parse(attribute2);
							}
							int depth = xmlReader.Depth;
							while (xmlReader.Read() && xmlReader.Depth > depth)
							{
								if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "v")
								{
									NamedValue value = new NamedValue();
									value.Key = xmlReader.GetAttribute("t");
									// ReadString leaves the reader on the end tag of this v, so
									// the next Read reaches a directly following sibling v.
									value.Value = xmlReader.ReadString();
									group.Items.Add(value);
								}
							}
							list.Add(group);
						}
					}
				}
				return list;
			}
			catch (Exception ex)
			{
				// Any failure, including XML errors or a non-numeric r or c, is rethrown as
				// ArgumentException with the original exception kept as the inner exception.
				throw new ArgumentException("Invalid rich data.", ex);
			}
		}

		/// <summary>
		/// Has the same shape as ReadStructures, but reads the supporting property bag structure
		/// part and wraps failures in ArgumentException.
		/// </summary>
		private static List<RichValueStructure> ReadSupportingStructures(IPackage package)
		{
			IPackageEntry entry = package.GetEntry("xl/richData/rdsupportingpropertybagstructure.xml");
			if (entry == null)
			{
				return null;
			}
			try
			{
				List<RichValueStructure> list = new List<RichValueStructure>();
				using (XmlReader xmlReader = XmlReader.Create(entry.Open()))
				{
					while (xmlReader.Read())
					{
						if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "s")
						{
							RichValueStructure structure = new RichValueStructure();
							structure.jhs = xmlReader.GetAttribute("t");
							int depth = xmlReader.Depth;
							while (xmlReader.Read() && xmlReader.Depth > depth)
							{
								if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "k")
								{
									RichValueKey2 key = new RichValueKey2();
									key.a = xmlReader.GetAttribute("n");
									key.b = xmlReader.GetAttribute("t");
									structure.jht.Add(key);
								}
							}
							list.Add(structure);
						}
					}
				}
				return list;
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Invalid rich data.", ex);
			}
		}

		/// <summary>
		/// spbArrays fills a list of arrays, each holding the typed v values of one a. spbData
		/// fills a list of entries, each holding StructureIndex from s and the raw v strings of one
		/// spb.
		/// </summary>
		private static void ReadSupportingPropertyBags(IPackage package, ValueTable table)
		{
			IPackageEntry entry = package.GetEntry("xl/richData/rdsupportingpropertybag.xml");
			if (entry == null)
			{
				return;
			}
			try
			{
				// A section missing from the part leaves its list null. If a section appears
				// twice, the later one replaces the earlier.
				List<List<PropertyBagValue>> list = null;
				List<PropertyBagEntry> list2 = null;
				using (XmlReader xmlReader = XmlReader.Create(entry.Open()))
				{
					while (xmlReader.Read())
					{
						if (xmlReader.NodeType != XmlNodeType.Element)
						{
							continue;
						}
						if (xmlReader.LocalName == "spbArrays")
						{
							list = new List<List<PropertyBagValue>>();
							int depth = xmlReader.Depth;
							while (xmlReader.Read() && xmlReader.Depth > depth)
							{
								if (xmlReader.NodeType != XmlNodeType.Element || !(xmlReader.LocalName == "a"))
								{
									continue;
								}
								List<PropertyBagValue> list3 = new List<PropertyBagValue>();
								int depth2 = xmlReader.Depth;
								while (xmlReader.Read() && xmlReader.Depth > depth2)
								{
									if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "v")
									{
										PropertyBagValue value = new PropertyBagValue();
										value.Type = xmlReader.GetAttribute("t");
										value.Text = xmlReader.ReadString();
										list3.Add(value);
									}
								}
								list.Add(list3);
							}
						}
						else
						{
							if (!(xmlReader.LocalName == "spbData"))
							{
								continue;
							}
							list2 = new List<PropertyBagEntry>();
							int depth3 = xmlReader.Depth;
							while (xmlReader.Read() && xmlReader.Depth > depth3)
							{
								if (xmlReader.NodeType != XmlNodeType.Element || !(xmlReader.LocalName == "spb"))
								{
									continue;
								}
								PropertyBagEntry bag = new PropertyBagEntry();
								string attribute = xmlReader.GetAttribute("s");
								if (attribute != null)
								{
									bag.StructureIndex = int.Parse(attribute);
								}
								int depth4 = xmlReader.Depth;
								while (xmlReader.Read() && xmlReader.Depth > depth4)
								{
									if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "v")
									{
										bag.Values.Add(xmlReader.ReadString());
									}
								}
								list2.Add(bag);
							}
						}
					}
				}
				// Assigned only after the whole part has parsed, so a failure leaves both table
				// fields untouched.
				table.ItemLists = list;
				table.MetaEntries = list2;
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Invalid rich data.", ex);
			}
		}
	}
}
