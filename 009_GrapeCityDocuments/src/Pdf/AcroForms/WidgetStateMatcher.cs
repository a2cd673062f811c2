#nullable enable

using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	/// <summary>
	/// Reads the appearance states of button widgets: a check box or radio button widget has, in
	/// its normal appearance dictionary (AP/N), an Off state and one "on" state whose name is the
	/// value the field takes when that widget is checked.
	/// </summary>
	internal static partial class WidgetStateMatcher
	{
		/// <summary>
		/// Finds the on-state name of a widget: the first state of AP/N (else AP/D) that is not
		/// Off. Returns false when the widget has no such state.
		/// </summary>
		internal static bool TryGetCheckedAppearanceStreamNames(WidgetAnnotation wa, out PdfName name)
		{
			foreach (var kind in new[] { PdfName.Std.N, PdfName.Std.D })
			{
				var states = wa.GetAppearance(kind);
				if (states == null)
					continue;
				foreach (var key in states.Dict.Keys)
				{
					if (key != PdfName.Std.Off)
					{
						name = key;
						return true;
					}
				}
			}
			name = null!;
			return false;
		}
	}
}
