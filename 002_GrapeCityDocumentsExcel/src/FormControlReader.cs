/*
 * Converts the formControlPr XML of a form control's property part to and from a FormControlState.
 * Reading walks the stream to the first formControlPr element and copies each known attribute into
 * the state through small parsers for flags, enums and selection lists. It then collects the text
 * of every item inside an itemLst child. Writing emits the same attributes in a fixed order and
 * skips any unset nullable, any null string and the default enum values, so a written state read
 * back lands on the same defaults. Unknown attributes are ignored on read, while an unknown
 * objectType stops the read with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel;

internal class FormControlReader
{
	/// <summary>
	/// Returns a fresh state on every call; if no formControlPr element turns up before the walk
	/// ends, the state comes back with its initial values.
	/// </summary>
	public static FormControlState Read(Stream s)
	{
		FormControlState controlState = new FormControlState();
		using (XmlReader xmlReader = XmlReader.Create(s))
		{
			if (xmlReader.IsEmptyElement)
			{
				return controlState;
			}
			// The walk records the starting depth and, once any element has been seen, stops when
			// the reader comes back to that depth or above.
			int depth = xmlReader.Depth;
			bool started = false;
			while (xmlReader.Read())
			{
				if (xmlReader.Depth <= depth && started)
				{
					break;
				}
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					started = true;
					// Only the first formControlPr is read; the loop breaks right after it.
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

	private static void ReadFormControlPr(FormControlState state, XmlReader reader)
	{
		// Attributes are matched by local name in any order, and names not listed are skipped.
		// Numeric ones go through Convert.ToInt32, which throws FormatException on text such as
		// "abc", so one bad value aborts the whole read.
		while (reader.MoveToNextAttribute())
		{
			string localName = reader.LocalName;
			if (localName == "objectType")
			{
				state.u = ParseObjectType(reader.Value);
			}
			else if (localName == "lockText")
			{
				state.v = ParseFlag(reader.Value);
			}
			else if (localName == "firstButton")
			{
				state.w = ParseFlag(reader.Value);
			}
			else if (localName == "noThreeD")
			{
				state.x = ParseFlag(reader.Value);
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
				state.ag = ParseFlag(reader.Value);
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
		// Same depth-bounded walk as in Read; each itemLst found feeds the same list an, so
		// several lists would be concatenated.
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

	/// <summary>
	/// Adds one entry per item child, in document order, to the list passed in; an empty itemLst
	/// adds nothing.
	/// </summary>
	private static void ReadItemList(List<FormItemText> items, XmlReader reader)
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

	/// <summary>
	/// Takes the val attribute as the item text; an item without val still yields an entry, with b
	/// left at its initial value.
	/// </summary>
	private static FormItemText ReadItem(XmlReader reader)
	{
		FormItemText result = new FormItemText();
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
	/// Matching is case-sensitive; anything but multi or extended, including an absent seltype,
	/// maps to Single, which the writer then omits.
	/// </summary>
	private static ListSelectionMode ParseSelType(string value)
	{
		if (value == "multi")
		{
			return ListSelectionMode.Multi;
		}
		if (value == "extended")
		{
			return ListSelectionMode.Extended;
		}
		return ListSelectionMode.Single;
	}

	/// <summary>
	/// Maps the nine recognised objectType names; any other value throws NotSupportedException,
	/// which ends the whole Read call.
	/// </summary>
	private static FormControlKind ParseObjectType(string value)
	{
		switch (value)
		{
		case "Button":
			return FormControlKind.Button;
		case "Radio":
			return FormControlKind.Radio;
		case "GBox":
			return FormControlKind.GBox;
		case "Label":
			return FormControlKind.Label;
		case "Scroll":
			return FormControlKind.Scroll;
		case "Drop":
			return FormControlKind.Drop;
		case "CheckBox":
			return FormControlKind.CheckBox;
		case "Spin":
			return FormControlKind.Spin;
		case "List":
			return FormControlKind.List;
		default:
			throw new NotSupportedException("FIXME: ctrlProps!<formControlPr>.@objectType=" + value);
		}
	}

	/// <summary>
	/// Checked and Mixed must match exactly; every other text becomes Unchecked, the value the
	/// writer leaves out.
	/// </summary>
	private static CheckState ParseChecked(string value)
	{
		if (value == "Checked")
		{
			return CheckState.Checked;
		}
		if (value == "Mixed")
		{
			return CheckState.Mixed;
		}
		return CheckState.Unchecked;
	}

	/// <summary>
	/// Accepts true or false with surrounding whitespace, giving 1 or 0; other text is passed to
	/// Convert.ToInt32, so "1" gives 1 and "yes" throws FormatException.
	/// </summary>
	private static int ParseFlag(string value)
	{
		string text = value.Trim();
		if (text == "true")
		{
			return 1;
		}
		if (text == "false")
		{
			return 0;
		}
		return Convert.ToInt32(value);
	}

	/// <summary>
	/// Splits on commas and keeps each part that int.TryParse accepts, so "1, 3,x" adds 1 and 3 and
	/// drops x; results are appended to output, which is not cleared first.
	/// </summary>
	private static void ParseMultiSel(string value, List<int> output)
	{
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
internal class FormControlWriter
{
	/// <summary>
	/// Writes a standalone XML declaration and one formControlPr root in the 2009/9 spreadsheetml
	/// main namespace; the using declaration disposes the writer on return, which flushes it to the
	/// stream.
	/// </summary>
	public static void Write(FormControlState state, Stream s)
	{
		using XmlWriter xmlWriter = XmlWriter.Create(s);
		xmlWriter.WriteStartDocument(standalone: true);
		xmlWriter.WriteStartElement("formControlPr", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
		WriteObjectType(state, xmlWriter);
		// Flags are written with int ToString, so 1 and 0 come out as "1" and "0", which ParseFlag
		// reads back through Convert.ToInt32.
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
		// The list is joined with ", ", so [1, 3] becomes "1, 3"; ParseMultiSel splits on the
		// comma and int.TryParse tolerates the leading space.
		if (state.al.Count > 0)
		{
			xmlWriter.WriteAttributeString("multiSel", string.Join(", ", state.al));
		}
		// seltype and checked are written only for non-default values, so Single and Unchecked
		// round-trip through the reader's defaults.
		WriteSelType(state, xmlWriter);
		WriteItems(state, xmlWriter);
		xmlWriter.WriteEndElement();
	}

	private static void WriteSelType(FormControlState state, XmlWriter w)
	{
		switch (state.am)
		{
		case ListSelectionMode.Multi:
			w.WriteAttributeString("seltype", "multi");
			break;
		case ListSelectionMode.Extended:
			w.WriteAttributeString("seltype", "extended");
			break;
		}
	}

	private static void WriteChecked(FormControlState state, XmlWriter w)
	{
		switch (state.y)
		{
		case CheckState.Checked:
			w.WriteAttributeString("checked", "Checked");
			break;
		case CheckState.Mixed:
			w.WriteAttributeString("checked", "Mixed");
			break;
		}
	}

	/// <summary>
	/// No itemLst element is written for an empty list; otherwise one item element with a val
	/// attribute per entry, in list order.
	/// </summary>
	private static void WriteItems(FormControlState state, XmlWriter w)
	{
		if (state.an.Count <= 0)
		{
			return;
		}
		w.WriteStartElement("itemLst");
		foreach (FormItemText item in state.an)
		{
			w.WriteStartElement("item");
			w.WriteAttributeString("val", item.b);
			w.WriteEndElement();
		}
		w.WriteEndElement();
	}

	/// <summary>
	/// A kind outside the nine listed produces no objectType attribute at all.
	/// </summary>
	private static void WriteObjectType(FormControlState state, XmlWriter w)
	{
		switch (state.u)
		{
		case FormControlKind.Button:
			w.WriteAttributeString("objectType", "Button");
			break;
		case FormControlKind.Radio:
			w.WriteAttributeString("objectType", "Radio");
			break;
		case FormControlKind.GBox:
			w.WriteAttributeString("objectType", "GBox");
			break;
		case FormControlKind.Label:
			w.WriteAttributeString("objectType", "Label");
			break;
		case FormControlKind.Scroll:
			w.WriteAttributeString("objectType", "Scroll");
			break;
		case FormControlKind.Drop:
			w.WriteAttributeString("objectType", "Drop");
			break;
		case FormControlKind.CheckBox:
			w.WriteAttributeString("objectType", "CheckBox");
			break;
		case FormControlKind.Spin:
			w.WriteAttributeString("objectType", "Spin");
			break;
		case FormControlKind.List:
			w.WriteAttributeString("objectType", "List");
			break;
		}
	}
}
