using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers.Implementation;
using Org.BouncyCastle.Security;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Security
{
    public class SecurityUtilsTests
    {
        /// <summary>A root CA and a leaf it issues; the leaf names a CRL distribution point.</summary>
        private static (X509Certificate2 root, X509Certificate2 leaf) MakeChain()
        {
            using var rootKey = RSA.Create(2048);
            var rootReq = new CertificateRequest("CN=root", rootKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            rootReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            var root = rootReq.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(10));

            using var leafKey = RSA.Create(2048);
            var leafReq = new CertificateRequest("CN=leaf", leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            leafReq.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { "http://crl.example.test/root.crl" }));
            using var leafPublic = leafReq.Create(root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(5), new byte[] { 1, 2, 3, 4 });
            var leaf = leafPublic.CopyWithPrivateKey(leafKey);
            return (root, leaf);
        }

        /// <summary>
        /// The issuer of the leaf is found among candidates by its key, a self-signed root has
        /// none, and the leaf's CRL address is read from its extension.
        /// </summary>
        [Fact]
        public void IssuerAndCrlAddressOfACertificate()
        {
            var (root, leaf) = MakeChain();
            var bcRoot = DotNetUtilities.FromX509Certificate(root);
            var bcLeaf = DotNetUtilities.FromX509Certificate(leaf);
            var candidates = new List<Org.BouncyCastle.X509.X509Certificate> { bcLeaf, bcRoot };
            Assert.Equal(bcRoot, SecurityUtils.GetIssuer(bcLeaf, candidates));
            Assert.Null(SecurityUtils.GetIssuer(bcRoot, candidates));
            Assert.Equal("http://crl.example.test/root.crl", SecurityUtils.GetCRLURL(leaf));
            Assert.Null(SecurityUtils.GetCRLURL(root));
            Assert.Null(SecurityUtils.GetOCSP(bcLeaf, bcRoot, null));
        }

        /// <summary>
        /// The parser of a CMS signature names the signer's certificate and, apart, the other
        /// certificates it carries (the chain the store walks up).
        /// </summary>
        [Fact]
        public void SignatureParserNamesSignerAndOtherCertificates()
        {
            var (root, leaf) = MakeChain();
            var data = Encoding.ASCII.GetBytes("signed bytes");
            var cms = new SignedCms(new ContentInfo(data), true);
            var signer = new CmsSigner(leaf) { IncludeOption = X509IncludeOption.EndCertOnly };
            signer.Certificates.Add(root);
            cms.ComputeSignature(signer);
            using var parser = new SignatureParser(cms.Encode(), "adbe.pkcs7.detached");
            Assert.Equal(DotNetUtilities.FromX509Certificate(leaf), parser.DocumentCertificate);
            Assert.Single(parser.NonDocumentCertificates);
            Assert.Equal(DotNetUtilities.FromX509Certificate(root), parser.NonDocumentCertificates[0]);
        }

        /// <summary>Validation data is stored compressed and reads back as given.</summary>
        [Fact]
        public void ValidationDataReadsBack()
        {
            var data = new byte[300];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i % 7);
            var obj = new ValidationDataObject(new PdfDict(), data);
            Assert.Equal(PdfName.Std.FlateDecode, obj.Get<PdfName>(PdfName.Std.Filter));
            Assert.Equal(data, obj.GetData());
        }
    }
}
