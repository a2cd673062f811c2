/*
 * Answers per-code-point Unicode property queries for text layout, such as bidi class, joining,
 * widths, general category, break classes, script, vertical orientation, bracket partners and
 * whitespace tests. Most lookups ask a table read from an embedded assembly resource. When that
 * table has no entry, they fall back to hard-coded ranges or one fixed default value. The static
 * constructor first builds the reverse script map and the two line-break flag arrays from the
 * inline data, then loads every resource table, so no lookup works until class initialization has
 * finished. Script data goes through two position-indexed arrays, unicodeScriptCodes and
 * scriptTagCodes. No method here writes shared state after initialization.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Reflection;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// Every member is static, so the tables are process-wide and are built once by the type
    /// initializer on first use of the class.
    /// </summary>
    internal static class CharacterProperties
    {
        #region データ

        /// <summary>
        /// Ascending, non-overlapping code point ranges. GetVerticalOrientation consults them only
        /// after verticalOrientationTable has no entry: a hit yields U and a miss yields R.
        /// Neighbours that touch, such as 77824–82943 and 82944–83583, are kept as separate entries
        /// rather than merged.
        /// </summary>
        private static readonly CodePointRangeTable verticalUprightRanges = new CodePointRangeTable(new CodePointRange[]
        {
            new CodePointRange(6320, 6399),
            new CodePointRange(8293, 8293),
            new CodePointRange(8528, 8591),
            new CodePointRange(9216, 9311),
            new CodePointRange(11192, 11263),
            new CodePointRange(11904, 42191),
            new CodePointRange(43360, 43391),
            new CodePointRange(44032, 55295),
            new CodePointRange(57344, 64255),
            new CodePointRange(65040, 65055),
            new CodePointRange(65104, 65135),
            new CodePointRange(65511, 65511),
            new CodePointRange(65520, 65528),
            new CodePointRange(71040, 71167),
            new CodePointRange(72192, 72367),
            new CodePointRange(77824, 82943),
            new CodePointRange(82944, 83583),
            new CodePointRange(94176, 101119),
            new CodePointRange(101120, 101759),
            new CodePointRange(110576, 110591),
            new CodePointRange(110848, 110959),
            new CodePointRange(110960, 111359),
            new CodePointRange(118528, 118735),
            new CodePointRange(118784, 119295),
            new CodePointRange(119520, 119551),
            new CodePointRange(119552, 119679),
            new CodePointRange(120832, 121519),
            new CodePointRange(126976, 127231),
            new CodePointRange(127232, 127743),
            new CodePointRange(128640, 129023),
            new CodePointRange(129280, 129535),
            new CodePointRange(129536, 129791),
            new CodePointRange(131072, 196605),
            new CodePointRange(196608, 262141),
            new CodePointRange(983040, 1048573),
            new CodePointRange(1048576, 1114109),
        });

        /// <summary>
        /// Queried only by IsEmojiPresentation. Like every field below it, it stays null until
        /// LoadTables assigns it near the end of the static constructor.
        /// </summary>
        private static CodePointRangeTable emojiPresentationRanges;
        /// <summary>
        /// Read nowhere in this class; it is only handed out through PrimaryTable.
        /// </summary>
        private static SortedTable primaryTable;
        /// <summary>
        /// Read nowhere in this class; it is only handed out through SecondaryTable.
        /// </summary>
        private static SortedTable secondaryTable;
        /// <summary>
        /// Shared by IsBidiBracket, IsDefaultBidiClass and GetBidiClass. A miss here is what sends
        /// GetBidiClass to its hard-coded range fallbacks.
        /// </summary>
        private static CodePointTable bidiClassTable;
        /// <summary>
        /// A code point with no entry gets combining class 0 from GetCombiningClass.
        /// </summary>
        private static CodePointTable combiningClassTable;
        private static CodePointTable joiningGroupTable;
        private static CodePointTable joiningTypeTable;
        /// <summary>
        /// Unlike most tables, read through its two-argument accessor a(index, codePoint), which
        /// also receives the code point.
        /// </summary>
        private static CodePointTable eastAsianWidthTable;
        /// <summary>
        /// Used only as a membership test by IsIdeographicVariant; the stored values are not read.
        /// </summary>
        private static CodePointTable ideographicVariantTable;
        /// <summary>
        /// Read like eastAsianWidthTable through a(index, codePoint). Absent code points become Cn.
        /// </summary>
        private static CodePointTable generalCategoryTable;
        /// <summary>
        /// Its values are cast to GraphemeBreakProperty, not to a separate word-break type.
        /// </summary>
        private static CodePointTable wordBreakTable;
        private static CodePointTable graphemeBreakTable;
        /// <summary>
        /// Read through a(index, codePoint). GetLineBreakingClass has its own range fallbacks for
        /// misses.
        /// </summary>
        private static CodePointTable lineBreakingTable;
        /// <summary>
        /// Exposed only through ScriptTrieTable; no lookup in this class reads it.
        /// </summary>
        private static ScriptTrie scriptTrie;
        /// <summary>
        /// GetScriptCode builds a 16-bit ScriptCode from two bytes of each entry rather than
        /// reading one byte.
        /// </summary>
        private static CodePointTable scriptCodeTable;
        /// <summary>
        /// Each entry's c value is an index into unicodeScriptCodes, not a ScriptCode itself.
        /// </summary>
        private static CodePointTable scriptIndexTable;
        /// <summary>
        /// Checked before verticalUprightRanges, so a table entry always wins over the inline
        /// ranges.
        /// </summary>
        private static CodePointTable verticalOrientationTable;
        /// <summary>
        /// A miss leaves GetEastAsianClass at its initial value v.
        /// </summary>
        private static CodePointTable eastAsianClassTable;

        #endregion

        #region UnicodeScript配列

        /// <summary>
        /// Position-indexed: GetScriptCodeByIndex uses the c value stored in scriptIndexTable as
        /// the array index, so reordering the literals changes the result for every script after
        /// the change. WithLength sizes the array to the number of UnicodeScript names. If the enum
        /// has more names than literals, the extra slots hold the enum default value. If it has
        /// fewer, the trailing literals are cut off.
        /// </summary>
        private static readonly Text.ScriptCode[] unicodeScriptCodes = WithLength(new Text.ScriptCode[]
        {
            Text.ScriptCode.Adlm,   //  Adlam
            Text.ScriptCode.Aghb,   //  Caucasian_Albanian

            Text.ScriptCode.Ahom,   //  Ahom
            Text.ScriptCode.Arab,   //  Arabic
            Text.ScriptCode.Armi,   //  Imperial_Aramaic

            Text.ScriptCode.Armn,   //  Armenian
            Text.ScriptCode.Avst,   //  Avestan
            Text.ScriptCode.Bali,   //  Balinese
            Text.ScriptCode.Bamu,   //  Bamum
            Text.ScriptCode.Bass,   //  Bassa_Vah
            Text.ScriptCode.Batk,   //  Batak
            Text.ScriptCode.Beng,   //  Bengali
            Text.ScriptCode.Bhks,   //  Bhaiksuki
            Text.ScriptCode.Bopo,   //  Bopomofo
            Text.ScriptCode.Brah,   //  Brahmi
            Text.ScriptCode.Brai,   //  Braille
            Text.ScriptCode.Bugi,   //  Buginese
            Text.ScriptCode.Buhd,   //  Buhid
            Text.ScriptCode.Cakm,   //  Chakma
            Text.ScriptCode.Cans,   //  Canadian_Aboriginal

            Text.ScriptCode.Cari,   //  Carian
            Text.ScriptCode.Cham,   //  Cham
            Text.ScriptCode.Cher,   //  Cherokee
            Text.ScriptCode.Chrs,   //  Chorasmian
            Text.ScriptCode.Copt,   //  Coptic

            Text.ScriptCode.Cpmn,   //  Cypro_Minoan
            Text.ScriptCode.Cprt,   //  Cypriot
            Text.ScriptCode.Cyrl,   //  Cyrillic
            Text.ScriptCode.Deva,   //  Devanagari
            Text.ScriptCode.Diak,   //  Dives_Akuru

            Text.ScriptCode.Dogr,   //  Dogra
            Text.ScriptCode.Dsrt,   //  Deseret
            Text.ScriptCode.Dupl,   //  Duployan
            Text.ScriptCode.Egyp,   //  Egyptian_Hieroglyphs
            Text.ScriptCode.Elba,   //  Elbasan

            Text.ScriptCode.Elym,   //  Elymaic
            Text.ScriptCode.Ethi,   //  Ethiopic
            Text.ScriptCode.Gara,   //  Garay
            Text.ScriptCode.Geor,   //  Georgian
            Text.ScriptCode.Glag,   //  Glagolitic

            Text.ScriptCode.Gong,   //  Gunjala_Gondi
            Text.ScriptCode.Gonm,   //  Masaram_Gondi
            Text.ScriptCode.Goth,   //  Gothic
            Text.ScriptCode.Gran,   //  Grantha
            Text.ScriptCode.Grek,   //  Greek

            Text.ScriptCode.Gujr,   //  Gujarati
            Text.ScriptCode.Gukh,   //  Gukh
            Text.ScriptCode.Guru,   //  Gurmukhi
            Text.ScriptCode.Hang,   //  Hangul
            Text.ScriptCode.Hani,   //  Han

            Text.ScriptCode.Hano,   //  Hanunoo
            Text.ScriptCode.Hatr,   //  Hatran
            Text.ScriptCode.Hebr,   //  Hebrew
            Text.ScriptCode.Hira,   //  Hiragana
            Text.ScriptCode.Hluw,   //  Anatolian_Hieroglyphs
            Text.ScriptCode.Hmng,   //  Pahawh_Hmong

            Text.ScriptCode.Hmnp,   //  Nyiakeng_Puachue_Hmong
            Text.ScriptCode.Hrkt,   //  Katakana_Or_Hiragana
            Text.ScriptCode.Hung,   //  Old_Hungarian
            Text.ScriptCode.Ital,   //  Old_Italic
            Text.ScriptCode.Java,   //  Javanese
            Text.ScriptCode.Kali,   //  Kayah_Li

            Text.ScriptCode.Kana,   //  Katakana
            Text.ScriptCode.Kawi,   //  Kawi
            Text.ScriptCode.Khar,   //  Kharoshthi
            Text.ScriptCode.Khmr,   //  Khmer
            Text.ScriptCode.Khoj,   //  Khojki

            Text.ScriptCode.Kits,   //  Khitan_Small_Script
            Text.ScriptCode.Knda,   //  Kannada
            Text.ScriptCode.Krai,   //  Kirat_Rai
            Text.ScriptCode.Kthi,   //  Kaithi
            Text.ScriptCode.Lana,   //  Tai_Tham

            Text.ScriptCode.Laoo,   //  Lao
            Text.ScriptCode.Latn,   //  Latin
            Text.ScriptCode.Lepc,   //  Lepcha
            Text.ScriptCode.Limb,   //  Limbu
            Text.ScriptCode.Lina,   //  Linear_A

            Text.ScriptCode.Linb,   //  Linear_B
            Text.ScriptCode.Lisu,   //  Lisu
            Text.ScriptCode.Lyci,   //  Lycian
            Text.ScriptCode.Lydi,   //  Lydian
            Text.ScriptCode.Mahj,   //  Mahajani

            Text.ScriptCode.Maka,   //  Makasar
            Text.ScriptCode.Mand,   //  Mandaic
            Text.ScriptCode.Mani,   //  Manichaean
            Text.ScriptCode.Marc,   //  Marchen
            Text.ScriptCode.Medf,   //  Medefaidrin

            Text.ScriptCode.Mend,   //  Mende_Kikakui
            Text.ScriptCode.Merc,   //  Meroitic_Cursive
            Text.ScriptCode.Mero,   //  Meroitic_Hieroglyphs
            Text.ScriptCode.Mlym,   //  Malayalam
            Text.ScriptCode.Modi,   //  Modi

            Text.ScriptCode.Mong,   //  Mongolian
            Text.ScriptCode.Mroo,   //  Mro
            Text.ScriptCode.Mtei,   //  Meetei_Mayek
            Text.ScriptCode.Mult,   //  Multani
            Text.ScriptCode.Mymr,   //  Myanmar

            Text.ScriptCode.Nagm,   //  Nag_Mundari
            Text.ScriptCode.Nand,   //  Nandinagari
            Text.ScriptCode.Narb,   //  Old_North_Arabian
            Text.ScriptCode.Nbat,   //  Nabataean
            Text.ScriptCode.Newa,   //  Newa

            Text.ScriptCode.Nkoo,   //  Nko
            Text.ScriptCode.Nshu,   //  Nushu
            Text.ScriptCode.Ogam,   //  Ogham
            Text.ScriptCode.Olck,   //  Ol_Chiki
            Text.ScriptCode.Onao,   //  Ol_Onal

            Text.ScriptCode.Orkh,   //  Old_Turkic
            Text.ScriptCode.Orya,   //  Oriya
            Text.ScriptCode.Osge,   //  Osage
            Text.ScriptCode.Osma,   //  Osmanya
            Text.ScriptCode.Ougr,   //  Old_Uyghur

            Text.ScriptCode.Palm,   //  Palmyrene
            Text.ScriptCode.Pauc,   //  Pau_Cin_Hau
            Text.ScriptCode.Perm,   //  Old_Permic
            Text.ScriptCode.Phag,   //  Phags_Pa
            Text.ScriptCode.Phli,   //  Inscriptional_Pahlavi

            Text.ScriptCode.Phlp,   //  Psalter_Pahlavi
            Text.ScriptCode.Phnx,   //  Phoenician
            Text.ScriptCode.Plrd,   //  Miao
            Text.ScriptCode.Prti,   //  Inscriptional_Parthian
            Text.ScriptCode.Rjng,   //  Rejang

            Text.ScriptCode.Rohg,   //  Hanifi_Rohingya
            Text.ScriptCode.Runr,   //  Runic
            Text.ScriptCode.Samr,   //  Samaritan
            Text.ScriptCode.Sarb,   //  Old_South_Arabian
            Text.ScriptCode.Saur,   //  Saurashtra

            Text.ScriptCode.Sgnw,   //  SignWriting
            Text.ScriptCode.Shaw,   //  Shavian
            Text.ScriptCode.Shrd,   //  Sharada
            Text.ScriptCode.Sidd,   //  Siddham
            Text.ScriptCode.Sind,   //  Khudawadi

            Text.ScriptCode.Sinh,   //  Sinhala
            Text.ScriptCode.Sogd,   //  Sogdian
            Text.ScriptCode.Sogo,   //  Old_Sogdian
            Text.ScriptCode.Sora,   //  Sora_Sompeng
            Text.ScriptCode.Soyo,   //  Soyombo

            Text.ScriptCode.Sund,   //  Sundanese
            Text.ScriptCode.Sunu,   //  Sunuwar
            Text.ScriptCode.Sylo,   //  Syloti_Nagri
            Text.ScriptCode.Syrc,   //  Syriac
            Text.ScriptCode.Tagb,   //  Tagbanwa

            Text.ScriptCode.Takr,   //  Takri
            Text.ScriptCode.Tale,   //  Tai_Le
            Text.ScriptCode.Talu,   //  New_Tai_Lue
            Text.ScriptCode.Taml,   //  Tamil
            Text.ScriptCode.Tang,   //  Tangut

            Text.ScriptCode.Tavt,   //  Tai_Viet
            Text.ScriptCode.Telu,   //  Telugu
            Text.ScriptCode.Tfng,   //  Tifinagh
            Text.ScriptCode.Tglg,   //  Tagalog
            Text.ScriptCode.Thaa,   //  Thaana

            Text.ScriptCode.Thai,   //  Thai
            Text.ScriptCode.Tibt,   //  Tibetan
            Text.ScriptCode.Tirh,   //  Tirhuta
            Text.ScriptCode.Tnsa,   //  Tangsa
            Text.ScriptCode.Todr,   //  Todhri

            Text.ScriptCode.Toto,   //  Toto
            Text.ScriptCode.Tutg,   //  Tulu_Tigalari
            Text.ScriptCode.Ugar,   //  Ugaritic
            Text.ScriptCode.Vaii,   //  Vai
            Text.ScriptCode.Vith,   //  Vithkuqi

            Text.ScriptCode.Wara,   //  Warang_Citi
            Text.ScriptCode.Wcho,   //  Wancho
            Text.ScriptCode.Xpeo,   //  Old_Persian
            Text.ScriptCode.Xsux,   //  Cuneiform
            Text.ScriptCode.Yezi,   //  Yezidi

            Text.ScriptCode.Yiii,   //  Yi
            Text.ScriptCode.Zanb,   //  Zanabazar_Square
            Text.ScriptCode.Inherited, //  Inherited
            Text.ScriptCode.Common,    //  Common
            Text.ScriptCode.Unknown,   //  Unknown
        }, Enum.GetNames(typeof(Text.UnicodeScript)).Length);

        /// <summary>
        /// Maps a ScriptTag numeric value to a ScriptCode by position. GetScriptCodeByTag reads
        /// slot (int)tag, and the static constructor casts each slot index back to ScriptTag, so
        /// inserting or removing one entry shifts every later tag. Beng, Deva, Gujr, Guru, Knda,
        /// Mlym, Mymr, Orya, Taml and Telu each appear twice, and Zxxx fills four slots. That is
        /// why the constructor skips exactly these codes when it builds the reverse map.
        /// </summary>
        private static readonly Text.ScriptCode[] scriptTagCodes = WithLength(new Text.ScriptCode[]
        {
            Text.ScriptCode.Zxxx,
            Text.ScriptCode.Zxxx,

            Text.ScriptCode.Adlm,
            Text.ScriptCode.Aghb,
            Text.ScriptCode.Ahom,
            Text.ScriptCode.Arab,
            Text.ScriptCode.Armi,

            Text.ScriptCode.Armn,
            Text.ScriptCode.Avst,
            Text.ScriptCode.Bali,
            Text.ScriptCode.Bamu,
            Text.ScriptCode.Bass,
            Text.ScriptCode.Batk,
            Text.ScriptCode.Beng,
            Text.ScriptCode.Bhks,
            Text.ScriptCode.Beng,
            Text.ScriptCode.Bopo,
            Text.ScriptCode.Brah,
            Text.ScriptCode.Brai,
            Text.ScriptCode.Bugi,
            Text.ScriptCode.Buhd,

            Text.ScriptCode.Zxxx,
            Text.ScriptCode.Cakm,
            Text.ScriptCode.Cans,

            Text.ScriptCode.Cari,
            Text.ScriptCode.Cham,
            Text.ScriptCode.Cher,
            Text.ScriptCode.Chis,
            Text.ScriptCode.Chrs,
            Text.ScriptCode.Copt,
            Text.ScriptCode.Cpmn,
            Text.ScriptCode.Cprt,
            Text.ScriptCode.Cyrl,
            Text.ScriptCode.Deva,
            Text.ScriptCode.Deva,

            Text.ScriptCode.Diak,
            Text.ScriptCode.Dogr,
            Text.ScriptCode.Dsrt,
            Text.ScriptCode.Dupl,
            Text.ScriptCode.Egyp,
            Text.ScriptCode.Elba,
            Text.ScriptCode.Elym,
            Text.ScriptCode.Ethi,
            Text.ScriptCode.Gara,
            Text.ScriptCode.Geor,
            Text.ScriptCode.Gujr,

            Text.ScriptCode.Glag,
            Text.ScriptCode.Gong,
            Text.ScriptCode.Gonm,
            Text.ScriptCode.Goth,
            Text.ScriptCode.Gran,
            Text.ScriptCode.Grek,
            Text.ScriptCode.Gujr,
            Text.ScriptCode.Gukh,
            Text.ScriptCode.Guru,
            Text.ScriptCode.Guru,
            Text.ScriptCode.Hang,

            Text.ScriptCode.Hani,
            Text.ScriptCode.Hano,
            Text.ScriptCode.Hatr,
            Text.ScriptCode.Hebr,
            Text.ScriptCode.Hluw,
            Text.ScriptCode.Hmng,
            Text.ScriptCode.Hmnp,
            Text.ScriptCode.Hung,
            Text.ScriptCode.Ital,
            Text.ScriptCode.Jamo,

            Text.ScriptCode.Java,
            Text.ScriptCode.Kali,
            Text.ScriptCode.Hrkt,
            Text.ScriptCode.Kawi,
            Text.ScriptCode.Khar,
            Text.ScriptCode.Khmr,
            Text.ScriptCode.Khoj,
            Text.ScriptCode.Kits,
            Text.ScriptCode.Knda,
            Text.ScriptCode.Knda,
            Text.ScriptCode.Krai,

            Text.ScriptCode.Kthi,
            Text.ScriptCode.Lana,
            Text.ScriptCode.Laoo,
            Text.ScriptCode.Latn,
            Text.ScriptCode.Lepc,
            Text.ScriptCode.Limb,
            Text.ScriptCode.Lina,
            Text.ScriptCode.Linb,
            Text.ScriptCode.Lisu,
            Text.ScriptCode.Lyci,
            Text.ScriptCode.Lydi,

            Text.ScriptCode.Mahj,
            Text.ScriptCode.Maka,
            Text.ScriptCode.Mand,
            Text.ScriptCode.Mani,
            Text.ScriptCode.Marc,
            Text.ScriptCode.Zmth,
            Text.ScriptCode.Medf,
            Text.ScriptCode.Mend,
            Text.ScriptCode.Merc,
            Text.ScriptCode.Mero,
            Text.ScriptCode.Mlym,

            Text.ScriptCode.Mlym,
            Text.ScriptCode.Modi,
            Text.ScriptCode.Mong,
            Text.ScriptCode.Mroo,
            Text.ScriptCode.Mtei,
            Text.ScriptCode.Mult,
            Text.ScriptCode.Zxxx,
            Text.ScriptCode.Mymr,
            Text.ScriptCode.Mymr,
            Text.ScriptCode.Nagm,
            Text.ScriptCode.Nand,
            Text.ScriptCode.Narb,

            Text.ScriptCode.Nbat,
            Text.ScriptCode.Newa,
            Text.ScriptCode.Nkoo,
            Text.ScriptCode.Nshu,
            Text.ScriptCode.Ogam,
            Text.ScriptCode.Olck,
            Text.ScriptCode.Onao,
            Text.ScriptCode.Orkh,
            Text.ScriptCode.Orya,
            Text.ScriptCode.Orya,
            Text.ScriptCode.Osge,

            Text.ScriptCode.Osma,
            Text.ScriptCode.Ougr,
            Text.ScriptCode.Palm,
            Text.ScriptCode.Pauc,
            Text.ScriptCode.Perm,
            Text.ScriptCode.Phag,
            Text.ScriptCode.Phli,
            Text.ScriptCode.Phlp,
            Text.ScriptCode.Phnx,
            Text.ScriptCode.Plrd,
            Text.ScriptCode.Prti,
            Text.ScriptCode.Rjng,

            Text.ScriptCode.Rohg,
            Text.ScriptCode.Runr,
            Text.ScriptCode.Samr,
            Text.ScriptCode.Sarb,
            Text.ScriptCode.Saur,
            Text.ScriptCode.Sgnw,
            Text.ScriptCode.Shaw,
            Text.ScriptCode.Shrd,
            Text.ScriptCode.Sidd,
            Text.ScriptCode.Sidt,

            Text.ScriptCode.Sind,
            Text.ScriptCode.Sinh,
            Text.ScriptCode.Sogd,
            Text.ScriptCode.Sogo,
            Text.ScriptCode.Sora,
            Text.ScriptCode.Soyo,
            Text.ScriptCode.Sund,
            Text.ScriptCode.Sunu,
            Text.ScriptCode.Sylo,
            Text.ScriptCode.Syrc,
            Text.ScriptCode.Tagb,

            Text.ScriptCode.Takr,
            Text.ScriptCode.Tale,
            Text.ScriptCode.Talu,
            Text.ScriptCode.Taml,
            Text.ScriptCode.Tang,
            Text.ScriptCode.Tavt,
            Text.ScriptCode.Tayo,
            Text.ScriptCode.Telu,
            Text.ScriptCode.Telu,
            Text.ScriptCode.Tfng,
            Text.ScriptCode.Tglg,
            Text.ScriptCode.Thaa,
            Text.ScriptCode.Thai,
            Text.ScriptCode.Tibt,
            Text.ScriptCode.Tirh,
            Text.ScriptCode.Taml,
            Text.ScriptCode.Tnsa,
            Text.ScriptCode.Todr,
            Text.ScriptCode.Tols,
            Text.ScriptCode.Toto,
            Text.ScriptCode.Tutg,
            Text.ScriptCode.Ugar,
            Text.ScriptCode.Vaii,
            Text.ScriptCode.Vith,
            Text.ScriptCode.Wara,
            Text.ScriptCode.Wcho,
            Text.ScriptCode.Xpeo,
            Text.ScriptCode.Xsux,
            Text.ScriptCode.Yezi,
            Text.ScriptCode.Yiii,
            Text.ScriptCode.Zanb,
        }, Enum.GetNames(typeof(Text.ScriptTag)).Length);

        /// <summary>
        /// Reverse of scriptTagCodes, filled once in the static constructor. The codes that occupy
        /// two slots are left out, so GetScriptTag reaches its switch for them and can pick the
        /// legacy or the newer tag.
        /// </summary>
        private static readonly Dictionary<Text.ScriptCode, Text.ScriptTag> scriptTagsByCode;

        #endregion

        #region LanguageΘ․offset

        /// <summary>
        /// Keys are culture names compared with the default ordinal, case-sensitive string
        /// comparer, so GetLanguage matches only the exact spelling. Script-qualified names such as
        /// az-Cyrl and az-Latn map to the same value as their base name, and distinct names can
        /// share one value: nb and no both give G_ISD_NOR_NOR, and zh, zh-CHS and zh-Hans all give
        /// G_ISD_CHS_CHN.
        /// </summary>
        private static readonly Dictionary<string, Text.Language> languagesByName = new Dictionary<string, Text.Language>
        {
            ["aa"] = Text.Language.G_ISD_AFR_AAR,
            ["af"] = Text.Language.G_ISD_AFR_AFK,
            ["ak"] = Text.Language.G_ISD_AFR_AKA,
            ["am"] = Text.Language.G_ISD_AFR_AMH,
            ["ar"] = Text.Language.G_ISD_ARA_ARA,
            ["arn"] = Text.Language.G_ISD_ARA_MAP,
            ["as"] = Text.Language.G_ISD_ASM_ASM,
            ["ast"] = Text.Language.G_ISD_AST_AST,
            ["az"] = Text.Language.G_ISD_AZE_AZE,
            ["az-Cyrl"] = Text.Language.G_ISD_AZE_AZE,
            ["az-Latn"] = Text.Language.G_ISD_AZE_AZE,
            ["ba"] = Text.Language.G_ISD_BAS_BSH,
            ["be"] = Text.Language.G_ISD_BEL_BEL,
            ["bem"] = Text.Language.G_ISD_BEM_BEM,
            ["bg"] = Text.Language.G_ISD_BGR_BGR,
            ["bin"] = Text.Language.G_ISD_BIN_BIN,
            ["bm"] = Text.Language.G_ISD_BMB_BAM,
            ["bm-Latn"] = Text.Language.G_ISD_BMB_BAM,
            ["bn"] = Text.Language.G_ISD_BEN_BEN,
            ["bo"] = Text.Language.G_ISD_TIB_TIB,
            ["br"] = Text.Language.G_ISD_BRE_BRE,
            ["brx"] = Text.Language.G_ISD_BRX_BRX,
            ["bs"] = Text.Language.G_ISD_BOS_BOS,
            ["bs-Cyrl"] = Text.Language.G_ISD_BOS_BOS,
            ["bs-Latn"] = Text.Language.G_ISD_BOS_BOS,
            ["ca"] = Text.Language.G_ISD_CAT_CAT,
            ["ca-ES"] = Text.Language.G_ISD_CAT_CAT,
            ["ce"] = Text.Language.G_ISD_CHE_CHE,
            ["cgg"] = Text.Language.G_ISD_CHG_KGA,
            ["chr"] = Text.Language.G_ISD_CHR_CHR,
            ["chr-Cher"] = Text.Language.G_ISD_CHR_CHR,
            ["co"] = Text.Language.G_ISD_COR_COS,
            ["cs"] = Text.Language.G_ISD_CSY_CZE,
            ["cu"] = Text.Language.G_ISD_CSL_CHU,
            ["cy"] = Text.Language.G_ISD_CYM_CYM,
            ["da"] = Text.Language.G_ISD_DAN_DAN,
            ["de"] = Text.Language.G_ISD_DEU_DEU,
            ["dje"] = Text.Language.G_ISD_DJE_DJE,
            ["dsb"] = Text.Language.G_ISD_DSB_DSB,
            ["dv"] = Text.Language.G_ISD_DIV_DIV,
            ["dz"] = Text.Language.G_ISD_DZN_DZN,
            ["ee"] = Text.Language.G_ISD_EWE_EWE,
            ["el"] = Text.Language.G_ISD_ELL_ELL,
            ["en"] = Text.Language.G_ISD_ENG_ENG,
            ["eo"] = Text.Language.G_ISD_ENM_EPO,
            ["es"] = Text.Language.G_ISD_ESP_ESP,
            ["et"] = Text.Language.G_ISD_ETI_ETI,
            ["eu"] = Text.Language.G_ISD_EUQ_EUQ,
            ["fa"] = Text.Language.G_ISD_FAR_FAR,
            ["ff"] = Text.Language.G_ISD_FUL_FUL,
            ["ff-Latn"] = Text.Language.G_ISD_FUL_FUL,
            ["fi"] = Text.Language.G_ISD_FIN_FIN,
            ["fil"] = Text.Language.G_ISD_PHI_PIL,
            ["fo"] = Text.Language.G_ISD_FOS_FOS,
            ["fr"] = Text.Language.G_ISD_FRA_FRA,
            ["fur"] = Text.Language.G_ISD_FUI_FUV,
            ["fy"] = Text.Language.G_ISD_FRI_FRI,
            ["ga"] = Text.Language.G_ISD_IRT_IRT,
            ["gd"] = Text.Language.G_ISD_GAD_GAD,
            ["gl"] = Text.Language.G_ISD_GAE_GAE,
            ["gn"] = Text.Language.G_ISD_GUA_GUA,
            ["gsw"] = Text.Language.G_ISD_ALS_ALS,
            ["gu"] = Text.Language.G_ISD_GUJ_GUJ,
            ["guz"] = Text.Language.G_ISD_GUZ_GUZ,
            ["gv"] = Text.Language.G_ISD_MNX_MNX,
            ["ha"] = Text.Language.G_ISD_HAU_HAU,
            ["ha-Latn"] = Text.Language.G_ISD_HAU_HAU,
            ["haw"] = Text.Language.G_ISD_HAW_HAW,
            ["he"] = Text.Language.G_ISD_HEB_HEB,
            ["hi"] = Text.Language.G_ISD_HIN_HIN,
            ["hr"] = Text.Language.G_ISD_HRV_HRV,
            ["hsb"] = Text.Language.G_ISD_HSB_HSB,
            ["hu"] = Text.Language.G_ISD_HUN_HUN,
            ["hy"] = Text.Language.G_ISD_HYE_HYE,
            ["ia"] = Text.Language.G_ISD_IAN_IAN,
            ["ibb"] = Text.Language.G_ISD_IBB_IBB,
            ["id"] = Text.Language.G_ISD_IND_IND,
            ["ig"] = Text.Language.G_ISD_IBO_IBO,
            ["ii"] = Text.Language.G_ISD_YIM_YIM,
            ["is"] = Text.Language.G_ISD_ISL_ISL,
            ["it"] = Text.Language.G_ISD_ITA_ITA,
            ["iu"] = Text.Language.G_ISD_INU_INU,
            ["iu-Cans"] = Text.Language.G_ISD_INU_INU,
            ["iu-Latn"] = Text.Language.G_ISD_INU_INU,
            ["ja"] = Text.Language.G_ISD_JAN_JAN,
            ["jv"] = Text.Language.G_ISD_JAV_JAV,
            ["jv-Java"] = Text.Language.G_ISD_JAV_JAV,
            ["jv-Latn"] = Text.Language.G_ISD_JAV_JAV,
            ["ka"] = Text.Language.G_ISD_KAT_KAT,
            ["kab"] = Text.Language.G_ISD_KAB_KAB,
            ["kam"] = Text.Language.G_ISD_KAM_KAM,
            ["kde"] = Text.Language.G_ISD_KDE_KDE,
            ["kea"] = Text.Language.G_ISD_KEA_KEA,
            ["ki"] = Text.Language.G_ISD_KIKI_KIK,
            ["kk"] = Text.Language.G_ISD_KAZ_KAZ,
            ["kl"] = Text.Language.G_ISD_GRN_KAL,
            ["kln"] = Text.Language.G_ISD_KAL_KAL,
            ["km"] = Text.Language.G_ISD_KHM_KHM,
            ["kn"] = Text.Language.G_ISD_KDD_KAN,
            ["ko"] = Text.Language.G_ISD_KOK_KOK,
            ["kok"] = Text.Language.G_ISD_KKN_KKN,
            ["kr"] = Text.Language.G_ISD_KRM_KNR,
            ["ks"] = Text.Language.G_ISD_KSH_KSH,
            ["ks-Arab"] = Text.Language.G_ISD_KSH_KSH,
            ["ks-Deva"] = Text.Language.G_ISD_KSH_KSH,
            ["ksh"] = Text.Language.G_ISD_KSH0_KSH,
            ["ku"] = Text.Language.G_ISD_KUR_KUR,
            ["ku-Arab"] = Text.Language.G_ISD_KUR_KUR,
            ["kw"] = Text.Language.G_ISD_COR_COR,
            ["ky"] = Text.Language.G_ISD_KYR_KYR,
            ["la"] = Text.Language.G_ISD_LAT_LAT,
            ["lb"] = Text.Language.G_ISD_LTZ_LTZ,
            ["lg"] = Text.Language.G_ISD_LUG_LUG,
            ["ln"] = Text.Language.G_ISD_LIN_LIN,
            ["lo"] = Text.Language.G_ISD_LAO_LAO,
            ["lrc"] = Text.Language.G_ISD_PER_LKI,
            ["lt"] = Text.Language.G_ISD_LIT_LIT,
            ["lu"] = Text.Language.G_ISD_LUB_LUB,
            ["luo"] = Text.Language.G_ISD_LUO_LUO,
            ["luy"] = Text.Language.G_ISD_LUH_LUH,
            ["lv"] = Text.Language.G_ISD_LVI_LVI,
            ["mer"] = Text.Language.G_ISD_MER_MER,
            ["mfe"] = Text.Language.G_ISD_MFE_MFE,
            ["mg"] = Text.Language.G_ISD_MLG_MLG,
            ["mgh"] = Text.Language.G_ISD_MGH_MGH,
            ["mi"] = Text.Language.G_ISD_MRI_MRI,
            ["mk"] = Text.Language.G_ISD_MKD_MKD,
            ["ml"] = Text.Language.G_ISD_MLR_MLR,
            ["mn"] = Text.Language.G_ISD_MNG_MNG,
            ["mn-Cyrl"] = Text.Language.G_ISD_MNG_MNG,
            ["mni"] = Text.Language.G_ISD_MNI_MNI,
            ["mn-Mong"] = Text.Language.G_ISD_MNG_MNG,
            ["moh"] = Text.Language.G_ISD_MOH_MOH,
            ["mr"] = Text.Language.G_ISD_MAR_MAR,
            ["ms"] = Text.Language.G_ISD_MLY_MAL,
            ["mt"] = Text.Language.G_ISD_MTS_MTS,
            ["my"] = Text.Language.G_ISD_BRM_BRM,
            ["mzn"] = Text.Language.G_ISD_MZN_MZN,
            ["nb"] = Text.Language.G_ISD_NOR_NOR,
            ["nd"] = Text.Language.G_ISD_NDB_NDB,
            ["nds"] = Text.Language.G_ISD_NDS_NDS,
            ["ne"] = Text.Language.G_ISD_NEP_NEP,
            ["nl"] = Text.Language.G_ISD_NLD_NLD,
            ["nn"] = Text.Language.G_ISD_NYN_NYN,
            ["no"] = Text.Language.G_ISD_NOR_NOR,
            ["nqo"] = Text.Language.G_ISD_NKO_NKO,
            ["nr"] = Text.Language.G_ISD_NDB_NDB,
            ["nyn"] = Text.Language.G_ISD_NKL_NYN,
            ["oc"] = Text.Language.G_ISD_OCI_OCI,
            ["om"] = Text.Language.G_ISD_ORM_ORM,
            ["or"] = Text.Language.G_ISD_ORI_ORI,
            ["os"] = Text.Language.G_ISD_OSS_OSS,
            ["pa"] = Text.Language.G_ISD_PAN_PAN,
            ["pa-Arab"] = Text.Language.G_ISD_PAN_PAN,
            ["pap"] = Text.Language.G_ISD_PAP_PAP,
            ["pl"] = Text.Language.G_ISD_PLK_PLK,
            ["prs"] = Text.Language.G_ISD_FAR_FAD,
            ["ps"] = Text.Language.G_ISD_PAS_PAS,
            ["pt"] = Text.Language.G_ISD_PTG_PTG,
            ["quc"] = Text.Language.G_ISD_QUC_QUC,
            ["quc-Latn"] = Text.Language.G_ISD_QUC_QUC,
            ["quz"] = Text.Language.G_ISD_QUZ_QUZ,
            ["rm"] = Text.Language.G_ISD_RMS_RUM,
            ["rn"] = Text.Language.G_ISD_RUN_RUN,
            ["ro"] = Text.Language.G_ISD_ROM_ROM,
            ["ru"] = Text.Language.G_ISD_RUS_RUS,
            ["rw"] = Text.Language.G_ISD_RUA_RUA,
            ["sa"] = Text.Language.G_ISD_SAN_SAN,
            ["sah"] = Text.Language.G_ISD_YAK_SAH,
            ["sd"] = Text.Language.G_ISD_SND_SND,
            ["sd-Arab"] = Text.Language.G_ISD_SND_SND,
            ["sd-Deva"] = Text.Language.G_ISD_SND_SND,
            ["se"] = Text.Language.G_ISD_NSM_NSM,
            ["seh"] = Text.Language.G_ISD_SNA_SNA,
            ["sg"] = Text.Language.G_ISD_SGO_SGO,
            ["shi"] = Text.Language.G_ISD_SHI_SHI,
            ["shi-Latn"] = Text.Language.G_ISD_SHI_SHI,
            ["shi-Tfng"] = Text.Language.G_ISD_SHI_SHI,
            ["si"] = Text.Language.G_ISD_SNH_SNH,
            ["sk"] = Text.Language.G_ISD_SKY_SKY,
            ["sl"] = Text.Language.G_ISD_SLV_SLV,
            ["sma"] = Text.Language.G_ISD_SSM_SSM,
            ["smj"] = Text.Language.G_ISD_LSM_LSM,
            ["smn"] = Text.Language.G_ISD_ISM_ISM,
            ["sms"] = Text.Language.G_ISD_SKS_SKS,
            ["sn"] = Text.Language.G_ISD_SNA0_SNA,
            ["sn-Latn"] = Text.Language.G_ISD_SNA0_SNA,
            ["so"] = Text.Language.G_ISD_SML_SML,
            ["sq"] = Text.Language.G_ISD_SQI_SQI,
            ["sr"] = Text.Language.G_ISD_SRB_SRB,
            ["sr-Cyrl"] = Text.Language.G_ISD_SRB_SRB,
            ["sr-Latn"] = Text.Language.G_ISD_SRB_SRB,
            ["ss"] = Text.Language.G_ISD_SSW_SSW,
            ["st"] = Text.Language.G_ISD_SOT_SOT,
            ["sv"] = Text.Language.G_ISD_SVE_SVE,
            ["syr"] = Text.Language.G_ISD_SYR_SYR,
            ["ta"] = Text.Language.G_ISD_TAM_TAM,
            ["te"] = Text.Language.G_ISD_TEL_TEL,
            ["tg"] = Text.Language.G_ISD_TAJ_TAJ,
            ["tg-Cyrl"] = Text.Language.G_ISD_TAJ_TAJ,
            ["th"] = Text.Language.G_ISD_THA_THA,
            ["ti"] = Text.Language.G_ISD_TGY_TGY,
            ["tig"] = Text.Language.G_ISD_TIG_TIG,
            ["tk"] = Text.Language.G_ISD_TKM_TKM,
            ["to"] = Text.Language.G_ISD_TNG_TNG,
            ["tr"] = Text.Language.G_ISD_TRK_TRK,
            ["ts"] = Text.Language.G_ISD_TSG_TSG,
            ["tt"] = Text.Language.G_ISD_TTM_TTM,
            ["tzm"] = Text.Language.G_ISD_TZM_TZM,
            ["tzm-Arab"] = Text.Language.G_ISD_TZM_TZM,
            ["tzm-Latn"] = Text.Language.G_ISD_TZM_TZM,
            ["tzm-Tfng"] = Text.Language.G_ISD_TZM_TZM,
            ["ug"] = Text.Language.G_ISD_UIG_UIG,
            ["uk"] = Text.Language.G_ISD_UKR_UKR,
            ["ur"] = Text.Language.G_ISD_URD_URD,
            ["uz"] = Text.Language.G_ISD_UZB_UZB,
            ["uz-Arab"] = Text.Language.G_ISD_UZB_UZB,
            ["uz-Cyrl"] = Text.Language.G_ISD_UZB_UZB,
            ["uz-Latn"] = Text.Language.G_ISD_UZB_UZB,
            ["ve"] = Text.Language.G_ISD_VEN_VEN,
            ["vi"] = Text.Language.G_ISD_VIT_VIT,
            ["vo"] = Text.Language.G_ISD_VOL_VOL,
            ["wo"] = Text.Language.G_ISD_WLF_WLF,
            ["xh"] = Text.Language.G_ISD_XHS_XHS,
            ["xog"] = Text.Language.G_ISD_XOG_XOG,
            ["yi"] = Text.Language.G_ISD_JII_JII,
            ["yo"] = Text.Language.G_ISD_YBA_YBA,
            ["zgh"] = Text.Language.G_ISD_ZGH_ZGH,
            ["zgh-Tfng"] = Text.Language.G_ISD_ZGH_ZGH,
            ["zh"] = Text.Language.G_ISD_CHS_CHN,
            ["zh-CHS"] = Text.Language.G_ISD_CHS_CHN,
            ["zh-CHT"] = Text.Language.G_ISD_CHT_CHT,
            ["zh-Hans"] = Text.Language.G_ISD_CHS_CHN,
            ["zh-Hant"] = Text.Language.G_ISD_CHT_CHT,
            ["zu"] = Text.Language.G_ISD_ZUL_ZUL,
        };

        #endregion

        #region 対括弧

        /// <summary>
        /// Indexed by LineBreakingClass numeric value. It starts as null and is replaced by a real
        /// array in the static constructor, which readonly permits, so it is never null once the
        /// class is initialized.
        /// </summary>
        private static readonly bool[] breakAfterFlags = null;
        /// <summary>
        /// Same shape and indexing as breakAfterFlags; also assigned only in the static
        /// constructor.
        /// </summary>
        private static readonly bool[] breakBeforeFlags = null;

        /// <summary>
        /// The sign of a value tells the bracket's role. An opening bracket maps to its closer as a
        /// positive value, and a closing bracket maps to its opener negated. For example, '(' (40)
        /// gives 41 and ')' (41) gives -40. No value is 0, so GetBracketPair can use 0 for "not a
        /// bracket". Pairs may cross: 10637 opens for 10640, while 10639 opens for 10638, so 10638
        /// gives -10639. Some fullwidth pairs skip a code point, such as 65339 with 65341.
        /// </summary>
        private static readonly Dictionary<int, int> bracketPairs = new Dictionary<int, int>(128)
        {
            { '(', ')' },
            { ')', -'(' },
            { '[', ']' },
            { ']', -'[' },
            { '{', '}' },
            { '}', -'{' },
            { 3898, 3899 },
            { 3899, -3898 },
            { 3900, 3901 },
            { 3901, -3900 },
            { 5787, 5788 },
            { 5788, -5787 },
            { 8261, 8262 },
            { 8262, -8261 },
            { 8317, 8318 },
            { 8318, -8317 },
            { 8333, 8334 },
            { 8334, -8333 },
            { 8968, 8969 },
            { 8969, -8968 },
            { 8970, 8971 },
            { 8971, -8970 },
            { 9001, 9002 },
            { 9002, -9001 },
            { 10088, 10089 },
            { 10089, -10088 },
            { 10090, 10091 },
            { 10091, -10090 },
            { 10092, 10093 },
            { 10093, -10092 },
            { 10094, 10095 },
            { 10095, -10094 },
            { 10096, 10097 },
            { 10097, -10096 },
            { 10098, 10099 },
            { 10099, -10098 },
            { 10100, 10101 },
            { 10101, -10100 },
            { 10181, 10182 },
            { 10182, -10181 },
            { 10214, 10215 },
            { 10215, -10214 },
            { 10216, 10217 },
            { 10217, -10216 },
            { 10218, 10219 },
            { 10219, -10218 },
            { 10220, 10221 },
            { 10221, -10220 },
            { 10222, 10223 },
            { 10223, -10222 },
            { 10627, 10628 },
            { 10628, -10627 },
            { 10629, 10630 },
            { 10630, -10629 },
            { 10631, 10632 },
            { 10632, -10631 },
            { 10633, 10634 },
            { 10634, -10633 },
            { 10635, 10636 },
            { 10636, -10635 },
            { 10637, 10640 },
            { 10638, -10639},
            { 10639, 10638 },
            { 10640, -10637},
            { 10641, 10642 },
            { 10642, -10641 },
            { 10643, 10644 },
            { 10644, -10643 },
            { 10645, 10646 },
            { 10646, -10645 },
            { 10647, 10648 },
            { 10648, -10647 },
            { 10712, 10713 },
            { 10713, -10712 },
            { 10714, 10715 },
            { 10715, -10714 },
            { 10748, 10749 },
            { 10749, -10748 },
            { 11810, 11811 },
            { 11811, -11810 },
            { 11812, 11813 },
            { 11813, -11812 },
            { 11814, 11815 },
            { 11815, -11814 },
            { 11816, 11817 },
            { 11817, -11816 },
            { 11861, 11862 },
            { 11862, -11861 },
            { 11863, 11864 },
            { 11864, -11863 },
            { 11865, 11866 },
            { 11866, -11865 },
            { 11867, 11868 },
            { 11868, -11867 },
            { 12296, 12297 },
            { 12297, -12296 },
            { 12298, 12299 },
            { 12299, -12298 },
            { 12300, 12301 },
            { 12301, -12300 },
            { 12302, 12303 },
            { 12303, -12302 },
            { 12304, 12305 },
            { 12305, -12304 },
            { 12308, 12309 },
            { 12309, -12308 },
            { 12310, 12311 },
            { 12311, -12310 },
            { 12312, 12313 },
            { 12313, -12312 },
            { 12314, 12315 },
            { 12315, -12314 },
            { 65113, 65114 },
            { 65114, -65113 },
            { 65115, 65116 },
            { 65116, -65115 },
            { 65117, 65118 },
            { 65118, -65117 },
            { 65288, 65289 },
            { 65289, -65288 },
            { 65339, 65341 },
            { 65341, -65339 },
            { 65371, 65373 },
            { 65373, -65371 },
            { 65375, 65376 },
            { 65376, -65375 },
            { 65378, 65379 },
            { 65379, -65378 },
        };

        /// <summary>
        /// Unsigned partner map used by GetMirroredBracket. Each pair is listed in both directions
        /// (8725→10741 and 10741→8725), so a lookup works from either side. It also covers entries
        /// that bracketPairs lacks, such as '&lt;'/'&gt;', 171/187 and many relation symbols, and
        /// it carries no open or close sign.
        /// </summary>
        private static readonly Dictionary<int, int> mirroredBrackets = new Dictionary<int, int>(428)
        {
            { '(', ')' },
            { ')', '(' },
            { '<', '>' },
            { '>', '<' },
            { '[', ']' },
            { ']', '[' },
            { '{', '}' },
            { '}', '{' },
            { 171, 187 },
            { 187, 171 },
            { 3898, 3899 },
            { 3899, 3898 },
            { 3900, 3901 },
            { 3901, 3900 },
            { 5787, 5788 },
            { 5788, 5787 },
            { 8249, 8250 },
            { 8250, 8249 },
            { 8261, 8262 },
            { 8262, 8261 },
            { 8317, 8318 },
            { 8318, 8317 },
            { 8333, 8334 },
            { 8334, 8333 },
            { 8712, 8715 },
            { 8713, 8716 },
            { 8714, 8717 },
            { 8715, 8712 },
            { 8716, 8713 },
            { 8717, 8714 },
            { 8725, 10741 },
            { 8735, 11262 },
            { 8736, 10659 },
            { 8737, 10651 },
            { 8738, 10656 },
            { 8740, 10990 },
            { 8764, 8765 },
            { 8765, 8764 },
            { 8771, 8909 },
            { 8773, 8780 },
            { 8780, 8773 },
            { 8786, 8787 },
            { 8787, 8786 },
            { 8788, 8789 },
            { 8789, 8788 },
            { 8804, 8805 },
            { 8805, 8804 },
            { 8806, 8807 },
            { 8807, 8806 },
            { 8808, 8809 },
            { 8809, 8808 },
            { 8810, 8811 },
            { 8811, 8810 },
            { 8814, 8815 },
            { 8815, 8814 },
            { 8816, 8817 },
            { 8817, 8816 },
            { 8818, 8819 },
            { 8819, 8818 },
            { 8820, 8821 },
            { 8821, 8820 },
            { 8822, 8823 },
            { 8823, 8822 },
            { 8824, 8825 },
            { 8825, 8824 },
            { 8826, 8827 },
            { 8827, 8826 },
            { 8828, 8829 },
            { 8829, 8828 },
            { 8830, 8831 },
            { 8831, 8830 },
            { 8832, 8833 },
            { 8833, 8832 },
            { 8834, 8835 },
            { 8835, 8834 },
            { 8836, 8837 },
            { 8837, 8836 },
            { 8838, 8839 },
            { 8839, 8838 },
            { 8840, 8841 },
            { 8841, 8840 },
            { 8842, 8843 },
            { 8843, 8842 },
            { 8847, 8848 },
            { 8848, 8847 },
            { 8849, 8850 },
            { 8850, 8849 },
            { 8856, 10680 },
            { 8866, 8867 },
            { 8867, 8866 },
            { 8870, 10974 },
            { 8872, 10980 },
            { 8873, 10979 },
            { 8875, 10981 },
            { 8880, 8881 },
            { 8881, 8880 },
            { 8882, 8883 },
            { 8883, 8882 },
            { 8884, 8885 },
            { 8885, 8884 },
            { 8886, 8887 },
            { 8887, 8886 },
            { 8888, 10204 },
            { 8905, 8906 },
            { 8906, 8905 },
            { 8907, 8908 },
            { 8908, 8907 },
            { 8909, 8771 },
            { 8912, 8913 },
            { 8913, 8912 },
            { 8918, 8919 },
            { 8919, 8918 },
            { 8920, 8921 },
            { 8921, 8920 },
            { 8922, 8923 },
            { 8923, 8922 },
            { 8924, 8925 },
            { 8925, 8924 },
            { 8926, 8927 },
            { 8927, 8926 },
            { 8928, 8929 },
            { 8929, 8928 },
            { 8930, 8931 },
            { 8931, 8930 },
            { 8932, 8933 },
            { 8933, 8932 },
            { 8934, 8935 },
            { 8935, 8934 },
            { 8936, 8937 },
            { 8937, 8936 },
            { 8938, 8939 },
            { 8939, 8938 },
            { 8940, 8941 },
            { 8941, 8940 },
            { 8944, 8945 },
            { 8945, 8944 },
            { 8946, 8954 },
            { 8947, 8955 },
            { 8948, 8956 },
            { 8950, 8957 },
            { 8951, 8958 },
            { 8954, 8946 },
            { 8955, 8947 },
            { 8956, 8948 },
            { 8957, 8950 },
            { 8958, 8951 },
            { 8968, 8969 },
            { 8969, 8968 },
            { 8970, 8971 },
            { 8971, 8970 },
            { 9001, 9002 },
            { 9002, 9001 },
            { 10088, 10089 },
            { 10089, 10088 },
            { 10090, 10091 },
            { 10091, 10090 },
            { 10092, 10093 },
            { 10093, 10092 },
            { 10094, 10095 },
            { 10095, 10094 },
            { 10096, 10097 },
            { 10097, 10096 },
            { 10098, 10099 },
            { 10099, 10098 },
            { 10100, 10101 },
            { 10101, 10100 },
            { 10179, 10180 },
            { 10180, 10179 },
            { 10181, 10182 },
            { 10182, 10181 },
            { 10184, 10185 },
            { 10185, 10184 },
            { 10187, 10189 },
            { 10189, 10187 },
            { 10197, 10198 },
            { 10198, 10197 },
            { 10204, 8888 },
            { 10205, 10206 },
            { 10206, 10205 },
            { 10210, 10211 },
            { 10211, 10210 },
            { 10212, 10213 },
            { 10213, 10212 },
            { 10214, 10215 },
            { 10215, 10214 },
            { 10216, 10217 },
            { 10217, 10216 },
            { 10218, 10219 },
            { 10219, 10218 },
            { 10220, 10221 },
            { 10221, 10220 },
            { 10222, 10223 },
            { 10223, 10222 },
            { 10627, 10628 },
            { 10628, 10627 },
            { 10629, 10630 },
            { 10630, 10629 },
            { 10631, 10632 },
            { 10632, 10631 },
            { 10633, 10634 },
            { 10634, 10633 },
            { 10635, 10636 },
            { 10636, 10635 },
            { 10637, 10640 },
            { 10638, 10639 },
            { 10639, 10638 },
            { 10640, 10637 },
            { 10641, 10642 },
            { 10642, 10641 },
            { 10643, 10644 },
            { 10644, 10643 },
            { 10645, 10646 },
            { 10646, 10645 },
            { 10647, 10648 },
            { 10648, 10647 },
            { 10651, 8737 },
            { 10656, 8738 },
            { 10659, 8736 },
            { 10660, 10661 },
            { 10661, 10660 },
            { 10664, 10665 },
            { 10665, 10664 },
            { 10666, 10667 },
            { 10667, 10666 },
            { 10668, 10669 },
            { 10669, 10668 },
            { 10670, 10671 },
            { 10671, 10670 },
            { 10680, 8856 },
            { 10688, 10689 },
            { 10689, 10688 },
            { 10692, 10693 },
            { 10693, 10692 },
            { 10703, 10704 },
            { 10704, 10703 },
            { 10705, 10706 },
            { 10706, 10705 },
            { 10708, 10709 },
            { 10709, 10708 },
            { 10712, 10713 },
            { 10713, 10712 },
            { 10714, 10715 },
            { 10715, 10714 },
            { 10728, 10729 },
            { 10729, 10728 },
            { 10741, 8725 },
            { 10744, 10745 },
            { 10745, 10744 },
            { 10748, 10749 },
            { 10749, 10748 },
            { 10795, 10796 },
            { 10796, 10795 },
            { 10797, 10798 },
            { 10798, 10797 },
            { 10804, 10805 },
            { 10805, 10804 },
            { 10812, 10813 },
            { 10813, 10812 },
            { 10852, 10853 },
            { 10853, 10852 },
            { 10873, 10874 },
            { 10874, 10873 },
            { 10875, 10876 },
            { 10876, 10875 },
            { 10877, 10878 },
            { 10878, 10877 },
            { 10879, 10880 },
            { 10880, 10879 },
            { 10881, 10882 },
            { 10882, 10881 },
            { 10883, 10884 },
            { 10884, 10883 },
            { 10885, 10886 },
            { 10886, 10885 },
            { 10887, 10888 },
            { 10888, 10887 },
            { 10889, 10890 },
            { 10890, 10889 },
            { 10891, 10892 },
            { 10892, 10891 },
            { 10893, 10894 },
            { 10894, 10893 },
            { 10895, 10896 },
            { 10896, 10895 },
            { 10897, 10898 },
            { 10898, 10897 },
            { 10899, 10900 },
            { 10900, 10899 },
            { 10901, 10902 },
            { 10902, 10901 },
            { 10903, 10904 },
            { 10904, 10903 },
            { 10905, 10906 },
            { 10906, 10905 },
            { 10907, 10908 },
            { 10908, 10907 },
            { 10909, 10910 },
            { 10910, 10909 },
            { 10911, 10912 },
            { 10912, 10911 },
            { 10913, 10914 },
            { 10914, 10913 },
            { 10918, 10919 },
            { 10919, 10918 },
            { 10920, 10921 },
            { 10921, 10920 },
            { 10922, 10923 },
            { 10923, 10922 },
            { 10924, 10925 },
            { 10925, 10924 },
            { 10927, 10928 },
            { 10928, 10927 },
            { 10929, 10930 },
            { 10930, 10929 },
            { 10931, 10932 },
            { 10932, 10931 },
            { 10933, 10934 },
            { 10934, 10933 },
            { 10935, 10936 },
            { 10936, 10935 },
            { 10937, 10938 },
            { 10938, 10937 },
            { 10939, 10940 },
            { 10940, 10939 },
            { 10941, 10942 },
            { 10942, 10941 },
            { 10943, 10944 },
            { 10944, 10943 },
            { 10945, 10946 },
            { 10946, 10945 },
            { 10947, 10948 },
            { 10948, 10947 },
            { 10949, 10950 },
            { 10950, 10949 },
            { 10951, 10952 },
            { 10952, 10951 },
            { 10953, 10954 },
            { 10954, 10953 },
            { 10955, 10956 },
            { 10956, 10955 },
            { 10957, 10958 },
            { 10958, 10957 },
            { 10959, 10960 },
            { 10960, 10959 },
            { 10961, 10962 },
            { 10962, 10961 },
            { 10963, 10964 },
            { 10964, 10963 },
            { 10965, 10966 },
            { 10966, 10965 },
            { 10974, 8870 },
            { 10979, 8873 },
            { 10980, 8872 },
            { 10981, 8875 },
            { 10988, 10989 },
            { 10989, 10988 },
            { 10990, 8740 },
            { 10999, 11000 },
            { 11000, 10999 },
            { 11001, 11002 },
            { 11002, 11001 },
            { 11262, 8735 },
            { 11778, 11779 },
            { 11779, 11778 },
            { 11780, 11781 },
            { 11781, 11780 },
            { 11785, 11786 },
            { 11786, 11785 },
            { 11788, 11789 },
            { 11789, 11788 },
            { 11804, 11805 },
            { 11805, 11804 },
            { 11808, 11809 },
            { 11809, 11808 },
            { 11810, 11811 },
            { 11811, 11810 },
            { 11812, 11813 },
            { 11813, 11812 },
            { 11814, 11815 },
            { 11815, 11814 },
            { 11816, 11817 },
            { 11817, 11816 },
            { 11861, 11862 },
            { 11862, 11861 },
            { 11863, 11864 },
            { 11864, 11863 },
            { 11865, 11866 },
            { 11866, 11865 },
            { 11867, 11868 },
            { 11868, 11867 },
            { 12296, 12297 },
            { 12297, 12296 },
            { 12298, 12299 },
            { 12299, 12298 },
            { 12300, 12301 },
            { 12301, 12300 },
            { 12302, 12303 },
            { 12303, 12302 },
            { 12304, 12305 },
            { 12305, 12304 },
            { 12308, 12309 },
            { 12309, 12308 },
            { 12310, 12311 },
            { 12311, 12310 },
            { 12312, 12313 },
            { 12313, 12312 },
            { 12314, 12315 },
            { 12315, 12314 },
            { 65113, 65114 },
            { 65114, 65113 },
            { 65115, 65116 },
            { 65116, 65115 },
            { 65117, 65118 },
            { 65118, 65117 },
            { 65124, 65125 },
            { 65125, 65124 },
            { 65288, 65289 },
            { 65289, 65288 },
            { 65308, 65310 },
            { 65310, 65308 },
            { 65339, 65341 },
            { 65341, 65339 },
            { 65371, 65373 },
            { 65373, 65371 },
            { 65375, 65376 },
            { 65376, 65375 },
            { 65378, 65379 },
            { 65379, 65378 },
        };

        #endregion

        /// <summary>
        /// Forces an inline literal array to an exact length so it can be indexed by a whole enum's
        /// range. Slots past the literal count hold default(ScriptCode), and literals past the
        /// length are dropped.
        /// </summary>
        private static Text.ScriptCode[] WithLength(Text.ScriptCode[] values, int length)
        {
            // When the lengths differ, Array.Resize allocates a new array, copies the overlapping
            // prefix and rebinds the ref parameter. The returned reference, not the literal,
            // therefore ends up in the field.
            Array.Resize(ref values, length);
            return values;
        }

        /// <summary>
        /// Reads each property table from a manifest resource of the given assembly, with the
        /// resource names taken from DateTimeConstants fields. Each stream is disposed as soon as
        /// its table constructor returns, so every constructor must finish reading within its using
        /// block. GetManifestResourceStream returns null for a name it can't find, and that null is
        /// passed straight into the table constructor.
        /// </summary>
        private static void LoadTables(Assembly assembly)
        {
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.m))
            {
                emojiPresentationRanges = new CodePointRangeTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.a))
            {
                primaryTable = new SortedTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.b))
            {
                secondaryTable = new SortedTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.c))
            {
                bidiClassTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.d))
            {
                combiningClassTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.e))
            {
                joiningGroupTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.f))
            {
                joiningTypeTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.g))
            {
                eastAsianWidthTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.h))
            {
                ideographicVariantTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.i))
            {
                generalCategoryTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.j))
            {
                wordBreakTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.k))
            {
                graphemeBreakTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.l))
            {
                lineBreakingTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.n))
            {
                scriptCodeTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.o))
            {
                scriptIndexTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.p))
            {
                // The only resource loaded into a ScriptTrie rather than a code-point table; a
                // mismatch between resource and type here affects ScriptTrieTable only.
                scriptTrie = new ScriptTrie(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.q))
            {
                verticalOrientationTable = new CodePointTable(stream);
            }
            using (var stream = assembly.GetManifestResourceStream(DateTimeConstants.r))
            {
                eastAsianClassTable = new CodePointTable(stream);
            }
        }

        /// <summary>
        /// Runs after every static field initializer above, so scriptTagCodes, unicodeScriptCodes
        /// and the inline dictionaries are already filled. Steps run in this order: reverse script
        /// map, line-break flag arrays, then LoadTables. Any exception thrown here makes every
        /// later use of the class fail with TypeInitializationException.
        /// </summary>
        static CharacterProperties()
        {
            // Capacity is only a size hint. The skipped slots and the eight aliases added below
            // don't have to match it, because the dictionary grows as needed.
            scriptTagsByCode = new Dictionary<Text.ScriptCode, Text.ScriptTag>(scriptTagCodes.Length - 16);
            // Starts at 2 because slots 0 and 1 hold Zxxx, which the switch would skip anyway.
            for (int index = 2; index < scriptTagCodes.Length; index++)
            {
                Text.ScriptCode code = scriptTagCodes[index];
                // Each listed code occupies more than one slot of scriptTagCodes, and
                // Dictionary.Add throws on a duplicate key. Skipping them here leaves them absent
                // from the map, which is what routes them to GetScriptTag's switch.
                switch (code)
                {
                    case Text.ScriptCode.Beng:
                    case Text.ScriptCode.Deva:
                    case Text.ScriptCode.Gujr:
                    case Text.ScriptCode.Guru:
                    case Text.ScriptCode.Knda:
                    case Text.ScriptCode.Mlym:
                    case Text.ScriptCode.Mymr:
                    case Text.ScriptCode.Orya:
                    case Text.ScriptCode.Taml:
                    case Text.ScriptCode.Telu:
                    case Text.ScriptCode.Zxxx:
                        continue;
                }
                // The slot index is the tag's numeric value. For example, slot 2 holds Adlm, so
                // Adlm maps to (ScriptTag)2.
                scriptTagsByCode.Add(code, (Text.ScriptTag)index);
            }
            // Aliases for codes that don't appear in scriptTagCodes: Hira and Kana share kana,
            // Cyrs uses cyrl, Latf and Latg use latn, and Syre, Syrj and Syrn use syrc. Each added
            // code must still be absent from the map, since Add throws on a key that the loop
            // already inserted.
            scriptTagsByCode.Add(Text.ScriptCode.Hira, Text.ScriptTag.kana);
            scriptTagsByCode.Add(Text.ScriptCode.Kana, Text.ScriptTag.kana);
            scriptTagsByCode.Add(Text.ScriptCode.Cyrs, Text.ScriptTag.cyrl);
            scriptTagsByCode.Add(Text.ScriptCode.Latf, Text.ScriptTag.latn);
            scriptTagsByCode.Add(Text.ScriptCode.Latg, Text.ScriptTag.latn);
            scriptTagsByCode.Add(Text.ScriptCode.Syre, Text.ScriptTag.syrc);
            scriptTagsByCode.Add(Text.ScriptCode.Syrj, Text.ScriptTag.syrc);
            scriptTagsByCode.Add(Text.ScriptCode.Syrn, Text.ScriptTag.syrc);

            // 配列の割り当てをここで
            int classCount = Enum.GetNames(typeof(Text.LineBreakingClass)).Length;
            // Both flag arrays get one slot per LineBreakingClass name and start all false. Only
            // the indices set below become true, so any class not listed (such as 5, 15, 18, 19
            // and 22–27) answers false.
            breakAfterFlags = new bool[classCount];
            breakAfterFlags[0] = true;
            breakAfterFlags[1] = true;
            breakAfterFlags[2] = true;
            breakAfterFlags[3] = true;
            breakAfterFlags[4] = true;
            breakAfterFlags[6] = true;
            breakAfterFlags[7] = true;
            breakAfterFlags[8] = true;
            breakAfterFlags[9] = true;
            breakAfterFlags[10] = true;
            breakAfterFlags[11] = true;
            breakAfterFlags[12] = true;
            breakAfterFlags[13] = true;
            breakAfterFlags[14] = true;
            breakAfterFlags[16] = true;
            breakAfterFlags[17] = true;
            breakAfterFlags[20] = true;
            breakAfterFlags[21] = true;
            breakAfterFlags[28] = true;
            breakAfterFlags[33] = true;
            breakAfterFlags[34] = true;
            breakAfterFlags[35] = true;
            breakAfterFlags[36] = true;
            breakAfterFlags[37] = true;
            breakAfterFlags[38] = true;
            breakAfterFlags[39] = true;
            breakAfterFlags[40] = true;
            breakAfterFlags[41] = true;
            breakAfterFlags[42] = true;
            breakAfterFlags[43] = true;
            breakAfterFlags[44] = true;
            // The true set here is the breakAfterFlags set minus indices 16, 21, 33 and 39. Those
            // four classes allow a break after them but not before them.
            breakBeforeFlags = new bool[classCount];
            breakBeforeFlags[0] = true;
            breakBeforeFlags[1] = true;
            breakBeforeFlags[2] = true;
            breakBeforeFlags[3] = true;
            breakBeforeFlags[4] = true;
            breakBeforeFlags[6] = true;
            breakBeforeFlags[7] = true;
            breakBeforeFlags[8] = true;
            breakBeforeFlags[9] = true;
            breakBeforeFlags[10] = true;
            breakBeforeFlags[11] = true;
            breakBeforeFlags[12] = true;
            breakBeforeFlags[13] = true;
            breakBeforeFlags[14] = true;
            breakBeforeFlags[17] = true;
            breakBeforeFlags[20] = true;
            breakBeforeFlags[28] = true;
            breakBeforeFlags[34] = true;
            breakBeforeFlags[35] = true;
            breakBeforeFlags[36] = true;
            breakBeforeFlags[37] = true;
            breakBeforeFlags[38] = true;
            breakBeforeFlags[40] = true;
            breakBeforeFlags[41] = true;
            breakBeforeFlags[42] = true;
            breakBeforeFlags[43] = true;
            breakBeforeFlags[44] = true;

            // Comes last. Every table-backed lookup below reads fields assigned here, and the
            // resources are read from the assembly that defines this class.
            LoadTables(typeof(CharacterProperties).GetTypeInfo().Assembly);
        }

        #region プロパティ

        /// <summary>
        /// Returns the loaded table itself; it is null only while the static constructor is still
        /// running.
        /// </summary>
        internal static SortedTable PrimaryTable => primaryTable;

        internal static SortedTable SecondaryTable => secondaryTable;

        /// <summary>
        /// Gives out the trie read by LoadTables; no method in this class queries it.
        /// </summary>
        internal static ScriptTrie ScriptTrieTable => scriptTrie;

        #endregion

        #region メソッド

        /// <summary>
        /// Looks up bracketPairs and returns the partner with its sign: positive when the input
        /// opens, negative when it closes, 0 when it isn't listed. For example, 12300 gives 12301
        /// and 12301 gives -12300. The caller must negate a negative result to get the opener's
        /// code point.
        /// </summary>
        internal static int GetBracketPair(int codePoint)
        {
            int num;
            if (bracketPairs.TryGetValue(codePoint, out num))
            {
                return num;
            }
            return 0;
        }

        internal static int GetCjkBracketVariant(int codePoint)
        {
            switch (codePoint)
            {
                case '\u2329':
                    return '\u3008';
                case '\u232A':
                    return '\u3009';
                case '\u3008':
                    return '\u2329';
                case '\u3009':
                    return '\u232A';
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unsigned counterpart of GetBracketPair backed by mirroredBrackets. It covers more than
        /// brackets: for example, 8804 returns 8805 and 8805 returns 8804. It returns 0 when the
        /// code point has no entry.
        /// </summary>
        internal static int GetMirroredBracket(int codePoint)
        {
            int num;
            if (mirroredBrackets.TryGetValue(codePoint, out num))
            {
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Code points missing from bidiClassTable always give false here, even though GetBidiClass
        /// would assign them a fallback class. Only an entry whose c value is 13 gives true.
        /// </summary>
        internal static bool IsBidiBracket(int codePoint)
        {
            int index = bidiClassTable.b(codePoint);
            return index >= 0 && bidiClassTable.djf[index].c == 13;
        }

        /// <summary>
        /// Pure membership test on the range set loaded from the resource, with no fallback ranges.
        /// </summary>
        internal static bool IsEmojiPresentation(int codePoint) => emojiPresentationRanges.b(codePoint);

        /// <summary>
        /// True exactly when bidiClassTable has no entry, which is the case where GetBidiClass
        /// leaves the table and uses its hard-coded ranges.
        /// </summary>
        internal static bool IsDefaultBidiClass(int codePoint) => bidiClassTable.b(codePoint) < 0;

        /// <summary>
        /// Returns the table's value unchanged, or 0 when the code point has no entry.
        /// </summary>
        internal static byte GetCombiningClass(int codePoint)
        {
            int index = combiningClassTable.b(codePoint);
            if (index >= 0)
            {
                return combiningClassTable.djf[index].c;
            }
            return 0;
        }

        /// <summary>
        /// Takes the class from bidiClassTable when it has an entry. Otherwise it tries, in order,
        /// the AL ranges, the R ranges, the ET range and the BN test, and falls back to L. The
        /// order matters because some AL ranges contain code points that the BN test would also
        /// accept.
        /// </summary>
        internal static Text.BidiClass GetBidiClass(int codePoint)
        {
            int index = bidiClassTable.b(codePoint);
            if (index >= 0)
            {
                return (Text.BidiClass)bidiClassTable.djf[index].c;
            }
            // Blocks with holes: each clause accepts a span minus an inner sub-span that belongs
            // to another class. For example, 1600 lies in 1536–2303 and is ≤ 1983, so it is AL,
            // while 2000 falls into the hole and continues to the R test. The mask test accepts
            // 0x1EE00–0x1EEFF (126464–126719). 65279 is caught here as AL before the BN test, even
            // though IsDefaultIgnorable(65279) is true.
            if ((codePoint >= 1536 && codePoint <= 2303 && (codePoint <= 1983 || codePoint >= 2144)) ||
                (codePoint >= 64336 && codePoint <= 65279 && (codePoint <= 64975 || codePoint >= 65136 || (codePoint >= 65008 && codePoint <= 65023))) ||
                (codePoint >= 68864 && codePoint <= 69375 && (codePoint <= 68927 || codePoint >= 69312)) ||
                (codePoint >= 69424 && codePoint <= 69487) ||
                (codePoint >= 126064 && codePoint <= 126287 && (codePoint <= 126143 || codePoint >= 126208)) ||
                (codePoint & 0x1FFF00) == 0x1EE00)
            {
                return Text.BidiClass.AL;
            }
            // Catches the holes left by the AL test. 2000 fails the AL clause (1984–2143 is
            // excluded there) and lands in 1984–2143 here, so it gets R. The mask test accepts
            // 0x1EF00–0x1EFFF (126720–126975).
            if ((codePoint >= 1984 && codePoint <= 2143) ||
                (codePoint >= 1424 && codePoint <= 1535) ||
                (codePoint >= 64285 && codePoint <= 64335) ||
                (codePoint >= 67584 && codePoint <= 68863) ||
                (codePoint >= 68928 && codePoint <= 69311) ||
                (codePoint >= 69376 && codePoint <= 69631 && (codePoint <= 69423 || codePoint >= 69488)) ||
                (codePoint >= 124928 && codePoint <= 126207 && (codePoint <= 126063 || codePoint >= 126144)) ||
                (codePoint >= 126288 && codePoint <= 126463) ||
                (codePoint & 0x1FFF00) == 0x1EF00)
            {
                return Text.BidiClass.R;
            }
            // The same span that GetLineBreakingClass maps to PR when its table has no entry.
            if (codePoint >= 8352 && codePoint <= 8399)
            {
                return Text.BidiClass.ET;
            }
            // Reached only by code points that no earlier range claimed. For example, 64980 is
            // inside 64336–65279 but in the AL clause's hole, matches no R or ET range, and is a
            // noncharacter, so it gets BN.
            if (IsNoncharacter(codePoint) || IsDefaultIgnorable(codePoint))
            {
                return Text.BidiClass.BN;
            }
            // Everything else without a table entry is treated as left-to-right.
            return Text.BidiClass.L;
        }

        /// <summary>
        /// A fixed list that doesn't use bidiClassTable, so its answer doesn't depend on the loaded
        /// resources. 1564 is also one of IsDefaultIgnorable's singletons.
        /// </summary>
        internal static bool IsBidiControl(int codePoint) => codePoint == 8206 || codePoint == 8207 || codePoint == 1564 || (codePoint >= 8294 && codePoint <= 8297);

        /// <summary>
        /// Code points without an entry get No_Joining_Group.
        /// </summary>
        internal static Text.JoiningGroup GetJoiningGroup(int codePoint)
        {
            int index = joiningGroupTable.b(codePoint);
            if (index >= 0)
            {
                return (Text.JoiningGroup)joiningGroupTable.djf[index].c;
            }
            return Text.JoiningGroup.No_Joining_Group;
        }

        /// <summary>
        /// Code points without an entry get joining type U.
        /// </summary>
        internal static Text.JoiningType GetJoiningType(int codePoint)
        {
            int index = joiningTypeTable.b(codePoint);
            if (index >= 0)
            {
                return (Text.JoiningType)joiningTypeTable.djf[index].c;
            }
            return Text.JoiningType.U;
        }

        /// <summary>
        /// The table value comes from a(index, codePoint), which receives the code point as well as
        /// the index. Without an entry, the listed ranges give f and everything else gives d. For
        /// example, 20000 gives f while 19950, in the gap 19904–19967, gives d.
        /// </summary>
        internal static EastAsianWidth GetEastAsianWidth(int codePoint)
        {
            int index = eastAsianWidthTable.b(codePoint);
            if (index >= 0)
            {
                return (EastAsianWidth)eastAsianWidthTable.a(index, codePoint);
            }
            if ((codePoint >= 13312 && codePoint <= 19903) ||
                (codePoint >= 19968 && codePoint <= 40959) ||
                (codePoint >= 63744 && codePoint <= 64255) ||
                (codePoint >= 131072 && codePoint <= 196605) ||
                (codePoint >= 196608 && codePoint <= 262141))
            {
                return EastAsianWidth.f;
            }
            return EastAsianWidth.d;
        }

        /// <summary>
        /// Only tests whether the table has an entry; the stored value is ignored.
        /// </summary>
        internal static bool IsIdeographicVariant(int codePoint) => ideographicVariantTable.b(codePoint) >= 0;

        /// <summary>
        /// Read through a(index, codePoint). Unlisted code points are Cn.
        /// </summary>
        internal static Text.GeneralCategory GetGeneralCategory(int codePoint)
        {
            int index = generalCategoryTable.b(codePoint);
            if (index >= 0)
            {
                return (Text.GeneralCategory)generalCategoryTable.a(index, codePoint);
            }
            return Text.GeneralCategory.Cn;
        }

        /// <summary>
        /// Reads wordBreakTable but returns the GraphemeBreakProperty type, defaulting to q when
        /// there is no entry.
        /// </summary>
        internal static GraphemeBreakProperty GetWordBreakClass(int codePoint)
        {
            int index = wordBreakTable.b(codePoint);
            if (index >= 0)
            {
                return (GraphemeBreakProperty)wordBreakTable.djf[index].c;
            }
            return GraphemeBreakProperty.q;
        }

        /// <summary>
        /// Code points without an entry get GraphemeBreakClass.a.
        /// </summary>
        internal static GraphemeBreakClass GetGraphemeBreakClass(int codePoint)
        {
            int index = graphemeBreakTable.b(codePoint);
            if (index >= 0)
            {
                return (GraphemeBreakClass)graphemeBreakTable.djf[index].c;
            }
            return GraphemeBreakClass.a;
        }

        /// <summary>
        /// Starts from v, replaces it with the table value when there is one, and then applies the
        /// optional full-width override.
        /// </summary>
        internal static EastAsianClass GetEastAsianClass(int codePoint, bool forceFullWidth)
        {
            EastAsianClass result = EastAsianClass.v;
            int index = eastAsianClassTable.b(codePoint);
            if (index >= 0)
            {
                result = (EastAsianClass)eastAsianClassTable.djf[index].c;
            }
            // The override skips code points ≤ 32 and results already u or q. For example, with
            // forceFullWidth true, 65 with no entry goes v → l, while 32 stays v.
            if (forceFullWidth && codePoint > 32 && result != EastAsianClass.u && result != EastAsianClass.q)
            {
                result = EastAsianClass.l;
            }
            return result;
        }

        /// <summary>
        /// Order of checks: table value via a(index, codePoint), then the PR span, then the ID
        /// ranges, then XX.
        /// </summary>
        internal static Text.LineBreakingClass GetLineBreakingClass(int codePoint)
        {
            int index = lineBreakingTable.b(codePoint);
            if (index >= 0)
            {
                return (Text.LineBreakingClass)lineBreakingTable.a(index, codePoint);
            }
            // Same span that GetBidiClass maps to ET.
            if ((codePoint >= 8352 && codePoint <= 8399))
            {
                return Text.LineBreakingClass.PR;
            }
            // Wider than GetEastAsianWidth's fallback: it also includes 126976–129791 and
            // 130048–131069. For example, 128512 with no entry gives ID, while 129900, in the gap
            // 129792–130047, gives XX.
            if ((codePoint >= 13312 && codePoint <= 19903) ||
                (codePoint >= 19968 && codePoint <= 40959) ||
                (codePoint >= 63744 && codePoint <= 64255) ||
                (codePoint >= 126976 && codePoint <= 129791) ||
                (codePoint >= 130048 && codePoint <= 131069) ||
                (codePoint >= 131072 && codePoint <= 196605) ||
                (codePoint >= 196608 && codePoint <= 262141))
            {
                return Text.LineBreakingClass.ID;
            }
            return Text.LineBreakingClass.XX;
        }

        /// <summary>
        /// Returns the same array instance on every call; a write through it changes what every
        /// other caller sees.
        /// </summary>
        internal static bool[] GetBreakAfterFlags() => breakAfterFlags;

        internal static bool[] GetBreakBeforeFlags() => breakBeforeFlags;

        /// <summary>
        /// Combines two fields of the entry: d is shifted into the high byte and c fills the low 8
        /// bits. For example, d = 1 and c = 42 give (1 &lt;&lt; 8) | 42 = 298, which is then cast
        /// to ScriptCode. Code points without an entry get Unknown.
        /// </summary>
        internal static Text.ScriptCode GetScriptCode(int codePoint)
        {
            int index = scriptCodeTable.b(codePoint);
            if (index >= 0)
            {
                var ent = scriptCodeTable.djf[index];
                return (Text.ScriptCode)(ent.d << 8 | ent.c);
            }
            return Text.ScriptCode.Unknown;
        }

        /// <summary>
        /// Two-step lookup: the table's c value selects a slot of unicodeScriptCodes. A slot beyond
        /// the literal list holds the enum default value, and an index past the array length throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static Text.ScriptCode GetScriptCodeByIndex(int codePoint)
        {
            int index = scriptIndexTable.b(codePoint);
            if (index >= 0)
            {
                return unicodeScriptCodes[scriptIndexTable.djf[index].c];
            }
            return Text.ScriptCode.Unknown;
        }

        /// <summary>
        /// Plain array read with no range check of its own. A tag value at or beyond the number of
        /// ScriptTag names throws IndexOutOfRangeException, and tags 0 and 1 both give Zxxx.
        /// </summary>
        internal static Text.ScriptCode GetScriptCodeByTag(Text.ScriptTag tag) => scriptTagCodes[(int)tag];

        /// <summary>
        /// Tries the reverse map first, so aliases such as Hira → kana ignore useLegacyTag. Only
        /// the ten codes skipped by the constructor reach the switch, where useLegacyTag picks the
        /// older or the newer tag; for example, Deva gives deva when it is true and dev2 when it is
        /// false. Any other missing code, including Zxxx, gives DFLT.
        /// </summary>
        internal static Text.ScriptTag GetScriptTag(Text.ScriptCode code, bool useLegacyTag)
        {
            Text.ScriptTag result;
            if (!scriptTagsByCode.TryGetValue(code, out result))
            {
                switch (code)
                {
                    case Text.ScriptCode.Beng:
                        result = useLegacyTag ? Text.ScriptTag.beng : Text.ScriptTag.bng2;
                        break;
                    case Text.ScriptCode.Deva:
                        result = useLegacyTag ? Text.ScriptTag.deva : Text.ScriptTag.dev2;
                        break;
                    case Text.ScriptCode.Gujr:
                        result = useLegacyTag ? Text.ScriptTag.gujr : Text.ScriptTag.gjr2;
                        break;
                    case Text.ScriptCode.Guru:
                        result = useLegacyTag ? Text.ScriptTag.guru : Text.ScriptTag.gur2;
                        break;
                    case Text.ScriptCode.Knda:
                        result = useLegacyTag ? Text.ScriptTag.knda : Text.ScriptTag.knd2;
                        break;
                    case Text.ScriptCode.Mlym:
                        result = useLegacyTag ? Text.ScriptTag.mlym : Text.ScriptTag.mlm2;
                        break;
                    case Text.ScriptCode.Mymr:
                        result = useLegacyTag ? Text.ScriptTag.mymr : Text.ScriptTag.mym2;
                        break;
                    case Text.ScriptCode.Orya:
                        result = useLegacyTag ? Text.ScriptTag.orya : Text.ScriptTag.ory2;
                        break;
                    case Text.ScriptCode.Taml:
                        result = useLegacyTag ? Text.ScriptTag.taml : Text.ScriptTag.tml2;
                        break;
                    case Text.ScriptCode.Telu:
                        result = useLegacyTag ? Text.ScriptTag.telu : Text.ScriptTag.tel2;
                        break;
                    default:
                        result = Text.ScriptTag.DFLT;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// A null culture gives Default. Otherwise the culture is reduced to a neutral one by a
        /// single parent step, and its name is looked up in languagesByName. Unknown names also
        /// give Default.
        /// </summary>
        internal static Text.Language GetLanguage(System.Globalization.CultureInfo culture)
        {
            Text.Language result = Text.Language.Default;
            if (culture != null)
            {
                // Only one step up: fr-FR becomes fr before the lookup. A specific culture whose
                // parent is itself specific is looked up under that parent's name and isn't
                // reduced further.
                if (!culture.IsNeutralCulture)
                {
                    culture = culture.Parent;
                }
                string name = culture.Name;
                // An empty name, as with the invariant culture, gives English instead of Default.
                if (name.Length == 0)
                {
                    return Text.Language.English;
                }
                Text.Language tmp;
                if (languagesByName.TryGetValue(name, out tmp))
                {
                    result = tmp;
                }
            }
            return result;
        }

        /// <summary>
        /// Upright when the orientation's underlying value is 0 or it is Tu. Because
        /// GetVerticalOrientation falls back to U or R, code points with no table entry are judged
        /// by verticalUprightRanges.
        /// </summary>
        internal static bool IsVerticalUpright(int codePoint)
        {
            Text.VerticalOrientation verticalOrientation = GetVerticalOrientation(codePoint);
            return (byte)verticalOrientation == 0 || verticalOrientation == Text.VerticalOrientation.Tu;
        }

        /// <summary>
        /// Table first, then the inline ranges. For example, 20000 without a table entry lies in
        /// 11904–42191 and gives U, while 65 without an entry gives R.
        /// </summary>
        internal static Text.VerticalOrientation GetVerticalOrientation(int codePoint)
        {
            int num = verticalOrientationTable.b(codePoint);
            if (num >= 0)
            {
                return (Text.VerticalOrientation)verticalOrientationTable.djf[num].c;
            }
            if (verticalUprightRanges.b(codePoint))
            {
                return Text.VerticalOrientation.U;
            }
            return Text.VerticalOrientation.R;
        }

        /// <summary>
        /// Checks the space, then ASCII controls 9–13 and 28–31, then the 8192–8203 run, then a
        /// short list of singletons. It uses no table.
        /// </summary>
        internal static bool IsWhiteSpace(int codePoint)
        {
            if (codePoint == 32)
            {
                return true;
            }
            if ((codePoint >= 9 && codePoint <= 13) || (codePoint >= 28 && codePoint <= 31))
            {
                return true;
            }
            // The whole run counts except 8199: 8198 gives true but 8199 gives false.
            if (codePoint >= 8192 && codePoint <= 8203)
            {
                return codePoint != 8199;
            }
            switch (codePoint)
            {
                case 133:
                case 5760:
                case 8232:
                case 8233:
                case 8287:
                case 12288:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Overlaps IsWhiteSpace but isn't a subset of it in either direction. Tab (9) is
        /// whitespace but not a newline here, and 8203 is accepted by both.
        /// </summary>
        internal static bool IsNewlineOrSeparator(int codePoint)
        {
            if ((codePoint >= 10 && codePoint <= 13) || (codePoint >= 28 && codePoint <= 31) || codePoint == 133 || codePoint == 8203 || codePoint == 8232 || codePoint == 8233)
            {
                return true;
            }
            return false;
        }

        internal static bool IsObjectReplacement(int codePoint) => codePoint == 65532;

        internal static bool IsTab(int codePoint) => codePoint == '\t';

        /// <summary>
        /// 8232 is also accepted by IsWhiteSpace and IsNewlineOrSeparator; this test accepts
        /// nothing else.
        /// </summary>
        internal static bool IsLineSeparator(int codePoint) => codePoint == 8232;

        /// <summary>
        /// 8233 is likewise accepted by both broader tests.
        /// </summary>
        internal static bool IsParagraphSeparator(int codePoint) => codePoint == 8233;

        /// <summary>
        /// Three disjoint spans: 6155–6157, 65024–65039 and 917760–917999. The nested comparisons
        /// pick the span by magnitude first. For example, 65030 gives true, 70000 is ≥ 65024 but
        /// below 917760 and above 65039 so it gives false, and 6158 gives false.
        /// </summary>
        internal static bool IsVariationSelector(int codePoint)
        {
            if (codePoint >= 65024)
            {
                if (codePoint >= 917760)
                {
                    return codePoint <= 917999;
                }
                return codePoint <= 65039;
            }
            return codePoint >= 6155 && codePoint <= 6157;
        }

        /// <summary>
        /// Singletons come first in the switch because they lie in the gaps between the cascade's
        /// ranges. Without that case, 12644 would hit the ≤ 65039 test and give false, since 12644
        /// &lt; 65024.
        /// </summary>
        internal static bool IsDefaultIgnorable(int codePoint)
        {
            switch (codePoint)
            {
                case 173:
                case 847:
                case 1564:
                case 12644:
                case 65279:
                case 65440:
                    return true;
                default:
                    // Each test pairs an ascending upper bound with its lower bound, so the first
                    // bound ≥ codePoint decides the answer and later tests never see it. For
                    // example, 6100 passes ≤ 6159 and fails ≥ 6155, giving false, while 8235
                    // passes ≤ 8238 and ≥ 8234, giving true. Reordering the tests breaks this.
                    if (codePoint <= 4448)
                    {
                        return codePoint >= 4447;
                    }
                    if (codePoint <= 6069)
                    {
                        return codePoint >= 6068;
                    }
                    if (codePoint <= 6159)
                    {
                        return codePoint >= 6155;
                    }
                    if (codePoint <= 8207)
                    {
                        return codePoint >= 8203;
                    }
                    if (codePoint <= 8238)
                    {
                        return codePoint >= 8234;
                    }
                    if (codePoint <= 8303)
                    {
                        return codePoint >= 8288;
                    }
                    if (codePoint <= 65039)
                    {
                        return codePoint >= 65024;
                    }
                    if (codePoint <= 65528)
                    {
                        return codePoint >= 65520;
                    }
                    if (codePoint <= 113827)
                    {
                        return codePoint >= 113824;
                    }
                    if (codePoint <= 119162)
                    {
                        return codePoint >= 119155;
                    }
                    // The mask keeps bits 12–20, so this accepts 0xE0000–0xE0FFF (917504–921599).
                    // For example, 917505 gives true and 200000 gives false.
                    return (codePoint & 0x1FF000) == 0xE0000;
            }
        }

        /// <summary>
        /// The mask test accepts the last two code points of every 65536-block, such as 65534,
        /// 65535 and 131071 (0x1FFFF &amp; 0xFFFE = 0xFFFE), but not 65533. The second test adds
        /// the run 64976–65007.
        /// </summary>
        internal static bool IsNoncharacter(int codePoint) => (codePoint & 0xFFFE) == 0xFFFE || (codePoint >= 0xFDD0 && codePoint <= 0xFDEF);

        #endregion
    }
}
