/*
 * A read-only indexed list of list levels backed by a private List, which internal code grows and
 * shrinks through AddLevel and RemoveLevel.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Word
{
	[global::GrapeCity.Documents.Fields.CollectionMarkerAttribute]
	public class ListLevelCollection : IReadOnlyList<ListLevel>
	{
		internal ListLevelCollection()
		{
		}

		internal ListLevelCollection(ListTemplate listTemplate, ListLevelCollection src)
		{
			// Each source level is rebuilt for the given template, so the copy shares no level
			// objects with src.
			this.levels = src.levels.ConvertAll<ListLevel>((ListLevel level) => new ListLevel(listTemplate, level));
		}

		public ListLevel this[int index]
		{
			get
			{
				// An out-of-range index throws ArgumentOutOfRangeException.
				return this.levels[index];
			}
		}

		public int Count
		{
			get
			{
				return this.levels.Count;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.levels.GetEnumerator();
		}

		IEnumerator<ListLevel> System.Collections.Generic.IEnumerable<ListLevel>.GetEnumerator()
		{
			return this.levels.GetEnumerator();
		}

		internal void AddLevel(ListLevel level)
		{
			this.levels.Add(level);
		}

		internal void RemoveLevel(ListLevel level)
		{
			// Removes only the first match and does nothing if the level is absent.
			this.levels.Remove(level);
		}

		private List<ListLevel> levels = new List<ListLevel>();
	}
}
