#nullable enable

using System;
using System.Collections.ObjectModel;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
	/// <summary>
	/// A widget annotation: the part of a form field shown on a page.
	/// </summary>
	public partial class WidgetAnnotation : AnnotationBase
	{
		private Field? m_Field;
		private Border? m_Border;

		internal WidgetAnnotation(IPdfDict? dict, Field? field) : base(dict)
		{
			m_Field = field;
		}

		/// <summary>Initializes a new instance of the <see cref="WidgetAnnotation"/> class.</summary>
		public WidgetAnnotation() : base(AnnotNames.Widget)
		{
		}

		/// <summary>Gets the field the widget belongs to.</summary>
		public Field? Field
		{
			get => m_Field;
			internal set => m_Field = value;
		}

		/// <summary>Gets the border of the widget (from BS and MK).</summary>
		public Border Border => m_Border ??= Border.FromDict(m_PdfObject);

		/// <summary>
		/// Shows the field's value on a button widget: the state whose name equals the value, else
		/// Off.
		/// </summary>
		internal void UpdateAcroformValue()
		{
			var value = m_Field?.PdfValue as IPdfName;
			var normal = GetAppearance(PdfName.Std.N);
			if (normal == null)
				return;
			if (value != null && normal.ContainsKey(value.Name))
				m_AppearanceState = value.Name;
			else if (normal.ContainsKey(PdfName.Std.Off))
				m_AppearanceState = PdfName.Std.Off;
		}
	}

	/// <summary>
	/// The widgets of a field.
	/// </summary>
	public class WidgetAnnotationCollection : Collection<WidgetAnnotation>
	{
		private readonly Field m_Field;

		internal WidgetAnnotationCollection(Field field)
		{
			m_Field = field;
		}

		/// <summary>Adds a widget read from a file.</summary>
		internal void InternalAdd(WidgetAnnotation widget)
		{
			widget.Field = m_Field;
			Items.Add(widget);
		}

		protected override void InsertItem(int index, WidgetAnnotation item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			item.Field = m_Field;
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, WidgetAnnotation item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			this[index].Field = null;
			item.Field = m_Field;
			base.SetItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			this[index].Field = null;
			base.RemoveItem(index);
		}
	}
}
