/*
 * Copies numbered customXml parts into the book as raw bytes, starting at index 1 and stopping at
 * the first missing part. Each itemN.xml goes to ExternalLinkData and each itemPropsN.xml goes to
 * ExternalLinkCache, so the two lists fill in step.
 */
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 用户自定义XML
    /// </summary>
    internal static class CustomXmlPartLoader
    {
        internal static void LoadCustomXmlParts(IPackage package, SpreadsheetDocument book)
        {
            var customItemIndex = 1;
            while (true)
            {
                var item = package.GetEntry("customXml/item" + customItemIndex + ".xml");
                if (item == null) break;
                using (Stream s = item.Open())
                {
                    var buffer = new MemoryStream();
                    s.CopyTo(buffer);
                    book.ExternalLinkData.Add(buffer.ToArray());
                }
                item = package.GetEntry("customXml/itemProps" + customItemIndex + ".xml");
                // If itemN.xml exists but itemPropsN.xml does not, itemN's bytes have already been
                // added and no props entry is. ExternalLinkData then ends one entry longer than
                // ExternalLinkCache.
                if (item == null) break;
                using (Stream s = item.Open())
                {
                    var buffer = new MemoryStream();
                    s.CopyTo(buffer);
                    book.ExternalLinkCache.Add(buffer.ToArray());
                }
                customItemIndex += 1;
            }
        }
    }
}
