using System;
using System.Collections.Generic;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Renderer
{
    /// <summary>What transparency a content stream uses, as far as the renderer has to set up for it.</summary>
    [Flags]
    internal enum TransparencyFeatures
    {
        /// <summary>No transparency the renderer prepares for.</summary>
        None = 0,
        /// <summary>A gs operator of the content sets a blend mode other than Normal (or Compatible).</summary>
        ContentStreamUsesBlendMode = 1,
        /// <summary>A gs operator of the content sets a soft mask.</summary>
        ContentStreamUsesSoftMask = 2,
    }

    /// <summary>
    /// Scans a content stream before it is drawn for the graphics state parameters (gs) that need
    /// the page to be drawn into a transparency group: blend modes and soft masks.
    /// </summary>
    internal static class TransparencyResolver
    {
        private static readonly PdfName s_SMask = PdfName.GetOrCreate("SMask");

        /// <summary>
        /// Reads the operators of the content (it is left at its end: the caller resets it) and
        /// tells the features its gs operators use. With <see cref="RenderOptions.Throw"/> a
        /// content that cannot be read throws; otherwise what was read so far counts.
        /// </summary>
        internal static TransparencyFeatures Analyze(ContentSource content, PageResources resources, RenderOptions options)
        {
            var result = TransparencyFeatures.None;
            if (content == null || resources == null)
                return result;
            var operands = new List<IPdfObject>();
            var seen = new HashSet<PdfName>();
            try
            {
                while (content.ReadOperator(operands, out var op))
                {
                    if (op != "gs" || operands.Count == 0 || !(operands[operands.Count - 1] is PdfName name) || !seen.Add(name))
                        continue;
                    var gs = resources.GetExtGState(name);
                    if (gs == null)
                        continue;
                    if (gs.BlendMode.HasValue && gs.BlendMode.Value != PdfBlendMode.Normal)
                        result |= TransparencyFeatures.ContentStreamUsesBlendMode;
                    var smask = ((IPdfDict)gs).Get<IPdfObject>(s_SMask, true);
                    if (smask is IPdfDict)
                        result |= TransparencyFeatures.ContentStreamUsesSoftMask;
                }
            }
            catch (Exception) when ((options & RenderOptions.Throw) == 0)
            {
                // A content that cannot be read to its end is drawn as far as it goes.
            }
            return result;
        }
    }
}
