using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.TextMap;

namespace GrapeCity.Documents.Pdf
{
    // The text of a page (job 013), through the text map of ColorSpaces/TextMap.cs; staged with it.
    public partial class Page
    {
        /// <summary>Gets the text map of the page as drawn at the given resolution, under a view state (layers shown).</summary>
        public ITextMap GetTextMap(ViewState viewState, float dpiX = 72, float dpiY = 72, bool ignoreErrors = true)
            => GrapeCity.Documents.ColorSpaces.PageTextMap.Create(this, viewState, dpiX, dpiY, ignoreErrors ? RenderOptions.Ignore : RenderOptions.ThrowExceptions, true);

        /// <summary>Gets the text map of the page as drawn at the given resolution.</summary>
        public ITextMap GetTextMap(float dpiX = 72, float dpiY = 72, bool ignoreErrors = true)
            => GetTextMap((ViewState)null, dpiX, dpiY, ignoreErrors);

        /// <summary>Gets the text of the page, in reading order, under a view state (layers shown).</summary>
        public string GetText(ViewState viewState, bool ignoreErrors = true)
            => GrapeCity.Documents.ColorSpaces.PageTextMap.Create(this, viewState, 72, 72, ignoreErrors ? RenderOptions.Ignore : RenderOptions.ThrowExceptions, false).GetText();

        /// <summary>Gets the text of the page, in reading order.</summary>
        public string GetText(bool ignoreErrors = true) => GetText((ViewState)null, ignoreErrors);
    }
}
