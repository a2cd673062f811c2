using System.Text;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The fixed bytes written into PDF files: keywords of the file structure, line ends, the
    /// header and the binary comment after it.
    /// </summary>
    internal static class MaskConstants
    {
        public static readonly byte[] PdfHeader = Encoding.ASCII.GetBytes("%PDF-");
        /// <summary>A comment of four bytes above 127 after the header, so that the file is taken as binary.</summary>
        public static readonly byte[] BinaryComment = { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' };
        public static readonly byte[] Eol = { (byte)'\n' };
        public static readonly byte[] LF = Eol;
        public static readonly byte[] NewLineBytes = { (byte)'\r', (byte)'\n' };
        public static readonly byte[] XRef = Encoding.ASCII.GetBytes("xref");
        public static readonly byte[] TRAILER = Encoding.ASCII.GetBytes("trailer");
        public static readonly byte[] StartXRef = Encoding.ASCII.GetBytes("startxref");
        public static readonly byte[] Eof = Encoding.ASCII.GetBytes("%%EOF");
        public static readonly byte[] EOF = Eof;
        /// <summary>The keywords around the bfchar entries of a ToUnicode CMap.</summary>
        public static readonly byte[] BeginBfChar = Encoding.ASCII.GetBytes("beginbfchar");
        public static readonly byte[] EndBfChar = Encoding.ASCII.GetBytes("endbfchar");
        /// <summary>The samples of a transfer function that inverts its input (255 - i for each i).</summary>
        public static readonly byte[] InvertedSamples = CreateInverted();

        private static byte[] CreateInverted()
        {
            var samples = new byte[256];
            for (int i = 0; i < 256; i++)
                samples[i] = (byte)(255 - i);
            return samples;
        }
    }
}
