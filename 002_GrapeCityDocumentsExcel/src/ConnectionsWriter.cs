/*
 * Copies the document's stored connections XML text unchanged into xl/connections.xml, and writes
 * nothing when that text is null.
 */
namespace GrapeCity.Documents.Excel;

using System.IO;
using System.Text;

internal static class ConnectionsWriter
{
    internal static void WriteConnections(IPackage package, SpreadsheetDocument document)
    {
        if (document.ConnectionsXml == null)
        {
            return;
        }
        using System.IO.Stream stream = package.OpenEntry("xl/connections.xml").Open();
        // The writer is never disposed and leaves the stream open, so the Flush below is what
        // moves its buffered text into the entry before the stream closes.
        StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, leaveOpen: true);
        streamWriter.Write(document.ConnectionsXml);
        streamWriter.Flush();
    }
}
