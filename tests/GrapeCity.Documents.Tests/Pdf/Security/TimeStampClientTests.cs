/*
 * Runs a one-shot time-stamp server on the loopback with BouncyCastle's response generator and
 * checks SecurityUtils.RequestTimeStampToken against it. The server task answers a single request,
 * so the client call comes after the listener has started. The token is parsed with BouncyCastle
 * to compare its message imprint and hash algorithm with what was sent. A second call to a path
 * the listener does not serve must give null.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GrapeCity.Documents.Pdf.Security;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Security
{
    public class TimeStampClientTests
    {
        /// <summary>
        /// Against a time-stamp server run by the test on the loopback (BouncyCastle's response
        /// generator), the client gets a token over the hash it sent, with the algorithm it asked
        /// for; an address with no server gives null.
        /// </summary>
        [Fact]
        public void TokenFromLocalServerMatchesTheHash()
        {
            using var rsa = RSA.Create(2048);
            var req = new CertificateRequest("CN=TSA", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // BouncyCastle's token generator checks the certificate's extended key usage and
            // requires it to be marked critical, so the extension is added to the request before
            // the certificate is made.
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, true));
            using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            var bcCert = DotNetUtilities.FromX509Certificate(cert);
            var key = DotNetUtilities.GetRsaKeyPair(rsa).Private;
            // The last argument is the policy identifier written into each token.
            var tokenGenerator = new TimeStampTokenGenerator(key, bcCert, TspAlgorithms.Sha256, "1.2.3.4");
            var responseGenerator = new TimeStampResponseGenerator(tokenGenerator, TspAlgorithms.Allowed);

            // Binding to port 0 lets the system choose a free port, which is released at once so
            // HttpListener can use it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash.
            var url = $"http://127.0.0.1:{port}/tsa/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var server = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                using var body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                var request = new TimeStampRequest(body.ToArray());
                // Serial number one and the current time go into the token, and the request is
                // answered with the DER-encoded response.
                var response = responseGenerator.Generate(request, Org.BouncyCastle.Math.BigInteger.One, DateTime.UtcNow).GetEncoded();
                ctx.Response.ContentType = "application/timestamp-reply";
                ctx.Response.OutputStream.Write(response, 0, response.Length);
                ctx.Response.Close();
            });

            var hash = SHA256.HashData(new byte[] { 1, 2, 3 });
            var token = SecurityUtils.RequestTimeStampToken(url, null, null, OID.HashAlgorithms.SHA256, hash);
            // Waits up to ten seconds for the server task to finish its one response; on timeout
            // Wait returns false rather than throwing.
            server.Wait(TimeSpan.FromSeconds(10));
            Assert.NotNull(token);
            var parsed = new TimeStampToken(new Org.BouncyCastle.Cms.CmsSignedData(token));
            Assert.Equal(hash, parsed.TimeStampInfo.GetMessageImprintDigest());
            Assert.Equal(OID.HashAlgorithms.SHA256.Value, parsed.TimeStampInfo.MessageImprintAlgOid);

            // The listener serves only /tsa/, and the server task has already finished, so this
            // request gets an error status from HttpListener itself and the client returns null.
            Assert.Null(SecurityUtils.RequestTimeStampToken($"http://127.0.0.1:{port}/none/", null, null, OID.HashAlgorithms.SHA256, hash));
        }
    }
}
