using System;
using System.Security.Cryptography;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The two identifiers of a file (the trailer's ID): the permanent one, given when the file
    /// is first made, and the one that changes with each version.
    /// </summary>
    public class FileID : PdfArrayWrapper
    {
        internal FileID(IPdfArray array) : base(array)
        {
        }

        /// <summary>Two new random identifiers.</summary>
        public FileID() : base(new PdfArray())
        {
            PermanentID = RandomNumberGenerator.GetBytes(16);
            ChangingID = RandomNumberGenerator.GetBytes(16);
        }

        /// <summary>The identifiers of an ID array read from a file.</summary>
        internal static FileID Create(EldeRaDocument doc, IPdfArray array) => array == null ? null : new FileID(array);

        public byte[] PermanentID
        {
            get => m_PdfObject.Get<PdfString>(0)?.Bytes;
            set => m_PdfObject.Set(0, new PdfString(value ?? Array.Empty<byte>(), PdfStringFlags.HexFormat | PdfStringFlags.NotEncrypt));
        }

        public byte[] ChangingID
        {
            get => m_PdfObject.Get<PdfString>(1)?.Bytes;
            set => m_PdfObject.Set(1, new PdfString(value ?? Array.Empty<byte>(), PdfStringFlags.HexFormat | PdfStringFlags.NotEncrypt));
        }
    }

    /// <summary>The state of a document as it is read, built, saved or streamed.</summary>
    public enum DocumentMode
    {
        None,
        Doc,
        Idle,
        Prepared,
        Saving,
        Streaming,
        CloseAndReuse,
    }
}
