using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Cryptography
{
    /// <summary>
    /// The workbook's digital signatures (SpreadsheetDocument.SignatureManager): those the
    /// package was read with and those added since, each a WorkbookSignature. Signing and deleting act on the
    /// model first: a signature signed since the load waits in PendingSigned until the package is written
    /// (SignPackage(stream) signs the written package with it), a deleted one that stands in the package
    /// waits in PendingRemoved (RemoveDeletedParts(stream) takes its part out). Signature lines are shapes (Drawing.SignatureShape) whose
    /// pending removal (a deleted sheet) RemovePendingLines() carries over to their signatures.
    /// </summary>
    internal sealed class SignatureManager : IEnumerable<WorkbookSignature>
    {
        private readonly SpreadsheetDocument document;

        private readonly List<WorkbookSignature> items = new List<WorkbookSignature>();

        /// <summary>Signed since the load: written into the package at save.</summary>
        public readonly List<WorkbookSignature> PendingSigned = new List<WorkbookSignature>();

        /// <summary>Deleted since the load while standing in the package: taken out at save.</summary>
        public readonly List<WorkbookSignature> PendingRemoved = new List<WorkbookSignature>();

        public SignatureManager(SpreadsheetDocument document)
        {
            this.document = document;
        }

        public SpreadsheetDocument Document => this.document;

        /// <summary>The public collection over this manager, once the workbook made it.</summary>
        internal ISignatureSet Set { get; set; }

        /// <summary>Whether certificates are left unchecked when the workbook is exported.</summary>
        internal bool SkipCertificateValidation { get; set; }

        public int Count => this.items.Count;

        public WorkbookSignature this[int index] => this.items[index];

        public IEnumerator<WorkbookSignature> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();

        internal WorkbookSignature Add(Drawing.SignatureShape line)
        {
            WorkbookSignature signature = new WorkbookSignature(this, line);
            this.items.Add(signature);
            return signature;
        }

        /// <summary>A signature signed in the model: it goes into the package at the next save.</summary>
        internal void MarkSigned(WorkbookSignature signature)
        {
            if (!this.PendingSigned.Contains(signature))
            {
                this.PendingSigned.Add(signature);
            }
        }

        /// <summary>
        /// Deletes a signature: one still waiting to be written is dropped, one standing in the
        /// package waits for its part to be taken out.
        /// </summary>
        internal void Remove(WorkbookSignature signature)
        {
            if (!this.items.Remove(signature))
            {
                return;
            }
            this.PendingSigned.Remove(signature);
            if (signature.Data != null && signature.Data.PartName != null && !this.PendingRemoved.Contains(signature))
            {
                this.PendingRemoved.Add(signature);
            }
        }

        /// <summary>
        /// Reads the signatures of a package (read part by part through read: null for a part
        /// that is not there) and checks each against the package's parts. Signatures read
        /// before are replaced.
        /// </summary>
        internal void Load(Func<string, byte[]> read)
        {
            this.items.Clear();
            this.PendingSigned.Clear();
            this.PendingRemoved.Clear();
            List<string> names;
            try
            {
                names = PackageSignatureParts.FindSignatureParts(read);
            }
            catch (System.Xml.XmlException)
            {
                // A package whose relationships cannot be read has no signatures to show; the
                // workbook itself still opens.
                return;
            }
            foreach (string name in names)
            {
                byte[] part = read(name);
                if (part == null)
                {
                    continue;
                }
                PackageSignature data = new PackageSignature { PartName = name };
                try
                {
                    PackageSignatureParts.Read(part, read, data);
                }
                catch (Exception e) when (e is System.Xml.XmlException || e is FormatException || e is CryptographicException)
                {
                    // A signature part that cannot be read is listed, and does not hold.
                    data.IsValid = false;
                }
                WorkbookSignature signature = new WorkbookSignature(this, null) { Data = data, ForSignatureLine = data.IsSignatureLine };
                this.items.Add(signature);
            }
        }

        /// <summary>Signs the written package in the stream with every signature waiting in PendingSigned.</summary>
        public void SignPackage(Stream stream)
        {
            if (this.PendingSigned.Count == 0)
            {
                return;
            }
            Dictionary<string, byte[]> parts = PackageSignatureParts.ReadAll(stream);
            Func<string, byte[]> read = name => parts.TryGetValue(name, out byte[] data) ? data : null;
            foreach (WorkbookSignature signature in this.PendingSigned)
            {
                byte[] part = PackageSignatureParts.Sign(read, new List<string>(parts.Keys), signature.Data, signature.SigningCertificate);
                signature.Data.PartName = PackageSignatureParts.AddSignaturePart(parts, part);
                signature.Data.IsValid = true;
            }
            PackageSignatureParts.WriteAll(stream, parts);
            this.PendingSigned.Clear();
        }

        /// <summary>Takes the parts of the signatures waiting in PendingRemoved out of the package in the stream.</summary>
        public void RemoveDeletedParts(Stream stream)
        {
            if (this.PendingRemoved.Count == 0)
            {
                return;
            }
            Dictionary<string, byte[]> parts = PackageSignatureParts.ReadAll(stream);
            foreach (WorkbookSignature signature in this.PendingRemoved)
            {
                PackageSignatureParts.RemoveSignaturePart(parts, signature.Data.PartName);
                signature.Data.PartName = null;
            }
            PackageSignatureParts.WriteAll(stream, parts);
            this.PendingRemoved.Clear();
        }

        /// <summary>The signatures of the lines marked for removal (their sheet went) are deleted.</summary>
        public void RemovePendingLines()
        {
            foreach (WorkbookSignature signature in this.items.ToArray())
            {
                if (signature.Line != null && signature.Line.d == Drawing.SignatureShape.SignaturesCollectionSynchronizationState.PendingRemove)
                {
                    this.Remove(signature);
                }
            }
        }

        /// <summary>The lines added to the model since are taken into the signatures: their marks are settled.</summary>
        public void SettleAddedLines()
        {
            foreach (WorkbookSignature signature in this.items)
            {
                if (signature.Line != null && signature.Line.d == Drawing.SignatureShape.SignaturesCollectionSynchronizationState.PendingAdd)
                {
                    signature.Line.d = Drawing.SignatureShape.SignaturesCollectionSynchronizationState.Synchronized;
                }
            }
        }

        /// <summary>
        /// The signatures that stand in the package are checked again against the package the
        /// document keeps (a workbook opened for its signatures only).
        /// </summary>
        public void Revalidate()
        {
            if (!this.document.IsOpen)
            {
                return;
            }
            using (Stream package = this.document.OpenStream())
            {
                Dictionary<string, byte[]> parts = PackageSignatureParts.ReadAll(package);
                Func<string, byte[]> read = name => parts.TryGetValue(name, out byte[] data) ? data : null;
                foreach (WorkbookSignature signature in this.items)
                {
                    if (signature.Data != null && signature.Data.PartName != null && read(signature.Data.PartName) is byte[] part)
                    {
                        PackageSignatureParts.Read(part, read, signature.Data);
                    }
                }
            }
        }

        /// <summary>The signatures of signature lines get their line shapes: a line with no signature yet becomes an unsigned line signature.</summary>
        internal void BindLine(Drawing.SignatureShape line)
        {
            Guid id = ((ISignatureSetup)line).Id;
            foreach (WorkbookSignature signature in this.items)
            {
                if (signature.ForSignatureLine && signature.Line == null && signature.Data != null && signature.Data.SetupId == id)
                {
                    signature.Line = line;
                    return;
                }
            }
            this.Add(line).ForSignatureLine = true;
        }
    }

    /// <summary>
    /// A digital signature of the workbook: a signature line's (ForSignatureLine, its shape Line) or an invisible
    /// one. Signing records the signer's certificate and what was signed; the package signature
    /// itself is computed when the workbook is saved (SignatureManager.SignPackage).
    /// </summary>
    internal sealed class WorkbookSignature : ISignature
    {
        private readonly SignatureManager manager;

        internal WorkbookSignature(SignatureManager manager, Drawing.SignatureShape line)
        {
            this.manager = manager;
            this.Line = line;
            this.ForSignatureLine = line != null;
        }

        /// <summary>The signature line shape (null for an invisible signature).</summary>
        public Drawing.SignatureShape Line;

        /// <summary>Whether the signature belongs to a signature line.</summary>
        public bool ForSignatureLine;

        /// <summary>The signature as its part holds it (null while unsigned).</summary>
        internal PackageSignature Data { get; set; }

        internal X509Certificate2 SigningCertificate { get; private set; }

        public bool CanSetup => this.ForSignatureLine && !this.IsSigned;

        public IReadOnlySignatureDetails Details => this.Data == null ? null : new SignatureDetailsView(this.Data);

        public bool IsSignatureLine => this.ForSignatureLine;

        public bool IsSigned => this.Data != null;

        public bool IsValid => this.Data != null && this.Data.IsValid;

        public ISignatureSet Parent => this.manager.Set;

        public ISignatureSetup Setup => this.Line as ISignatureSetup;

        public IShape SignatureLineShape => this.Line as IShape;

        public DateTime? SignDate => this.Data?.SignDate;

        public void Delete()
        {
            this.manager.Remove(this);
        }

        public void Sign(X509Certificate2 certificate, Stream signatureImage, SignatureDetails details)
        {
            byte[] image = null;
            if (signatureImage != null)
            {
                using (MemoryStream copy = new MemoryStream())
                {
                    signatureImage.CopyTo(copy);
                    image = copy.ToArray();
                }
            }
            this.SignWith(certificate, null, image);
        }

        public void Sign(X509Certificate2 certificate, string signatureText, SignatureDetails details)
        {
            this.SignWith(certificate, signatureText, null);
        }

        public void Sign(X509Certificate2 certificate, SignatureDetails details)
        {
            this.SignWith(certificate, null, null);
        }

        /// <summary>
        /// A countersignature: a signature of the countersigner over the same package, written
        /// with this one (it holds as long as the package does).
        /// </summary>
        public void Countersign(X509Certificate2 certificate)
        {
            if (!this.IsSigned)
            {
                throw new InvalidOperationException("Only a signed signature can be countersigned.");
            }
            WorkbookSignature counter = this.manager.Add(null);
            counter.SignWith(certificate, null, null);
        }

        private void SignWith(X509Certificate2 certificate, string text, byte[] image)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }
            if (!certificate.HasPrivateKey)
            {
                throw new ArgumentException("The certificate has no private key to sign with.", nameof(certificate));
            }
            this.SigningCertificate = certificate;
            this.Data = new PackageSignature
            {
                Certificate = certificate,
                SignDate = DateTime.UtcNow,
                SetupId = this.Setup?.Id ?? Guid.Empty,
                SignatureText = text,
                SignatureImage = image,
                IsSignatureLine = this.ForSignatureLine,
                IsValid = true,
            };
            this.manager.MarkSigned(this);
        }
    }

    /// <summary>
    /// What a signature records about its signing: the signed text or image, the certificate
    /// (its issuer, serial number and SHA-256 digest) and the comments; the signer's address,
    /// role, commitment and the signing system are not recorded by this library (null, 0).
    /// </summary>
    internal sealed class SignatureDetailsView : IReadOnlySignatureDetails
    {
        private readonly PackageSignature data;

        public SignatureDetailsView(PackageSignature data)
        {
            this.data = data;
        }

        public byte[] SignatureImage => this.data.SignatureImage;
        public string SignatureText => this.data.SignatureText;
        public X509Certificate2 SignatureCertificate => this.data.Certificate;
        public string Address1 => null;
        public string Address2 => null;
        public string ApplicationVersion => null;
        public string City => null;
        public string ClaimedRole => null;
        public int ColorDepth => 0;
        public string CommitmentTypeQualifier => null;
        public string CountryName => null;
        public string CommitmentTypeDescription => null;
        public int HorizontalResolution => 0;
        public int Monitors => 0;
        public string OfficeVersion => null;
        public string PostalCode => null;
        public string SignatureComments => this.data.Comments;
        public string StateOrProvince => null;
        public int VerticalResolution => 0;
        public string WindowsVersion => null;
        public string CertificateDigestMethod => this.data.Certificate == null ? null : "http://www.w3.org/2001/04/xmlenc#sha256";
        public byte[] CertificateDigestValue => this.data.Certificate == null ? null : SHA256.HashData(this.data.Certificate.RawData);
        public string CertificateIssuerName => this.data.Certificate?.Issuer;
        public string CertificateSerialNumber => this.data.Certificate?.SerialNumber;
    }

    /// <summary>
    /// The workbook's signatures as the public collection (Workbook.Signatures) over the
    /// document's signature manager.
    /// </summary>
    internal sealed class SignatureCollection : ISignatureSet
    {
        private readonly Workbook workbook;

        private readonly SignatureManager manager;

        public SignatureCollection(Workbook workbook)
        {
            this.workbook = workbook;
            this.manager = ((SpreadsheetDocument)workbook.Model).SignatureManager;
            this.manager.Set = this;
        }

        public int Count => this.manager.Count;

        public ISignature this[int index] => this.manager[index];

        /// <summary>A workbook kept as read for its signatures is written back as it is: no line can be added to it.</summary>
        public bool CanAddSignatureLine => !this.manager.Document.IsOpen;

        public IWorkbook Parent => this.workbook;

        public bool SkipCertificateValidationOnExporting
        {
            get => this.manager.SkipCertificateValidation;
            set => this.manager.SkipCertificateValidation = value;
        }

        public ISignature AddNonVisibleSignature()
        {
            return this.manager.Add(null);
        }

        public ISignature AddSignatureLine(IWorksheet worksheet, double left, double top, double width = 192, double height = 100.5)
        {
            if (!this.CanAddSignatureLine)
            {
                throw new InvalidOperationException("Signature lines cannot be added to a workbook opened for its signatures only.");
            }
            Drawing.SignatureShape line = Drawing.SignatureShape.Create(worksheet, left, top, width, height);
            line.d = Drawing.SignatureShape.SignaturesCollectionSynchronizationState.PendingAdd;
            return this.manager.Add(line);
        }

        public IEnumerator<ISignature> GetEnumerator()
        {
            foreach (WorkbookSignature signature in this.manager)
            {
                yield return signature;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
