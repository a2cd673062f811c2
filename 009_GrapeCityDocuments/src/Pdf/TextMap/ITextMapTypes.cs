using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Layers;

namespace GrapeCity.Documents.Pdf.TextMap
{
    /// <summary>
    /// The text of a page as lines of characters, in reading order, with their positions on the page.
    /// </summary>
    public interface ITextMap : IReadOnlyList<ITextLine>
    {
        /// <summary>
        /// Gets the page that this text map was built for.
        /// </summary>
        Page Page { get; }

        /// <summary>
        /// Gets a value indicating whether the page text was changed after this map was built,
        /// so that its offsets no longer match the page.
        /// </summary>
        bool Invalid { get; }

        /// <summary>
        /// Gets the paragraphs of the page.
        /// </summary>
        IReadOnlyList<ITextParagraph> Paragraphs { get; }

        /// <summary>
        /// Gets the text of the whole page.
        /// </summary>
        string GetText();

        /// <summary>
        /// Gets the text of a part of a line.
        /// </summary>
        string GetText(TextLineFragment fragment);

        /// <summary>
        /// Gets the bounds of a part of a line.
        /// </summary>
        Quadrilateral GetCoords(TextLineFragment fragment);

        /// <summary>
        /// Gets the outline of a part of a line.
        /// </summary>
        PointF[] GetPoints(TextLineFragment fragment);

        /// <summary>
        /// Finds the character at or nearest to a point given in the map's coordinates.
        /// </summary>
        HitTestInfo HitTest(float x, float y);

        /// <summary>
        /// Gets the word (or run of blanks) that holds the character at a position.
        /// </summary>
        void GetWord(MapPos pos, out int startIndex, out int length, out Quadrilateral coords);

        /// <summary>
        /// Finds all occurrences of a text and calls back for each one.
        /// </summary>
        void FindText(FindTextParams findTextParams, FindTextCallback callback);

        /// <summary>
        /// Gets a value indicating whether the map holds no lines.
        /// </summary>
        bool IsEmpty();

        /// <summary>
        /// Gets the fragment, and its text, between two positions.
        /// </summary>
        void GetFragment(MapPos first, MapPos second, out TextMapFragment fragment, out string fragmentText);

        /// <summary>
        /// Gets the fragment, and its text, from the start of the map to a position.
        /// </summary>
        void GetFragmentToPos(MapPos pos, out TextMapFragment result, out string fragmentText);

        /// <summary>
        /// Gets the fragment, and its text, from a position to the end of the map.
        /// </summary>
        void GetFragmentFromPos(MapPos pos, out TextMapFragment result, out string fragmentText);

        /// <summary>
        /// Gets the whole map as one fragment, with its text.
        /// </summary>
        void GetFragment(out TextMapFragment result, out string fragmentText);

        /// <summary>
        /// Replaces the text of a fragment on the page.
        /// </summary>
        void ReplaceText(TextMapFragment fragment, string text, GrapeCity.Documents.Text.Font font, float? fontSize);

        /// <summary>
        /// Deletes the text of a fragment from the page.
        /// </summary>
        void DeleteText(TextMapFragment fragment, DeleteTextMode mode);

        /// <summary>
        /// Changes how the text of a fragment is drawn.
        /// </summary>
        void SetTextRenderingAttrs(TextMapFragment fragment, TextRenderingAttrs renderingAttrs);
    }

    /// <summary>
    /// One line of a text map. Its characters are counted across all its run fragments.
    /// </summary>
    public interface ITextLine
    {
        /// <summary>
        /// Gets the number of characters in the line.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the parts of text runs that make up the line, from left to right.
        /// </summary>
        IReadOnlyList<ITextRunFragment> RunFragments { get; }

        /// <summary>
        /// Gets the text of the line.
        /// </summary>
        string GetText();

        /// <summary>
        /// Gets the text of length characters from startIndex; a negative length runs to the end
        /// of the line.
        /// </summary>
        string GetText(int startIndex, int length);

