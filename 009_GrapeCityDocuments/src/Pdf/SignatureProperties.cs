using System;
using System.Security.Cryptography.X509Certificates;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Security;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// How a document is signed when saved signed: the signature field (a new invisible one when
    /// null), the builder of the signature value, and the signer's name, time, place, reason and
    /// contact written into the signature dictionary.
    /// </summary>
    public class SignatureProperties
    {
        public SignatureProperties()
        {
        }

        /// <summary>Signs with the certificate (which has its private key), as a detached PKCS#7 signature.</summary>
        public SignatureProperties(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        /// <summary>The field that receives the signature; null to add an invisible one.</summary>
        public SignatureField SignatureField { get; set; }

        /// <summary>Makes the signature value.</summary>
        public ISignatureBuilder SignatureBuilder { get; set; }

        /// <summary>
        /// The certificate of a PKCS#7 signature builder: setting it makes SignatureBuilder a
        /// Pkcs7SignatureBuilder with it (or sets it on the one there).
        /// </summary>
        public X509Certificate2 Certificate
        {
            get => (SignatureBuilder as Pkcs7SignatureBuilder)?.Certificate;
            set
            {
                if (SignatureBuilder is Pkcs7SignatureBuilder builder)
                    builder.Certificate = value;
                else
                    SignatureBuilder = new Pkcs7SignatureBuilder(value);
            }
        }

        /// <summary>The signer's name (the Name entry).</summary>
        public string SignerName { get; set; }

        /// <summary>The time of signing (the M entry); the time the properties were made by default.</summary>
        public DateTime? SigningDateTime { get; set; } = DateTime.Now;

        /// <summary>The place of signing.</summary>
        public string Location { get; set; }

        /// <summary>The reason for signing.</summary>
        public string Reason { get; set; }

        /// <summary>How to reach the signer.</summary>
        public string ContactInfo { get; set; }

        /// <summary>When set, the signature certifies the document and allows only these changes (DocMDP).</summary>
        public AccessPermissions? DocumentAccessPermissions { get; set; }

        /// <summary>How the signature field shows the signature (caption, image); null leaves the field's appearance.</summary>
        public SignatureAppearance SignatureAppearance { get; set; }
    }

    /// <summary>How a document is time-stamped when saved: the field (a new one when null) and the time-stamp source.</summary>
    public class TimeStampProperties
    {
        public TimeStampProperties()
        {
        }

        public TimeStampProperties(ITimeStampGenerator timeStamp)
        {
            TimeStamp = timeStamp;
        }

        /// <summary>The field that receives the document time stamp; null to add one.</summary>
        public SignatureField SignatureField { get; set; }

        /// <summary>Makes the time-stamp token.</summary>
        public ITimeStampGenerator TimeStamp { get; set; }

        /// <summary>How the field shows the time stamp; null leaves the field's appearance.</summary>
        public SignatureAppearance SignatureAppearance { get; set; }
    }
}
