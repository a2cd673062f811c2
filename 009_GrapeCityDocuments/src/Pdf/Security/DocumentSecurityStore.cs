/*
 * Maintains a PDF Document Security Store dictionary. It holds top-level Certs, OCSPs and CRLs
 * arrays of validation-data streams, plus a VRI dictionary that lists, under a per-signature key,
 * which of those streams belong to that signature. Every public Add method first derives that key
 * from the signature's Contents through getSignatureKeyName. It then passes the bytes to one of
 * the ensure methods, which reuse a stream with identical bytes when the top-level array already
 * has one and record it under the signature's VRI entry only once. AddVerification walks the
 * signer's certificate chain and fetches OCSP responses and CRLs as its VerificationParams direct.
 * Load replaces the initially empty dictionary when a parsed document already has one.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace GrapeCity.Documents.Pdf.Security
{
    using GrapeCity.Documents.Pdf.Spec;
    using GrapeCity.Documents.Pdf.Wrappers;
    using GrapeCity.Documents.Pdf.Wrappers.Implementation;
    using GrapeCity.Documents.Fonts;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Ocsp;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Ocsp;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.Tsp;
    using Org.BouncyCastle.X509;
    using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

    /// <summary>
    /// Provides access to a document security store dictionary which contains verification information
    /// (such as digital signatures and their certification paths) used to validate signatures outside of their associated PDF documents.
    /// </summary>
    public partial class DocumentSecurityStore : PdfDictWrapper
    {
        /// <summary>
        /// Catalog of the owning document; Doc is reached through it.
        /// </summary>
        readonly DocumentCatalog _Doc;

        /// <summary>
        /// Starts with a fresh empty dictionary; Load swaps in the parsed one when the document
        /// already contains a DSS.
        /// </summary>
        internal DocumentSecurityStore(DocumentCatalog catalog) : base(new PdfDict())
        {
            _Doc = catalog;
        }

        /// <summary>
        /// Adopts the parsed dictionary as this wrapper's object, marks the wrapper initialized and
        /// registers the dictionary with this wrapper in the document's parsed-object table.
        /// </summary>
        internal void Load(PdfCrossRefParser parser, IPdfDict dict)
        {
            EldeRaDocument.ParserLog?.BeginParseValue(GetType(), dict);

            m_PdfObject = dict;
            IsInitialized = true;

            Doc.AddParsedObject(dict, this);

            EldeRaDocument.ParserLog?.EndOperation();
        }

        /// <summary>
        /// The DSS is not merged between documents: both merge hooks throw
        /// InvalidOperationException.
        /// </summary>
        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            throw new InvalidOperationException();
        }

        private protected override void MergeInto(PdfWrapperBase w, MergeDocumentsData data)
        {
            throw new InvalidOperationException();
        }

        internal void Initialize()
        {

        }

        /// <summary>
        /// Appends v to the top-level array under arrayKey, first creating and storing an empty
        /// array when the key is absent; no duplicate check is made here, so callers must check
        /// first.
        /// </summary>
        private void arrayAdd(PdfName arrayKey, IPdfObject v)
        {
            if (!m_PdfObject.TryGet(arrayKey, out IPdfArray arr))
            {
                arr = new PdfArray();
                m_PdfObject.Set(arrayKey, arr);
            }

            arr.Add(v);
        }

        /// <summary>
        /// Appends v to the array at VRI/vrKey/vrSubkey, creating each missing level on the way;
        /// e.g. a first call with key K and subkey OCSP on an empty store yields VRI &lt;&lt; K
        /// &lt;&lt; OCSP [v] &gt;&gt; &gt;&gt;.
        /// </summary>
        private void addVriArrayItem(PdfName vrKey,
            PdfName vrSubkey, IPdfObject v)
        {
            if (!m_PdfObject.TryGet(PdfName.Std.VRI,
                out IPdfDict vriDict))
            {
                vriDict = new PdfDict();
                m_PdfObject.Set(PdfName.Std.VRI, vriDict);
            }

            if (!vriDict.TryGet(vrKey, out IPdfDict vrDict))
            {
                vrDict = new PdfDict();
                vriDict.Set(vrKey, vrDict);
            }

            if (!vrDict.TryGet(vrSubkey, out IPdfArray arr))
            {
                arr = new PdfArray();
                vrDict.Set(vrSubkey, arr);
            }

            arr.Add(v);
        }

        /// <summary>
        /// Linear search for a stream entry whose data equals a byte for byte; entries that are not
        /// streams are skipped, and null is returned when nothing matches or the array is empty.
        /// </summary>
        PdfStreamObjectBase findByteArrayInArray(IPdfArray arr, byte[] a)
        {
            for (var i = 0; i < arr.Count(); i++)
            {
                if (arr.TryGet(i, out PdfStreamObjectBase stream, false))
                {
                    if (BitFlags.AreEqual(stream.GetData(), a))
                        return stream;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns whether a is already listed under VRI/vrKey/vrSubkey, and separately reports
        /// through found any matching stream in the top-level arrayKey array so the caller can
        /// reuse it. When the top-level array is missing it returns false with found null, without
        /// looking at VRI.
        /// </summary>
        bool findVrArrayItem(PdfName vrKey,
                                          PdfName vrSubkey, PdfName arrayKey, byte[] a,
            out IPdfObject found)
        {
            found = null;
            // Dss.Certs, Dss.OCSPs, Dss.CRLs, Dss.VRI
            if (!m_PdfObject.TryGet(arrayKey, out IPdfArray arr))
                return false;

            found = findByteArrayInArray(arr, a);

            if (!m_PdfObject.TryGet(PdfName.Std.VRI, out IPdfDict dict))
                return false;

            if (!dict.TryGet(vrKey, out IPdfDict dict2))
                return false;

            // arr is reused here for the per-signature array; the top-level match is already kept
            // in found.
            if (!dict2.TryGet(vrSubkey, out arr))
                return false;

            return findByteArrayInArray(arr, a) != null;
        }

        /// <summary>
        /// Adds CRL bytes for a signature key. It does nothing when the VRI entry already lists
        /// identical data; otherwise it adds a new stream to CRLs only if no identical one exists
        /// there, and then lists that stream, new or reused, under VRI/key/CRL.
        /// </summary>
        void ensureDssArray(PdfName key, byte[] data)
        {
            IPdfObject v;
            if (findVrArrayItem(key,
                PdfName.Std.CRL, PdfName.Std.CRLs, data, out v))
                return;

            if (v == null)
            {
                v = new ValidationDataObject(new PdfDict(), data);
                arrayAdd(PdfName.Std.CRLs, v);
            }

            addVriArrayItem(key, PdfName.Std.CRL, v);
        }

        /// <summary>
        /// Same steps as ensureDssArray, but for OCSP responses, using the OCSPs array and the OCSP
        /// subkey.
        /// </summary>
        void ensureDssOCSP(PdfName key, byte[] data)
        {
            IPdfObject stream;
            if (findVrArrayItem(key,
                PdfName.Std.OCSP, PdfName.Std.OCSPs, data, out stream))
                return;

            if (stream == null)
            {
                stream = new ValidationDataObject(new PdfDict(), data);
                arrayAdd(PdfName.Std.OCSPs, stream);
            }

            addVriArrayItem(key, PdfName.Std.OCSP, stream);
        }

        /// <summary>
        /// Same steps for certificates, using the Certs array and the Cert subkey.
        /// </summary>
        void ensureDssCert(PdfName key, byte[] data)
        {
            IPdfObject stream;
            if (findVrArrayItem(key,
                PdfName.Std.Cert, PdfName.Std.Certs, data, out stream))
                return;

            if (stream == null)
            {
                stream = new ValidationDataObject(new PdfDict(), data);
                arrayAdd(PdfName.Std.Certs, stream);
            }

            addVriArrayItem(key, PdfName.Std.Cert, stream);
        }

        /// <summary>
        /// Builds the VRI key for a signature: the SHA-1 digest of its Contents bytes, written as
        /// hexadecimal text with two characters per byte, so a 20-byte digest becomes a
        /// 40-character name. Throws when the signature has no Contents.
        /// </summary>
        private PdfName getSignatureKeyName(Signature signature)
        {
            if (signature.Contents == null)
                throw new Exception("Signature has no value.");

            var bytes = signature.Contents.ToArray();

            if (signature.SubFilter == "ETSI.RFC3161") // If this is a timestamp, hash just the TimeStampToken: according to PDF_32000-2_2020.pdf
            {
                // Only the first ASN.1 object is read and re-encoded, so any bytes after that
                // object in Contents are left out of the digest.
                var strm = new Asn1InputStream(new MemoryStream(bytes));
                var obj = strm.ReadObject();
                bytes = obj.GetEncoded();
            }


            var hash = SecurityUtils.ComputeDigest(DigestUtilities.GetDigest("SHA1"), bytes);
            var hashString = new byte[hash.Length * 2];

            // Each byte gives its high nibble first, then its low nibble; e.g. 0x3A yields
            // HexDigits[3] followed by HexDigits[10].
            for (int i = 0, j = 0; i < hash.Length; ++i)
            {
                var v = hash[i];

                hashString[j++] = BitFlags.HexDigits[(v >> 4) & 0xF];
                hashString[j++] = BitFlags.HexDigits[v & 0xF];
            }

            return new PdfName(hashString);
        }

        /// <summary>
        /// Wraps the given bytes as the response bytes of an OCSPResponse with status successful
        /// and response type id-pkix-ocsp-basic, and returns its encoding. Every OCSP response
        /// added through this class is stored in this wrapped form.
        /// </summary>
        private static byte[] toOcspResponse(byte[] a)
        {
            var d = new DerOctetString(a);
            var s = new OcspResponseStatus(OcspResponseStatus.Successful);
            var r = new ResponseBytes(OcspObjectIdentifiers.PkixOcspBasic,
                d);
            var res = new OcspResponse(s, r);
            var o = new OcspResp(res);
            return o.GetEncoded();
        }
        #region internal

        /// <summary>
        /// Removes every entry of the DSS dictionary, including the Certs, OCSPs, CRLs and VRI
        /// entries.
        /// </summary>
        internal void Clear()
        {
            m_PdfObject.Clear();
        }

        /// <summary>
        /// Options for AddVerification: which certificates of the chain to process, which
        /// revocation data to fetch and whether to store the certificates themselves.
        /// </summary>
        public class VerificationParams
        {
            CertificatesSet _CertificatesSet;
            VerificationInfoType _InfoType;
            bool _IncludeCerts;
            IList<X509Certificate2> _Certificates;

            /// <summary>
            /// A single shared instance used when AddVerification receives null, so changing its
            /// properties changes the defaults for all later such calls.
            /// </summary>
            internal static readonly VerificationParams DefaultParams;

            static VerificationParams()
            {
                DefaultParams = new VerificationParams();
            }

            /// <summary>
            /// Defaults: store certificates, request OCSP with a CRL fallback, and walk the whole
            /// signing chain.
            /// </summary>
            public VerificationParams()
            {
                IncludeCerts = true;
                InfoType = VerificationInfoType.OCSP_OPTIONAL_CRL;
                CertificatesSet = CertificatesSet.WholeSigningChain;
            }

            public CertificatesSet CertificatesSet
            {
                get { return _CertificatesSet; }
                set { _CertificatesSet = value; }
            }

            public VerificationInfoType InfoType
            {
                get { return _InfoType; }
                set { _InfoType = value; }
            }

            /// <summary>
            /// Specifies whether non-document certificates should be included in the document.
            /// </summary>
            public bool IncludeCerts
            {
                get { return _IncludeCerts; }
                set { _IncludeCerts = value; }
            }

            /// <summary>
            /// Optional certificates to include additionally to the document's certificates.
            /// If a certificate is present in this list and needed for validation for the current signature it will be included in the document.
            /// </summary>
            public IList<X509Certificate2> Certificates
            {
                get { return _Certificates; }
                set { _Certificates = value; }
            }
        }

        #endregion

        #region DssCDict(+ IIDictWrapper + IPdfWrapper)
        /// <summary>
        /// Adds CRL to the document's DSS dictionary
        /// </summary>
        public void AddVerificationCRL(Signature signature, byte[] crl)
        {
            var key = getSignatureKeyName(signature);
            ensureDssArray(key, crl);
        }

        /// <summary>
        /// Downloads CRL from the URI and adds it to the document's DSS dictionary
        /// </summary>
        public byte[] AddVerificationCRL(Signature signature, string crlUri)
        {
            var key = getSignatureKeyName(signature);
            // new Uri throws on a malformed string; when the download yields null, nothing is
            // added and null is returned.
            var crl = SecurityUtils.GetCRL(new Uri(crlUri));
            if (crl != null)
            {
                ensureDssArray(key, crl);
            }
            return crl;
        }

        /// <summary>
        /// Tries to obtain CRL URL from the certificate's 
        /// cRLDistributionPoints extension and downloads the CRL, if URL is present.
        /// </summary>
        public byte[] AddVerificationCRL(Signature signature, X509Certificate2 cert)
        {
            var key = getSignatureKeyName(signature);
            var crlUri = SecurityUtils.GetCRLURL(cert);
            // Returns null without touching the store when the certificate has no CRL URL.
            if (string.IsNullOrEmpty(crlUri))
                return null;

            var crl = SecurityUtils.GetCRL(new Uri(crlUri));
            if (crl != null)
            {
                ensureDssArray(key, crl);
            }
            return crl;
        }

        /// <summary>
        /// Adds OCSP response to the document's DSS dictionary.
        /// </summary>
        public void AddVerificationOCSP(Signature signature, byte[] ocsp)
        {
            var key = getSignatureKeyName(signature);
            // The given bytes are wrapped by toOcspResponse before they are stored, so the
            // caller's array is not stored as is.
            var a = toOcspResponse(ocsp);
            ensureDssOCSP(key, a);
        }

        /// <summary>
        /// Takes the given certificate and its parent certificate, makes 
        /// an Ocsp request to the given url and adds the response to the document's DSS dictionary.
        /// Returns the Ocsp, if it was generated successfully, otherwise returns <c>null</c>.
        /// </summary>
        public byte[] AddVerificationOCSP(Signature signature,
                                                X509Certificate2 certificate,
                                                X509Certificate2 parentCertificate,
                                                string url)
        {
            var key = getSignatureKeyName(signature);
            var ocsp = SecurityUtils.GetOCSP(certificate,
                parentCertificate, url);
            if (ocsp != null)
            {
                var a = toOcspResponse(ocsp);
                ensureDssOCSP(key, a);
            }
            // Returns the raw OCSP bytes from SecurityUtils rather than the wrapped form that was
            // stored, or null when no response was obtained.
            return ocsp;
        }

        /// <summary>
        /// Places the given certificate into the DSS dictionary.
        /// </summary>
        public void AddVerificationCert(Signature signature, byte[] cert)
        {
            var key = getSignatureKeyName(signature);
            ensureDssCert(key, cert);
        }

        /// <summary>
        /// Converts the given certificate to a byte[] array
        /// and places it into the DSS dictionary.
        /// </summary>
        public byte[] AddVerificationCert(Signature signature, X509Certificate2 cert)
        {
            var key = getSignatureKeyName(signature);
            // The certificate is converted to a BouncyCastle certificate to obtain its encoded
            // bytes, which are both stored and returned.
            var cert2 = DotNetUtilities.FromX509Certificate(cert);
            var certBytes = cert2.GetEncoded();
            ensureDssCert(key, certBytes);
            return certBytes;
        }

        /// <summary>
        /// Gathers all needed CRLs and OCSPs (according to the parameter values) from
        /// the Internet and places them into the document's DSS dictionary.
        /// </summary>
        /// <param name="signature">The signature</param>
        /// <param name="prms">Optional parameters.</param>
        /// <returns><c>true</c> on success.</returns>
        public bool AddVerification(Signature signature,
                                              VerificationParams prms = null)
        {
            // The key is computed first, so a signature without Contents throws before any other
            // check.
            var key = getSignatureKeyName(signature);
            var form = (SignatureParser)signature.CreateParser();
            // Returns false when the signature yields no parser.
            if (form == null)
                return false;

            if (prms == null)
                prms = VerificationParams.DefaultParams;

            // Candidate issuers are the certificates embedded in the signature other than the
            // signer's, plus caller-supplied ones that are not already present by Equals.
            var certs = new List<X509Certificate>();
            certs.AddRange(form.NonDocumentCertificates);

            if (prms.Certificates != null)
            {
                foreach (var cert2 in prms.Certificates)
                {
                    var cert = DotNetUtilities.FromX509Certificate(cert2);
                    if (certs.FirstOrDefault(n => n.Equals(cert)) == null)
                    {
                        certs.Add(cert);
                    }
                }
            }

            var flag = false;
            X509Certificate parent;
            // Walks from the signing certificate up the chain. parent is the issuer found among
            // certs, and the loop ends when no issuer is found; with
            // CertificatesSet.DocumentCertificate only the first iteration runs.
            for (var cert = form.DocumentCertificate;
                 cert != null;
                 cert = parent)
            {
                var ic = SecurityUtils.GetIssuer(cert, certs);
                byte[] ocsp = null;

                parent = ic;

                // OCSP is requested for the OCSP, OCSP_AND_CRL and OCSP_OPTIONAL_CRL types, using
                // the issuer found above as parent.
                if (prms.InfoType == VerificationInfoType.OCSP ||
                    prms.InfoType == VerificationInfoType.OCSP_AND_CRL ||
                    prms.InfoType == VerificationInfoType.OCSP_OPTIONAL_CRL)
                {
                    ocsp = SecurityUtils.GetOCSP(cert, parent, null);

                    if (ocsp != null)
                    {
                        var a = toOcspResponse(ocsp);
                        ensureDssOCSP(key, a);
                    }
                }

                byte[] crl = null;
                // A CRL is fetched for CRL and OCSP_AND_CRL, and for OCSP_OPTIONAL_CRL only when
                // no OCSP response was obtained. For example, with the default params and a failed
                // OCSP request, the CRL from the certificate's distribution point is tried
                // instead.
                if (prms.InfoType == VerificationInfoType.CRL ||
                    prms.InfoType == VerificationInfoType.OCSP_AND_CRL ||
                    (prms.InfoType == VerificationInfoType.OCSP_OPTIONAL_CRL &&
                     ocsp == null))
                {
                    var crlUrl = SecurityUtils.GetCRLURL(cert);
                    if (!string.IsNullOrEmpty(crlUrl))
                    {
                        crl = SecurityUtils.GetCRL(new Uri(crlUrl));
                        if (crl != null)
                        {
                            ensureDssArray(key, crl);
                        }
                    }
                }

                // A certificate is stored only when some revocation data for it was obtained, and
                // only then does flag become true. The method therefore returns true when at least
                // one certificate in the walked chain received OCSP or CRL data.
                if (ocsp != null || crl != null)
                {
                    if (prms.IncludeCerts)
                    {
                        ensureDssCert(key, cert.GetEncoded());
                    }

                    flag = true;
                }

                if (prms.CertificatesSet == CertificatesSet.DocumentCertificate)
                    break;
            }

            return flag;
        }

        /// <summary>
        /// Gets the PdfDocument object that owns this document.
        /// </summary>
        public EldeRaDocument Doc => _Doc.Doc;
        #endregion
    }
}
