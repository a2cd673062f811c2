/*
 * Stores DefinedName2 entries in a list that is created on first use. FindById, FindByIdentity and
 * RemoveById match on Guid, while FindByName and RemoveByName match on Id. GetOrAdd looks up by
 * Guid and creates an entry when none matches.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class DefinedNameCollection
	{
		#region Property
		private List<DefinedName2> items;

		private List<DefinedName2> ItemStore
		{
			get
			{
				return this.items;
			}
			set
			{
				this.items = value;
			}
		}
		public List<DefinedName2> Items
		{
			get
			{
				if (this.ItemStore == null)
				{
					this.ItemStore = new List<DefinedName2>();
				}
				return this.ItemStore;
			}
			set
			{
				this.ItemStore = value;
			}
		}
		#endregion

		/// <summary>
		/// A null or empty name returns the last entry, creating a blank one if the list is empty.
		/// A new entry's Guid equals strname through its Name setter, so a later GetOrAdd with the
		/// same text finds it.
		/// </summary>
		public DefinedName2 GetOrAdd(string strname)
		{
			if (string.IsNullOrEmpty(strname))
			{
				return this.GetLast();
			}

			DefinedName2 existingPivotName = this.FindById(strname);

			if (existingPivotName == null)
			{
				string sid = Guid.NewGuid().ToString();
				existingPivotName = new DefinedName2(strname, sid);
				this.Items.Add(existingPivotName);
			}

			return existingPivotName;
		}

		public DefinedName2 FindById(string strname)
		{
			foreach (DefinedName2 i in this.Items)
			{
				if (i.Guid.Equals(strname))
				{
					return i;
				}
			}
			return null;
		}

		public DefinedName2 FindByName(string strId)
		{
			foreach (DefinedName2 i in this.Items)
			{
				if (i.Id.Equals(strId))
				{
					return i;
				}
			}
			return null;
		}

		public DefinedName2 FindByIdentity(string strname)
		{
			foreach (DefinedName2 i in this.Items)
			{
				if (i.Guid.Equals(strname))
				{
					return i;
				}
			}
			return null;
		}

		public DefinedName2 GetLast()
		{
			if (this.Items.Count <= 0)
			{
				this.Items.Add(new DefinedName2("", null));
			}
			return this.Items[this.Items.Count - 1];
		}

		/// <summary>
		/// Returning right after Remove ends the loop before the enumerator advances, so changing
		/// the list inside the foreach does not throw.
		/// </summary>
		public void RemoveById(string strname)
		{ 
			foreach (DefinedName2 i in this.Items)
			{
				if (i.Guid.Equals(strname))
				{
					this.Items.Remove(i);
					return;
				}
			}
		}

		public void RemoveByName(string sId)
		{ 
			foreach (DefinedName2 i in this.Items)
			{
				if (i.Id.Equals(sId))
				{
					this.Items.Remove(i);
					return;
				}
			}
		}
	}
}
