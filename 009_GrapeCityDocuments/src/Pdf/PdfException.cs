using System;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A PDF document cannot be read or written.
    /// </summary>
    public class PdfException : Exception
    {
        public PdfException(string message)
            : base(message)
        {
        }

        public PdfException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>What was being read when the error happened, innermost first.</summary>
        public string[] Operations { get; set; }
    }

    /// <summary>
    /// An encrypted document cannot be read (wrong password, unsupported encryption) or signed.
    /// </summary>
    public class PdfSecurityException : PdfException
    {
        public PdfSecurityException(string message)
            : base(message)
        {
        }
    }
}
