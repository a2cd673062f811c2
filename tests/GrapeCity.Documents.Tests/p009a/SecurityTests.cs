using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.p009a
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
    }
}
