/*
 * Checks that the certificate-based signature builder of SignatureProperties produces a detached
 * CMS value that fits the space it reserves and that SignatureParser accepts. Prepare runs before
 * Build: it returns the filter names, the reserved size and a state object that Build takes back.
 * The value is decoded with the platform's SignedCms to look for the signing-certificate-v2
 * attribute. It is then zero-padded to the reserved size, as it would sit in a Contents string,
 * and parsed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Security;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Security
{
    public class SignatureBuilderTests
    {
        /// <summary>
        /// Builds a self-signed RSA certificate valid from a day before now to a day after.
        /// Reloading its PFX export gives a certificate with its private key that does not depend
        /// on the RSA object or the first certificate, both of which are disposed here.
        /// </summary>
        private static X509Certificate2 MakeCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }

        /// <summary>
        /// The builder a certificate gives names the signature's filters, reserves room for the
        /// value, and signs the bytes so that the signature parser verifies them; CAdES carries the
        /// signing-certificate-v2 attribute.
        /// </summary>
        [Theory]
        [InlineData(SignatureFormat.PKCS7Detached, "adbe.pkcs7.detached")]
        [InlineData(SignatureFormat.CAdESDetached, "ETSI.CAdES.detached")]
        public void BuiltSignatureVerifies(SignatureFormat format, string expectedSubFilter)
        {
            using var cert = MakeCertificate();
            var props = new SignatureProperties(cert) { SignerName = "signer" };
            var builder = Assert.IsType<Pkcs7SignatureBuilder>(props.SignatureBuilder);
            builder.Format = format;
            // Null goes in for the first argument. Size is the number of bytes reserved for the
            // signature value, and state is handed back to Build unchanged.
            builder.Prepare(null, out var filter, out var subFilter, out var size, out var state);
            Assert.Equal("Adobe.PPKLite", filter);
            Assert.Equal(expectedSubFilter, subFilter);

            var data = Encoding.ASCII.GetBytes("%PDF-1.7 the bytes around the signature value");
            var value = builder.Build(null, new MemoryStream(data), state);
            Assert.True(value.Length <= size);

            // The second argument, true, marks the content as detached: the value carries no copy
            // of data, so the data is given here for the signer info to refer to.
            var cms = new SignedCms(new ContentInfo(data), true);
            cms.Decode(value);
            bool hasSigningCertV2 = false;
            foreach (var attr in cms.SignerInfos[0].SignedAttributes)
                hasSigningCertV2 |= attr.Oid.Value == "1.2.840.113549.1.9.16.2.47";
            Assert.Equal(format == SignatureFormat.CAdESDetached, hasSigningCertV2);

            // The parser gets the value followed by zeros up to the full reserved size, the way it
            // would fill a Contents hole.
            var padded = new byte[size];
            Buffer.BlockCopy(value, 0, padded, 0, value.Length);
            using var parser = new SignatureParser(padded, subFilter);
            parser.Update(data, 0, data.Length);
            Assert.True(parser.VerifySignatureValue());
            Assert.Equal(cert.RawData, parser.DocumentCertificate.GetEncoded());
        }
    }
}
