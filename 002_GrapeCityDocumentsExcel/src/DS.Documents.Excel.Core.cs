/*
 * Formula array constants and reference placeholders that write themselves as formula text, plus a
 * sheet's collection of cell notes. Add casts each note, gives Comment2 notes their owner, files
 * them in a cell index and drops the cached sorted list. The next SortedComments read rebuilds
 * that list from the index keys through the shared lookup, ordered by the anchor's g and then h.
 * Notes keep only an integer Index into the collection's Strings list, so StringValue works only
 * once Owner has been set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// A literal array in a formula; bh is set to Array so the kind check can tell it apart from
	/// other references.
	/// </summary>
	internal class ArrayConstant : FormulaReference
	{
		/// <summary>
		/// Value array.
		/// </summary>
		private ValueGrid values;

		/// <summary>
		/// Gets or sets the value array.
		/// </summary>
		public ValueGrid Values
		{
			get => values;
			set
			{
				if (this.values != value)
				{
					this.values = value;
				}
			}
		}

		public ArrayConstant(int row, int column) : base(row, column)
		{
			this.bh = ValueTypes.Array;
		}

		public override FormulaReference Clone()
		{
			// The copy is rebuilt from m and n, and the grid is copied with pp() rather than
			// shared by reference.
			ArrayConstant clone = new ArrayConstant(this.m, this.n);
			if (this.Values != null)
				clone.Values = this.Values.pp();
			return clone;
		}

		public override void Write(ValueWriter writer, WriteContext context)
		{
			// This follows spreadsheet array-constant syntax: ";" goes between steps of the outer
			// loop (bounded by po(0)) and "," between steps of the inner loop (po(1)). A grid with
			// po values 2 and 2 holding 1, 2, 3, 4 writes {1,2;3,4}.
			writer.Append("{");
			for (int i = 0; i < this.values.po(0); i++)
			{
				if (i > 0)
				{
					writer.Append(";");
				}
				for (int j = 0; j < this.values.po(1); j++)
				{
					if (j > 0)
					{
						writer.Append(",");
					}
					ArrayConstant.WriteValue(writer, this.values[i, j]);
				}
			}
			writer.Append("}");
		}

		/// <summary>
		/// Each cell is written by the kind stored in h; kinds not listed here write nothing.
		/// </summary>
		private static void WriteValue(ValueWriter writer, CalcValue2 value)
		{
			switch (value.h)
			{
				case CellValueType.Empty:
					writer.Append("Empty");
					return;
				case CellValueType.Number:
					// Invariant culture keeps 1.5 as "1.5" whatever the thread culture is, so the
					// decimal mark is never confused with the "," separator.
					writer.Append(value.j.ToString(System.Globalization.CultureInfo.InvariantCulture));
					return;
				case CellValueType.Text:
					// Inner quotes are doubled, so a"b becomes "a""b".
					writer.Append("\"" + (value.n ?? string.Empty).Replace("\"", "\"\"") + "\"");
					return;
				case CellValueType.Logical:
					// bool.ToString gives "True", which is upper-cased to TRUE.
					writer.Append(value.l.ToString().ToUpperInvariant());
					return;
				case CellValueType.Error:
					writer.Append(ErrorText.a(value.m));
					return;
				default:
					return;
			}
		}
	}

	internal class ReferenceNode : FormulaReference
	{
		/// <summary>
		/// The position of the reference in an outside list; the node holds no cells itself.
		/// </summary>
		public int Index;

		public ReferenceNode(int index, ValueTypes kind) : base(0, 0)
		{
			this.Index = index;
			this.bh = kind;
		}

		public override FormulaReference Clone()
		{
			return new ReferenceNode(this.Index, this.bh);
		}

		/// <summary>
		/// The node holds only the position of a reference in a list outside the formula; written
		/// on its own it has no cells to name, so it writes the reference error.
		/// </summary>
		public override void Write(ValueWriter writer, WriteContext context)
		{
			writer.Append(ErrorText.a(CalcError.Ref));
		}
	}

	internal partial class CommentCollection : IEnumerable
	{
		/// <summary>
		/// The list starts with one entry, so strings added later get indexes from 1.
		/// </summary>
		private List<string> strings = new List<string>() { "" };

		public CommentCollection()
		{
			this.lookup = new StyleLookup2<LegacyComment>(null);
			this.index = new CommentIndex<LegacyComment>(this.lookup);
		}

		/// <summary>
		/// Gets or sets string resource index.
		/// </summary>
		public List<string> Strings
		{
			get => strings;
			set => strings = value;
		}

		/// <summary>
		/// A linear search makes duplicates reuse their index. On a new collection, "a" returns 1,
		/// a second "a" returns 1 again, and then "b" returns 2.
		/// </summary>
		public int GetOrAddString(string value)
		{
			int num = this.Strings.IndexOf(value);
			if (num >= 0)
			{
				return num;
			}
			this.Strings.Add(value);
			return this.Strings.Count - 1;
		}

		public CommentCollection CloneFor(IWorksheet2 sheet)
		{
			CommentCollection clone = new CommentCollection();
			clone.strings.Clear();
			clone.strings.AddRange(strings);
			// The copied index is tied to the clone's own lookup, so keys resolve against the
			// clone.
			if (this.index != null) clone.index = this.index.CopyFor(clone.lookup);
			return clone;
		}

		private readonly StyleLookup2<LegacyComment> lookup;

		private CommentIndex<LegacyComment> index;

		/// <summary>
		/// Gets keys of all comments.
		/// </summary>
		public RangeMap<int> Positions
		{
			get
			{
				if (this.index == null)
				{
					// The index is recreated lazily if it is missing, so callers always get a map
					// back.
					this.index = new CommentIndex<LegacyComment>(this.lookup);
				}
				return this.index.CellNumbers;
			}
		}

		private List<LegacyComment> sortedComments;

		/// <summary>
		/// Gets all of the comments in row-column order.
		/// </summary>
		public List<LegacyComment> SortedComments
		{
			get
			{
				if (sortedComments == null)
				{
					this.RebuildSorted();
				}
				return sortedComments;
			}
		}

		public void RebuildSorted()
		{
			// Keys come from the position map and are resolved to notes through the lookup, then
			// sorted by anchor g and then h.
			List<int> list = this.Positions.e().ToList();
			this.sortedComments = new List<LegacyComment>();
			list.ForEach(AddSortedComment);
			sortedComments.Sort((a, b) =>
			{
				CellRange b2 = a.h;
				CellRange b3 = b.h;
				if (b2.g != b3.g)
				{
					return b2.g.CompareTo(b3.g);
				}
				return b2.h.CompareTo(b3.h);
			});
		}

		/// <summary>
		/// Gets a value indicating whether this collection is empty.
		/// </summary>
		public bool IsEmpty => this.Positions.l;

		public IEnumerator<GrapeCity.Documents.Excel.Drawing.IComment2> GetComments()
		{
			// A fresh list is returned, so a later rebuild or removal in the cache does not
			// disturb an enumeration that is running.
			var list = new List<GrapeCity.Documents.Excel.Drawing.IComment2>(this.SortedComments.Cast<GrapeCity.Documents.Excel.Drawing.IComment2>());
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetComments();
		}

		public void RemovePosition(CellRange range)
		{
			this.Positions.ak(range);
		}

		/// <summary>
		/// Rewrites each note's anchor as a one-cell range from the map's row and column, so the
		/// notes agree with their stored positions.
		/// </summary>
		public void UpdateCommentCells()
		{
			for (int j = 0; j < this.Positions.k; j++)
			{
				// The map is read as bands of rows, each with its runs of columns.
				RowSpan<int> range = this.Positions[j];
				foreach (RangeEntry<int> entry in range.Entries)
				{
					this.lookup.a(entry.Value).h = new CellRange(range.StartRow, entry.Start, 1, 1);
				}
			}
		}

		/// <summary>
		/// Adds the specified comment.
		/// </summary>
		/// <param name="comment">The comment.</param>
		public void Add(GrapeCity.Documents.Excel.Drawing.IComment2 comment)
		{
			// Throws InvalidCastException for any IComment2 that is not a note (LegacyComment, Comment2 one kind of it).
			LegacyComment comment2 = (LegacyComment)comment;
			if (comment2 is Comment2 owned)
				owned.Owner = this;
			// The note is filed under its current anchor h. The cached order is then dropped so
			// the next read rebuilds it.
			this.index.Add(comment2.h, comment2);
			this.InvalidateSorted();
		}

		public void InvalidateSorted()
		{
			this.sortedComments = null;
		}

		internal LegacyComment GetComment(int row, int column)
		{
			return this.index.Get(row, column);
		}

		private void AddSortedComment(int key)
		{
			this.sortedComments.Add(this.lookup.a(key));
		}
	}

	internal class CommentStyle : GrapeCity.Documents.Excel.Drawing.IStyle
	{
		private bool? isVisible;

		private double? scale;

		private string text;

		private bool? isLocked;

		private int? priority;

		public bool? IsVisible
		{
			get
			{
				return this.isVisible;
			}
			set
			{
				this.isVisible = value;
			}
		}

		public double? Scale
		{
			get
			{
				return this.scale;
			}
			set
			{
				this.scale = value;
			}
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		public bool? IsLocked
		{
			get
			{
				return this.isLocked;
			}
			set
			{
				this.isLocked = value;
			}
		}

		public int? Priority
		{
			get
			{
				return this.priority;
			}
			set
			{
				this.priority = value;
			}
		}

		/// <summary>
		/// All five values are nullable values or strings, so the copy shares no mutable state with
		/// the original.
		/// </summary>
		public GrapeCity.Documents.Excel.Drawing.IStyle Clone()
		{
			return new CommentStyle
			{
								IsVisible = this.IsVisible,
								Scale = this.Scale,
								Text = this.Text,
								IsLocked = this.IsLocked,
								Priority = this.Priority
			};
		}
	}

	internal class Comment2 : LegacyComment, GrapeCity.Documents.Excel.Drawing.IComment2
	{
		private IList<RichTextRun> runs;

		private CellRange address;

		/// <summary>
		/// Set by CommentCollection.Add. StringValue and Delete need it to be set.
		/// </summary>
		public CommentCollection Owner;

		private int index;

		private string text;

		private int? order;

		public IList<RichTextRun> Runs
		{
			get
			{
				if (runs == null)
				{
					runs = new List<RichTextRun>();
				}
				return runs;
			}
			set => runs = value;
		}

		/// <summary>
		/// Gets row and column
		/// </summary>
		public CellRange Address
		{
			// Address and Anchor both read the inherited h that the collection sorts and indexes
			// by.
			get
			{
				return this.h;
			}
			set
			{
				this.h = value;
			}
		}

		/// <summary>
		/// Gets or sets index to string.
		/// </summary>
		public int Index
		{
			get
			{
				return this.index;
			}
			set
			{
				this.index = value;
			}
		}

		public string Text
		{
			get => text;
			set => text = value;
		}

		public int? Order
		{
			get => order;
			set => order = value;
		}

		public GrapeCity.Documents.Excel.Drawing.IStyle Style
		{
			get
			{
				return this.style;
			}
			set
			{
				this.style = value;
			}
		}

		public Comment2 Clone()
		{
			Comment2 clone = new Comment2();
			// The owner is shared, and Style is cloned.
			clone.Owner = Owner;
			clone.Index = Index;
			clone.Text = Text;
			clone.Order = Order;
			clone.Style = Style.Clone();
			clone.Address = Address;
			// Runs are copied one by one with a(). The Runs getter creates an empty list when none
			// is set, so the loop also works then.
			clone.Runs = new List<RichTextRun>();
			foreach (RichTextRun item in Runs)
			{
				clone.Runs.Add(item.a());
			}
			return clone;
		}

		GrapeCity.Documents.Excel.Drawing.IComment2 GrapeCity.Documents.Excel.Drawing.IComment2.cb()
		{
			return this.Clone();
		}

		/// <summary>
		/// Gets row and column.
		/// </summary>
		public CellRange Anchor
		{
			get
			{
				return this.h;
			}
		}

		/// <summary>
		/// Gets string.
		/// </summary>
		public string StringValue
		{
			// Index must be within the owner's Strings list.
			get { return this.Owner.Strings[Index]; }
		}

		public void Delete()
		{
			// The position goes first. If the cache is empty, the rebuild triggered by
			// SortedComments already leaves this note out, and Remove finds nothing.
			this.Owner.Positions.ak(this.Address);
			this.Owner.SortedComments.Remove(this);
		}

		private GrapeCity.Documents.Excel.Drawing.IStyle style = new CommentStyle();
	}
}
