using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a signature in the workbook.
    /// </summary>
    public interface ISignature
    {
        /// <summary>
        /// Gets a boolean which indicates whether the signature is able to setup.
        /// </summary>
        bool CanSetup { get; }

        /// <summary>
        /// Gets the signature details of an signed signature line.
        /// </summary>
        IReadOnlySignatureDetails Details { get; }

        /// <summary>
        /// Gets a value indicates whether is currently a signature line.
        /// </summary>
        bool IsSignatureLine { get; }

        /// <summary>
        /// Gets a boolean which indicates whether the signature set is signed.
        /// </summary>
        bool IsSigned { get; }

        /// <summary>
        /// Gets a boolean which indicates whether the signature set is valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets the parent <see cref="ISignatureSet"/>.
        /// </summary>
        ISignatureSet Parent { get; }

        /// <summary>
        /// Gets the <see cref="ISignatureSetup"/> of the setupped signature line, or null if there is no setup.
        /// </summary>
        ISignatureSetup Setup { get; }

        /// <summary>
        /// Gets the shape of the signature line, or null if the signature is not a signature line.
        /// </summary>
        IShape SignatureLineShape { get; }

        /// <summary>
        /// Gets the sign date.
        /// </summary>
        DateTime? SignDate { get; }

        /// <summary>
        /// Deletes the signature from its parent set.
        /// </summary>
        void Delete();

        /// <summary>
        /// Sign the <see cref="ISignature"/>.
        /// </summary>
        /// <param name="certificate">the signature certificate.</param>
        /// <param name="signatureImage">the image of the signature.</param>
        /// <param name="details">the signature details.</param>
        void Sign(X509Certificate2 certificate, Stream signatureImage, SignatureDetails details);
        /// <summary>
        /// Sign the <see cref="ISignature"/>.
        /// </summary>
        /// <param name="certificate">the signature certificate.</param>
        /// <param name="signatureText">the signature text.</param>
        /// <param name="details">the signature details.</param>
        void Sign(X509Certificate2 certificate, string signatureText, SignatureDetails details);
        /// <summary>
        /// Sign the <see cref="ISignature"/>.
        /// </summary>
        /// <param name="certificate">the certificate.</param>
        /// <param name="details">the signature details.</param>
        void Sign(X509Certificate2 certificate, SignatureDetails details);
        /// <summary>
        /// Counter Sign the <see cref="ISignature"/>.
        /// </summary>
        /// <param name="certificate">the certificate.</param>
        void Countersign(X509Certificate2 certificate);
    }
}
