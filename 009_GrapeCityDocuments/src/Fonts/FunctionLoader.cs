using System.Collections.Generic;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// The functions of a dictionary entry that holds one function or an array of functions (a
    /// shading's Function: one giving all components, or one a component).
    /// </summary>
    internal sealed class FunctionLoader : List<SoftMaskLoader>
    {
        /// <summary>
        /// Reads the entry; an array is taken only when allowArray is true. Null when the entry is
        /// missing or any of its functions is invalid.
        /// </summary>
        internal static FunctionLoader Read(EldeRaDocument doc, IPdfDict dict, PdfName key, bool allowArray)
        {
            if (dict == null || !dict.Dict.TryGetValue(key, out var entry) || entry == null)
                return null;
            var result = new FunctionLoader();
            if (entry.Resolve() is IPdfArray array)
            {
                if (!allowArray || array.Count() == 0)
                    return null;
                for (int i = 0; i < array.Count(); i++)
                {
                    var function = SoftMaskLoader.Load(array.GetItem(i));
                    if (function == null)
                        return null;
                    result.Add(function);
                }
                return result;
            }
            var single = SoftMaskLoader.Load(entry);
            if (single == null)
                return null;
            result.Add(single);
            return result;
        }
    }
}
