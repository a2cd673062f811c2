/*
 * Writes a minimal PDF by hand whose object 3 is a signature dictionary, signs the bytes its
 * ByteRange names with the platform's SignedCms, and checks that the library reads and verifies
 * that signature from the file. BuildSignedFile lays out the text, fills in the ByteRange once the
 * total length is known, and copies the hex of the CMS value into the Contents hole. Verify loads
 * the bytes through the cross-reference parser and object pool and asks the Signature for its
 * verdict. The tampered run changes one byte inside the first signed range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Security
{
    public class SignedFileTests
    {
        /// <summary>
        /// Bytes reserved for the signature value; the Contents string holds twice as many hex
        /// digits.
        /// </summary>
        private const int ContentSize = 4096;

        /// <summary>
        /// A file with a signature dictionary whose Contents holds a detached CMS signature of the
        /// bytes its ByteRange names: the signature read from the loaded file verifies; a file
        /// with one signed byte changed does not.
        /// </summary>
        [Fact]
        public void SignatureOfLoadedFileVerifies()
        {
            using var rsa = RSA.Create(2048);
            var req = new CertificateRequest("CN=file signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var tmp = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            using var cert = X509CertificateLoader.LoadPkcs12(tmp.Export(X509ContentType.Pfx), null);

            var file = BuildSignedFile(cert);
            Assert.True(Verify(file, out var subFilter));
            Assert.Equal("adbe.pkcs7.detached", subFilter);

            var tampered = (byte[])file.Clone();
            // at is the index of the O in (Original), which lies in object 2 and so inside the
            // first signed range; writing X there leaves the layout and every offset unchanged.
            int at = Encoding.ASCII.GetString(tampered).IndexOf("(Original)", StringComparison.Ordinal) + 1;
            tampered[at] = (byte)'X';
            Assert.False(Verify(tampered, out _));
        }

        private static bool Verify(byte[] file, out string subFilter)
        {
            var doc = new EldeRaDocument();
            // The object pool and cross-reference parser are set up by hand instead of through
            // Load, and ReadDocumentStructure runs before object 3 is fetched.
            doc.objectPool = new ObjectPool(doc);
            doc.incrementalState = new PdfCrossRefParser(doc, new MemoryStream(file));
            doc.incrementalState.ReadDocumentStructure(new DecryptionOptions(), out _, out _, out _, out _, out _);
            var dict = (IPdfDict)doc.GetStoredObject(new PdfObjID(3, 0));
            var signature = Signature.Create(doc, dict);
            subFilter = signature.SubFilter;
            return signature.VerifySignatureValue();
        }

        private static byte[] BuildSignedFile(X509Certificate2 cert)
        {
            var sb = new StringBuilder();
            var offsets = new List<int>();
            sb.Append("%PDF-1.7\n");
            offsets.Add(sb.Length);
            sb.Append("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
            offsets.Add(sb.Length);
            sb.Append("2 0 obj\n<< /Type /Pages /Kids [] /Count 0 /Info (Original) >>\nendobj\n");
            offsets.Add(sb.Length);
            // Each of the four placeholder numbers is ten digits wide, so the real values written
            // later have the same length and nothing after them moves.
            sb.Append("3 0 obj\n<< /Type /Sig /Filter /Adobe.PPKLite /SubFilter /adbe.pkcs7.detached /ByteRange [");
            int rangeAt = sb.Length;
            sb.Append("0000000000 0000000000 0000000000 0000000000] /Contents ");
            int contentsAt = sb.Length;
            // The hole runs from the < at contentsAt to just past the > at afterContents and
            // starts as ContentSize*2 zero digits.
            sb.Append('<').Append('0', ContentSize * 2).Append('>');
            int afterContents = sb.Length;
            sb.Append(" >>\nendobj\n");
            int xref = sb.Length;
            sb.Append("xref\n0 4\n0000000000 65535 f \n");
            foreach (var o in offsets)
                sb.Append(o.ToString("D10")).Append(" 00000 n \n");
            sb.Append("trailer\n<< /Size 4 /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");

            int length = sb.Length;
            // For example, contentsAt 300, afterContents 8494 (300 + 8192 digits + 2 brackets) and
            // a length of 9000 give the ranges 0 300 and 8494 506.
            var range = $"{0:D10} {contentsAt:D10} {afterContents:D10} {length - afterContents:D10}";
            // The replacement is exactly as long as the placeholder, 43 characters, so the xref
            // offsets and startxref stay valid.
            sb.Remove(rangeAt, range.Length).Insert(rangeAt, range);
            var bytes = Encoding.ASCII.GetBytes(sb.ToString());

            // The signed bytes are the whole file with the hole, brackets included, cut out.
            var signed = new byte[contentsAt + (length - afterContents)];
            Buffer.BlockCopy(bytes, 0, signed, 0, contentsAt);
            Buffer.BlockCopy(bytes, afterContents, signed, contentsAt, length - afterContents);
            var cms = new SignedCms(new ContentInfo(signed), true);
            cms.ComputeSignature(new CmsSigner(cert));
            var value = cms.Encode();
            Assert.True(value.Length <= ContentSize);
            var hex = Convert.ToHexString(value);
            // The hex is written one past contentsAt, just after the <. A shorter value leaves
            // trailing zero digits as padding.
            Encoding.ASCII.GetBytes(hex, 0, hex.Length, bytes, contentsAt + 1);
            return bytes;
        }
    }
}
