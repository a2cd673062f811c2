#nullable enable

using System;
using GrapeCity.Documents.Pdf.Actions;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	public abstract partial class Field
	{
		/// <summary>
		/// Calls the visitor for each action of the field (its additional actions, AA), of its
		/// widgets and of its child fields, with a setter that replaces the action; stops and
		/// returns false as soon as the visitor does.
		/// </summary>
		internal bool VisitActions(Func<ActionBase, Action<ActionBase>, bool> visit)
		{
			if (!TriggerEvents.VisitActions(this, visit))
				return false;
			if (m_Widgets != null)
			{
				foreach (var widget in m_Widgets)
				{
					// A widget that is the field's own dictionary has the field's AA, visited above.
					if (ReferenceEquals(widget.PdfObject, PdfObject))
						continue;
					if (!widget.VisitActions(visit))
						return false;
				}
			}
			if (m_Children != null)
			{
				foreach (var child in m_Children)
					if (!child.VisitActions(visit))
						return false;
			}
			return true;
		}
	}
}
