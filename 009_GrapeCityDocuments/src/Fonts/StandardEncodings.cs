/*
 * Maps PDF simple-font glyph names to the Unicode text they stand for, and gives 256-entry
 * code-to-name tables for the WinAnsi, Standard, MacRoman and Symbol encodings, plus a merged
 * StandardLatin table. The name map is built once from a space-separated list of name/code pairs
 * plus the single letters. When a name is not listed, TryGetChar falls back to parsing uniXXXX and
 * uXXXX-style names. Each encoding table is a string array indexed by code, filled by Build from
 * the printable ASCII names and a block of higher codes, with null where the encoding defines
 * nothing. All tables are static readonly fields set during type initialization, so their textual
 * order matters: s_Ascii must come before the encoding tables, and WinAnsi and Standard before
 * StandardLatin.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// The glyph names of the simple-font encodings of PDF (StandardEncoding, WinAnsiEncoding,
  /// MacRomanEncoding, the built-in encoding of the Symbol font) and the character each glyph
  /// name stands for.
  /// </summary>
  internal static class StandardEncodings
  {
    /// <summary>Glyph name, then the UTF-16 code of its character, in pairs.</summary>
    private const string NameData =
      "space 0020 exclam 0021 quotedbl 0022 numbersign 0023 dollar 0024 percent 0025 ampersand 0026 quotesingle 0027 " +
      "parenleft 0028 parenright 0029 asterisk 002A plus 002B comma 002C hyphen 002D period 002E slash 002F " +
      "zero 0030 one 0031 two 0032 three 0033 four 0034 five 0035 six 0036 seven 0037 eight 0038 nine 0039 " +
      "colon 003A semicolon 003B less 003C equal 003D greater 003E question 003F at 0040 " +
      "bracketleft 005B backslash 005C bracketright 005D asciicircum 005E underscore 005F grave 0060 " +
      "braceleft 007B bar 007C braceright 007D asciitilde 007E " +
      "exclamdown 00A1 cent 00A2 sterling 00A3 currency 00A4 yen 00A5 brokenbar 00A6 section 00A7 dieresis 00A8 " +
      "copyright 00A9 ordfeminine 00AA guillemotleft 00AB logicalnot 00AC registered 00AE macron 00AF degree 00B0 " +
      "plusminus 00B1 twosuperior 00B2 threesuperior 00B3 acute 00B4 mu 00B5 paragraph 00B6 periodcentered 00B7 " +
      "cedilla 00B8 onesuperior 00B9 ordmasculine 00BA guillemotright 00BB onequarter 00BC onehalf 00BD " +
      "threequarters 00BE questiondown 00BF " +
      "Agrave 00C0 Aacute 00C1 Acircumflex 00C2 Atilde 00C3 Adieresis 00C4 Aring 00C5 AE 00C6 Ccedilla 00C7 " +
      "Egrave 00C8 Eacute 00C9 Ecircumflex 00CA Edieresis 00CB Igrave 00CC Iacute 00CD Icircumflex 00CE Idieresis 00CF " +
      "Eth 00D0 Ntilde 00D1 Ograve 00D2 Oacute 00D3 Ocircumflex 00D4 Otilde 00D5 Odieresis 00D6 multiply 00D7 " +
      "Oslash 00D8 Ugrave 00D9 Uacute 00DA Ucircumflex 00DB Udieresis 00DC Yacute 00DD Thorn 00DE germandbls 00DF " +
      "agrave 00E0 aacute 00E1 acircumflex 00E2 atilde 00E3 adieresis 00E4 aring 00E5 ae 00E6 ccedilla 00E7 " +
      "egrave 00E8 eacute 00E9 ecircumflex 00EA edieresis 00EB igrave 00EC iacute 00ED icircumflex 00EE idieresis 00EF " +
      "eth 00F0 ntilde 00F1 ograve 00F2 oacute 00F3 ocircumflex 00F4 otilde 00F5 odieresis 00F6 divide 00F7 " +
      "oslash 00F8 ugrave 00F9 uacute 00FA ucircumflex 00FB udieresis 00FC yacute 00FD thorn 00FE ydieresis 00FF " +
      "dotlessi 0131 Lslash 0141 lslash 0142 OE 0152 oe 0153 Scaron 0160 scaron 0161 Ydieresis 0178 Zcaron 017D zcaron 017E " +
      "florin 0192 circumflex 02C6 caron 02C7 breve 02D8 dotaccent 02D9 ring 02DA ogonek 02DB tilde 02DC hungarumlaut 02DD " +
      "endash 2013 emdash 2014 quoteleft 2018 quoteright 2019 quotesinglbase 201A quotedblleft 201C quotedblright 201D " +
      "quotedblbase 201E dagger 2020 daggerdbl 2021 bullet 2022 ellipsis 2026 perthousand 2030 guilsinglleft 2039 " +
      "guilsinglright 203A fraction 2044 Euro 20AC trademark 2122 fi FB01 fl FB02 minus 2212 " +
      "notequal 2260 infinity 221E lessequal 2264 greaterequal 2265 partialdiff 2202 summation 2211 product 220F " +
      "pi 03C0 integral 222B Omega 03A9 radical 221A approxequal 2248 Delta 2206 lozenge 25CA apple F8FF " +
      "Alpha 0391 Beta 0392 Chi 03A7 Epsilon 0395 Phi 03A6 Gamma 0393 Eta 0397 Iota 0399 theta1 03D1 Kappa 039A " +
      "Lambda 039B Mu 039C Nu 039D Omicron 039F Pi 03A0 Theta 0398 Rho 03A1 Sigma 03A3 Tau 03A4 Upsilon 03A5 " +
      "sigma1 03C2 Xi 039E Psi 03A8 Zeta 0396 alpha 03B1 beta 03B2 chi 03C7 delta 03B4 epsilon 03B5 phi 03C6 " +
      "gamma 03B3 eta 03B7 iota 03B9 phi1 03D5 kappa 03BA lambda 03BB omicron 03BF theta 03B8 rho 03C1 sigma 03C3 " +
      "tau 03C4 upsilon 03C5 omega1 03D6 omega 03C9 xi 03BE psi 03C8 zeta 03B6 Upsilon1 03D2 " +
      "universal 2200 existential 2203 suchthat 220B asteriskmath 2217 congruent 2245 therefore 2234 perpendicular 22A5 " +
      "radicalex F8E5 similar 223C minute 2032 second 2033 club 2663 diamond 2666 heart 2665 spade 2660 " +
      "arrowboth 2194 arrowleft 2190 arrowup 2191 arrowright 2192 arrowdown 2193 proportional 221D " +
      "equivalence 2261 arrowvertex F8E6 arrowhorizex F8E7 carriagereturn 21B5 aleph 2135 Ifraktur 2111 Rfraktur 211C " +
      "weierstrass 2118 circlemultiply 2297 circleplus 2295 emptyset 2205 intersection 2229 union 222A " +
      "propersuperset 2283 reflexsuperset 2287 notsubset 2284 propersubset 2282 reflexsubset 2286 element 2208 " +
      "notelement 2209 angle 2220 gradient 2207 registerserif F6DA copyrightserif F6D9 trademarkserif F6DB " +
      "dotmath 22C5 logicaland 2227 logicalor 2228 arrowdblboth 21D4 arrowdblleft 21D0 arrowdblup 21D1 " +
      "arrowdblright 21D2 arrowdbldown 21D3 angleleft 2329 registersans F8E8 copyrightsans F8E9 trademarksans F8EA " +
      "parenlefttp F8EB parenleftex F8EC parenleftbt F8ED bracketlefttp F8EE bracketleftex F8EF bracketleftbt F8F0 " +
      "bracelefttp F8F1 braceleftmid F8F2 braceleftbt F8F3 braceex F8F4 angleright 232A integraltp 2320 integralex F8F5 " +
      "integralbt 2321 parenrighttp F8F6 parenrightex F8F7 parenrightbt F8F8 bracketrighttp F8F9 bracketrightex F8FA " +
      "bracketrightbt F8FB bracerighttp F8FC bracerightmid F8FD bracerightbt F8FE";

    /// <summary>
    /// Shared by every lookup and never handed out directly. CreateGlyphCharMap gives callers a
    /// separate copy, so changes they make do not reach this map.
    /// </summary>
    private static readonly Dictionary<string, char> s_CharByName = CreateCharMap();

    private static Dictionary<string, char> CreateCharMap()
    {
      // Ordinal comparison keeps glyph names case-sensitive. This matters because pairs such as
      // Alpha/alpha, OE/oe and Upsilon/upsilon map to different characters.
      var map = new Dictionary<string, char>(StringComparer.Ordinal);
      // RemoveEmptyEntries drops any empty tokens that doubled spaces would produce. Without it, a
      // stray empty token would shift the strict name/code alternation by one.
      var parts = NameData.Split(' ', StringSplitOptions.RemoveEmptyEntries);
      // Tokens alternate name, hex code, and i + 1 < Length skips a trailing name that has no
      // code. Each code is parsed as base 16, so "Euro 20AC" stores 0x20AC = 8364. A repeated name
      // keeps its last code because the indexer overwrites.
      for (int i = 0; i + 1 < parts.Length; i += 2)
        map[parts[i]] = (char) Convert.ToInt32(parts[i + 1], 16);
      // The single-letter glyph names are not in NameData. Each letter A–Z and a–z is its own
      // glyph name, so "A" maps to 'A'.
      for (char c = 'A'; c <= 'Z'; c++)
        map[c.ToString()] = c;
      for (char c = 'a'; c <= 'z'; c++)
        map[c.ToString()] = c;
      return map;
    }

    /// <summary>The character of every glyph name of the encodings (a copy the caller may keep).</summary>
    public static Dictionary<string, char> CreateGlyphCharMap() => new Dictionary<string, char>(s_CharByName, StringComparer.Ordinal);

    /// <summary>The character of a glyph name: a known name, or uniXXXX / uXXXX[XX]; false for others.</summary>
    public static bool TryGetChar(string name, out string text)
    {
      // text is null on every path that returns false.
      text = null;
      if (string.IsNullOrEmpty(name))
        return false;
      // Listed names are checked before the numeric forms, so a one-letter name like "u" resolves
      // to the letter u and is never parsed as a code.
      if (s_CharByName.TryGetValue(name, out char c))
      {
        text = c.ToString();
        return true;
      }
      // "uni" followed by four hex digits (total length 7) is read as one UTF-16 unit: "uni00E9"
      // parses 0x00E9 and yields that single char. Four hex digits cannot exceed 0xFFFF, so the
      // cast to char loses nothing. A uni name that fails here also fails the next test, because
      // 'n' is not a hex digit.
      if (name.Length == 7 && name.StartsWith("uni", StringComparison.Ordinal) && int.TryParse(name.AsSpan(3), System.Globalization.NumberStyles.HexNumber, null, out int u))
      {
        text = ((char) u).ToString();
        return true;
      }
      // 'u' followed by 4 to 6 hex digits is taken as a code point up to 0x10FFFF. "u0041" gives
      // "A". Above 0xFFFF, ConvertFromUtf32 returns a surrogate pair, so "u1F600" gives a two-char
      // string.
      if (name.Length >= 5 && name.Length <= 7 && name[0] == 'u' && int.TryParse(name.AsSpan(1), System.Globalization.NumberStyles.HexNumber, null, out int cp) && cp <= 0x10FFFF)
      {
        text = char.ConvertFromUtf32(cp);
        return true;
      }
      return false;
    }

    /// <summary>The printable ASCII glyph names, codes 32 to 126.</summary>
    private static readonly string[] s_Ascii =
    {
      "space", "exclam", "quotedbl", "numbersign", "dollar", "percent", "ampersand", "quotesingle",
      "parenleft", "parenright", "asterisk", "plus", "comma", "hyphen", "period", "slash",
      "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
      "colon", "semicolon", "less", "equal", "greater", "question", "at",
      "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z",
      "bracketleft", "backslash", "bracketright", "asciicircum", "underscore", "grave",
      "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z",
      "braceleft", "bar", "braceright", "asciitilde",
    };

    /// <summary>
    /// Returns a 256-slot array indexed by character code. First ascii fills the low codes, then
    /// high[i] is written at code start + i. An empty string in high marks an undefined code and
    /// becomes null, as does every slot neither step touches. Example: Standard starts at 161 with
    /// 91 entries, so it fills codes 161 to 251. start + high.Length must not exceed 256, or the
    /// write loop goes past the array.
    /// </summary>
    private static string[] Build(int start, string[] high, Action<string[]> ascii)
    {
      var names = new string[256];
      // The ascii callback runs before the high block, so the high block wins on any code both
      // cover. Symbol starts at 32 with a no-op callback, so its whole range comes from its own
      // list.
      ascii(names);
      for (int i = 0; i < high.Length; i++)
        names[start + i] = high[i].Length == 0 ? null : high[i];
      return names;
    }

    /// <summary>
    /// Copies the 95 names of s_Ascii into codes 32 to 126, leaving 0 to 31 and 127 null. It relies
    /// on s_Ascii already being initialized, which its position above the encoding tables ensures.
    /// </summary>
    private static void PlainAscii(string[] names) => Array.Copy(s_Ascii, 0, names, 32, s_Ascii.Length);

    /// <summary>WinAnsiEncoding (Windows code page 1252), codes 128 to 255.</summary>
    public static readonly string[] WinAnsi = Build(128, new[]
    {
      "Euro", "", "quotesinglbase", "florin", "quotedblbase", "ellipsis", "dagger", "daggerdbl",
      "circumflex", "perthousand", "Scaron", "guilsinglleft", "OE", "", "Zcaron", "",
      "", "quoteleft", "quoteright", "quotedblleft", "quotedblright", "bullet", "endash", "emdash",
      "tilde", "trademark", "scaron", "guilsinglright", "oe", "", "zcaron", "Ydieresis",
      "space", "exclamdown", "cent", "sterling", "currency", "yen", "brokenbar", "section",
      "dieresis", "copyright", "ordfeminine", "guillemotleft", "logicalnot", "hyphen", "registered", "macron",
      "degree", "plusminus", "twosuperior", "threesuperior", "acute", "mu", "paragraph", "periodcentered",
      "cedilla", "onesuperior", "ordmasculine", "guillemotright", "onequarter", "onehalf", "threequarters", "questiondown",
      "Agrave", "Aacute", "Acircumflex", "Atilde", "Adieresis", "Aring", "AE", "Ccedilla",
      "Egrave", "Eacute", "Ecircumflex", "Edieresis", "Igrave", "Iacute", "Icircumflex", "Idieresis",
      "Eth", "Ntilde", "Ograve", "Oacute", "Ocircumflex", "Otilde", "Odieresis", "multiply",
      "Oslash", "Ugrave", "Uacute", "Ucircumflex", "Udieresis", "Yacute", "Thorn", "germandbls",
      "agrave", "aacute", "acircumflex", "atilde", "adieresis", "aring", "ae", "ccedilla",
      "egrave", "eacute", "ecircumflex", "edieresis", "igrave", "iacute", "icircumflex", "idieresis",
      "eth", "ntilde", "ograve", "oacute", "ocircumflex", "otilde", "odieresis", "divide",
      "oslash", "ugrave", "uacute", "ucircumflex", "udieresis", "yacute", "thorn", "ydieresis",
    }, PlainAscii);

    /// <summary>StandardEncoding (the Adobe standard Latin encoding), codes 161 to 251.</summary>
    public static readonly string[] Standard = Build(161, new[]
    {
      "exclamdown", "cent", "sterling", "fraction", "yen", "florin", "section", "currency",
      "quotesingle", "quotedblleft", "guillemotleft", "guilsinglleft", "guilsinglright", "fi", "fl", "",
      "endash", "dagger", "daggerdbl", "periodcentered", "", "paragraph", "bullet", "quotesinglbase",
      "quotedblbase", "quotedblright", "guillemotright", "ellipsis", "perthousand", "", "questiondown", "",
      "grave", "acute", "circumflex", "tilde", "macron", "breve", "dotaccent", "dieresis",
      "", "ring", "cedilla", "", "hungarumlaut", "ogonek", "caron", "emdash",
      "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
      "AE", "", "ordfeminine", "", "", "", "", "Lslash", "Oslash", "OE", "ordmasculine", "", "", "", "", "",
      "ae", "", "", "", "dotlessi", "", "", "lslash", "oslash", "oe", "germandbls",
    }, names =>
    {
      // StandardEncoding follows the ASCII layout except at two codes. 0x27 (39) holds quoteright
      // instead of quotesingle, and 0x60 (96) holds quoteleft instead of grave. quotesingle and
      // grave reappear in the high block at 169 and 193.
      PlainAscii(names);
      names[0x27] = "quoteright";
      names[0x60] = "quoteleft";
    });

    /// <summary>MacRomanEncoding, codes 128 to 255.</summary>
    public static readonly string[] MacRoman = Build(128, new[]
    {
      "Adieresis", "Aring", "Ccedilla", "Eacute", "Ntilde", "Odieresis", "Udieresis", "aacute",
      "agrave", "acircumflex", "adieresis", "atilde", "aring", "ccedilla", "eacute", "egrave",
      "ecircumflex", "edieresis", "iacute", "igrave", "icircumflex", "idieresis", "ntilde", "oacute",
      "ograve", "ocircumflex", "odieresis", "otilde", "uacute", "ugrave", "ucircumflex", "udieresis",
      "dagger", "degree", "cent", "sterling", "section", "bullet", "paragraph", "germandbls",
      "registered", "copyright", "trademark", "acute", "dieresis", "notequal", "AE", "Oslash",
      "infinity", "plusminus", "lessequal", "greaterequal", "yen", "mu", "partialdiff", "summation",
      "product", "pi", "integral", "ordfeminine", "ordmasculine", "Omega", "ae", "oslash",
      "questiondown", "exclamdown", "logicalnot", "radical", "florin", "approxequal", "Delta", "guillemotleft",
      "guillemotright", "ellipsis", "space", "Agrave", "Atilde", "Otilde", "OE", "oe",
      "endash", "emdash", "quotedblleft", "quotedblright", "quoteleft", "quoteright", "divide", "lozenge",
      "ydieresis", "Ydieresis", "fraction", "currency", "guilsinglleft", "guilsinglright", "fi", "fl",
      "daggerdbl", "periodcentered", "quotesinglbase", "quotedblbase", "perthousand", "Acircumflex", "Ecircumflex", "Aacute",
      "Edieresis", "Egrave", "Iacute", "Icircumflex", "Idieresis", "Igrave", "Oacute", "Ocircumflex",
      "apple", "Ograve", "Uacute", "Ucircumflex", "Ugrave", "dotlessi", "circumflex", "tilde",
      "macron", "breve", "dotaccent", "ring", "cedilla", "hungarumlaut", "ogonek", "caron",
    }, PlainAscii);

    /// <summary>The built-in encoding of the Symbol font, codes 32 to 254.</summary>
    public static readonly string[] Symbol = Build(32, new[]
    {
      "space", "exclam", "universal", "numbersign", "existential", "percent", "ampersand", "suchthat",
      "parenleft", "parenright", "asteriskmath", "plus", "comma", "minus", "period", "slash",
      "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
      "colon", "semicolon", "less", "equal", "greater", "question",
      "congruent", "Alpha", "Beta", "Chi", "Delta", "Epsilon", "Phi", "Gamma",
      "Eta", "Iota", "theta1", "Kappa", "Lambda", "Mu", "Nu", "Omicron",
      "Pi", "Theta", "Rho", "Sigma", "Tau", "Upsilon", "sigma1", "Omega",
      "Xi", "Psi", "Zeta", "bracketleft", "therefore", "bracketright", "perpendicular", "underscore",
      "radicalex", "alpha", "beta", "chi", "delta", "epsilon", "phi", "gamma",
      "eta", "iota", "phi1", "kappa", "lambda", "mu", "nu", "omicron",
      "pi", "theta", "rho", "sigma", "tau", "upsilon", "omega1", "omega",
      "xi", "psi", "zeta", "braceleft", "bar", "braceright", "similar", "",
      "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
      "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
      "Euro", "Upsilon1", "minute", "lessequal", "fraction", "infinity", "florin", "club",
      "diamond", "heart", "spade", "arrowboth", "arrowleft", "arrowup", "arrowright", "arrowdown",
      "degree", "plusminus", "second", "greaterequal", "multiply", "proportional", "partialdiff", "bullet",
      "divide", "notequal", "equivalence", "approxequal", "ellipsis", "arrowvertex", "arrowhorizex", "carriagereturn",
      "aleph", "Ifraktur", "Rfraktur", "weierstrass", "circlemultiply", "circleplus", "emptyset", "intersection",
      "union", "propersuperset", "reflexsuperset", "notsubset", "propersubset", "reflexsubset", "element", "notelement",
      "angle", "gradient", "registerserif", "copyrightserif", "trademarkserif", "product", "radical", "dotmath",
      "logicalnot", "logicaland", "logicalor", "arrowdblboth", "arrowdblleft", "arrowdblup", "arrowdblright", "arrowdbldown",
      "lozenge", "angleleft", "registersans", "copyrightsans", "trademarksans", "summation", "parenlefttp", "parenleftex",
      "parenleftbt", "bracketlefttp", "bracketleftex", "bracketleftbt", "bracelefttp", "braceleftmid", "braceleftbt", "braceex",
      "", "angleright", "integral", "integraltp", "integralex", "integralbt", "parenrighttp", "parenrightex",
      "parenrightbt", "bracketrighttp", "bracketrightex", "bracketrightbt", "bracerighttp", "bracerightmid", "bracerightbt",
    }, names => { });

    /// <summary>
    /// The codes a standard Latin font (Times, Helvetica, Courier) is written with: WinAnsi, and
    /// the glyphs of StandardEncoding that WinAnsi lacks in codes WinAnsi leaves unused.
    /// </summary>
    public static readonly string[] StandardLatin = CreateStandardLatin();

    /// <summary>
    /// Starts from WinAnsi and places each StandardEncoding glyph that WinAnsi lacks into the
    /// lowest code still null, scanning Standard in code order. Traced through the tables: fraction
    /// is the first such name and lands at code 1, then fi at 2 and fl at 3. After them come breve,
    /// dotaccent, ring, hungarumlaut, ogonek, caron, Lslash, dotlessi and lslash, at codes 4 to 12.
    /// </summary>
    private static string[] CreateStandardLatin()
    {
      // Clone gives a separate array, so filling free codes never alters the shared WinAnsi table.
      var names = (string[]) WinAnsi.Clone();
      // Holds every name already present, so a glyph is never given a second code by this method.
      // WinAnsi itself already names space at 32 and 160 and hyphen at 45 and 173; the set just
      // records each name once.
      var used = new HashSet<string>(StringComparer.Ordinal);
      foreach (var n in names)
        if (n != null)
          used.Add(n);
      // Code 0 is left undefined, so the search for free slots starts at 1. free only moves
      // forward, because a slot once filled stays filled.
      int free = 1;
      foreach (var n in Standard)
      {
        if (n == null || used.Contains(n))
          continue;
        // Steps over codes WinAnsi defines. The null slots in WinAnsi are 1 to 31, 127, and the
        // gaps 129, 141, 143, 144 and 157, so the lowest free codes are used first.
        while (free < 256 && names[free] != null)
          free++;
        // Once no slot is left, the remaining names are dropped rather than written past code 255.
        // With these tables only 12 names need placing, so the free slots below 32 are enough.
        if (free >= 256)
          break;
        names[free] = n;
        used.Add(n);
      }
      return names;
    }
  }
}
