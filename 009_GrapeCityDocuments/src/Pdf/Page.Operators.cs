using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Operators;

namespace GrapeCity.Documents.Pdf
{
    // The page's content as operators (Operators.OperatorListBuilder), and what is edited through
    // them.
    public partial class Page
    {
        /// <summary>
        /// Reads the operators of the page in the space of the page drawn at the given resolution
        /// (y down from the top left); layers hidden in the view state are marked as such.
        /// </summary>
        internal OperatorList GetOperators(ViewState viewState, float dpiX, float dpiY, bool ignoreErrors)
        {
            using (var stream = GetStream())
            {
                if (stream == null)
                    return new OperatorList();
                return OperatorListBuilder.Build(m_Doc, stream, InternalResources, GetUserToDeviceMatrix(dpiX, dpiY, false), viewState,
                    ignoreErrors ? RenderOptions.Ignore : RenderOptions.Throw);
            }
        }

        /// <summary>
        /// Removes from the page's content what the given layers mark (their BDC /OC ... EMC
        /// sections, nested marked content included); the content is rewritten only when
        /// something was removed.
        /// </summary>
        internal void RemoveLayersContent(OptionalContentGroup[] layers)
        {
            var removed = new HashSet<OptionalContentIdentifier>(layers);
            var operators = OperatorListBuilder.Build(this);
            var kept = new OperatorList();
            // Depth of marked content inside a removed section; 0 when outside any.
            int removedDepth = 0;
            foreach (var op in operators)
            {
                if (removedDepth > 0)
                {
                    if (op is BeginMarkedContent || op is BeginMarkedContentWithParams)
                        removedDepth++;
                    else if (op is EndMarkedContent)
                        removedDepth--;
                    continue;
                }
                if (op is BeginLayer layer && layer.Layer != null && removed.Contains(layer.Layer))
                {
                    removedDepth = 1;
                    continue;
                }
                kept.Add(op);
            }
            if (kept.Count == operators.Count)
                return;
            var ms = new MemoryStream();
            var writer = new ContentWriter(m_Doc, ms, null, false);
            foreach (var op in kept)
                op.StoreOp(writer);
            ContentStreams.Clear();
            ContentStreams.Add().SetContent(ms, false);
        }
    }
}
