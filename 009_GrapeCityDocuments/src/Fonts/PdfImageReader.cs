/*
 * Decodes a PDF image stream either into one byte per pixel (DecodeBytes) or into a 32-bit bitmap
 * (DecodeBitmap). Both accept only 1, 2, 4, 8 or 16 bits per component and first try a direct
 * 8-bit copy when there is no Decode array. Otherwise one-component data goes through a table
 * built once for every possible sample and the generic Unpack helpers. Three-component data goes
 * through per-depth routines that convert each pixel via WriteRgbPixel, and other component counts
 * go through PixelUnpacker, whose fields carry the row buffer, current row and decode settings
 * between DecodeBitmap and its row methods. Apart from ReadRaw8, each path reads one packed row at
 * a time, with every row starting on a byte boundary, and stops at the first short read.
 */
namespace GrapeCity.Documents.Fonts
{
using System;
using System.IO;
using GcImaging = GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using System.Runtime.CompilerServices;
using ColorSpaceConverter = GrapeCity.Documents.Fonts.ColorSpace2.ColorSpaceConverter;
using Strings = GrapeCity.Documents.Pdf.Localization.Strings;
/// <summary>
/// Derives from ImageDecoder and overrides its two decoding hooks. The class holds no instance
/// fields, and per-call state lives in locals or in a fresh PixelUnpacker, so the single Instance
/// can serve every call.
/// </summary>
internal class PdfImageReader : ImageDecoder
{
    /// <summary>
    /// A singleton instance.
    /// </summary>
    public static readonly PdfImageReader Instance = new PdfImageReader();