        /// <summary>
        /// Gets the bounds of the whole line.
        /// </summary>
        Quadrilateral GetCoords();

        /// <summary>
        /// Gets the bounds of length characters from startIndex; a negative length runs to the end
        /// of the line.
        /// </summary>
        Quadrilateral GetCoords(int startIndex, int length);

        /// <summary>
        /// Gets the bounds of one character.
        /// </summary>
        Quadrilateral GetCoords(int index, TextMapCoordinateKind kind);

        /// <summary>
        /// Gets the corner points of the bounds of length characters from startIndex.
        /// </summary>
        PointF[] GetPoints(int startIndex, int length);
    }

    /// <summary>
    /// A paragraph of a text map: lines that belong together, and the runs of text in them.
    /// </summary>
    public interface ITextParagraph : IReadOnlyList<ITextLine>
    {
        /// <summary>
        /// Gets the text map that holds the paragraph.
        /// </summary>
        ITextMap TextMap { get; }

        /// <summary>
        /// Gets the page of the paragraph.
        /// </summary>
        Page Page { get; }

        /// <summary>
        /// Gets the runs of text with the same attributes, in reading order.
        /// </summary>
        IReadOnlyList<ITextRun> Runs { get; }

        /// <summary>
        /// Gets the bounds of the paragraph.
        /// </summary>
        Quadrilateral GetCoords();

        /// <summary>
        /// Gets one outline for each group of lines of the paragraph.
        /// </summary>
        IList<PointF[]> GetPoints();

        /// <summary>
        /// Gets the text of the paragraph.
        /// </summary>
        string GetText();

        /// <summary>
        /// Finds the runs, and the positions in them, of the first and last characters of a part
        /// of the paragraph.
        /// </summary>
        void GetTextRuns(int start, int length, out int l1, out int start1, out int l2, out int start2);
    }

    /// <summary>
    /// A run of text drawn with the same attributes.
    /// </summary>
    public interface ITextRun : IReadOnlyList<ITextRunFragment>
    {
        /// <summary>
        /// Gets the attributes the run is drawn with.
        /// </summary>
        ITextAttrs Attrs { get; }

        /// <summary>
        /// Gets the paragraph of the run.
        /// </summary>
        ITextParagraph Paragraph { get; }

        /// <summary>
        /// Gets the text of the run.
        /// </summary>
        string GetText();
    }

    /// <summary>
    /// The part of a text run that lies in one line.
    /// </summary>
    public interface ITextRunFragment : IReadOnlyList<ITextChar>
    {
        /// <summary>
        /// Gets the line of the fragment.
        /// </summary>
        ITextLine Line { get; }

        /// <summary>
        /// Gets the run of the fragment.
        /// </summary>
        ITextRun Run { get; }

        /// <summary>
        /// Gets the text of the fragment.
        /// </summary>
        string GetText();
    }

    /// <summary>
    /// One character of a text map.
    /// </summary>
    public interface ITextChar
    {
    }

    /// <summary>
    /// The attributes a run of text is drawn with.
    /// </summary>
    public interface ITextAttrs
    {
        /// <summary>
        /// Gets the PDF font of the text.
        /// </summary>
        GrapeCity.Documents.Pdf.Text.Font Font { get; }

        /// <summary>
        /// Gets the size of the text in points.
        /// </summary>
        float FontSize { get; }

        /// <summary>
        /// Gets the rendering mode of the text.
        /// </summary>
        TextRenderingMode RenderingMode { get; }

        /// <summary>
        /// Gets the stroking color, or null when it cannot be given as a color.
        /// </summary>
        Color? StrokeColor { get; }

        /// <summary>
        /// Gets the filling color, or null when it cannot be given as a color.
        /// </summary>
        Color? NonstrokeColor { get; }
    }

