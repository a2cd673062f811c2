#nullable enable

using System;
using System.Collections.Generic;

using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.AcroForms
{
    /// <summary>Represents the check box.</summary>
    public class CheckBoxField : Field
    {
        /// <summary>
        /// Zero constant for float settings of check boxes.
        /// </summary>
        internal const float DefaultZero = 0f;

        /// <summary>
        /// Shares the font that WidgetStateMatcher uses for check box appearances.
        /// </summary>
        internal static readonly GrapeCity.Documents.Text.Font DefaultFont = WidgetStateMatcher.CheckBoxFont;

		internal CheckBoxField(IPdfDict? dict) : base(dict)
		{

		}

		/// <summary>Initializes a new instance of the <see cref="CheckBoxField"/> class.</summary>
		public CheckBoxField() : base()
		{
			// Check boxes are button fields, Btn; with no flags set the button is not treated as a
			// push button or radio group.
			m_TypeX = FieldType.Btn;
			m_FlagsX = FieldFlags.None;
		}

		/// <summary>
		/// Converts a stored value to a checked state: null is unchecked, a bool is taken as is,
		/// anything else is checked only when its text equals the first checked appearance name.
		/// </summary>
		private bool GetChecked(object? value)
		{
			if (value == null)
			{
				return false;
			}
			if (value is bool b)
			{
				return b;
			}
			var sc = value.ToString();
			// Only the first name is compared, so a value matching a later widget's on-name reads
			// as unchecked here.
			CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var hasRadioButtonBehavior);
			return (sc == names[0].AsString());	// Assuming Field's value or default value is one of the names of appearance streams for CheckBox Field
		}

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
		{
			return new CheckBoxField(null);
		}

		internal override IPdfObject GetOffValue()
		{
			return PdfName.Std.Off;
		}

		/// <summary>
		/// Accepts exactly one string: empty means no value, "true" maps to the first on-name,
		/// "Off" to Off, and any other text is unescaped from hex and used as the name.
		/// </summary>
		internal override bool TryParseValue(IList<string> vs, out IPdfObject value)
		{
			value = null;
			// Several strings cannot describe one check box state, so parsing fails and the value
			// is left null.
			if (vs.Count != 1)
			{
				return false;
			}
			var v = vs[0];
			if (string.IsNullOrEmpty(v))
			{
				value = null;
			}
			else
			{
				if (v == "true")
				{
					CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var radioButtonMode);
					value = names[0];
				}
				else if (v == "Off")
				{
					value = PdfName.Std.Off;
				}
				else
				{
					value = PdfName.GetOrCreate(GeneralHelpers.UnescapeHexString(v));
				}
			}
			return true;
		}

		/// <summary>
		/// true becomes the first on-name, false becomes Off, a name passes through unchanged, and
		/// any other object is turned into a name from its text.
		/// </summary>
		private protected override IPdfObject? ToPdfValue(Object? value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is bool b)
			{
				if (b)
				{
					CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var radioButtonMode);
					return names[0];
				}
				return PdfName.Std.Off;
			}
			if (value is IPdfName pdfName)
			{
				return pdfName;
			}
			return PdfName.GetOrCreate(value.ToString());
		}

		/// <summary>
		/// A value that is missing or is not a name reads as false, and Off reads as false as well.
		/// </summary>
		private protected override object? FromPdfValue(IPdfObject? value)
		{
			IPdfName? name = value as IPdfName;
			if (name == null)
			{
				return false;
			}
			if (name.Name ==PdfName.Std.Off)
			{
				return false;
			}
			CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var radioButtonMode);
			// With radio button behaviour, widgets can carry different on-names, so the name
			// itself is returned instead of a bool.
			if (radioButtonMode)
			{
				return name.AsString();
			}
			return (name.Name == names[0]);	// Assuming Field's value or default value is one of the names of appearance streams for CheckBox Field
		}

		/// <summary>
		/// A value that is not a name is applied as Off.
		/// </summary>
		private protected override void ApplyValueToWidgets(IPdfObject? value)
		{
			IPdfName? name = value as IPdfName;
			if (name == null)
			{
				name = PdfName.Std.Off;
			}
			for (int iWidget = 0; iWidget < Widgets.Count; iWidget++)
			{
				var wa = Widgets[iWidget];
				// A widget that has its own on-name shows it only when the value equals that name
				// and shows Off otherwise; the other widgets recompute their state from the form
				// value.
				if (WidgetStateMatcher.TryGetCheckedAppearanceStreamNames(wa, out var asn))
				{
					wa.m_AppearanceState = ( asn == name.Name ) ? asn : PdfName.Std.Off;
				}
				else
				{
					wa.UpdateAcroformValue();
				}
			}
			// Runs after all widget states are set.
			UpdtCrtDw(value);
		}

		/// <summary>Retrieves a value indicating whether the CheckBox field behaves like radio buttons.</summary>
		public bool HasRadioButtonBehavior()
		{
			CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var radioButtonBehavior);
			return radioButtonBehavior;
		}

		/// <summary>Returns the array of checked names, as names of appearance streams in <b>AP</b> dictionary.</summary>
		public string[] GetCheckedAppearanceStreamNames()
		{
			CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var radioButtonBehavior);
			var result = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				result[i]= names[i].AsString();
			}
			return result;
		}

		/// <summary>
		/// Returns the checked name for the <paramref name="wa"/> as the name of appearance stream in <b>AP</b> dictionary.
		/// </summary>
		/// <param name="wa"><see cref="WidgetAnnotation"/> of the CheckBox field.</param>
		/// <exception cref="ArgumentException">The method was invoked for the widget which is not in the <see cref="Widgets"/> collection.</exception>
		public string GetCheckedAppearanceStreamName(WidgetAnnotation wa)
		{
			// The widget's index in Widgets is also its index into the array of on-names.
			int iWidget = Widgets.IndexOf(wa);
			if (iWidget == -1)
			{
				throw new ArgumentException(nameof(wa));
			}
			CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var radioButtonBehavior);
			return names[iWidget].AsString();
		}

		/// <summary>
		/// Sets the <paramref name="name"/> of appearance stream for radio button to be displayed when it is checked.
		/// </summary>
		/// <param name="wa"><see cref="WidgetAnnotation"/> of the CheckBox field.</param>
		/// <param name="name">The name of appearance stream.</param>
		/// <remarks>
		/// <para>The CheckBox field can have several appearance streams (ro selecting radio button, to selcting nested radio button). When it is checked, the corresponding appearance stream is displayed.</para>
		/// <para>This method allows to select which appearance stream is set to <paramref name="wa"/> when the radio button is checked. 
		/// The names for appearance streams of the CheckBox field can be recevied with the <see cref="GetCheckedAppearanceStreamNames()"/> or <see cref="GetCheckedAppearanceStreamName(WidgetAnnotation)"/> methods.</para>
		/// <para>The CheckBox field can have only one widget. In that case, the name of appearance stream for checked state can be used for the name of radio button.</para>
		/// </remarks>
		public void SetCheckedAppearanceStreamName(WidgetAnnotation wa, string name)
		{
			// Rejects widgets that belong to another field.
			if (Widgets.IndexOf(wa) < 0)
			{
				throw new ArgumentException(nameof(wa));
			}
			var wName = PdfName.GetOrCreate(name);
			// When the widget has an on-name, that name is renamed in its normal, down and
			// rollover appearance dictionaries, and in V and DV where they hold the old name, so
			// the value still matches the checked appearance.
			if (WidgetStateMatcher.TryGetCheckedAppearanceStreamNames(wa, out var wasn))
			{
				wa.SetAppearanceStreamValue(PdfName.Std.N, wasn, wName);
				wa.SetAppearanceStreamValue(PdfName.Std.D, wasn, wName);
				wa.SetAppearanceStreamValue(PdfName.Std.R, wasn, wName);
				m_PdfObject.Set(PdfName.Std.V, ProcessStreamNames(PdfValue, wasn, wName));
				m_PdfObject.Set(PdfName.Std.DV, ProcessStreamNames(PdfDefaultValue, wasn, wName));
				// Clears both cached flags after V and DV were rewritten.
				m_HasCrtDw = false;
				m_HasDefaultValue = false;
				// A widget shown as checked stays checked under the new name.
				if (wa.m_AppearanceState?.Name == wasn)
				{
					wa.m_AppearanceState = wName;
				}
			}
			else
			{
                // Without an existing on-name, the down appearance is set up first; then every
                // widget's state is recomputed from the new names.
                CheckBoxStates.SetCheckBoxDown(this, wa, wName);
				CheckBoxStates.GetCheckedAppearanceStreamNames(this, out var names, out var radioButtonBehavior);
				for (int iWidget = 0; iWidget < Widgets.Count; iWidget++)
				{
					var waw = Widgets[iWidget];
					var value = CheckBoxStates.DetermineAppearanceState(this, iWidget, names, radioButtonBehavior);
					waw.m_AppearanceState = value ? names[iWidget] : PdfName.Std.Off; 
				}
			}
        }

		/// <summary>
		/// Returns newName only when value is a name equal to oldName; any other value, null
		/// included, is returned as is.
		/// </summary>
		private static IPdfObject? ProcessStreamNames(IPdfObject? value, PdfName oldName, PdfName newName)
		{
			IPdfName? pdfName = value as IPdfName;
			if (pdfName != null && pdfName.Name == oldName)
			{
				return newName;
			}
			return value;
		}

		/// <summary>
		/// Sets the <paramref name="name"/> of appearance stream for radio button to be displayed when CheckBox field is checked.
		/// </summary>
		/// <param name="name">The name of appearance stream.</param>
		/// <remarks>
		/// <para>The CheckBox field can have several appearance streams (ro selecting radio button, to selcting nested radio button). When it is checked, the corresponding appearance stream(s) is displayed.</para>
		/// <para>This method allows to select which appearance stream(s) are set to <see cref="Widgets"/> when the radio button is checked. 
		/// The names for appearance stream(s) of the CheckBox field can be recevied with the <see cref="GetCheckedAppearanceStreamNames()"/> or <see cref="GetCheckedAppearanceStreamName(WidgetAnnotation)"/> methods.</para>
		/// </remarks>
		public void SetCheckedAppearanceStreamNames(string name)
		{
            // Applies the same on-name to every widget, which also rewrites V and DV once per
            // widget.
            foreach (var waw in Widgets)
			{
				SetCheckedAppearanceStreamName(waw, name);
			}
		}

		/// <summary>
		/// Gets or sets the export value of the field. 
		/// The value is used to set the checked state of the field.
		/// </summary>
		/// <remarks>
		/// <para>The Export value shall only take effect when the check box is exported.</para>
		/// </remarks>
		public string[]? Opt
		{
			get
			{
				return m_PdfObject.GetStringArray(PdfName.Std.Opt, false);
			}
			set
			{
                // Reference comparison: the getter builds a new array, so this skips only when
                // both sides are null.
                if (Opt == value)
                {
					return;
                }
				m_PdfObject.SetStringArray(PdfName.Std.Opt, value, false);
			}
		}

		/// <summary>Gets <see cref="WidgetAnnotation"/> of the field.</summary>
		/// <remarks>The <see cref="CheckBoxField"/> must have one widget at least. If no widget, it is added withthe <see cref="WidgetAnnotation.Border"/> defined as <see cref="BorderStyle.Solid"/>.</remarks>
		public WidgetAnnotation Widget
		{
			get
			{
				// Reading Widget on a field with no widgets adds one with a solid border, so this
				// getter can change the document.
				if (Widgets.Count <= 0)
				{
					var w = new WidgetAnnotation();
					w.Border.Style = BorderStyle.Solid;
					Widgets.Add(w);
				}
				return Widgets[0];
			}
		}

		/// <summary>Gets or sets the value of the field as <see cref="Object"/>.</summary>
		/// <value>
		/// <para>If value is <see langword="true"/>, it is converted to <see cref="IPdfName"/> based upon the names of appearance streams for states of field, which corresponds to ON state.</para>
		/// <para>If value is <see langword="false"/>, it is converted to <see cref="PdfName.Std.Off"/>.</para>
		/// <para>If the value is null, the value of the field remains unchanged.</para>
		/// <para>If the object is an instance of <see cref="IPdfName"/>, it is intepreted as name of appearance stream for ON state.</para>
		/// <para>Otherwise it is converted to string to be <see cref="Object"/>, and then converted to <see cref="IPdfName"/>.</para>
		/// </value>
		/// <remarks>
		/// <para>Setting or getting the value with this property has no effect on field's widget! If Value property is set with "true" valued object,
		/// appearance streams in <b>AP</b> dictionaries of widgets are not changed, and the widgets are still look like "off" state! 
		/// To change the checked state of the field as it is in the viewer, use <see cref="Checked"/> property.</para>
		/// </remarks>
		public Object? ValueObj
		{
			get
			{
				return GetValue();
			}
			set
			{
                SetValue(value);
			}
		}

		/// <summary>Gets or sets the default value of the field as <see cref="Object"/>.</summary>
		/// <value>
		/// <para>The object for any <see cref="DefaultValue"/> of the field.</para>
		/// <para>If value is <see langword="true"/>, it is converted to <see cref="IPdfName"/> based upon the names of appearance streams for states of field, which corresponds to ON state.</para>
		/// <para>If value is <see langword="false"/>, it is converted to <see cref="PdfName.Std.Off"/>.</para>
		/// <para>If the value is null, it is reset to default.</para>
		/// <para>If the object is an instance of <see cref="IPdfName"/>, it is intepreted as name of appearance stream for ON state.</para>
		/// <para>Otherwise it is converted to string to be <see cref="Object"/>, and then converted to <see cref="IPdfName"/>.</para>
		/// </value>
		public Object? DefaultValueObj
		{
			get
			{
				return GetDefaultValue();
			}
			set
			{
				SetDefaultValue(value);
			}
		}

		/// <summary>Gets or sets the value indicating whether the <see cref="CheckBoxField"/> is checked.</summary>
		/// <value>
		/// <para>If <see langword="true"/> the value of the field is set to <see cref="IPdfName"/> of appearance stream for ON state.</para>
		/// <para>If <see langword="false"/> the value of the field is set to <see cref="PdfName.Std.Off"/>.</para>
		/// </value>
		public bool Checked
		{
			get
			{
				return GetChecked(ValueObj);
			}
			set
			{
				// Skipping an unchanged state keeps a stored on-name from being replaced by the
				// first on-name.
				if (Checked == value)
				{
					return;
				}
                ValueObj = value;
			}
		}

		/// <summary>Gets or sets the value indicating whether the <see cref="CheckBoxField"/> is checked by default.</summary>
		/// <value>
		/// <para>If <see langword="true"/>, the <see cref="CheckBoxField"/> is checked by default.</para>
		/// <para>If <see langword="false"/>, the <see cref="CheckBoxField"/> is not checked by default.</para>
		/// </value>
		/// <remarks><note class="none">Setting this property to <see langword="true"/> if its widget has Off AppearanceState has no effect.</note></remarks>
		public bool DefaultChecked
        {
			get
			{
				return GetChecked(DefaultValueObj);
			}
			set
			{
				if (DefaultChecked == value)
				{
					return;
				}
                DefaultValueObj = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the <see cref="CheckBoxField"/> is checked.
		/// </summary>
		[Obsolete("Use the Checked property instead. See also the ValueObj property.", false)]
		public bool Value
		{
			get
			{
				return Checked;
			}

			set
			{
				Checked = value;
			}
		}

		/// <summary>Gets or sets the value indicating whether the <see cref="CheckBoxField"/> is checked by default.</summary>
		[Obsolete("Use the DefaultChecked property instead.", false)]
		public bool DefaultValue
		{
			get
			{
				return DefaultChecked;
			}

			set
			{
				DefaultChecked = value;
			}
		}
	}
}
