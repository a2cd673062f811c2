using System.Security.Cryptography.X509Certificates;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Defines an interface for reading the signature details of an signed signature line.
    /// </summary>
    public interface IReadOnlySignatureDetails
    {
        /// <summary>
        /// Gets the signature image of an signed signature line.
        /// </summary>
        byte[] SignatureImage { get; }

        /// <summary>
        /// Gets the signature text of an signed signature line.
        /// </summary>
        string SignatureText { get; }

        /// <summary>
        /// Gets the signature certificate of an signed signature line.
        /// </summary>
        X509Certificate2 SignatureCertificate { get; }

        /// <summary>
        /// Gets the address tag of an signed signature line.
        /// </summary>
        string Address1 { get; }

        /// <summary>
        /// Gets the address2 tag of an signed signature line.
        /// </summary>
        string Address2 { get; }

        /// <summary>
        /// Gets the version of the application used to sign.
        /// </summary>
        string ApplicationVersion { get; }

        /// <summary>
        /// Gets the city tag of an signed signature line.
        /// </summary>
        string City { get; }

        /// <summary>
        /// Gets the Xml of claimedRole tag of an signed signature line.
        /// </summary>
        string ClaimedRole { get; }

        /// <summary>
        /// Gets the color depth of the screen.
        /// </summary>
        int ColorDepth { get; }

        /// <summary>
        /// Gets the commitmentTypeQualifier tag of an signed signature line.
        /// For internal usage only.
        /// </summary>
        string CommitmentTypeQualifier { get; }
        
        /// <summary>
        /// Gets the country tag of an signed signature line.
        /// </summary>
        string CountryName { get; }

        /// <summary>
        /// Gets the commitmentTypeIndicator tag inner description of an signed signature line.
        /// </summary>
        string CommitmentTypeDescription { get; }

        /// <summary>
        /// Gets the horizontal resolution of the screen.
        /// </summary>
        int HorizontalResolution { get; }

        /// <summary>
        /// Gets the number of monitors.
        /// </summary>
        int Monitors { get; }

        /// <summary>
        /// Gets the version of the office application.
        /// </summary>
        string OfficeVersion { get; }

        /// <summary>
        /// Gets the postalCode tag of an signed signature line.
        /// </summary>
        string PostalCode { get; }

        /// <summary>
        /// Gets the signature comments.
        /// </summary>
        string SignatureComments { get; }
        
        /// <summary>
        /// Gets the stateOrProvince tag of an signed signature line.
        /// </summary>
        string StateOrProvince { get; }

        /// <summary>
        /// Gets the verticalResolution of the screen.
        /// </summary>
        int VerticalResolution { get; }

        /// <summary>
        /// Gets the Windows version.
        /// </summary>
        string WindowsVersion { get; }

        /// <summary>
        /// Gets the certificateDigestMethod tag of an signed signature line.
        /// </summary>
        string CertificateDigestMethod { get; }

        /// <summary>
        /// Gets the certificateDigestValue tag of an signed signature line.
        /// </summary>
        byte[] CertificateDigestValue { get; }

        /// <summary>
        /// Gets the certificateIssuerName tag of an signed signature line.
        /// </summary>
        string CertificateIssuerName { get; }

        /// <summary>
        /// Gets the certificateSerialNumber tag of an signed signature line.
        /// </summary>
        string CertificateSerialNumber { get; }
    }
}
