using System.IO;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Graphics.ColorSpaces
{
    /// <summary>
    /// An ICC colour profile stream (PDF 1.7, 8.6.5.5): the profile data with the number of its
    /// colour components (N), as an ICCBased colour space or an output intent uses it.
    /// </summary>
    public class ICCProfile : PdfDictWrapper
    {
        private static readonly PdfName s_N = PdfName.GetOrCreate("N");

        internal ICCProfile(PdfStreamObjectBase stream) : base(stream)
        {
        }

        /// <summary>Initializes a profile from its data and the number of its components (1, 3 or 4).</summary>
        public ICCProfile(byte[] data, int componentCount) : base(new StreamPdfObject(new MemoryStream(data ?? new byte[0], false)))
        {
            m_PdfObject.SetInt(s_N, componentCount);
        }

        /// <summary>Wraps a profile stream read from a file.</summary>
        internal static ICCProfile FromPdfObject(EldeRaDocument doc, PdfStreamObjectBase stream) => new ICCProfile(stream);

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new ICCProfile((PdfStreamObjectBase)null);

        /// <summary>Gets the number of colour components (N).</summary>
        public int ComponentCount => m_PdfObject.GetInt(s_N, 0);

        /// <summary>Gets the profile data; null when it cannot be decoded.</summary>
        public byte[] GetData() => (m_PdfObject as PdfStreamObjectBase)?.GetData();

        /// <summary>
        /// Makes a profile from ICC data: the header must carry the 'acsp' signature, and its
        /// colour space (GRAY, RGB or CMYK) gives the number of components. Returns null for data
        /// that is no such profile.
        /// </summary>
        public static ICCProfile Create(Stream stream)
        {
            if (stream == null)
                return null;
            byte[] data;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                data = ms.ToArray();
            }
            // The header is 128 bytes; the signature stands at 36, the data colour space at 16.
            if (data.Length < 128 || data[36] != 'a' || data[37] != 'c' || data[38] != 's' || data[39] != 'p')
                return null;
            string space = System.Text.Encoding.ASCII.GetString(data, 16, 4);
            int n;
            switch (space)
            {
                case "GRAY": n = 1; break;
                case "RGB ": n = 3; break;
                case "CMYK": n = 4; break;
                default: return null;
            }
            return new ICCProfile(data, n);
        }
    }
}
