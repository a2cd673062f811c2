using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel;

/// <summary>
/// Only the first formControlPr element is parsed; anything after it is ignored.
/// </summary>
internal class FormControlReader
{
	public static ControlSheetState Read(Stream s)
	{
		ControlSheetState controlState = new ControlSheetState();
		using (XmlReader xmlReader = XmlReader.Create(s))
		{
			if (xmlReader.IsEmptyElement)
			{
				return controlState;
			}
			int depth = xmlReader.Depth;
			bool started = false;
			while (xmlReader.Read())
			{
				// Stops once the reader climbs back to the starting depth after having seen an
				// element.
				if (xmlReader.Depth <= depth && started)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					started = true;
					if (xmlReader.LocalName == "formControlPr")
					{
						ReadFormControlPr(controlState, xmlReader);
						break;
					}
				}
			}
		}
		return controlState;
	}

	private static void ReadFormControlPr(ControlSheetState state, XmlReader reader)
	{
		// Attributes not listed here are dropped and are not written back.
		while (reader.MoveToNextAttribute())
		{
			string localName = reader.LocalName;
			if (localName == "objectType")
			{
				state.u = ParseObjectType(reader.Value);
			}
			else if (localName == "lockText")
			{
				// Convert.ToInt32 throws on text such as "1.5" or a value beyond Int32, which
				// aborts the read.
				state.v = Convert.ToInt32(reader.Value);
			}
			else if (localName == "firstButton")
			{
				state.w = Convert.ToInt32(reader.Value);
			}
			else if (localName == "noThreeD")
			{
				state.x = Convert.ToInt32(reader.Value);
			}
			else if (localName == "checked")
			{
				state.y = ParseChecked(reader.Value);
			}
			else if (localName == "dx")
			{
				state.z = Convert.ToInt32(reader.Value);
			}
			else if (localName == "fmlaLink")
			{
				state.aa = reader.Value;
			}
			else if (localName == "max")
			{
				state.ab = Convert.ToInt32(reader.Value);
			}
			else if (localName == "min")
			{
				state.ac = Convert.ToInt32(reader.Value);
			}
			else if (localName == "inc")
			{
				state.ad = Convert.ToInt32(reader.Value);
			}
			else if (localName == "page")
			{
				state.ae = Convert.ToInt32(reader.Value);
			}
			else if (localName == "val")
			{
				state.af = Convert.ToInt32(reader.Value);
			}
			else if (localName == "horiz")
			{
				state.ag = Convert.ToInt32(reader.Value);
			}
			else if (localName == "dropStyle")
			{
				state.ah = reader.Value;
			}
			else if (localName == "sel")
			{
				state.ai = Convert.ToInt32(reader.Value);
			}
			else if (localName == "dropLines")
			{
				state.aj = Convert.ToInt32(reader.Value);
			}
			else if (localName == "fmlaRange")
			{
				state.ak = reader.Value;
			}
			else if (localName == "multiSel")
			{
				ParseMultiSel(reader.Value, state.al);
			}
			else if (localName == "seltype")
			{
				state.am = ParseSelType(reader.Value);
			}
		}
		if (reader.IsEmptyElement)
		{
			return;
		}
		int depth = reader.Depth;
		bool started = false;
		while (reader.Read())
		{
			if (reader.Depth <= depth && started)
			{
				break;
			}
			if (reader.NodeType == XmlNodeType.Element)
			{
				started = true;
				if (reader.LocalName == "itemLst")
				{
					ReadItemList(state.an, reader);
				}
			}
		}
	}

	private static void ReadItemList(List<ListItemData> items, XmlReader reader)
	{
		if (reader.IsEmptyElement)
		{
			return;
		}
		int depth = reader.Depth;
		bool started = false;
		while (reader.Read())
		{
			if (reader.Depth <= depth && started)
			{
				break;
			}
			if (reader.NodeType == XmlNodeType.Element)
			{
				started = true;
				if (reader.LocalName == "item")
				{
					items.Add(ReadItem(reader));
				}
			}
		}
	}

	private static ListItemData ReadItem(XmlReader reader)
	{
		ListItemData result = new ListItemData();
		while (reader.MoveToNextAttribute())
		{
			if (reader.Name == "val")
			{
				result.b = reader.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Unknown values become Single, which WriteSelType omits.
	/// </summary>
	private static SelectionType ParseSelType(string value)
	{
		if (value == "multi")
		{
			return SelectionType.Multi;
		}
		if (value == "extended")
		{
			return SelectionType.Extended;
		}
		return SelectionType.Single;
	}

	private static FormControlPrType ParseObjectType(string value)
	{
		switch (value)
		{
		case "Button":
			return FormControlPrType.Button;
		case "Radio":
			return FormControlPrType.Radio;
		case "GBox":
			return FormControlPrType.GBox;
		case "Label":
			return FormControlPrType.Label;
		case "Scroll":
			return FormControlPrType.Scroll;
		case "Drop":
			return FormControlPrType.Drop;
		case "CheckBox":
			return FormControlPrType.CheckBox;
		case "Spin":
			return FormControlPrType.Spin;
		case "List":
			return FormControlPrType.List;
		default:
			// An objectType outside these nine throws, so an unknown control kind fails the whole
			// read rather than being skipped.
			throw new NotSupportedException("FIXME: ctrlProps!<formControlPr>.@objectType=" + value);
		}
	}

	/// <summary>
	/// An explicit "Unchecked" and an unknown value both become Unchecked. The writer omits
	/// Unchecked, so the attribute does not round-trip.
	/// </summary>
	private static gan ParseChecked(string value)
	{
		if (value == "Checked")
		{
			return gan.Checked;
		}
		if (value == "Mixed")
		{
			return gan.Mixed;
		}
		return gan.Unchecked;
	}

	private static void ParseMultiSel(string value, List<int> output)
	{
		// Parts that are not integers are skipped, so "1, x, 3" gives 1 and 3. Results are
		// appended, and the list is not cleared first.
		string[] array = value.Split(',');
		foreach (string part in array)
		{
			int result;
			if (int.TryParse(part, out result))
			{
				output.Add(result);
			}
		}
	}
}
/// <summary>
/// Writes an attribute only for values that are set, so a null nullable or a null string leaves the
/// attribute out.
/// </summary>
internal class FormControlWriter
{
	public static void Write(ControlSheetState state, Stream s)
	{
		using XmlWriter xmlWriter = XmlWriter.Create(s);
		xmlWriter.WriteStartDocument(standalone: true);
		xmlWriter.WriteStartElement("formControlPr", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
		WriteObjectType(state, xmlWriter);
		if (state.v.HasValue)
		{
			xmlWriter.WriteAttributeString("lockText", state.v.ToString());
		}
		if (state.w.HasValue)
		{
			xmlWriter.WriteAttributeString("firstButton", state.w.ToString());
		}
		if (state.x.HasValue)
		{
			xmlWriter.WriteAttributeString("noThreeD", state.x.ToString());
		}
		WriteChecked(state, xmlWriter);
		if (state.z.HasValue)
		{
			xmlWriter.WriteAttributeString("dx", state.z.ToString());
		}
		if (state.aa != null)
		{
			xmlWriter.WriteAttributeString("fmlaLink", state.aa);
		}
		if (state.ab.HasValue)
		{
			xmlWriter.WriteAttributeString("max", state.ab.ToString());
		}
		if (state.ac.HasValue)
		{
			xmlWriter.WriteAttributeString("min", state.ac.ToString());
		}
		if (state.ad.HasValue)
		{
			xmlWriter.WriteAttributeString("inc", state.ad.ToString());
		}
		if (state.ae.HasValue)
		{
			xmlWriter.WriteAttributeString("page", state.ae.ToString());
		}
		if (state.af.HasValue)
		{
			xmlWriter.WriteAttributeString("val", state.af.ToString());
		}
		if (state.ag.HasValue)
		{
			xmlWriter.WriteAttributeString("horiz", state.ag.ToString());
		}
		if (state.ah != null)
		{
			xmlWriter.WriteAttributeString("dropStyle", state.ah);
		}
		if (state.ai.HasValue)
		{
			xmlWriter.WriteAttributeString("sel", state.ai.ToString());
		}
		if (state.aj.HasValue)
		{
			xmlWriter.WriteAttributeString("dropLines", state.aj.ToString());
		}
		if (state.ak != null)
		{
			xmlWriter.WriteAttributeString("fmlaRange", state.ak);
		}
		if (state.al.Count > 0)
		{
			// The ", " separator reads back because int.TryParse accepts surrounding spaces.
			xmlWriter.WriteAttributeString("multiSel", string.Join(", ", state.al));
		}
		// Every attribute must be written before WriteItems, since XmlWriter throws on an
		// attribute after a child element.
		WriteSelType(state, xmlWriter);
		WriteItems(state, xmlWriter);
		xmlWriter.WriteEndElement();
	}

	private static void WriteSelType(ControlSheetState state, XmlWriter w)
	{
		switch (state.am)
		{
		case SelectionType.Multi:
			w.WriteAttributeString("seltype", "multi");
			break;
		case SelectionType.Extended:
			w.WriteAttributeString("seltype", "extended");
			break;
		}
	}

	private static void WriteChecked(ControlSheetState state, XmlWriter w)
	{
		switch (state.y)
		{
		case gan.Checked:
			w.WriteAttributeString("checked", "Checked");
			break;
		case gan.Mixed:
			w.WriteAttributeString("checked", "Mixed");
			break;
		}
	}

	/// <summary>
	/// An empty list writes no itemLst element at all.
	/// </summary>
	private static void WriteItems(ControlSheetState state, XmlWriter w)
	{
		if (state.an.Count <= 0)
		{
			return;
		}
		w.WriteStartElement("itemLst");
		foreach (ListItemData item in state.an)
		{
			w.WriteStartElement("item");
			w.WriteAttributeString("val", item.b);
			w.WriteEndElement();
		}
		w.WriteEndElement();
	}

	/// <summary>
	/// A value outside these nine cases writes no objectType attribute.
	/// </summary>
	private static void WriteObjectType(ControlSheetState state, XmlWriter w)
	{
		switch (state.u)
		{
		case FormControlPrType.Button:
			w.WriteAttributeString("objectType", "Button");
			break;
		case FormControlPrType.Radio:
			w.WriteAttributeString("objectType", "Radio");
			break;
		case FormControlPrType.GBox:
			w.WriteAttributeString("objectType", "GBox");
			break;
		case FormControlPrType.Label:
			w.WriteAttributeString("objectType", "Label");
			break;
		case FormControlPrType.Scroll:
			w.WriteAttributeString("objectType", "Scroll");
			break;
		case FormControlPrType.Drop:
			w.WriteAttributeString("objectType", "Drop");
			break;
		case FormControlPrType.CheckBox:
			w.WriteAttributeString("objectType", "CheckBox");
			break;
		case FormControlPrType.Spin:
			w.WriteAttributeString("objectType", "Spin");
			break;
		case FormControlPrType.List:
			w.WriteAttributeString("objectType", "List");
			break;
		}
	}
}
