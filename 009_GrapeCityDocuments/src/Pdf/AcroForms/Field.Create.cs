#nullable enable

using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	public abstract partial class Field
	{
		#region creation from a PDF dictionary

		/// <summary>
		/// Makes the field of a field dictionary read from a file, with its child fields and
		/// widgets. The class is chosen by the (inherited) FT and Ff entries.
		/// </summary>
		internal static Field? Create(EldeRaDocument doc, IPdfDict dict, Field? parent)
		{
			var type = GetInheritedType(dict, parent);
			var flags = (FieldFlags)GetInheritedInt(dict, FieldNames.Ff, parent);
			Field field;
			switch (type)
			{
				case FieldType.Tx:
					field = new TextField(dict);
					break;
				case FieldType.Btn:
					if ((flags & FieldFlags.Pushbutton) != 0)
						field = new PushButtonField(dict);
					else if ((flags & FieldFlags.Radio) != 0)
						field = new RadioButtonField(dict);
					else
						field = new CheckBoxField(dict);
					break;
				case FieldType.Ch:
					if ((flags & FieldFlags.Combo) != 0)
						field = new ComboBoxField(dict);
					else
						field = new ListBoxField(dict);
					break;
				case FieldType.Sig:
					field = new SignatureField(dict);
					break;
				default:
					field = new GroupField(dict);
					break;
			}
			field.m_Doc = doc;
			field.m_Parent = parent;
			field.m_TypeX = type;
			field.m_FlagsX = flags;
			doc.AddParsedObject(dict, field);

			// A field dictionary that is also a widget annotation (no Kids) shows itself.
			if (IsWidget(dict))
				field.Widgets.InternalAdd(new WidgetAnnotation(dict, field));

			if (dict.TryGet<IPdfArray>(PdfName.Std.Kids, out var kids, true))
			{
				int count = kids.Count();
				for (int i = 0; i < count; i++)
				{
					if (!kids.TryGet<IPdfDict>(i, out var kid, true))
						continue;
					// A kid with a partial name, or one that is no widget, is a child field;
					// the others are the widgets of this field.
					if (kid.ContainsKey(PdfName.Std.T) || !IsWidget(kid))
					{
						var child = Create(doc, kid, field);
						if (child != null)
							field.Children.InternalAdd(child);
					}
					else
					{
						// The widget is registered, so the page's Annots give this wrapper too.
						var widget = new WidgetAnnotation(kid, field);
						doc.AddParsedObject(kid, widget);
						field.Widgets.InternalAdd(widget);
					}
				}
			}
			return field;
		}

		private static bool IsWidget(IPdfDict dict)
		{
			var subtype = dict.Get<IPdfName>(PdfName.Std.Subtype, true);
			return subtype != null && subtype.Name == AnnotNames.Widget;
		}

		private static FieldType GetInheritedType(IPdfDict dict, Field? parent)
		{
			var ft = dict.Get<IPdfName>(FieldNames.FT, true);
			if (ft == null)
				return parent?.FieldTypeX ?? FieldType.None;
			var name = ft.AsString();
			if (name == "Btn") return FieldType.Btn;
			if (name == "Tx") return FieldType.Tx;
			if (name == "Ch") return FieldType.Ch;
			if (name == "Sig") return FieldType.Sig;
			return FieldType.None;
		}

		private static int GetInheritedInt(IPdfDict dict, PdfName key, Field? parent)
		{
			if (dict.TryGetInt(key, out var value))
				return value;
			return parent == null ? 0 : (int)parent.m_FlagsX;
		}

		#endregion
	}
}
