using System;
using System.Collections.Generic;
using System.Numerics;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using PdfFont = GrapeCity.Documents.Pdf.Text.Font;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The resources a content stream uses, by the names it uses them under, and how many of
    /// the names it uses its resources do not hold.
    /// </summary>
    internal sealed class ScanResult
    {
        /// <summary>The fonts (Tf).</summary>
        internal readonly Dictionary<PdfName, PdfFont> Fonts = new Dictionary<PdfName, PdfFont>();
        /// <summary>The XObjects, forms and images (Do).</summary>
        internal readonly Dictionary<PdfName, PdfWrapperBase> XObjects = new Dictionary<PdfName, PdfWrapperBase>();
        /// <summary>The graphics state parameters (gs).</summary>
        internal readonly Dictionary<PdfName, ColorValue> ExtGStates = new Dictionary<PdfName, ColorValue>();
        /// <summary>The patterns (scn and SCN with a pattern name).</summary>
        internal readonly Dictionary<PdfName, ExtGStateResource> Patterns = new Dictionary<PdfName, ExtGStateResource>();
        /// <summary>The shadings (sh).</summary>
        internal readonly Dictionary<PdfName, PdfShading> Shadings = new Dictionary<PdfName, PdfShading>();
        /// <summary>The colour spaces (CS, cs).</summary>
        internal readonly Dictionary<PdfName, ColorSpace2> ColorSpaces = new Dictionary<PdfName, ColorSpace2>();
        /// <summary>The property lists of marked content (BDC).</summary>
        internal readonly Dictionary<PdfName, PdfDictWrapper> Properties = new Dictionary<PdfName, PdfDictWrapper>();

        /// <summary>How many names the content uses that its resources do not hold.</summary>
        internal int MissingCount;

        /// <summary>Returns true when every name the content uses was found in its resources.</summary>
        internal bool AllFound() => MissingCount == 0;

        /// <summary>
        /// Makes resources for the copy of the content in the merge target: those the content
        /// uses, each cloned for the target under the name the content uses.
        /// </summary>
        internal PageResources Build(MergeDocumentsData data)
        {
            var result = new PageResources(new PdfDictObject());
            foreach (var kv in Fonts)
                result.Fonts.Add(data.CloneObject(kv.Value), kv.Key);
            foreach (var kv in XObjects)
                result.XObjects.Add(data.CloneObject(kv.Value), kv.Key);
            foreach (var kv in ExtGStates)
                result.ExtGStates.Add(data.CloneObject(kv.Value), kv.Key);
            foreach (var kv in Patterns)
                result.Patterns.Add(data.CloneObject(kv.Value), kv.Key);
            foreach (var kv in Shadings)
                result.Shadings.Add(data.CloneObject(kv.Value), kv.Key);
            foreach (var kv in ColorSpaces)
                result.ColorSpaces.Add(data.CloneObject(kv.Value), kv.Key);
            foreach (var kv in Properties)
                result.Properties.Add(data.CloneObject(kv.Value), kv.Key);
            return result;
        }
    }

    /// <summary>
    /// Runs a content stream (in text-and-state mode, painting nothing) to find the resources
    /// its operators use: fonts, XObjects, graphics states, patterns, shadings, colour spaces and
    /// property lists. Forms are not entered; their own resources are scanned with their content.
    /// </summary>
    internal sealed class ResourceScanner : ContentProcessor
    {
        private readonly ScanResult m_Result;

        public ResourceScanner(ContentSource content, PageResources resources, ScanResult result)
            : base(content, Matrix3x2.Identity, resources, RenderOptions.b, (Layers.ViewState)null)
        {
            m_Result = result;
        }

        /// <summary>Scans the whole content (the same as <see cref="ContentProcessor.Process"/>).</summary>
        public void Parse() => Process();

        private void Found<T>(Dictionary<PdfName, T> map, PdfName name, T value) where T : class
        {
            if (name == null || map.ContainsKey(name))
                return;
            if (value == null)
                m_Result.MissingCount++;
            else
                map.Add(name, value);
        }

        protected override void OperatorDone(string op, List<IPdfObject> operands)
        {
            var name = operands.Count > 0 ? operands[operands.Count - 1] as PdfName : null;
            var res = Resources;
            if (res == null)
            {
                if (name != null && (op == "Tf" || op == "Do" || op == "gs" || op == "sh"))
                    m_Result.MissingCount++;
                return;
            }
            switch (op)
            {
                case "Tf":
                    {
                        var fontName = operands.Count > 1 ? operands[operands.Count - 2] as PdfName : null;
                        Found(m_Result.Fonts, fontName, fontName == null ? null : res.GetFont(fontName));
                    }
                    break;
                case "Do": Found(m_Result.XObjects, name, name == null ? null : res.GetXObject(name)); break;
                case "gs": Found(m_Result.ExtGStates, name, name == null ? null : res.GetExtGState(name)); break;
                case "sh": Found(m_Result.Shadings, name, name == null ? null : res.GetShading(name)); break;
                case "CS":
                case "cs":
                    // The device spaces and Pattern are names of their own, not resources.
                    if (name != null && res.GetColorSpace(name) is ColorSpace2 space)
                        Found(m_Result.ColorSpaces, name, space);
                    break;
                case "SCN":
                case "scn":
                    if (name != null)
                        Found(m_Result.Patterns, name, res.GetPattern(name));
                    break;
                case "BDC":
                    if (name != null)
                        Found(m_Result.Properties, name, res.GetProperties(name));
                    break;
            }
        }
    }
}
