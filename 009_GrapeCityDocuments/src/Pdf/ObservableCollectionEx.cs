using System;
using System.Collections.ObjectModel;

namespace GrapeCity.Documents.Pdf
{
	/// <summary>
	/// A collection that tells of changes by a <see cref="CollectionChanged"/> event. Changes made
	/// between <see cref="BeginUpdate"/> and <see cref="EndUpdate"/> (such as the first filling of
	/// the collection) raise one event at the end and do not set <see cref="Changed"/>; any other
	/// change sets it.
	/// </summary>
	public class ObservableCollectionEx<T> : Collection<T>
	{
		private int m_UpdateCount;
		private bool m_ChangedInUpdate;

		/// <summary>Raised after items were added, replaced or removed.</summary>
		public event EventHandler CollectionChanged;

		/// <summary>Gets whether the collection was changed since it was made.</summary>
		public bool Changed { get; internal set; }

		/// <summary>Holds the change event back until the matching <see cref="EndUpdate"/>.</summary>
		public void BeginUpdate()
		{
			m_UpdateCount++;
		}

		/// <summary>Ends an update; raises one change event when the collection changed during it.</summary>
		public void EndUpdate()
		{
			if (m_UpdateCount == 0)
				return;
			if (--m_UpdateCount == 0 && m_ChangedInUpdate)
			{
				m_ChangedInUpdate = false;
				CollectionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void OnChanged()
		{
			if (m_UpdateCount > 0)
			{
				m_ChangedInUpdate = true;
				return;
			}
			Changed = true;
			CollectionChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			OnChanged();
		}

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, item);
			OnChanged();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			OnChanged();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			OnChanged();
		}
	}
}
