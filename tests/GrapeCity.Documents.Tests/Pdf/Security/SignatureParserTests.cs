/*
 * Checks SignatureParser on its own, against a detached CMS value made with the platform's
 * SignedCms and with no document involved. The parser is built from the value and a subfilter
 * name, fed the signed bytes through Update, and then asked for its verdict. A fresh parser is
 * used for the tampered run.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GrapeCity.Documents.Pdf.Security;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Security
{
    public class SignatureParserTests
    {
        private static X509Certificate2 MakeCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }

        /// <summary>
        /// A detached CMS signature (padded with zeros as in a Contents string) verifies against
        /// the signed bytes given in two parts, and fails when one byte of them changes.
        /// </summary>
        [Fact]
        public void DetachedSignatureVerifiesAndTamperingFails()
        {
            using var cert = MakeCertificate();
            var data = Encoding.ASCII.GetBytes("%PDF-1.7 signed bytes before and after the Contents hole");
            var cms = new SignedCms(new ContentInfo(data), true);
            cms.ComputeSignature(new CmsSigner(cert));
            var value = cms.Encode();
            // 64 zero bytes follow the value, and the test expects verification to pass despite
            // them.
            var padded = new byte[value.Length + 64];
            Buffer.BlockCopy(value, 0, padded, 0, value.Length);

            using (var parser = new SignatureParser(padded, "adbe.pkcs7.detached"))
            {
                // Splitting the data at byte 10 shows that Update accumulates bytes across calls,
                // as it must when a ByteRange has two parts.
                parser.Update(data, 0, 10);
                parser.Update(data, 10, data.Length - 10);
                Assert.True(parser.VerifySignatureValue());
            }

            var tampered = (byte[])data.Clone();
            // Flipping the low bit of byte 3 changes one signed byte while the signature stays as
            // it was, so verification must fail.
            tampered[3] ^= 1;
            using (var parser = new SignatureParser(padded, "adbe.pkcs7.detached"))
            {
                parser.Update(tampered, 0, tampered.Length);
                Assert.False(parser.VerifySignatureValue());
            }
        }
    }
}
