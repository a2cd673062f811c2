/*
 * Turns packed PDF image sample streams into either bitmaps of ARGB pixels or buffers of one gray
 * byte per pixel. DecodeBitmap checks the color space and bit depth, then creates the bitmap. It
 * takes a direct copy path for 8-bit RGB data with no Decode array; otherwise it maps the decode
 * ranges and hands off to ReadGray for one component, ReadRGB for three, or the DecodeContext row
 * readers for any other count. DecodeBytes reuses the generic gray readers with a byte lookup
 * table. Every reader pulls one padded row per stream read and stops at the first short read,
 * leaving later rows as they were.
 */
using System;
using System.IO;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Localization;

namespace GrapeCity.Documents.ColorSpaces
{
	internal class PdfBitmapDecoder : BitmapDecoderBase
	{
		public static readonly PdfBitmapDecoder Instance = new PdfBitmapDecoder();

		#region Gray
		/// <summary>
		/// Unpacks 1-bit samples MSB first and maps each through the lookup table. For width 10,
		/// lineCount is 2, lim is 1 and limBits is 8, so the first byte gives eight pixels and the
		/// top two bits of the second byte give the rest.
		/// </summary>
		static unsafe void ReadGray1<T>(
			Stream stream, T* pixels, int imgWidth, int imgHeight, int lineCount, T[] values)
			where T : unmanaged
		{
			// The buffer is one padded source row, so the bits at the end of a row are skipped
			// rather than carried into the next row.
			var bytes = new byte[lineCount];

			fixed (byte* pb = bytes)
			{
				//number of bytes in a row
				int lim = imgWidth >> 3;
				//id of bit to be read
				int limBits = lim << 3;
				for (int y = 0; y < imgHeight; y++)
				{
					// A short read ends the whole decode, and rows below it keep whatever the
					// destination already held.
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < lim; i++)
					{
						byte bt = *bit++;
						*pixels++ = values[(bt >> 7) & 1];
						*pixels++ = values[(bt >> 6) & 1];
						*pixels++ = values[(bt >> 5) & 1];
						*pixels++ = values[(bt >> 4) & 1];
						*pixels++ = values[(bt >> 3) & 1];
						*pixels++ = values[(bt >> 2) & 1];
						*pixels++ = values[(bt >> 1) & 1];
						*pixels++ = values[(bt >> 0) & 1];
					}
					// Leftover pixels come from the high bits of the next byte, which is shifted
					// left one bit per pixel.
					if (limBits < imgWidth)
					{
						var bt = *bit;
						for (int i = limBits; i < imgWidth; i++)
						{
							*pixels++ = values[(bt & 0x80) >> 7];
							bt <<= 1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same scheme at two bits per sample, four per byte. For width 6, lim is 1 and limBits is
		/// 4, so two leftover pixels come from the top two pairs of the second byte.
		/// </summary>
		static unsafe void ReadGray2<T>(
			Stream stream, T* pixels, int imgWidth, int imgHeight, int lineCount, T[] values)
			where T : unmanaged
		{
			var bytes = new byte[lineCount];
			fixed (byte* pb = bytes)
			{

				//number of bytes in a row
				int lim = imgWidth >> 2;
				//id of bit to be read
				int limBits = lim << 2;
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < lim; i++)
					{
						byte bt = *bit++;
						*pixels++ = values[(bt >> 6) & 3];
						*pixels++ = values[(bt >> 4) & 3];
						*pixels++ = values[(bt >> 2) & 3];
						*pixels++ = values[(bt >> 0) & 3];
					}
					if (limBits < imgWidth)
					{
						var bt = *bit;

						for (int i = limBits; i < imgWidth; i++)
						{
							*pixels++ = values[(bt & 0xC0) >> 6];
							bt <<= 2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Two samples per byte, high nibble first. For width 5, lineCount is 3 and lim is 2, and
		/// the fifth pixel is the high nibble of the third byte.
		/// </summary>
		static unsafe void ReadGray4<T>(
			Stream stream, T* pixels, int imgWidth, int imgHeight, int lineCount, T[] values)
			where T : unmanaged
		{
			var bytes = new byte[lineCount];
			fixed (byte* pb = bytes)
			{

				//number of bytes in a row
				int lim = imgWidth >> 1;
				//id of bit to be read
				int limBits = lim << 1;
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < lim; i++)
					{
						byte bt = *bit++;
						*pixels++ = values[(bt >> 4)];
						*pixels++ = values[bt & 0xF];

					}
					if (limBits < imgWidth)
					{
						byte bt = *bit;
						*pixels++ = values[(bt >> 4)];
					}
				}
			}
		}

		/// <summary>
		/// Each byte indexes the table directly, so the table needs 256 entries.
		/// </summary>
		static unsafe void ReadGray8<T>(
			Stream stream, T* pixels, int imgWidth, int imgHeight, int lineCount, T[] values)
			where T : unmanaged
		{
			var bytes = new byte[lineCount];
			fixed (byte* pb = bytes)
			{
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < imgWidth; i++)
					{
						*pixels++ = values[*bit++];
					}
				}
			}
		}

		/// <summary>
		/// Samples are big-endian pairs of bytes, so the table must hold 65536 entries to cover
		/// every value of v.
		/// </summary>
		static unsafe void ReadGray16<T>(Stream stream, T* pixels, int imgWidth, int imgHeight, int lineCount, T[] values)
			where T : unmanaged
		{
			var bytes = new byte[lineCount];
			fixed (byte* pb = bytes)
			{
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < imgWidth; i++)
					{
						int v = *bit++ << 8;
						v |= *bit++;
						*pixels++ = values[v];
					}
				}
			}
		}

		/// <summary>
		/// Builds a palette of n = 2^bitsPerComponent ARGB colors, one per possible raw sample, so
		/// each pixel needs only a table lookup. With 2 bits, a decMin of 0 and a decRange of 1/3,
		/// entries 0 to 3 decode the values 0, 1/3, 2/3 and 1.
		/// </summary>
		static unsafe void ReadGray(Stream stream, GcBitmap bmp,
			int imgWidth, int imgHeight, int bitsPerComponent, DecodeRange[] decode, ColorKeyMask mask, uint maskColor, ColorSpace.ColorDecoder space)
		{
			int n = 1 << bitsPerComponent;
			var colors = new uint[n];
			var rng = decode[0];
			float decMin = rng.Min;
			float decRange = rng.Range;
			var val = new float[1];
			for (int i = 0; i < n; i++)
			{
				// The color key is tested on the raw sample index before decoding, and a matching
				// entry takes maskColor.
				if (mask != null && mask.Test(i))
					colors[i] = maskColor;
				else
				{
					val[0] = decMin + i * decRange;
					space.TryDecodeToArgb(val, out colors[i]);
				}
			}

			uint* ptr = bmp.Pixels;
			// Row length in bytes, rounded up to whole bytes, with checked throwing on overflow.
			// Width 10 at 2 bits gives (20 + 7) / 8 = 3.
			int lineCount = checked(imgWidth * bitsPerComponent + 7) / 8;//in bytes

			// There is no default case, because both callers reject every other bit depth first.
			switch (bitsPerComponent)
			{
				case 1:
					ReadGray1<uint>(stream, ptr, imgWidth, imgHeight, lineCount, colors);
					break;
				case 2:
					ReadGray2<uint>(stream, ptr, imgWidth, imgHeight, lineCount, colors);
					break;
				case 4:
					ReadGray4<uint>(stream, ptr, imgWidth, imgHeight, lineCount, colors);
					break;
				case 8:
					ReadGray8<uint>(stream, ptr, imgWidth, imgHeight, lineCount, colors);
					break;
				case 16:
					ReadGray16<uint>(stream, ptr, imgWidth, imgHeight, lineCount, colors);
					break;
			}
		}
		#endregion

		#region RGB
		/// <summary>
		/// Writes one pixel from raw r, g and b values and then advances ptr whether or not the
		/// pixel was masked. The comp array is reused across calls, so it must hold at least three
		/// floats.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static unsafe void SetRGB(ref uint* ptr, int r, int g, int b, ColorKeyMask mask, ColorSpace.ColorDecoder space,
			uint maskColor, float[] comp, float r_min, float r_range, float g_min, float g_range, float b_min, float b_range)
		{
			if (mask != null && mask.Test(r, g, b))
			{
				*ptr = maskColor;
			}
			else
			{
				comp[2] = b_min + b * b_range;
				comp[1] = g_min + g * g_range;
				comp[0] = r_min + r * r_range;

				space.TryDecodeToArgb(comp, out var rgb);

				*ptr = rgb;
			}
			++ptr;
		}

