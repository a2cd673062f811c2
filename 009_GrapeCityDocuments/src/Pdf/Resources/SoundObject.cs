using System.IO;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Resources
{
    /// <summary>
    /// A sound object (PDF 1.7, 13.3): a stream of sound samples with their sampling rate,
    /// channels, bits per sample and encoding, as a sound action plays it.
    /// </summary>
    public class SoundObject : PdfDictWrapper
    {
        private static readonly PdfName s_R = PdfName.GetOrCreate("R");
        private static readonly PdfName s_C = PdfName.GetOrCreate("C");
        private static readonly PdfName s_B = PdfName.GetOrCreate("B");
        private static readonly PdfName s_E = PdfName.GetOrCreate("E");

        internal SoundObject(PdfStreamObjectBase stream) : base(stream)
        {
        }

        /// <summary>Wraps a sound stream read from a file.</summary>
        internal static SoundObject CreateInstance(EldeRaDocument doc, PdfStreamObjectBase stream) => new SoundObject(stream);

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new SoundObject(null);

        /// <summary>Gets the sampling rate in samples per second (R).</summary>
        public float SamplingRate => m_PdfObject?.GetFloat(s_R, 0f) ?? 0f;

        /// <summary>Gets the number of channels (C); 1 when not given.</summary>
        public int Channels => m_PdfObject?.GetInt(s_C, 1) ?? 1;

        /// <summary>Gets the bits per sample of a channel (B); 8 when not given.</summary>
        public int BitsPerSample => m_PdfObject?.GetInt(s_B, 8) ?? 8;

        /// <summary>Gets the encoding of the samples (E): Raw, Signed, muLaw or ALaw; Raw when not given.</summary>
        public string Encoding => m_PdfObject?.GetName(s_E)?.AsString() ?? "Raw";

        /// <summary>Gets the decoded samples; null when there are none.</summary>
        public Stream GetStream() => (m_PdfObject as PdfStreamObjectBase)?.GetStream();
    }
}
