/*
 * Keeps a document's worksheets and adds a case-insensitive lookup by name, while exposing the
 * same sheets through three further interface views. The name map is built lazily on the first
 * lookup. Sheets added after that are queued and merged on the next lookup, while removal,
 * ResetIndex or RenameReferences drop the map so that it is rebuilt in full. The
 * IWorksheetCollection2 view presents each sheet's ChartObjects instead of the sheet itself. The
 * IList view casts its arguments with as, so an object of another type is passed on as null.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace GrapeCity.Documents.Excel
{
	internal class SheetCollection : ObjectCollection<Worksheet2>, IWorksheetCollection, IWorksheetCollection2, IList<IWorksheet2?>
	{
		Dictionary<string, Worksheet2> nameMap;

		/// <summary>
		/// An empty map counts as unbuilt and is rebuilt from the collection, so lookups on an
		/// empty collection rebuild every time. Dictionary.Add throws if two sheets have names that
		/// differ only in case.
		/// </summary>
		Dictionary<string, Worksheet2?> NameMap
		{
			get
			{
				if (nameMap == null || nameMap.Count == 0)
				{
					nameMap = new Dictionary<string, Worksheet2>(StringComparer.OrdinalIgnoreCase);
					foreach (var sheet in this)
						nameMap.Add(sheet.Name, sheet);
					pendingSheets = null;
				}
				else if (pendingSheets != null && pendingSheets.Count > 0)
				{
					// Only queued sheets that are still in the collection are merged, and the
					// queue is emptied afterwards.
					foreach (var sheet in pendingSheets)
						if (Contains(sheet))
							nameMap.Add(sheet.Name, sheet);
					pendingSheets.Clear();
				}
				return nameMap!;
			}
		}

		public Worksheet2? this[string name]
		{
			get
			{
				Worksheet2? sheet;
				if (NameMap.TryGetValue(name, out sheet))
					return sheet;
				return null;
			}
		}

		List<Worksheet2>? pendingSheets;

		public SheetCollection(SpreadsheetDocument document)
			: base(document)
		{
		}

		/// <summary>
		/// Sheets are queued only once a map exists; before that, the first lookup reads them from
		/// the collection anyway.
		/// </summary>
		protected override void OnAdded(Worksheet2 sheet)
		{
			base.OnAdded(sheet);
			if (nameMap != null)
			{
				if (pendingSheets == null)
					pendingSheets = new List<Worksheet2>();
				pendingSheets.Add(sheet);
			}
		}

		protected override void OnRemoved(Worksheet2 sheet)
		{
			base.OnRemoved(sheet);
			nameMap = null;
			pendingSheets = null;
		}

		public void ResetIndex()
		{
			nameMap = null;
			pendingSheets = null;
		}

		/// <summary>
		/// The map is dropped first so that the next lookup sees current names. Then each sheet's
		/// filters and pivot sources are asked to change references from oldName to newName.
		/// </summary>
		public void RenameReferences(string oldName, string newName)
		{
			nameMap = null;
			pendingSheets = null;
			foreach (var sheet in this)
			{
				sheet.Filters.RenameSheetReference(oldName, newName);
				((PivotSheet)sheet.Conditions).RenameSource(oldName, newName);
			}
		}

		Worksheet3 IWorksheetCollection.this[string name] { get => this[name]; }

		Worksheet3 IWorksheetCollection.this[int index] { get => this[index]; }

		int IWorksheetCollection.IndexOf(Worksheet3 sheet) => ((ObjectCollection<Worksheet2>)this).IndexOf(sheet as Worksheet2)!;

		bool IWorksheetCollection.Contains(Worksheet3 sheet) => ((ObjectCollection<Worksheet2>)this).Contains(sheet as Worksheet2);

		IEnumerator<Worksheet3> IEnumerable<Worksheet3>.GetEnumerator()
		{
			foreach (var sheet in this)
				yield return sheet;
			yield break;
		}

		/// <summary>
		/// Compares each sheet's ChartObjects with == and returns -1 when none matches.
		/// </summary>
		int IWorksheetCollection2.IndexOf(Worksheet4 sheet)
		{
			for (int index = 0; index < Count; index++)
				if (((ObjectCollection<Worksheet2>)this)[index]!.ChartObjects == sheet)
					return index;
			return -1;
		}

		bool IWorksheetCollection2.Contains(Worksheet4 sheet)
		{
			foreach (var item in this)
				if (item!.ChartObjects == sheet)
					return true;
			return false;
		}

		Worksheet4 IWorksheetCollection2.this[int index] => ((ObjectCollection<Worksheet2>)this)[index].ChartObjects;

		/// <summary>
		/// An unknown name gives null instead of throwing.
		/// </summary>
		Worksheet4 IWorksheetCollection2.this[string name]
		{
			get
			{
				var sheet = this[name];
				if (sheet == null)
					return null!;
				return sheet.ChartObjects;
			}
		}

		int IWorksheetCollection2.Count { get => Count; }

		IEnumerator<Worksheet4> IEnumerable<Worksheet4>.GetEnumerator()
		{
			foreach (var sheet in this)
				yield return sheet.ChartObjects;
			yield break;
		}

		int IList<IWorksheet2?>.IndexOf(IWorksheet2? sheet) => ((ObjectCollection<Worksheet2>)this).IndexOf(sheet as Worksheet2)!;

		void IList<IWorksheet2?>.Insert(int index, IWorksheet2? sheet) => Insert(index, sheet as Worksheet2);

		void ICollection<IWorksheet2?>.Add(IWorksheet2? sheet) => Add(sheet as Worksheet2);

		bool ICollection<IWorksheet2?>.Contains(IWorksheet2? sheet) => Contains(sheet as Worksheet2);

		/// <summary>
		/// Fills a temporary list and lets List.CopyTo copy it into array at arrayIndex, so
		/// List.CopyTo applies its own bounds checks.
		/// </summary>
		public void CopyTo(IWorksheet2?[] array, int arrayIndex)
		{
			List<IWorksheet2?> items = new List<IWorksheet2?>();
			foreach (var sheet in this)
				items.Add(sheet);
			items.CopyTo(array, arrayIndex);
		}

		bool ICollection<IWorksheet2?>.Remove(IWorksheet2? sheet) => Remove(sheet as Worksheet2);

		IEnumerator<IWorksheet2?> IEnumerable<IWorksheet2?>.GetEnumerator()
		{
			foreach (var sheet in this)
				yield return sheet;
			yield break;
		}

		IWorksheet2? IList<IWorksheet2?>.this[int index] { get => ((ObjectCollection<Worksheet2>)this)[index]; set => ((ObjectCollection<Worksheet2>)this)[index] = value as Worksheet2; }
	}
}
