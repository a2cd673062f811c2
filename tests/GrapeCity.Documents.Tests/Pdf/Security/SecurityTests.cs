using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Security
{
    public class SecurityTests
    {
        /// <summary>
        /// Data encrypted by a handler made for writing decrypts with the handler the reader
        /// builds from the encryption dictionary, for the user and the owner password; a wrong
        /// password fails. RC4 (revision 3), AES-128 (revision 4) and AES-256 (revision 6).
        /// </summary>
        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(6)]
        public void EncryptedDataDecryptsWithEitherPassword(int revision)
        {
            StandardSecurityHandler writer = revision switch
            {
                3 => new StandardSecurityHandlerRev3(),
                4 => new StandardSecurityHandlerRev4(),
                _ => new StandardSecurityHandlerRev6(),
            };
            writer.UserPassword = "user";
            writer.OwnerPassword = "owner";
            writer.PrintingPermissions = PrintingPermissions.LowResolutionPrint;
            var doc = new EldeRaDocument { FileID = new FileID() };
            writer.Initialize(doc);
            var data = Encoding.ASCII.GetBytes("BT /F1 12 Tf (Hello World) Tj ET");
            var encrypted = writer.EncryptBytes(data, data.Length, 7, EncryptionStreamType.Default, 0);
            Assert.NotEqual(data, encrypted);

            foreach (var password in new[] { "user", "owner" })
            {
                var reading = new EldeRaDocument { FileID = doc.FileID };
                var handler = SecurityHandlerBase.Create(reading, (IPdfDict)writer.PdfObject, new DecryptionOptions { StringPassword = password });
                Assert.Equal(DecryptionStatus.Success, reading.Security.DecryptionStatus);
                Assert.Equal(password == "owner", handler.IsOwnerPasswordValid());
                Assert.Equal(data, handler.DecryptBytes(encrypted, 7, 0));
                Assert.Equal(PrintingPermissions.LowResolutionPrint, ((StandardSecurityHandler)handler).PrintingPermissions);
            }

            var wrong = new EldeRaDocument { FileID = doc.FileID };
            Assert.Throws<PdfSecurityException>(() => SecurityHandlerBase.Create(wrong, (IPdfDict)writer.PdfObject, new DecryptionOptions { StringPassword = "nope" }));
            Assert.Equal(DecryptionStatus.Failed, wrong.Security.DecryptionStatus);
        }

        /// <summary>
        /// A document written with an AES encryption handler has its strings and streams
        /// encrypted (the encryption dictionary and the cross-reference data not); the parser
        /// decrypts both with the user password.
        /// </summary>
        [Fact]
        public void EncryptedFileReadsBack()
        {
            var doc = new EldeRaDocument { FileID = new FileID() };
            var handler = new StandardSecurityHandlerRev4 { UserPassword = "u", OwnerPassword = "o" };
            doc.Security.EncryptHandler = handler;
            handler.Initialize(doc);
            var content = new GrapeCity.Documents.Fonts.StreamBuffer(new PdfDict()) { Data = Encoding.ASCII.GetBytes("BT (Secret) Tj ET") };
            var page = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Page, PdfName.Std.Contents, content, PdfName.Std.T, PdfString.FromString("Secret title")));
            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(page), PdfName.Std.Count, PdfNumber.Std.V1));
            var catalog = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Catalog, PdfName.Std.Pages, pages));

            var ms = new MemoryStream();
            var w = new GrapeCity.Documents.Pdf.Writer.PdfDocStreamWriter(doc, ms);
            w.Write("%PDF-1.6\n");
            w.Write(catalog);
            w.Write(handler);
            w.WritePending();
            w.WriteXRefAndTrailer(catalog, null, doc.FileID, handler);
            var text = Encoding.Latin1.GetString(ms.ToArray());
            Assert.DoesNotContain("Secret", text);

            var reading = new EldeRaDocument();
            reading.objectPool = new GrapeCity.Documents.Fonts.ObjectPool(reading);
            reading.incrementalState = new GrapeCity.Documents.Fonts.PdfCrossRefParser(reading, ms);
            reading.incrementalState.ReadDocumentStructure(new DecryptionOptions { StringPassword = "u" }, out _, out _, out var readPages, out _, out _);
            Assert.Equal(DecryptionStatus.Success, reading.Security.DecryptionStatus);
            var readPage = (IPdfDict)readPages.GetRefArray(PdfName.Std.Kids)[0].Ref;
            Assert.Equal("Secret title", readPage.GetString(PdfName.Std.T, null));
            Assert.Equal("BT (Secret) Tj ET", Encoding.ASCII.GetString(readPage.Get<PdfStreamObjectBase>(PdfName.Std.Contents).GetData()));
        }

        /// <summary>
        /// On a document that was not read encrypted, an encryption handler set earlier can be
        /// removed again by setting null.
        /// </summary>
        [Fact]
        public void EncryptHandlerCanBeRemoved()
        {
            var doc = new EldeRaDocument();
            doc.Security.EncryptHandler = new StandardSecurityHandlerRev4 { UserPassword = "u" };
            doc.Security.EncryptHandler = null;
            Assert.Null(doc.Security.EncryptHandler);
        }
    }
}

namespace GrapeCity.Documents.Tests.Pdf.Security
{
    public class LicenseTests
    {
        /// <summary>
        /// Without a key, and with a key that cannot be verified, a document stays unlicensed:
        /// the notice is drawn on every page and no page limit applies.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("some-key")]
        public void NoKeyPassesAndTheTrialNoticeStays(string key)
        {
            var validator = new GrapeCity.Documents.Pdf.LicenseValidator(key, typeof(LicenseTests).Assembly);
            Assert.False(validator.IsValid);
            Assert.False(string.IsNullOrEmpty(validator.GetWatermarkText(out bool firstPageOnly)));
            Assert.False(firstPageOnly);
            Assert.Equal(int.MaxValue, validator.d);
            if (key != null)
                Assert.Throws<ArgumentException>(() => GrapeCity.Documents.Pdf.LicenseHelper.ValidateLicenseKey(false, key, true));
        }
    }
}
