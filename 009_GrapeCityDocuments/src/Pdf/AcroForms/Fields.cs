#nullable enable

using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	/// <summary>Represents a text field (FT Tx).</summary>
	public class TextField : Field
	{
		internal TextField(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="TextField"/> class.</summary>
		public TextField() : base()
		{
			m_TypeX = FieldType.Tx;
		}

		internal override IPdfObject? GetEmptyValue() => PdfString.Empty;

		/// <summary>Gets or sets the text of the field; null when it has no value.</summary>
		public string? Value
		{
			get => GetValue() as string;
			set => SetValue(value);
		}

		/// <summary>Gets or sets the text of the field (the same as <see cref="Value"/>).</summary>
		public string? Text
		{
			get => Value;
			set => Value = value;
		}

		/// <summary>Gets or sets the default text of the field.</summary>
		public string? DefaultValue
		{
			get => GetDefaultValue() as string;
			set => SetDefaultValue(value);
		}

		/// <summary>Gets or sets the rich text value (RV), XHTML; null when there is none.</summary>
		public string? RichTextValue
		{
			get => m_PdfObject.GetString(PdfName.Std.RV, null);
			set
			{
				if (string.IsNullOrEmpty(value))
					m_PdfObject.Remove(PdfName.Std.RV);
				else
					m_PdfObject.SetString(PdfName.Std.RV, value);
			}
		}

		/// <summary>Gets or sets whether the text is shown as asterisks and not kept in the file.</summary>
		public bool Password
		{
			get => HasFlag(FieldFlags.Password);
			set => SetFlag(FieldFlags.Password, value);
		}

		/// <summary>Gets or sets whether the text may run over several lines.</summary>
		public bool Multiline
		{
			get => HasFlag(FieldFlags.Multiline);
			set => SetFlag(FieldFlags.Multiline, value);
		}

		/// <summary>Gets or sets the greatest length of the text (MaxLen); 0 for none.</summary>
		public int MaxLen
		{
			get => m_PdfObject.GetInt(FieldNames.MaxLen, 0);
			set => m_PdfObject.SetInt(FieldNames.MaxLen, value, 0);
		}
	}

	/// <summary>Represents a push button (FT Btn with the Pushbutton flag); it has no value.</summary>
	public class PushButtonField : Field
	{
		internal PushButtonField(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="PushButtonField"/> class.</summary>
		public PushButtonField() : base()
		{
			m_TypeX = FieldType.Btn;
			m_FlagsX = FieldFlags.Pushbutton;
		}

		internal override bool TryParseValue(IList<string> vs, out IPdfObject? value)
		{
			value = null;
			return false;
		}
	}

	/// <summary>
	/// Represents a group of radio buttons (FT Btn with the Radio flag): each widget is one
	/// button, and the value is the name of the appearance state of the checked one.
	/// </summary>
	public class RadioButtonField : Field
	{
		internal RadioButtonField(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="RadioButtonField"/> class.</summary>
		public RadioButtonField() : base()
		{
			m_TypeX = FieldType.Btn;
			m_FlagsX = FieldFlags.Radio | FieldFlags.NoToggleToOff;
		}

		internal override IPdfObject? GetOffValue() => PdfName.Std.Off;

		internal override bool TryParseValue(IList<string> vs, out IPdfObject? value)
		{
			value = null;
			if (vs.Count != 1)
				return false;
			if (!string.IsNullOrEmpty(vs[0]))
				value = PdfName.GetOrCreate(vs[0]);
			return true;
		}

		private protected override IPdfObject? ToPdfValue(object? value)
		{
			if (value == null)
				return null;
			if (value is IPdfName n)
				return n;
			// An index selects the on-state of that widget.
			if (value is int i)
			{
				if (i >= 0 && i < Widgets.Count && WidgetStateMatcher.TryGetCheckedAppearanceStreamNames(Widgets[i], out var on))
					return on;
				return PdfName.Std.Off;
			}
			return PdfName.GetOrCreate(value.ToString());
		}

		private protected override object? FromPdfValue(IPdfObject? value)
		{
			return (value as IPdfName)?.AsString();
		}

		private protected override void ApplyValueToWidgets(IPdfObject? value)
		{
			var name = (value as IPdfName)?.Name ?? PdfName.Std.Off;
			foreach (var wa in Widgets)
			{
				if (WidgetStateMatcher.TryGetCheckedAppearanceStreamNames(wa, out var on))
					wa.m_AppearanceState = on == name ? on : PdfName.Std.Off;
			}
			UpdtCrtDw(value);
		}

		/// <summary>Gets or sets the name of the checked button; null or Off when none is.</summary>
		public string? Value
		{
			get => GetValue() as string;
			set => SetValue(value);
		}
	}

	/// <summary>Represents a signature field (FT Sig); its value is the signature dictionary.</summary>
	public class SignatureField : Field
	{
		internal SignatureField(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="SignatureField"/> class.</summary>
		public SignatureField() : base()
		{
			m_TypeX = FieldType.Sig;
		}

		internal override bool TryParseValue(IList<string> vs, out IPdfObject? value)
		{
			value = null;
			return false;
		}

		/// <summary>Gets whether the field holds a signature.</summary>
		internal bool IsSigned => PdfValue is IPdfDict;

		/// <summary>
		/// Puts a signature in the field: its value (V) is the signature dictionary, written with
		/// the document (its contents are filled in when the document is saved).
		/// </summary>
		internal void SetSign(Security.Signature signature)
		{
			PdfValue = signature;
		}

		internal static readonly PdfName LockName = PdfName.GetOrCreate("Lock");

		/// <summary>
		/// Gets or sets the fields locked once this field is signed (the Lock entry of the field,
		/// PDF 32000-1 table 232); null when the field has none.
		/// </summary>
		public SignatureLockedFields? LockedFields
		{
			get => m_PdfObject.TryGet<IPdfDict>(LockName, out var d, true) && d != null
				? (d as SignatureLockedFields ?? new SignatureLockedFields(d))
				: null;
			set => m_PdfObject.Set(LockName, value == null ? null : (IPdfObject)value.PdfObject);
		}

		/// <summary>Gets the widget of the field, adding one when it has none.</summary>
		public WidgetAnnotation Widget
		{
			get
			{
				if (Widgets.Count <= 0)
					Widgets.Add(new WidgetAnnotation());
				return Widgets[0];
			}
		}
	}
}
