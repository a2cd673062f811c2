/*
 * Provides the certificate and network steps for gathering signature validation data. GetIssuer
 * picks, from the candidates, the certificate whose name and key match, and GetCRLURL and
 * GetOCSPURL read the addresses a certificate names in its extensions. The fetch methods then use
 * those addresses: GetCRL downloads a CRL, GetOCSP builds and posts an OCSP request for a
 * certificate and its issuer, and RequestTimeStampToken posts an RFC 3161 request over a hash.
 * Every request runs synchronously under the shared timeout and turns network, protocol and parse
 * failures into null, so callers check the result rather than catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>
    /// What the document security store needs to gather validation data: digests, the issuer of
    /// a certificate among candidates, the CRL distribution point and OCSP responder a
    /// certificate names, and the download of a CRL or OCSP response (null when it fails).
    /// </summary>
    internal static class SecurityUtils
    {
        /// <summary>
        /// Applied to each HttpClient created below; a server slower than this raises
        /// TaskCanceledException, which the methods turn into null.
        /// </summary>
        private static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(30);

        /// <summary>The digest of the data.</summary>
        public static byte[] ComputeDigest(IDigest digest, byte[] data)
        {
            // The digest object comes from the caller and may hold earlier data, so it is reset
            // first; DoFinal resets it again afterwards, so it can be reused.
            digest.Reset();
            digest.BlockUpdate(data, 0, data.Length);
            var result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return result;
        }

        /// <summary>The certificate among candidates that issued cert (its key verifies cert's signature); null when none does or cert is self-signed.</summary>
        public static BcCertificate GetIssuer(BcCertificate cert, IList<BcCertificate> candidates)
        {
            if (cert == null || candidates == null)
                return null;
            // A self-signed certificate has no issuer apart from itself, so the search stops. A
            // certificate whose issuer and subject names match but whose own key does not verify
            // it is still looked up among the candidates.
            if (cert.IssuerDN.Equivalent(cert.SubjectDN) && Verifies(cert, cert))
                return null;
            foreach (var candidate in candidates)
            {
                // The certificate itself is skipped, so a copy of it in the list is never taken as
                // its own issuer.
                if (candidate == null || candidate.Equals(cert))
                    continue;
                // The name test rules out most candidates before the costlier signature check.
                // With two certificates of the same subject, only one whose key verifies the
                // signature is returned, and the first such one wins.
                if (candidate.SubjectDN.Equivalent(cert.IssuerDN) && Verifies(cert, candidate))
                    return candidate;
            }
            return null;
        }

        private static bool Verifies(BcCertificate cert, BcCertificate issuer)
        {
            // A GeneralSecurityException from Verify counts as not verifying, so the search goes
            // on to the next candidate.
            try
            {
                cert.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (GeneralSecurityException)
            {
                return false;
            }
        }

        /// <summary>
        /// Converts the .NET certificate to BouncyCastle's form and reads it with the overload
        /// below; null stays null.
        /// </summary>
        public static string GetCRLURL(X509Certificate2 cert) => cert == null ? null : GetCRLURL(DotNetUtilities.FromX509Certificate(cert));

        /// <summary>The first URI of the certificate's cRLDistributionPoints extension; null when there is none.</summary>
        public static string GetCRLURL(BcCertificate cert)
        {
            var value = cert?.GetExtensionValue(X509Extensions.CrlDistributionPoints);
            if (value == null)
                return null;
            // GetExtensionValue gives the extension wrapped in an OCTET STRING, so its octets are
            // parsed again to reach the CRLDistributionPoints sequence.
            var points = CrlDistPoint.GetInstance(Asn1Object.FromByteArray(value.GetOctets()));
            foreach (var point in points.GetDistributionPoints())
            {
                var name = point.DistributionPointName;
                // Only points given by a full name can hold a URI; points named relative to the
                // CRL issuer are skipped.
                if (name == null || name.Type != DistributionPointName.FullName)
                    continue;
                foreach (var general in GeneralNames.GetInstance(name.Name).GetNames())
                {
                    // Returns the first URI of the first point that has one; other name kinds,
                    // such as directory names, are passed over.
                    if (general.TagNo == GeneralName.UniformResourceIdentifier)
                        return DerIA5String.GetInstance(general.Name).GetString();
                }
            }
            return null;
        }

        /// <summary>The URI of the OCSP responder in the certificate's authorityInfoAccess extension; null when there is none.</summary>
        public static string GetOCSPURL(BcCertificate cert)
        {
            var value = cert?.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
            if (value == null)
                return null;
            var access = AuthorityInformationAccess.GetInstance(Asn1Object.FromByteArray(value.GetOctets()));
            foreach (var description in access.GetAccessDescriptions())
            {
                // Only OCSP entries count. caIssuers entries, which also hold URIs, are passed
                // over, as are OCSP locations not given as a URI.
                if (description.AccessMethod.Equals(AccessDescription.IdADOcsp)
                    && description.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                    return DerIA5String.GetInstance(description.AccessLocation.Name).GetString();
            }
            return null;
        }

        /// <summary>The CRL at the address; null when it cannot be downloaded.</summary>
        public static byte[] GetCRL(Uri uri)
        {
            if (uri == null)
                return null;
            try
            {
                // The call blocks the calling thread until the whole body arrives or the timeout
                // ends.
                using (var client = new HttpClient { Timeout = s_Timeout })
                {
                    var data = client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                    // An empty response body counts as a failure.
                    return data != null && data.Length > 0 ? data : null;
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                // This covers, among others, a relative URI, which an HttpClient without a base
                // address cannot send.
                return null;
            }
        }

        public static byte[] GetOCSP(X509Certificate2 cert, X509Certificate2 issuer, string url)
        {
            if (cert == null || issuer == null)
                return null;
            return GetOCSP(DotNetUtilities.FromX509Certificate(cert), DotNetUtilities.FromX509Certificate(issuer), url);
        }

        /// <summary>
        /// Asks the OCSP responder (url, or the one the certificate names) about cert and gives the
        /// encoded BasicOCSPResponse of a successful answer; null without an issuer or responder,
        /// or when the request fails.
        /// </summary>
        public static byte[] GetOCSP(BcCertificate cert, BcCertificate issuer, string url)
        {
            if (cert == null || issuer == null)
                return null;
            // An explicit url takes precedence; only an empty one falls back to the address the
            // certificate names.
            if (string.IsNullOrEmpty(url))
                url = GetOCSPURL(cert);
            if (string.IsNullOrEmpty(url))
                return null;
            try
            {
                var generator = new OcspReqGenerator();
                // The CertificateID carries SHA-1 hashes of the issuer's name and public key
                // together with the serial number of cert, which is why the issuer is required.
                // The request carries no nonce.
                generator.AddRequest(new CertificateID(CertificateID.HashSha1, issuer, cert.SerialNumber));
                var request = generator.Generate().GetEncoded();
                using (var client = new HttpClient { Timeout = s_Timeout })
                using (var content = new ByteArrayContent(request))
                {
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/ocsp-request");
                    using (var response = client.PostAsync(url, content).GetAwaiter().GetResult())
                    {
                        // An HTTP error status ends as null before the body is read.
                        if (!response.IsSuccessStatusCode)
                            return null;
                        var bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        var resp = new OcspResp(bytes);
                        // A responder can answer with HTTP success but an OCSP error status such
                        // as tryLater; that too gives null.
                        if (resp.Status != OcspRespStatus.Successful)
                            return null;
                        // Only the inner BasicOCSPResponse is returned, without the outer
                        // OCSPResponse wrapper; a response object of another type gives null.
                        return (resp.GetResponseObject() as BasicOcspResp)?.GetEncoded();
                    }
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (OcspException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Asks an RFC 3161 time-stamp server (with HTTP basic authentication when a user name
        /// is given) for a token over the hash, made with hashAlgorithm; returns the encoded
        /// token, or null when the server cannot be reached or refuses.
        /// </summary>
        public static byte[] RequestTimeStampToken(string serverUrl, string userName, string password, OID hashAlgorithm, byte[] hash)
        {
            if (string.IsNullOrEmpty(serverUrl) || hash == null)
                return null;
            // A null algorithm means SHA-256. The hash must have been made with the algorithm
            // named here, because its OID goes into the request as given.
            hashAlgorithm ??= OID.HashAlgorithms.SHA256;
            try
            {
                var generator = new Org.BouncyCastle.Tsp.TimeStampRequestGenerator();
                // Asks the server to put its signing certificate into the token, so the token can
                // be checked without fetching that certificate.
                generator.SetCertReq(true);
                // A random 64-bit nonce, which the server echoes back; Validate below uses it to
                // pair the answer with this request.
                var nonce = new Org.BouncyCastle.Math.BigInteger(64, new SecureRandom());
                var request = generator.Generate(hashAlgorithm.Value, hash, nonce);
                using (var client = new HttpClient { Timeout = s_Timeout })
                using (var content = new ByteArrayContent(request.GetEncoded()))
                {
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/timestamp-query");
                    if (!string.IsNullOrEmpty(userName))
                    {
                        // HTTP basic credentials are "user:password" in UTF-8, then Base64; a null
                        // password is sent as empty.
                        var credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + (password ?? string.Empty)));
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentials);
                    }
                    using (var response = client.PostAsync(serverUrl, content).GetAwaiter().GetResult())
                    {
                        if (!response.IsSuccessStatusCode)
                            return null;
                        var bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        var tsResponse = new Org.BouncyCastle.Tsp.TimeStampResponse(bytes);
                        // Validate throws TspException, caught below, when the response does not
                        // match the request, for instance by carrying another nonce; a response
                        // without a token returns null.
                        tsResponse.Validate(request);
                        return tsResponse.TimeStampToken?.GetEncoded();
                    }
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (Org.BouncyCastle.Tsp.TspException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        /// <summary>A token over the hash of the stream's data (see RequestTimeStampToken).</summary>
        public static byte[] RequestTimeStampToken(string serverUrl, string userName, string password, OID hashAlgorithm, Stream data)
        {
            hashAlgorithm ??= OID.HashAlgorithms.SHA256;
            // The hash is made with the same algorithm that is named in the request, so the two
            // always agree.
            return RequestTimeStampToken(serverUrl, userName, password, hashAlgorithm, hashAlgorithm.ComputeHash(data));
        }
    }
}