		/// <summary>
		/// Returns the bit at position bit, where 7 is the MSB. After bit 0 it resets to 7 and
		/// moves ptr to the next byte, so repeated calls walk a bit stream across byte boundaries.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static unsafe int GetCompBit1(ref byte* ptr, ref int bit)
		{
			int v = ((*ptr) >> bit) & 1;
			if (--bit < 0)
			{
				bit = 7;
				++ptr;
			}
			return v;
		}

		/// <summary>
		/// Three 1-bit components make a 3-bit pixel. Each pass of the unrolled loop uses 3 bytes,
		/// which is 24 bits or eight pixels.
		/// </summary>
		static unsafe void ReadRGB1(Stream stream, uint* ptr,
			int imgWidth, int imgHeight, int lineCount, ColorKeyMask mask,
			uint maskColor, ColorSpace.ColorDecoder space,
			float r_min, float r_range,
			float g_min, float g_range,
			float b_min, float b_range)
		{
			var bytes = new byte[lineCount];
			var comp = new float[3];
			fixed (byte* pb = bytes)
			{
				// lim counts whole groups of eight pixels, each of which takes exactly three
				// source bytes.
				int lim = imgWidth >> 3;
				int limBits = lim << 3;
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < lim; i++)
					{
						byte bt = *bit;
						int r, g, b;

						r = ((bt >> 7) & 1);
						g = ((bt >> 6) & 1);
						b = ((bt >> 5) & 1);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
						r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 4) & 1);
						g = ((bt >> 3) & 1);
						b = ((bt >> 2) & 1);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						// read next byte
						r = ((bt >> 1) & 1);
						g = ((bt >> 0) & 1);

