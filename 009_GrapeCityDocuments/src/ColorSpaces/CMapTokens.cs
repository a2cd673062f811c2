using System.Text;

namespace GrapeCity.Documents.ColorSpaces
{
    /// <summary>
    /// The keywords of the PostScript text of a CMap stream (PDF 32000-1, 9.10.3; Adobe technical
    /// note 5014) that <see cref="CMapStreamWriter"/> writes, as bytes written as they are. The
    /// names are those the writer uses.
    /// </summary>
    internal static class CMapTokens
    {
        private static byte[] B(string s) => Encoding.ASCII.GetBytes(s);

        /// <summary>The header: the CIDInit procedure set, the CMap dictionary, begincmap.</summary>
        internal static readonly byte[] Header = B("/CIDInit /ProcSet findresource begin\r\n12 dict begin\r\nbegincmap\r\n");

        /// <summary>After "/CIDSystemInfo n": a PostScript dictionary of n entries opened (the BeginEnd syntax).</summary>
        internal static readonly byte[] BeginEndDictOpen = B(" dict dup begin");

        /// <summary>The closing of the BeginEnd CIDSystemInfo dictionary.</summary>
        internal static readonly byte[] BeginEndDictClose = B("end def");

        /// <summary>CIDSystemInfo as a PDF dictionary opened (the Pdf syntax).</summary>
        internal static readonly byte[] PdfDictOpen = B("/CIDSystemInfo <<");

        /// <summary>The closing of the PDF-syntax CIDSystemInfo dictionary.</summary>
        internal static readonly byte[] PdfDictClose = B(">> def");

        /// <summary>The end: endcmap, the CMap defined as a resource, the two dictionaries closed.</summary>
        internal static readonly byte[] Trailer = B("endcmap\r\nCMapName currentdict /CMap defineresource pop\r\nend\r\nend\r\n");

        /// <summary>The keywords around the code space ranges.</summary>
        internal static readonly byte[] BeginCodeSpaceRange = B("begincodespacerange");
        internal static readonly byte[] EndCodeSpaceRange = B("endcodespacerange");

        /// <summary>"def", after the value of each entry of the CMap dictionary.</summary>
        internal static readonly byte[] Def = B("def");
    }
}
