/*
 * Decodes a PDF stream through the chain of filters named in its dictionary. A static table maps
 * each filter name, long and abbreviated, to one shared decoder instance. DecodeStream reads the
 * Filter and DecodeParms entries and passes them to DecodeChain. DecodeChain sets aside a leading
 * Crypt entry, leaves a final image filter undecoded for the caller, and runs the remaining
 * filters in order through two alternating memory buffers. A failure at any step yields null.
 */
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
  internal abstract class StreamFilter
  {
    /// <summary>
    /// Decoders keyed by filter name; both spellings of a filter share one instance, and image
    /// encodings map to RawCopyFilter.
    /// </summary>
    private static Dictionary<PdfName, StreamFilter> filters;
    /// <summary>
    /// Maps image filter names to their long form, so the abbreviation CCF is reported as
    /// CCITTFaxDecode.
    /// </summary>
    public static Dictionary<PdfName, PdfName> ImageFilterAliases;
    /// <summary>
    /// Holds only the run-length, ASCII85 and ASCIIHex entries, under both names; Flate and LZW are
    /// not listed.
    /// </summary>
    private static Dictionary<PdfName, StreamFilter> losslessFilters;
    static StreamFilter()
    {
      StreamFilter.filters = new Dictionary<PdfName, StreamFilter>();
      StreamFilter.ImageFilterAliases = new Dictionary<PdfName, PdfName>();
      StreamFilter.losslessFilters = new Dictionary<PdfName, StreamFilter>();
      StreamFilter.filters.Add(PdfName.Std.FlateDecode, (StreamFilter) FlateFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.Fl, (StreamFilter) FlateFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.RunLengthDecode, (StreamFilter) RunLengthFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.RL, (StreamFilter) RunLengthFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.ASCII85Decode, (StreamFilter) Ascii85Filter.Instance);
      StreamFilter.filters.Add(PdfName.Std.A85, (StreamFilter) Ascii85Filter.Instance);
      StreamFilter.filters.Add(PdfName.Std.ASCIIHexDecode, (StreamFilter) AsciiHexFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.AHx, (StreamFilter) AsciiHexFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.LZWDecode, (StreamFilter) LzwFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.LZW, (StreamFilter) LzwFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.DCT, (StreamFilter) RawCopyFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.DCTDecode, (StreamFilter) RawCopyFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.JBIG2Decode, (StreamFilter) RawCopyFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.JPXDecode, (StreamFilter) RawCopyFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.CCITTFaxDecode, (StreamFilter) RawCopyFilter.Instance);
      StreamFilter.filters.Add(PdfName.Std.CCF, (StreamFilter) RawCopyFilter.Instance);
      StreamFilter.ImageFilterAliases.Add(PdfName.Std.DCT, PdfName.Std.DCTDecode);
      StreamFilter.ImageFilterAliases.Add(PdfName.Std.DCTDecode, PdfName.Std.DCTDecode);
      StreamFilter.ImageFilterAliases.Add(PdfName.Std.JBIG2Decode, PdfName.Std.JBIG2Decode);
      StreamFilter.ImageFilterAliases.Add(PdfName.Std.JPXDecode, PdfName.Std.JPXDecode);
      StreamFilter.ImageFilterAliases.Add(PdfName.Std.CCITTFaxDecode, PdfName.Std.CCITTFaxDecode);
      StreamFilter.ImageFilterAliases.Add(PdfName.Std.CCF, PdfName.Std.CCITTFaxDecode);
      StreamFilter.losslessFilters.Add(PdfName.Std.RunLengthDecode, (StreamFilter) RunLengthFilter.Instance);
      StreamFilter.losslessFilters.Add(PdfName.Std.RL, (StreamFilter) RunLengthFilter.Instance);
      StreamFilter.losslessFilters.Add(PdfName.Std.ASCII85Decode, (StreamFilter) Ascii85Filter.Instance);
      StreamFilter.losslessFilters.Add(PdfName.Std.A85, (StreamFilter) Ascii85Filter.Instance);
      StreamFilter.losslessFilters.Add(PdfName.Std.ASCIIHexDecode, (StreamFilter) AsciiHexFilter.Instance);
      StreamFilter.losslessFilters.Add(PdfName.Std.AHx, (StreamFilter) AsciiHexFilter.Instance);
    }

    /// <summary>
    /// Implementations read from input with length bounding what they consume, write the decoded
    /// result to output, and return false when decoding fails.
    /// </summary>
    protected abstract bool Decode(
      Stream input,
      Stream output,
      int length,
      IPdfDict parms);

    /// <summary>
    /// parms is indexed in step with names, and a missing or short parms array gives the filter
    /// null. A name not in the table, including Crypt anywhere but first, is logged as an error and
    /// fails the chain.
    /// </summary>
    private static bool ApplyFilter(
      int index,
      PdfName[] names,
      IPdfDict[] parms,
      Stream input,
      Stream output,
      int length)
    {
      IPdfDict filterParms = parms != null && parms.Length > index ? parms[index] : (IPdfDict) null;
      PdfName key = names[index];
      StreamFilter filter;
      if (!StreamFilter.filters.TryGetValue(key, out filter))
      {
        EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.bh, key)));
        return false;
      }
      return filter.Decode(input, output, length, filterParms);
    }

    /// <summary>
    /// A null name answers false here and in IsImageFilter.
    /// </summary>
    public static bool IsLossless(PdfName name)
    {
      return !(name == (PdfName) null) && StreamFilter.losslessFilters.ContainsKey(name);
    }

    public static bool IsImageFilter(PdfName name)
    {
      return !(name == (PdfName) null) && StreamFilter.ImageFilterAliases.ContainsKey(name);
    }

    /// <summary>
    /// names must hold at least one entry. Only the last filter may be an image encoding; it is
    /// returned in imageFilter with its parameters instead of being applied. For Crypt,
    /// FlateDecode, DCTDecode, start is 1 and end is 2, only Flate runs, and imageFilter is
    /// DCTDecode.
    /// </summary>
    public static Stream DecodeChain(
      Stream input,
      int length,
      PdfName[] names,
      IPdfDict[] parms,
      out PdfName imageFilter,
      out IPdfDict imageParms,
      out bool encrypted,
      out IPdfDict cryptParms)
    {
      encrypted = names[0] == PdfName.Std.Crypt;
      int start;
      if (encrypted)
      {
        // Crypt's parameters are taken only when parms lines up one-to-one with names. A chain
        // holding only Crypt returns input untouched with encrypted set.
        cryptParms = parms != null && parms.Length == names.Length ? parms[0] : (IPdfDict) null;
        if (names.Length == 1)
        {
          imageFilter = (PdfName) null;
          imageParms = (IPdfDict) null;
          return input;
        }
        start = 1;
      }
      else
      {
        start = 0;
        cryptParms = (IPdfDict) null;
      }
      imageFilter = (PdfName) null;
      imageParms = (IPdfDict) null;
      // An image encoding before the last position would hand still-encoded bytes to the filters
      // after it, so it is logged and the chain fails.
      for (int i = start; i < names.Length - 1; ++i)
      {
        if (StreamFilter.IsImageFilter(names[i]))
        {
          EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.bk, names[i])));
          return (Stream) null;
        }
      }
      int end;
      if (StreamFilter.ImageFilterAliases.TryGetValue(names[names.Length - 1], out imageFilter))
      {
        end = names.Length - 1;
        imageParms = parms != null && parms.Length == names.Length ? parms[names.Length - 1] : (IPdfDict) null;
      }
      else
      {
        end = names.Length;
        imageParms = (IPdfDict) null;
      }
      int count = end - start;
      // When no filter is left to run, input itself is returned, not a copy.
      if (count == 0)
        return input;
      if (count == 1)
      {
        MemoryStream result = new MemoryStream();
        if (StreamFilter.ApplyFilter(start, names, parms, input, (Stream) result, length))
          return (Stream) result;
        ((Stream) result).Dispose();
        return (Stream) null;
      }
      // With two or more filters, first and second take turns as source and target. The first
      // filter reads length bytes from input, and each later filter reads the whole previous
      // output, which is rewound before the swap.
      MemoryStream first = new MemoryStream();
      MemoryStream second = new MemoryStream();
      if (StreamFilter.ApplyFilter(start, names, parms, input, (Stream) first, length))
      {
        first.Seek(0L, SeekOrigin.Begin);
        Stream source = (Stream) first;
        Stream target = (Stream) second;
        for (int index = start + 1; index < end - 1; ++index)
        {
          // The target buffer is reused, so it is emptied before each pass.
          target.SetLength(0L);
          if (!StreamFilter.ApplyFilter(index, names, parms, source, target, (int) source.Length))
          {
            first.Dispose();
            second.Dispose();
            return (Stream) null;
          }
          target.Seek(0L, SeekOrigin.Begin);
          BitFlags.Swap<Stream>(ref source, ref target);
        }
        // The last filter writes into target, which is returned after the consumed source buffer
        // is disposed. On any failure both buffers are disposed and null is returned.
        if (StreamFilter.ApplyFilter(end - 1, names, parms, source, target, (int) source.Length))
        {
          source.Dispose();
          return target;
        }
      }
      ((Stream) first).Dispose();
      ((Stream) second).Dispose();
      return (Stream) null;
    }

    public static Stream DecodeStream(
      Stream input,
      int length,
      IPdfDict dict,
      out PdfName imageFilter,
      out IPdfDict imageParms,
      out bool encrypted,
      out IPdfDict cryptParms)
    {
      // The position is restored after reading the Filter and DecodeParms entries, so decoding
      // starts where input stood on entry.
      long position = input.Position;
      PdfName[] names = dict.GetNameArray(PdfName.Std.Filter, true);
      // With no Filter entry the data is returned as it is, and every out value is cleared.
      if (names == null || names.Length == 0)
      {
        input.Position = position;
        imageFilter = (PdfName) null;
        imageParms = (IPdfDict) null;
        encrypted = false;
        cryptParms = (IPdfDict) null;
        return input;
      }
      IPdfDict[] parms = dict.GetDictArray(PdfName.Std.DecodeParms, true);
      input.Position = position;
      return StreamFilter.DecodeChain(input, length, names, parms, out imageFilter, out imageParms, out encrypted, out cryptParms);
    }
  }
}