						// The third pixel straddles a byte: r and g are the low two bits of the
						// first byte, and b is the MSB of the second.
						bt = *++bit;

						b = ((bt >> 7) & 1);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 6) & 1);
						g = ((bt >> 5) & 1);
						b = ((bt >> 4) & 1);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 3) & 1);
						g = ((bt >> 2) & 1);
						b = ((bt >> 1) & 1);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						// read next byte

						r = ((bt >> 0) & 1);

						bt = *++bit;

						g = ((bt >> 7) & 1);
						b = ((bt >> 6) & 1);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 5) & 1);
						g = ((bt >> 4) & 1);
						b = ((bt >> 3) & 1);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 2) & 1);
						g = ((bt >> 1) & 1);
						b = ((bt >> 0) & 1);

						// Moves past the third byte before the SetRGB call, so bit points at the
						// next group when the loop repeats.
						++bit;

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
					}

					// Leftover pixels are read bit by bit from the MSB of the next unread byte.
					// For width 10, lineCount is (30 + 7) / 8 = 4, and the two leftover pixels use
					// six bits of the fourth byte.
					if (limBits < imgWidth)
					{
						int r, g, b;
						int bt = 7;
						for (int k = limBits; k < imgWidth; k++)
						{
							r = GetCompBit1(ref bit, ref bt);
							g = GetCompBit1(ref bit, ref bt);
							b = GetCompBit1(ref bit, ref bt);

							SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
						}
					}
				}
			}
		}

		/// <summary>
		/// The 2-bit version of GetCompBit1 steps bit through 6, 4, 2 and 0, then resets to 6 and
		/// advances ptr.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static unsafe int GetCompBit2(ref byte* ptr, ref int bit)
		{
			int v = ((*ptr) >> bit) & 3;
			bit -= 2;
			if (bit < 0)
			{
				bit = 6;
				++ptr;
			}
			return v;
		}

		/// <summary>
		/// At 6 bits per pixel, each unrolled pass consumes 3 bytes for four pixels, and lim counts
		/// those groups.
		/// </summary>
		static unsafe void ReadRGB2(Stream stream, uint* ptr,
			int imgWidth, int imgHeight, int lineCount, ColorKeyMask mask,
			uint maskColor, ColorSpace.ColorDecoder space,
			float r_min, float r_range,
			float g_min, float g_range,
			float b_min, float b_range)
		{
			var bytes = new byte[lineCount];
			var comp = new float[3];
			fixed (byte* pb = bytes)
			{
				int lim = imgWidth >> 2;
				int limBits = lim << 2;
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < lim; i++)
					{
						byte bt = *bit;
						int r, g, b;

						r = ((bt >> 6) & 3);
						g = ((bt >> 4) & 3);
						b = ((bt >> 2) & 3);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 0) & 3);
						// The second pixel's r is the low pair of the first byte, while its g and
						// b come from the second byte.
						bt = *++bit;

						g = ((bt >> 6) & 3);
						b = ((bt >> 4) & 3);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 2) & 3);
						g = ((bt >> 0) & 3);


						bt = *++bit;
						b = ((bt >> 6) & 3);

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = ((bt >> 4) & 3);
						g = ((bt >> 2) & 3);
						b = ((bt >> 0) & 3);

						++bit;

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
					}

					if (limBits < imgWidth)
					{
						int r, g, b;
						int bt = 6;
						for (int k = limBits; k < imgWidth; k++)
						{
							r = GetCompBit2(ref bit, ref bt);
							g = GetCompBit2(ref bit, ref bt);
							b = GetCompBit2(ref bit, ref bt);

							SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
						}
					}
				}
			}
		}

		/// <summary>
		/// At 12 bits per pixel, each pass consumes 3 bytes for two pixels, with the middle byte
		/// split between them.
		/// </summary>
		static unsafe void ReadRGB4(Stream stream, uint* ptr,
			int imgWidth, int imgHeight, int lineCount, ColorKeyMask mask,
			uint maskColor, ColorSpace.ColorDecoder space,
			float r_min, float r_range,
			float g_min, float g_range,
			float b_min, float b_range)
		{
			var bytes = new byte[lineCount];
			var comp = new float[3];
			fixed (byte* pb = bytes)
			{
				int lim = imgWidth >> 1;
				int limBits = lim << 1;
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					byte* bit = pb;
					for (int i = 0; i < lim; i++)
					{
						byte bt = *bit;
						int r, g, b;
						r = bt >> 4;
						g = bt & 0xF;

						bt = *++bit;
						b = bt >> 4;

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);

						r = bt & 0xF;
						bt = *++bit;

						g = bt >> 4;
						b = bt & 0xF;

						++bit;

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
					}

					// For odd widths the last pixel takes a full byte for r and g plus the high
					// nibble of the next byte for b.
					if (limBits < imgWidth)
					{
						byte bt = *bit;
						int r, g, b;
						r = bt >> 4;
						g = bt & 0xF;

						bt = *++bit;
						b = bt >> 4;

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
					}
				}
			}
		}

		/// <summary>
		/// Bytes are read in r, g, b order, three per pixel.
		/// </summary>
		static unsafe void ReadRGB8(Stream stream, uint* ptr,
			int imgWidth, int imgHeight, int lineCount, ColorKeyMask mask,
			uint maskColor, ColorSpace.ColorDecoder space,
			float r_min, float r_range,
			float g_min, float g_range,
			float b_min, float b_range)
		{
			var bytes = new byte[lineCount];
			var comp = new float[3];
			fixed (byte* pb = bytes)
			{
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					var bit = pb;
					for (int i = 0; i < imgWidth; i++)
					{
						int r = *bit++;
						int g = *bit++;
						int b = *bit++;

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
					}
				}
			}
		}

		/// <summary>
		/// Each component is a big-endian 16-bit value, six bytes per pixel.
		/// </summary>
		static unsafe void ReadRGB16(Stream stream, uint* ptr,
			int imgWidth, int imgHeight, int lineCount, ColorKeyMask mask,
			uint maskColor, ColorSpace.ColorDecoder space,
			float r_min, float r_range,
			float g_min, float g_range,
			float b_min, float b_range)
		{
			var bytes = new byte[lineCount];
			var comp = new float[3];
			fixed (byte* pb = bytes)
			{
				for (int y = 0; y < imgHeight; y++)
				{
					if (stream.Read(bytes, 0, lineCount) < lineCount)
						break;
					var bit = pb;
					for (int i = 0; i < imgWidth; i++)
					{
						int r = *bit++ << 8; r |= *bit++;
						int g = *bit++ << 8; g |= *bit++;
						int b = *bit++ << 8; b |= *bit++;

						SetRGB(ref ptr, r, g, b, mask, space, maskColor, comp,
							r_min, r_range, g_min, g_range, b_min, b_range);
					}
				}
			}
		}

		/// <summary>
		/// Pulls the min and range of each of the three channels out of decode, which needs at
		/// least three entries, then dispatches on bit depth. Width 5 at 4 bits gives lineCount (60
		/// + 7) / 8 = 8.
		/// </summary>
		static unsafe void ReadRGB(Stream stream, GcBitmap bmp, int imgWidth, int imgHeight,
			int bitsPerComponent, DecodeRange[] decode, ColorKeyMask mask, uint maskColor, ColorSpace.ColorDecoder space)
		{
			float r_min = decode[0].Min;
			float r_range = decode[0].Range;

			float g_min = decode[1].Min;
			float g_range = decode[1].Range;

			float b_min = decode[2].Min;
			float b_range = decode[2].Range;

			uint* bmpPtr = bmp.Pixels;
			int lineCount = checked(imgWidth * bitsPerComponent * 3 + 7) / 8;//in bytes

			switch (bitsPerComponent)
			{
				case 1:
					ReadRGB1(stream, bmpPtr, imgWidth, imgHeight, lineCount, mask, maskColor, space,
						r_min, r_range, g_min, g_range, b_min, b_range);
					break;
				case 2:
					ReadRGB2(stream, bmpPtr, imgWidth, imgHeight, lineCount, mask, maskColor, space,
						r_min, r_range, g_min, g_range, b_min, b_range);
					break;
				case 4:
					ReadRGB4(stream, bmpPtr, imgWidth, imgHeight, lineCount, mask, maskColor, space,
						r_min, r_range, g_min, g_range, b_min, b_range);
					break;
				case 8:
					ReadRGB8(stream, bmpPtr, imgWidth, imgHeight, lineCount, mask, maskColor, space,
						r_min, r_range, g_min, g_range, b_min, b_range);
					break;
				case 16:
					ReadRGB16(stream, bmpPtr, imgWidth, imgHeight, lineCount, mask, maskColor, space,
						r_min, r_range, g_min, g_range, b_min, b_range);
					break;
			}
		}
		#endregion
		#region ICC-based
		/// <summary>
		/// Returns the stored bytes as the output buffer, or null if the stream ends before
		/// width * height bytes.
		/// </summary>
		static byte[] TryReadRaw(Stream stream, int imgWidth, int imgHeight)
		{
			// checked keeps a huge width times height from wrapping into a small buffer.
			int length = checked(imgWidth * imgHeight);
			var bytes = new byte[length];
			int l = 0, k;
			// The loop keeps reading because Stream.Read may return fewer bytes than asked for; a
			// return of 0 means the end of the stream.
			while (l < length && (k = stream.Read(bytes, l, length - l)) > 0)
				l += k;
			if (l != length)
				return null;

			return bytes;
		}

		/// <summary>
		/// Copies 8-bit RGB triples straight into opaque ARGB pixels with no decode step. For
		/// example, the bytes 0x12, 0x34 and 0x56 become 0xFF123456. It returns true in every path,
		/// so the caller always takes its result.
		/// </summary>
		static unsafe bool ReadICCBased(Stream stream, GcBitmap bmp, ColorKeyMask mask)
		{
			int imgHeight = bmp.PixelHeight;
			int imgWidth = bmp.PixelWidth;
			int lineCount = checked(3 * bmp.PixelWidth);
			var bytes = new byte[lineCount];

			fixed (byte* pb = bytes)
			{
				uint* ptr = bmp.Pixels;
				// The two loops are split so the unmasked case skips the per-pixel mask test.
				if (mask == null)
				{
					for (int y = 0; y < imgHeight; y++)
					{
						if (stream.Read(bytes, 0, lineCount) < lineCount)
							break;
						var bit = pb;
						for (int i = 0; i < imgWidth; i++)
						{
							uint rgb = 0xff000000;

							rgb |= ((uint)(*bit)) << 16;
							bit++;

							rgb |= ((uint)(*bit)) << 8;

							bit++;
							rgb |= *bit;
							bit++;

							*ptr = rgb;

							++ptr;
						}
					}
				}
				else
				{
					for (int y = 0; y < imgHeight; y++)
					{
						if (stream.Read(bytes, 0, lineCount) < lineCount)
							break;
						var bit = pb;
						for (int i = 0; i < imgWidth; i++)
						{
							uint rgb = 0xff000000;

							int red = *bit;
							bit++;

							int green = *bit;
							bit++;

							int blue = *bit;
							bit++;

							// A masked pixel is written as 0, which has a zero alpha.
							if (mask != null && mask.Test(red, green, blue))
								rgb = 0;
							else
							{
								rgb |= ((uint)(red)) << 16;
								rgb |= ((uint)(green)) << 8;
								rgb |= (uint)blue;
							}

							*ptr = rgb;

							++ptr;
						}
					}
				}
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Produces width times height bytes, one gray value per pixel, after checking the bit
		/// depth.
		/// </summary>
		protected override unsafe byte[] DecodeBytes(EldeRaDocument doc, PdfImageInfo p, PdfStreamInfo si,
			int imgWidth, int imgHeight)
		{
			int bitsPerComponent = p.BitsPerComponent;


			if (bitsPerComponent != 1 && bitsPerComponent != 2 &&
				bitsPerComponent != 4 && bitsPerComponent != 8 && bitsPerComponent != 16)
				throw new Exception(string.Format(Strings.BitsPerComponentError, bitsPerComponent));

            var decode = p.GetDecode();
			// With 8-bit samples and no Decode array, the stream bytes are returned as they are;
			// if TryReadRaw returns null, the table path below runs.
			if (decode == null && bitsPerComponent == 8)
			{
				var rawBytes = TryReadRaw(si.Stream, imgWidth, imgHeight);
				if (rawBytes != null)
					return rawBytes;
			}

            // Ranges are mapped with the gray decoder and one component, since this output is
            // always single-channel.
            var mapped = DecodeArrayMap(decode, GrayColorSpace.GrayDecoder.Instance, 1, bitsPerComponent);
            var rng = mapped[0];
            float decMin = rng.Min;
			float decRange = rng.Range;

			// Each possible raw sample gets its output byte from Byte using the mapped min and
			// range, so the readers only look values up.
			int n = 1 << bitsPerComponent;
			var values = new byte[n];
			for (int i = 0; i < n; i++)
				values[i] = Byte(i, decMin, decRange);

			// A new array starts zeroed, so rows after a short read stay 0.
			byte[] bytes = new byte[checked(imgWidth * imgHeight)];
			// The same generic readers run here with T set to byte; ReadGray uses uint.
			fixed (byte* pb = bytes)
			{
				int lineCount = checked(imgWidth * bitsPerComponent + 7) / 8;//in bytes

				switch (bitsPerComponent)
				{
					case 1:
						ReadGray1(si.Stream, pb, imgWidth, imgHeight, lineCount, values);
						break;
					case 2:
						ReadGray2(si.Stream, pb, imgWidth, imgHeight, lineCount, values);
						break;
					case 4:
						ReadGray4(si.Stream, pb, imgWidth, imgHeight, lineCount, values);
						break;
					case 8:
						ReadGray8(si.Stream, pb, imgWidth, imgHeight, lineCount, values);
						break;
					case 16:
						ReadGray16(si.Stream, pb, imgWidth, imgHeight, lineCount, values);
						break;
				}
			}
			return bytes;
		}

		/// <summary>
		/// Decodes the stream into a new bitmap according to the color space, bit depth, Decode
		/// array and color key. The bitmap is created before the try block, so any failure after
		/// that disposes it.
		/// </summary>
		protected override GcBitmap DecodeBitmap(
			EldeRaDocument doc,
			PdfImageInfo p,
			PdfStreamInfo si,
			int imgWidth,
			int imgHeight,
			ColorKeyMask mask,
			ColorSpace space,
			uint fillColor,
			uint maskColor)
		{
			var context = new DecodeContext()
			{
				ColorKey = mask,
				TransparentArgb = maskColor,
				Width = imgWidth,
			};

			if (space == null)
				throw new Exception(Strings.ColorSpace);

			context.ComponentCount = space.ComponentCount;

			// A component count of zero or less would make the row size and the component arrays
			// meaningless, so it is rejected here.
			if (context.ComponentCount <= 0)
				throw new Exception(string.Format(Strings.NumberOfComponents, space.GetType().Name));

			context.BitsPerComponent = p.BitsPerComponent;

			if (context.BitsPerComponent != 1 && context.BitsPerComponent != 2 && context.BitsPerComponent != 4
			&& context.BitsPerComponent != 8 && context.BitsPerComponent != 16)
				throw new Exception(string.Format(Strings.BitsPerComponentError, context.BitsPerComponent));

			context.ColorSpace = space.GetDecoder();
			if (context.ColorSpace == null)
				throw new Exception(string.Format(Strings.NumberOfComponents, space.GetType().Name));

			context.Bitmap = BitmapFactory.CreateBitmap(context.Width, imgHeight, false);

			try
			{
				var decode = p.GetDecode();

				// 8-bit three-component samples with no Decode array, for the RGB decoder, are
				// copied directly by ReadICCBased.
				if (context.BitsPerComponent == 8 && decode == null)
				{
					// The cast goes through object, so isRgb holds when the decoder is the RGB
					// instance itself or an indexed space whose Base is that instance.
					var indexed = (object)context.ColorSpace as IndexedColorSpaces.IndexedColorSpace;
					bool isRgb = (object)context.ColorSpace == RgbColorSpace.RgbDecoder.Instance
						|| (indexed != null && (object)indexed.Base == RgbColorSpace.RgbDecoder.Instance);
					if (isRgb && context.ComponentCount == 3 && ReadICCBased(si.Stream, context.Bitmap, context.ColorKey))
						return context.Bitmap;
				}

                // The mapped ranges are kept on the context because WritePixel reads them for
                // every pixel.
                var mapped = DecodeArrayMap(decode, context.ColorSpace, context.ComponentCount, context.BitsPerComponent);
				context.DecodeRanges = mapped;

				// The row size in bits is rounded up to bytes. Width 3 at 4 bits with 4 components
				// gives 48 bits, which is 6 bytes.
				int dim = checked(context.Width * context.BitsPerComponent * context.ComponentCount);
				int lineCount = dim >> 3;
				if ((dim % 8) != 0)
					lineCount++;

				// The extra byte lets ReadPackedRow load the byte after the last sample when its
				// shift wraps at the end of a row without going out of range.
				context.RowBuffer = new byte[lineCount + 1];
				context.ComponentValues = new int[context.ComponentCount];
				context.DecodedComponents = new float[context.ComponentCount];
				context.Column = 0;
				// Low-bit mask and samples per byte for the packed reader: 0x01 and 8 at 1 bit,
				// 0x03 and 4 at 2 bits, 0x0F and 2 at 4 bits.
				context.ComponentMask = (byte)(0xFF >> (8 - context.BitsPerComponent));
				context.SamplesPerByte = 8 / context.BitsPerComponent;

				if (context.ComponentCount == 1)
				{
					ReadGray(si.Stream, context.Bitmap, context.Width, imgHeight, context.BitsPerComponent, mapped, context.ColorKey, context.TransparentArgb, context.ColorSpace);
					return context.Bitmap;
				}

				if (context.ComponentCount == 3)
				{
					ReadRGB(si.Stream, context.Bitmap, context.Width, imgHeight, context.BitsPerComponent, mapped, context.ColorKey, context.TransparentArgb, context.ColorSpace);
					return context.Bitmap;
				}

				// Any component count other than 1 or 3 goes through this generic path, which
				// calls one row reader per source row.
				Action readAndSetPixel;
				switch (context.BitsPerComponent)
				{
					case 1:
					case 2:
					case 4:
						readAndSetPixel = context.ReadPackedRow;
						break;
					case 8:
						readAndSetPixel = context.ReadByteRow;
						break;
					case 16:
						readAndSetPixel = context.ReadWordRow;
						break;
					default:
						readAndSetPixel = null;
						break;
				}

				// Column holds the current row index; WritePixel uses it as the y coordinate.
				context.Column = 0;
				while (context.Column < imgHeight)
				{
					// As in the other readers, a short read stops the decode early and returns the
					// partly filled bitmap.
					if (si.Stream.Read(context.RowBuffer, 0, lineCount) < lineCount)
						break;
					readAndSetPixel();
					++context.Column;
				}

				return context.Bitmap;
			}
			catch
			{
				context.Bitmap.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Holds the per-call state shared by the row readers and WritePixel, including the current
		/// row in Column, the raw samples of one pixel in ComponentValues and the reused
		/// DecodedComponents buffer.
		/// </summary>
		sealed class DecodeContext
		{
			public ColorKeyMask ColorKey;
			public uint TransparentArgb;
			public int ComponentCount;
			public ColorSpace.ColorDecoder ColorSpace;
			public GcBitmap Bitmap;
			public int BitsPerComponent;
			public int Width;
			public int[] ComponentValues;
			public DecodeRange[] DecodeRanges;
			public float[] DecodedComponents;
			public int Column;
			public int SamplesPerByte;
			public byte[] RowBuffer;
			public byte ComponentMask;

			/// <summary>
			/// The color key is tested on the raw component values. Otherwise each component is
			/// decoded as Min plus value times Range, converted, and forced opaque, while
			/// TransparentArgb is written as given.
			/// </summary>
			internal void WritePixel(int x)
			{
				uint rgb;

				if (ColorKey != null && ColorKey.Test(this.ComponentValues))
				{
					rgb = this.TransparentArgb;
				}
				else
				{
					for (int i = 0; i < ComponentCount; i++)
					{
						var d = this.DecodeRanges[i];
						this.DecodedComponents[i] = d.Min + this.ComponentValues[i] * d.Range;
					}
					ColorSpace.TryDecodeToArgb(this.DecodedComponents, out rgb);
					rgb |= 0xff000000;
				}

				this.Bitmap[x, this.Column] = rgb;
			}

			/// <summary>
			/// Samples run across pixel boundaries with no padding inside a row, and shift picks
			/// the slot from the high end. At 2 bits, shift 3 gives (mk &gt;&gt; 6) &amp; 3, then
			/// &gt;&gt; 4, &gt;&gt; 2 and &gt;&gt; 0, before moving to the next byte.
			/// </summary>
			internal void ReadPackedRow()
			{
				int bit = 0;
				int shift = this.SamplesPerByte - 1;
				byte mk = this.RowBuffer[bit];

				for (int i = 0; i < Width; ++i)
				{
					for (int r = 0; r < ComponentCount; ++r)
					{
						this.ComponentValues[r] = (mk >> (shift * this.BitsPerComponent)) & this.ComponentMask;
						shift--;
						if (shift < 0)
						{
							shift = this.SamplesPerByte - 1;
							bit++;
							mk = this.RowBuffer[bit];
						}
					}
					WritePixel(i);
				}
			}

			/// <summary>
			/// Takes one byte per component, ComponentCount bytes per pixel.
			/// </summary>
			internal void ReadByteRow()
			{
				int bit = 0;
				for (int i = 0; i < Width; ++i)
				{
					for (int r = 0; r < ComponentCount; ++r)
					{
						this.ComponentValues[r] = this.RowBuffer[bit];
						++bit;
					}
					WritePixel(i);
				}
			}

			/// <summary>
			/// Each component is two big-endian bytes, high byte first.
			/// </summary>
			internal void ReadWordRow()
			{
				int bit = 0;
				for (int i = 0; i < Width; ++i)
				{
					for (int r = 0; r < ComponentCount; ++r)
					{
						this.ComponentValues[r] = (this.RowBuffer[bit] << 8) | this.RowBuffer[bit + 1];
						bit += 2;
					}
					WritePixel(i);
				}
			}
		}
	}
}
