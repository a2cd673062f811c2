using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using System.IO;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Provides timestamping service using timestamp server based on RFC 3161 Standard.<para/>
    /// Password protected server and user is also supported. Various hashing algorithms are available to create signatures.
    /// </summary>
    public class TimeStamp : ITimeStampGenerator
    {
        /// <summary>
        /// Only one of _hashAlgorithm and _hashMethod is set by each constructor.
        /// </summary>
        private string _serverUrl;
        private string _userName;
        private string _password;
        private OID _hashAlgorithm;
        private HashDelegate _hashMethod;

        internal static readonly OID DefaultHashAlgorithm = OID.HashAlgorithms.SHA256;

        /// <summary>
        /// Initializes a new instance of the <see cref="GrapeCity.Documents.Pdf.TimeStamp"/> class.
        /// </summary>
        /// <param name="serverUrl">The server url(<see cref="ServerUrl"/>).</param>
        public TimeStamp(string serverUrl)
            : this(serverUrl, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrapeCity.Documents.Pdf.TimeStamp"/> class.
        /// </summary>
        /// <param name="serverUrl">The server url(<see cref="ServerUrl"/>).</param>
        /// <param name="userName">The user name(<see cref="UserName"/>).</param>
        /// <param name="password">The password(<see cref="Password"/>).</param>
        /// <param name="hashAlgorithm">The hash algorithm(<see cref="HashAlgorithm"/>).</param>
        public TimeStamp(string serverUrl, string userName, string password, OID hashAlgorithm = null)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
            // A null hash algorithm falls back to SHA-256.
            _hashAlgorithm = hashAlgorithm ?? DefaultHashAlgorithm;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrapeCity.Documents.Pdf.TimeStamp"/> class.
        /// </summary>
        /// <param name="serverUrl">The server url(<see cref="ServerUrl"/>).</param>
        /// <param name="userName">The user name(<see cref="UserName"/>).</param>
        /// <param name="password">The password(<see cref="Password"/>).</param>
        /// <param name="hashMethod">The user custom hash method(<see cref="HashMethod"/>).</param>
        public TimeStamp(string serverUrl, string userName, string password, HashDelegate hashMethod)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
            // This constructor leaves HashAlgorithm null, so the custom hash method decides the
            // algorithm.
            _hashMethod = hashMethod;
        }

        /// <summary>
        /// Hash methods to use for creating timestamp signatures. 
        /// </summary>
        /// <remarks>Default value is <see cref="OID.HashAlgorithms.SHA256"/>.</remarks>
        public OID HashAlgorithm { get => _hashAlgorithm; set => _hashAlgorithm = value; }

        /// <summary>
        /// Represents the method that will handle the HashMethod event.
        /// </summary>
        /// <param name="dataToHash">The data to compute hash from.</param>
        /// <param name="streamToHash">The stream used to compute hash from.</param>
        /// <param name="hash">Specifies returned hash value for given hashAlgorithmOid hash algorithm.</param>
        /// <param name="hashAlgorithmOid">The hash algorithm to use.</param>
        public delegate void HashDelegate(byte[] dataToHash, Stream streamToHash, out byte[] hash, out OID hashAlgorithmOid);

        /// <summary>
        /// Gets or sets the custom hashing method.
        /// </summary>
        /// <remarks>Default hash method is null.</remarks>
        public HashDelegate HashMethod { get => _hashMethod; set => _hashMethod = value; }

        /// <summary>
        /// Gets or sets the url of Timestamp Server(TSA server) to use for Timestamping service.
        /// </summary>
        /// <remarks>Default value is null.</remarks>
        public string ServerUrl { get => _serverUrl; set => _serverUrl = value; }

        /// <summary>
        /// Gets or sets the user name of Timestamp Server.
        /// </summary>
        /// <remarks>Default value is null(i.e. if <see cref="ServerUrl"/> is password unprotected).</remarks>
        public string UserName { get => _userName; set => _userName = value; }

        /// <summary>
        /// Gets or sets the password of Timestamp Server.
        /// </summary>
        /// <remarks>Default value is null(i.e. if <see cref="ServerUrl"/> is password unprotected).</remarks>
        public string Password { get => _password; set => _password = value; }
        
        /// <summary>
        /// Explicit interface members, used only by the signing code. Both overloads pass this
        /// whole object, including the server, credentials and hashing settings, to SecurityUtils.
        /// </summary>
        byte[] ITimeStampGenerator.GetTimeStampToken(byte[] hashOfSignature)
        {
            return SecurityUtils.RequestTimeStampToken(_serverUrl, _userName, _password, _hashAlgorithm, hashOfSignature);
        }

        byte[] ITimeStampGenerator.GetTimeStampToken(Stream streamOfSignatureContent)
        {
            // A custom hash method hashes the content and names its algorithm; otherwise the
            // content is hashed with HashAlgorithm.
            if (_hashMethod != null)
            {
                _hashMethod(null, streamOfSignatureContent, out var hash, out var oid);
                return SecurityUtils.RequestTimeStampToken(_serverUrl, _userName, _password, oid, hash);
            }
            return SecurityUtils.RequestTimeStampToken(_serverUrl, _userName, _password, _hashAlgorithm, streamOfSignatureContent);
        }
    }
}
