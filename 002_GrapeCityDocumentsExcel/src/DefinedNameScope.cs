/*
 * Wraps a DefinedNameCollection that is created on first use of Names and forwards lookups and
 * removals to it. GetName finds or adds by Guid, whereas FindName and Remove match on Id, so the
 * same key string can reach different entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GrapeCity.Documents.Excel
{
	internal class DefinedNameScope
	{
		#region Property
		private DefinedNameCollection nameCollection;
        private IWorkbook2 workbook;

		private DefinedNameCollection NameStore
		{
			get
			{
				return this.nameCollection;
			}
			set
			{
				this.nameCollection = value;
			}
		}

		public DefinedNameCollection Names
		{
			get
			{
				if (this.NameStore == null)
				{
					this.NameStore = new DefinedNameCollection();
				}
				return this.NameStore;
			}
			set
			{
				this.NameStore = value;
			}
		}

		private IWorkbook2 Workbook
		{
			get { return workbook; }
			set { workbook = value; }
		}
		#endregion

		public DefinedNameScope(IWorkbook2 worksheet)
		{
			this.Workbook = worksheet;
		}

		public void RemoveName(string key)
		{
			this.Remove(key);
		}

		public void Remove(string key)
		{
			this.Names.RemoveByName(key);
		}

		public DefinedName2 GetName(string key)
		{
			return this.Names.GetOrAdd(key);
		}

		/// <summary>
		/// Returns the live list, so a caller's changes alter the collection itself.
		/// </summary>
		public List<DefinedName2> GetNameList()
		{
			return this.Names.Items;
		}

		public DefinedName2 FindName(string key)
		{
			return this.Names.FindByName(key);
		}

	}
}
