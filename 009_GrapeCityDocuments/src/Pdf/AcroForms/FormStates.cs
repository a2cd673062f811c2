#nullable enable

using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	internal static partial class WidgetStateMatcher
	{
		/// <summary>The font check marks are drawn with (ZapfDingbats).</summary>
		internal static readonly GrapeCity.Documents.Text.Font CheckBoxFont = StandardFonts.ZapfDingbats;

		/// <summary>The font list and combo box items are drawn with.</summary>
		internal static readonly GrapeCity.Documents.Text.Font ListBoxFont = StandardFonts.Helvetica;

	}

	/// <summary>
	/// The on-names of the widgets of a check box field, and which widgets show as checked.
	/// </summary>
	internal static class CheckBoxStates
	{
		/// <summary>The on-name of a check box widget that has no appearance states yet.</summary>
		internal static readonly PdfName DefaultOnName = PdfName.GetOrCreate("Yes");

		/// <summary>
		/// Gets one on-name per widget (Yes for a widget without states) and whether the field
		/// behaves as radio buttons: widgets with different on-names, so that checking one
		/// unchecks the others.
		/// </summary>
		internal static void GetCheckedAppearanceStreamNames(CheckBoxField field, out PdfName[] names, out bool radioButtonBehavior)
		{
			var widgets = field.Widgets;
			int count = Math.Max(1, widgets.Count);
			names = new PdfName[count];
			for (int i = 0; i < count; i++)
			{
				if (i < widgets.Count && WidgetStateMatcher.TryGetCheckedAppearanceStreamNames(widgets[i], out var on))
					names[i] = on;
				else
					names[i] = DefaultOnName;
			}
			radioButtonBehavior = false;
			for (int i = 1; i < names.Length; i++)
			{
				if (names[i] != names[0])
				{
					radioButtonBehavior = true;
					break;
				}
			}
		}

		/// <summary>
		/// Returns true when the widget at the index shows as checked: the field's value is its
		/// on-name (with radio behaviour), or any on-name (all widgets share one).
		/// </summary>
		internal static bool DetermineAppearanceState(CheckBoxField field, int widgetIndex, PdfName[] names, bool radioButtonBehavior)
		{
			var value = (field.PdfValue as IPdfName)?.Name;
			if (value == null || value == PdfName.Std.Off)
				return false;
			if (radioButtonBehavior)
				return names[widgetIndex] == value;
			return Array.IndexOf(names, value) >= 0;
		}

		/// <summary>
		/// Gives a widget without an on-state the state name, in its down appearance (AP/D) and
		/// normal appearance (AP/N), each holding the appearance of its Off state.
		/// </summary>
		internal static void SetCheckBoxDown(CheckBoxField field, WidgetAnnotation wa, PdfName name)
		{
			if (!wa.TryGetAppearanceDict(out var ap))
				return;
			foreach (var kind in new[] { PdfName.Std.N, PdfName.Std.D })
			{
				var states = ap.Get<IPdfDict>(kind, true);
				if (states == null)
					continue;
				if (!states.ContainsKey(name) && states.Dict.TryGetValue(PdfName.Std.Off, out var off))
				{
					states.Dict[name] = off;
					states.Changed = true;
				}
			}
		}
	}

	/// <summary>
	/// Maps the values of choice fields to the indexes of their items.
	/// </summary>
	internal static class ChoiceOptions
	{
		/// <summary>
		/// Returns the index of the item whose export value (or text, when it has none) is the
		/// text; -1 when there is none.
		/// </summary>
		internal static int TextIndex(ChoiceField field, string text)
		{
			var items = field.Items;
			for (int i = 0; i < items.Count; i++)
				if (items[i].GetDisplayValue() == text)
					return i;
			for (int i = 0; i < items.Count; i++)
				if (items[i].Text == text)
					return i;
			return -1;
		}

		/// <summary>
		/// Returns the indexes of the items named by an array value, leaving out the strings that
		/// name no item.
		/// </summary>
		internal static int[] PdfValueToIndexes(ChoiceField field, IPdfArray array)
		{
			var result = new List<int>();
			int count = array.Count();
			for (int i = 0; i < count; i++)
			{
				if (array.TryGet<IPdfString>(i, out var s, true))
				{
					int index = TextIndex(field, s.AsString());
					if (index >= 0)
						result.Add(index);
				}
			}
			return result.ToArray();
		}
	}
}
