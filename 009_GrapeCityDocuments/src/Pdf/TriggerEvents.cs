/*
 * Reads and writes the actions in a host PDF dictionary's AA subdictionary: the indexer gets or
 * sets one action by key, and VisitActions passes every stored action to a callback along with a
 * setter that can replace it, stopping as soon as the callback returns false.
 */
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Fonts;
using System;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Represents the field types of additional-actions objects.
    /// </summary>
    public abstract class TriggerEvents
    {
        internal PdfDictWrapper Host;

        internal TriggerEvents(PdfDictWrapper aawrapper)
        {
            Host = aawrapper;
        }

        internal static bool VisitActions(PdfDictWrapper aa, Func<ActionBase, Action<ActionBase>, bool> f)
        {
            // A host without an AA dictionary has nothing to visit, so the walk counts as
            // completed.
            if (!aa.TryGet<IPdfDict>(PdfName.Std.AA, out var d))
                return true;

            foreach (var k in d.Dict.Keys)
            {
                var a = d.TryGet(k, null, (doc, dict) => ActionBase.FromPdfDict(doc, dict));
                // The setter lambda captures the current key, so a replacement is written back
                // under that same entry.
                if (!f(a, (action) => d.Set(k, action)))
                    return false;
            }

            return true;
        }
        protected ActionBase this[PdfName key]
        {
            get
            {
                if (!Host.TryGet<IPdfDict>(PdfName.Std.AA, out var d))
                    return null;
                return d.TryGet(key, null, (doc, dict) => ActionBase.FromPdfDict(doc, dict));
            }
            set
            {
                // The AA dictionary is created only on the first write, so reads return null until
                // then.
                if (!Host.TryGet<IPdfDict>(PdfName.Std.AA, out var d))
                {
                    d = new PdfDict();
                    Host.Set(PdfName.Std.AA, d);
                }
                d.Set(key, value);
            }
        }
    }
}
