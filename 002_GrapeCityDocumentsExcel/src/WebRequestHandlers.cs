/*
 * Holds one process-wide web request handler in a static field, beside a shared lock object; the
 * property itself takes no lock.
 */
namespace GrapeCity.Documents.Excel
{
    internal static class WebRequestHandlers
    {
        public static readonly object SyncRoot = new object();

        private static IWebRequestHandler handler;

        public static IWebRequestHandler WebRequestHandler
        {
            get
            {
                return handler;
            }

            set
            {
                handler = value;
            }
        }
    }
}
