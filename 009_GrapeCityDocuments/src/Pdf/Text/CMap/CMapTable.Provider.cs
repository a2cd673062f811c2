/*
 * Fills a CMap table from the stream of the document-wide CMapProvider. The table stays as passed
 * when there is no provider, no name or no stream.
 */
using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Text.CMap
{
    public partial class CMapTable
    {
        static partial void LoadProvided(PdfName name, ref CMapTable table)
        {
            var provider = EldeRaDocument.CMapProvider;
            if (provider == null || name == null)
                return;
            // The using block disposes the stream even when Load throws.
            using (Stream stream = provider.GetCMap(name.Value))
            {
                if (stream != null)
                    table = Load(stream);
            }
        }
    }
}
