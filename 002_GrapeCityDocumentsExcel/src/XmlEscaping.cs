/*
 * Text helpers for reading and writing Office Open XML package parts. One group converts strings
 * to and from the _xHHHH_ notation. EscapeInvalidChars and UnescapeOoxml handle characters that
 * IsInvalidXmlChar rejects, and EscapeControlChars with EscapeEncodedControlChars form a
 * reversible pair for control characters that also protects literal _x00HH_ text. Another group
 * resolves part paths and relationship parts and reads part streams into bytes or text.
 * ReadCleanXml repairs loose markup by running FixUnclosedTags and then RemoveDuplicateAttributes
 * over the whole text.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class XmlEscaping
    {
        /// <summary>
        /// A start tag on FixUnclosedTags' stack: its name and the index of the whitespace after
        /// the name or of its closing '&gt;'.
        /// </summary>
        private struct OpenTag
        {
            public string Name;

            public int Position;
        }
        private static readonly System.Text.RegularExpressions.Regex EncodedCharRegex = new System.Text.RegularExpressions.Regex("_x[0-9A-Fa-f]{4}_", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// 6: an escape such as _x0001_ is 7 characters replacing 1.
        /// </summary>
        private static readonly int EncodedCharExtraLength = "_x0000_".Length - 1;
        /// <summary>
        /// Matches the escapes for codes 0x00 to 0x1F, e.g. _x001F_ or _x000a_.
        /// </summary>
        private static readonly Regex EncodedControlCharRegex = new System.Text.RegularExpressions.Regex("_x00[0-1][0-9A-Fa-f]_");
        /// <summary>
        /// Group 1 is an optional _x005F or _x005f prefix; group 2 holds the two hex digits of a
        /// control-range code.
        /// </summary>
        private static readonly Regex EscapedControlCharRegex = new System.Text.RegularExpressions.Regex("(_x005[fF])?_x00([0-1][0-9A-Fa-f])_");
        /// <summary>
        /// Indexed by character code 0 to 31, with lowercase hex digits.
        /// </summary>
        private static readonly string[] ControlCharEscapes = new[]
        {
            "_x0000_",
            "_x0001_",
            "_x0002_",
            "_x0003_",
            "_x0004_",
            "_x0005_",
            "_x0006_",
            "_x0007_",
            "_x0008_",
            "_x0009_",
            "_x000a_",
            "_x000b_",
            "_x000c_",
            "_x000d_",
            "_x000e_",
            "_x000f_",
            "_x0010_",
            "_x0011_",
            "_x0012_",
            "_x0013_",
            "_x0014_",
            "_x0015_",
            "_x0016_",
            "_x0017_",
            "_x0018_",
            "_x0019_",
            "_x001a_",
            "_x001b_",
            "_x001c_",
            "_x001d_",
            "_x001e_",
            "_x001f_"
        };

        public static string UnescapeOoxml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Every _xHHHH_ becomes its character, e.g. "A_x0042_" gives "AB"; null or empty text
            // is returned as is.
            return EncodedCharRegex.Replace(text, DecodeEncodedChar);
        }

        private static string DecodeEncodedChar(Match match)
        {
            // Only the exact uppercase _x000D_ is dropped; _x000d_ decodes to a carriage return
            // like any other code.
            if (Equals(match.Value, "_x000D_"))
            {
                return string.Empty;
            }

            return Convert.ToString((char)int.Parse(match.Value.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public static string EscapeInvalidChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // A first pass measures the result; when nothing needs escaping, the original string
            // is returned and no builder is taken from the pool.
            int escapedLength = GetEscapedLength(text);
            if (escapedLength <= text.Length)
            {
                return text;
            }

            return EscapeInvalidCharsCore(text, escapedLength);
        }

        private static string EscapeInvalidCharsCore(string text, int capacity)
        {
            StringBuilder builder = StringBuilderPool.Acquire(capacity);
            for (int i = 0; i < text.Length; i++)
            {
                int start = i;
                char c = text[i];
                // NeedsEscape may step i onto the low half of a valid surrogate pair, so the
                // append from start to i copies both halves.
                if (NeedsEscape(text, ref i))
                {
                    AppendEncodedChar(builder, c);
                }
                else
                {
                    builder.Append(text, start, i - start + 1);
                }
            }

            return StringBuilderPool.ToStringAndRelease(builder);
        }

        private static void AppendEncodedChar(StringBuilder builder, char c)
        {
            builder.Append('_');
            builder.Append('x');
            builder.Append(((int)c).ToString("X4"));
            builder.Append('_');
        }

        private static int GetEscapedLength(string text)
        {
            int extraLength = 0;
            // Walks the text exactly as the core loop does, so the count matches the builder's
            // final length.
            for (int i = 0; i < text.Length; i++)
            {
                if (NeedsEscape(text, ref i))
                {
                    extraLength += EncodedCharExtraLength;
                }
            }

            return extraLength + text.Length;
        }

        private static bool IsInvalidXmlChar(char c)
        {
            int code = c;
            // Codes 32 to 55295 are the common valid case. Of the rest, 1 to 8, 11 to 57343 and
            // 65534 to 65535 are invalid, which includes carriage return and all surrogates; 0,
            // tab, line feed and 57344 to 65533 pass.
            if (code > 31 && code < 55296)
            {
                return false;
            }

            if (code >= 1 && code <= 8)
            {
                return true;
            }

            if (code >= 11 && code <= 57343)
            {
                return true;
            }

            if (code >= 65534)
            {
                return true;
            }

            return false;
        }

        private static bool NeedsEscape(string text, ref int index)
        {
            char c = text[index];
            if (IsInvalidXmlChar(c))
            {
                // A high surrogate followed by a low one is a valid pair: index moves to the low
                // half and nothing is escaped. A lone surrogate of either kind is escaped.
                if (char.IsHighSurrogate(c))
                {
                    int next = index + 1;
                    if (next < text.Length && char.IsLowSurrogate(text[next]))
                    {
                        index = next;
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public static string CombinePartPath(string basePath, string relativePath)
        {
            // Paths not starting with '/' are resolved against basePath segment by segment; a path
            // starting with '/' is taken as package-absolute, and only its leading slash is
            // removed.
            if (relativePath.StartsWith("..", StringComparison.Ordinal) || !relativePath.StartsWith("/", StringComparison.Ordinal))
            {
                StringBuilder builder = StringBuilderPool.Acquire(basePath.Length + relativePath.Length + 1);
                builder.Append(basePath);
                foreach (string segment in relativePath.Split('/'))
                {
                    // Example: basePath "xl/worksheets" with "../media/image1.png" trims to "xl"
                    // at "..", then gives "xl/media/image1.png". A ".." with no '/' left to trim
                    // returns null; "." and empty segments are appended literally.
                    if (segment == "..")
                    {
                        int lastSlash = -1;
                        for (int j = builder.Length - 1; j >= 0; j--)
                        {
                            if (builder[j] == '/')
                            {
                                lastSlash = j;
                                break;
                            }
                        }

                        if (lastSlash != -1)
                        {
                            builder.Length = lastSlash;
                        }
                        else
                        {
                            StringBuilderPool.Release(builder);
                            return null;
                        }
                    }
                    else
                    {
                        builder.Append('/').Append(segment);
                    }
                }

                return StringBuilderPool.ToStringAndRelease(builder);
            }

            string path = relativePath;
            if (path.StartsWith("/", StringComparison.Ordinal))
            {
                path = path.Substring(1);
            }

            return path;
        }

        public static IList<Relationship> GetRelationships(IPackage package, IPackageEntry entry)
        {
            string name = entry.Name;
            string separator;
            if (name.LastIndexOf("\\", StringComparison.Ordinal) != -1)
            {
                separator = "\\";
            }
            else
            {
                separator = "/";
            }

            // Inserts the _rels folder before the last separator and appends .rels, so
            // "xl/workbook.xml" looks up "xl/_rels/workbook.xml.rels"; the result is null when no
            // such entry exists.
            string relsName = name.Insert(name.LastIndexOf(separator, StringComparison.Ordinal), separator + "_rels") + ".rels";
            IPackageEntry relsEntry = package.GetEntry(relsName);
            if (relsEntry == null)
            {
                return null;
            }

            return RelationshipReader.ReadRelationships(relsEntry);
        }

        public static string ReadAllText(Stream stream)
        {
            return new StreamReader(stream).ReadToEnd();
        }

        public static byte[] ReadAllBytes(Stream stream)
        {
            // Starts at 1 MiB and reads 1024 bytes at a time. The buffer doubles whenever fewer
            // than 1024 bytes are free, e.g. once length exceeds 1047552 it grows to 2 MiB.
            // Reading stops at the first Read returning 0, and an exact-length copy is returned.
            byte[] buffer = new byte[1048576];
            int length = 0;
            while (true)
            {
                if (length + 1024 > buffer.Length)
                {
                    byte[] larger = new byte[buffer.Length * 2];
                    Array.Copy(buffer, larger, buffer.Length);
                    buffer = larger;
                }

                int read = stream.Read(buffer, length, 1024);
                if (read <= 0)
                {
                    break;
                }

                length += read;
            }

            byte[] result = new byte[length];
            Array.Copy(buffer, result, length);
            return result;
        }

        public static byte[] GetPartBytes(IPackageEntry entry, IPackage package)
        {
            using (Stream stream = entry.Open())
            {
                return ReadAllBytes(stream);
            }
        }

        /// <summary>
        /// Heuristic repair of start tags that are never closed. Start tags go on a stack, and when
        /// an end tag's name differs from the top entry, that entry is popped and turned into an
        /// empty-element tag by inserting '/' before its '&gt;'. Example:
        /// "&lt;a&gt;&lt;b&gt;&lt;/a&gt;" becomes "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;".
        /// </summary>
        private static string FixUnclosedTags(string xml)
        {
            Stack<OpenTag> openTags = new Stack<OpenTag>();
            for (int i = 0; i < xml.Length - 1; i++)
            {
                if (xml[i] == '<')
                {
                    // Scans a start tag. The first whitespace ends the name and pushes it; '>'
                    // either pushes the tag or updates the entry with the '>' index; "/>" pops the
                    // entry pushed for this tag. A tag without attributes such as <a/> is never
                    // pushed.
                    if (xml[i + 1] != '/')
                    {
                        bool hasAttributes = false;
                        for (int j = i; j < xml.Length - 1; j++)
                        {
                            if (IsXmlWhitespace(xml[j]) && !hasAttributes)
                            {
                                openTags.Push(new OpenTag
                                {
                                    Name = xml.Substring(i + 1, j - (i + 1)),
                                    Position = j
                                });
                                i = j;
                                hasAttributes = true;
                            }
                            else
                            {
                                if (xml[j] == '/' && xml[j + 1] == '>')
                                {
                                    if (hasAttributes)
                                    {
                                        openTags.Pop();
                                    }

                                    i = j;
                                    break;
                                }

                                if (xml[j] == '>')
                                {
                                    if (!hasAttributes)
                                    {
                                        openTags.Push(new OpenTag
                                        {
                                            Name = xml.Substring(i + 1, j - (i + 1)),
                                            Position = j
                                        });
                                    }
                                    else
                                    {
                                        OpenTag current = openTags.Pop();
                                        current.Position = j;
                                        openTags.Push(current);
                                    }

                                    i = j;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // End tag: the name runs to whitespace or '>'. A matching top entry is
                        // just popped; when the stack is empty, Pop throws
                        // InvalidOperationException.
                        for (int k = i; k < xml.Length - 1; k++)
                        {
                            if (IsXmlWhitespace(xml[k]) || xml[k] == '>')
                            {
                                string name = xml.Substring(i + 2, k - (i + 2));
                                OpenTag openTag = openTags.Pop();
                                if (string.Equals(name, openTag.Name, StringComparison.Ordinal))
                                {
                                    break;
                                }

                                // Searches back from the recorded index for the tag's '>'. The
                                // insert shifts the text right by one, so the next outer iteration
                                // lands on this end tag's '<' again and compares it with the next
                                // open tag.
                                for (int l = openTag.Position; l >= 0; l--)
                                {
                                    if (xml[l] == '>')
                                    {
                                        xml = xml.Insert(l, "/");
                                        break;
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Drops later repeats of an attribute name within the same tag, e.g. &lt;c r="A1"
        /// r="A2"&gt; becomes &lt;c r="A1"&gt;. Names are compared with their leading whitespace
        /// character included, and the list of seen names resets at every '&lt;'.
        /// </summary>
        private static string RemoveDuplicateAttributes(string xml)
        {
            List<string> attributeNames = new List<string>();
            List<Tuple<int, int>> removals = new List<Tuple<int, int>>();
            for (int i = 0; i < xml.Length - 1; i++)
            {
                if (xml[i] == '<')
                {
                    attributeNames.Clear();
                }
                else if (xml[i] == '=')
                {
                    int nameStart = i - 1;
                    // Scans back to whitespace before the name and forward to the closing quote of
                    // the value. This depends on whitespace before the attribute.
                    while (!IsXmlWhitespace(xml[nameStart]))
                    {
                        nameStart--;
                    }

                    string name = xml.Substring(nameStart, i - nameStart);
                    if (attributeNames.Contains(name))
                    {
                        int valueEnd = i + 1;
                        valueEnd = xml.IndexOf(xml[valueEnd], valueEnd + 1) + 1;

                        removals.Add(new Tuple<int, int>(nameStart, valueEnd - nameStart));
                    }
                    else
                    {
                        attributeNames.Add(name);
                    }
                }
            }

            // Removals run from last to first so earlier offsets stay valid after each cut.
            for (int r = removals.Count - 1; r >= 0; r--)
            {
                xml = xml.Remove(removals[r].Item1, removals[r].Item2);
            }

            return xml;
        }

        public static string ReadCleanXml(Stream stream)
        {
            // Tags are repaired before duplicates are removed, with the whole text held in memory.
            return RemoveDuplicateAttributes(FixUnclosedTags(ReadAllText(stream)));
        }

        public static bool IsXmlWhitespace(char c)
        {
            return c == ' ' || c == '\r' || c == '\n' || c == '\t';
        }

        public static int FindLastSeparator(string path, out string separator)
        {
            if (string.IsNullOrEmpty(path))
            {
                separator = null;
                return -1;
            }

            // A backslash anywhere wins over a later '/', e.g. for a\b/c the result is 1 with a
            // backslash separator.
            int index = path.LastIndexOf("\\", StringComparison.Ordinal);
            if (index != -1)
            {
                separator = "\\";
                return index;
            }

            index = path.LastIndexOf("/", StringComparison.Ordinal);
            if (index != -1)
            {
                separator = "/";
                return index;
            }

            separator = null;
            return -1;
        }

        public static string EscapeEncodedControlChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Reverses EscapeControlChars: _x005F_x00HH_ loses its prefix and becomes the literal
            // text _x00HH_, while a bare _x00HH_ becomes the control character, e.g. _x0009_ gives
            // a tab. Text with no control-range escape is returned unchanged.
            if (EncodedControlCharRegex.IsMatch(text))
            {
                return EscapedControlCharRegex.Replace(text, DecodeControlChar);
            }

            return text;
        }

        public static string DecodeControlChar(Match match)
        {
            Group escapePrefix = match.Groups[1];
            Capture code = match.Groups[2];
            if (!string.IsNullOrEmpty(escapePrefix.Value) && !string.IsNullOrEmpty(code.Value))
            {
                return "_x00" + code.Value + "_";
            }

            if (!string.IsNullOrEmpty(code.Value))
            {
                return Convert.ToString((char)int.Parse(code.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }

            return null;
        }

        public static string EscapeControlChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Literal text that already looks like _x00HH_ gets a _x005f prefix first, so the
            // decoder restores it as text rather than as a character.
            if (EncodedControlCharRegex.IsMatch(text))
            {
                text = EncodedControlCharRegex.Replace(text, PrefixEscape);
            }
            StringBuilder builder = new StringBuilder();
            // Every code below 0x20, including tab, line feed and carriage return, becomes its
            // _x00hh_ form, e.g. a, tab, b gives a_x0009_b.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c > '\u001f')
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append(ControlCharEscapes[Convert.ToInt32(c)]);
                }
            }

            return builder.ToString();
        }

        private static string PrefixEscape(Match match)
        {
            return "_x005f" + match.Value;
        }
    }
}
