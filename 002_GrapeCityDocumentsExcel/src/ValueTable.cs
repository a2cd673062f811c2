/*
 * Collects distinct values and turns them into rich value tables. GetOrAddIndex gives each
 * distinct value a stable index in insertion order; BuildTables later walks the values in that
 * order, adding a deduplicated structure per value to UniqueItems and a string row to RowRecords,
 * then adds default named sections once any row exists. Earlier indexes address values, and
 * RowRecords lines up with them only when every value yields a row.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class ValueTable
	{
		public List<RowRecord> RowRecords;

		public List<RichValueStructure> UniqueItems;

		/// <summary>The rich-value rows under the first-commit letter DataManager.Load reads.</summary>
		public List<RowRecord> jhk => this.RowRecords;

		/// <summary>The shared structures under the first-commit letter DataManager.Load reads.</summary>
		public List<RichValueStructure> jhl => this.UniqueItems;

		public List<NamedSection> ItemSections;

		public List<ExtensionGroup> ExtensionGroups;

		public List<RichValueStructure> OtherItems;

		public List<List<PropertyBagValue>> ItemLists;

		public List<PropertyBagEntry> MetaEntries;

		/// <summary>
		/// values and valueIndexes grow together: the dictionary maps each value to its list
		/// position, comparing by the value's Equals and GetHashCode.
		/// </summary>
		private List<object> values = new List<object>();

		private Dictionary<object, int> valueIndexes = new Dictionary<object, int>();

		public object GetValue(int index)
		{
			return this.values[index];
		}

		/// <summary>
		/// Returns the index of an equal value or appends it; e.g. adding A, B, A returns 0, 1, 0.
		/// A null value throws, as Dictionary keys cannot be null.
		/// </summary>
		public int GetOrAddIndex(object value)
		{
			int result;
			if (this.valueIndexes.TryGetValue(value, out result))
			{
				return result;
			}
			result = this.values.Count;
			this.values.Add(value);
			this.valueIndexes.Add(value, result);
			return result;
		}

		/// <summary>
		/// Rebuilds the tables from scratch on each call; with no values it returns at once,
		/// leaving RowRecords, UniqueItems and ItemSections as they were.
		/// </summary>
		public void BuildTables()
		{
			if (this.values == null || this.values.Count == 0)
			{
				return;
			}
			this.UniqueItems = new List<RichValueStructure>();
			this.RowRecords = new List<RowRecord>();
			this.ItemSections = null;
			foreach (object current in this.values)
			{
				// The structure is added before the record type is chosen, so an error kind
				// without a row still adds a structure, and a value of any other type gets -1 and
				// no row.
				int structureIndex = this.GetStructureIndex(current);
				if (current is CalcError)
				{
					this.AddErrorRecord(current, structureIndex);
				}
				else
				{
					ItemProperties item = current as ItemProperties;
					if (item != null)
					{
						this.AddItemRecord(structureIndex, item);
					}
					else
					{
						KeyedValue keyed = current as KeyedValue;
						if (keyed != null)
						{
							this.AddKeyedRecord(structureIndex, keyed);
						}
					}
				}
			}
			// ItemSections stays null unless at least one row was written.
			if (this.RowRecords != null && this.RowRecords.Count > 0)
			{
				this.AddDefaultSections();
			}
		}

		/// <summary>
		/// Row layout: Index, Version, IsActive as "1" or "0", then for Priority 3 the optional
		/// Weight, Priority and optional Scale, otherwise Priority alone, and Label last if set;
		/// e.g. Index 2, Version 1, active, Priority 1, Label "x" gives 2, 1, 1, 1, x.
		/// </summary>
		private void AddItemRecord(int structureIndex, ItemProperties item)
		{
			RowRecord record = new RowRecord(structureIndex);
			record.Values.Add(item.Index.ToString());
			record.Values.Add(item.Version.ToString());
			record.Values.Add((!item.IsActive) ? "0" : "1");
			if (item.Priority == 3)
			{
				if (item.Weight != null)
				{
					record.Values.Add(item.Weight.ToString());
				}
				record.Values.Add(item.Priority.ToString());
				if (item.Scale != null)
				{
					record.Values.Add(item.Scale.ToString());
				}
			}
			else
			{
				record.Values.Add(item.Priority.ToString());
			}
			if (item.Label != null)
			{
				record.Values.Add(item.Label);
			}
			this.RowRecords.Add(record);
		}

		/// <summary>
		/// Row layout: Id, Rank, then Name when it is not null.
		/// </summary>
		private void AddKeyedRecord(int structureIndex, KeyedValue keyed)
		{
			RowRecord record = new RowRecord(structureIndex);
			record.Values.Add(keyed.Id.ToString());
			record.Values.Add(keyed.Rank.ToString());
			if (keyed.Name != null)
			{
				record.Values.Add(keyed.Name);
			}
			this.RowRecords.Add(record);
		}

		/// <summary>
		/// Only five error kinds produce a row, each with two fixed strings; any other error adds
		/// nothing.
		/// </summary>
		private void AddErrorRecord(object error, int structureIndex)
		{
			if ((CalcError)error == CalcError.Spill)
			{
				RowRecord record = new RowRecord(structureIndex);
				record.Values.Add("8");
				record.Values.Add("0");
				this.RowRecords.Add(record);
				return;
			}
			if ((CalcError)error == CalcError.Calc)
			{
				RowRecord record2 = new RowRecord(structureIndex);
				record2.Values.Add("13");
				record2.Values.Add("0");
				this.RowRecords.Add(record2);
				return;
			}
			if ((CalcError)error == CalcError.Busy)
			{
				RowRecord record3 = new RowRecord(structureIndex);
				record3.Values.Add("15");
				record3.Values.Add("0");
				this.RowRecords.Add(record3);
				return;
			}
			if ((CalcError)error == CalcError.Connect)
			{
				RowRecord record4 = new RowRecord(structureIndex);
				record4.Values.Add("9");
				record4.Values.Add("0");
				this.RowRecords.Add(record4);
				return;
			}
			if ((CalcError)error == CalcError.Blocked)
			{
				RowRecord record5 = new RowRecord(structureIndex);
				record5.Values.Add("10");
				record5.Values.Add("13");
				this.RowRecords.Add(record5);
			}
		}

		/// <summary>
		/// Replaces ItemSections with ten fixed sections; _Self carries both ExcludeFromFile and
		/// ExcludeFromCalcComparison set to "1", the other nine only ExcludeFromCalcComparison.
		/// </summary>
		internal void AddDefaultSections()
		{
			this.ItemSections = new List<NamedSection>();
			NamedSection section = new NamedSection("_Self");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromFile", "1"));
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_DisplayString");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_Flags");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_Format");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_SubLabel");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_Attribution");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_Icon");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_Display");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_CanonicalPropertyNames");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
			section = new NamedSection("_ClassificationId");
			section.Attributes.Add(new NameValueAttribute("ExcludeFromCalcComparison", "1"));
			this.ItemSections.Add(section);
		}

		/// <summary>
		/// Every error maps to RichValueStructure.c, while items and keyed values get structures
		/// built from their own data.
		/// </summary>
		private int GetStructureIndex(object value)
		{
			if (value is CalcError)
			{
				return this.AddStructure(RichValueStructure.c);
			}
			ItemProperties item = value as ItemProperties;
			if (item != null)
			{
				return this.AddStructure(RichValueStructure.ForWebImage(item));
			}
			KeyedValue keyed = value as KeyedValue;
			if (keyed != null)
			{
				return this.AddStructure(RichValueStructure.ForLocalImage(keyed));
			}
			return -1;
		}

		/// <summary>
		/// A linear search by Equals keeps UniqueItems free of duplicates, e.g. two equal
		/// structures both get index 0; each call costs time in proportion to the list size.
		/// </summary>
		private int AddStructure(RichValueStructure structure)
		{
			int num = this.UniqueItems.FindIndex(delegate(RichValueStructure item)
			{
				return item.Equals(structure);
			});
			int result;
			if (num == -1)
			{
				this.UniqueItems.Add(structure);
				result = this.UniqueItems.Count - 1;
			}
			else
			{
				result = num;
			}
			return result;
		}
	}
}
