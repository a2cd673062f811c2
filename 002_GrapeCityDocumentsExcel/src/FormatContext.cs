using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The culture a workbook formats, parses and compares with: a .NET culture (ch) with the
    /// spreadsheet's own data beside it: the built-in number formats by id (cp, StandardFormats:
    /// index i holds the code of format id i + 1, as the style sheet loads them from slot 1 on),
    /// the culture's own codes for the locale-dependent ids (CustomFormatCodes), the separators of
    /// numbers and lists, and the East Asian traits the date parser, sheet names and text widths
    /// follow. One instance per culture name (FromCulture, FromName); e/Invariant is the invariant culture, whose
    /// built-in formats are those of en-US.
    /// </summary>
    internal sealed class FormatContext : IFormatProvider
    {
        /// <summary>The Windows language ids (LCIDs) the code tells apart.</summary>
        public enum LanguageCodeId
        {
            Invariant = 0x007F,
            zh_TW = 0x0404,
            en_US = 0x0409,
            ja_JP = 0x0411,
            ko_KR = 0x0412,
            zh_CN = 0x0804,
            en_GB = 0x0809,
            zh_HK = 0x0C04,
            en_AU = 0x0C09,
            zh_MO = 0x1404,
        }

        /// <summary>
        /// Finds text in text under the culture's comparison rules (d: the index of value in source,
        /// or -1).
        /// </summary>
        internal sealed class TextComparer
        {
            private readonly CompareInfo compareInfo;

            internal TextComparer(CompareInfo compareInfo)
            {
                this.compareInfo = compareInfo;
            }

            public int d(string source, string value, CompareOptions options)
            {
                return this.compareInfo.IndexOf(source, value, options);
            }

            public int Compare(string x, string y, CompareOptions options)
            {
                return this.compareInfo.Compare(x, y, options);
            }

            /// <summary>The culture's plain order of two strings (pivot items, sorting).</summary>
            public int Compare(string x, string y)
            {
                return this.compareInfo.Compare(x, y, CompareOptions.None);
            }

            public int c(string x, string y)
            {
                return this.Compare(x, y);
            }
        }

        /// <summary>The separator of list items (function arguments) of the culture (d).</summary>
        internal sealed class ListSeparatorInfo
        {
            internal ListSeparatorInfo(string separator)
            {
                this.d = separator;
            }

            public string d { get; }
        }

        private static readonly ConcurrentDictionary<string, FormatContext> Instances = new ConcurrentDictionary<string, FormatContext>(StringComparer.OrdinalIgnoreCase);

        private static readonly FormatContext InvariantInstance = new FormatContext(CultureInfo.InvariantCulture);

        private readonly CultureInfo culture;
        private readonly string[] standardFormats;
        private readonly Dictionary<int, string> customFormatCodes;
        private NumberFormatProvider numberFormat;
        private CultureTextInfo textInfo;

        private FormatContext(CultureInfo culture)
        {
            this.culture = culture;
            this.standardFormats = BuildStandardFormats(culture, out this.customFormatCodes);
        }

        /// <summary>The invariant culture (formats as en-US); files are written with it.</summary>
        public static FormatContext e
        {
            get { return InvariantInstance; }
        }

        public static FormatContext Invariant
        {
            get { return InvariantInstance; }
        }

        /// <summary>The invariant culture, under the name the JSON writer reads.</summary>
        public static FormatContext Culture
        {
            get { return InvariantInstance; }
        }

        public static NumberFormatInfo InvariantFormat
        {
            get { return NumberFormatInfo.InvariantInfo; }
        }

        public static CultureInfo InvariantCultureInfo
        {
            get { return CultureInfo.InvariantCulture; }
        }

        public static CultureInfo InvariantCulture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        public static CultureInfo CurrentCulture
        {
            get { return CultureInfo.CurrentCulture; }
        }

        /// <summary>The culture of the thread, read anew on each call.</summary>
        public static FormatContext Current
        {
            get { return FromCulture(CultureInfo.CurrentCulture); }
        }

        /// <summary>The platform default: the culture of the thread.</summary>
        public static FormatContext Default
        {
            get { return Current; }
        }

        /// <summary>The culture a shape renderer falls back to when it is given none.</summary>
        public static FormatContext f
        {
            get { return Current; }
        }

        /// <summary>The context of a .NET culture (one per culture name).</summary>
        public static FormatContext FromCulture(CultureInfo culture)
        {
            if (culture == null || culture.Name.Length == 0)
            {
                return InvariantInstance;
            }
            return Instances.GetOrAdd(culture.Name, _ => new FormatContext(culture));
        }

        /// <summary>The context of a culture by name, such as "en-US".</summary>
        public static FormatContext FromName(string name)
        {
            return FromCulture(CultureInfo.GetCultureInfo(name));
        }

        /// <summary>The .NET culture.</summary>
        public CultureInfo ch
        {
            get { return this.culture; }
        }

        public CultureInfo Info
        {
            get { return this.culture; }
        }

        /// <summary>The culture's language tag, such as "ja-JP" (empty for the invariant culture).</summary>
        public string LanguageTag
        {
            get { return this.culture.Name; }
        }

        /// <summary>The culture's name, such as "ja-JP" (empty for the invariant culture).</summary>
        public string k
        {
            get { return this.culture.Name; }
        }

        public LanguageCodeId LanguageCode
        {
            get { return this.culture.Name.Length == 0 ? LanguageCodeId.Invariant : (LanguageCodeId)this.culture.LCID; }
        }

        public LanguageCodeId cl
        {
            get { return this.LanguageCode; }
        }

        /// <summary>Japanese, Chinese or Korean: dates read with East Asian forms, full-width text.</summary>
        public bool IsEastAsian
        {
            get
            {
                string language = this.culture.TwoLetterISOLanguageName;
                return language == "ja" || language == "zh" || language == "ko";
            }
        }

        public bool ck
        {
            get { return this.IsEastAsian; }
        }

        public bool co
        {
            get { return this.culture.TwoLetterISOLanguageName == "ja"; }
        }

        /// <summary>Whether the culture's ANSI code page has double-byte characters.</summary>
        public bool SupportsDoubleByte
        {
            get { return !CultureTextInfo.IsSingleByteCode(this.culture.TextInfo); }
        }

        /// <summary>Whether shapes take OpenType fonts before others when a font is looked up.</summary>
        public bool cn { get; set; }

        public NumberFormatInfo NumberFormat
        {
            get { return this.culture.NumberFormat; }
        }

        public Calendar Calendar
        {
            get { return this.culture.Calendar; }
        }

        public CompareInfo CompareInfo
        {
            get { return this.culture.CompareInfo; }
        }

        public CultureTextInfo TextInfo
        {
            get { return this.textInfo ?? (this.textInfo = CultureTextInfo.Create(this.culture.TextInfo)); }
        }

        public TextComparer h
        {
            get { return new TextComparer(this.culture.CompareInfo); }
        }

        /// <summary>The number separators and currency of the culture.</summary>
        public NumberFormatProvider i
        {
            get { return this.numberFormat ?? (this.numberFormat = NumberFormatProvider.Create(this.culture.NumberFormat)); }
        }

        public ListSeparatorInfo j
        {
            get { return new ListSeparatorInfo(this.culture.TextInfo.ListSeparator); }
        }

        /// <summary>The codes of the built-in number formats: index i is format id i + 1.</summary>
        public string[] cp
        {
            get { return this.standardFormats; }
        }

        public string[] StandardFormats
        {
            get { return this.standardFormats; }
        }

        /// <summary>
        /// The culture's codes of the locale-dependent built-in ids, written out with the styles;
        /// null when the culture uses the codes of en-US.
        /// </summary>
        public Dictionary<int, string> CustomFormatCodes
        {
            get { return this.customFormatCodes; }
        }

        /// <summary>The number format id a style's format index is written under.</summary>
        public int GetNumberFormatId(int formatIndex)
        {
            return formatIndex;
        }

        public int dt(int formatIndex)
        {
            return this.GetNumberFormatId(formatIndex);
        }

        public object GetFormat(Type formatType)
        {
            return this.culture.GetFormat(formatType);
        }

        public static implicit operator CultureInfo(FormatContext context)
        {
            return context?.culture;
        }

        public override string ToString()
        {
            return this.culture.Name;
        }

        // Built-in number formats of the spreadsheet file format by id (ids 1 to 49; the ids
        // without a code in en-US stay null). Ids 5 to 8 carry the culture's currency symbol.
        private static string[] BuildStandardFormats(CultureInfo culture, out Dictionary<int, string> customCodes)
        {
            string[] formats = new string[49];
            void Set(int id, string code) => formats[id - 1] = code;
            bool invariant = culture.Name.Length == 0;
            string symbol = invariant ? "$" : culture.NumberFormat.CurrencySymbol;
            string currency = "\"" + symbol.Replace("\"", "\"\"") + "\"";
            Set(1, "0");
            Set(2, "0.00");
            Set(3, "#,##0");
            Set(4, "#,##0.00");
            Set(5, currency + "#,##0_);\\(" + currency + "#,##0\\)");
            Set(6, currency + "#,##0_);[Red]\\(" + currency + "#,##0\\)");
            Set(7, currency + "#,##0.00_);\\(" + currency + "#,##0.00\\)");
            Set(8, currency + "#,##0.00_);[Red]\\(" + currency + "#,##0.00\\)");
            Set(9, "0%");
            Set(10, "0.00%");
            Set(11, "0.00E+00");
            Set(12, "# ?/?");
            Set(13, "# ??/??");
            Set(14, "m/d/yyyy");
            Set(15, "d-mmm-yy");
            Set(16, "d-mmm");
            Set(17, "mmm-yy");
            Set(18, "h:mm AM/PM");
            Set(19, "h:mm:ss AM/PM");
            Set(20, "h:mm");
            Set(21, "h:mm:ss");
            Set(22, "m/d/yyyy h:mm");
            Set(37, "#,##0_);\\(#,##0\\)");
            Set(38, "#,##0_);[Red]\\(#,##0\\)");
            Set(39, "#,##0.00_);\\(#,##0.00\\)");
            Set(40, "#,##0.00_);[Red]\\(#,##0.00\\)");
            Set(41, "_(* #,##0_);_(* \\(#,##0\\);_(* \"-\"_);_(@_)");
            Set(42, "_(" + currency + "* #,##0_);_(" + currency + "* \\(#,##0\\);_(" + currency + "* \"-\"_);_(@_)");
            Set(43, "_(* #,##0.00_);_(* \\(#,##0.00\\);_(* \"-\"??_);_(@_)");
            Set(44, "_(" + currency + "* #,##0.00_);_(" + currency + "* \\(#,##0.00\\);_(" + currency + "* \"-\"??_);_(@_)");
            Set(45, "mm:ss");
            Set(46, "[h]:mm:ss");
            Set(47, "mm:ss.0");
            Set(48, "##0.0E+0");
            Set(49, "@");
            for (int id = 23; id <= 36; id++)
            {
                // ids 23 to 36 have no code of their own in this culture: they show as General.
                Set(id, "General");
            }
            customCodes = null;
            if (symbol != "$")
            {
                // A file read elsewhere shows ids 5 to 8 in its reader's currency: the codes are
                // written out so the culture's currency stays.
                customCodes = new Dictionary<int, string>();
                foreach (int id in new[] { 5, 6, 7, 8, 42, 44 })
                {
                    customCodes[id] = formats[id - 1];
                }
            }
            return formats;
        }
    }
}
