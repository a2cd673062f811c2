using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>The changes a certifying signature allows (the P of its DocMDP transform).</summary>
    public enum AccessPermissions
    {
        /// <summary>No change at all.</summary>
        NoChanges = 1,
        /// <summary>Filling in forms, instantiating page templates and signing.</summary>
        FormFilling = 2,
        /// <summary>As FormFilling, and annotations.</summary>
        FormFillingAndAnnotations = 3,
    }

    /// <summary>A range of bytes of a file (a signature's ByteRange is two of them).</summary>
    public struct FileRange
    {
        public FileRange(long left, long length)
        {
            Left = left;
            Length = length;
        }

        public long Left;
        public long Length;
    }

    /// <summary>Checks the value of a signature against the signed bytes given to it.</summary>
    public interface ISignatureParser : IDisposable
    {
        /// <summary>Gives the next signed bytes.</summary>
        void Update(byte[] buffer, int offset, int count);

        /// <summary>True when the signature value matches the bytes given and its certificate.</summary>
        bool VerifySignatureValue();
    }

    /// <summary>
    /// Checks a signature's Contents: a detached PKCS#7/CMS signature of the signed bytes
    /// (adbe.pkcs7.detached, ETSI.CAdES.detached), a CMS signature holding their SHA-1 digest
    /// (adbe.pkcs7.sha1), or an RSA signature of their SHA-1 digest with the certificate in Cert
    /// (adbe.x509.rsa_sha1).
    /// </summary>
    internal sealed class SignatureParser : ISignatureParser
    {
        private readonly byte[] m_Contents;
        private readonly string m_SubFilter;
        private readonly byte[] m_Certificate;
        private readonly MemoryStream m_Data = new MemoryStream();

        internal const string SubFilterX509RsaSha1 = "adbe.x509.rsa_sha1";
        internal const string SubFilterPkcs7Sha1 = "adbe.pkcs7.sha1";

        public SignatureParser(byte[] contents, string subFilter)
        {
            m_Contents = TrimPadding(contents);
            m_SubFilter = subFilter;
        }

        /// <summary>An adbe.x509.rsa_sha1 signature with the signer's certificate.</summary>
        public SignatureParser(byte[] contents, byte[] certificate)
        {
            m_Contents = TrimPadding(contents);
            m_SubFilter = SubFilterX509RsaSha1;
            m_Certificate = certificate;
        }

        /// <summary>The Contents string is padded with zeros; the value is the DER element at its start.</summary>
        private static byte[] TrimPadding(byte[] contents)
        {
            if (contents == null || contents.Length < 2)
                return contents ?? Array.Empty<byte>();
            int lengthByte = contents[1];
            long length;
            int header;
            if (lengthByte < 0x80)
            {
                length = lengthByte;
                header = 2;
            }
            else
            {
                int count = lengthByte & 0x7F;
                if (count == 0 || count > 4 || contents.Length < 2 + count)
                    return contents;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | contents[2 + i];
                header = 2 + count;
            }
            long total = header + length;
            if (total <= 0 || total >= contents.Length)
                return contents;
            var result = new byte[total];
            Buffer.BlockCopy(contents, 0, result, 0, (int)total);
            return result;
        }

        public void Update(byte[] buffer, int offset, int count) => m_Data.Write(buffer, offset, count);

        public bool VerifySignatureValue()
        {
            try
            {
                var data = m_Data.ToArray();
                if (m_SubFilter == SubFilterX509RsaSha1)
                {
                    using (var cert = X509CertificateLoader.LoadCertificate(m_Certificate))
                    using (var rsa = cert.GetRSAPublicKey())
                    {
                        // The value is an OCTET STRING holding the PKCS#1 signature.
                        var reader = new System.Formats.Asn1.AsnReader(m_Contents, System.Formats.Asn1.AsnEncodingRules.BER);
                        var signature = reader.ReadOctetString();
                        return rsa != null && rsa.VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                    }
                }
                if (m_SubFilter == SubFilterPkcs7Sha1)
                {
                    var cms = new SignedCms();
                    cms.Decode(m_Contents);
                    cms.CheckSignature(true);
                    return ((ReadOnlySpan<byte>)cms.ContentInfo.Content).SequenceEqual(SHA1.HashData(data));
                }
                var detached = new SignedCms(new ContentInfo(data), true);
                detached.Decode(m_Contents);
                detached.CheckSignature(true);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (System.Formats.Asn1.AsnContentException)
            {
                return false;
            }
        }

        private Org.BouncyCastle.X509.X509Certificate m_DocumentCertificate;
        private System.Collections.Generic.List<Org.BouncyCastle.X509.X509Certificate> m_OtherCertificates;

        /// <summary>The signer's certificate (null when the value holds none).</summary>
        public Org.BouncyCastle.X509.X509Certificate DocumentCertificate
        {
            get
            {
                LoadCertificates();
                return m_DocumentCertificate;
            }
        }

        /// <summary>The other certificates the value carries (candidates for the signer's chain).</summary>
        public System.Collections.Generic.List<Org.BouncyCastle.X509.X509Certificate> NonDocumentCertificates
        {
            get
            {
                LoadCertificates();
                return m_OtherCertificates;
            }
        }

        private void LoadCertificates()
        {
            if (m_OtherCertificates != null)
                return;
            m_OtherCertificates = new System.Collections.Generic.List<Org.BouncyCastle.X509.X509Certificate>();
            var parser = new Org.BouncyCastle.X509.X509CertificateParser();
            try
            {
                if (m_SubFilter == SubFilterX509RsaSha1)
                {
                    if (m_Certificate != null)
                        m_DocumentCertificate = parser.ReadCertificate(m_Certificate);
                    return;
                }
                var cms = new SignedCms();
                cms.Decode(m_Contents);
                X509Certificate2 signer = cms.SignerInfos.Count > 0 ? cms.SignerInfos[0].Certificate : null;
                if (signer != null)
                    m_DocumentCertificate = parser.ReadCertificate(signer.RawData);
                foreach (var cert in cms.Certificates)
                {
                    if (signer != null && cert.RawData.AsSpan().SequenceEqual(signer.RawData))
                        continue;
                    m_OtherCertificates.Add(parser.ReadCertificate(cert.RawData));
                }
            }
            catch (CryptographicException)
            {
                // A value that cannot be read names no signer.
                m_DocumentCertificate = null;
            }
            catch (Org.BouncyCastle.Security.Certificates.CertificateException)
            {
                m_DocumentCertificate = null;
            }
        }

        public void Dispose() => m_Data.Dispose();
    }
}
