using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// How text is searched for and replaced.
    /// </summary>
    public class FindReplaceOptions
    {
        private readonly DocumentBase _document;

        /// <summary>
        /// Creates options for searches in the document: plain text, case matters.
        /// </summary>
        public FindReplaceOptions(DocumentBase document)
        {
            _document = document;
            RegularExpressions = false;
        }

        /// <summary>
        /// Gets the document the options are for.
        /// </summary>
        public DocumentBase Document => _document;

        /// <summary>
        /// Gets or sets whether the pattern is a regular expression.
        /// </summary>
        public bool RegularExpressions { get; set; }

        /// <summary>
        /// Gets or sets whether case is ignored.
        /// </summary>
        public bool IgnoreCase { get; set; }

        /// <summary>
        /// Gets or sets whether case is compared without regard to culture.
        /// </summary>
        public bool UseCultureInvariant { get; set; }

        /// <summary>
        /// Gets or sets whether results come last first.
        /// </summary>
        public bool SearchBackwards { get; set; }

        internal RegexOptions ToRegexOptions()
        {
            var options = RegexOptions.None;
            if (IgnoreCase)
                options |= RegexOptions.IgnoreCase;
            if (UseCultureInvariant)
                options |= RegexOptions.CultureInvariant;
            return options;
        }
    }

    /// <summary>
    /// One match of a search: the paragraph it is in, where it starts in the paragraph's text, and
    /// the text found.
    /// </summary>
    public class FindResult
    {
        internal FindResult(Paragraph paragraph, int start, string text)
        {
            Paragraph = paragraph;
            Start = start;
            Text = text;
        }

        /// <summary>Gets the paragraph holding the match.</summary>
        public Paragraph Paragraph { get; }

        /// <summary>Gets the index of the match in the paragraph's text.</summary>
        public int Start { get; }

        /// <summary>Gets the text found.</summary>
        public string Text { get; }
    }

    /// <summary>
    /// Searches the text of paragraphs. A match may run over several runs: its text is taken out of
    /// each and the replacement goes where the match starts, in the formatting of that run.
    /// </summary>
    internal static class TextSearch
    {
        /// <summary>
        /// Above this count a replacement stops and returns -1.
        /// </summary>
        private const int MaxReplacements = 10000;

        private struct Piece
        {
            internal W.Text Text;
            internal int Start;
            internal int Length;
        }

        internal static IEnumerable<FindResult> Find(Range range, string pattern, FindReplaceOptions options)
        {
            var regex = MakeRegex(pattern, options);
            var results = new List<FindResult>();
            foreach (var paragraph in range.Paragraphs)
            {
                var text = Layout(paragraph.Element, out _);
                foreach (Match m in regex.Matches(text))
                {
                    if (m.Length > 0)
                        results.Add(new FindResult(paragraph, m.Index, m.Value));
                }
            }
            if (options != null && options.SearchBackwards)
                results.Reverse();
            return results;
        }

        internal static int Replace(Range range, string pattern, string replacement, FindReplaceOptions options)
        {
            var regex = MakeRegex(pattern, options);
            bool useRegex = options != null && options.RegularExpressions;
            replacement = replacement ?? string.Empty;
            int count = 0;
            foreach (var paragraph in range.Paragraphs.ToList())
            {
                var text = Layout(paragraph.Element, out var pieces);
                var matches = regex.Matches(text).Cast<Match>().Where(m => m.Length > 0).ToList();
                if (count + matches.Count > MaxReplacements)
                    return -1;
                // From the last match back, so the offsets of the earlier ones stay right.
                for (int i = matches.Count - 1; i >= 0; i--)
                {
                    var m = matches[i];
                    var value = useRegex ? m.Result(replacement) : replacement;
                    ReplaceSpan(pieces, m.Index, m.Length, value);
                }
                count += matches.Count;
            }
            if (count > 0)
                range.Document.Touch();
            return count;
        }

        private static Regex MakeRegex(string pattern, FindReplaceOptions options)
        {
            if (string.IsNullOrEmpty(pattern))
                throw new ArgumentException("The search pattern is empty.", nameof(pattern));
            bool useRegex = options != null && options.RegularExpressions;
            var regexOptions = options?.ToRegexOptions() ?? RegexOptions.None;
            return new Regex(useRegex ? pattern : Regex.Escape(pattern), regexOptions);
        }

        /// <summary>
        /// The paragraph's text and where each text element stands in it. Tabs and breaks take one
        /// character and belong to no text element.
        /// </summary>
        private static string Layout(OpenXmlElement paragraph, out List<Piece> pieces)
        {
            pieces = new List<Piece>();
            var sb = new StringBuilder();
            foreach (var e in ContentWalker.Walk(paragraph))
            {
                if (e is W.Text t)
                {
                    pieces.Add(new Piece { Text = t, Start = sb.Length, Length = t.Text.Length });
                    sb.Append(t.Text);
                }
                else if (e is W.TabChar || e is W.PositionalTab)
                    sb.Append('\t');
                else if (e is W.Break || e is W.CarriageReturn)
                    sb.Append('\n');
                else if (e is W.NoBreakHyphen)
                    sb.Append('-');
            }
            return sb.ToString();
        }

        private static void ReplaceSpan(List<Piece> pieces, int start, int length, string value)
        {
            int end = start + length;
            bool placed = false;
            foreach (var piece in pieces)
            {
                int pieceEnd = piece.Start + piece.Length;
                if (pieceEnd <= start && !(piece.Length == 0 && piece.Start == start))
                    continue;
                if (piece.Start >= end)
                    break;
                var s = piece.Text.Text;
                int from = Math.Max(start, piece.Start) - piece.Start;
                int to = Math.Min(end, pieceEnd) - piece.Start;
                string kept = s.Substring(0, from) + (placed ? string.Empty : value) + s.Substring(to);
                placed = true;
                piece.Text.Text = kept;
                ContentWalker.SetPreserve(piece.Text);
            }
        }
    }
}
