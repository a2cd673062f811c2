#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	/// <summary>
	/// The names of field dictionaries' entries (PDF 1.7, 12.7.3).
	/// </summary>
	internal static class FieldNames
	{
		internal static readonly PdfName FT = PdfName.GetOrCreate("FT");
		internal static readonly PdfName Ff = PdfName.GetOrCreate("Ff");
		internal static readonly PdfName TU = PdfName.GetOrCreate("TU");
		internal static readonly PdfName MaxLen = PdfName.GetOrCreate("MaxLen");
	}

	/// <summary>
	/// The field types of the FT entry of a field dictionary.
	/// </summary>
	internal enum FieldType
	{
		/// <summary>No FT entry (a field that only groups its children).</summary>
		None,
		/// <summary>Buttons: push buttons, check boxes, radio buttons.</summary>
		Btn,
		/// <summary>Text fields.</summary>
		Tx,
		/// <summary>Choice fields: list boxes and combo boxes.</summary>
		Ch,
		/// <summary>Signature fields.</summary>
		Sig,
	}

	/// <summary>
	/// The bits of the Ff entry of a field dictionary (PDF 1.7, tables 221, 226, 228 and 230).
	/// </summary>
	[Flags]
	internal enum FieldFlags
	{
		None = 0,
		ReadOnly = 1 << 0,
		Required = 1 << 1,
		NoExport = 1 << 2,
		Multiline = 1 << 12,
		Password = 1 << 13,
		NoToggleToOff = 1 << 14,
		Radio = 1 << 15,
		Pushbutton = 1 << 16,
		Combo = 1 << 17,
		Edit = 1 << 18,
		Sort = 1 << 19,
		FileSelect = 1 << 20,
		MultiSelect = 1 << 21,
		DoNotSpellCheck = 1 << 22,
		DoNotScroll = 1 << 23,
		Comb = 1 << 24,
		RichText = 1 << 25,
		RadiosInUnison = 1 << 25,
		CommitOnSelChange = 1 << 26,
	}

	/// <summary>
	/// Base class of the fields of an AcroForm. A field has a partial name, a value (V) and a
	/// default value (DV), flags (Ff), child fields and the widget annotations that show it on
	/// pages. FT, Ff, V and DV are inherited from the parent field when the field has none.
	/// </summary>
	public abstract partial class Field : PdfDictWrapper
	{
		/// <summary>The field type a new field is written with.</summary>
		private protected FieldType m_TypeX;
		/// <summary>The flags a new field is written with.</summary>
		private protected FieldFlags m_FlagsX;
		/// <summary>True when the widgets were set from the current value (see UpdtCrtDw).</summary>
		private protected bool m_HasCrtDw;
		/// <summary>True when the default value was read and cached.</summary>
		private protected bool m_HasDefaultValue;

		private FieldCollection? m_Children;
		private WidgetAnnotationCollection? m_Widgets;
		private Field? m_Parent;
		private EldeRaDocument? m_Doc;
		private bool m_AppearanceInvalid;
		private int m_CalculationOrderIndex = -1;

		internal Field(IPdfDict? dict) : base(dict ?? new PdfDictObject())
		{
		}

		/// <summary>Initializes a new instance of the <see cref="Field"/> class.</summary>
		protected Field() : base(new PdfDictObject())
		{
		}


		#region PdfWrapperBase

		/// <summary>
		/// Makes an empty field of the same class, filled by <see cref="MergeInto"/>.
		/// </summary>
		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
		{
			var field = (Field)MemberwiseClone();
			field.m_Children = null;
			field.m_Widgets = null;
			field.m_Parent = null;
			field.m_Doc = null;
			return field;
		}

		private protected override void MergeInto(PdfWrapperBase source, MergeDocumentsData mergeData)
		{
			base.MergeInto(source, mergeData);
			var src = (Field)source;
			m_TypeX = src.m_TypeX;
			m_FlagsX = src.m_FlagsX;
			m_CalculationOrderIndex = src.m_CalculationOrderIndex;
		}

		#endregion

		#region tree

		/// <summary>Gets the document of the field, or null when it is in none.</summary>
		public EldeRaDocument? Doc => m_Doc ?? m_Parent?.Doc;

		internal void SetDoc(EldeRaDocument? doc) => m_Doc = doc;

		/// <summary>Gets the parent field, or null for a top level field.</summary>
		public Field? Parent
		{
			get => m_Parent;
			internal set => m_Parent = value;
		}

		/// <summary>Gets the child fields.</summary>
		public FieldCollection Children => m_Children ??= new FieldCollection(this);

		/// <summary>Gets the widget annotations that show the field on pages.</summary>
		public WidgetAnnotationCollection Widgets => m_Widgets ??= new WidgetAnnotationCollection(this);

		/// <summary>
		/// Returns true when a widget of the field or of one of its children lies on the page.
		/// </summary>
		internal static bool PageContains(Field field, Page page)
		{
			foreach (var w in field.Widgets)
				if (w.Page == page)
					return true;
			foreach (var c in field.Children)
				if (PageContains(c, page))
					return true;
			return false;
		}

		#endregion

		#region entries

		internal FieldType FieldTypeX => m_TypeX;

		/// <summary>Gets or sets the partial name of the field (T).</summary>
		public string? Name
		{
			get => m_PdfObject.GetString(PdfName.Std.T, null);
			set
			{
				if (string.IsNullOrEmpty(value))
					m_PdfObject.Remove(PdfName.Std.T);
				else
					m_PdfObject.SetString(PdfName.Std.T, value);
			}
		}

		/// <summary>Gets the full name of the field: the partial names from the top, joined with dots.</summary>
		public string? FullName
		{
			get
			{
				var name = Name;
				var parentName = m_Parent?.FullName;
				if (string.IsNullOrEmpty(parentName))
					return name;
				return string.IsNullOrEmpty(name) ? parentName : parentName + "." + name;
			}
		}

		/// <summary>Gets or sets the alternate (user interface) name of the field (TU).</summary>
		public string? AlternateName
		{
			get => m_PdfObject.GetString(FieldNames.TU, null);
			set => m_PdfObject.SetString(FieldNames.TU, value);
		}

		/// <summary>Gets or sets the flags of the field (Ff).</summary>
		internal FieldFlags Flags
		{
			get => m_FlagsX;
			set
			{
				m_FlagsX = value;
				m_PdfObject.SetInt(FieldNames.Ff, (int)value, 0);
			}
		}

		internal bool HasFlag(FieldFlags flag) => (m_FlagsX & flag) == flag;

		internal void SetFlag(FieldFlags flag, bool value)
		{
			Flags = value ? (m_FlagsX | flag) : (m_FlagsX & ~flag);
		}

		/// <summary>Gets or sets whether the user may not change the value.</summary>
		public bool ReadOnly
		{
			get => HasFlag(FieldFlags.ReadOnly);
			set => SetFlag(FieldFlags.ReadOnly, value);
		}

		/// <summary>Gets or sets whether the field must have a value when the form is submitted.</summary>
		public bool Required
		{
			get => HasFlag(FieldFlags.Required);
			set => SetFlag(FieldFlags.Required, value);
		}

		/// <summary>Gets or sets whether the field is left out when the form is submitted.</summary>
		public bool NoExport
		{
			get => HasFlag(FieldFlags.NoExport);
			set => SetFlag(FieldFlags.NoExport, value);
		}

		/// <summary>Returns true when the field has an additional action (AA) under the key.</summary>
		internal bool HasAdditionalAction(PdfName key)
		{
			return m_PdfObject.TryGet<IPdfDict>(PdfName.Std.AA, out var aa, true) && aa.ContainsKey(key);
		}

		/// <summary>Gets or sets the index of the field in the calculation order, or -1.</summary>
		internal int CalculationOrderIndex
		{
			get => m_CalculationOrderIndex;
			set => m_CalculationOrderIndex = value;
		}

		/// <summary>Gets the index of the field in the calculation order, or -1.</summary>
		internal int CalculationIndex => m_CalculationOrderIndex;

		#endregion

		#region value

		/// <summary>
		/// Gets or sets the value (V) as a PDF object; a field without one takes its parent's.
		/// </summary>
		internal IPdfObject? PdfValue
		{
			get
			{
				if (m_PdfObject.TryGet<IPdfObject>(PdfName.Std.V, out var v, true))
					return v;
				return m_Parent?.PdfValue;
			}
			set
			{
				if (value == null)
					m_PdfObject.Remove(PdfName.Std.V);
				else
					m_PdfObject.Set(PdfName.Std.V, value);
				ApplyValueToWidgets(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the default value (DV) as a PDF object; a field without one takes its
		/// parent's.
		/// </summary>
		internal IPdfObject? PdfDefaultValue
		{
			get
			{
				if (m_PdfObject.TryGet<IPdfObject>(PdfName.Std.DV, out var v, true))
					return v;
				return m_Parent?.PdfDefaultValue;
			}
			set
			{
				if (value == null)
					m_PdfObject.Remove(PdfName.Std.DV);
				else
					m_PdfObject.Set(PdfName.Std.DV, value);
				m_HasDefaultValue = false;
			}
		}

		/// <summary>
		/// Gets the value a field without V is taken to have: the default value, else the
		/// field's empty value.
		/// </summary>
		internal IPdfObject? GetDefaultPdfValue()
		{
			return PdfDefaultValue ?? GetEmptyValue();
		}

		/// <summary>The value of a field that has none; null when the field has no such value.</summary>
		internal virtual IPdfObject? GetEmptyValue() => null;

		/// <summary>The value of a button that is off; null for other fields.</summary>
		internal virtual IPdfObject? GetOffValue() => null;

		/// <summary>
		/// Converts values read from form data (XML, XFDF) to the field's PDF value; returns
		/// false when they do not fit the field.
		/// </summary>
		internal virtual bool TryParseValue(IList<string> vs, out IPdfObject? value)
		{
			if (vs.Count == 1)
			{
				value = PdfString.FromString(vs[0]);
				return true;
			}
			value = PdfArray.CreateStringsArray(vs, true);
			return vs.Count > 1;
		}

		/// <summary>
		/// Converts values read from form data to the field's value; an empty list clears it.
		/// </summary>
		internal bool SetPdfValue(List<string> values, out IPdfObject? newValue)
		{
			if (values.Count == 0)
			{
				newValue = null;
				return true;
			}
			return TryParseValue(values, out newValue);
		}

		/// <summary>Converts a value given in the API to a PDF object.</summary>
		private protected virtual IPdfObject? ToPdfValue(object? value)
		{
			if (value == null)
				return null;
			if (value is IPdfObject o)
				return o;
			return PdfString.FromString(value.ToString());
		}

		/// <summary>Converts a PDF value to the value given by the API.</summary>
		private protected virtual object? FromPdfValue(IPdfObject? value)
		{
			if (value is IPdfString s)
				return s.AsString();
			if (value is IPdfName n)
				return n.AsString();
			if (value is IPdfNumber num)
				return num.AsDouble();
			return null;
		}

		/// <summary>Shows a new value on the widgets; buttons set their appearance states.</summary>
		private protected virtual void ApplyValueToWidgets(IPdfObject? value)
		{
			UpdtCrtDw(value);
		}

		/// <summary>Notes that the widgets now show the value.</summary>
		private protected void UpdtCrtDw(IPdfObject? value)
		{
			m_HasCrtDw = true;
		}

		internal object? GetValue() => FromPdfValue(PdfValue);

		internal void SetValue(object? value) => PdfValue = ToPdfValue(value);

		internal object? GetDefaultValue() => FromPdfValue(PdfDefaultValue);

		internal void SetDefaultValue(object? value) => PdfDefaultValue = ToPdfValue(value);

		#endregion

		#region appearance and update

		/// <summary>Marks the appearances of the widgets as out of date.</summary>
		internal void Invalidate()
		{
			m_AppearanceInvalid = true;
		}

		/// <summary>
		/// Brings the appearances of the widgets in line with the value when the value was
		/// changed since they were made; a field read from a file keeps its appearances.
		/// </summary>
		internal void UpdateAppearanceIfRequired()
		{
			if (!m_AppearanceInvalid)
				return;
			ApplyValueToWidgets(PdfValue);
			m_AppearanceInvalid = false;
		}

		/// <summary>Writes the state of the field that is kept outside its dictionary.</summary>
		internal virtual void UpdatePdfObject()
		{
			if (m_TypeX != FieldType.None && !m_PdfObject.ContainsKey(FieldNames.FT) && m_Parent?.m_TypeX != m_TypeX)
				m_PdfObject.Set(FieldNames.FT, PdfName.GetOrCreate(m_TypeX.ToString()));
			if (m_FlagsX != FieldFlags.None && !m_PdfObject.ContainsKey(FieldNames.Ff))
				m_PdfObject.SetInt(FieldNames.Ff, (int)m_FlagsX, 0);
		}

		/// <summary>Writes the field, its children and widgets before the document is saved.</summary>
		internal void UpdateValue()
		{
			UpdatePdfObject();
			UpdateAppearanceIfRequired();
			if (m_Children != null && m_Children.Count > 0)
			{
				var kids = new PdfArray();
				foreach (var c in m_Children)
				{
					c.Parent = this;
					c.m_PdfObject.Set(PdfName.Std.Parent, this);
					kids.Add(c);
					c.UpdateValue();
				}
				foreach (var w in Widgets)
					if (!ReferenceEquals(w.PdfObject, PdfObject))
						kids.Add(w);
				m_PdfObject.Set(PdfName.Std.Kids, kids);
			}
			else if (m_Widgets != null && (m_Widgets.Count > 1 || (m_Widgets.Count == 1 && !ReferenceEquals(m_Widgets[0].PdfObject, PdfObject))))
			{
				var kids = new PdfArray();
				foreach (var w in m_Widgets)
					kids.Add(w);
				m_PdfObject.Set(PdfName.Std.Kids, kids);
			}
			if (m_Parent == null)
				m_PdfObject.Remove(PdfName.Std.Parent);
		}

		/// <summary>Checks the field and its children after the form was read.</summary>
		internal void Validate()
		{
			if (m_Widgets != null)
				foreach (var w in m_Widgets)
					w.Field = this;
			if (m_Children != null)
				foreach (var c in m_Children)
				{
					c.Parent = this;
					c.Validate();
				}
		}

		#endregion
	}

	/// <summary>
	/// A field that has no type of its own: it groups child fields under a partial name.
	/// </summary>
	internal class GroupField : Field
	{
		internal GroupField(IPdfDict? dict) : base(dict)
		{
		}
	}

	/// <summary>
	/// The fields of a form (top level) or of a field (its children).
	/// </summary>
	public partial class FieldCollection : Collection<Field>
	{
		private readonly PdfDictWrapper m_Owner;

		/// <summary>Makes the collection of the top level fields of a form, or of a field's children.</summary>
		internal FieldCollection(PdfDictWrapper owner)
		{
			m_Owner = owner;
		}

		/// <summary>Gives a field added to a form the form's document.</summary>
		partial void SetOwnerDoc(Field item);

		/// <summary>Set when fields were added or removed since the form was read.</summary>
		internal bool Changed { get; set; }

		private Field? OwnerField => m_Owner as Field;

		/// <summary>Adds a field read from a file, without marking the collection as changed.</summary>
		internal void InternalAdd(Field field)
		{
			field.Parent = OwnerField;
			Items.Add(field);
		}

		protected override void InsertItem(int index, Field item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			item.Parent = OwnerField;
			SetOwnerDoc(item);
			base.InsertItem(index, item);
			Changed = true;
		}

		protected override void SetItem(int index, Field item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			this[index].Parent = null;
			item.Parent = OwnerField;
			base.SetItem(index, item);
			Changed = true;
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
			Changed = true;
		}

		protected override void ClearItems()
		{
			foreach (var f in this)
				f.Parent = null;
			base.ClearItems();
			Changed = true;
		}

		/// <summary>
		/// Finds a field by its full name (partial names joined with dots) among these fields and
		/// their children; returns null when there is none.
		/// </summary>
		public Field? FindByName(string name)
		{
			var found = new List<Field>();
			FindByName(name, found);
			return found.Count > 0 ? found[0] : null;
		}

		/// <summary>Adds to the list all fields with the full name, at any depth.</summary>
		internal void FindByName(string name, List<Field> result)
		{
			foreach (var f in this)
			{
				if (f.FullName == name)
					result.Add(f);
				f.Children.FindByName(name, result);
			}
		}

		/// <summary>Returns true when there is a signature field at any depth.</summary>
		internal bool HasSignatures()
		{
			foreach (var f in this)
				if (f is SignatureField || f.Children.HasSignatures())
					return true;
			return false;
		}

		/// <summary>Returns true when a signed signature field is found at any depth.</summary>
		internal bool AppendOnlySignature()
		{
			foreach (var f in this)
				if ((f is SignatureField sf && sf.IsSigned) || f.Children.AppendOnlySignature())
					return true;
			return false;
		}
	}
}
