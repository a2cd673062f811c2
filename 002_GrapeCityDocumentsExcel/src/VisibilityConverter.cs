using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Text helpers the readers, writers and the workbook share: the letters of a column (ColumnLetters), an
    /// enum name as the file formats write it (LowerFirst, ToCamelCase, ToXmlName: first letter lower case)
    /// and back (UpperFirst: first letter upper case), whether a text needs xml:space="preserve" (NeedsSpacePreserve), the
    /// checks and parts of a file path (CanWritePath, IsValidPath, GetFolder, GetExtension), and the "[n]" external workbook
    /// indexes of a formula (HasIndexedReference, ReplaceGroups).
    /// </summary>
    internal static class VisibilityConverter
    {
        private static readonly Regex IndexedReference = new Regex(@"\[(\d+)]", RegexOptions.CultureInvariant);

        /// <summary>The letters of a zero-based column: 0 "A", 25 "Z", 26 "AA", 16383 "XFD".</summary>
        public static string ColumnLetters(int column)
        {
            if (column < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(column));
            }
            StringBuilder letters = new StringBuilder();
            int n = column + 1;
            while (n > 0)
            {
                int rest = (n - 1) % 26;
                letters.Insert(0, (char)('A' + rest));
                n = (n - 1) / 26;
            }
            return letters.ToString();
        }

        /// <summary>A name with its first letter lower case ("PercentOfRow" gives "percentOfRow"), as JSON and XML write enum values.</summary>
        public static string LowerFirst(string name)
        {
            if (string.IsNullOrEmpty(name) || char.IsLower(name[0]))
            {
                return name;
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        /// <summary>The same as LowerFirst: an enum value as the pivot part writes it ("Range" gives "range").</summary>
        public static string ToCamelCase(string name)
        {
            return LowerFirst(name);
        }

        /// <summary>The same as LowerFirst: an enum value as the styles part writes it ("CenterContinuous" gives "centerContinuous").</summary>
        public static string ToXmlName(string name)
        {
            return LowerFirst(name);
        }

        /// <summary>A name with its first letter upper case ("medium2" gives "Medium2"): what LowerFirst undid.</summary>
        public static string UpperFirst(string name)
        {
            if (string.IsNullOrEmpty(name) || char.IsUpper(name[0]))
            {
                return name;
            }
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        /// <summary>
        /// Whether a text written as XML element content loses whitespace unless marked
        /// xml:space="preserve": it starts or ends with white space.
        /// </summary>
        public static bool NeedsSpacePreserve(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            return char.IsWhiteSpace(text[0]) || char.IsWhiteSpace(text[text.Length - 1]);
        }

        /// <summary>
        /// Whether a file path can be written to: not empty, no characters a path cannot hold, and
        /// a full path the system can form from it.
        /// </summary>
        public static bool CanWritePath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            try
            {
                string fullPath = Path.GetFullPath(fileName);
                return Path.GetFileName(fullPath).IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is System.Security.SecurityException)
            {
                return false;
            }
        }

        /// <summary>The same check as CanWritePath, under the name the sheet's exports call it by.</summary>
        public static bool IsValidPath(string path)
        {
            return CanWritePath(path);
        }

        /// <summary>The folder a file is in (its full path's directory).</summary>
        public static string GetFolder(string fileName)
        {
            return Path.GetDirectoryName(Path.GetFullPath(fileName));
        }

        /// <summary>The extension of a file name or key with its dot (".png"); empty when it has none.</summary>
        public static string GetExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            int dot = fileName.LastIndexOf('.');
            int slash = Math.Max(fileName.LastIndexOf('/'), fileName.LastIndexOf('\\'));
            return dot > slash && dot < fileName.Length - 1 ? fileName.Substring(dot) : string.Empty;
        }

        /// <summary>Whether a formula names an external workbook by index ("[1]Sheet1!A1").</summary>
        public static bool HasIndexedReference(string formula)
        {
            return !string.IsNullOrEmpty(formula) && IndexedReference.IsMatch(formula);
        }

        /// <summary>
        /// The text with each group's characters replaced by its new text (the groups of matches over
        /// this text, in any order; they must not overlap).
        /// </summary>
        public static string ReplaceGroups(string text, List<Tuple<Group, string>> replacements)
        {
            if (replacements == null || replacements.Count == 0)
            {
                return text;
            }
            List<Tuple<Group, string>> ordered = new List<Tuple<Group, string>>(replacements);
            ordered.Sort((x, y) => y.Item1.Index.CompareTo(x.Item1.Index));
            StringBuilder result = new StringBuilder(text);
            foreach (Tuple<Group, string> item in ordered)
            {
                result.Remove(item.Item1.Index, item.Item1.Length);
                result.Insert(item.Item1.Index, item.Item2);
            }
            return result.ToString();
        }
    }
}
