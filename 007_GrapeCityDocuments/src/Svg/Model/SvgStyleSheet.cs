using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// The CSS rules of a document's style elements, for the presentation properties of its elements: rules of simple
    /// selectors (an element name, .class, #id, or one name with classes and an id; * for all), a comma list of them
    /// per rule. A property of a rule outweighs the element's presentation attribute and yields to its style
    /// attribute; among rules, the more specific selector wins, then the later rule.
    /// </summary>
    internal sealed class SvgStyleSheet
    {
        private sealed class Rule
        {
            public string Name, Id;
            public List<string> Classes;
            public int Specificity, Order;
            public Dictionary<string, string> Declarations;

            public bool Matches(SvgElement e)
            {
                if (Name != null && Name != e.ElementName)
                    return false;
                if (Id != null && e.GetAttribute("id") != Id)
                    return false;
                if (Classes.Count > 0)
                {
                    var mine = (e.GetAttribute("class") ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var c in Classes)
                        if (Array.IndexOf(mine, c) < 0)
                            return false;
                }
                return true;
            }
        }

        private readonly List<Rule> _rules = new List<Rule>();

        /// <summary>The rules of the style elements of a document (null when it has none).</summary>
        internal static SvgStyleSheet Read(GcSvgDocument doc)
        {
            SvgStyleSheet sheet = null;
            foreach (var e in doc.RootSvg.Descendants())
                if (e is SvgStyleElement && !string.IsNullOrWhiteSpace(e.Content))
                    (sheet ??= new SvgStyleSheet()).Add(e.Content);
            return sheet;
        }

        private void Add(string css)
        {
            int comment;
            while ((comment = css.IndexOf("/*", StringComparison.Ordinal)) >= 0)
            {
                int end = css.IndexOf("*/", comment + 2, StringComparison.Ordinal);
                css = css.Remove(comment, (end < 0 ? css.Length : end + 2) - comment);
            }
            foreach (var block in css.Split('}'))
            {
                int open = block.IndexOf('{');
                if (open < 0)
                    continue;
                var declarations = new Dictionary<string, string>();
                foreach (var d in block.Substring(open + 1).Split(';'))
                {
                    int colon = d.IndexOf(':');
                    if (colon > 0)
                        declarations[d.Substring(0, colon).Trim()] = d.Substring(colon + 1).Replace("!important", string.Empty).Trim();
                }
                foreach (var selector in block.Substring(0, open).Split(','))
                    if (Parse(selector.Trim()) is Rule rule)
                    {
                        rule.Declarations = declarations;
                        rule.Order = _rules.Count;
                        _rules.Add(rule);
                    }
            }
        }

        /// <summary>A rule of a simple selector, or null for selectors of other kinds (combinators, attributes, pseudo-classes).</summary>
        private static Rule Parse(string selector)
        {
            if (selector.Length == 0 || selector.IndexOfAny(new[] { ' ', '>', '+', '~', '[', ':', '\t', '\n' }) >= 0)
                return null;
            var rule = new Rule { Classes = new List<string>() };
            int i = 0;
            while (i < selector.Length)
            {
                char kind = selector[i];
                int start = kind == '.' || kind == '#' ? i + 1 : i;
                int end = selector.IndexOfAny(new[] { '.', '#' }, start);
                if (end < 0)
                    end = selector.Length;
                var part = selector.Substring(start, end - start);
                if (kind == '.')
                {
                    rule.Classes.Add(part);
                    rule.Specificity += 10;
                }
                else if (kind == '#')
                {
                    rule.Id = part;
                    rule.Specificity += 100;
                }
                else if (part != "*")
                {
                    rule.Name = part;
                    rule.Specificity += 1;
                }
                i = end;
            }
            return rule;
        }

        /// <summary>The value the rules give a property of an element, or null.</summary>
        internal string Find(SvgElement e, string name)
        {
            Rule best = null;
            foreach (var r in _rules)
                if (r.Declarations.ContainsKey(name) && r.Matches(e)
                    && (best == null || r.Specificity > best.Specificity || r.Specificity == best.Specificity && r.Order > best.Order))
                    best = r;
            return best?.Declarations[name];
        }
    }
}
