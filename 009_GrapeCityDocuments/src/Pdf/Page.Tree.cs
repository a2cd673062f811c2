using System.Drawing;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        /// <summary>
        /// The Pages node the page is a kid of (the page tree node or one of its chunks, or the
        /// node's dictionary while the tree is read); null for a page in no tree.
        /// </summary>
        internal IPdfObject ParentNode;

        /// <summary>
        /// Makes the wrapper of a page dictionary read from a file (the page tree's loader); it is
        /// kept by the document, so references to the page (structure tree, destinations) find it.
        /// </summary>
        internal static Page CreateLoaded(EldeRaDocument doc, IPdfDict dict)
        {
            var page = new Page(dict);
            doc?.AddParsedObject(dict, page);
            return page;
        }

        /// <summary>Gets the media box as the page or its page tree holds it; from is the node it is inherited from, null when it is on the page itself.</summary>
        internal RectangleF? GetInheritedMediaBox(out IPdfDict from) => FindInherited(PdfName.Std.MediaBox, (d, k) => d.GetRect(k), out from);

        /// <summary>Gets the crop box as the page or its page tree holds it; from as for <see cref="GetInheritedMediaBox"/>.</summary>
        internal RectangleF? GetInheritedCropBox(out IPdfDict from) => FindInherited(PdfName.Std.CropBox, (d, k) => d.GetRect(k), out from);

        /// <summary>Gets the rotation as the page or its page tree holds it; from as for <see cref="GetInheritedMediaBox"/>.</summary>
        internal int? GetInheritedRotate(out IPdfDict from) => FindInherited(PdfName.Std.Rotate, (d, k) => d.GetInt(k), out from);

        /// <summary>
        /// Looks for an inheritable entry on the page, then up its Parent chain (or the node the
        /// page was put under); from is the node holding it, null when the page holds it itself
        /// or nothing does.
        /// </summary>
        private T? FindInherited<T>(PdfName key, System.Func<IPdfDict, PdfName, T?> read, out IPdfDict from) where T : struct
        {
            from = null;
            IPdfDict dict = m_PdfObject;
            // The depth limit guards against a Parent chain that loops.
            for (int depth = 0; dict != null && depth < 64; depth++)
            {
                var value = read(dict, key);
                if (value != null)
                {
                    from = depth == 0 ? null : dict;
                    return value;
                }
                var parent = dict.Get<IPdfDict>(PdfName.Std.Parent, true);
                if (parent == null && depth == 0)
                    parent = ParentNode?.Resolve() as IPdfDict;
                dict = parent;
            }
            return null;
        }
    }
}
