using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Keeps the links in insertion order and also indexes them by range for lookups. Only the
    /// first link added for a given non-empty range goes into the index. Later links with the same
    /// range stay in the list but cannot be found by key.
    /// </summary>
    internal class HyperlinkCollection : IList<Hyperlink2>, ICollection<Hyperlink2>, IEnumerable<Hyperlink2>, IEnumerable
  {
		public HyperlinkCollection()
		{
			this.list = new List<Hyperlink2>();
			this.dictionary = new Dictionary<CellRange5, Hyperlink2>();
		}

		/// <summary>
		/// Returns a hyperlink at a specified index.
		/// </summary>
		public Hyperlink2 this[int index]
		{
			get
			{
				return this.list[index];
			}
			set
			{
				this.RemoveKey(this.list[index]);
				this.list[index] = value;
				this.AddKey(value);
			}
		}


		/// <summary>
		/// Returns a hyperlink at a specified range key. ReadOnly.
		/// </summary>
		public Hyperlink2 this[CellRange5 key]
		{
			get
			{
				return this.dictionary[key];
			}
		}

		/// <summary>
		/// Gets the number of elements actually contained in the List&lt;T&gt;. 
		/// </summary>
		public int Count
		{
			get
			{
				return this.list.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only. 
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Empty ranges, such as shape links, are never indexed. A duplicate range keeps the entry
		/// that is already there.
		/// </summary>
		private void AddKey(Hyperlink2 hyperlink)
		{
			if (!hyperlink.Range.IsEmpty && !this.dictionary.ContainsKey(hyperlink.Range))
			{
				this.dictionary.Add(hyperlink.Range, hyperlink);
			}
		}

		/// <summary>
		/// Removing by range drops whichever link is indexed under that key, even when that is a
		/// different link with the same range.
		/// </summary>
		private void RemoveKey(Hyperlink2 hyperlink)
		{
			if (!hyperlink.Range.IsEmpty && this.dictionary.ContainsKey(hyperlink.Range))
			{
				this.dictionary.Remove(hyperlink.Range);
			}
		}

		/// <summary>
		/// Adds an <see cref="T:GrapeCity.Documents.Excel.Hyperlink" /> to the collection. 
		/// </summary>
		public void Add(Hyperlink2 item)
		{
			this.AddKey(item);
			this.list.Add(item);
		}

		/// <summary>
		/// Removes all the members of the <see cref="T:GrapeCity.Documents.Excel.HyperlinkCollection" />. 
		/// </summary>
		public void Clear()
		{
			this.dictionary.Clear();
			this.list.Clear();
		}

		/// <summary>
		/// Determines whether the <see cref="T:GrapeCity.Documents.Excel.HyperlinkCollection" /> contains an <see cref="T:GrapeCity.Documents.Excel.Hyperlink" /> object. 
		/// </summary>
		public bool Contains(Hyperlink2 item)
		{
			return this.list.Contains(item);
		}

		/// <summary>
		/// Determines whether the <see cref="T:GrapeCity.Documents.Excel.HyperlinkCollection" /> contains an <see cref="T:GrapeCity.Documents.Excel.Hyperlink" /> object. 
		/// </summary>
		public bool ContainsKey(CellRange5 anchor)
		{
			return this.dictionary.ContainsKey(anchor);
		}

		/// <summary>
		/// Determines whether the <see cref="T:GrapeCity.Documents.Excel.HyperlinkCollection" /> contains and <see cref="T:GrapeCity.Documents.Excel.Hyperlink" /> object. 
		/// </summary>
		public bool TryGetByKey(CellRange5 anchor, out Hyperlink2 hyperlink)
		{
			return this.dictionary.TryGetValue(anchor, out hyperlink);
		}

		/// <summary>
		/// Copies the entire <see cref="T:GrapeCity.Documents.Excel.HyperlinkCollection" /> to a compatible one-dimensional Array, starting at the specified index of the target array. 
		/// </summary>
		public void CopyTo(Hyperlink2[] array, int arrayIndex)
		{
			this.list.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns an enumerator object that can iterate through the HyperlinkCollection. 
		/// </summary>
		public IEnumerator<Hyperlink2> GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		/// <summary>
		/// Searches for the specified hyperlink and returns the zero-based index of the first occurrence within the entire HyperLinkCollection. 
		/// </summary>
		public int IndexOf(Hyperlink2 item)
		{
			return this.list.IndexOf(item);
		}

		/// <summary>
		/// Inserts an element into the <see cref="T:GrapeCity.Documents.Excel.HyperlinkCollection" /> at the specified index. 
		/// </summary>
		public void Insert(int index, Hyperlink2 item)
		{
			// Takes the index entry of the link being displaced at this position, then indexes the
			// new one. The displaced link still moves down in the list. An out-of-range index
			// skips the index update and the list throws.
			if (index <= this.list.Count)
			{
				if (index < this.list.Count)
				{
					this.RemoveKey(this.list[index]);
				}
				this.AddKey(item);
			}
			this.list.Insert(index, item);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the System.Collections.Generic.ICollection`1. 
		/// </summary>
		public bool Remove(Hyperlink2 item)
		{
			// The key goes first, so a duplicate-range item that is not indexed can still remove
			// the indexed one.
			this.RemoveKey(item);
			return this.list.Remove(item);
		}

		/// <summary>
		/// Removes the element at the specified index of the <see cref="T:GrapeCity.Documents.Excel.HyperlinkCollection" />. 
		/// </summary>
		public void RemoveAt(int index)
		{
			this.RemoveKey(this.list[index]);
			this.list.RemoveAt(index);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		private List<Hyperlink2> list;

		private Dictionary<CellRange5, Hyperlink2> dictionary;
	}
}
