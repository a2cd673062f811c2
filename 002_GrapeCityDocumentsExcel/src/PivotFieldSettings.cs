/*
 * Holds the settings for one pivot field, built around a source address. Items reads that
 * address's Records, or gives null when there is no source, and the sort, subtotal and auto-sort
 * fields start at fixed defaults. Clone gives the copy its own SubtotalIndexes list, filled from
 * the original, so later edits to either list leave the other alone.
 */
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel
{
	internal class PivotFieldSettings
	{
		public CellAddress Source;

		public PivotSummaryFunction SortMode = PivotSummaryFunction.Index;

		public SubtotalType SubtotalMode = SubtotalType.Automatic;

		public int Position;

		public int AutoSortIndex = -1;

		public System.Collections.Generic.List<int> SubtotalIndexes = new System.Collections.Generic.List<int>();

		private bool showAll;

		public List<int> Items
		{
			get
			{
				if (Source == null)
				{
					return null;
				}
				return Source.Records;
			}
		}

		public bool ShowAll
		{
			get
			{
				return showAll;
			}
			set
			{
				showAll = value;
			}
		}

		public PivotFieldSettings(CellAddress source)
		{
			Source = source;
		}

		public PivotFieldSettings Clone()
		{
			PivotFieldSettings result = new PivotFieldSettings(Source)
			{
				Source = Source,
				SortMode = SortMode,
				Position = Position,
				AutoSortIndex = AutoSortIndex,
				SubtotalIndexes = new System.Collections.Generic.List<int>()
			};
			result.SubtotalIndexes.AddRange(SubtotalIndexes);
			return result;
		}
	}
}
