/*
 * Builds and reads field-code text. A switch is written as a space, a backslash and the switch
 * character. An argument containing a space is quoted, and a backslash makes the next quote or
 * backslash literal. The writing helpers escape first and then quote. The reading helpers run
 * Unescape before they interpret anything. The string and InlineRichText versions follow the same
 * character rules: the rich-text ones rewrite each Text element in place, or build new elements
 * from plain strings. Every member is static and keeps no state between calls.
 */
using GrapeCity.Documents.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    internal static class FieldCodeText
    {
        public const char EscapeChar = '\\';

        /// <summary>
        /// Example: '#' gives " \#"; the leading space separates the switch from whatever precedes
        /// it.
        /// </summary>
        public static string FormatSwitch(char @switch)
        {
            return string.Format(" \\{0}", @switch);
        }

        public static string SwitchWithValue(char @switch, string arg, bool forceQuote = false, bool forceEscape = false)
        {
            return FormatSwitch(@switch) + QuoteValue(arg, forceQuote, forceEscape);
        }

        public static string SwitchWithChar(char @switch, char? arg)
        {
            return FormatSwitch(@switch) + QuoteChar(arg);
        }

        /// <summary>
        /// Writes the level one-based, the inverse of TryParseOutlineLevel: for switch 's', an
        /// OutlineLevel with numeric value 2 is written as " \s 3".
        /// </summary>
        public static string SwitchWithLevel(char @switch, OutlineLevel arg)
        {
            return string.Format("{0} {1}", FormatSwitch(@switch), (int)arg + 1);
        }

        /// <summary>
        /// Escapes, then quotes, then prepends a space. With forceEscape only double quotes are
        /// escaped; otherwise backslashes are escaped too. Quoting happens when forced or when the
        /// escaped text holds a space: My Doc becomes ` "My Doc"` and a"b becomes ` a\"b`. Null
        /// returns null, which appends as nothing.
        /// </summary>
        public static string QuoteValue(string arg, bool forceQuote = false, bool forceEscape = false)
        {
            if (arg == null)
                return null;

            if (forceEscape)
                arg = EscapeChars(arg, '"');
            else
                arg = EscapeChars(arg, '"', EscapeChar);

            if (forceQuote || arg.Contains(' '))
                arg = "\"" + arg + "\"";

            return " " + arg;
        }

        /// <summary>
        /// Rich-text counterpart of QuoteValue that changes area in place. Each Text element is
        /// escaped first. The leading space, plus the opening quote when needed, goes into the
        /// first Text element or a new one at the start of the first run. The closing quote goes
        /// into the last Text element or a new one at the end of the last run.
        /// </summary>
        public static void QuoteRichText(InlineRichText area, bool forceQuote = false, bool forceEscape = false)
        {
            Run run = area.Runs.First;
            // An empty area gets an empty run, so there is somewhere to insert the space or
            // quotes.
            if (run == null)
                run = area.Runs.Add(string.Empty);

            if (forceEscape)
                EscapeRichText(area, '"');
            else
                EscapeRichText(area, '"', EscapeChar);

            if (forceQuote || area.Text.Contains(" "))
            {
                // When the first run begins with text content, the prefix is merged into the first
                // Text element; otherwise a new Text element is inserted before that content.
                if (run.Start.Next.Content.ContentKind == ContentKind.Text)
                {
                    Text firstText = area.Texts.First;
                    if (!firstText.Value.StartsWith(" \""))
                        firstText.Value = " \"" + firstText.Value;
                    // PreserveSpace keeps the leading space from being dropped as insignificant
                    // whitespace.
                    firstText.PreserveSpace = true;
                }
                else
                {
                    run.GetRange().Texts.Insert(" \"", InsertLocation.Start).PreserveSpace = true;
                }

                Run lastRun = area.Runs.Last;
                if (lastRun.End.Previous.Content.ContentKind == ContentKind.Text)
                {
                    area.Texts.Last.Value += "\"";
                }
                else
                {
                    lastRun.GetRange().Texts.Insert("\"", InsertLocation.End);
                }
            }
            else
            {
                if (run.Start.Next.Content.ContentKind == ContentKind.Text)
                {
                    Text firstText = area.Texts.First;
                    firstText.Value = " " + firstText.Value;
                    firstText.PreserveSpace = true;
                }
                else
                {
                    run.GetRange().Texts.Insert(" ", InsertLocation.Start).PreserveSpace = true;
                }
            }
        }

        /// <summary>
        /// Quotes a space or any character that escaping turns into two characters. Only
        /// backslashes are escaped here, so '\' gives ` "\\"`, ' ' gives ` " "` and 'x' gives ` x`.
        /// </summary>
        public static string QuoteChar(char? arg)
        {
            if (arg == null)
                return null;

            string str = EscapeBackslashes(arg.ToString());
            if (str == " " || str.Length > 1)
                str = "\"" + str + "\"";

            return " " + str;
        }

        public static string EscapeBackslashes(string text)
        {
            return EscapeChars(text, EscapeChar);
        }

        /// <summary>
        /// Prefixes each reserved character with a backslash unless the previous input character is
        /// already a backslash. With only '"' reserved, a"b becomes a\"b while a\"b stays
        /// unchanged. Null, empty and whitespace-only text is returned as is.
        /// </summary>
        public static string EscapeChars(string text, params char[] reserved)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            char prev = '\0';
            StringBuilder sb = new StringBuilder();
            HashSet<char> set = new HashSet<char>(reserved);

            foreach (char ch in text)
            {
                if (set.Contains(ch) && prev != EscapeChar)
                    sb.Append(string.Format("{0}{1}", EscapeChar, ch));
                else
                    sb.Append(ch);

                prev = ch;
            }

            return sb.ToString();
        }

        /// <summary>
        /// prev carries across Text elements, so a backslash that ends one element counts as
        /// escaping a reserved character at the start of the next.
        /// </summary>
        public static void EscapeRichText(InlineRichText area, params char[] reserved)
        {
            // This returns without escaping when the area has no content.
            if (!area.HasContent)
                return;

            char prev = '\0';
            StringBuilder sb = new StringBuilder();
            HashSet<char> set = new HashSet<char>(reserved);

            foreach (Text text in area.Texts)
            {
                sb.Clear();
                foreach (char ch in text.Value)
                {
                    if (set.Contains(ch) && prev != EscapeChar)
                        sb.Append(string.Format("{0}{1}", EscapeChar, ch));
                    else
                        sb.Append(ch);

                    prev = ch;
                }

                text.Value = sb.ToString();
            }
        }

        /// <summary>
        /// Returns the unescaped, trimmed text of the first Style entry, or an empty string when
        /// instr is null or has no Style entries.
        /// </summary>
        public static string GetFirstArgument(IDocumentPart instr)
        {
            string arg = null;
            if (instr != null && instr.Style.Count > 0)
                arg = Unescape(instr.Style[0].Text).Trim();

            return arg ?? string.Empty;
        }

        public static bool FirstArgumentEquals(IDocumentPart instr, string value)
        {
            return string.Equals(GetFirstArgument(instr), value, StringComparison.InvariantCultureIgnoreCase);
        }

        public static char? GetSwitchValue(IDocumentPart instr, char @switch, bool raw = false)
        {
            if (instr != null && instr.Formatting.TryGetSwitch(@switch, out var node))
                return GetSwitchChar(node, raw);

            return null;
        }

        /// <summary>
        /// Returns the first character of the unescaped switch argument. Without raw, " x" is
        /// trimmed to give 'x'; with raw it gives ' ', so a space can be read back as a value. A
        /// missing or empty argument gives null.
        /// </summary>
        public static char? GetSwitchChar(FieldSwitch node, bool raw = false)
        {
            if (node != null)
            {
                string swArg = Unescape(node.Result?.Text);
                if (swArg != null)
                {
                    if (!raw)
                        swArg = swArg.Trim();

                    if (swArg.Length > 0)
                        return swArg[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Reads only the leading digits after unescaping, so "3" and "3abc" both give the level
        /// with numeric value 2. Without a leading digit, or for a number outside 1 to 9, it
        /// returns false and level stays BodyText.
        /// </summary>
        public static bool TryParseOutlineLevel(string text, out OutlineLevel level)
        {
            level = OutlineLevel.BodyText;
            StringBuilder sb = new StringBuilder();
            text = Unescape(text);
            if (text == null)
                return false;

            foreach (char ch in text)
            {
                if (!char.IsDigit(ch))
                    break;

                sb.Append(ch);
            }

            int num;
            if (!int.TryParse(sb.ToString(), out num) || num < 1 || num > 9)
                return false;

            level = (OutlineLevel)(num - 1);
            return true;
        }

        /// <summary>
        /// Drops each backslash unless the previous input character is also a backslash, so a\"b
        /// gives a"b and a\\b gives a\b. Null, empty and whitespace-only text is returned
        /// unchanged.
        /// </summary>
        public static string Unescape(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            char prev = '\0';
            StringBuilder sb = new StringBuilder();
            foreach (char ch in text)
            {
                if (ch == EscapeChar)
                {
                    if (prev == ch)
                    {
                        sb.Append(ch);
                    }
                }
                else
                {
                    sb.Append(ch);
                }

                prev = ch;
            }

            return sb.ToString();
        }

        public static void UnescapeRichText(InlineRichText area)
        {
            // As with EscapeRichText, this returns without unescaping when the area has no
            // content.
            if (!area.HasContent)
                return;

            char prev = '\0';
            StringBuilder sb = new StringBuilder();
            foreach (Text text in area.Texts)
            {
                sb.Clear();
                foreach (char ch in text.Value)
                {
                    if (ch == EscapeChar)
                    {
                        if (prev == ch)
                        {
                            sb.Append(ch);
                        }
                    }
                    else
                    {
                        sb.Append(ch);
                    }

                    prev = ch;
                }

                text.Value = sb.ToString();
            }
        }

        /// <summary>
        /// Splits on splitter except where it follows a backslash: with ';', a;b\;c gives "a" and
        /// "b;c", and a trailing ';' adds an empty last piece. Backslashes are dropped unless
        /// forceEscape is set or they are doubled. The escapable character keeps its preceding
        /// backslash, so with '"' the pair \" stays \". Null or empty text returns a one-element
        /// array holding it.
        /// </summary>
        public static string[] SplitEscaped(string text, char splitter, bool forceEscape = false, char escapable = '\0')
        {
            if (string.IsNullOrEmpty(text))
                return new string[] { text };

            char prev = '\0';
            List<string> argList = new List<string>();
            StringBuilder builder = new StringBuilder();

            foreach (char ch in text)
            {
                if (ch == EscapeChar)
                {
                    if (forceEscape || prev == ch)
                        builder.Append(ch);
                }
                else if (ch == splitter)
                {
                    if (prev == EscapeChar)
                    {
                        builder.Append(ch);
                    }
                    else
                    {
                        argList.Add(builder.ToString());
                        builder.Clear();
                    }
                }
                else if (ch == escapable)
                {
                    if (prev == EscapeChar)
                        builder.Append(prev);

                    builder.Append(ch);
                }
                else
                {
                    builder.Append(ch);
                }

                prev = ch;
            }

            argList.Add(builder.ToString());
            return argList.ToArray();
        }

        /// <summary>
        /// Applies the SplitEscaped rules to the plain text of inlineText. Each piece becomes a new
        /// InlineRichText built from a string in the same document, so run formatting is not
        /// carried over.
        /// </summary>
        public static InlineRichText[] SplitRichText(InlineRichText inlineText, char splitter, bool forceEscape = false, char escapable = '\0')
        {
            if (inlineText.IsEmpty)
                return new InlineRichText[] { new InlineRichText(inlineText) };

            char prev = '\0';
            DocumentBase doc = inlineText.ContentBody.Document;
            List<InlineRichText> inlineList = new List<InlineRichText>();
            StringBuilder builder = new StringBuilder();

            string text = inlineText.Text;
            foreach (char ch in text)
            {
                if (ch == EscapeChar)
                {
                    if (forceEscape || prev == ch)
                        builder.Append(ch);
                }
                else if (ch == splitter)
                {
                    if (prev == EscapeChar)
                    {
                        builder.Append(ch);
                    }
                    else
                    {
                        inlineList.Add(new InlineRichText(doc, builder.ToString()));
                        builder.Clear();
                    }
                }
                else if (ch == escapable)
                {
                    if (prev == EscapeChar)
                        builder.Append(prev);

                    builder.Append(ch);
                }
                else
                {
                    builder.Append(ch);
                }

                prev = ch;
            }

            inlineList.Add(new InlineRichText(doc, builder.ToString()));
            return inlineList.ToArray();
        }

        /// <summary>
        /// Quotes a copy, so source itself is left unchanged.
        /// </summary>
        public static void AppendRichText(InlineRichText source, InlineRichText dest, char? @switch = null)
        {
            if (@switch != null)
                dest.AppendText(FormatSwitch(@switch.Value));

            InlineRichText formatted = new InlineRichText(source);
            QuoteRichText(formatted);
            dest.AppendRichText(formatted);
        }
    }
}
