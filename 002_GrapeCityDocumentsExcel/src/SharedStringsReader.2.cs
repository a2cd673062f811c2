/*
 * Reads the shared string part and files each si by its position: plain strings go into strings
 * through SetAt, rich runs into richRuns, and phonetic data into phonetics. BeginLoad and EndLoad
 * bracket the load, including the case where no part is found. The public run and phonetic readers
 * share one loop pattern: ReadElementContentAsString already moves past the element it reads, so a
 * flag stops the next Read from skipping the node that follows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
	internal static class SharedStringsReader
	{
		internal static void LoadSharedStrings(IPackage package, StringTable strings, RichRunMap richRuns, PhoneticMap phonetics)
		{
			strings.BeginLoad();
			// num is the index of the current si and advances for every si, even an empty one, so
			// indexes match the si positions in the part.
			int num = 0;
			// Tries the mixed-case part name first, then the all-lowercase one.
			IPackageEntry entry = package.GetEntry("xl/sharedStrings.xml");
			if (entry == null)
			{
				entry = package.GetEntry("xl/sharedstrings.xml");
			}
			if (entry == null)
			{
				strings.EndLoad();
				return;
			}
			using (XmlReader xmlReader = XmlReader.Create(entry.Open()))
			{
				while (xmlReader.Read())
				{
					int depth = xmlReader.Depth;
					if (xmlReader.NodeType != XmlNodeType.Element || !(xmlReader.LocalName == "si"))
					{
						continue;
					}
					string text = string.Empty;
					List<RichTextRun> list = new List<RichTextRun>();
					List<PhoneticRun> list2 = null;
					PhoneticProperties properties = null;
					if (!xmlReader.IsEmptyElement)
					{
						bool flag = false;
						StringBuilder stringBuilder = new StringBuilder(text ?? string.Empty);
						// When flag is set, the node the reader already stands on is examined
						// without a Read; for <si><t>a</t><t>b</t></si>, the second t would
						// otherwise be skipped.
						while (flag || xmlReader.Read())
						{
							flag = false;
							if (xmlReader.Depth <= depth)
							{
								break;
							}
							if (xmlReader.NodeType != XmlNodeType.Element)
							{
								continue;
							}
							switch (xmlReader.LocalName)
							{
							case "t":
								// Text from several t children accumulates; TextDecoder.b is
								// applied to the whole accumulated text each time, and the builder
								// is reset to the decoded result.
								stringBuilder.Append(xmlReader.ReadElementContentAsString());
								text = TextDecoder.b(stringBuilder.ToString());
								stringBuilder.Clear();
								stringBuilder.Append(text);
								flag = true;
								break;
							case "r":
							{
								RichTextRun run = ReadTextRun(xmlReader);
								run.naq = TextDecoder.b(run.naq);
								list.Add(run);
								break;
							}
							case "rPh":
								if (list2 == null)
								{
									list2 = new List<PhoneticRun>();
								}
								list2.Add(ReadPhoneticRun(xmlReader));
								break;
							case "phoneticPr":
								properties = ReadPhoneticProperties(xmlReader);
								break;
							}
						}
					}
					// The text reaches strings only when the si has no runs and no phonetic data.
					// Otherwise it is kept only as a in the phonetics entry, when one exists.
					if (list.Count <= 0 && list2 == null && properties == null)
					{
						strings.SetAt(num, text);
					}
					else
					{
						if (list.Count > 0)
						{
							richRuns.Add(num, list);
						}
						if (list2 != null || properties != null)
						{
							phonetics.Add(num, new RichTextEntry
							{
								a = text,
								PhoneticRuns = list2,
								PhoneticProperties = properties
							});
						}
					}
					num++;
				}
			}
			strings.EndLoad();
		}

		/// <summary>
		/// Returns a FontRun with properties from rPr and text from t, with every "_x000D_" removed
		/// from the text. An empty element gives a run with default values.
		/// </summary>
		public static FontRun ReadRichTextRun(XmlReader reader)
		{
			FontRun run = new FontRun();
			if (reader.IsEmptyElement)
			{
				return run;
			}
			int depth = reader.Depth;
			bool flag = false;
			while (flag || reader.Read())
			{
				flag = false;
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
					case "rPr":
						run.nas = ReadRunProperties(reader);
						break;
					case "t":
						run.Text = reader.ReadElementContentAsString();
						run.Text = run.Text.Replace("_x000D_", string.Empty);
						flag = true;
						break;
					}
				}
				// Ends the loop as soon as a read of t has brought the reader back to the run's
				// depth.
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return run;
		}

		/// <summary>
		/// Works like ReadRichTextRun but leaves the t text unchanged; LoadSharedStrings decodes
		/// naq afterward.
		/// </summary>
		public static RichTextRun ReadTextRun(XmlReader reader)
		{
			RichTextRun run = new RichTextRun();
			if (reader.IsEmptyElement)
			{
				return run;
			}
			int depth = reader.Depth;
			bool flag = false;
			while (flag || reader.Read())
			{
				flag = false;
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
					case "rPr":
						run.nar = ReadRunProperties(reader);
						break;
					case "t":
						run.naq = reader.ReadElementContentAsString();
						flag = true;
						break;
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return run;
		}

		public static FontInfo2 ReadRunProperties(XmlReader reader)
		{
			return FontReader.ReadFont(reader);
		}

		/// <summary>
		/// Reads the fontId, type and alignment attributes and ignores any others. Enum.Parse
		/// throws on a name that is not defined in the target enum, and uint.Parse throws on a
		/// fontId that is not a number.
		/// </summary>
		public static PhoneticProperties ReadPhoneticProperties(XmlReader reader)
		{
			PhoneticProperties properties = new PhoneticProperties();
			// An empty element that has attributes still falls through, so those attributes are
			// read.
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return properties;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
				case "fontId":
					properties.a = uint.Parse(reader.ReadContentAsString());
					break;
				case "type":
					properties.b = (KanaConversion)Enum.Parse(typeof(KanaConversion), reader.ReadContentAsString());
					break;
				case "alignment":
					properties.c = (TextJustification)Enum.Parse(typeof(TextJustification), reader.ReadContentAsString());
					break;
				}
			}
			reader.MoveToElement();
			return properties;
		}

		/// <summary>
		/// Reads sb and eb into b and c, then takes the text of a t child into a.
		/// </summary>
		public static PhoneticRun ReadPhoneticRun(XmlReader reader)
		{
			PhoneticRun run = new PhoneticRun();
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return run;
			}
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
				case "sb":
					run.b = uint.Parse(reader.ReadContentAsString());
					break;
				case "eb":
					run.c = uint.Parse(reader.ReadContentAsString());
					break;
				}
			}
			reader.MoveToElement();
			// Returns once the attributes have been read when the element has no content.
			if (reader.IsEmptyElement)
			{
				return run;
			}
			int depth = reader.Depth;
			bool flag = false;
			while (flag || reader.Read())
			{
				flag = false;
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "t")
				{
					run.a = reader.ReadElementContentAsString();
					flag = true;
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return run;
		}
	}
}