    /// <summary>
    /// The kind of bounds returned for a character.
    /// </summary>
    public enum TextMapCoordinateKind
    {
        /// <summary>
        /// The bounds of the character's own glyph box.
        /// </summary>
        Letter,
    }

    /// <summary>
    /// How the text of a fragment is deleted.
    /// </summary>
    public enum DeleteTextMode
    {
        /// <summary>
        /// The text is removed and the following text of the line moves up to close the gap.
        /// </summary>
        Standard,

        /// <summary>
        /// The text is removed and the space it took stays empty.
        /// </summary>
        PreserveSpace,
    }

    /// <summary>
    /// The result of a hit test on a text map.
    /// </summary>
    public struct HitTestInfo
    {
        /// <summary>
        /// The position of the character found; the line index is -1 when the map is empty.
        /// </summary>
        public MapPos Pos;

        /// <summary>
        /// True when the point lies inside the character's bounds, false when the nearest
        /// character was taken.
        /// </summary>
        public bool IsInside;

        /// <summary>
        /// The bounds of the character found.
        /// </summary>
        public Quadrilateral Bounds;
    }

    /// <summary>
    /// What to search for, and how, in the text of pages.
    /// </summary>
    public class FindTextParams
    {
        /// <summary>
        /// Initializes a new instance of the FindTextParams class.
        /// </summary>
        public FindTextParams(string text, bool wholeWord, bool matchCase, float dpiX = 72, float dpiY = 72, bool regex = false, bool ignoreErrors = true, ViewState viewState = null)
        {
            Text = text;
            WholeWord = wholeWord;
            MatchCase = matchCase;
            DpiX = dpiX;
            DpiY = dpiY;
            Regex = regex;
            IgnoreErrors = ignoreErrors;
            ViewState = viewState;
        }

        /// <summary>
        /// The text (or regular expression) to find.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Whether only whole words match.
        /// </summary>
        public bool WholeWord { get; }

        /// <summary>
        /// Whether the case of letters must match.
        /// </summary>
        public bool MatchCase { get; }

        /// <summary>
        /// Whether <see cref="Text"/> is a regular expression.
        /// </summary>
        public bool Regex { get; }

        /// <summary>
        /// The horizontal resolution of the coordinates of the found positions.
        /// </summary>
        public float DpiX { get; }

        /// <summary>
        /// The vertical resolution of the coordinates of the found positions.
        /// </summary>
        public float DpiY { get; }

        /// <summary>
        /// Whether errors in page content are ignored.
        /// </summary>
        public bool IgnoreErrors { get; }

        /// <summary>
        /// The view settings (layers) the pages are read with, or null for the default view.
        /// </summary>
        public ViewState ViewState { get; }
    }

    /// <summary>
    /// Called for each occurrence found by <see cref="ITextMap.FindText"/>.
    /// </summary>
    public delegate void FindTextCallback(FoundPosition position);

    /// <summary>
    /// An occurrence of a searched text.
    /// </summary>
    public class FoundPosition
    {
        /// <summary>
        /// Initializes a new instance of the FoundPosition class.
        /// </summary>
        public FoundPosition(string nearText, int positionInNearText, TextMapFragment textMapFragment, Quadrilateral[] bounds)
        {
            NearText = nearText;
            PositionInNearText = positionInNearText;
            TextMapFragment = textMapFragment;
            Bounds = bounds;
        }

        /// <summary>
        /// The index of the page where the text was found.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// The found text with some of the text around it.
        /// </summary>
        public string NearText { get; }

        /// <summary>
        /// The position of the found text in <see cref="NearText"/>.
        /// </summary>
        public int PositionInNearText { get; }

        /// <summary>
        /// The parts of lines that hold the found text.
        /// </summary>
        public TextMapFragment TextMapFragment { get; }

        /// <summary>
        /// The bounds of each part of <see cref="TextMapFragment"/>.
        /// </summary>
        public Quadrilateral[] Bounds { get; }
    }
}
