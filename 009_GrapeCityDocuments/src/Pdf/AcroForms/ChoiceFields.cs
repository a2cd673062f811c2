#nullable enable

using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	/// <summary>Represents a combo box (FT Ch with the Combo flag).</summary>
	public class ComboBoxField : ChoiceField
	{
		internal ComboBoxField(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ComboBoxField"/> class.</summary>
		public ComboBoxField() : base()
		{
			m_FlagsX = FieldFlags.Combo;
		}

		/// <summary>Gets or sets whether the user may type a value that is not in the list.</summary>
		public bool Editable
		{
			get => HasFlag(FieldFlags.Edit);
			set => SetFlag(FieldFlags.Edit, value);
		}

		/// <summary>Gets or sets the text of the combo box.</summary>
		public string? Text
		{
			get
			{
				var v = GetValue();
				if (v is int i)
					return i >= 0 && i < Items.Count ? Items[i].GetDisplayValue() : null;
				return v as string;
			}
			set => SetValue(value);
		}
	}

	/// <summary>Represents a list box (FT Ch without the Combo flag).</summary>
	public class ListBoxField : ChoiceField
	{
		internal ListBoxField(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ListBoxField"/> class.</summary>
		public ListBoxField() : base()
		{
		}

		/// <summary>Gets or sets whether several items may be selected.</summary>
		public bool MultiSelect
		{
			get => HasFlag(FieldFlags.MultiSelect);
			set => SetFlag(FieldFlags.MultiSelect, value);
		}

		/// <summary>Gets or sets the indexes of the selected items.</summary>
		public int[]? SelectedIndexes
		{
			get => ToIndexArray(GetValue());
			set => SetValue(value);
		}
	}

}
