/*
 * Serializes OpenType and CFF font data, whole or subset, into a growable table of 16 KB chunks,
 * then copies that data out to a stream, a managed array or unmanaged memory. Entry points that
 * build output reset the shared write counters and hand this writer to a FontTables or CffTable
 * instance. That instance fills it through the big-endian Write* primitives, Position, Length and
 * EnsureCapacity, and the entry point then copies the first Length bytes out chunk by chunk.
 * Because every such call reuses the same chunks and counters, an instance builds one output at a
 * time and each call overwrites what the last one left behind. Whole-font requests for plain
 * single-font sources bypass the chunks and copy the source bytes directly. CompactFonts groups
 * near-identical fonts and merges each group into one collection.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Text
{
	/// <summary>
	/// OpenType 폰트 파일을 쓰는 클래스입니다.
	/// </summary>
	public class FontWriter
	{
		/// <summary>
		/// bufferCount is the number of chunk slots the table starts with. No chunk is allocated
		/// until a write reaches it, and AllocNewBuffer grows the slot table when an index passes
		/// its end.
		/// </summary>
		internal FontWriter(int bufferCount)
		{
			_buffers = new byte[bufferCount][];
			_maxBufferCount = bufferCount;
		}

		/// <summary>
		/// Starts with 128 chunk slots, which is room for 128 × 16384 = 2 MB before the slot table
		/// has to grow.
		/// </summary>
		public FontWriter() : this(_dfltBufferCount) { }

		/// <summary>
		/// Groups fonts that match in masked flags, glyph count, font revision and the ten PANOSE
		/// bytes, and merges each group of two or more through CompactFonts_. On return, indices[k]
		/// is the 1-based position of font k's merged blob in mergedFonts, or 0 if font k was not
		/// merged. Returns true when at least one merged blob was produced.
		/// </summary>
		public bool CompactFonts(List<Font> fonts, out int[] indices, out byte[][] mergedFonts, FontSubsetFlags subsetFlags)
		{
			if (fonts == null)
				throw new ArgumentNullException(nameof(fonts));

			int n = fonts.Count;
			indices = new int[n];
			List<int> fontIndices = new List<int>();
			// A font takes part only if its flags, masked with these two, equal RequiredTables
			// alone, so any PostScript bit excludes it.
			const FontFlags requiredFlags = FontFlags.PostScript | FontFlags.RequiredTables;
			// Flag bits outside this mask are ignored when deciding whether two fonts may share a
			// merged file.
			const FontFlags allowedFlags = requiredFlags | FontFlags.FixedPitch | FontFlags.Vertical |
				FontFlags.Italic | FontFlags.Bold | FontFlags.Oblique | FontFlags.Underscore |
				FontFlags.Strikeout | FontFlags.Negative | FontFlags.Hollow | FontFlags.LastResort;

			for (int i = 0; i < n; i++)
			{
				if ((fonts[i].Flags & requiredFlags) == FontFlags.RequiredTables)
					fontIndices.Add(i);
			}

			List<Font> srcFonts = new List<Font>();
			List<int> srcIndices = new List<int>();
			List<byte[]> srcFonts2 = new List<byte[]>();

			// Each pass takes the last remaining candidate as the group's representative and
			// removes it, then scans the rest downward. Removing at j while counting down leaves
			// the indices still to visit unshifted.
			int j = fontIndices.Count - 1;

			while (j >= 0)
			{
				int fi = fontIndices[j];
				fontIndices.RemoveAt(j);
				srcIndices.Add(fi);

				Font font = fonts[fi];
				byte[] panose = font.Panose;
				int fontRevision = font.FontRevision;
				int glyphCount = font.NumGlyphs;
				FontFlags fontFlags = font.Flags & allowedFlags;

				j--;

				for (; j >= 0; j--)
				{
					fi = fontIndices[j];
					Font font2 = fonts[fi];

					// Equals here resolves to the static byte-array overload below, not
					// object.Equals.
					if ((font2.Flags & allowedFlags) == fontFlags && font2.NumGlyphs == glyphCount &&
						font2.FontRevision == fontRevision && Equals(font2.Panose, panose))
					{
						srcFonts.Add(font2);
						srcIndices.Add(fi);
						fontIndices.RemoveAt(j);
					}
				}

				// A representative with no match is dropped from the candidates without output,
				// and its indices entry stays 0.
				if (srcFonts.Count > 0)
				{
					// The representative goes last because CompactFonts_ takes the last list item
					// as the font whose tables lead the merged file.
					srcFonts.Add(font);

					// A merge that throws is swallowed: the group's fonts keep index 0 and nothing
					// is added to srcFonts2, so later groups still number consecutively.
					try
					{
						srcFonts2.Add(CompactFonts_(srcFonts, subsetFlags));
						// fi is the 1-based slot of the blob just added. After the first
						// successful merge Count is 1, which matches mergedFonts[1] filled below.
						fi = srcFonts2.Count;
						// n is reused here for the group size; the original font count is no
						// longer needed.
						n = srcIndices.Count;

						for (int i = 0; i < n; i++)
						{
							indices[srcIndices[i]] = fi;
						}
					}
					catch
					{
					}

					// Only matched fonts ever enter srcFonts, so when there were no matches the
					// list is already empty and needs no clearing.
					srcFonts.Clear();
				}

				srcIndices.Clear();
				// Restarts from the last remaining candidate. The loop ends once every candidate
				// has been grouped or dropped.
				j = fontIndices.Count - 1;
			}

			n = srcFonts2.Count;
			// Slot 0 stays null so that merged blobs sit at 1..n and 0 in indices can mean "not
			// merged".
			mergedFonts = new byte[n + 1][];

			for (int i = 0; i < n; i++)
			{
				mergedFonts[i + 1] = srcFonts2[i];
			}

			return n > 0;
		}

		/// <summary>
		/// Treats two PANOSE arrays as equal when their first ten bytes match. Each XOR is between
		/// 0 and 255 and never negative, so the sum is zero only if every pair is equal. Both
		/// arrays must hold at least ten bytes or the indexing throws.
		/// </summary>
		static bool Equals(byte[] p1, byte[] p2)
		{
			return (p1[0] ^ p2[0]) + (p1[1] ^ p2[1]) + (p1[2] ^ p2[2]) + (p1[3] ^ p2[3]) + (p1[4] ^ p2[4])
				+ (p1[5] ^ p2[5]) + (p1[6] ^ p2[6]) + (p1[7] ^ p2[7]) + (p1[8] ^ p2[8]) + (p1[9] ^ p2[9]) == 0;
		}

		/// <summary>
		/// Builds one collection from the fonts in the list and returns it as a new array of
		/// exactly its length. The last item is removed and becomes the representative that
		/// FontTables is built from, and the remaining n fonts go to WriteCollection. The caller's
		/// list is changed both by this removal and by the swap below.
		/// </summary>
		byte[] CompactFonts_(List<Font> fonts, FontSubsetFlags subsetFlags)
		{
			// Resetting both counters makes the collection start at offset 0. Chunks from earlier
			// calls are reused, not freed.
			_internalLength = _externalLength = 0;
			int n = fonts.Count - 1;
			Font rproFont = fonts[n];
			fonts.RemoveAt(n);

			if ((subsetFlags & FontSubsetFlags.CmapName) != 0 && !rproFont.HasCmapTable)
			{
				// see if there's another font, which has a cmap table.
				// If so, the resultant merged font should use that font.

				for (int i = 0; i < n; i++)
				{
					Font font = fonts[i];

					if (font.HasCmapTable)
					{
						// The former representative takes the cmap font's place, so every font
						// still reaches WriteCollection.
						fonts[i] = rproFont;
						rproFont = font;
						break;
					}
				}
			}

			FontTables tables = new FontTables(rproFont);
			tables.WriteCollection(this, fonts, n, subsetFlags);

			int length2 = _internalLength;
			byte[] fontData = new byte[length2];

			unsafe
			{
				fixed (byte* p = fontData)
				{
					byte* p2 = p;
					// Splits the length into whole chunks and a tail. For 40000 bytes, 40000 >> 14
					// = 2 full chunks (32768 bytes), and 40000 & 16383 = 7232 bytes come from
					// chunk 2.
					int dn = length2 >> FontWriter.BufferBits;
					length2 &= FontWriter._bufferSize - 1;

					for (int i = 0; i < dn; i++)
					{
						Marshal.Copy(_buffers[i], 0, new IntPtr(p2), FontWriter._bufferSize);
						p2 = p2 + FontWriter._bufferSize;
					}

					// A zero tail means the data ended exactly on a chunk boundary, in which case
					// chunk dn may not exist.
					if (length2 != 0)
					{
						Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length2);
					}
				}
			}

			return fontData;
		}

		/// <summary>
		/// Returns the font as unmanaged memory from Marshal.AllocHGlobal, with its size in length.
		/// The caller owns the block and releases it with Marshal.FreeHGlobal. When the font cannot
		/// be subset or no flag in AllFlags is set, the whole font is copied; otherwise
		/// WriteGlyphSubset runs with a null glyph set.
		/// </summary>
		internal unsafe byte* SubsetToNativeMemory(Font font, out int length, FontSubsetFlags subsetFlags)
		{
			if (font.CanSubset == false || (subsetFlags & FontSubsetFlags.AllFlags) == 0)
			{
				byte[] fontArray = WholeFontToArray(font);
				length = fontArray.Length;
				byte* p = (byte*)Marshal.AllocHGlobal(length);
				Marshal.Copy(fontArray, 0, new IntPtr(p), length);
				return p;
			}

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteGlyphSubset(this, null, subsetFlags);

			int length2 = _internalLength;
			// length receives the full size before length2 is cut down to the tail byte count.
			length = length2;
			byte* fontData = (byte*)Marshal.AllocHGlobal(length2);
			byte* p2 = fontData;
			// The unmanaged block does not move, so unlike the array methods no fixed statement is
			// needed and the pointer is advanced directly.
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				Marshal.Copy(_buffers[i], 0, new IntPtr(p2), FontWriter._bufferSize);
				p2 = p2 + FontWriter._bufferSize;
			}

			if (length2 != 0)
			{
				Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length2);
			}

			return fontData;
		}

		/// <summary>
		/// 폰트 파일 전체를 스트림에 출력합니다.
		/// TrueType Collection인 경우는 폰트 하나를 지정하는 TTF 파일로 만들어서 쓰기 때문에 TTF 용량보다 조금 더 커집니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int WholeFontToStream(Stream stream, Font font)
		{
			// Plain single-font sources are copied byte for byte: from FontData when it is set,
			// otherwise from the file at FontPath.
			if (font.Collection == false && font.Compressed == false)
			{
				if (font.FontData != null)
				{
					int length = font.FontData.Length;
					stream.Write(font.FontData, 0, length);
					return length;
				}

				// The file is mapped read-only. leaveOpen is true because the outer using block
				// disposes the FileStream itself, and a view size of 0 maps the whole file.
				using (FileStream fileStream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read,
					FileShare.Read, 4096,
					FileOptions.RandomAccess))
				using (MemoryMappedFile mmFile = MemoryMappedFile.CreateFromFile(fileStream, null, 0,
					MemoryMappedFileAccess.Read, HandleInheritability.None, true))
				{
					using (MemoryMappedViewStream mmStream = mmFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
					{
						// The length is taken from the FileStream because a view stream's length
						// can be rounded up to a page boundary.
						int length = (int)fileStream.Length;
						byte[] fontData = StreamHelper.ReadStream(mmStream, length);
						stream.Write(fontData, 0, length);
						return length;
					}
				}
			}

			// Collections and compressed fonts are rebuilt instead of copied: WriteFontFile is
			// used for a font from a collection, WriteFontFileSource otherwise.
			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);

			if (font.Collection)
				tables.WriteFontFile(this);
			else
				tables.WriteFontFileSource(this);

			int length2 = _internalLength;
			// This is the same whole-chunk and tail split as in CompactFonts_, but written
			// straight to the stream.
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				stream.Write(_buffers[i], 0, _bufferSize);
			}

			if (length2 != 0)
			{
				stream.Write(_buffers[dn], 0, length2);
			}

			// _internalLength still holds the full size; only the local copy was masked.
			return _internalLength;
		}

		/// <summary>
		/// 지정한 글리프가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="subsetFlags">서브셋 플래그들입니다.</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int GlyphsToStream(Stream stream, Font font, HashSet<ushort> glyphIDs,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfRenderer)
		{
			// Falls back to the whole font when the font cannot be subset or no flag in AllFlags
			// is set, so glyphIDs is then ignored.
			if (font.CanSubset == false || (subsetFlags & FontSubsetFlags.AllFlags) == 0)
				return WholeFontToStream(stream, font);

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteGlyphSubset(this, glyphIDs, subsetFlags);

			int length2 = _internalLength;
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				stream.Write(_buffers[i], 0, _bufferSize);
			}

			if (length2 != 0)
			{
				stream.Write(_buffers[dn], 0, length2);
			}

			return _internalLength;
		}

		/// <summary>
		/// 지정한 문자가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		/// <param name="subsetFlags">서브셋 플래그들입니다.</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int CharsToStream(Stream stream, Font font, Utf32CodeSet utf32CodeSet,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			// Converts the code set to a HashSet and delegates. Every Utf32CodeSet overload in
			// this class follows the same pattern.
			return CharsToStream(stream, font, utf32CodeSet.ToHashSet(), subsetFlags);
		}

		/// <summary>
		/// 지정한 문자가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		/// <param name="subsetFlags">서브셋 플래그들입니다.</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int CharsToStream(Stream stream, Font font, HashSet<int> utf32Chars,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			// Uses the same whole-font fallback as GlyphsToStream, so utf32Chars is ignored when
			// it applies.
			if (font.CanSubset == false || (subsetFlags & FontSubsetFlags.AllFlags) == 0)
				return WholeFontToStream(stream, font);

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteUnicodeSubset(this, utf32Chars, subsetFlags);

			int length2 = _internalLength;
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				stream.Write(_buffers[i], 0, _bufferSize);
			}

			if (length2 != 0)
			{
				stream.Write(_buffers[dn], 0, length2);
			}

			return _internalLength;
		}

		/// <summary>
		/// 지정한 글리프와 문자가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		/// <param name="subsetFlags">서브셋 플래그들입니다.</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int GlyphsAndCharsToStream(Stream stream, Font font, HashSet<ushort> glyphIDs, Utf32CodeSet utf32CodeSet,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			return GlyphsAndCharsToStream(stream, font, glyphIDs, utf32CodeSet.ToHashSet(), subsetFlags);
		}

		/// <summary>
		/// 지정한 글리프와 문자가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		/// <param name="subsetFlags">서브셋 플래그들입니다.</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int GlyphsAndCharsToStream(Stream stream, Font font, HashSet<ushort> glyphIDs, HashSet<int> utf32Chars,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			// The checks run in this order: the whole-font fallback wins first. Then a null
			// character set reduces the call to GlyphsToStream, and a null glyph set reduces it to
			// CharsToStream. Only with both sets present does WriteSubset run. With both null,
			// GlyphsToStream receives a null glyph set.
			if (font.CanSubset == false || (subsetFlags & FontSubsetFlags.AllFlags) == 0)
				return WholeFontToStream(stream, font);

			if (utf32Chars == null)
				return GlyphsToStream(stream, font, glyphIDs, subsetFlags);

			if (glyphIDs == null)
				return CharsToStream(stream, font, utf32Chars, subsetFlags);

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteSubset(this, glyphIDs, utf32Chars, subsetFlags);

			int length2 = _internalLength;
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				stream.Write(_buffers[i], 0, _bufferSize);
			}

			if (length2 != 0)
			{
				stream.Write(_buffers[dn], 0, length2);
			}

			return _internalLength;
		}

		/// <summary>
		/// 폰트 파일 전체를 메모리로 출력합니다.
		/// TrueType Collection인 경우는 폰트 하나를 지정하는 TTF 파일로 만들어서 출력하기 때문에 TTF 용량보다 조금 더 커집니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <returns>폰트 파일에 해당하는 바이트 배열입니다.</returns>
		public byte[] WholeFontToArray(Font font)
		{
			if (font.Collection == false && font.Compressed == false)
			{
				// The FontData array itself is returned, not a copy, so changes to the result
				// reach the font.
				if (font.FontData != null)
					return font.FontData;

				using (FileStream fileStream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read,
					FileShare.Read, 4096,
					FileOptions.RandomAccess))
				using (MemoryMappedFile mmFile = MemoryMappedFile.CreateFromFile(fileStream, null, 0,
					MemoryMappedFileAccess.Read, HandleInheritability.None, true))
				{
					using (MemoryMappedViewStream mmStream = mmFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
					{
						int length = (int)fileStream.Length;
						return StreamHelper.ReadStream(mmStream, length);
					}
				}
			}

			// As in WholeFontToStream, collections and compressed fonts are rebuilt into the
			// chunks, then copied into a new array.
			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);

			if (font.Collection)
				tables.WriteFontFile(this);
			else
				tables.WriteFontFileSource(this);

			unsafe
			{
				int length = _internalLength;
				byte[] buf = new byte[length];

				// buf is pinned so each full chunk and then the tail can be copied to an advancing
				// pointer.
				fixed (byte* p = buf)
				{
					byte* p2 = p;
					int dn = length >> FontWriter.BufferBits;
					length &= FontWriter._bufferSize - 1;

					for (int i = 0; i < dn; i++)
					{
						Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
						p2 = p2 + _bufferSize;
					}

					if (length != 0)
					{
						Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
					}
				}

				return buf;
			}
		}

		/// <summary>
		/// 지정한 글리프가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		public byte[] GlyphsToArray(Font font, HashSet<ushort> glyphIDs, FontSubsetFlags subsetFlags = FontSubsetFlags.PdfRenderer)
		{
			// Falls back to WholeFontToArray under the same conditions as GlyphsToStream.
			if (font.CanSubset == false || (subsetFlags & FontSubsetFlags.AllFlags) == 0)
				return WholeFontToArray(font);

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteGlyphSubset(this, glyphIDs, subsetFlags);

			unsafe
			{
				int length = _internalLength;
				byte[] buf = new byte[length];

				fixed (byte* p = buf)
				{
					byte* p2 = p;
					int dn = length >> FontWriter.BufferBits;
					length &= FontWriter._bufferSize - 1;

					for (int i = 0; i < dn; i++)
					{
						Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
						p2 = p2 + _bufferSize;
					}

					if (length != 0)
					{
						Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
					}
				}

				return buf;
			}
		}

		/// <summary>
		/// 지정한 문자가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		public byte[] CharsToArray(Font font, Utf32CodeSet utf32CodeSet,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			return CharsToArray(font, utf32CodeSet.ToHashSet(), subsetFlags);
		}

		/// <summary>
		/// 지정한 문자가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		public byte[] CharsToArray(Font font, HashSet<int> utf32Chars,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			// Falls back to WholeFontToArray under the same conditions as CharsToStream.
			if (font.CanSubset == false || (subsetFlags & FontSubsetFlags.AllFlags) == 0)
				return WholeFontToArray(font);

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteUnicodeSubset(this, utf32Chars, subsetFlags);

			unsafe
			{
				int length = _internalLength;
				byte[] buf = new byte[length];

				fixed (byte* p = buf)
				{
					byte* p2 = p;
					int dn = length >> FontWriter.BufferBits;
					length &= FontWriter._bufferSize - 1;

					for (int i = 0; i < dn; i++)
					{
						Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
						p2 = p2 + _bufferSize;
					}

					if (length != 0)
					{
						Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
					}
				}

				return buf;
			}
		}

		/// <summary>
		/// 지정한 글리프와 문자가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		public byte[] GlyphsAndCharsToArray(Font font, HashSet<ushort> glyphIDs, Utf32CodeSet utf32CodeSet,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			return GlyphsAndCharsToArray(font, glyphIDs, utf32CodeSet.ToHashSet(), subsetFlags);
		}

		/// <summary>
		/// 지정한 글리프와 문자가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		public byte[] GlyphsAndCharsToArray(Font font, HashSet<ushort> glyphIDs, HashSet<int> utf32Chars,
			FontSubsetFlags subsetFlags = FontSubsetFlags.PdfTextField)
		{
			if (font.CanSubset == false || (subsetFlags & FontSubsetFlags.AllFlags) == 0)
				return WholeFontToArray(font);

			// Null sets are routed the same way as in GlyphsAndCharsToStream.
			if (utf32Chars == null)
				return GlyphsToArray(font, glyphIDs, subsetFlags);

			if (glyphIDs == null)
				return CharsToArray(font, utf32Chars, subsetFlags);

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteSubset(this, glyphIDs, utf32Chars, subsetFlags);

			unsafe
			{
				int length = _internalLength;
				byte[] buf = new byte[length];

				fixed (byte* p = buf)
				{
					byte* p2 = p;
					int dn = length >> FontWriter.BufferBits;
					length &= FontWriter._bufferSize - 1;

					for (int i = 0; i < dn; i++)
					{
						Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
						p2 = p2 + _bufferSize;
					}

					if (length != 0)
					{
						Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
					}
				}

				return buf;
			}
		}

		/// <summary>
		/// CFF 폰트 파일 전체를 스트림에 출력합니다.
		/// TrueType Collection인 경우는 CFF 폰트 하나를 지정하는 CFF 파일로 만들어서 쓰기 때문에 CFF 용량보다 조금 더 커집니다.
		/// </summary>
		public unsafe int WholeCffToStream(Stream stream, Font font)
		{
			// RawTableIndex[4] holds a 1-based index into TableEntryList for the entry this method
			// treats as the CFF table, so a stored 0 gives -1 here.
			int fontIndex = font.RawTableIndex[4] - 1;

			if (fontIndex < 0)
				FontValidator.NotExpectedToBeHere();

			StructList<Font.CompressedTableEntry> cffPluses;
			Font.TableEntry cffHeader;

			// The lock on the font covers reading its data and the ByteCache lookup and update, so
			// concurrent calls on one font run one at a time.
			lock (font)
			{
				cffPluses = font.CompressedEntryList;

				// With no compressed entry list the table is stored raw. Its Length bytes at
				// Offset are copied straight from FontData, or from a mapped view of just that
				// range.
				if (cffPluses == null)
				{
					cffHeader = font.TableEntryList[fontIndex];

					if (font.FontData != null)
					{
						stream.Write(font.FontData, cffHeader.Offset, cffHeader.Length);
						return cffHeader.Length;
					}

					using (FileStream fileStream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read,
						FileShare.Read, 4096,
						FileOptions.RandomAccess))
					using (MemoryMappedFile mmFile = MemoryMappedFile.CreateFromFile(fileStream, null, 0,
						MemoryMappedFileAccess.Read, HandleInheritability.None, true))
					{
						using (MemoryMappedViewStream mmStream = mmFile.CreateViewStream(cffHeader.Offset,
							cffHeader.Length, MemoryMappedFileAccess.Read))
						{
							mmStream.CopyTo(stream);
							return cffHeader.Length;
						}
					}
				}

				// Compressed tables are expanded by DecompressTable. cffHeader.Length is the
				// stored byte count read from the source, and CompressedOffset is the number of
				// bytes written to the stream.
				Font.CompressedTableEntry cffPlus = cffPluses[fontIndex];
				byte[] cff;

				// Decompression runs only when there is no cached array or the weak reference's
				// target has been collected.
				if (cffPlus.ByteCache == null || !cffPlus.ByteCache.TryGetTarget(out cff))
				{
					cffHeader = font.TableEntryList[fontIndex];

					if (font.FontData != null)
					{
						fixed (byte* p = font.FontData)
						{
							cff = Font.DecompressTable(p + cffHeader.Offset, cffHeader.Length, cffPlus.CompressedOffset);
						}
					}
					else
					{
						using (FileStream fileStream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read,
							FileShare.Read, 4096,
							FileOptions.RandomAccess))
						using (MemoryMappedFile mmFile = MemoryMappedFile.CreateFromFile(fileStream, null, 0,
							MemoryMappedFileAccess.Read, HandleInheritability.None, true))
						using (MemoryMappedViewAccessor info = mmFile.CreateViewAccessor(cffHeader.Offset, cffHeader.Length,
							MemoryMappedFileAccess.Read))
						{
							// p starts null so that the finally block releases the view only if
							// AcquirePointer actually set it.
							byte* p = null;
							SafeMemoryMappedViewHandle handle = info.SafeMemoryMappedViewHandle;

							try
							{
								handle.AcquirePointer(ref p);
								cff = Font.DecompressTable(p, cffHeader.Length, cffPlus.CompressedOffset);
							}
							finally
							{
								if ((IntPtr)p != IntPtr.Zero)
									handle.ReleasePointer();
							}
						}
					}

					// The expanded bytes are held through a weak reference, so the collector can
					// reclaim them once no strong reference remains.
					cffPlus.ByteCache = new WeakReference<byte[]>(cff);
				}

				stream.Write(cff, 0, cffPlus.CompressedOffset);
				return cffPlus.CompressedOffset;
			}
		}

		/// <summary>
		/// 지정한 글리프의 CFF 폰트가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int CffGlyphsToStream(Stream stream, Font font, HashSet<ushort> glyphIDs)
		{
			// Unlike the OpenType methods, only CanSubset is checked, because these methods take
			// no subset flags.
			if (font.CanSubset == false)
				return WholeCffToStream(stream, font);

			// FontValidator.NotExpectedToBeHere is reached when a subsettable font has no CFF
			// table.
			if (font.HasCffTable == false)
				FontValidator.NotExpectedToBeHere();

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteCffSubset(this, glyphIDs);

			int length2 = _internalLength;
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				stream.Write(_buffers[i], 0, _bufferSize);
			}

			if (length2 != 0)
			{
				stream.Write(_buffers[dn], 0, length2);
			}

			return _internalLength;
		}

		/// <summary>
		/// 지정한 문자의 CFF 폰트가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int CffCharsToStream(Stream stream, Font font, Utf32CodeSet utf32CodeSet)
		{
			return CffCharsToStream(stream, font, utf32CodeSet.ToHashSet());
		}

		/// <summary>
		/// 지정한 문자의 CFF 폰트가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int CffCharsToStream(Stream stream, Font font, HashSet<int> utf32Chars)
		{
			if (font.CanSubset == false)
				return WholeCffToStream(stream, font);

			// Uses the same guards as CffGlyphsToStream, then WriteCffUnicodeSubset selects glyphs
			// by character.
			if (font.HasCffTable == false)
				FontValidator.NotExpectedToBeHere();

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteCffUnicodeSubset(this, utf32Chars);

			int length2 = _internalLength;
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				stream.Write(_buffers[i], 0, _bufferSize);
			}

			if (length2 != 0)
			{
				stream.Write(_buffers[dn], 0, length2);
			}

			return _internalLength;
		}

		/// <summary>
		/// 지정한 글리프와 문자의 CFF 폰트가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int CffGlyphsAndCharsToStream(Stream stream, Font font, HashSet<ushort> glyphIDs, Utf32CodeSet utf32CodeSet)
		{
			return CffGlyphsAndCharsToStream(stream, font, glyphIDs, utf32CodeSet.ToHashSet());
		}

		/// <summary>
		/// 지정한 글리프와 문자의 CFF 폰트가 사용하는 글리프들만 스트림에 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="stream">대상 스트림</param>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		/// <returns>폰트 파일의 길이입니다.</returns>
		public int CffGlyphsAndCharsToStream(Stream stream, Font font, HashSet<ushort> glyphIDs, HashSet<int> utf32Chars)
		{
			// The fallback comes before the null checks. A null character set goes to
			// CffGlyphsToStream and a null glyph set to CffCharsToStream; only when both are
			// present does WriteCffMappedSubset run.
			if (font.CanSubset == false)
				return WholeCffToStream(stream, font);

			if (utf32Chars == null)
				return CffGlyphsToStream(stream, font, glyphIDs);

			if (glyphIDs == null)
				return CffCharsToStream(stream, font, utf32Chars);

			if (font.HasCffTable == false)
				FontValidator.NotExpectedToBeHere();

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteCffMappedSubset(this, glyphIDs, utf32Chars);

			int length2 = _internalLength;
			int dn = length2 >> FontWriter.BufferBits;
			length2 &= FontWriter._bufferSize - 1;

			for (int i = 0; i < dn; i++)
			{
				stream.Write(_buffers[i], 0, _bufferSize);
			}

			if (length2 != 0)
			{
				stream.Write(_buffers[dn], 0, length2);
			}

			return _internalLength;
		}

		/// <summary>
		/// Cff 테이블 전체를 메모리로 출력합니다.
		/// </summary>
		/// <param name="cff">CFF 테이블</param>
		public unsafe byte[] WholeCffToArray(CffTable cff)
		{
			// Copies whatever SubsetCff writes when given null as its second argument into a new
			// array of exactly that length.
			_internalLength = _externalLength = 0;
			cff.SubsetCff(this, null);

			int length = _internalLength;
			byte[] buf = new byte[length];

			fixed (byte* p = buf)
			{
				byte* p2 = p;
				int dn = length >> FontWriter.BufferBits;
				length &= FontWriter._bufferSize - 1;

				for (int i = 0; i < dn; i++)
				{
					Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
					p2 = p2 + _bufferSize;
				}

				if (length != 0)
				{
					Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
				}
			}

			return buf;
		}

		/// <summary>
		/// CFF 폰트 파일 전체를 메모리로 출력합니다.
		/// TrueType Collection인 경우는 CFF 폰트 하나를 지정하는 CFF 파일로 만들어서 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		public unsafe byte[] WholeCffToArray(Font font)
		{
			// Uses the same table lookup and locking as WholeCffToStream, but returns the bytes
			// instead of writing them.
			int fontIndex = font.RawTableIndex[4] - 1;

			if (fontIndex < 0)
				FontValidator.NotExpectedToBeHere();

			byte[] cff = null;

			lock (font)
			{
				StructList<Font.CompressedTableEntry> cffPluses = font.CompressedEntryList;

				if (cffPluses == null)
				{
					Font.TableEntry cffHeader = font.TableEntryList[fontIndex];

					if (font.FontData != null)
					{
						cff = new byte[cffHeader.Length];
						// Copies only the table's range out of FontData, so the result does not
						// share the font's buffer.
						ByteArrayCopier.memcpy(font.FontData, cff, cffHeader.Offset, cffHeader.Length);
					}
					else
					{
						using (FileStream fileStream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read,
							FileShare.Read, 4096,
							FileOptions.RandomAccess))
						using (MemoryMappedFile mmFile = MemoryMappedFile.CreateFromFile(fileStream, null, 0,
							MemoryMappedFileAccess.Read, HandleInheritability.None, true))
						{
							using (MemoryMappedViewStream mmStream = mmFile.CreateViewStream(cffHeader.Offset,
								cffHeader.Length, MemoryMappedFileAccess.Read))
							{
								cff = StreamHelper.ReadStream(mmStream, cffHeader.Length);
							}
						}
					}

					// Returns from inside the lock; the uncompressed path never touches the cache.
					return cff;
				}

				Font.CompressedTableEntry cffPlus = cffPluses[fontIndex];

				if (cffPlus.ByteCache == null || !cffPlus.ByteCache.TryGetTarget(out cff))
				{
					Font.TableEntry cffHeader = font.TableEntryList[fontIndex];

					if (font.FontData != null)
					{
						fixed (byte* p = font.FontData)
						{
							cff = Font.DecompressTable(p + cffHeader.Offset, cffHeader.Length, cffPlus.CompressedOffset);
						}
					}
					else
					{
						using (FileStream fileStream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read,
							FileShare.Read, 4096,
							FileOptions.RandomAccess))
						using (MemoryMappedFile mmFile = MemoryMappedFile.CreateFromFile(fileStream, null, 0,
							MemoryMappedFileAccess.Read, HandleInheritability.None, true))
						using (MemoryMappedViewAccessor info = mmFile.CreateViewAccessor(cffHeader.Offset, cffHeader.Length,
							MemoryMappedFileAccess.Read))
						{
							byte* p = null;
							SafeMemoryMappedViewHandle handle = info.SafeMemoryMappedViewHandle;

							try
							{
								handle.AcquirePointer(ref p);
								cff = Font.DecompressTable(p, cffHeader.Length, cffPlus.CompressedOffset);
							}
							finally
							{
								if ((IntPtr)p != IntPtr.Zero)
									handle.ReleasePointer();
							}
						}
					}

					// The array returned below is the same one this weak reference points to.
					cffPlus.ByteCache = new WeakReference<byte[]>(cff);
				}
			}

			return cff;
		}

		/// <summary>
		/// 지정한 글리프의 CFF 폰트가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		public unsafe byte[] CffGlyphsToArray(Font font, HashSet<ushort> glyphIDs)
		{
			if (font.CanSubset == false)
				return WholeCffToArray(font);

			if (font.HasCffTable == false)
				FontValidator.NotExpectedToBeHere();

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			// The subset path does not use the lock or the cache. It writes into this writer's
			// chunks like the OpenType subset methods.
			tables.WriteCffSubset(this, glyphIDs);

			int length = _internalLength;
			byte[] buf = new byte[length];

			fixed (byte* p = buf)
			{
				byte* p2 = p;
				int dn = length >> FontWriter.BufferBits;
				length &= FontWriter._bufferSize - 1;

				for (int i = 0; i < dn; i++)
				{
					Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
					p2 = p2 + _bufferSize;
				}

				if (length != 0)
				{
					Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
				}
			}

			return buf;
		}

		/// <summary>
		/// 지정한 문자의 CFF 폰트가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		public byte[] CffCharsToArray(Font font, Utf32CodeSet utf32CodeSet)
		{
			return CffCharsToArray(font, utf32CodeSet.ToHashSet());
		}

		/// <summary>
		/// 지정한 문자의 CFF 폰트가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		public unsafe byte[] CffCharsToArray(Font font, HashSet<int> utf32Chars)
		{
			if (font.CanSubset == false)
				return WholeCffToArray(font);

			if (font.HasCffTable == false)
				FontValidator.NotExpectedToBeHere();

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteCffUnicodeSubset(this, utf32Chars);

			int length = _internalLength;
			byte[] buf = new byte[length];

			fixed (byte* p = buf)
			{
				byte* p2 = p;
				int dn = length >> FontWriter.BufferBits;
				length &= FontWriter._bufferSize - 1;

				for (int i = 0; i < dn; i++)
				{
					Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
					p2 = p2 + _bufferSize;
				}

				if (length != 0)
				{
					Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
				}
			}

			return buf;
		}

		/// <summary>
		/// 지정한 글리프와 문자의 CFF 폰트가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32CodeSet">문자들의 집합</param>
		public byte[] CffGlyphsAndCharsToArray(Font font, HashSet<ushort> glyphIDs, Utf32CodeSet utf32CodeSet)
		{
			return CffGlyphsAndCharsToArray(font, glyphIDs, utf32CodeSet.ToHashSet());
		}

		/// <summary>
		/// 지정한 글리프와 문자의 CFF 폰트가 사용하는 글리프들만 메모리로 출력합니다. <see cref="CanSubset"/> 속성이 false이면 CFF 폰트 전체를 출력합니다.
		/// </summary>
		/// <param name="font">폰트</param>
		/// <param name="glyphIDs">글리프들의 집합</param>
		/// <param name="utf32Chars">문자들의 집합</param>
		public unsafe byte[] CffGlyphsAndCharsToArray(Font font, HashSet<ushort> glyphIDs, HashSet<int> utf32Chars)
		{
			if (font.CanSubset == false)
				return WholeCffToArray(font);

			if (utf32Chars == null)
				return CffGlyphsToArray(font, glyphIDs);

			if (glyphIDs == null)
				return CffCharsToArray(font, utf32Chars);

			if (font.HasCffTable == false)
				FontValidator.NotExpectedToBeHere();

			_internalLength = _externalLength = 0;
			FontTables tables = new FontTables(font);
			tables.WriteCffMappedSubset(this, glyphIDs, utf32Chars);

			int length = _internalLength;
			byte[] buf = new byte[length];

			fixed (byte* p = buf)
			{
				byte* p2 = p;
				int dn = length >> FontWriter.BufferBits;
				length &= FontWriter._bufferSize - 1;

				for (int i = 0; i < dn; i++)
				{
					Marshal.Copy(_buffers[i], 0, new IntPtr(p2), _bufferSize);
					p2 = p2 + _bufferSize;
				}

				if (length != 0)
				{
					Marshal.Copy(_buffers[dn], 0, new IntPtr(p2), length);
				}
			}

			return buf;
		}

		/// <summary>
		/// Copies count bytes starting at offset out of the chunks, crossing chunk boundaries as
		/// needed. For offset 16380 and count 10, chunk 0 supplies its last 4 bytes and chunk 1 its
		/// first 6. The range must lie within allocated chunks.
		/// </summary>
		internal unsafe byte[] ReadBytes(int offset, int count)
		{
			byte[] a = new byte[count];
			int i = offset >> FontWriter.BufferBits;
			offset &= FontWriter._bufferSize - 1;

			fixed (byte* p = a)
			{
				byte* p2 = p;
				// n is the number of bytes left in the starting chunk after offset.
				int n = FontWriter._bufferSize - offset;

				if (n >= count)
				{
					Marshal.Copy(_buffers[i], offset, new IntPtr(p2), count);
				}
				else
				{
					Marshal.Copy(_buffers[i], offset, new IntPtr(p2), n);
					p2 += n;
					count -= n;
					i++;

					// Whole chunks in the middle are copied in one call each, and the remainder
					// comes from the start of the next chunk.
					while (count >= _bufferSize)
					{
						Marshal.Copy(_buffers[i], 0, new IntPtr(p2), FontWriter._bufferSize);
						p2 += FontWriter._bufferSize;
						count -= FontWriter._bufferSize;
						i++;
					}

					if (count > 0)
					{
						Marshal.Copy(_buffers[i], 0, new IntPtr(p2), count);
					}
				}
			}

			return a;
		}

		/// <summary>
		/// The number of chunks allocated so far, not the size of the slot table.
		/// </summary>
		internal int AllocatedBlockCount
		{
			get { return _bufferCount; }
		}

		/// <summary>
		/// Length is the end of written data and the count the entry points copy out. Setting it
		/// moves that end directly, with no allocation and no change to Position, so a smaller
		/// value drops the bytes after it from the output.
		/// </summary>
		internal int Length
		{
			get
			{
				return _internalLength;
			}
			set
			{
				_internalLength = value;
			}
		}

		/// <summary>
		/// Position is where the next Write* call stores its first byte. It can move back to
		/// overwrite earlier bytes, such as offsets filled in after the data they point to.
		/// </summary>
		internal int Position
		{
			get
			{
				return _externalLength;
			}
			set
			{
				// Moving past the end extends Length to the new position and makes sure the chunk
				// holding byte value - 1 exists. For example, value 16385 needs chunk 16384 >> 14
				// = 1. Moving back leaves Length unchanged.
				if (value > _internalLength)
				{
					int i = ((value - 1) >> FontWriter.BufferBits);

					if (i >= _bufferCount)
					{
						AllocNewBuffer(i);
					}

					_internalLength = value;
				}

				_externalLength = value;
			}
		}

		/// <summary>
		/// Allocates chunks so that byte capacity - 1 is addressable. A capacity of 0 gives -1
		/// &gt;&gt; 14 = -1 and allocates nothing.
		/// </summary>
		internal void EnsureCapacity(int capacity)
		{
			int i = ((capacity - 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}
		}

		/// <summary>
		/// Like EnsureCapacity, but counts offset bytes ahead of the current Position instead of
		/// from 0.
		/// </summary>
		internal void EnsureCapacityAhead(int offset)
		{
			int i = ((_externalLength + offset - 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}
		}

		/// <summary>
		/// Pads the data with zero bytes up to the next multiple of 4 from Position. Position 13
		/// (13 &amp; 3 = 1) gets three bytes, ending at 16; an aligned position gets none.
		/// </summary>
		internal void PadToWordBoundary()
		{
			switch (_externalLength & 3)
			{
			case 1:
				WriteUInt24(0);
				break;
			case 2:
				WriteUInt16(0);
				break;
			case 3:
				WriteByte(0);
				break;
			}
		}

		/// <summary>
		/// Takes over the source's chunk table by reference, not by copy, so both writers then read
		/// and write the same chunks. If either later grows its slot table, that writer gets a new
		/// table and the two stop sharing further growth.
		/// </summary>
		internal void CopyStateFrom(FontWriter source)
		{
			this._buffers = source._buffers;
			this._maxBufferCount = source._maxBufferCount;
			this._bufferCount = source._bufferCount;
			this._internalLength = source._internalLength;
			this._externalLength = source._externalLength;
		}

		/// <summary>
		/// Shifts the bytes from source up to Length so they start at destination, then sets Length
		/// to the new end. The copy runs forward one byte at a time. For example, with Length 100,
		/// destination 10 and source 30, bytes 30..99 move to 10..79 and Length becomes 80. No
		/// chunk is allocated and Position is not changed.
		/// </summary>
		internal void MoveBytes(int destination, int source)
		{
			int length2 = _internalLength;
			byte[][] buffers = _buffers;

			while (source < length2)
			{
				buffers[destination >> FontWriter.BufferBits][destination & FontWriter._bufferSize - 1] =
					buffers[source >> FontWriter.BufferBits][source & FontWriter._bufferSize - 1];
				source++;
				destination++;
			}

			_internalLength = destination;
		}

		/// <summary>
		/// Every Write* method follows this pattern. It allocates up to the chunk of its last byte,
		/// stores the bytes at Position and advances Position. It raises Length only if the write
		/// passed the old end, so rewriting earlier bytes after moving Position back does not
		/// shrink the output.
		/// </summary>
		internal void WriteByte(byte b)
		{
			int position = _externalLength;
			int i = (position >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			_buffers[i][position & FontWriter._bufferSize - 1] = b;

			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Stores only the low 8 bits of b, so 0x1FF is written as FF.
		/// </summary>
		internal void WriteByteFromInt(int b)
		{
			int position = _externalLength;
			int i = (position >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			_buffers[i][position & FontWriter._bufferSize - 1] = (byte)b;

			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Stores the two's-complement bits, so -1 is written as FF.
		/// </summary>
		internal void WriteSByte(sbyte b)
		{
			int position = _externalLength;
			int i = (position >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			_buffers[i][position & FontWriter._bufferSize - 1] = (byte)b;

			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes s high byte first. i is the chunk of the second byte, so one allocation covers
		/// both bytes. At Position 16383 the high byte lands at the end of chunk 0 and the low byte
		/// at the start of chunk 1.
		/// </summary>
		internal void WriteUInt16(ushort s)
		{
			int position = _externalLength;
			int i = ((position + 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			// The first byte's chunk is either i or the one before it. That chunk already exists
			// because AllocNewBuffer fills every slot from 0 up to the requested index.
			_buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s >> 8);

			position++;

			_buffers[i][position & FontWriter._bufferSize - 1] = (byte)s;

			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes the low 16 bits of s high byte first; higher bits are dropped.
		/// </summary>
		internal void WriteUInt16FromInt(int s)
		{
			int position = _externalLength;
			int i = ((position + 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			_buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s >> 8);
			position++;

			_buffers[i][position & FontWriter._bufferSize - 1] = (byte)s;
			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes the two's-complement bits high byte first, so -2 becomes FE FF... read as FF FE
		/// in output order, high byte FF then low byte FE.
		/// </summary>
		internal void WriteInt16(short s)
		{
			int position = _externalLength;
			int i = ((position + 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			_buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)((ushort)s >> 8);
			position++;

			_buffers[i][position & FontWriter._bufferSize - 1] = (byte)s;
			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Produces the same bytes as WriteUInt16FromInt, so 0x12345 is written as 23 45.
		/// </summary>
		internal void WriteUInt16Truncated(int s)
		{
			uint s2 = (uint)s;
			int position = _externalLength;
			int i = ((position + 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			_buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s2 >> 8);
			position++;

			_buffers[i][position & FontWriter._bufferSize - 1] = (byte)s2;
			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes the low 24 bits of s high byte first. i is the chunk of the third byte. When it
		/// equals the first byte's chunk, all three bytes go into one array; otherwise each byte's
		/// chunk is worked out separately. PadToWordBoundary calls this with 0 to add three zero
		/// bytes.
		/// </summary>
		internal void WriteUInt24(int s)
		{
			int position = _externalLength;
			int i = ((position + 2) >> FontWriter.BufferBits);
			int j;
			uint s2;

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			if (i == (position >> FontWriter.BufferBits))
			{
				byte[] array = _buffers[i];
				j = position & FontWriter._bufferSize - 1;
				position += 3;
				s2 = (uint)s;
				array[j] = (byte)(s2 >> 16);
				array[j + 1] = (byte)(s2 >> 8);
				array[j + 2] = (byte)s2;
			}
			else
			{
				byte[][] buffers = _buffers;
				s2 = (uint)s;
				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s2 >> 16);
				position++;

				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s2 >> 8);
				position++;

				buffers[i][position & FontWriter._bufferSize - 1] = (byte)s2;
				position++;
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes s as four bytes high byte first. When all four fall in one chunk they are stored
		/// through a single array reference; a value straddling a boundary, such as at Position
		/// 16382, takes the per-byte path.
		/// </summary>
		internal void WriteUInt32(uint s)
		{
			int position = _externalLength;
			int i = ((position + 3) >> FontWriter.BufferBits);
			int j;

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			if (i == (position >> FontWriter.BufferBits))
			{
				byte[] array = _buffers[i];
				j = position & FontWriter._bufferSize - 1;
				position += 4;
				array[j] = (byte)(s >> 24);
				array[j + 1] = (byte)(s >> 16);
				array[j + 2] = (byte)(s >> 8);
				array[j + 3] = (byte)s;
			}
			else
			{
				byte[][] buffers = _buffers;
				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s >> 24);
				position++;

				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s >> 16);
				position++;

				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s >> 8);
				position++;

				buffers[i][position & FontWriter._bufferSize - 1] = (byte)s;
				position++;
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Same layout as WriteUInt32 after reinterpreting s as unsigned, so -1 is written as FF FF
		/// FF FF.
		/// </summary>
		internal void WriteInt32(int s)
		{
			int position = _externalLength;
			int i = ((position + 3) >> FontWriter.BufferBits);
			int j;
			uint us;

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			us = (uint)s;

			if (i == (position >> FontWriter.BufferBits))
			{
				byte[] array = _buffers[i];
				j = position & FontWriter._bufferSize - 1;
				position += 4;
				array[j] = (byte)(us >> 24);
				array[j + 1] = (byte)(us >> 16);
				array[j + 2] = (byte)(us >> 8);
				array[j + 3] = (byte)us;
			}
			else
			{
				byte[][] buffers = _buffers;
				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(us >> 24);
				position++;

				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(us >> 16);
				position++;

				buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(us >> 8);
				position++;

				buffers[i][position & FontWriter._bufferSize - 1] = (byte)us;
				position++;
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Copies length bytes from unmanaged memory in pieces that never cross a chunk boundary.
		/// The first piece is limited to the room left in the current chunk, and later pieces fill
		/// whole chunks. At Position 16000 with length 1000, 384 bytes go to chunk 0 and 616 to
		/// chunk 1.
		/// </summary>
		internal unsafe void WriteBufferPointer(byte* buf, int length)
		{
			int position = _externalLength;
			int i = ((position + length - 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			int n = _bufferSize - (position & FontWriter._bufferSize - 1);

			while (length > 0)
			{
				int copyLength = (length < n) ? length : n;
				Marshal.Copy(new IntPtr(buf), _buffers[position >> FontWriter.BufferBits],
					position & FontWriter._bufferSize - 1, copyLength);
				length -= copyLength;
				buf += copyLength;
				position += copyLength;
				n = _bufferSize;
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Same chunked copy as WriteBufferPointer, reading from the pinned managed array; an empty
		/// array writes nothing.
		/// </summary>
		internal unsafe void WriteByteArray(byte[] buf)
		{
			int position = _externalLength;
			int length = buf.Length;
			int i = ((position + length - 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			fixed (byte* p = buf)
			{
				byte* p2 = p;
				int n = _bufferSize - (position & FontWriter._bufferSize - 1);

				while (length > 0)
				{
					int copyLength = (length < n) ? length : n;
					Marshal.Copy(new IntPtr(p2), _buffers[position >> FontWriter.BufferBits],
						position & FontWriter._bufferSize - 1, copyLength);
					length -= copyLength;
					p2 += copyLength;
					position += copyLength;
					n = _bufferSize;
				}
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes each value high byte first. The bytes are read from memory low byte first, so
		/// writing [1] before [0] swaps them. Two values are handled per pass and a single leftover
		/// value afterwards. The output is twice the element count in bytes.
		/// </summary>
		internal unsafe void WriteInt16Array(short[] buf)
		{
			int position = _externalLength;
			int length = buf.Length << 1;
			int i = ((position + length - 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			fixed (short* p = buf)
			{
				byte* p2 = (byte*)p;
				byte[][] buffers = _buffers;

				while (length >= 4)
				{
					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[1];
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = *p2;
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[3];
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[2];
					position++;

					p2 += 4;
					length -= 4;
				}

				if (length == 2)
				{
					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[1];
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = *p2;
					position++;
				}
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Same byte swap and two-per-pass layout as WriteInt16Array.
		/// </summary>
		internal unsafe void WriteUInt16Array(ushort[] buf)
		{
			int position = _externalLength;
			int length = buf.Length << 1;
			int i = ((position + length - 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}
			fixed (ushort* p = buf)
			{
				byte* p2 = (byte*)p;
				byte[][] buffers = _buffers;

				while (length >= 4)
				{
					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[1];
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = *p2;
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[3];
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[2];
					position++;

					p2 += 4;
					length -= 4;
				}

				if (length == 2)
				{
					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = p2[1];
					position++;

					buffers[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = *p2;
					position++;
				}
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Appends all Length bytes of fw at this writer's Position, one byte at a time; fw itself
		/// is not changed.
		/// </summary>
		internal void AppendWriter(FontWriter fw)
		{
			int position = this._externalLength;
			int length = fw._internalLength;
			int i = ((position + length - 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			i = 0;
			byte[][] buf1 = fw._buffers;
			byte[][] buf2 = this._buffers;

			while (i < length)
			{
				buf2[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] =
					buf1[i >> FontWriter.BufferBits][i & FontWriter._bufferSize - 1];
				i++;
				position++;
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes s as a 16.16 fixed-point value, rounded half away from zero. For example, 1.5 ×
		/// 65536 = 98304 is written as 00 01 80 00, and -1.0 gives -65536, written as FF FF 00 00.
		/// </summary>
		internal void WriteFixed(double s)
		{
			int position = _externalLength;
			int i = ((position + 3) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			s *= 65536.0;
			uint s2 = (uint)(s >= 0 ? (int)(s + 0.5) : (int)(s - 0.5));

			if (i == (position >> FontWriter.BufferBits))
			{
				byte[] array = _buffers[i];
				// i is reused here as the offset within the chunk. The else branch still has it as
				// the chunk index for the last byte.
				i = position & FontWriter._bufferSize - 1;
				position += 4;
				array[i] = (byte)(s2 >> 24);
				array[i + 1] = (byte)(s2 >> 16);
				array[i + 2] = (byte)(s2 >> 8);
				array[i + 3] = (byte)s2;
			}
			else
			{
				byte[][] buf = _buffers;
				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s2 >> 24);
				position++;

				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s2 >> 16);
				position++;

				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s2 >> 8);
				position++;

				buf[i][position & FontWriter._bufferSize - 1] = (byte)s2;
				position++;
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes s as 2.14 fixed point: s × 16384, rounded half away from zero, low 16 bits high
		/// byte first. For example, 0.5 gives 8192 (20 00) and -1.0 gives -16384 (C0 00).
		/// </summary>
		internal void WriteF2Dot14(float s)
		{
			int position = _externalLength;
			int i = ((position + 1) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			uint s2 = (uint)(s >= 0 ? (int)(s * 16384.0 + 0.5) : (int)(s * 16384.0 - 0.5));

			byte[][] buf = _buffers;
			buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(s2 >> 8);
			position++;

			buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)s2;
			position++;

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Writes the whole seconds between value and DateTimeConstants.baseTime as an 8-byte
		/// big-endian count. Ticks are 100 ns units, hence the division by 10000000.
		/// </summary>
		internal void WriteLongDateTime(DateTime value)
		{
			int position = _externalLength;
			int i = ((position + 7) >> FontWriter.BufferBits);

			if (i >= _bufferCount)
			{
				AllocNewBuffer(i);
			}

			ulong value_ = (ulong)(value.Subtract(DateTimeConstants.baseTime).Ticks / 10000000L);
			byte[] array;

			if (i == (position >> FontWriter.BufferBits))
			{
				array = _buffers[i];
				i = position & FontWriter._bufferSize - 1;
				position += 8;
				array[i] = (byte)(value_ >> 56);
				array[i + 1] = (byte)(value_ >> 48);
				array[i + 2] = (byte)(value_ >> 40);
				array[i + 3] = (byte)(value_ >> 32);
				array[i + 4] = (byte)(value_ >> 24);
				array[i + 5] = (byte)(value_ >> 16);
				array[i + 6] = (byte)(value_ >> 8);
				array[i + 7] = (byte)value_;
			}
			else
			{
				var buf = _buffers;
				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(value_ >> 56);
				position++;

				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(value_ >> 48);
				position++;
			
				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(value_ >> 40);
				position++;

				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(value_ >> 32);
				position++;

				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(value_ >> 24);
				position++;

				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(value_ >> 16);
				position++;

				buf[position >> FontWriter.BufferBits][position & FontWriter._bufferSize - 1] = (byte)(value_ >> 8);
				position++;

				buf[i][position & FontWriter._bufferSize - 1] = (byte)value_;
				position++;
			}

			if (_internalLength < position)
			{
				_internalLength = position;
			}

			_externalLength = position;
		}

		/// <summary>
		/// Makes sure chunks 0 through index exist. When index is past the slot table, the table
		/// grows to double its size, or to index + 1 if doubling is not enough; with 128 slots,
		/// index 130 gives 256. Existing chunks are kept and only new slots get fresh zeroed 16 KB
		/// arrays.
		/// </summary>
		void AllocNewBuffer(int index)
		{
			int n = _bufferCount;

			if (index >= _buffers.Length)
			{
				int newLength = _buffers.Length << 1;

				if (newLength <= index)
				{
					newLength = index + 1;
				}

				byte[][] newBuffers = new byte[newLength][];
				Array.Copy(_buffers, 0, newBuffers, 0, n);
				_maxBufferCount = newLength;
				_buffers = newBuffers;
			}

			while (index >= n)
			{
				_buffers[n] = new byte[_bufferSize];
				n++;
			}

			_bufferCount = n;
		}

		/// <summary>
		/// Computes the sum of the range read as big-endian 32-bit words, with a short tail padded
		/// by zeros; uint addition wraps modulo 2^32. Bytes are summed into four lanes by position
		/// modulo 4 and combined at the end. Bytes 00 01 02 03 04 give lanes 4, 1, 2, 3 and result
		/// 0x04010203, which equals 0x00010203 + 0x04000000.
		/// </summary>
		internal unsafe uint ComputeChecksum(int offset, int length)
		{
			uint checkSum0 = 0;
			uint checkSum1 = 0;
			uint checkSum2 = 0;
			uint checkSum3 = 0;

			byte[][] buffers2 = _buffers;

			while (length >= 12)
			{
				length -= 12;
				// The 12-byte fast path pins the chunk only when all twelve bytes lie in it;
				// otherwise each byte's chunk is worked out one at a time.
				int i = ((offset + 11) >> FontWriter.BufferBits);

				if (i == (offset >> FontWriter.BufferBits))
				{
					fixed (byte* p = buffers2[i])
					{
						byte* p2 = p + (offset & FontWriter._bufferSize - 1);

						checkSum0 += *p2;
						checkSum1 += p2[1];
						checkSum2 += p2[2];
						checkSum3 += p2[3];
						checkSum0 += p2[4];
						checkSum1 += p2[5];
						checkSum2 += p2[6];
						checkSum3 += p2[7];
						checkSum0 += p2[8];
						checkSum1 += p2[9];
						checkSum2 += p2[10];
						checkSum3 += p2[11];
					}

					offset += 12;
				}
				else
				{
					checkSum0 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum1 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum2 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum3 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum0 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum1 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum2 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum3 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum0 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum1 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum2 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
					offset++;

					checkSum3 += buffers2[i][offset & FontWriter._bufferSize - 1];
					offset++;
				}
			}

			while (length >= 4)
			{
				length -= 4;

				checkSum0 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
				offset++;

				checkSum1 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
				offset++;

				checkSum2 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
				offset++;

				checkSum3 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
				offset++;
			}

			// A 1-, 2- or 3-byte tail fills the lanes from the top, as if the last word were
			// padded with zeros.
			if (length >= 1)
			{
				checkSum0 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
				offset++;
			}

			if (length >= 2)
			{
				checkSum1 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
				offset++;
			}

			if (length == 3)
			{
				checkSum2 += buffers2[offset >> FontWriter.BufferBits][offset & FontWriter._bufferSize - 1];
			}

			// Addition binds tighter than shift, so this is ((((lane0 << 8) + lane1) << 8) +
			// lane2) << 8, giving lane0 × 2^24 + lane1 × 2^16 + lane2 × 2^8, to which lane3 is
			// added.
			checkSum3 += ((checkSum0 << 8) + checkSum1 << 8) + checkSum2 << 8;

			return checkSum3;
		}

		/// <summary>
		/// Initial number of chunk slots for the parameterless constructor.
		/// </summary>
		const int _dfltBufferCount = 128;
		/// <summary>
		/// Each chunk holds 2^14 = 16384 bytes. A byte offset's chunk is offset &gt;&gt; BufferBits
		/// and its index within the chunk is offset &amp; (_bufferSize - 1).
		/// </summary>
		const int BufferBits = 14;
		const int _bufferSize = 1 << BufferBits;

		/// <summary>
		/// The chunk table. Slots below _bufferCount hold allocated 16 KB arrays, and the rest are
		/// null.
		/// </summary>
		byte[][] _buffers;
		/// <summary>
		/// Records the current number of slots in the chunk table.
		/// </summary>
		int _maxBufferCount;
		/// <summary>
		/// The number of chunks allocated, always contiguous from slot 0.
		/// </summary>
		int _bufferCount;
		/// <summary>
		/// The end of written data. It is the Length property and the byte count the entry points
		/// copy out.
		/// </summary>
		int _internalLength;
		/// <summary>
		/// The write position used by the Write* methods. It is the Position property and may sit
		/// below _internalLength after moving back.
		/// </summary>
		int _externalLength;
	}
}
