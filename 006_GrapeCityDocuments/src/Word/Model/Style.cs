using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A style of the document.
    /// </summary>
    public class Style
    {
        private readonly DocumentBase _document;
        private readonly W.Style _element;

        internal Style(DocumentBase document, W.Style element)
        {
            _document = document;
            _element = element;
        }

        internal W.Style Element => _element;

        /// <summary>
        /// Gets the identifier the content refers to the style by.
        /// </summary>
        public string Id => _element.StyleId?.Value;

        /// <summary>
        /// Gets or sets the name of the style.
        /// </summary>
        public string Name
        {
            get => _element.StyleName?.Val?.Value ?? Id;
            set
            {
                _element.StyleName = new W.StyleName { Val = value };
                _document.Touch();
            }
        }

        /// <summary>
        /// Gets the type of the style.
        /// </summary>
        public StyleType Type => ToStyleType(_element.Type);

        /// <summary>
        /// Gets the style this one is based on, or null.
        /// </summary>
        public Style BaseStyle => _document.Styles.FindById(_element.BasedOn?.Val?.Value, Type, false);

        /// <summary>
        /// Gets whether the style is the default one of its type.
        /// </summary>
        public bool IsDefault => _element.Default?.Value == true;

        /// <summary>
        /// Gets the character formatting of the style.
        /// </summary>
        public Font Font => new Font(_document, () => _element.StyleRunProperties, RunProperties,
            () => _document.Styles.RunChain(_element.BasedOn?.Val?.Value, Type));

        /// <summary>
        /// Gets the paragraph formatting of the style.
        /// </summary>
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(_document, () => _element.StyleParagraphProperties,
            () => _element.StyleParagraphProperties, () => _document.Styles.ParagraphChain(_element.BasedOn?.Val?.Value));

        /// <summary>
        /// Gets the list paragraphs of the style are in, and their level.
        /// </summary>
        public ListFormat ListFormat => ParagraphFormat.ListFormat;

        private OpenXmlCompositeElement RunProperties()
        {
            if (_element.StyleRunProperties == null)
                _element.StyleRunProperties = new W.StyleRunProperties();
            return _element.StyleRunProperties;
        }

        internal static StyleType ToStyleType(EnumValue<W.StyleValues> type)
        {
            if (type == null || type.Value == W.StyleValues.Paragraph)
                return StyleType.Paragraph;
            if (type.Value == W.StyleValues.Character)
                return StyleType.Character;
            if (type.Value == W.StyleValues.Table)
                return StyleType.Table;
            return StyleType.List;
        }

        public override bool Equals(object obj) => obj is Style s && ReferenceEquals(s._element, _element);

        public override int GetHashCode() => _element.GetHashCode();
    }

    /// <summary>
    /// The styles of a document.
    /// </summary>
    public class StyleCollection : IEnumerable<Style>
    {
        private readonly DocumentBase _document;

        internal StyleCollection(DocumentBase document)
        {
            _document = document;
        }

        private W.Styles Root(bool create) => _document.Package.GetStyles(create);

        /// <summary>
        /// Gets the number of styles.
        /// </summary>
        public int Count => Root(false)?.Elements<W.Style>().Count() ?? 0;

        /// <summary>
        /// Gets the style of the name (or, failing that, of the identifier); null when there is none.
        /// </summary>
        public Style this[string name]
        {
            get
            {
                var styles = Root(false);
                if (styles == null || name == null)
                    return null;
                var e = styles.Elements<W.Style>().FirstOrDefault(s => string.Equals(s.StyleName?.Val?.Value, name, StringComparison.OrdinalIgnoreCase))
                    ?? styles.Elements<W.Style>().FirstOrDefault(s => s.StyleId?.Value == name);
                return e == null ? null : new Style(_document, e);
            }
        }

        /// <summary>
        /// Adds a style of the name and type; the identifier is the name without spaces.
        /// </summary>
        public Style Add(string name, StyleType type, Style baseStyle = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A style needs a name.", nameof(name));
            if (this[name] != null)
                throw new ArgumentException("A style of this name exists already.", nameof(name));
            var styles = Root(true);
            string id = new string(name.Where(char.IsLetterOrDigit).ToArray());
            if (id.Length == 0)
                id = "Style";
            string unique = id;
            for (int i = 1; styles.Elements<W.Style>().Any(s => s.StyleId?.Value == unique); i++)
                unique = id + i;
            var e = new W.Style { Type = ToValue(type), StyleId = unique, CustomStyle = true };
            e.StyleName = new W.StyleName { Val = name };
            if (baseStyle != null)
                e.BasedOn = new W.BasedOn { Val = baseStyle.Id };
            styles.AppendChild(e);
            _document.Touch();
            return new Style(_document, e);
        }

        /// <summary>
        /// Gets the distance between default tab stops in points.
        /// </summary>
        public float DefaultTabStop => _document.Settings.DefaultTabStop;

        public IEnumerator<Style> GetEnumerator() =>
            (Root(false)?.Elements<W.Style>() ?? Enumerable.Empty<W.Style>()).Select(e => new Style(_document, e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The style of the identifier; with no identifier, the default style of the type when asked.
        /// A document that declares no default paragraph style gets the plain Normal style Word assumes,
        /// which has no properties of its own (not added to the document).
        /// </summary>
        internal Style FindById(string id, StyleType type, bool defaultWhenNone = true)
        {
            var styles = Root(false);
            W.Style e;
            if (string.IsNullOrEmpty(id))
            {
                if (!defaultWhenNone)
                    return null;
                e = styles?.Elements<W.Style>().FirstOrDefault(s => s.Default?.Value == true && Style.ToStyleType(s.Type) == type);
                if (e == null && type == StyleType.Paragraph)
                    e = new W.Style(new W.StyleName { Val = "Normal" }) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true };
            }
            else
            {
                e = styles?.Elements<W.Style>().FirstOrDefault(s => s.StyleId?.Value == id);
            }
            return e == null ? null : new Style(_document, e);
        }

        /// <summary>
        /// The character style that links show in, added as the format's built-in one when missing.
        /// </summary>
        internal Style HyperlinkStyle()
        {
            var found = FindById("Hyperlink", StyleType.Character, false) ?? this["Hyperlink"];
            if (found != null)
                return found;
            var styles = Root(true);
            var e = new W.Style(
                new W.StyleName { Val = "Hyperlink" },
                new W.UnhideWhenUsed(),
                new W.StyleRunProperties(new W.Color { Val = "0563C1", ThemeColor = W.ThemeColorValues.Hyperlink },
                    new W.Underline { Val = W.UnderlineValues.Single }))
            { Type = W.StyleValues.Character, StyleId = "Hyperlink" };
            styles.AppendChild(e);
            return new Style(_document, e);
        }

        /// <summary>
        /// The run properties a style inherits, nearest first: its base styles, then the defaults.
        /// </summary>
        internal IEnumerable<OpenXmlCompositeElement> RunChain(string styleId, StyleType type)
        {
            foreach (var s in BaseChain(styleId))
                yield return s.StyleRunProperties;
            var defaults = Root(false)?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle;
            if (defaults != null)
                yield return defaults;
        }

        /// <summary>
        /// The run properties a run inherits: its character style's chain, then its paragraph
        /// style's chain (or the default paragraph style's), then the defaults.
        /// </summary>
        internal IEnumerable<OpenXmlCompositeElement> RunChain(string runStyleId, string paragraphStyleId)
        {
            foreach (var s in BaseChain(runStyleId))
                yield return s.StyleRunProperties;
            var pStyle = string.IsNullOrEmpty(paragraphStyleId) ? FindById(null, StyleType.Paragraph)?.Id : paragraphStyleId;
            foreach (var e in RunChain(pStyle, StyleType.Paragraph))
                yield return e;
        }

        /// <summary>
        /// The paragraph properties a paragraph of the style inherits, nearest first.
        /// </summary>
        internal IEnumerable<OpenXmlCompositeElement> ParagraphChain(string styleId)
        {
            var id = string.IsNullOrEmpty(styleId) ? FindById(null, StyleType.Paragraph)?.Id : styleId;
            foreach (var s in BaseChain(id))
                yield return s.StyleParagraphProperties;
            var defaults = Root(false)?.DocDefaults?.ParagraphPropertiesDefault?.ParagraphPropertiesBaseStyle;
            if (defaults != null)
                yield return defaults;
        }

        private IEnumerable<W.Style> BaseChain(string styleId)
        {
            var styles = Root(false);
            var seen = new HashSet<string>();
            while (styles != null && !string.IsNullOrEmpty(styleId) && seen.Add(styleId))
            {
                var s = styles.Elements<W.Style>().FirstOrDefault(x => x.StyleId?.Value == styleId);
                if (s == null)
                    yield break;
                yield return s;
                styleId = s.BasedOn?.Val?.Value;
            }
        }

        private static W.StyleValues ToValue(StyleType type)
        {
            switch (type)
            {
                case StyleType.Character:
                    return W.StyleValues.Character;
                case StyleType.Table:
                    return W.StyleValues.Table;
                case StyleType.List:
                    return W.StyleValues.Numbering;
                default:
                    return W.StyleValues.Paragraph;
            }
        }
    }
}
