/*
 * Holds the outcome of a web request as plain settable properties: the status code, whether the
 * connection failed, and the response bytes.
 */
namespace GrapeCity.Documents.Excel
{
    public class WebRequestResult
    {
        private int statusCode;
        private bool isConnectionFailed;
        private byte[] responseContent;

        public int StatusCode { get => statusCode; set => statusCode = value; }

        public bool IsConnectionFailed { get => isConnectionFailed; set => isConnectionFailed = value; }

        public byte[] ResponseContent { get => responseContent; set => responseContent = value; }
    }
}
