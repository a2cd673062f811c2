/*
 * Builds a minimal zipped package and a short-lived self-signed certificate, then signs the parts
 * and writes the signature into the package. It checks that the signature reads back as valid with
 * its details, fails after a signed part changes, and is taken out again, with its origin
 * relationship, when removed. Parts move between the zip and a name-to-bytes dictionary through
 * ReadAll and WriteAll; signing and reading get their parts through a lookup that returns null for
 * a missing name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GrapeCity.Documents.Excel.Cryptography;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Xlsx
{
    // The package's XML signatures (Workbook.Signatures' engine): a signature written into a
    // package holds when read back, fails once a signed part changes, keeps holding when the
    // package's relationships gain the signature origin, and its removal takes the signature
    // parts and the origin out again.
    public class PackageSignatureTests
    {
        /// <summary>
        /// Writes just a content types part, root relationships and a workbook part; leaveOpen
        /// keeps the stream usable after the archive is disposed, so the test can read it back and
        /// rewrite it.
        /// </summary>
        private static MemoryStream MakePackage()
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                void Add(string name, string text)
                {
                    // UTF8Encoding(false) writes no byte order mark, so each part's bytes are
                    // exactly the text given.
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                    {
                        w.Write(text);
                    }
                }
                Add("[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/></Types>");
                Add("_rels/.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Add("xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheets/></workbook>");
            }
            return stream;
        }

        /// <summary>
        /// Self-signed 2048-bit RSA certificate, valid from a day before now to a day after, so the
        /// test run falls inside its validity window.
        /// </summary>
        private static X509Certificate2 MakeCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Signer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            }
        }

        private static List<PackageSignature> ReadSignatures(Dictionary<string, byte[]> parts)
        {
            // A part name with no entry gives null rather than an exception.
            Func<string, byte[]> read = name => parts.TryGetValue(name, out byte[] data) ? data : null;
            var result = new List<PackageSignature>();
            // Each signature part found is read on its own and checked against the other parts
            // through the same lookup.
            foreach (string name in PackageSignatureParts.FindSignatureParts(read))
            {
                var signature = new PackageSignature { PartName = name };
                PackageSignatureParts.Read(read(name), read, signature);
                result.Add(signature);
            }
            return result;
        }

        [Fact]
        public void SignedPackageHoldsUntilAPartChangesAndRemovalTakesTheOriginOut()
        {
            MemoryStream package = MakePackage();
            Dictionary<string, byte[]> parts = PackageSignatureParts.ReadAll(package);
            Func<string, byte[]> read = name => parts.TryGetValue(name, out byte[] data) ? data : null;
            // A signature line setup id and a visible text are set, so that their return on read
            // can be checked.
            var signing = new PackageSignature { SignatureText = "Approved", IsSignatureLine = true, SetupId = Guid.NewGuid(), SignDate = DateTime.UtcNow };
            // Signs every part present at this moment; anything added later is outside the
            // signature.
            byte[] part = PackageSignatureParts.Sign(read, new List<string>(parts.Keys), signing, MakeCertificate());
            // The returned name is kept to remove the same signature part later.
            string name = PackageSignatureParts.AddSignaturePart(parts, part);
            PackageSignatureParts.WriteAll(package, parts);

            // Read back from the written zip: the origin relationship was added to _rels/.rels after
            // signing, which the relationship transform leaves out.
            Dictionary<string, byte[]> written = PackageSignatureParts.ReadAll(package);
            List<PackageSignature> read1 = ReadSignatures(written);
            Assert.Single(read1);
            Assert.True(read1[0].IsValid);
            Assert.Equal("Approved", read1[0].SignatureText);
            Assert.True(read1[0].IsSignatureLine);
            Assert.Equal(signing.SetupId, read1[0].SetupId);
            Assert.Equal("CN=Signer", read1[0].Certificate.Subject);

            // Changes the signed workbook part's bytes in the dictionary only, so the digest no
            // longer matches.
            written["xl/workbook.xml"] = Encoding.UTF8.GetBytes("<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheets><sheet/></sheets></workbook>");
            Assert.False(ReadSignatures(written)[0].IsValid);

            // Removal drops the signature part and also the origin part and its relationship once
            // no signature is left.
            PackageSignatureParts.RemoveSignaturePart(written, name);
            Assert.Empty(ReadSignatures(written));
            Assert.False(written.ContainsKey(PackageSignatureParts.OriginPart));
            // The root relationships must keep no digital-signature relationship type after
            // removal.
            Assert.DoesNotContain("digital-signature", Encoding.UTF8.GetString(written["_rels/.rels"]));
        }
    }
}