    /// <summary>
    /// Expands MSB-first 1-bit samples into palette entries, writing width * height values one
    /// after another through target with no row padding. Each row is read whole; each full byte
    /// gives eight pixels, and the high bits of the next byte give any rest. Example: width 10
    /// gives rowLength 2, byte 1 gives pixels 0 to 7, and bits 7 and 6 of byte 2 give pixels 8 and
    /// 9, while its low six bits are skipped.
    /// </summary>
    private static unsafe void Unpack1Bit<T>(Stream stream, T* target, int width, int height, int rowLength, T[] palette) where T : unmanaged
    {
        // One buffer is reused for every row and pinned, so src can walk it by pointer.
        byte[] row = new byte[rowLength];
        fixed (byte* rowStart = row)
        {
            int fullBytes = width >> 3;
            int fullPixels = fullBytes << 3;
            for (int y = 0; y < height; y++)
            {
                // A short read ends decoding: later rows are not written, and target keeps
                // whatever it held there.
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                for (int x = 0; x < fullBytes; x++, src++)
                {
                    byte value = *src;
                    *target++ = palette[(value >> 7) & 1];
                    *target++ = palette[(value >> 6) & 1];
                    *target++ = palette[(value >> 5) & 1];
                    *target++ = palette[(value >> 4) & 1];
                    *target++ = palette[(value >> 3) & 1];
                    *target++ = palette[(value >> 2) & 1];
                    *target++ = palette[(value >> 1) & 1];
                    *target++ = palette[value & 1];
                }

                // Reached only when width is not a multiple of 8; src already points at the byte
                // after the full ones.
                if (fullPixels < width)
                {
                    byte rest = *src;
                    int x = fullPixels;
                    while (x < width)
                    {
                        *target++ = palette[(rest & 128) >> 7];
                        x++;
                        // Shifting left moves the next sample into bit 7, which the mask 128 then
                        // selects.
                        rest <<= 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same layout as Unpack1Bit with four 2-bit samples per byte, highest pair first, so palette
    /// needs at least 4 entries. Example: width 5 gives rowLength (10 + 7) / 8 = 2; byte 1 yields
    /// pixels 0 to 3 and bits 7-6 of byte 2 yield pixel 4.
    /// </summary>
    private static unsafe void Unpack2Bit<T>(Stream stream, T* target, int width, int height, int rowLength, T[] palette) where T : unmanaged
    {
        byte[] row = new byte[rowLength];
        fixed (byte* rowStart = row)
        {
            int fullBytes = width >> 2;
            int fullPixels = fullBytes << 2;
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                for (int x = 0; x < fullBytes; x++, src++)
                {
                    byte value = *src;
                    *target++ = palette[(value >> 6) & 3];
                    *target++ = palette[(value >> 4) & 3];
                    *target++ = palette[(value >> 2) & 3];
                    *target++ = palette[value & 3];
                }

                if (fullPixels < width)
                {
                    byte rest = *src;
                    int x = fullPixels;
                    while (x < width)
                    {
                        *target++ = palette[(rest & 192) >> 6];
                        x++;
                        // Shifting by two brings the next pair into bits 7-6, which the mask 192
                        // selects.
                        rest <<= 2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Two samples per byte, high nibble first. An odd width leaves one sample, taken from the high
    /// nibble of the next byte, whose low nibble is row padding. Example: width 3 gives rowLength
    /// (12 + 7) / 8 = 2, and pixel 2 is the high nibble of byte 2.
    /// </summary>
    private static unsafe void Unpack4Bit<T>(Stream stream, T* target, int width, int height, int rowLength, T[] palette) where T : unmanaged
    {
        byte[] row = new byte[rowLength];
        fixed (byte* rowStart = row)
        {
            int fullBytes = width >> 1;
            int fullPixels = fullBytes << 1;
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                for (int x = 0; x < fullBytes; x++, src++)
                {
                    byte value = *src;
                    *target++ = palette[value >> 4];
                    *target++ = palette[value & 15];
                }

                if (fullPixels < width)
                {
                    *target++ = palette[*src >> 4];
                }
            }
        }
    }

    /// <summary>
    /// Each byte indexes palette directly, so palette needs 256 entries.
    /// </summary>
    private static unsafe void Unpack8Bit<T>(Stream stream, T* target, int width, int height, int rowLength, T[] palette) where T : unmanaged
    {
        byte[] row = new byte[rowLength];
        fixed (byte* rowStart = row)
        {
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                for (int x = 0; x < width; x++)
                {
                    *target++ = palette[*src++];
                }
            }
        }
    }

    /// <summary>
    /// Each sample is two bytes, high byte first, so palette must cover 65536 entries; callers size
    /// it as 1 &lt;&lt; 16.
    /// </summary>
    private static unsafe void Unpack16Bit<T>(Stream stream, T* target, int width, int height, int rowLength, T[] palette) where T : unmanaged
    {
        byte[] row = new byte[rowLength];
        fixed (byte* rowStart = row)
        {
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                for (int x = 0; x < width; x++)
                {
                    // Example: bytes 0x01 0x02 give index 258.
                    int value = *src++ << 8;
                    value |= *src++;
                    *target++ = palette[value];
                }
            }
        }
    }

    /// <summary>
    /// Converts every possible sample value once, so the per-pixel work in the Unpack helpers is a
    /// table lookup. The palette has 1 &lt;&lt; bits entries, from 2 for 1-bit data up to 65536 for
    /// 16-bit. Entries for keyed samples hold maskedColor instead of a converted colour.
    /// </summary>
    private static unsafe void DecodeGrayBitmap(Stream stream, GcImaging.GcBitmap bitmap, int width, int height, int bits, DecodeRange[] ranges, ColorKeyMask colorKey, uint maskedColor, ColorSpaceConverter converter)
    {
        int count = 1 << bits;
        uint[] palette = new uint[count];
        float min = ranges[0].Min;
        // The range's Range field is the per-sample step, not an upper bound. The decoded
        // value is min + sample * scale.
        float scale = ranges[0].Range;
        // One-element array reused for every converter call, because the converter takes its
        // components as an array.
        float[] values = new float[1];
        for (int sample = 0; sample < count; sample++)
        {
            // The colour key is tested on the raw integer sample, before the Decode mapping, so
            // keying follows the stored value.
            if (colorKey != null && colorKey.Test(sample))
            {
                palette[sample] = maskedColor;
            }
            else
            {
                // Example: with 2 bits, Min 0 and a step of 1/3, samples 0 to 3 map to 0, 1/3, 2/3
                // and 1.
                values[0] = min + (sample * scale);
                // The Boolean result is not checked; the entry holds whatever the converter writes
                // to its out parameter.
                converter.TryDecodeToArgb(values, out palette[sample]);
            }
        }

        // The Unpack helpers write width * height uints from here, one per pixel, row after row
        // with no stride.
        uint* target = bitmap.Pixels;
        // Bytes per packed row, rounded up; checked turns an overflowing width * bits into an
        // OverflowException. Example: width 10 at 4 bits gives (40 + 7) / 8 = 5.
        int rowLength = checked((width * bits) + 7) / 8;
        // DecodeBitmap has already limited bits to these five values, so there is no default case.
        switch (bits)
        {
            case 1:
                Unpack1Bit<uint>(stream, target, width, height, rowLength, palette);
                break;
            case 2:
                Unpack2Bit<uint>(stream, target, width, height, rowLength, palette);
                break;
            case 4:
                Unpack4Bit<uint>(stream, target, width, height, rowLength, palette);
                break;
            case 8:
                Unpack8Bit<uint>(stream, target, width, height, rowLength, palette);
                break;
            case 16:
                Unpack16Bit<uint>(stream, target, width, height, rowLength, palette);
                break;
        }
    }

    /// <summary>
    /// Writes one pixel and moves the caller's pointer forward through ref, so all the per-depth
    /// RGB loops share one write position. Keyed triples, tested as raw integers, get maskedColor.
    /// Otherwise each sample becomes min + sample * scale before conversion. The caller owns
    /// values, and every call overwrites it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void WriteRgbPixel(ref uint* target, int c0, int c1, int c2, ColorKeyMask colorKey, ColorSpaceConverter converter, uint maskedColor, float[] values, float min0, float scale0, float min1, float scale1, float min2, float scale2)
    {
        if (colorKey != null && colorKey.Test(c0, c1, c2))
        {
            *target = maskedColor;
        }
        else
        {
            values[2] = min2 + (c2 * scale2);
            values[1] = min1 + (c1 * scale1);
            values[0] = min0 + (c0 * scale0);
            uint color;
            // The result is not checked; whatever the converter puts in color is stored.
            converter.TryDecodeToArgb(values, out color);
            *target = color;
        }

        target++;
    }

    /// <summary>
    /// Reads bits MSB-first: shift counts down from 7 to 0, and after bit 0 it resets to 7 and
    /// moves src to the next byte. Successive calls therefore run across byte boundaries, but the
    /// caller must start with shift 7 on a byte boundary.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe int ReadBit(ref byte* src, ref int shift)
    {
        int value = (*src >> shift) & 1;
        shift--;
        if (shift < 0)
        {
            shift = 7;
            src++;
        }

        return value;
    }

    /// <summary>
    /// Each pixel takes three bits, so eight pixels fill exactly three bytes. The main loop unrolls
    /// such a group with fixed bit positions, including the pixels that straddle bytes. Example:
    /// width 10 gives rowLength (30 + 7) / 8 = 4; one group uses bytes 1 to 3, and the last two
    /// pixels take the top six bits of byte 4 through ReadBit.
    /// </summary>
    private static unsafe void DecodeRgb1Bit(Stream stream, uint* target, int width, int height, int rowLength, ColorKeyMask colorKey, ColorSpaceConverter converter, uint maskedColor, float min0, float scale0, float min1, float scale1, float min2, float scale2)
    {
        byte[] row = new byte[rowLength];
        // One values array serves the whole image and is passed to every WriteRgbPixel call.
        float[] values = new float[3];
        fixed (byte* rowStart = row)
        {
            int groups = width >> 3;
            int groupedPixels = groups << 3;
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                int c0;
                int c1;
                int c2;
                for (int group = 0; group < groups; group++)
                {
                    byte first = *src;
                    c0 = (first >> 7) & 1;
                    c1 = (first >> 6) & 1;
                    c2 = (first >> 5) & 1;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = (first >> 4) & 1;
                    c1 = (first >> 3) & 1;
                    c2 = (first >> 2) & 1;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    // This pixel straddles bytes: c0 and c1 are the last two bits of the first
                    // byte, and c2 is bit 7 of the second.
                    c0 = (first >> 1) & 1;
                    c1 = first & 1;
                    src++;
                    byte second = *src;
                    c2 = (second >> 7) & 1;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = (second >> 6) & 1;
                    c1 = (second >> 5) & 1;
                    c2 = (second >> 4) & 1;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = (second >> 3) & 1;
                    c1 = (second >> 2) & 1;
                    c2 = (second >> 1) & 1;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    // This pixel also straddles: c0 is bit 0 of the second byte, and c1 and c2 are
                    // the top bits of the third.
                    c0 = second & 1;
                    src++;
                    byte third = *src;
                    c1 = (third >> 7) & 1;
                    c2 = (third >> 6) & 1;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = (third >> 5) & 1;
                    c1 = (third >> 4) & 1;
                    c2 = (third >> 3) & 1;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = (third >> 2) & 1;
                    c1 = (third >> 1) & 1;
                    c2 = third & 1;
                    src++;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                }

                // After the groups src is on a byte boundary, so bit reading restarts at bit 7.
                if (groupedPixels < width)
                {
                    int shift = 7;
                    for (int x = groupedPixels; x < width; x++)
                    {
                        c0 = ReadBit(ref src, ref shift);
                        c1 = ReadBit(ref src, ref shift);
                        c2 = ReadBit(ref src, ref shift);
                        WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same scheme as ReadBit in 2-bit steps: shift runs 6, 4, 2, 0, then resets to 6 on the next
    /// byte.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe int Read2Bits(ref byte* src, ref int shift)
    {
        int value = (*src >> shift) & 3;
        shift -= 2;
        if (shift < 0)
        {
            shift = 6;
            src++;
        }

        return value;
    }

    /// <summary>
    /// Each pixel takes six bits, so four pixels fill three bytes, and the unrolled group reads
    /// them with fixed positions. Example: width 5 gives rowLength (30 + 7) / 8 = 4; the group uses
    /// bytes 1 to 3, and pixel 4 takes the top six bits of byte 4 through Read2Bits.
    /// </summary>
    private static unsafe void DecodeRgb2Bit(Stream stream, uint* target, int width, int height, int rowLength, ColorKeyMask colorKey, ColorSpaceConverter converter, uint maskedColor, float min0, float scale0, float min1, float scale1, float min2, float scale2)
    {
        byte[] row = new byte[rowLength];
        float[] values = new float[3];
        fixed (byte* rowStart = row)
        {
            int groups = width >> 2;
            int groupedPixels = groups << 2;
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                int c0;
                int c1;
                int c2;
                for (int group = 0; group < groups; group++)
                {
                    byte first = *src;
                    c0 = (first >> 6) & 3;
                    c1 = (first >> 4) & 3;
                    c2 = (first >> 2) & 3;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    // The second pixel straddles: c0 is the low pair of the first byte, and c1 and
                    // c2 come from the second.
                    c0 = first & 3;
                    src++;
                    byte second = *src;
                    c1 = (second >> 6) & 3;
                    c2 = (second >> 4) & 3;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = (second >> 2) & 3;
                    c1 = second & 3;
                    src++;
                    byte third = *src;
                    c2 = (third >> 6) & 3;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = (third >> 4) & 3;
                    c1 = (third >> 2) & 3;
                    c2 = third & 3;
                    src++;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                }

                if (groupedPixels < width)
                {
                    int shift = 6;
                    for (int x = groupedPixels; x < width; x++)
                    {
                        c0 = Read2Bits(ref src, ref shift);
                        c1 = Read2Bits(ref src, ref shift);
                        c2 = Read2Bits(ref src, ref shift);
                        WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each pixel takes twelve bits, so two pixels fill three bytes. The first pixel takes byte 1
    /// and the high nibble of byte 2; the second takes the low nibble of byte 2 and all of byte 3.
    /// Example: width 3 gives rowLength (36 + 7) / 8 = 5; one pair uses bytes 1 to 3, and the last
    /// pixel uses byte 4 and the high nibble of byte 5.
    /// </summary>
    private static unsafe void DecodeRgb4Bit(Stream stream, uint* target, int width, int height, int rowLength, ColorKeyMask colorKey, ColorSpaceConverter converter, uint maskedColor, float min0, float scale0, float min1, float scale1, float min2, float scale2)
    {
        byte[] row = new byte[rowLength];
        float[] values = new float[3];
        fixed (byte* rowStart = row)
        {
            int pairs = width >> 1;
            int pairedPixels = pairs << 1;
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                int c0;
                int c1;
                int c2;
                for (int pair = 0; pair < pairs; pair++)
                {
                    byte first = *src;
                    c0 = first >> 4;
                    c1 = first & 15;
                    src++;
                    byte second = *src;
                    c2 = second >> 4;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                    c0 = second & 15;
                    src++;
                    byte third = *src;
                    c1 = third >> 4;
                    c2 = third & 15;
                    src++;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                }

                // An odd width leaves one pixel: a whole byte plus the high nibble of the next,
                // whose low nibble is padding.
                if (pairedPixels < width)
                {
                    byte last = *src;
                    c0 = last >> 4;
                    c1 = last & 15;
                    src++;
                    c2 = *src >> 4;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                }
            }
        }
    }

    /// <summary>
    /// Three bytes per pixel in component order. Each pixel goes through WriteRgbPixel, with no
    /// lookup table.
    /// </summary>
    private static unsafe void DecodeRgb8Bit(Stream stream, uint* target, int width, int height, int rowLength, ColorKeyMask colorKey, ColorSpaceConverter converter, uint maskedColor, float min0, float scale0, float min1, float scale1, float min2, float scale2)
    {
        byte[] row = new byte[rowLength];
        float[] values = new float[3];
        fixed (byte* rowStart = row)
        {
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                for (int x = 0; x < width; x++)
                {
                    int c0 = *src++;
                    int c1 = *src++;
                    int c2 = *src++;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                }
            }
        }
    }

    /// <summary>
    /// Six bytes per pixel, each component two bytes with the high byte first.
    /// </summary>
    private static unsafe void DecodeRgb16Bit(Stream stream, uint* target, int width, int height, int rowLength, ColorKeyMask colorKey, ColorSpaceConverter converter, uint maskedColor, float min0, float scale0, float min1, float scale1, float min2, float scale2)
    {
        byte[] row = new byte[rowLength];
        float[] values = new float[3];
        fixed (byte* rowStart = row)
        {
            for (int y = 0; y < height; y++)
            {
                if (stream.Read(row, 0, rowLength) < rowLength)
                {
                    break;
                }

                byte* src = rowStart;
                for (int x = 0; x < width; x++)
                {
                    // Example: bytes 0x12 0x34 give c0 = 0x1234.
                    int c0 = *src++ << 8;
                    c0 |= *src++;
                    int c1 = *src++ << 8;
                    c1 |= *src++;
                    int c2 = *src++ << 8;
                    c2 |= *src++;
                    WriteRgbPixel(ref target, c0, c1, c2, colorKey, converter, maskedColor, values, min0, scale0, min1, scale1, min2, scale2);
                }
            }
        }
    }

    /// <summary>
    /// Used only for three-component colour spaces. As in the gray path, each range's Range is the
    /// per-sample step.
    /// </summary>
    private static unsafe void DecodeRgbBitmap(Stream stream, GcImaging.GcBitmap bitmap, int width, int height, int bits, DecodeRange[] ranges, ColorKeyMask colorKey, uint maskedColor, ColorSpaceConverter converter)
    {
        // ranges must hold at least three entries. Each component's Min and step are read once
        // here and passed down to every pixel write.
        float min0 = ranges[0].Min;
        float scale0 = ranges[0].Range;
        float min1 = ranges[1].Min;
        float scale1 = ranges[1].Range;
        float min2 = ranges[2].Min;
        float scale2 = ranges[2].Range;
        uint* target = bitmap.Pixels;
        // Three samples per pixel, rounded up to whole bytes. Example: width 5 at 2 bits gives (30
        // + 7) / 8 = 4.
        int rowLength = checked((width * bits * 3) + 7) / 8;
        switch (bits)
        {
            case 1:
                DecodeRgb1Bit(stream, target, width, height, rowLength, colorKey, converter, maskedColor, min0, scale0, min1, scale1, min2, scale2);
                break;
            case 2:
                DecodeRgb2Bit(stream, target, width, height, rowLength, colorKey, converter, maskedColor, min0, scale0, min1, scale1, min2, scale2);
                break;
            case 4:
                DecodeRgb4Bit(stream, target, width, height, rowLength, colorKey, converter, maskedColor, min0, scale0, min1, scale1, min2, scale2);
                break;
            case 8:
                DecodeRgb8Bit(stream, target, width, height, rowLength, colorKey, converter, maskedColor, min0, scale0, min1, scale1, min2, scale2);
                break;
            case 16:
                DecodeRgb16Bit(stream, target, width, height, rowLength, colorKey, converter, maskedColor, min0, scale0, min1, scale1, min2, scale2);
                break;
        }
    }

    /// <summary>
    /// Produces one byte per pixel, width * height bytes with no padding, treating the data as one
    /// component (GetDecodeRanges gets a count of 1). An unsupported bit depth throws before any
    /// stream data is read.
    /// </summary>
    protected override unsafe byte[] DecodeBytes(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height)
    {
        int bits = image.BitsPerComponent;
        if (bits != 1 && bits != 2 && bits != 4 && bits != 8 && bits != 16)
        {
            throw new Exception(string.Format(Strings.aj, bits));
        }

        float[] decode = image.GetDecode();
        byte[] result;
        // With no Decode array, 8-bit samples are returned exactly as stored. If the stream runs
        // short, ReadRaw8 returns null and the palette path below runs.
        if (decode == null && bits == 8)
        {
            result = ReadRaw8(streamInfo.Stream, width, height);
            if (result != null)
            {
                return result;
            }
        }

        // Decode ranges come from DecodeDefaults.SampleConverter for one component. MapSample then
        // maps each possible sample to one output byte.
        DecodeRange[] ranges = ImageDecoder.GetDecodeRanges(decode, DecodeDefaults.SampleConverter, 1, bits);
        float min = ranges[0].Min;
        float scale = ranges[0].Range;
        // Up to 65536 entries for 16-bit data, each a single byte.
        int count = 1 << bits;
        byte[] palette = new byte[count];
        for (int sample = 0; sample < count; sample++)
        {
            palette[sample] = ImageDecoder.MapSample(sample, min, scale);
        }

        // A new array starts zeroed, so rows left unread after a short stream stay 0; checked
        // throws on an overflowing size.
        result = new byte[checked(width * height)];
        fixed (byte* target = result)
        {
            // Same rounded-up row size as the gray bitmap path, e.g. width 10 at 1 bit gives 2
            // bytes.
            int rowLength = checked((width * bits) + 7) / 8;
            switch (bits)
            {
                case 1:
                    Unpack1Bit<byte>(streamInfo.Stream, target, width, height, rowLength, palette);
                    break;
                case 2:
                    Unpack2Bit<byte>(streamInfo.Stream, target, width, height, rowLength, palette);
                    break;
                case 4:
                    Unpack4Bit<byte>(streamInfo.Stream, target, width, height, rowLength, palette);
                    break;
                case 8:
                    Unpack8Bit<byte>(streamInfo.Stream, target, width, height, rowLength, palette);
                    break;
                case 16:
                    Unpack16Bit<byte>(streamInfo.Stream, target, width, height, rowLength, palette);
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Checks the colour space, component count, bit depth and converter in that order, and any
    /// failure throws before the bitmap exists. It then creates the bitmap and picks the direct
    /// copy, the gray or RGB routine, or the generic PixelUnpacker rows. Any exception after
    /// creation disposes the bitmap and rethrows, so the caller owns only a bitmap that is
    /// returned.
    /// </summary>
    protected override GcImaging.GcBitmap DecodeBitmap(EldeRaDocument doc, ImageSource image, PdfStreamInfo streamInfo, int width, int height, ColorKeyMask colorKey, ColorSpace2 colorSpace, uint fillColor, uint maskedColor)
    {
        PixelUnpacker unpacker = new PixelUnpacker();
        unpacker.ColorKey = colorKey;
        unpacker.OpaqueColor = maskedColor;
        unpacker.Width = width;
        // Checked before ComponentCount is read from it.
        if (colorSpace == null)
        {
            throw new Exception(Strings.v);
        }

        unpacker.ComponentCount = colorSpace.ComponentCount;
        if (unpacker.ComponentCount <= 0)
        {
            throw new Exception(string.Format(Strings.t, colorSpace.GetType().Name));
        }

        unpacker.BitsPerComponent = image.BitsPerComponent;
        if (unpacker.BitsPerComponent != 1 && unpacker.BitsPerComponent != 2 && unpacker.BitsPerComponent != 4 && unpacker.BitsPerComponent != 8 && unpacker.BitsPerComponent != 16)
        {
            throw new Exception(string.Format(Strings.aj, unpacker.BitsPerComponent));
        }

        unpacker.ColorSpace = colorSpace.GetConverter();
        if (unpacker.ColorSpace == null)
        {
            throw new Exception(string.Format(Strings.t, colorSpace.GetType().Name));
        }

        // From here until a return, this method owns the bitmap, and the catch below disposes it
        // on failure.
        unpacker.Target = GeneralHelpers.CreateSizedBitmap(unpacker.Width, height, false);
        try
        {
            float[] decode = image.GetDecode();
            // The direct copy applies only to 8-bit samples with no Decode array, when the
            // converter is ColorSpaceDefaults.b itself or a wrapper around it, and when keyed
            // pixels would get 0 anyway. In that case the bytes need no scaling or conversion.
            if (unpacker.BitsPerComponent == 8 && decode == null && (unpacker.ColorKey == null || unpacker.OpaqueColor == 0) && (unpacker.ColorSpace == ColorSpaceDefaults.Rgb || (unpacker.ColorSpace is ColorSpaceWrapper wrapper && wrapper.Inner == ColorSpaceDefaults.Rgb)) && TryCopyRgb8(streamInfo.Stream, unpacker.Target, unpacker.ColorKey))
            {
                return unpacker.Target;
            }

            // One range per component, built from the converter and the real component count, each
            // with a Min and a per-sample step.
            unpacker.DecodeRanges = ImageDecoder.GetDecodeRanges(decode, unpacker.ColorSpace, unpacker.ComponentCount, unpacker.BitsPerComponent);
            // Bits per packed row, rounded up to whole bytes below. Example: width 3, 4 components
            // at 1 bit gives 12 bits, so rowLength is 2.
            int rowBits = checked(unpacker.Width * unpacker.BitsPerComponent * unpacker.ComponentCount);
            int rowLength = rowBits / 8;
            if ((rowBits % 8) != 0)
            {
                rowLength++;
            }

            // One spare byte, because UnpackSubByte loads the next byte as soon as it finishes
            // one. When a row's last sample ends on a byte boundary, it reads Data[rowLength].
            unpacker.Data = new byte[rowLength + 1];
            unpacker.Components = new int[unpacker.ComponentCount];
            unpacker.ComponentValues = new float[unpacker.ComponentCount];
            unpacker.Row = 0;
            // Read only by UnpackSubByte, which handles 1, 2 and 4 bits. Example: 2 bits gives
            // mask 3 and 4 samples per byte.
            unpacker.SampleMask = (byte)(255 >> (8 - unpacker.BitsPerComponent));
            unpacker.SamplesPerByte = 8 / unpacker.BitsPerComponent;
            // One and three components use the dedicated routines and return here. Data,
            // Components, ComponentValues, Row, SampleMask and SamplesPerByte are read only by the
            // row methods used for other counts.
            if (unpacker.ComponentCount == 1)
            {
                DecodeGrayBitmap(streamInfo.Stream, unpacker.Target, unpacker.Width, height, unpacker.BitsPerComponent, unpacker.DecodeRanges, unpacker.ColorKey, unpacker.OpaqueColor, unpacker.ColorSpace);
                return unpacker.Target;
            }
            else if (unpacker.ComponentCount == 3)
            {
                DecodeRgbBitmap(streamInfo.Stream, unpacker.Target, unpacker.Width, height, unpacker.BitsPerComponent, unpacker.DecodeRanges, unpacker.ColorKey, unpacker.OpaqueColor, unpacker.ColorSpace);
                return unpacker.Target;
            }

            // The delegate is bound to this unpacker, so each call works on its current Data and
            // Row. The default case cannot be reached, since bits was checked above.
            Action unpackRow;
            switch (unpacker.BitsPerComponent)
            {
                case 1:
                case 2:
                case 4:
                    unpackRow = unpacker.UnpackSubByte;
                    break;
                case 8:
                    unpackRow = unpacker.UnpackByte;
                    break;
                case 16:
                    unpackRow = unpacker.UnpackUInt16;
                    break;
                default:
                    unpackRow = null;
                    break;
            }

            // Row is both the loop counter and the y that WritePixel writes to. Each row is read
            // into Data from index 0, so rows begin on a byte boundary, and a short read stops the
            // loop, leaving later rows unwritten.
            for (unpacker.Row = 0; unpacker.Row < height; unpacker.Row++)
            {
                if (streamInfo.Stream.Read(unpacker.Data, 0, rowLength) < rowLength)
                {
                    break;
                }

                unpackRow();
            }

            return unpacker.Target;
        }
        catch
        {
            // Disposes the bitmap built above before the exception goes on, with its original
            // stack kept by the bare throw.
            unpacker.Target.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Copies 8-bit RGB triples into the bitmap as 0xAARRGGBB with alpha 0xFF, taking the size from
    /// the bitmap itself. Every path returns true, including a short read, so once the caller's
    /// condition reaches this call the direct path is taken.
    /// </summary>
    private static unsafe bool TryCopyRgb8(Stream stream, GcImaging.GcBitmap bitmap, ColorKeyMask colorKey)
    {
        int height = bitmap.PixelHeight;
        int width = bitmap.PixelWidth;
        int rowLength = checked(3 * bitmap.PixelWidth);
        byte[] row = new byte[rowLength];
        fixed (byte* rowStart = row)
        {
            uint* target = bitmap.Pixels;
            if (colorKey == null)
            {
                for (int y = 0; y < height; y++)
                {
                    if (stream.Read(row, 0, rowLength) < rowLength)
                    {
                        break;
                    }

                    byte* src = rowStart;
                    for (int x = 0; x < width; x++)
                    {
                        // Example: bytes 0x12 0x34 0x56 become 0xFF123456.
                        uint color = 0xFF000000u;
                        color |= ((uint)(*src++)) << 16;
                        color |= ((uint)(*src++)) << 8;
                        color |= *src++;
                        *target++ = color;
                    }
                }
            }
            else
            {
                for (int y = 0; y < height; y++)
                {
                    if (stream.Read(row, 0, rowLength) < rowLength)
                    {
                        break;
                    }

                    byte* src = rowStart;
                    for (int x = 0; x < width; x++)
                    {
                        uint color = 0xFF000000u;
                        int red = *src++;
                        int green = *src++;
                        int blue = *src++;
                        // The key is tested on the raw bytes. Keyed pixels become 0, which matches
                        // the value the caller requires of OpaqueColor before choosing this path.
                        if (colorKey.Test(red, green, blue))
                        {
                            color = 0;
                        }
                        else
                        {
                            color |= (uint)(red << 16);
                            color |= (uint)(green << 8);
                            color |= (uint)blue;
                        }

                        *target++ = color;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Reads width * height bytes, repeating the read until all arrive. It returns null when the
    /// stream ends before that count, with a seekable stream moved back to where it was.
    /// </summary>
    private static byte[] ReadRaw8(Stream stream, int width, int height)
    {
        // Checked, so an overflowing width * height throws OverflowException.
        int length = checked(width * height);
        byte[] result = new byte[length];
        int total = 0;
        while (total < length)
        {
            // Read may return fewer bytes than asked, so the loop goes on until the count is
            // reached or a read returns 0.
            int read = stream.Read(result, total, length - total);
            if (read <= 0)
            {
                break;
            }

            total += read;
        }

        if (total != length)
        {
            // The bytes read are given back, so the caller's fallback reads from the start.
            if (stream.CanSeek)
            {
                // Moves back by exactly the number of bytes consumed.
                stream.Seek(-total, SeekOrigin.Current);
            }

            return null;
        }

        return result;
    }

    /// <summary>
    /// State for the generic path. DecodeBitmap sets the settings once and, before each row call,
    /// refills Data and sets Row. Each Unpack method splits Data into Components one pixel at a
    /// time and calls WritePixel.
    /// </summary>
    private sealed class PixelUnpacker
    {
        public ColorKeyMask ColorKey;
        /// <summary>
        /// Colour stored for keyed pixels, set from maskedColor.
        /// </summary>
        public uint OpaqueColor;
        public int ComponentCount;
        public ColorSpaceConverter ColorSpace;
        public GcImaging.GcBitmap Target;
        public int BitsPerComponent;
        public int Width;
        /// <summary>
        /// Raw integer samples of the current pixel, overwritten for each pixel.
        /// </summary>
        public int[] Components;
        public DecodeRange[] DecodeRanges;
        /// <summary>
        /// Mapped component values passed to the converter, overwritten for each pixel.
        /// </summary>
        public float[] ComponentValues;
        /// <summary>
        /// y coordinate used by WritePixel, set by DecodeBitmap's row loop.
        /// </summary>
        public int Row;
        public int SamplesPerByte;
        /// <summary>
        /// One packed row plus the spare byte UnpackSubByte may read.
        /// </summary>
        public byte[] Data;
        public byte SampleMask;

        /// <summary>
        /// Tests the raw Components against the key and stores OpaqueColor for a match. Otherwise
        /// it maps each component as Min + sample * step, converts, and stores the result at (x,
        /// Row) through the bitmap indexer.
        /// </summary>
        internal void WritePixel(int x)
        {
            uint color;
            if (this.ColorKey != null && this.ColorKey.Test(this.Components))
            {
                color = this.OpaqueColor;
            }
            else
            {
                for (int component = 0; component < this.ComponentCount; component++)
                {
                    DecodeRange range = this.DecodeRanges[component];
                    this.ComponentValues[component] = range.Min + (this.Components[component] * range.Range);
                }

                this.ColorSpace.TryDecodeToArgb(this.ComponentValues, out color);
                // Alpha is forced to opaque after conversion, whereas keyed pixels take
                // OpaqueColor unchanged.
                color |= 0xFF000000u;
            }

            this.Target[x, this.Row] = color;
        }

        /// <summary>
        /// Samples are packed without gaps across pixel boundaries within a row. slot counts down
        /// from SamplesPerByte - 1 to 0, and slot * BitsPerComponent is the shift. Example: at 2
        /// bits, slots 3, 2, 1, 0 give shifts 6, 4, 2, 0, and width 2 with 3 components uses 6
        /// samples, so 12 bits over 2 bytes.
        /// </summary>
        internal void UnpackSubByte()
        {
            int index = 0;
            int slot = this.SamplesPerByte - 1;
            byte current = this.Data[index];
            for (int x = 0; x < this.Width; x++)
            {
                for (int component = 0; component < this.ComponentCount; component++)
                {
                    this.Components[component] = (current >> (slot * this.BitsPerComponent)) & this.SampleMask;
                    slot--;
                    if (slot < 0)
                    {
                        slot = this.SamplesPerByte - 1;
                        index++;
                        // Loads the next byte at once, even after the row's last sample; the spare
                        // byte in Data keeps this in range.
                        current = this.Data[index];
                    }
                }

                this.WritePixel(x);
            }
        }

        /// <summary>
        /// One byte per sample, ComponentCount consecutive bytes per pixel.
        /// </summary>
        internal void UnpackByte()
        {
            int index = 0;
            for (int x = 0; x < this.Width; x++)
            {
                for (int component = 0; component < this.ComponentCount; component++)
                {
                    this.Components[component] = this.Data[index++];
                }

                this.WritePixel(x);
            }
        }

        /// <summary>
        /// Two bytes per sample, high byte first, 2 * ComponentCount bytes per pixel.
        /// </summary>
        internal void UnpackUInt16()
        {
            int index = 0;
            for (int x = 0; x < this.Width; x++)
            {
                for (int component = 0; component < this.ComponentCount; component++)
                {
                    // Example: bytes 0x01 0x02 give 258.
                    this.Components[component] = (this.Data[index] << 8) | this.Data[index + 1];
                    index += 2;
                }

                this.WritePixel(x);
            }
        }
    }
}
}
