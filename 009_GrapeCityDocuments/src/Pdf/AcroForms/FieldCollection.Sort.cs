#nullable enable
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	public partial class FieldCollection
	{
		/// <summary>
		/// Sorts the fields with the comparison (the order the form's Fields array is written in;
		/// the sort is stable, equal fields keep their order).
		/// </summary>
		public void Sort(Comparison<Field> comparison)
		{
			if (comparison == null)
				throw new ArgumentNullException(nameof(comparison));
			var sorted = new List<Field>(Items);
			// A stable sort: List.Sort is not, so ties are broken by the present position.
			var position = new Dictionary<Field, int>(ReferenceEqualityComparer.Instance);
			for (int i = 0; i < sorted.Count; i++)
				position[sorted[i]] = i;
			sorted.Sort((x, y) =>
			{
				int c = comparison(x, y);
				return c != 0 ? c : position[x].CompareTo(position[y]);
			});
			for (int i = 0; i < sorted.Count; i++)
				Items[i] = sorted[i];
			Changed = true;
		}
	}
}
