/*
 * Cuts strings by display columns rather than by characters. Create expands each character into
 * one cell, or into two cells when the culture rates it Double. Substring rebuilds the text
 * between two column positions. A double-width character cut in half by either boundary is
 * replaced by a space, so the result keeps the requested width. A per-thread StringBuilder is
 * reused to build results.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel
{
	internal class DbcsTextSlicer
	{
		/// <summary>
		/// Shared by null and empty input. Its empty cell list makes every Substring call return an
		/// empty string.
		/// </summary>
		private static readonly DbcsTextSlicer EmptySlicer = new DbcsTextSlicer();

		[ThreadStatic]
		private static StringBuilder cachedBuilder;

		private readonly List<CharCell> cells;

		private DbcsTextSlicer()
			: this(new List<CharCell>())
		{
		}

		private DbcsTextSlicer(List<CharCell> cells)
		{
			this.cells = cells;
		}

		public static DbcsTextSlicer Create(CultureTextInfo textInfo, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return EmptySlicer;
			}

			// The capacity allows for every character being double width.
			List<CharCell> cells = new List<CharCell>(text.Length * 2);
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (textInfo.GetCharWidth(ch) == CultureTextInfo.CharWidth.Double)
				{
					// The two cells share the character, with Index 0 and 1. Only the cell with
					// the last index emits it, so the pair yields one char.
					cells.Add(new CharCell(ch, 2, 0));
					cells.Add(new CharCell(ch, 2, 1));
				}
				else
				{
					cells.Add(new CharCell(ch, 1, 0));
				}
			}
			return new DbcsTextSlicer(cells);
		}

		private static StringBuilder GetBuilder()
		{
			// ThreadStatic gives each thread its own builder. Each result is copied out by
			// ToString before the builder is cleared and reused.
			if (cachedBuilder == null)
			{
				cachedBuilder = new StringBuilder();
			}
			else
			{
				cachedBuilder.Clear();
			}
			return cachedBuilder;
		}

		public string Substring(int start, int length, bool markSplitChar)
		{
			if (start < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(start));
			}
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}

			// end is clamped to the cell count. Example: for "a" followed by a double-width X, the
			// cells are a, X0, X1. Substring(0, 2) yields "a " because the range ends on X's first
			// half.
			int end = Math.Min(start + length, cells.Count);
			// With markSplitChar set and an empty range, a start on the second half of a wide
			// character returns a single space. Any other empty range returns an empty string.
			if (markSplitChar && end <= start)
			{
				if (start >= cells.Count)
				{
					return string.Empty;
				}
				CharCell cell = cells[start];
				if (cell.Width > 1 && cell.Index > 0)
				{
					return " ";
				}
			}
			return BuildString(start, end);
		}

		private string BuildString(int start, int end)
		{
			StringBuilder builder = GetBuilder();
			for (int i = start; i < end; i++)
			{
				CharCell cell = cells[i];
				if (cell.Width < 2)
				{
					builder.Append(cell.Character);
				}
				else
				{
					int lastIndex = cell.Width - 1;
					// A range that starts on the second half of a wide character emits a space for
					// that half.
					if (i == start && cell.Index > 0)
					{
						builder.Append(' ');
					}
					else if (i == end - 1 && cell.Index < lastIndex)
					{
						builder.Append(' ');
					}
					else if (cell.Index == lastIndex)
					{
						builder.Append(cell.Character);
					}
				}
			}
			return builder.ToString();
		}

		private struct CharCell
		{
			public char Character { get; }

			public byte Width { get; }

			public byte Index { get; }

			public CharCell(char character, byte width, byte index)
			{
				Character = character;
				Width = width;
				Index = index;
			}
		}
	}
}
