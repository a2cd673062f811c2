/*
 * Loads each image that imagePaths points to. When package.f yields a part for a key's path, the
 * PromptText.l result for the part's stream is appended to workbook.jk, and the key, cast to
 * PageSetup, gets that new position in t. Keys whose path yields no part are left untouched.
 */
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Excel
{
    static class ImageEmbedder
    {
        internal static void EmbedImages(OutputPackage package, Workbook2 workbook, Dictionary<object, string> imagePaths)
        {
            foreach (object current in imagePaths.Keys)
            {
                PackagePart part;
                if ((part = package.f(imagePaths[current])) != null)
                {
                    Stream stream;
                    using (stream = part.b())
                    {
                        workbook.jk.Add(PromptText.l(stream));
                    }
                    ((PageSetup)current).t = workbook.jk.Count - 1;
                }
            }
        }
    }
}
