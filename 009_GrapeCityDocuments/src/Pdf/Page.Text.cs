using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.TextMap;

namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        /// <summary>
        /// Builds the text map of the page: its text as lines and paragraphs, with the position of
        /// every character, in the coordinates of the page drawn at the given resolution (72 gives
        /// points from the top left corner).
        /// </summary>
        /// <param name="viewState">The view settings (layers shown); null for the document's default.</param>
        /// <param name="dpiX">Horizontal resolution of the map's coordinates.</param>
        /// <param name="dpiY">Vertical resolution of the map's coordinates.</param>
        /// <param name="ignoreErrors">If true, errors in the page content are skipped; otherwise they throw.</param>
        public ITextMap GetTextMap(ViewState viewState, float dpiX = 72, float dpiY = 72, bool ignoreErrors = true)
        {
            return PageTextMap.Create(this, viewState, dpiX, dpiY, ignoreErrors ? RenderOptions.Ignore : RenderOptions.ThrowExceptions, true);
        }

        /// <summary>
        /// Builds the text map of the page (<see cref="GetTextMap(ViewState, float, float, bool)"/>)
        /// with the default view.
        /// </summary>
        public ITextMap GetTextMap(float dpiX = 72, float dpiY = 72, bool ignoreErrors = true)
        {
            return GetTextMap((ViewState)null, dpiX, dpiY, ignoreErrors);
        }

        /// <summary>
        /// Extracts the text of the page: lines and paragraphs in reading order, separated by line breaks.
        /// </summary>
        /// <param name="viewState">The view settings (layers shown); null for the document's default.</param>
        /// <param name="ignoreErrors">If true, errors in the page content are skipped; otherwise they throw.</param>
        public string GetText(ViewState viewState, bool ignoreErrors = true)
        {
            return PageTextMap.Create(this, viewState, 72, 72, ignoreErrors ? RenderOptions.Ignore : RenderOptions.ThrowExceptions, false).GetText();
        }

        /// <summary>
        /// Extracts the text of the page (<see cref="GetText(ViewState, bool)"/>) with the default view.
        /// </summary>
        public string GetText(bool ignoreErrors = true)
        {
            return GetText((ViewState)null, ignoreErrors);
        }
    }
}
