using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word.OpenXmlSchema
{
    /// <summary>
    /// Walks the elements of a story in document order the way the content model sees them: a
    /// drawing or an embedded object is one item whose inner text frames are not part of the story,
    /// and of markup-compatibility alternatives only the first choice is read, so nothing counts twice.
    /// </summary>
    internal static class ContentWalker
    {
        /// <summary>
        /// Yields the element, then its content descendants.
        /// </summary>
        internal static IEnumerable<OpenXmlElement> Walk(OpenXmlElement element)
        {
            yield return element;
            if (IsOpaque(element))
                yield break;
            foreach (var child in Children(element))
            {
                foreach (var e in Walk(child))
                    yield return e;
            }
        }

        /// <summary>
        /// The children of an element that hold content, skipping property elements, and reading
        /// only the first choice of an alternate content block.
        /// </summary>
        internal static IEnumerable<OpenXmlElement> Children(OpenXmlElement element)
        {
            if (element is AlternateContent)
            {
                foreach (var c in element.ChildElements)
                {
                    if (c is AlternateContentChoice)
                    {
                        foreach (var cc in c.ChildElements)
                            yield return cc;
                        yield break;
                    }
                }
                foreach (var c in element.ChildElements)
                {
                    if (c is AlternateContentFallback)
                    {
                        foreach (var cc in c.ChildElements)
                            yield return cc;
                    }
                }
                yield break;
            }
            foreach (var c in element.ChildElements)
            {
                if (!IsProperties(c))
                    yield return c;
            }
        }

        /// <summary>
        /// The content children of an element as objects see them: a markup-compatibility block
        /// among them stands for its chosen content (so a drawing LibreOffice wraps in mc:Choice is
        /// a child of its run).
        /// </summary>
        internal static IEnumerable<OpenXmlElement> ContentChildren(IEnumerable<OpenXmlElement> children)
        {
            foreach (var c in children)
            {
                if (c is AlternateContent)
                {
                    foreach (var cc in ContentChildren(Children(c)))
                        yield return cc;
                }
                else
                    yield return c;
            }
        }

        /// <summary>
        /// Elements whose inside is not walked: drawings, VML pictures and embedded objects.
        /// </summary>
        internal static bool IsOpaque(OpenXmlElement e) =>
            e is W.Drawing || e is W.Picture || e is W.EmbeddedObject || e is W.Text || e is W.DeletedText || e is W.FieldCode;

        internal static bool IsProperties(OpenXmlElement e) =>
            e is W.ParagraphProperties || e is W.RunProperties || e is W.TableProperties || e is W.TableRowProperties
            || e is W.TableCellProperties || e is W.SectionProperties || e is W.TableGrid || e is W.TablePropertyExceptions
            || e is W.SdtProperties || e is W.SdtEndCharProperties || e is W.ParagraphMarkRunProperties;

        /// <summary>
        /// The text of a paragraph or run: text, tabs as '\t', breaks as '\n'; the inside of drawings
        /// is not read.
        /// </summary>
        internal static string GetText(OpenXmlElement element)
        {
            var sb = new StringBuilder();
            foreach (var e in Walk(element))
            {
                if (e is W.Text t)
                    sb.Append(t.Text);
                else if (e is W.TabChar || e is W.PositionalTab)
                    sb.Append('\t');
                else if (e is W.Break || e is W.CarriageReturn)
                    sb.Append('\n');
                else if (e is W.NoBreakHyphen)
                    sb.Append('-');
            }
            return sb.ToString();
        }

        /// <summary>
        /// The nearest ancestor of the type, or null.
        /// </summary>
        internal static T Ancestor<T>(OpenXmlElement e) where T : OpenXmlElement
        {
            for (var p = e.Parent; p != null; p = p.Parent)
            {
                if (p is T found)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// A text element that keeps leading and trailing spaces.
        /// </summary>
        internal static W.Text NewText(string value)
        {
            var t = new W.Text(value ?? string.Empty);
            SetPreserve(t);
            return t;
        }

        internal static void SetPreserve(W.Text t)
        {
            var v = t.Text;
            if (v.Length > 0 && (char.IsWhiteSpace(v[0]) || char.IsWhiteSpace(v[v.Length - 1])))
                t.Space = SpaceProcessingModeValues.Preserve;
        }
    }
}
