/*
 * Copies the text of the optional xl/connections.xml part into book.ConnectionsXml through
 * XmlEscaping.ReadAllText. When the part is absent, the property is left unchanged.
 */
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 外部连接描述
    /// </summary>
    internal static class ConnectionsPartLoader
    {
        internal static void LoadConnections(IPackage package, SpreadsheetDocument book)
        {
            IPackageEntry item = package.GetEntry("xl/connections.xml");
            if (item != null)
            {
                using (Stream s = item.Open())
                {
                    book.ConnectionsXml = XmlEscaping.ReadAllText(s);
                }

            }
        }
    }
}
