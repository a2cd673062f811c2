/*
 * Thickness is an immutable set of four integer side widths. Its constructors follow the
 * one-to-four value shorthand in top, right, bottom, left order, its parsers read that shorthand
 * from space-separated text, and it has value equality over all four sides. ItemIndex keeps
 * CellEntry lists in a two-level dictionary keyed by ints, created on the first read of Items. Its
 * shift methods rewrite the range of every entry it holds.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class Thickness : IEquatable<Thickness>
	{
		private readonly int left;

		private readonly int right;

		private readonly int top;

		private readonly int bottom;

		public int Left => left;

		public int Right => right;

		public int Top => top;

		public int Bottom => bottom;

		public Thickness(int uniform)
		{
			top = uniform;
			right = uniform;
			bottom = uniform;
			left = uniform;
		}

		public Thickness(int vertical, int horizontal)
		{
			top = vertical;
			right = horizontal;
			bottom = vertical;
			left = horizontal;
		}

		public Thickness(int top, int horizontal, int bottom)
		{
			this.top = top;
			right = horizontal;
			this.bottom = bottom;
			left = horizontal;
		}

		public Thickness(int top, int right, int bottom, int left)
		{
			this.top = top;
			this.right = right;
			this.bottom = bottom;
			this.left = left;
		}

		/// <summary>
		/// Null or empty text gives null, and a first token that is empty or "*" gives zero on all
		/// sides. One to four tokens map to the matching constructor, each read by double.Parse,
		/// converted by PointsToPixels and truncated toward zero by the int cast. Five or more
		/// tokens give null. A doubled space yields an empty token, which double.Parse rejects with
		/// a FormatException.
		/// </summary>
		internal static Thickness Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			string[] array = text.Split(' ');
			if (string.IsNullOrEmpty(array[0]) || "*".Equals(array[0]))
			{
				return new Thickness(0);
			}
			int num = array.Length;
			if (num == 1)
			{
				return new Thickness((int)FormulaDecoder.PointsToPixels(double.Parse(array[0]), -1));
			}
			if (num == 2)
			{
				return new Thickness((int)FormulaDecoder.PointsToPixels(double.Parse(array[0]), -1), (int)FormulaDecoder.PointsToPixels(double.Parse(array[1]), -1));
			}
			if (num == 3)
			{
				return new Thickness((int)FormulaDecoder.PointsToPixels(double.Parse(array[0]), -1), (int)FormulaDecoder.PointsToPixels(double.Parse(array[1]), -1), (int)FormulaDecoder.PointsToPixels(double.Parse(array[2]), -1));
			}
			if (num == 4)
			{
				return new Thickness((int)FormulaDecoder.PointsToPixels(double.Parse(array[0]), -1), (int)FormulaDecoder.PointsToPixels(double.Parse(array[1]), -1), (int)FormulaDecoder.PointsToPixels(double.Parse(array[2]), -1), (int)FormulaDecoder.PointsToPixels(double.Parse(array[3]), -1));
			}
			return null;
		}

		/// <summary>
		/// Same shape as Parse but keeps the numbers unconverted, and Convert.ToInt32 rounds to
		/// nearest with ties to even, so "2.5 3.7" gives top and bottom 2 and right and left 4.
		/// </summary>
		public static Thickness ParseTruncated(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			string[] array = text.Split(' ');
			if (string.IsNullOrEmpty(array[0]) || "*".Equals(array[0]))
			{
				return new Thickness(0);
			}
			int num = array.Length;
			if (num == 1)
			{
				return new Thickness(Convert.ToInt32(double.Parse(array[0])));
			}
			if (num == 2)
			{
				return new Thickness(Convert.ToInt32(double.Parse(array[0])), Convert.ToInt32(double.Parse(array[1])));
			}
			if (num == 3)
			{
				return new Thickness(Convert.ToInt32(double.Parse(array[0])), Convert.ToInt32(double.Parse(array[1])), Convert.ToInt32(double.Parse(array[2])));
			}
			if (num == 4)
			{
				return new Thickness(Convert.ToInt32(double.Parse(array[0])), Convert.ToInt32(double.Parse(array[1])), Convert.ToInt32(double.Parse(array[2])), Convert.ToInt32(double.Parse(array[3])));
			}
			return null;
		}

		/// <summary>
		/// Writes the sides in the order ParseTruncated reads them, so "1 2 3 4" survives a round
		/// trip.
		/// </summary>
		public override string ToString()
		{
			return top.ToString() + " " + right.ToString() + " " + bottom.ToString() + " " + left.ToString();
		}

		/// <summary>
		/// Uses the same side order, with each side converted by PixelsToPoints into the points
		/// that Parse expects.
		/// </summary>
		public string ToUnitString()
		{
			return FormulaDecoder.PixelsToPoints(top).ToString() + " " + FormulaDecoder.PixelsToPoints(right).ToString() + " " + FormulaDecoder.PixelsToPoints(bottom).ToString() + " " + FormulaDecoder.PixelsToPoints(left).ToString();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Thickness);
		}

		public bool Equals(Thickness other)
		{
			if (other != null && Left == other.Left && Right == other.Right && Top == other.Top)
			{
				return Bottom == other.Bottom;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return (((unchecked(551583723 * -1521134295) + Left.GetHashCode()) * -1521134295 + Right.GetHashCode()) * -1521134295 + Top.GetHashCode()) * -1521134295 + Bottom.GetHashCode();
		}
	}
	internal class ItemIndex : MergedCells
	{
		private readonly IWorksheet2 owner;

		private Dictionary<int, Dictionary<int, List<CellEntry>>> items;

		public IWorksheet2 Owner => owner;

		public ItemIndex(IWorksheet2 owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Created lazily on first read. The shift methods check the field rather than this
		/// property, so they return at once until then.
		/// </summary>
		public Dictionary<int, Dictionary<int, List<CellEntry>>> Items => items ?? (items = new Dictionary<int, Dictionary<int, List<CellEntry>>>());

		/// <summary>
		/// Applies InsertRows(index, count) to every entry's range. The range is read into a local,
		/// changed, and assigned back to entry.i, so the change holds even if CellRange is a value
		/// type.
		/// </summary>
		public void MoveRows(int index, int count)
		{
			if (items == null)
			{
				return;
			}
			foreach (Dictionary<int, List<CellEntry>> rows in items.Values)
			{
				foreach (List<CellEntry> entries in rows.Values)
				{
					foreach (CellEntry entry in entries)
					{
						CellRange range = entry.i;
						range.InsertRows(index, count);
						entry.i = range;
					}
				}
			}
		}

		/// <summary>
		/// Applies RemoveRows to every entry's range, written back the same way.
		/// </summary>
		public void MoveColumns(int index, int count)
		{
			if (items == null)
			{
				return;
			}
			foreach (Dictionary<int, List<CellEntry>> rows in items.Values)
			{
				foreach (List<CellEntry> entries in rows.Values)
				{
					foreach (CellEntry entry in entries)
					{
						CellRange range = entry.i;
						range.RemoveRows(index, count);
						entry.i = range;
					}
				}
			}
		}

		/// <summary>
		/// Applies InsertColumns to every entry's range, written back the same way.
		/// </summary>
		public void ResizeRows(int index, int count)
		{
			if (items == null)
			{
				return;
			}
			foreach (Dictionary<int, List<CellEntry>> rows in items.Values)
			{
				foreach (List<CellEntry> entries in rows.Values)
				{
					foreach (CellEntry entry in entries)
					{
						CellRange range = entry.i;
						range.InsertColumns(index, count);
						entry.i = range;
					}
				}
			}
		}

		/// <summary>
		/// Applies RemoveColumns to every entry's range, written back the same way.
		/// </summary>
		public void ResizeColumns(int index, int count)
		{
			if (items == null)
			{
				return;
			}
			foreach (Dictionary<int, List<CellEntry>> rows in items.Values)
			{
				foreach (List<CellEntry> entries in rows.Values)
				{
					foreach (CellEntry entry in entries)
					{
						CellRange range = entry.i;
						range.RemoveColumns(index, count);
						entry.i = range;
					}
				}
			}
		}
	}
    
}
