/*
 * Keeps a list of Font objects that several threads can share, and answers lookups over it by full
 * name, family, file name and path. Every read of the main list locks `_fonts` or iterates a copy
 * from `Snapshot`, so lookups run on a stable copy while other threads add or remove fonts. The
 * fallback-font, fallback-family and EUDC lists each lock themselves. Fonts come in through
 * `Add`/`Insert`, or through `RegisterDirectory`, which filters files by extension and passes each
 * one to `RegisterFont`. `FindFamilyName` scores fonts by style and is virtual: `DefaultFont`,
 * `ChooseFallbackFontForRange` and `SystemFontCollection`'s substitute lookup all go through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// A list of fonts to look fonts up in by family, full name, file or path, with a default font,
    /// fallback fonts for characters a font lacks, and EUDC fonts. Fonts are added one by one or
    /// by registering the font files of a folder.
    /// </summary>
    public class FontCollection : IFontCollection, IReadOnlyList<Font>
    {
        /// <summary>
        /// The main font list. It is also the lock object for every access to itself, so any member
        /// that reads or changes it locks this list rather than a separate object.
        /// </summary>
        readonly List<Font> _fonts = new List<Font>();
        /// <summary>
        /// Fonts set for fallback, kept in the order they were appended and guarded by their own
        /// lock. `ChooseFallbackFontForRange` searches them before the fallback families.
        /// </summary>
        readonly List<Font> _fallbackFonts = new List<Font>();
        /// <summary>
        /// Family names tried after the fallback fonts. Duplicates are detected with default string
        /// equality, which is case-sensitive, so names differing only in case are both kept.
        /// </summary>
        readonly List<string> _fallbackFamilies = new List<string>();
        /// <summary>
        /// Fonts searched first by `ChooseFallbackFontForRange`, but only when allowEudc is true,
        /// and also by `FindEudcByFontPath` and `SelectEudcByFontPath`.
        /// </summary>
        readonly List<Font> _eudcFonts = new List<Font>();
        /// <summary>
        /// A default font set explicitly. While it is null, `DefaultFont` computes a default again
        /// on every read.
        /// </summary>
        Font _defaultFont;

        /// <summary>
        /// Lower-case font file extensions that `RegisterDirectory` accepts. Extensions are lowered
        /// before comparison, so ".TTF" matches too.
        /// </summary>
        static readonly string[] s_fontExtensions = { ".ttf", ".otf", ".ttc", ".otc", ".woff" };
        /// <summary>
        /// Guards the lazy creation of `s_systemFonts`, so that racing first readers build only one
        /// instance.
        /// </summary>
        static readonly object s_systemLock = new object();
        static SystemFontCollection s_systemFonts;

        public FontCollection()
        {
        }

        /// <summary>
        /// The fonts installed on this machine, read from the system font folders the first time
        /// they are asked for.
        /// </summary>
        public static SystemFontCollection SystemFonts
        {
            get
            {
                // The lock stays held while the constructor scans the font folders. A concurrent
                // first reader therefore waits for the full scan and never sees a half-filled
                // collection.
                lock (s_systemLock)
                {
                    if (s_systemFonts == null)
                        s_systemFonts = new SystemFontCollection();
                    return s_systemFonts;
                }
            }
        }

        #region registering
        /// <summary>
        /// Adds the fonts of the font files in the folder (and its subfolders when
        /// <paramref name="recursive"/> is true); files that are no fonts are skipped. Returns the
        /// count of fonts added.
        /// </summary>
        public int RegisterDirectory(string directory, bool recursive = true)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));
            // A folder that does not exist is not an error and adds nothing.
            if (!Directory.Exists(directory))
                return 0;
            // The file list is built and sorted ordinally, so registration order does not depend
            // on file system enumeration order. That order decides which of two equally scored
            // fonts is found first, and which font is first for `DefaultFont`.
            var files = new List<string>(Directory.EnumerateFiles(directory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
            files.Sort(StringComparer.Ordinal);
            int count = 0;
            foreach (var f in files)
            {
                // `Path.GetExtension` keeps the dot: "a.TTF" gives ".TTF", which lowers to ".ttf"
                // and matches. A file without an extension gives an empty string and is skipped.
                if (Array.IndexOf(s_fontExtensions, Path.GetExtension(f).ToLowerInvariant()) >= 0)
                    count += RegisterFont(f);
            }
            return count;
        }

        /// <summary>Adds the font (or the fonts of a collection) of the file; 0 when it is no font.</summary>
        public int RegisterFont(string fontPath)
        {
            // Fonts are parsed into a local list first, so a failure part way through adds
            // nothing. The lock is then held only for the `AddRange`.
            var list = new List<Font>();
            try
            {
                Font.CollectionFromFile(fontPath, list, false);
            }
            catch (Exception e) when (e is InvalidDataException || e is NotSupportedException || e is IOException
                || e is UnauthorizedAccessException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                return 0;
            }
            lock (_fonts)
                _fonts.AddRange(list);
            // A collection file yields one font per face; for example, a file with four faces
            // returns 4.
            return list.Count;
        }
        #endregion

        #region list
        public Font this[int index]
        {
            get { lock (_fonts) return _fonts[index]; }
            // Null is rejected here and in `Add`/`Insert`, so the lookups can read members of
            // every entry without null checks.
            set { lock (_fonts) _fonts[index] = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        public int Count
        {
            get { lock (_fonts) return _fonts.Count; }
        }

        public bool IsReadOnly => false;

        public void Add(Font item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            lock (_fonts)
                _fonts.Add(item);
        }

        public void Clear()
        {
            lock (_fonts)
                _fonts.Clear();
        }

        public bool Contains(Font item)
        {
            lock (_fonts)
                return _fonts.Contains(item);
        }

        public void CopyTo(Font[] array, int arrayIndex)
        {
            lock (_fonts)
                _fonts.CopyTo(array, arrayIndex);
        }

        public int IndexOf(Font item)
        {
            lock (_fonts)
                return _fonts.IndexOf(item);
        }

        public void Insert(int index, Font item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            lock (_fonts)
                _fonts.Insert(index, item);
        }

        public bool Remove(Font item)
        {
            lock (_fonts)
                return _fonts.Remove(item);
        }

        public void RemoveAt(int index)
        {
            lock (_fonts)
                _fonts.RemoveAt(index);
        }

        /// <summary>
        /// Enumerates a copy, so the collection may change during a foreach without breaking the
        /// enumerator. Such changes are simply not seen by that enumeration.
        /// </summary>
        public IEnumerator<Font> GetEnumerator() => Snapshot().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Copies the list under the lock. All the `Find`/`Select` lookups and the fallback search
        /// iterate such a copy.
        /// </summary>
        List<Font> Snapshot()
        {
            lock (_fonts)
                return new List<Font>(_fonts);
        }
        #endregion

        #region default font
        /// <summary>
        /// The font used when no other is found; unless set, the first regular font of a common
        /// sans serif family, else the first font of the collection.
        /// </summary>
        public Font DefaultFont
        {
            get
            {
                // An explicit value wins. Otherwise the result is recomputed on each read, so it
                // follows fonts added later.
                if (_defaultFont != null)
                    return _defaultFont;
                // Each family is looked up as regular (not bold, not italic) through the virtual
                // `FindFamilyName`. A `SystemFontCollection` therefore also tries its substitute
                // families here.
                foreach (var family in new[] { "Arial", "Liberation Sans", "DejaVu Sans", "Helvetica", "Segoe UI" })
                {
                    var f = FindFamilyName(family, false, false);
                    if (f != null)
                        return f;
                }
                // When none of the listed families is present, the first font in list order is
                // used; an empty collection gives null.
                var all = Snapshot();
                return all.Count > 0 ? all[0] : null;
            }
            // Setting null brings back the computed default.
            set => _defaultFont = value;
        }
        #endregion

        #region fallback fonts
        public Font[] GetFallbackFonts()
        {
            lock (_fallbackFonts)
                return _fallbackFonts.ToArray();
        }

        public void AppendFallbackFonts(params Font[] fonts)
        {
            if (fonts == null)
                return;
            // Null entries and fonts already present (by `Equals`) are skipped, so a font keeps
            // its first position.
            lock (_fallbackFonts)
                foreach (var f in fonts)
                    if (f != null && !_fallbackFonts.Contains(f))
                        _fallbackFonts.Add(f);
        }

        /// <summary>
        /// `List.Remove` drops only the first equal entry, which is all there is, since the append
        /// methods keep out duplicates.
        /// </summary>
        public void RemoveFallbackFonts(params Font[] fonts)
        {
            if (fonts == null)
                return;
            lock (_fallbackFonts)
                foreach (var f in fonts)
                    _fallbackFonts.Remove(f);
        }

        public void ClearFallbackFonts()
        {
            lock (_fallbackFonts)
                _fallbackFonts.Clear();
        }

        public string[] GetFallbackFontFamilies()
        {
            lock (_fallbackFamilies)
                return _fallbackFamilies.ToArray();
        }

        public void AppendFallbackFontFamilies(params string[] fontFamilyNames)
        {
            if (fontFamilyNames == null)
                return;
            lock (_fallbackFamilies)
                foreach (var n in fontFamilyNames)
                    if (!string.IsNullOrEmpty(n) && !_fallbackFamilies.Contains(n))
                        _fallbackFamilies.Add(n);
        }

        public void RemoveFallbackFontFamilies(params string[] fontFamilyNames)
        {
            if (fontFamilyNames == null)
                return;
            lock (_fallbackFamilies)
                foreach (var n in fontFamilyNames)
                    _fallbackFamilies.Remove(n);
        }

        public void ClearFallbackFontFamilies()
        {
            lock (_fallbackFamilies)
                _fallbackFamilies.Clear();
        }
        #endregion

        #region EUDC fonts
        public Font[] GetEudcFonts()
        {
            lock (_eudcFonts)
                return _eudcFonts.ToArray();
        }

        public void AppendEudcFonts(params Font[] fonts)
        {
            if (fonts == null)
                return;
            lock (_eudcFonts)
                foreach (var f in fonts)
                    if (f != null && !_eudcFonts.Contains(f))
                        _eudcFonts.Add(f);
        }

        public void RemoveEudcFonts(params Font[] fonts)
        {
            if (fonts == null)
                return;
            lock (_eudcFonts)
                foreach (var f in fonts)
                    _eudcFonts.Remove(f);
        }

        public void ClearEudcFonts()
        {
            lock (_eudcFonts)
                _eudcFonts.Clear();
        }
        #endregion

        #region finding
        /// <summary>
        /// Names are compared ignoring case. The first font in list order wins, and null is
        /// returned when none matches.
        /// </summary>
        public Font FindFullName(string fullFontName)
        {
            foreach (var f in Snapshot())
                if (string.Equals(f.FullFontName, fullFontName, StringComparison.OrdinalIgnoreCase))
                    return f;
            return null;
        }

        /// <summary>
        /// Both the full name and the file name must match, each compared ignoring case.
        /// </summary>
        public Font FindFullName(string fullFontName, string fontFileName)
        {
            foreach (var f in Snapshot())
                if (string.Equals(f.FullFontName, fullFontName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(f.FontFileName, fontFileName, StringComparison.OrdinalIgnoreCase))
                    return f;
            return null;
        }

        /// <summary>
        /// The font of the family that best matches the style: the exact bold and italic one,
        /// else the one that matches in italic, else in weight, else any of the family.
        /// </summary>
        public virtual Font FindFamilyName(string fontFamilyName, bool bold = false, bool italic = false)
        {
            // A null or empty name returns null without scanning.
            if (string.IsNullOrEmpty(fontFamilyName))
                return null;
            Font best = null;
            int bestScore = -1;
            foreach (var f in Snapshot())
            {
                // A font is a candidate when `MatchFontFamilyName` accepts the name, or when its
                // typographic family name equals the name ignoring case.
                if (!f.MatchFontFamilyName(fontFamilyName)
                    && !string.Equals(f.TypographicFamilyName, fontFamilyName, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Oblique counts as italic.
                bool fi = f.FontItalic || f.FontOblique;
                // An italic match scores 2 and a bold match 1, so slant outranks weight. For a
                // bold italic request, an Italic face scores 2, a Bold face 1 and a Bold Italic
                // face 3.
                int score = (fi == italic ? 2 : 0) + (f.FontBold == bold ? 1 : 0);
                // Between fonts of the same score the one nearest to a regular weight and width wins.
                if (score > bestScore || score == bestScore && best != null && Distance(f) < Distance(best))
                {
                    best = f;
                    bestScore = score;
                }
            }
            return best;

            // Distance is the gap from weight 700 (bold) or 400 (regular), plus 100 per
            // width-class step from 5. For a regular request, a 300-weight font of width 5 scores
            // 100 and beats a 400-weight font of width 3, which scores 200.
            int Distance(Font f) => Math.Abs(f.WeightClass - (bold ? 700 : 400)) + Math.Abs(f.WidthClass - 5) * 100;
        }

        /// <summary>The font of the first family of the list that the collection has.</summary>
        public Font FindFamilyName(string[] fontFamilyNames, bool bold = false, bool italic = false)
        {
            // A null array returns null. Null or empty names inside it get null from the
            // single-name overload and are passed over.
            if (fontFamilyNames == null)
                return null;
            foreach (var n in fontFamilyNames)
            {
                // Array order is the priority. Style is weighed only within a family, so a regular
                // face of an earlier family beats an exact bold face of a later one.
                var f = FindFamilyName(n, bold, italic);
                if (f != null)
                    return f;
            }
            return null;
        }

        public Font FindFileName(string fontFileName)
        {
            foreach (var f in Snapshot())
                if (string.Equals(f.FontFileName, fontFileName, StringComparison.OrdinalIgnoreCase))
                    return f;
            return null;
        }

        /// <summary>
        /// Both paths are made absolute against the current directory and compared
        /// case-sensitively. A relative and an absolute path to the same file therefore match,
        /// while paths that differ in case do not. Fonts without a path are skipped.
        /// </summary>
        public Font FindFontPath(string fontPath)
        {
            foreach (var f in Snapshot())
                if (f.FontPath != null && string.Equals(Path.GetFullPath(f.FontPath), Path.GetFullPath(fontPath), StringComparison.Ordinal))
                    return f;
            return null;
        }

        /// <summary>
        /// Works like `FindFontPath`, but over a copy of the EUDC list rather than the main list.
        /// </summary>
        public Font FindEudcByFontPath(string eudcFontPath)
        {
            foreach (var f in GetEudcFonts())
                if (f.FontPath != null && string.Equals(Path.GetFullPath(f.FontPath), Path.GetFullPath(eudcFontPath), StringComparison.Ordinal))
                    return f;
            return null;
        }

        /// <summary>
        /// Returns a fresh list. The two-argument overloads append to the caller's list without
        /// clearing it, so repeated calls accumulate results.
        /// </summary>
        public List<Font> SelectByFullName(string fullFontName)
        {
            var r = new List<Font>();
            SelectByFullName(fullFontName, r);
            return r;
        }

        public void SelectByFullName(string fullFontName, List<Font> res) =>
            Select(res, f => string.Equals(f.FullFontName, fullFontName, StringComparison.OrdinalIgnoreCase));

        public List<Font> SelectByFamilyName(string fontFamilyName)
        {
            var r = new List<Font>();
            SelectByFamilyName(fontFamilyName, r);
            return r;
        }

        /// <summary>
        /// Matches through `MatchFontFamilyName` only; unlike `FindFamilyName`, typographic names
        /// are not accepted here.
        /// </summary>
        public void SelectByFamilyName(string fontFamilyName, List<Font> res) => Select(res, f => f.MatchFontFamilyName(fontFamilyName));

        public List<Font> SelectByTypographicFamilyName(string typographicFamilyName)
        {
            var r = new List<Font>();
            SelectByTypographicFamilyName(typographicFamilyName, r);
            return r;
        }

        /// <summary>
        /// A font without a typographic family name is compared by its family name instead.
        /// </summary>
        public void SelectByTypographicFamilyName(string typographicFamilyName, List<Font> res) =>
            Select(res, f => string.Equals(f.TypographicFamilyName ?? f.FontFamilyName, typographicFamilyName, StringComparison.OrdinalIgnoreCase));

        public List<Font> SelectByFileName(string fontFileName)
        {
            var r = new List<Font>();
            SelectByFileName(fontFileName, r);
            return r;
        }

        public void SelectByFileName(string fontFileName, List<Font> res) =>
            Select(res, f => string.Equals(f.FontFileName, fontFileName, StringComparison.OrdinalIgnoreCase));

        public List<Font> SelectByFontPath(string fontPath)
        {
            var r = new List<Font>();
            SelectByFontPath(fontPath, r);
            return r;
        }

        public void SelectByFontPath(string fontPath, List<Font> res) =>
            Select(res, f => f.FontPath != null && string.Equals(Path.GetFullPath(f.FontPath), Path.GetFullPath(fontPath), StringComparison.Ordinal));

        public List<Font> SelectEudcByFontPath(string eudcFontPath)
        {
            var r = new List<Font>();
            SelectEudcByFontPath(eudcFontPath, r);
            return r;
        }

        /// <summary>
        /// Appends matches from a copy of the EUDC list, in that list's order.
        /// </summary>
        public void SelectEudcByFontPath(string eudcFontPath, List<Font> res)
        {
            foreach (var f in GetEudcFonts())
                if (f.FontPath != null && string.Equals(Path.GetFullPath(f.FontPath), Path.GetFullPath(eudcFontPath), StringComparison.Ordinal))
                    res.Add(f);
        }

        /// <summary>
        /// A null result list is rejected before scanning. Matches are appended in collection
        /// order.
        /// </summary>
        void Select(List<Font> res, Func<Font, bool> match)
        {
            if (res == null)
                throw new ArgumentNullException(nameof(res));
            foreach (var f in Snapshot())
                if (match(f))
                    res.Add(f);
        }
        #endregion

        #region fallback
        /// <summary>
        /// A font that has the code point: an EUDC font (when allowed), then the fallback fonts, the
        /// fonts of the fallback families, and the other fonts of the collection; among these, one
        /// that matches the style is preferred. Null when no font has it.
        /// </summary>
        public Font ChooseFallbackFont(int codePoint, Font baseFont, bool bold, bool italic, bool vertical = false, bool embeddable = false, bool allowEudc = false)
        {
            // A single code point becomes a one-element array, with begin and end index both 0.
            return ChooseFallbackFontForRange(new[] { codePoint }, 0, 0, baseFont, bold, italic, vertical, embeddable, allowEudc);
        }

        /// <summary>
        /// A fallback font that has all the code points from <paramref name="begIdx"/> to
        /// <paramref name="endIdx"/> (both included); see <see cref="ChooseFallbackFont"/>. A font
        /// without vertical metrics serves vertical text too (its glyphs are set upright).
        /// </summary>
        internal Font ChooseFallbackFontForRange(int[] codePoints, int begIdx, int endIdx, Font baseFont, bool bold, bool italic, bool vertical, bool embeddable, bool allowEudc = false)
        {
            // Rejects null (a fallback family that was not found), the base font itself (by
            // reference, since it is the font that lacked the character), and fonts that cannot be
            // embedded when embedding is required. The font must contain every code point from
            // begIdx to endIdx inclusive.
            bool Has(Font f)
            {
                if (f == null || ReferenceEquals(f, baseFont) || (embeddable && !f.CanEmbed))
                    return false;
                for (int i = begIdx; i <= endIdx; i++)
                    if (!f.ContainsCodePoint(codePoints[i]))
                        return false;
                return true;
            }

            // The tiers are searched in order: EUDC fonts, explicit fallback fonts, fallback
            // families, then the whole collection. The first font in a tier that passes `Has` is
            // returned. Style affects only the family lookup and the final tier.
            if (allowEudc)
                foreach (var f in GetEudcFonts())
                    if (Has(f))
                        return f;
            foreach (var f in GetFallbackFonts())
                if (Has(f))
                    return f;
            foreach (var family in GetFallbackFontFamilies())
            {
                var f = FindFamilyName(family, bold, italic);
                if (Has(f))
                    return f;
            }
            // In the final tier, a font matching both bold and italic is returned at once.
            // Otherwise the first font that passes is kept and returned, or null when no font has
            // the code points.
            Font any = null;
            foreach (var f in Snapshot())
            {
                if (!Has(f))
                    continue;
                if (f.FontBold == bold && (f.FontItalic || f.FontOblique) == italic)
                    return f;
                if (any == null)
                    any = f;
            }
            return any;
        }
        #endregion
    }

    /// <summary>
    /// The fonts installed on the machine: the fonts of the system and user font folders
    /// (/usr/share/fonts, /usr/local/share/fonts and ~/.fonts on Linux, the Windows Fonts folder,
    /// /Library/Fonts and /System/Library/Fonts on macOS).
    /// </summary>
    public sealed class SystemFontCollection : FontCollection
    {
        /// <summary>
        /// Registers each existing font folder with its subfolders. The constructor is internal,
        /// and in the shown code only `FontCollection.SystemFonts` creates an instance.
        /// </summary>
        internal SystemFontCollection()
        {
            foreach (var dir in GetFontDirectories())
                RegisterDirectory(dir, true);
        }

        /// <summary>
        /// Families installed under other names with the same metrics (as the machine's font
        /// configuration aliases them): a family that is not installed is looked up by these.
        /// </summary>
        static readonly Dictionary<string, string[]> s_substitutes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Times New Roman"] = new[] { "Liberation Serif", "Tinos", "DejaVu Serif" },
            ["Times"] = new[] { "Liberation Serif", "Tinos", "DejaVu Serif" },
            ["Arial"] = new[] { "Liberation Sans", "Arimo", "DejaVu Sans" },
            ["Helvetica"] = new[] { "Liberation Sans", "Arimo", "DejaVu Sans" },
            ["Courier New"] = new[] { "Liberation Mono", "Cousine", "DejaVu Sans Mono" },
            ["Courier"] = new[] { "Liberation Mono", "Cousine", "DejaVu Sans Mono" },
            ["Arial Narrow"] = new[] { "Liberation Sans Narrow" },
            ["Calibri"] = new[] { "Carlito", "Liberation Sans", "DejaVu Sans" },
            ["Cambria"] = new[] { "Caladea", "Liberation Serif", "DejaVu Serif" },
            ["Segoe UI"] = new[] { "DejaVu Sans", "Liberation Sans" },
            ["Verdana"] = new[] { "DejaVu Sans", "Liberation Sans" },
            ["Tahoma"] = new[] { "DejaVu Sans", "Liberation Sans" },
            ["Georgia"] = new[] { "DejaVu Serif", "Liberation Serif" },
        };

        /// <summary>The family's font, or (when it is not installed) the font of a metric-compatible family.</summary>
        public override Font FindFamilyName(string fontFamilyName, bool bold = false, bool italic = false)
        {
            // The requested family is tried first, and substitutes only when it yields nothing.
            // The null check is needed because `Dictionary.TryGetValue` throws on a null key. Keys
            // are matched ignoring case.
            var font = base.FindFamilyName(fontFamilyName, bold, italic);
            if (font != null || fontFamilyName == null || !s_substitutes.TryGetValue(fontFamilyName, out var subs))
                return font;
            foreach (var sub in subs)
            {
                // Calls the base lookup, not this override, so substitutes are not chained. They
                // are tried in their listed order, with the requested style.
                font = base.FindFamilyName(sub, bold, italic);
                if (font != null)
                    return font;
            }
            return null;
        }

        static IEnumerable<string> GetFontDirectories()
        {
            var dirs = new List<string>();
            // `Environment.GetFolderPath` returns an empty string where the platform has no such
            // folder, hence the check.
            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (!string.IsNullOrEmpty(windows))
                dirs.Add(windows);
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The Unix and macOS folders are listed on every platform. Folders that do not exist
            // are filtered out below.
            dirs.Add("/usr/share/fonts");
            dirs.Add("/usr/local/share/fonts");
            dirs.Add("/Library/Fonts");
            dirs.Add("/System/Library/Fonts");
            if (!string.IsNullOrEmpty(home))
            {
                dirs.Add(Path.Combine(home, ".fonts"));
                dirs.Add(Path.Combine(home, ".local", "share", "fonts"));
                dirs.Add(Path.Combine(home, "Library", "Fonts"));
            }
            // Repeated paths are yielded once, compared ordinally. Existence is checked lazily,
            // when the sequence is enumerated.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var d in dirs)
                if (seen.Add(d) && Directory.Exists(d))
                    yield return d;
        }
    }
}
