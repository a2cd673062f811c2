#nullable enable

using System;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	/// <summary>Represents a list used to describe the items in <see cref="ChoiceFieldItem"/>.</summary>
	/// <remarks>The collection can be sorted after the <see cref="ChoiceFieldItem"/> has been added to the list.</remarks>
	public class ChoiceFieldItem
	{
		private string? m_Text;
		private string? m_Value;

		/// <summary>Initializes a new instance of the <see cref="ChoiceFieldItem"/> class.</summary>
		public ChoiceFieldItem()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ChoiceFieldItem"/> class with the specified <paramref name="text"/>.</summary>
		/// <param name="text">Default text.</param>
		public ChoiceFieldItem(string? text)
		{
			m_Text = text;
		}

		/// <summary>Initializes a new instance of the <see cref="ChoiceFieldItem"/> class with the specified <paramref name="text"/> and <paramref name="value"/>.</summary>
		/// <param name="text">Displaying text.</param>
		/// <param name="value">Internal name (shall not be displayed).</param>
		public ChoiceFieldItem(string? text, string? value)
		{
			m_Text = text;
			m_Value = value;
		}

		/// <summary>
		/// The export value wins over the display text whenever it is non-empty.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		internal string? GetDisplayValue()
		{
			if (!string.IsNullOrEmpty(m_Value))
			{
				return m_Value;
			}
			return m_Text;
		}

		/// <summary>Creates a copy of this <see cref="ChoiceFieldItem"/> class.</summary>
		public ChoiceFieldItem Clone()
		{
			return new ChoiceFieldItem(m_Text, m_Value);
		}

		/// <summary>Gets or sets the text displayed on the field.</summary>
		public string? Text
		{
			get { return m_Text; }
			set {  m_Text = value; }
		}

		/// <summary>Gets or sets the option's export value. If the value is not specified, the text displayed on the field shall be used as the export value.</summary>
		/// <value>An internal name (shall not be displayed).</value>
		public string? Value
		{
			get { return m_Value; }
			set {  m_Value = value; }
		}
	}

	/// <summary>Represents the choice form field.</summary>
	public abstract class ChoiceField : Field
	{
		/// <summary>
		/// Item height used for layout, in points.
		/// </summary>
		internal const float DefaultItemHeight = 9f;

		/// <summary>
		/// Stays null until Items is first read, so an unread Opt array is never rewritten.
		/// </summary>
		private ObservableCollectionEx<ChoiceFieldItem> m_Items;	// May be null

		internal static readonly GrapeCity.Documents.Text.Font DefaultFont = WidgetStateMatcher.ListBoxFont;

		internal ChoiceField(IPdfDict? dict) : base(dict)
		{

		}

		/// <summary>Initializes a new instance of the <see cref="ChoiceField"/> class.</summary>
		public ChoiceField() : base()
		{
			m_TypeX = FieldType.Ch;
		}

		private protected override void MergeInto(PdfWrapperBase obj, MergeDocumentsData mergeData)
		{
			base.MergeInto(obj, mergeData);

            if (obj is ChoiceField choice)
			{
				// A null source list resets the lazy cache; otherwise the items are cloned one by
				// one into a list of the copy's own (the shallow copy shares the source's list).
				if (choice.m_Items == null)
				{
					m_Items = null;
				}
				else
				{
					m_Items = null;
					Items.Clear();
					foreach (var item in choice.m_Items)
					{
						m_Items.Add(item.Clone());
					}
				}
			}
		}

		internal override void UpdatePdfObject()
		{
			base.UpdatePdfObject();
			if (m_PdfObject.Changed || m_Items!=null && m_Items.Changed)
			{
				var items = Items;	// Ok if items is empty!
				if (items.Count > 0)
				{
					if (items.Changed)
					{
						// When any item has an export value, every item is written as a pair of
						// export value and text; otherwise as a plain text string.
						bool hasValue = (items.FirstOrDefault((i) => !string.IsNullOrEmpty(i.Value)) != null);
						var opt = new PdfArray(items.Count);
						if (hasValue)
						{
							foreach (var item in items)
							{
								opt.Add(new PdfArray(new IPdfObject[] { PdfString.FromString(item.Value), PdfString.FromString(item.Text) }));
							}
						}
						else
						{
							foreach (var item in items)
							{
								opt.Add(new PdfString(item.Text));
							}
						}
						m_PdfObject.Set(PdfName.Std.Opt, opt);
					}
					// Selection indexes are written only for multi-select fields whose value is an
					// array; an empty list of indexes is written as null.
					int[] indexes = null;
					if (HasFlag(FieldFlags.MultiSelect))
					{
						if (PdfValue is IPdfArray pv)
						{
							indexes = ChoiceOptions.PdfValueToIndexes(this, pv);
							if (indexes != null && indexes.Length == 0)
							{
								indexes = null;
							}
						}
					}
					m_PdfObject.SetIntArray(PdfName.Std.I, indexes);
				}
				else
				{
					m_PdfObject.Remove(PdfName.Std.Opt);
					m_PdfObject.Remove(PdfName.Std.I);
				}
			}
		}

		private ObservableCollectionEx<ChoiceFieldItem> ReadItems()
		{
			// Always returns a list, even with no Opt, so Items is never null.
			var chl = new ObservableCollectionEx<ChoiceFieldItem>();	// must be initialized, even if no items present
			if (m_PdfObject.TryGet<IPdfArray>(PdfName.Std.Opt, out var opt, true))
			{
				int count = opt.Count();
				if (count > 0)
				{
					chl.BeginUpdate();
					for (int i = 0; i < count; i++)
					{
						var item = new ChoiceFieldItem();
						// An entry that is neither a string nor a two-string array still adds an
						// empty item, so item indexes stay aligned with Opt.
						if (opt.TryGet<IPdfString>(i, out var icf, false))
						{
							item.Text = icf.AsString();
						}
						else if (opt.TryGetArray<IPdfString>(i, out var ss, false) && ss.Length == 2)
						{
							item.Value = ss[0].AsString();
							item.Text = ss[1].AsString();
						}
						chl.Add(item);
					}
					chl.EndUpdate();
				}
			}
            // Subscribing after EndUpdate keeps the initial load from marking the field as
            // changed.
            chl.CollectionChanged += OnItemsCollectionChanged;
			return chl;
		}

		private void OnItemsCollectionChanged(object sender, EventArgs e)
		{
			m_PdfObject.Changed = true;
			Invalidate();
		}

		internal override IPdfObject GetEmptyValue()
		{
			return PdfString.Empty;
		}

		internal override bool TryParseValue(IList<string> vs, out IPdfObject value)
		{
			// One string is stored as a text value, more than one as an array of strings.
			if (vs.Count == 1)
			{
				value = PdfString.FromString(vs[0]);
			}
			else
			{
				value = PdfArray.CreateStringsArray(vs, true);
			}
			return true;
		}

		private protected override IPdfObject? ToPdfValue(Object? value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is IPdfString s)
			{
				return s;
			}
			if (value is IPdfArray a)
			{
				return a;
			}
			// An index out of range yields null instead of throwing; in an index array,
			// out-of-range entries are left out.
			if (value is int i)
			{
				var items = Items;
				if (i >= 0 && i < items.Count)
				{
					return PdfString.FromString(items[i].GetDisplayValue());
				}
				return null;
			}
            if (value is int[] ii)
            {
                var items = Items;
                PdfArray a2 = new PdfArray();
                foreach (var j in ii)
                {
                    if (j >= 0 && j < items.Count)
                    {
                        a2.Add(PdfString.FromString(items[j].GetDisplayValue()));
                    }
                }
                return a2;
            }
            if (value is string v)
			{
				return PdfString.FromString(v);
			}
			return null;
		}

		private protected override object? FromPdfValue(IPdfObject? value)
        {
			if (value == null)
			{
				return null;
			}
			var s = value as IPdfString;
			if (s != null)
			{
				// Text that matches an item returns the item's index; text that matches none is
				// returned as the string.
				var i = ChoiceOptions.TextIndex(this, s.AsString());
				if (i == -1)
				{
					return s.AsString();
				}
				return i;
			}
			var pdfArray = value as IPdfArray;
			if (pdfArray != null)
			{
				return ChoiceOptions.PdfValueToIndexes(this, pdfArray);
			}
			return null;
		}

        /// <summary>
        /// Converts a value of the field to the index of an item.
        /// </summary>
        /// <param name="value">The value of the field.</param>
        /// <returns>The index of the item, or -1.</returns>
        internal int GetIndexFromValue(Object? value)
		{
			var s = value as string;
			if (s != null)
			{
                return ChoiceOptions.TextIndex(this, s);
			}
			if (value is int i)
			{
				return i;
			}
            var ii = value as int[];
            // For an array of indexes, the first one is used; an empty array gives -1.
            if ((ii!= null)&&(ii.Length!=0))
            {
                return ii[0];
            }
			return -1;
        }

        /// <summary>
        /// Returns null for values that are neither an int nor an int array.
        /// </summary>
        internal static int[] ToIndexArray(Object? value)
        {

            if (value is int i)
            {
                return new[] { i };
            }
            var ii = value as int[];
            return ii;
        }

        /// <summary>Retrieves or creates  <see cref="WidgetAnnotation"/> of the field.</summary>
        /// <remarks>The <see cref="Widget"/> field must have one widget at least. If no widget, new one is added with the <see cref="WidgetAnnotation.Border.Style"/> defined as <see cref="BorderStyle.Solid"/>.</remarks>
        public WidgetAnnotation Widget
		{
			get
			{
				// Reading Widget on a field with no widgets adds one with a solid border.
				if (Widgets.Count <= 0)
				{
					var w = new WidgetAnnotation();
					w.Border.Style = BorderStyle.Solid;
                    Widgets.Add(w);
				}
				return Widgets[0];
			}
		}

		/// <summary>
		/// Gets the items of the combo box.
		/// </summary>
		/// <remarks>The method <see cref="Sort(IComparer{ChoiceFieldItem})"/> can be invoked any time to sort the <see cref="ChoiceFieldItem"/> objects.
		/// The <see cref="ChoiceFieldItem"/> objects are not added or removed.</remarks>
		public ObservableCollectionEx<ChoiceFieldItem> Items
		{
			get
			{
                // Lazy fetching
				if (m_Items == null)
				{
					m_Items = ReadItems();
				}
				return m_Items;
			}
		}

		/// <summary>Gets or sets the index of the selected item.</summary>
		/// <value>
		/// <para>The index of the selected item in <see cref="Items"/> collection; -1 if no items is selected.</para>
		/// </value>
		/// <remarks>
		/// <para>The root cause of this property is the same as of <see cref="TextField.Text"/> property. See the Remarks for the <see cref="TextField.Text"/> property.</para>
		/// </remarks>
		public int SelectedIndex
		{
			get
			{
				return GetIndexFromValue(GetValue());
			}
			set
			{
                SetValue(value);
			}
		}

		/// <summary>Gets or sets the index of the selected item by default.</summary>
		/// <value>
		/// <para>The index of the selected item in <see cref="Items"/> collection by default; -1 if no items is selected.</para>
		/// </value>
		/// <remarks>
		/// <para>The bahaviour shall not change <see cref="SelectedIndex"/> to default value.</para>
		/// </remarks>
		public int DefaultSelectedIndex
		{
			get
			{
				var v = GetIndexFromValue(GetDefaultValue());
				return v;
			}
			set
			{
                SetDefaultValue(value);
			}
		}

		/// <summary>Gets or sets a value indicating whether the items in the <see cref="Items"/> collection are sorted alphabetically.</summary>
		public bool Sort
		{
			get
			{
				return HasFlag(FieldFlags.Sort);
			}
			set
			{
				SetFlag(FieldFlags.Sort,value);
			}
		}

		/// <summary>Gets or sets a value indicating whether text entered in the form field is spell-checked.</summary>
		public bool SpellCheck
		{
			get
			{
				// The flag is stored inverted: setting SpellCheck to false sets DoNotSpellCheck.
				return !HasFlag(FieldFlags.DoNotSpellCheck);
			}
			set
			{
				SetFlag(FieldFlags.DoNotSpellCheck,!value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a change of the <see cref="SelectedIndex"/> takes effect immediately or on exit from the field or, in case of <see cref="ListBoxField"/> on mouse click.
		/// </summary>
		public bool CommitOnSelChange
		{
			get
			{
				return HasFlag(FieldFlags.CommitOnSelChange);
			}
			set
			{
				SetFlag(FieldFlags.CommitOnSelChange,value);
			}
		}
    }
}
