using System.Threading.Tasks;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Fetches web content for the functions that read from an address (IMAGE loads its picture
    /// through it). The workbook holds one (Workbook.WebRequestHandler); with none set, nothing
    /// is fetched.
    /// </summary>
    public interface IWebRequestHandler
    {
        /// <summary>
        /// Sends a GET request to the address and gives its status, whether the connection
        /// failed, and the bytes of the reply.
        /// </summary>
        Task<WebRequestResult> GetAsync(string requestUri);
    }

    /// <summary>
    /// Sends the AI functions' requests (AI.QUERY, AI.TRANSLATE, AI.TEXTSENTIMENT) to a language
    /// model. The workbook holds one (Workbook.AIModelRequestHandler); a reply that is not a
    /// success makes the function give #CONNECT!.
    /// </summary>
    public interface IAIModelRequestHandler
    {
        /// <summary>Sends the request's messages and gives the model's reply.</summary>
        Task<AIModelResponse> SendRequestAsync(AIModelRequest request);
    }
}
