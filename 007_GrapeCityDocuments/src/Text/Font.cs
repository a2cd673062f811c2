using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Text
{
  public partial class Font
  {
    /// <summary>
    /// Location of one table's bytes: Offset and Length inside the font data as read from the
    /// directory, which are the stored bytes for compressed fonts. Cache weakly holds the table
    /// object last parsed from the entry, so a later LoadTables call can reuse it until the garbage
    /// collector reclaims it. A null or dead reference only means the table is parsed again.
    /// </summary>
    internal struct TableEntry
    {
      internal WeakReference<TagWriterBase> Cache;
      internal int Offset;
      internal int Length;

      internal TableEntry(int offset, int length)
      {
        this.Cache = null;
        this.Offset = offset;
        this.Length = length;
      }
    }

    /// <summary>
    /// Kept in m_compressedEntries at the same position as the matching TableEntry, and only for
    /// compressed fonts. CompressedOffset holds the value ReadTableDirectory reads at record offset
    /// 12, which DecompressTable takes as the decoded length. ByteCache weakly holds the decoded
    /// bytes, so a repeated load, or the paired entry built on the same bytes, decodes them only
    /// once.
    /// </summary>
    internal struct CompressedTableEntry
    {
      internal WeakReference<byte[]> ByteCache;
      internal int CompressedOffset;

      internal CompressedTableEntry(int compressedOffset)
      {
        this.ByteCache = null;
        this.CompressedOffset = compressedOffset;
      }
    }

    #region private member
    /// <summary>
    /// One entry per present table, in directory order, plus a duplicate entry placed right after
    /// each table that has a paired slot; m_tableIndex stores each slot's 1-based position in this
    /// list.
    /// </summary>
    StructList<TableEntry> m_tableEntries;
    /// <summary>
    /// Null for uncompressed fonts, and every loading path uses that null check to tell the two
    /// layouts apart; otherwise this list runs parallel to m_tableEntries, position for position.
    /// </summary>
    StructList<CompressedTableEntry> m_compressedEntries;
    /// <summary>
    /// One byte per TableTag value: 0 means the table is absent, and any other value n means entry
    /// n - 1 of m_tableEntries. The HasXxx properties, LoadMetrics and the loaders read fixed slots
    /// of this array, and it is null until ReadTableDirectory has run.
    /// </summary>
    byte[] m_tableIndex;
    string m_fullFontName;
    string m_typographicFamilyName;
    string m_postScriptName;
    string m_familyName;
    string m_version;
    string m_copyrightNotice;
    string m_licenseDescription;
    string m_licenseInfoUrl;
    /// <summary>
    /// Distinct family names from the name table other than the chosen family; stays null when the
    /// table held only one distinct family name.
    /// </summary>
    string[] m_alternateFamilyNames;
    LocalFamilyName[] m_localFamilyNames;
    LocalFamilyName[] m_localTypographicFamilyNames;
    LocalFamilyName[] m_localFullFontNames;
    string m_path;
    /// <summary>
    /// Built once, lazily, by SetupCodeMap and never reset; readers reach it through the m_charMap
    /// ?? GetCharMap() pattern.
    /// </summary>
    CharMap m_charMap;
    byte[] m_panose;
    uint[] m_unicodeRanges;
    uint m_codePageRange1;
    uint m_codePageRange2;
    /// <summary>
    /// Both link lists are created on the first add, and every access to them locks this instance.
    /// </summary>
    List<FontLink> m_linkedFonts;
    List<FontLink> m_eudcLinks;
    /// <summary>
    /// LoadTables and LoadCMap use m_data when it is non-null and otherwise open m_path, so at
    /// least one of the two has to locate the font bytes.
    /// </summary>
    byte[] m_data;
    /// <summary>
    /// Created by GetOrCreateBitmapCache and dropped when UseBitmapCache is switched off.
    /// </summary>
    object m_bitmapCache;
    object m_tag;
    /// <summary>
    /// Set from outside through HintingCache and cleared when EnableHinting is switched off.
    /// </summary>
    List<WeakReference> m_hintingCache;
    int m_fontRevision;
    readonly int m_collectionCount;
    /// <summary>
    /// Taken from the static counter in the constructor, so each instance in the process gets its
    /// own number, starting at 1.
    /// </summary>
    readonly int m_innerId;
    FontFamilyClass m_familyClass;
    FontFlags m_flags;
    ushort m_unitsPerEm;
    ushort m_numGlyphs;
    ushort m_numHMetrics;
    ushort m_numVMetrics;
    /// <summary>
    /// Filled from the OS/2 table when CreateTable parses it and used by SetupCodeMap to bound its
    /// scan of code points; both stay zero otherwise.
    /// </summary>
    ushort m_firstCharIndex;
    ushort m_lastCharIndex;
    ushort m_weightClass;
    ushort m_widthClass;
    short m_avgCharWidth;
    short m_capHeight;
    short m_xHeight;
    short m_subscriptYOffset;
    short m_superscriptYOffset;
    short m_subscriptYSize;
    short m_superscriptYSize;
    /// <summary>
    /// Set by LoadMetrics with the typographic descender stored negated, so a file value of -410 is
    /// kept as 410; the hhea descender and the chosen line descender follow the same sign rule.
    /// </summary>
    short m_typoAscender;
    short m_typoDescender;
    short m_typoLineGap;
    int m_hheaAscender;
    int m_hheaDescender;
    int m_winAscent;
    int m_winDescent;
    /// <summary>
    /// False when the font had no OS/2 table and LoadMetrics used the scaled default one instead;
    /// GetExtensionMetrics checks it before trusting the typographic values.
    /// </summary>
    bool m_hasOs2Table;
    float m_italicAngle;
    /// <summary>
    /// Line metrics that LoadMetrics picks from the typographic, Win or hhea values. The descender
    /// is positive below the baseline, so ascender plus descender plus gap is the line spacing.
    /// </summary>
    int m_ascender;
    int m_descender;
    int m_lineGap;
    /// <summary>
    /// No vertical ascent is read from the font: LoadMetrics splits the em in half, and only the
    /// line gap comes from the vertical header.
    /// </summary>
    int m_verticalAscender;
    int m_verticalDescender;
    int m_verticalLineGap;
    /// <summary>
    /// Metrics scaled to a 1000-unit em and rounded, as exposed by the Pdf properties.
    /// </summary>
    int m_capHeightPdf;
    int m_xHeightPdf;
    int m_externalLeadingPdf;
    int m_ascentPdf;
    int m_descentPdf;
    int m_bboxLeftPdf;
    int m_bboxTopPdf;
    int m_bboxRightPdf;
    int m_bboxBottomPdf;
    /// <summary>
    /// Set by LoadBaselines in font units, relative to the roman baseline when the font gives one.
    /// </summary>
    short m_hangingBaseline;
    short m_ideographicCenteredBaseline;
    short m_ideographicLowBaseline;
    short m_mathBaseline;
    /// <summary>
    /// Strikethrough values come from the OS/2 table; underline values come from the post table or
    /// fixed defaults.
    /// </summary>
    short m_strikethroughPosition;
    short m_strikethroughThickness;
    short m_underlinePosition;
    short m_underlineThickness;
    #endregion

    #region static member
    /// <summary>
    /// Shared zero-length results returned instead of null, so callers can enumerate them without
    /// null checks.
    /// </summary>
    static readonly FontLink[] s_emptyLinkedFonts = new FontLink[0];
    static readonly LocalFamilyName[] s_emptyLocalNames = new LocalFamilyName[0];
    static readonly char[] s_lineBreakChars = new char[] { '\n', '\r' }; // cr and lf
    /// <summary>
    /// Default OS/2 tables that LoadMetrics scales to the font's em when the font has no OS/2
    /// table; s_defaultPostScriptUnitsPerEm and s_defaultTrueTypeUnitsPerEm give the em each one
    /// was built for.
    /// </summary>
    static readonly Os2Table s_defaultPostScriptOs2;
    static readonly Os2Table s_defaultTrueTypeOs2;
    static readonly int s_defaultPostScriptUnitsPerEm = 1000;
    static readonly int s_defaultTrueTypeUnitsPerEm = 2048;
    /// <summary>
    /// Incremented atomically in the constructor to number the instances.
    /// </summary>
    static int s_fontCount;
    /// <summary>
    /// Process-wide default EUDC font, written and read under a lock on typeof(Font);
    /// s_hasDefaultEudcFont serves as a lock-free hint that one is set.
    /// </summary>
    static Font s_defaultEudcFont;
    static bool s_hasDefaultEudcFont;

    /// <summary>
    /// Parses the two embedded default OS/2 tables once per process; each byte array is pinned only
    /// while Os2Table reads it.
    /// </summary>
    static unsafe Font()
    {
      byte[] os2Data = Convert.FromBase64String("AAIB9wGQAAUABAK8AooAAACMArwCigAAAd0AMgD6AAACAAUGAAAAAgAEgAAAL0AAAEoAAAAAAAAAAFBJWloAQAAg+wIC7v8GAAADqQDnAAAAAQAAAAAC3gLOAAAAIAAC");
      fixed (byte* p = os2Data)
      {
        s_defaultPostScriptOs2 = new Os2Table(p, os2Data.Length);
      }

      os2Data = Convert.FromBase64String("AAMDiAGQAAUACAWaBTMAAAEbBZoFMwAAA9EAZgISCAUCCwYEAgICAgIE4AAu/8AAeFsAAAAJAAAAAFRNQyAAQAAg//wF0/5RATMHPgGyQAAB////AAAEJgW7AAAAIAAV");
      fixed (byte* p = os2Data)
      {
        s_defaultTrueTypeOs2 = new Os2Table(p, os2Data.Length);
      }
    }
    #endregion

    #region default EUDC font
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool HasDefaultEudcFont
    {
      get { return s_hasDefaultEudcFont; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static Font GetDefaultEudcFont()
    {
      // The flag is read before taking the lock, so the result is null when no default is set. A
      // concurrent UpdateDefaultEudcFont that clears the default after the flag was read also
      // yields null.
      Font font = null;
      if (s_hasDefaultEudcFont)
      {
        lock (typeof(Font))
        {
          font = s_defaultEudcFont;
        }
      }
      return font;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void UpdateDefaultEudcFont(Font eudcFont)
    {
      // A CFF2 font is refused through FontValidator, and passing null clears the default. When
      // null is passed and nothing is set, the lock is skipped, since nothing would change.
      bool hasFont = false;
      if (eudcFont != null)
      {
        if (eudcFont.HasCFF2)
        {
          FontValidator.ThrowCff2AsLinkedFont();
        }
        hasFont = true;
      }

      if (hasFont || s_hasDefaultEudcFont)
      {
        lock (typeof(Font))
        {
          s_hasDefaultEudcFont = hasFont;
          s_defaultEudcFont = eudcFont;
        }
      }
    }
    #endregion

    #region create from file
    public static Font FromFile(string path, bool initCodeMap = false)
    {
      // All the factories only check their arguments and defer to FontLoader; the WithFallback
      // variants always ask for the code map and pass eudcNames on.
      return FontLoader.LoadFile(path, initCodeMap, null);
    }

    internal static Font FromFileWithFallback(string path, string[] eudcNames)
    {
      return FontLoader.LoadFile(path, true, eudcNames);
    }

    public static Font FromFile(string path, string fullFontName)
    {
      // Only fullFontName is checked here, and the path goes to FontLoader as given.
      if (fullFontName == null)
      {
        throw new ArgumentNullException("fullFontName");
      }

      return FontLoader.LoadFileByName(path, fullFontName);
    }

    public static int CollectionFromFile(string path, List<Font> fonts, bool initCodeMap = false)
    {
      // Fills the caller's list and returns FontLoader's count; the list must not be null.
      if (fonts == null)
      {
        throw new ArgumentNullException("fonts");
      }

      return FontLoader.LoadAllFromFile(path, fonts, initCodeMap);
    }
    #endregion

    #region create from array object
    public static Font FromArray(byte[] fontData, bool initCodeMap = false)
    {
      if (fontData == null)
      {
        throw new ArgumentNullException("fontData");
      }

      return FontLoader.LoadData(fontData, initCodeMap, null);
    }

    internal static Font FromArrayWithFallback(byte[] fontData, string[] eudcNames)
    {
      if (fontData == null)
      {
        throw new ArgumentNullException("fontData");
      }

      return FontLoader.LoadData(fontData, true, eudcNames);
    }

    public static Font FromArray(byte[] fontData, string fullFontName)
    {
      if (fontData == null)
      {
        throw new ArgumentNullException("fontData");
      }

      if (fullFontName == null)
      {
        throw new ArgumentNullException("fullFontName");
      }

      return FontLoader.LoadDataByName(fontData, fullFontName);
    }

    public static int CollectionFromArray(byte[] fontData, List<Font> fonts, bool initCodeMap = false)
    {
      if (fontData == null)
      {
        throw new ArgumentNullException("fontData");
      }

      if (fonts == null)
      {
        throw new ArgumentNullException("fonts");
      }

      return FontLoader.LoadAllFromData(fontData, fonts, initCodeMap);
    }
    #endregion

    #region create from stream object
    public static Font FromStream(Stream stream, int bytesToRead = -1, bool initCodeMap = false)
    {
      // A bytesToRead of -1 is passed through unchanged, and the stream itself is not checked
      // here.
      return FontLoader.LoadStream(stream, bytesToRead, initCodeMap, null);
    }

    internal static Font FromStreamWithFallback(Stream stream, int bytesToRead, string[] eudcNames)
    {
      return FontLoader.LoadStream(stream, bytesToRead, true, eudcNames);
    }

    public static Font FromStream(Stream stream, string fullFontName, int bytesToRead = -1)
    {
      if (fullFontName == null)
      {
        throw new ArgumentNullException("fullFontName");
      }

      return FontLoader.LoadStreamByName(stream, fullFontName, bytesToRead);
    }

    public static int CollectionFromStream(Stream stream, List<Font> fonts, int bytesToRead = -1,
      bool initCodeMap = false)
    {
      if (fonts == null)
      {
        throw new ArgumentNullException("fonts");
      }

      return FontLoader.LoadAllFromStream(stream, fonts, bytesToRead, initCodeMap);
    }
    #endregion

    #region constructors
    internal Font(int collectionCount, bool postScript, bool compressed)
    {
      // Only the flags known before loading are set here; ReadTableDirectory and LoadMetrics fill
      // the rest of the state. A collectionCount of zero or less leaves the Collection flag clear
      // and m_collectionCount at 0.
      if (collectionCount > 0)
      {
        this.m_collectionCount = collectionCount;
        this.m_flags |= FontFlags.Collection;
      }
      if (postScript)
      {
        this.m_flags |= FontFlags.PostScript;
      }

      if (compressed)
      {
        this.m_flags |= FontFlags.Compressed;
      }

      this.m_innerId = Interlocked.Increment(ref s_fontCount);
    }
    #endregion

    #region public properties
    public bool PostScript
    {
      get
      {
        return (this.m_flags & FontFlags.PostScript) != 0;
      }
    }

    public bool HasCFF2
    {
      get
      {
        // Reads slot 5 of the table index. Like every slot-based property, this throws if called
        // before ReadTableDirectory has set m_tableIndex.
        return this.m_tableIndex[5] != 0;
      }
    }

    public bool Compressed
    {
      get
      {
        return (this.m_flags & FontFlags.Compressed) != 0;
      }
    }

    public bool Collection
    {
      get
      {
        return (this.m_flags & FontFlags.Collection) != 0;
      }
    }

    public bool UseBitmapCache
    {
      get
      {
        // Switching the cache off sets the flag and drops the cache under the instance lock, so
        // GetOrCreateBitmapCache cannot recreate it in between. Switching it on only clears the
        // flag, and the cache is rebuilt lazily on next use.
        return (this.m_flags & FontFlags.NoBitmapCache) == 0;
      }

      set
      {
        if (value)
        {
          this.m_flags &= ~FontFlags.NoBitmapCache;
        }
        else if (this.UseBitmapCache)
        {
          lock (this)
          {
            this.m_flags |= FontFlags.NoBitmapCache;
            this.m_bitmapCache = null;
          }
        }
      }
    }

    public bool EnableHinting
    {
      get
      {
        // Hinting is off for PostScript fonts, for fonts that LoadMetrics marked as having no
        // glyph instructions, and when it has been disabled here. Setting true only clears the
        // user flag, so it cannot turn hinting on for the first two cases. Turning it off drops
        // the hinting cache under the lock.
        return ((this.m_flags & (FontFlags.PostScript | FontFlags.NoGlyphInstructions | FontFlags.DisableHinting)) == 0);
      }

      set
      {
        if (value)
        {
          this.m_flags &= ~FontFlags.DisableHinting;
        }
        else if (this.EnableHinting)
        {
          lock (this)
          {
            this.m_flags |= FontFlags.DisableHinting;
            this.m_hintingCache = null;
          }
        }
      }
    }

    public bool PermissionToEmbedGranted
    {
      get
      {
        // This flag overrides the font's CannotEmbed restriction inside CanEmbed only; it does not
        // lift the subset restriction.
        return (this.m_flags & FontFlags.PermissionToEmbedGranted) != 0;
      }

      set
      {
        if (value)
        {
          this.m_flags |= FontFlags.PermissionToEmbedGranted;
        }
        else
        {
          this.m_flags &= ~FontFlags.PermissionToEmbedGranted;
        }
      }
    }

    /// <summary>
    /// Returns the font data if this font was created from a byte array object.
    /// </summary>
    public byte[] FontData
    {
      get
      {
        return this.m_data;
      }
      internal set
      {
        this.m_data = value;
      }
    }

    /// <summary>
    /// Returns the font file path if this font was created from a font file.
    /// </summary>
    public string FontPath
    {
      get { return this.m_path; }
      internal set
      {
        this.m_path = value;
      }
    }

    public string FontFileName
    {
      // Path.GetFileName returns null for a null path, so this is null whenever m_path is null.
      get { return Path.GetFileName(this.m_path); }
    }

    public string FullFontName
    {
      get { return this.m_fullFontName; }
    }

    public LocalFamilyName[] LocalFullFontNames
    {
      get { return this.m_localFullFontNames; }
    }

    public string FontFamilyName
    {
      get { return this.m_familyName; }
    }

    public LocalFamilyName[] LocalFamilyNames
    {
      get { return this.m_localFamilyNames; }
    }

    public string TypographicFamilyName
    {
      get { return this.m_typographicFamilyName; }
    }

    public string PostScriptName
    {
      get { return this.m_postScriptName; }
    }

    public LocalFamilyName[] LocalTypographicFamilyNames
    {
      get { return this.m_localTypographicFamilyNames; }
    }

    public string Version
    {
      get { return this.m_version; }
    }

    public int FontRevision
    {
      get { return this.m_fontRevision; }
    }

    public string CopyrightNotice
    {
      get { return this.m_copyrightNotice; }
    }

    public string LicenseDescription
    {
      get { return this.m_licenseDescription; }
    }

    public string LicenseInfoURL
    {
      get { return this.m_licenseInfoUrl; }
    }

    /// <summary>
    /// Returns the flags information.
    /// </summary>
    public FontFlags Flags
    {
      get { return this.m_flags; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font is a fixedpitch font.
    /// </summary>
    public bool IsFixedPitch
    {
      get { return (this.m_flags & FontFlags.FixedPitch) != 0; }
    }

    public bool IsVerticalFont
    {
      get
      {
        return (this.m_flags & FontFlags.Vertical) != 0;
      }
    }

    public bool IsColorFont
    {
      get
      {
        // Needs both slots 6 and 7 to be nonzero; LoadMetrics has already cleared slot 6 when slot
        // 7 is empty.
        return this.m_tableIndex[6] != 0 && this.m_tableIndex[7] != 0;
      }
    }

    /// <summary>
    /// Returns the Panose data.
    /// </summary>
    public byte[] Panose
    {
      get { return this.m_panose; }
    }

    public float ItalicAngle
    {
      get { return this.m_italicAngle; }
    }

    public FontFamilyClass FamilyClass
    {
      get { return this.m_familyClass; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font has permission for embedding.
    /// </summary>
    public bool CanEmbed
    {
      get
      {
        // Embedding is allowed when the CannotEmbed bit is clear or PermissionToEmbedGranted
        // overrides it. In addition, when CannotSubset is set, the font must be neither compressed
        // nor part of a collection. For example, CannotEmbed | PermissionToEmbedGranted gives
        // true, while CannotSubset | Compressed gives false even with permission granted.
        FontFlags f = this.m_flags;
        return ((f & FontFlags.CannotEmbed) == 0 || (f & FontFlags.PermissionToEmbedGranted) != 0)
          && ((f & FontFlags.CannotSubset) == 0 || (f & (FontFlags.Compressed | FontFlags.Collection)) == 0);
      }
    }

    public bool CanSubset
    {
      get
      {
        return (this.m_flags & FontFlags.CannotSubset) == 0;
      }
    }

    /// <summary>
    /// Returns the weight class of this font.
    /// </summary>
    public int WeightClass
    {
      get { return this.m_weightClass; }
    }

    /// <summary>
    /// Returns the width class of this font.
    /// </summary>
    public int WidthClass
    {
      get { return this.m_widthClass; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font is a bold.
    /// </summary>
    public bool FontBold
    {
      get { return (this.m_flags & FontFlags.Bold) != 0; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font is italic.
    /// </summary>
    public bool FontItalic
    {
      get { return (this.m_flags & FontFlags.Italic) != 0; }
    }

    public bool FontOblique
    {
      get { return (this.m_flags & FontFlags.Oblique) != 0; }
    }

    /// <summary>
    /// Returns <c>true</c> if italic or oblique.
    /// </summary>
    internal bool IsItalicOrOblique
    {
      get { return (this.m_flags & FontFlags.ItalicOrOblique) != 0; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font is underscored.
    /// </summary>
    public bool Underscore
    {
      get { return (this.m_flags & FontFlags.Underscore) != 0; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font is strikeouted.
    /// </summary>
    public bool Strikeout
    {
      get { return (this.m_flags & FontFlags.Strikeout) != 0; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font is negative.
    /// </summary>
    public bool Negative
    {
      get { return (this.m_flags & FontFlags.Negative) != 0; }
    }

    /// <summary>
    /// Returns <c>true</c> if this font is hollow.
    /// </summary>
    public bool Hollow
    {
      get { return (this.m_flags & FontFlags.Hollow) != 0; }
    }

    public bool LastResort
    {
      get { return (this.m_flags & FontFlags.LastResort) != 0; }
    }

    public bool IsSansSerif
    {
      // This test and the other family-class tests below compare only the bits that
      // FontFamilyClass.ClassMask keeps.
      get { return (this.m_familyClass & FontFamilyClass.ClassMask) == FontFamilyClass.SansSerif; }
    }

    public bool IsSerifFont
    {
      get
      {
        switch (this.m_familyClass & FontFamilyClass.ClassMask)
        {
          case FontFamilyClass.OldstyleSerifs:
          case FontFamilyClass.TransitionalSerifs:
          case FontFamilyClass.ModernSerifs:
          case FontFamilyClass.ClarendonSerifs:
          case FontFamilyClass.SlabSerifs:
          case FontFamilyClass.FreeformSerifs:
            return true;
        }
        return false;
      }
    }

    public bool IsOrnamentalFont
    {
      get { return (this.m_familyClass & FontFamilyClass.ClassMask) == FontFamilyClass.Ornamentals; }
    }

    public bool IsScriptFont
    {
      get { return (this.m_familyClass & FontFamilyClass.ClassMask) == FontFamilyClass.Scripts; }
    }

    public bool IsSymbolicFont
    {
      get { return (this.m_familyClass & FontFamilyClass.ClassMask) == FontFamilyClass.Symbolic; }
    }

    public int FirstCharCode
    {
      // Builds the character map on first use through GetCharMap, which throws when the font has
      // no cmap table.
      get { return (this.m_charMap ?? GetCharMap()).First; }
    }

    public int LastCharCode
    {
      get { return (this.m_charMap ?? GetCharMap()).Last; }
    }

    public int UnitsPerEm
    {
      get { return this.m_unitsPerEm; }
    }

    public int AvgCharWidth
    {
      get { return this.m_avgCharWidth; }
    }

    public int CapHeight
    {
      get { return this.m_capHeight; }
    }

    public int SmallXHeight
    {
      get { return this.m_xHeight; }
    }

    public int SubscriptYOffset
    {
      get { return this.m_subscriptYOffset; }
    }

    public int SuperscriptYOffset
    {
      get { return this.m_superscriptYOffset; }
    }

    public int SubscriptYSize
    {
      get { return this.m_subscriptYSize; }
    }

    public int SuperscriptYSize
    {
      get { return this.m_superscriptYSize; }
    }

    public int HorizontalLineSpacing
    {
      // Sum of the chosen ascender, the positive descender and the line gap; for example, 1854 +
      // 434 + 67 gives 2355 font units.
      get { return this.m_ascender + this.m_descender + this.m_lineGap; }
    }

    public int HorizontalHeight
    {
      // Ascender plus the positive descender, without the gap.
      get { return this.m_ascender + this.m_descender; }
    }

    public int HorizontalAscender
    {
      get { return this.m_ascender; }
    }

    public int HorizontalDescender
    {
      get { return this.m_descender; }
    }

    public int HorizontalLineGap
    {
      get { return this.m_lineGap; }
    }

    public int VerticalLineSpacing
    {
      // The vertical ascender and descender split the em, for example 1024 + 1024 for a 2048-unit
      // em, so only the gap comes from the font.
      get { return this.m_verticalAscender + this.m_verticalDescender + this.m_verticalLineGap; }
    }

    public int VerticalWidth
    {
      get { return this.m_verticalAscender + this.m_verticalDescender; }
    }

    public int VerticalAscender
    {
      get { return this.m_verticalAscender; }
    }

    public int VerticalDescender
    {
      get { return this.m_verticalDescender; }
    }

    public int VerticalLineGap
    {
      get { return this.m_verticalLineGap; }
    }

    public short HangingBaseline
    {
      get { return this.m_hangingBaseline; }
    }

    public short IdeographicCenteredBaseline
    {
      get { return this.m_ideographicCenteredBaseline; }
    }

    public short IdeographicLowBaseline
    {
      get { return this.m_ideographicLowBaseline; }
    }

    public short MathBaseline
    {
      get { return this.m_mathBaseline; }
    }

    public short UnderlinePosition
    {
      get { return this.m_underlinePosition; }
    }

    public short UnderlineThickness
    {
      get { return this.m_underlineThickness; }
    }

    public short StrikethroughPosition
    {
      get { return this.m_strikethroughPosition; }
    }

    public short StrikethroughThickness
    {
      get { return this.m_strikethroughThickness; }
    }

    public object Tag
    {
      get { return this.m_tag; }
      set
      {
        this.m_tag = value;
      }
    }

    public int NumGlyphs
    {
      get { return this.m_numGlyphs; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int CapHeightPdf
    {
      // These values are in thousandths of an em, as computed in LoadMetrics.
      get { return this.m_capHeightPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int SmallXHeightPdf
    {
      get { return this.m_xHeightPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int AscentPdf
    {
      get { return this.m_ascentPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int DescentPdf
    {
      get { return this.m_descentPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int ExternalLeadingPdf
    {
      get { return this.m_externalLeadingPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int LeftBBoxPdf
    {
      get { return this.m_bboxLeftPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int TopBBoxPdf
    {
      get { return this.m_bboxTopPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int RightBBoxPdf
    {
      get { return this.m_bboxRightPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int BottomBBoxPdf
    {
      get { return this.m_bboxBottomPdf; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool ContainsRequiredTables
    {
      get { return (this.m_flags & FontFlags.RequiredTables) != 0; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public uint[] UnicodeRanges
    {
      get { return this.m_unicodeRanges; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public uint CodePageRange1
    {
      get { return this.m_codePageRange1; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public uint CodePageRange2
    {
      get { return this.m_codePageRange2; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public int InnerID
    {
      get { return this.m_innerId; }
    }
    #endregion

    #region internal properties
    internal int CollectionCount
    {
      get { return this.m_collectionCount; }
    }

    internal StructList<TableEntry> TableEntryList
    {
      get { return this.m_tableEntries; }
    }

    internal StructList<CompressedTableEntry> CompressedEntryList
    {
      get { return this.m_compressedEntries; }
    }

    internal byte[] RawTableIndex
    {
      get { return this.m_tableIndex; }
    }

    internal bool HasGlyfDrawTable
    {
      // Slot-based presence tests: a nonzero byte means the directory listed that table with a
      // positive length.
      get { return this.m_tableIndex[29] != 0; }
    }

    internal bool HasCmapTable
    {
      get { return this.m_tableIndex[24] != 0; }
    }

    internal bool HasCffTable
    {
      get { return this.m_tableIndex[4] != 0; }
    }

    internal bool HasVdmxTable
    {
      get { return this.m_tableIndex[25] != 0; }
    }

    internal bool HasEblcPpemTable
    {
      get { return this.m_tableIndex[9] != 0; }
    }

    internal bool HasBaseSubsTable
    {
      get { return this.m_tableIndex[26] != 0; }
    }

    internal bool HasGposSubsTable
    {
      get { return this.m_tableIndex[12] != 0; }
    }

    internal bool HasTable18
    {
      get { return this.m_tableIndex[18] != 0; }
    }

    internal bool HasTable39
    {
      get { return this.m_tableIndex[39] != 0; }
    }

    internal bool HasVheaTable
    {
      get { return this.m_tableIndex[42] != 0; }
    }

    internal bool HasTable22
    {
      get { return this.m_tableIndex[22] != 0; }
    }

    internal bool HasMathTable
    {
      // Set during the directory scan, even though no entry is kept for that table.
      get { return (this.m_flags & FontFlags.HasMathTable) != 0; }
    }

    internal object BitmapCache
    {
      get { return this.m_bitmapCache; }
    }

    internal List<WeakReference> HintingCache
    {
      get { return this.m_hintingCache; }
      set
      {
        this.m_hintingCache = value;
      }
    }

    internal int TypographicLineSpacing
    {
      get { return this.m_typoAscender + this.m_typoDescender + this.m_typoLineGap; }
    }

    internal int TypographicHeight
    {
      get { return this.m_typoAscender + this.m_typoDescender; }
    }

    internal int TypographicAscender
    {
      get { return this.m_typoAscender; }
    }

    internal int TypographicDescender
    {
      get { return this.m_typoDescender; }
    }

    internal int TypographicLineGap
    {
      get { return this.m_typoLineGap; }
    }

    /// <summary>
    /// The ascent and descent (font units) a line's extent is measured with under the strategy:
    /// Normal takes the font's own; Excel and EastAsianExcel take the Win metrics on Windows, and
    /// elsewhere the hhea ones, EastAsianExcel the OS/2 typographic ones instead when the font has
    /// an OS/2 table with them; Default is Normal on Windows and EastAsianExcel elsewhere. False
    /// (the font's own given) for Normal, or when the font has none of the metrics asked for.
    /// </summary>
    internal bool GetExtensionMetrics(TextExtensionStrategy strategy, out int ascent, out int descent)
    {
      bool windows = OperatingSystem.IsWindows();
      // Default is resolved per platform before anything else, so on Windows it behaves exactly
      // like Normal.
      if (strategy == TextExtensionStrategy.Default)
        strategy = windows ? TextExtensionStrategy.Normal : TextExtensionStrategy.EastAsianExcel;
      // Preset to the font's chosen metrics, so every false return still hands back usable values.
      ascent = m_ascender;
      descent = m_descender;
      if (strategy == TextExtensionStrategy.Normal)
        return false;
      int a, d;
      // On Windows both Excel strategies use the Win metrics. Elsewhere, EastAsianExcel prefers
      // the typographic values when an OS/2 table exists and at least one of them is nonzero, and
      // Excel always uses hhea.
      if (windows)
      {
        a = m_winAscent;
        d = m_winDescent;
      }
      else if (strategy == TextExtensionStrategy.EastAsianExcel && m_hasOs2Table && (m_typoAscender != 0 || m_typoDescender != 0))
      {
        a = m_typoAscender;
        d = m_typoDescender;
      }
      else
      {
        a = m_hheaAscender;
        d = m_hheaDescender;
      }
      // A non-positive total, such as an hhea ascender and descender of 0 and 0, counts as
      // missing: the font's own metrics are kept and the method returns false.
      if (a + d <= 0)
        return false;
      ascent = a;
      descent = d;
      return true;
    }

    internal bool UsesLongLocaOffsets
    {
      get { return (this.m_flags & FontFlags.LongOffsets) != 0; }
    }

    internal int HorizontalMetricCount
    {
      get { return this.m_numHMetrics; }
    }

    internal int VerticalMetricCount
    {
      get { return this.m_numVMetrics; }
    }
    #endregion

    #region 字体回退
    /// <summary>是否有字体回退的列表。</summary>
    /// <returns><c>true</c>如果有字体回退的列表，否则为<c>false</c>。</returns>
    public bool HasLinkedFonts()
    {
      lock (this)
      {
        return this.m_linkedFonts != null && this.m_linkedFonts.Count > 0;
      }
    }

    /// <summary>
    /// 把指定的字体添加到字体回退的目标字体列表中。
    /// </summary>
    /// <param name="linkedFont">要添加的目标字体</param>
    /// <returns>是否添加成功。</returns>
    public bool AddLinkedFont(Font linkedFont, float? scaleFactor = null)
    {
      if (linkedFont == null)
      {
        throw new ArgumentNullException(nameof(linkedFont));
      }

      if (linkedFont.HasCFF2)
      {
        FontValidator.ThrowCff2AsLinkedFont();
      }

      // A scale factor, when given, must be finite and above 2.5e-05. NaN is rejected too, because
      // the negated comparison !(NaN > x) is true.
      if (scaleFactor is float sf)
      {
        if (float.IsInfinity(sf) || !(sf > 2.5e-05f))
        {
          FontValidator.ThrowBadScaleFactor();
        }
      }

      lock (this)
      {
        // Duplicates are found by reference, not by name, and make the call return false without
        // changing the list. Insertion order is the order in which ChooseLinkedFont tries the
        // fonts.
        var linkedFonts = this.m_linkedFonts;
        if (linkedFonts == null)
        {
          this.m_linkedFonts = new List<FontLink>() { new FontLink(linkedFont, scaleFactor) };
        }
        else
        {
          var count = linkedFonts.Count;
          for (var n = 0; n < count; n++)
          {
            if (linkedFonts[n].Font == linkedFont)
            {
              return false;
            }
          }
          linkedFonts.Add(new FontLink(linkedFont, scaleFactor));
        }
      }

      return true;
    }

    /// <summary>
    /// 从字体回退的目标字体列表中，移除指定的字体。
    /// </summary>
    /// <param name="linkedFont">要移除的字体</param>
    public bool RemoveLinkedFont(Font linkedFont)
    {
      if (linkedFont == null)
      {
        throw new ArgumentNullException(nameof(linkedFont));
      }

      lock (this)
      {
        var linkedFonts = this.m_linkedFonts;
        if (linkedFonts != null)
        {
          var count = linkedFonts.Count;
          // Only the first matching entry is removed, and AddLinkedFont never stores a duplicate.
          for (var n = 0; n < count; n++)
          {
            if (linkedFonts[n].Font == linkedFont)
            {
              linkedFonts.RemoveAt(n);
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>返回当前字体回退的目标字体列表。</summary>
    /// <returns>当前字体回退的目标字体列表。</returns>
    public FontLink[] GetLinkedFonts()
    {
      lock (this)
      {
        var linkedFonts = this.m_linkedFonts;
        if (linkedFonts != null && linkedFonts.Count > 0)
        {
          // Returns a copy of the list, so callers can hold it outside the lock.
          return linkedFonts.ToArray();
        }
      }

      return Font.s_emptyLinkedFonts;
    }

    /// <summary>返回用于显示字符的目标字体回退链接。</summary>
    /// <param name="codePoint">字符</param>
    /// <param name="embeddable">是否要求字体可以被嵌入。</param>
    /// <returns>在字体回退的目标字体中，能显示该字符的目标字体的链接。</returns>
    public FontLink ChooseLinkedFont(int codePoint, bool embeddable)
    {
      lock (this)
      {
        // Returns the first linked font, in insertion order, that contains the code point; when
        // embeddable is true, fonts that cannot be embedded are skipped. ContainsCodePoint may
        // build the linked font's character map, which locks that font while this one is still
        // locked.
        var linkedFonts = this.m_linkedFonts;
        if (linkedFonts != null)
        {
          var count = linkedFonts.Count;
          for (var n = 0; n < count; n++)
          {
            var fl = linkedFonts[n];
            if (fl.Font.CanEmbed || !embeddable)
            {
              if (fl.Font.ContainsCodePoint(codePoint))
              {
                return fl;
              }
            }
          }
        }
      }
      return null;
    }

    internal FontLink FindLinkedFontForCodePoints(int[] codePoints, int begIdx, int endIdx, bool embeddable)
    {
      lock (this)
      {
        // Looks for one linked font that covers every code point from begIdx through endIdx
        // inclusive, checked from the end backwards. Only fonts whose HasGposSubsTable is true are
        // considered, and when embeddable is set they must also be embeddable. fl is nulled on the
        // first miss so the outer loop moves on; for code points [a, b, c] with begIdx 0 and
        // endIdx 2, a font lacking b is dropped after checking c and then b.
        var linkedFonts = this.m_linkedFonts;
        if (linkedFonts != null)
        {
          var count = linkedFonts.Count;
          for (var n = 0; n < count; n++)
          {
            var fl = linkedFonts[n];
            var f = fl.Font;
            if (f.HasGposSubsTable)
            {
              if (f.CanEmbed || !embeddable)
              {
                for (var i = endIdx; i >= begIdx; i--)
                {
                  if (!f.ContainsCodePoint(codePoints[i]))
                  {
                    fl = null;
                    break;
                  }
                }
                if (fl != null)
                {
                  return fl;
                }
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>清除所有字体回退的目标字体列表。</summary>
    public void ClearLinkedFonts()
    {
      lock (this)
      {
        var linkedFonts = this.m_linkedFonts;
        if (linkedFonts == null)
        {
          return;
        }

        // The list object is kept and only emptied, so later adds reuse it.
        linkedFonts.Clear();
      }
    }

    #endregion

    #region EudcFont
    public bool HasEudcFontLinks()
    {
      lock (this)
      {
        return this.m_eudcLinks != null && this.m_eudcLinks.Count > 0;
      }
    }

    public bool AddEudcFont(Font eudcFont, float? scaleFactor = null)
    {
      if (eudcFont == null)
      {
        throw new ArgumentNullException("eudcFont");
      }

      // Applies the same rules as AddLinkedFont to the separate EUDC list: CFF2 fonts and bad
      // scale factors are refused, and duplicates by reference return false.
      if (eudcFont.HasCFF2)
      {
        FontValidator.ThrowCff2AsLinkedFont();
      }

      if (scaleFactor is float sf)
      {
        if (float.IsInfinity(sf) || !(sf > 2.5e-05f))
        {
          FontValidator.ThrowBadScaleFactor();
        }
      }

      lock (this)
      {
        var eudcLinks = this.m_eudcLinks;
        if (eudcLinks == null)
        {
          this.m_eudcLinks = new List<FontLink>() { new FontLink(eudcFont, scaleFactor) };
        }
        else
        {
          var count = eudcLinks.Count;
          for (var n = 0; n < count; n++)
          {
            if (eudcLinks[n].Font == eudcFont)
            {
              return false;
            }
          }
          eudcLinks.Add(new FontLink(eudcFont, scaleFactor));
        }
      }

      return true;
    }

    public bool RemoveEudcFont(Font eudcFont)
    {
      if (eudcFont == null)
      {
        throw new ArgumentNullException("eudcFont");
      }

      lock (this)
      {
        var eudcLinks = this.m_eudcLinks;
        if (eudcLinks != null)
        {
          var count = eudcLinks.Count;
          for (var n = 0; n < count; n++)
          {
            if (eudcLinks[n].Font == eudcFont)
            {
              eudcLinks.RemoveAt(n);
              return true;
            }
          }
        }
      }

      return false;
    }

    public FontLink[] GetEudcFontLinks()
    {
      lock (this)
      {
        var eudcLinks = this.m_eudcLinks;
        if (eudcLinks != null && eudcLinks.Count > 0)
        {
          // Returns a copy of the list, or the shared empty array when there are no links.
          return eudcLinks.ToArray();
        }
      }

      return Font.s_emptyLinkedFonts;
    }

    public FontLink ChooseEudcFontLink(int codePoint, bool embeddable)
    {
      lock (this)
      {
        // Unlike ChooseLinkedFont, a match needs more than a cmap entry: the code point must map
        // to a glyph index other than 0, and that glyph must have an outline in the glyf table. A
        // font without glyph outlines leaves GlyphOutlines null and is never chosen. Each call
        // asks the EUDC font for a fresh FontTables, which reuses that font's cached tables while
        // they are alive.
        var eudcLinks = this.m_eudcLinks;
        if (eudcLinks != null)
        {
          var count = eudcLinks.Count;
          for (var n = 0; n < count; n++)
          {
            var fl = eudcLinks[n];
            if (fl.Font.CanEmbed || !embeddable)
            {
              var tables = fl.Font.CreateFontTables(TableTag.cmap, TableTag.glyf);
              var gi = tables.MapChar(codePoint);
              if (gi != 0)
              {
                if (tables.GlyphOutlines?.Glyphs[gi] != null)
                {
                  return fl;
                }
              }
            }
          }
        }
      }
      return null;
    }

    public void ClearEudcFontLinks()
    {
      lock (this)
      {
        var eudcLinks = this.m_eudcLinks;
        if (eudcLinks == null)
        {
          return;
        }

        eudcLinks.Clear();
      }
    }
    #endregion

    public bool MatchFontFamilyName(string fontFamilyName)
    {
      // The main family name matches ignoring case (ordinal), while alternate names must match
      // exactly. A font without a family name never matches, not even through its alternates. For
      // example, a font named Arial matches "ARIAL", but an alternate name must be given with its
      // exact case.
      var name = this.m_familyName;
      if (name == null)
      {
        return false;
      }

      if (string.Compare(name, fontFamilyName, StringComparison.OrdinalIgnoreCase) == 0)
      {
        return true;
      }

      var ffnames = this.m_alternateFamilyNames;
      if (ffnames != null)
      {
        foreach (var ffname in ffnames)
        {
          if (ffname == fontFamilyName)
          {
            return true;
          }
        }
      }

      return false;
    }

    internal bool IsFamilyNameMatch(string fontFamilyName)
    {
      var name = this.m_familyName;
      return name != null && string.Compare(name, fontFamilyName, StringComparison.OrdinalIgnoreCase) == 0;
    }

    internal bool HasAlternateFamilyName(string fontFamilyName)
    {
      // Alternates count only when the font also has a main family name, and they are compared
      // exactly.
      var names = this.m_alternateFamilyNames;
      if (names != null && this.m_familyName != null)
      {
        for (var i = 0; i < names.Length; i++)
        {
          if (names[i] == fontFamilyName)
          {
            return true;
          }
        }
      }

      return false;
    }

    public bool ContainsCodePoint(int codePoint)
    {
      return (this.m_charMap ?? GetCharMap()).Contains(codePoint);
    }

    public unsafe FontTables CreateFontTables(params TableTag[] tags)
    {
      // Returns an empty FontTables when no tags are given; otherwise it loads the requested
      // tables under the instance lock. LoadTables reorders the tags array in place, including an
      // array the caller passed directly.
      var tables = new FontTables(this);
      if (tags != null && tags.Length > 0)
      {
        lock (this)
        {
          LoadTables(tables, null, tags);
        }
      }
      return tables;
    }

    public bool TestCodePageRange(int codePageRangeIndex)
    {
      // Indexes below 32 test CodePageRange1 and the others test CodePageRange2, with the bit
      // taken from the low five bits; for example, 33 tests bit 1 of CodePageRange2.
      return ((codePageRangeIndex < 32 ? this.m_codePageRange1 : this.m_codePageRange2) &
        (1u << (codePageRangeIndex & 0x1F))) != 0;
    }

    public bool TestUnicodeRange(int unicodeRangeIndex)
    {
      // The word index is index >> 5 and the bit is index & 31, so index 70 tests bit 6 of word 2.
      // The array comes from the OS/2 table or the default one.
      return (this.m_unicodeRanges[unicodeRangeIndex >> 5] & (1u << (unicodeRangeIndex & 0x1F))) != 0;
    }

    public string GetLocalFamilyName(int languageID)
    {
      // Returns the first name with exactly this language id, or an empty string. LoadMetrics sets
      // the list to an empty array before reading names, so it is not null after loading.
      var names = this.m_localFamilyNames;
      for (int i = 0; i < names.Length; i++)
      {
        if (names[i].LanguageID == languageID)
        {
          return names[i].Name;
        }
      }
      return string.Empty;
    }

    public override string ToString()
    {
      // Falls back to the type name when the font has no full name.
      return m_fullFontName ?? base.ToString();
    }

    #region private

    /// <summary>用文件名（路径后面部分）来进行识别。</summary>
    internal bool MatchesFileName(string name, CompareInfo comp)
    {
      // Compares only the last path component, extension included, with name, ignoring case
      // through the given CompareInfo. The backward scan stops at a directory, alternate directory
      // or volume separator: for C:\Fonts\arial.ttf (18 characters) it stops at index 8, n becomes
      // 9, and the 9 characters arial.ttf are compared. A path without separators leaves n at -1,
      // so after n++ the whole path is compared.
      var path = this.m_path;
      if (path != null)
      {
        var fileNameAndDotExtLength = path.Length;
        var n = fileNameAndDotExtLength;
        while (--n >= 0)
        {
          var ch = path[n];
          if (ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar
            || ch == Path.VolumeSeparatorChar)
          {
            break;
          }
        }
        n++;
        fileNameAndDotExtLength -= n;
        if (name.Length == fileNameAndDotExtLength)
        {
          return (comp.Compare(path, n, fileNameAndDotExtLength, name, 0, fileNameAndDotExtLength, CompareOptions.IgnoreCase) == 0);
        }
      }

      return false;
    }

    internal object GetOrCreateBitmapCache(Func<object> createCache)
    {
      // Creates the cache through the callback at most once while caching is enabled; the instance
      // lock keeps two threads from both creating it. Returns null when caching is off and no
      // cache exists.
      object cache = null;
      lock (this)
      {
        cache = this.m_bitmapCache;
        if (cache == null && this.UseBitmapCache)
        {
          this.m_bitmapCache = cache = createCache();
        }
      }
      return cache;
    }

    internal unsafe void LoadTables(FontTables tables, byte* data, params TableTag[] tags)
    {
      // Tags that still need loading are gathered at the front of the array.
      var len = tags.Length;
      // Tags that need parsing end up in tags[0..len), and the others are swapped past len.
      // TryUseLoadedTable also installs cached tables into tables as a side effect. For example,
      // with [A, B, C] where only B is cached: C is not cached, the inner scan stops at B (index
      // 1), B and C are swapped to give [A, C, B], len becomes 2, and the loop ends with A and C
      // left to load.
      var index = 0;

      while (index < len)
      {
        // Trimming from the back first shrinks len without any swap when the last tags are already
        // satisfied.
        if (TryUseLoadedTable(tables, tags[len - 1]))
        {
          len--;
          continue;
        }

        while (index < len && !TryUseLoadedTable(tables, tags[index]))
        {
          index++;
        }

        if (index < len)
        {
          len--;
          var tag = tags[index];
          tags[index] = tags[len];
          tags[len] = tag;
          index++;
        }
      }

      // Nothing is left when every tag was cached, absent, or loaded together with a partner
      // table.
      if (len == 0)
      {
        return;
      }

      // Sources are tried in order: an explicit pointer from the caller (LoadMetrics passes one),
      // then the in-memory array pinned only for this call, then a read-only memory-mapped view of
      // m_path.
      if (data != null)
      {
        LoadTableData(tables, data, tags, len);
        return;
      }

      if (this.m_data != null)
      {
        fixed (byte* pdata = this.m_data)
        {
          LoadTableData(tables, pdata, tags, len);
        }
        return;
      }

      // The file is opened with FileShare.Read and mapped for reading only. The view pointer is
      // acquired for the call and released in finally, so it is valid only inside this block.
      using (var fs = new FileStream(this.m_path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.RandomAccess))
      using (var view = MemoryMappedFile.CreateFromFile(fs, null, 0,
        MemoryMappedFileAccess.Read, HandleInheritability.None, true))
      using (var accessor = view.CreateViewAccessor(0, 0,
        MemoryMappedFileAccess.Read))
      {
        byte* p = null;
        var hd = accessor.SafeMemoryMappedViewHandle;
        try
        {
          hd.AcquirePointer(ref p);
          LoadTableData(tables, p, tags, len);
        }
        finally
        {
          // A non-null p shows that AcquirePointer succeeded, which is the only case that needs a
          // matching ReleasePointer.
          if (p != null)
          {
            hd.ReleasePointer();
          }
        }
      }
    }

    /// <summary>
    /// Returns <c>true</c> if the table needs no loading: it is loaded, absent, loaded
    /// together with another table, or still cached.
    /// </summary>
    private bool TryUseLoadedTable(FontTables tables, TableTag tag)
    {
      // loca, EBLC and CBLC never load on their own: LoadComplexGlyphTable reads each together
      // with its data table and records the cache only on the data table's entry.
      if (tables.IsLoaded(tag) || tag == TableTag.loca || tag == TableTag.EBLC || tag == TableTag.CBLC)
      {
        return true;
      }

      // A zero slot gives -1. An absent table is treated as done, so requesting it leaves the
      // FontTables property null instead of throwing.
      var entryIndex = this.m_tableIndex[(int)tag] - 1;
      if (entryIndex < 0)
      {
        return true;
      }

      // A live cached object is installed into this FontTables; a collected one falls through to
      // parsing.
      var cache = this.m_tableEntries[entryIndex].Cache;
      if (cache != null && cache.TryGetTarget(out var target))
      {
        tables.SetTable(tag, target);
        return true;
      }

      return false;
    }

    private unsafe void LoadTableData(FontTables tables, byte* data, TableTag[] tags, int count)
    {
      var entries = this.m_tableEntries;
      var compressedEntries = this.m_compressedEntries;
      var info = this.m_tableIndex;
      for (var i = 0; i < count; i++)
      {
        var tag = tags[i];

        // Glyph data tables also need their location table, so they go through
        // LoadComplexGlyphTable instead of the single-table path.
        if (tag == TableTag.glyf)
        {
          LoadComplexGlyphTable(tables, data, TableTag.glyf, TableTag.loca);
        }
        else if (tag == TableTag.GlyfDraw)
        {
          LoadComplexGlyphTable(tables, data, TableTag.GlyfDraw, TableTag.loca);
        }
        else if (tag == TableTag.EBDT)
        {
          LoadComplexGlyphTable(tables, data, TableTag.EBDT, TableTag.EBLC);
        }
        else if (tag == TableTag.CBDT)
        {
          LoadComplexGlyphTable(tables, data, TableTag.CBDT, TableTag.CBLC);
        }
        else
        {
          // TryUseLoadedTable already found this tag present, so entryIndex is not -1 here.
          var entryIndex = info[(int)tag] - 1;
          ref TableEntry entry = ref entries[entryIndex];

          // Uncompressed fonts parse straight from the source bytes at the entry's offset and keep
          // the result weakly.
          if (compressedEntries == null)
          {
            entry.Cache = new WeakReference<TagWriterBase>(CreateTable(tables, tag, data + entry.Offset, entry.Length));
          }
          else
          {
            ref CompressedTableEntry compressedEntry = ref compressedEntries[entryIndex];
            byte[] decodeBuff;
            // Compressed fonts first reuse this entry's decoded bytes if they are still alive,
            // then the partner entry's bytes named by GetSharedTableSlot. They decompress only
            // when neither is alive. Both entries of a pair point to the same stored bytes, so
            // either one's decoded buffer serves the other.
            if (compressedEntry.ByteCache == null || !compressedEntry.ByteCache.TryGetTarget(out decodeBuff))
            {
              decodeBuff = null;
              var isShared = false;
              var sharedSlot = GetSharedTableSlot(tag);
              if (sharedSlot >= 0)
              {
                ref CompressedTableEntry sharedEntry = ref compressedEntries[info[sharedSlot] - 1];
                if (sharedEntry.ByteCache != null && sharedEntry.ByteCache.TryGetTarget(out decodeBuff))
                {
                  isShared = true;
                }
              }

              if (!isShared)
              {
                decodeBuff = DecompressTable(data + entry.Offset, entry.Length, compressedEntry.CompressedOffset);
              }

              compressedEntry.ByteCache = new WeakReference<byte[]>(decodeBuff);
            }

            // The decoded length kept in CompressedOffset is what the parsers receive as the table
            // length.
            entry.Cache = new WeakReference<TagWriterBase>(CreateTable(tables, tag, decodeBuff, compressedEntry.CompressedOffset));
          }
        }
      }
    }

    /// <summary>
    /// Returns the index slot of the table whose decoded data a table shares, or -1.
    /// </summary>
    private static int GetSharedTableSlot(TableTag tag)
    {
      // Returns the slot of the other entry built on the same stored bytes, such as slot 49, which
      // ReadTableDirectory fills with the duplicate entry when it reads GPOS; -1 means the tag has
      // no partner and always decodes its own entry.
      switch (tag)
      {
        case TableTag.KernSubs:
          return 34;
        case TableTag.kern:
          return 46;
        case TableTag.BaseSubs:
          return 1;
        case TableTag.BASE:
          return 47;
        case TableTag.GdefSubs:
          return 11;
        case TableTag.GDEF:
          return 48;
        case TableTag.GposSubs:
          return 12;
        case TableTag.GPOS:
          return 49;
        case TableTag.GsubSubs:
          return 13;
        case TableTag.GSUB:
          return 50;
        case TableTag.JstfSubs:
          return 15;
        case TableTag.JSTF:
          return 51;
        case TableTag.CpalDraw:
          return 7;
        case TableTag.CPAL:
          return 43;
        case TableTag.EblcPpem:
          return 9;
        default:
          return -1;
      }
    }

    private unsafe void LoadComplexGlyphTable(FontTables tables, byte* data, TableTag tableTag, TableTag locationTag)
    {
      // The location table is required, and a missing loca, EBLC or CBLC throws through
      // FontValidator. The data table's own presence was already checked by TryUseLoadedTable.
      var info = this.m_tableIndex;
      var locationIndex = info[(int)locationTag] - 1;
      if (locationIndex < 0)
      {
        FontValidator.ThrowMissingTable(locationTag.ToString());
      }
      var locationEntry = this.m_tableEntries[locationIndex];

      var tableIndex = info[(int)tableTag] - 1;
      ref TableEntry tableEntry = ref this.m_tableEntries[tableIndex];

      TagWriterBase target = null;
      var compressedEntries = this.m_compressedEntries;
      if (compressedEntries == null)
      {
        if (tableTag == TableTag.glyf)
        {
          // LocaTable relies on m_numGlyphs and the LongOffsets flag that LoadMetrics set from
          // maxp and head.
          var loca = new LocaTable(data + locationEntry.Offset, locationEntry.Length, this.m_numGlyphs, (this.m_flags & FontFlags.LongOffsets) != 0);
          target = tables.GlyphOutlines = new GlyphOutlineTable(data + tableEntry.Offset, loca, this.m_numGlyphs);
        }
        else if (tableTag == TableTag.GlyfDraw)
        {
          var loca = new LocaTable(data + locationEntry.Offset, locationEntry.Length, this.m_numGlyphs, (this.m_flags & FontFlags.LongOffsets) != 0);
          target = tables.GlyfDrawData = new GlyfTable(data + tableEntry.Offset, loca, this.m_numGlyphs);
        }
        else if (tableTag == TableTag.EBDT)
        {
          // EBDT and CBDT share EbdtTable, and the last argument selects the color variant.
          target = tables.EmbeddedBitmapData = new EbdtTable(data + tableEntry.Offset, data + locationEntry.Offset, false);
        }
        else
        {
          target = tables.ColorBitmapData = new EbdtTable(data + tableEntry.Offset, data + locationEntry.Offset, true);
        }
      }
      else
      {
        // On the compressed path the location bytes are decoded once and cached. EBLC may instead
        // take the decoded bytes of slot 45, the duplicate entry that ReadTableDirectory adds for
        // EBLC.
        ref CompressedTableEntry locationCompressed = ref compressedEntries[locationIndex];
        byte[] locationData;
        if (locationCompressed.ByteCache == null || !locationCompressed.ByteCache.TryGetTarget(out locationData))
        {
          var isShared = false;
          locationData = null;
          if (locationTag == TableTag.EBLC)
          {
            ref CompressedTableEntry sharedEntry = ref compressedEntries[info[45] - 1];
            if (sharedEntry.ByteCache != null && sharedEntry.ByteCache.TryGetTarget(out locationData))
            {
              isShared = true;
            }
          }

          if (!isShared)
          {
            locationData = DecompressTable(data + locationEntry.Offset, locationEntry.Length, locationCompressed.CompressedOffset);
          }

          locationCompressed.ByteCache = new WeakReference<byte[]>(locationData);
        }

        ref CompressedTableEntry tableCompressed = ref compressedEntries[tableIndex];
        byte[] tableData;
        if (tableCompressed.ByteCache == null || !tableCompressed.ByteCache.TryGetTarget(out tableData))
        {
          tableData = null;
          var isShared = false;
          // glyf and GlyfDraw likewise try the decoded bytes of slots 44 and 29 before
          // decompressing their own entry.
          if (tableTag == TableTag.GlyfDraw)
          {
            ref CompressedTableEntry sharedEntry = ref compressedEntries[info[29] - 1];
            if (sharedEntry.ByteCache != null && sharedEntry.ByteCache.TryGetTarget(out tableData))
            {
              isShared = true;
            }
          }
          else if (tableTag == TableTag.glyf)
          {
            ref CompressedTableEntry sharedEntry = ref compressedEntries[info[44] - 1];
            if (sharedEntry.ByteCache != null && sharedEntry.ByteCache.TryGetTarget(out tableData))
            {
              isShared = true;
            }
          }

          if (!isShared)
          {
            tableData = DecompressTable(data + tableEntry.Offset, tableEntry.Length, tableCompressed.CompressedOffset);
          }

          tableCompressed.ByteCache = new WeakReference<byte[]>(tableData);
        }

        // Both buffers are pinned only while the table objects are constructed.
        fixed (byte* locationPtr = locationData, tablePtr = tableData)
        {
          if (tableTag == TableTag.glyf)
          {
            var loca = new LocaTable(locationPtr, locationData.Length, this.m_numGlyphs, (this.m_flags & FontFlags.LongOffsets) != 0);
            target = tables.GlyphOutlines = new GlyphOutlineTable(tablePtr, loca, this.m_numGlyphs);
          }
          else if (tableTag == TableTag.GlyfDraw)
          {
            var loca = new LocaTable(locationPtr, locationData.Length, this.m_numGlyphs, (this.m_flags & FontFlags.LongOffsets) != 0);
            target = tables.GlyfDrawData = new GlyfTable(tablePtr, loca, this.m_numGlyphs);
          }
          else if (tableTag == TableTag.EBDT)
          {
            target = tables.EmbeddedBitmapData = new EbdtTable(tablePtr, locationPtr, false);
          }
          else
          {
            target = tables.ColorBitmapData = new EbdtTable(tablePtr, locationPtr, true);
          }
        }
      }

      // Only the data table's entry records the parsed object; the location entry keeps just its
      // decoded bytes.
      tableEntry.Cache = new WeakReference<TagWriterBase>(target);
    }

    internal static unsafe byte[] DecompressTable(byte* table, int length, int decodedLength)
    {
      // decodedLength comes from the directory and sizes the output exactly. Equal stored and
      // decoded lengths mean the table was stored uncompressed, so it is copied as is.
      var decodedBuf = new byte[decodedLength];
      if (length == decodedLength)
      {
        Marshal.Copy(new IntPtr(table), decodedBuf, 0, decodedLength);
      }
      else
      {
        // zlib header check.
        if ((table[0] & 15) != 8)
        {
          FontValidator.ThrowNotZlibData();
        }
        if ((table[1] & 32) != 0)
        {
          length -= 4;
          table += 4;
        }

        using (var stream = new UnmanagedMemoryStream(table + 2, length - 2))
        using (var zipStream = new DeflateStream(stream, CompressionMode.Decompress, true))
        {
          StreamHelper.ReadExactly(zipStream, decodedBuf, 0, decodedLength);
        }
      }

      return decodedBuf;
    }

    private unsafe TagWriterBase CreateTable(FontTables tables, TableTag tag, byte[] decodedTable, int length)
    {
      TagWriterBase target = null;

      // Tags whose table types can be built from a managed array are handled here, and every other
      // tag pins the buffer and goes through the pointer overload. The Subs tags wrap the same
      // bytes as a plain block labelled with their base tag; for example, GposSubs becomes a block
      // tagged GPOS.
      switch (tag)
      {
        case TableTag.CPAL:
          target = tables.CpalPaletteTable = new TableTagBlock(decodedTable, tag);
          break;
        case TableTag.EBSC:
          target = tables.EmbeddedBitmapScales = new TableTagBlock(decodedTable, tag);
          break;
        case TableTag.MERG:
          target = tables.MergeTable = new MergTable(decodedTable);
          break;
        case TableTag.cvt:
          target = tables.ControlValues = new CvtTable(decodedTable);
          break;
        case TableTag.fpgm:
          target = tables.FontProgram = new TableTagBlock(decodedTable, tag);
          break;
        case TableTag.STAT:
          target = tables.StyleAttributes = new TableTagBlock(decodedTable, tag);
          break;
        case TableTag.fvar:
          target = tables.FontVariations = new TableTagBlock(decodedTable, tag);
          break;
        case TableTag.HVAR:
          target = tables.HorizontalVariations = new TableTagBlock(decodedTable, tag);
          break;
        case TableTag.VVAR:
          target = tables.VerticalVariations = new TableTagBlock(decodedTable, tag);
          break;
        case TableTag.name:
          target = tables.NameTable = new FontNameTable(decodedTable);
          break;
        case TableTag.prep:
          target = tables.PreProgram = new TableTagBlock(decodedTable, tag);
          break;

        case TableTag.KernSubs:
          target = tables.KernSubsetTable = new TableTagBlock(decodedTable, TableTag.kern);
          break;
        case TableTag.BaseSubs:
          target = tables.BaseSubsetTable = new TableTagBlock(decodedTable, TableTag.BASE);
          break;
        case TableTag.GdefSubs:
          target = tables.GdefSubsetTable = new TableTagBlock(decodedTable, TableTag.GDEF);
          break;
        case TableTag.GposSubs:
          target = tables.GposSubsetTable = new TableTagBlock(decodedTable, TableTag.GPOS);
          break;
        case TableTag.GsubSubs:
          target = tables.GsubSubsetTable = new TableTagBlock(decodedTable, TableTag.GSUB);
          break;
        case TableTag.JstfSubs:
          target = tables.JstfSubsetTable = new TableTagBlock(decodedTable, TableTag.JSTF);
          break;

        default:
          // The decoded buffer is pinned only during construction.
          fixed (byte* p = decodedTable)
          {
            target = CreateTable(tables, tag, p, length);
          }
          break;
      }
      return target;
    }

    private unsafe TagWriterBase CreateTable(FontTables tables, TableTag tag, byte* p, int length)
    {
      TagWriterBase target = null;

      // Each case stores the parsed table in its FontTables property and returns it for the weak
      // cache; a tag without a case returns null.
      switch (tag)
      {
        case TableTag.BASE:
          target = tables.BaseTable = new BaselineTable(p);
          break;

        case TableTag.CFF:
          target = tables.CompactFontData = new CffTable(p);
          break;

        case TableTag.CFF2:
          target = tables.CompactFont2Data = new CffFont(p);
          break;

        case TableTag.COLR:
          target = tables.ColorTable = new ColrTable(p, length);
          break;

        case TableTag.CPAL:
          target = tables.CpalPaletteTable = new TableTagBlock(p, length, tag);
          break;

        case TableTag.EBSC:
          target = tables.EmbeddedBitmapScales = new TableTagBlock(p, length, tag);
          break;

        case TableTag.GDEF:
          target = tables.GlyphDefinitions = new GdefTable(p, m_numGlyphs);
          break;

        case TableTag.GPOS:
          target = tables.GlyphPositioning = new GposTable(p);
          break;

        case TableTag.GSUB:
          target = tables.GlyphSubstitution = new GsubTable(p);
          break;

        case TableTag.JSTF:
          target = tables.JustificationTable = new JstfTable(p);
          break;

        case TableTag.LTSH:
          target = tables.LinearThresholdTable = new LtshTable(p);
          break;

        case TableTag.MERG:
          target = tables.MergeTable = new MergTable(p, length);
          break;

        // OS/2 and Windows Metrics
        case TableTag.OS2:
          // Parsing OS/2 also records the first and last character indexes that SetupCodeMap uses
          // as scan bounds.
          target = tables.Os2Metrics = new Os2Table(p, length);
          this.m_firstCharIndex = tables.Os2Metrics.FirstCharIndex;
          this.m_lastCharIndex = tables.Os2Metrics.LastCharIndex;
          break;

        case TableTag.SVG:
          target = tables.SvgDocuments = new SvgTable(p);
          break;

        case TableTag.VDMX:
          target = tables.VideoDeviceMetrics = new VdmxTable(p);
          break;

        case TableTag.VORG:
          target = tables.VerticalOrigins = new VerticalOriginTable(p);
          break;

        case TableTag.cmap:
          target = tables.CharacterMap = new CmapTable(p);
          // The character map is built only once per font. Passing tables lets SetupCodeMap filter
          // by glyph names when the caller set TableNames.
          if (this.m_charMap == null)
          {
            SetupCodeMap(tables.CharacterMap, tables);
          }
          break;

        case TableTag.cvt:
          target = tables.ControlValues = new CvtTable(p, length);
          break;

        case TableTag.fpgm:
          target = tables.FontProgram = new TableTagBlock(p, length, tag);
          break;

        case TableTag.STAT:
          target = tables.StyleAttributes = new TableTagBlock(p, length, tag);
          break;

        case TableTag.fvar:
          target = tables.FontVariations = new TableTagBlock(p, length, tag);
          break;

        case TableTag.HVAR:
          target = tables.HorizontalVariations = new TableTagBlock(p, length, tag);
          break;

        case TableTag.VVAR:
          target = tables.VerticalVariations = new TableTagBlock(p, length, tag);
          break;

        case TableTag.gasp:
          target = tables.GridFitting = new GaspTable(p);
          break;

        case TableTag.hdmx:
          target = tables.HorizontalDeviceMetrics = new HdmxTable(p, m_numGlyphs);
          break;

        case TableTag.head:
          target = tables.FontHeader = new HeadTable(p);
          break;

        case TableTag.hhea:
          target = tables.HorizontalHeader = new HheaTable(p);
          break;

        case TableTag.hmtx:
          target = tables.HorizontalMetrics = new HorizontalMetricsTable(p, m_numGlyphs, m_numHMetrics, length);
          break;

        case TableTag.kern:
          target = tables.KerningTable = new KernTable(p);
          break;

        case TableTag.maxp:
          target = tables.MaximumProfile = new MaxpTable(p);
          break;

        case TableTag.name:
          target = tables.NameTable = new FontNameTable(p, length);
          break;

        case TableTag.post:
          target = tables.PostScriptTable = new PostTable(p, length);
          break;

        case TableTag.prep:
          target = tables.PreProgram = new TableTagBlock(p, length, tag);
          break;

        case TableTag.sbix:
          target = tables.StandardBitmapGraphics = new SbixTable(p, m_numGlyphs);
          break;

        case TableTag.vhea:
          target = tables.VerticalHeader = new VheaTable(p);
          break;

        case TableTag.vmtx:
          target = tables.VerticalMetrics = new VerticalMetricsTable(p, m_numGlyphs, m_numVMetrics, length);
          break;

        case TableTag.CpalDraw:
          target = tables.CpalDrawData = new CpalDrawTable(p);
          break;

        case TableTag.EblcPpem:
          target = tables.EblcPpemData = new EblcPpemTable(p);
          break;

        case TableTag.KernSubs:
          target = tables.KernSubsetTable = new TableTagBlock(p, length, TableTag.kern);
          break;

        case TableTag.BaseSubs:
          target = tables.BaseSubsetTable = new TableTagBlock(p, length, TableTag.BASE);
          break;

        case TableTag.GdefSubs:
          target = tables.GdefSubsetTable = new TableTagBlock(p, length, TableTag.GDEF);
          break;

        case TableTag.GposSubs:
          target = tables.GposSubsetTable = new TableTagBlock(p, length, TableTag.GPOS);
          break;

        case TableTag.GsubSubs:
          target = tables.GsubSubsetTable = new TableTagBlock(p, length, TableTag.GSUB);
          break;

        case TableTag.JstfSubs:
          target = tables.JstfSubsetTable = new TableTagBlock(p, length, TableTag.JSTF);
          break;
      }

      return target;
    }

    internal CharMap GetCharMap()
    {
      // Slot 24 is the table checked as cmap; a font without it throws here instead of returning
      // an empty map.
      if (this.m_tableIndex[24] == 0)
      {
        FontValidator.ThrowMissingTable("cmap");
      }

      // LoadCMap returns at once when another thread built the map first, so it is built only
      // once.
      lock (this)
      {
        this.LoadCMap();
      }

      return this.m_charMap;
    }

    private unsafe void LoadCMap()
    {
      if (this.m_charMap != null)
      {
        return;
      }

      // Parses cmap directly from the raw array or a memory-mapped view, without a FontTables, so
      // no glyph-name filtering applies on this path.
      var entryIndex = this.m_tableIndex[24] - 1;
      ref TableEntry entry = ref this.m_tableEntries[entryIndex];

      TagWriterBase target = null;
      if (this.m_data != null)
      {
        fixed (byte* p = this.m_data)
        {
          target = CreateCMap(p + entry.Offset, entry.Length, entryIndex);
        }
      }
      else
      {
        using (var fs = new FileStream(this.m_path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.RandomAccess))
        using (var mmap = MemoryMappedFile.CreateFromFile(fs, null, 0,
          MemoryMappedFileAccess.Read, HandleInheritability.None, true))
        using (var accessor = mmap.CreateViewAccessor(0, 0,
          MemoryMappedFileAccess.Read))
        {
          byte* p = null;
          var hd = accessor.SafeMemoryMappedViewHandle;
          try
          {
            hd.AcquirePointer(ref p);
            target = CreateCMap(p + entry.Offset, entry.Length, entryIndex);
          }
          finally
          {
            if (p != null)
            {
              hd.ReleasePointer();
            }
          }
        }
      }

      // The cmap object is cached on its entry, so a later LoadTables request can reuse it.
      entry.Cache = new WeakReference<TagWriterBase>(target);
    }

    private unsafe TagWriterBase CreateCMap(byte* p, int length, int entryIndex)
    {
      CmapTable cmap = null;
      // For compressed fonts, p points at the stored bytes; they are decoded, or reused from
      // ByteCache, and pinned while CmapTable reads them.
      if (this.m_compressedEntries == null)
      {
        cmap = new CmapTable(p);
      }
      else
      {
        ref CompressedTableEntry compressedEntry = ref this.m_compressedEntries[entryIndex];
        byte[] buf;
        if (compressedEntry.ByteCache == null || !compressedEntry.ByteCache.TryGetTarget(out buf))
        {
          buf = DecompressTable(p, length, compressedEntry.CompressedOffset);
          compressedEntry.ByteCache = new WeakReference<byte[]>(buf);
        }

        fixed (byte* realP = buf)
        {
          cmap = new CmapTable(realP);
        }
      }

      SetupCodeMap(cmap, null);
      return cmap;
    }

    private void SetupCodeMap(CmapTable cmap, FontTables tables)
    {
      // Turns the set of mapped code points into sorted runs of consecutive values. lastCodePoint
      // starts at -100 so the first hit never looks like a continuation. For example, code points
      // {65, 66, 67, 70} give the ranges 65-67 and 70-70, with First 65 and Last 70.
      var codePoints = new HashSet<int>();
      var ranges = new List<CodePointRange>();

      var rangeStart = -1;
      var lastCodePoint = -100;
      cmap.AddCodePoints(codePoints);
      // Filtering applies only when the caller gave glyph names and the post table is loaded in
      // the same FontTables.
      if (tables != null && tables.TableNames != null && tables.PostScriptTable != null)
      {
        FilterByGlyphNames(codePoints, cmap, tables.PostScriptTable, tables.TableNames);
      }

      // A Unicode cmap is scanned from 0, and other cmaps from the OS/2 first character index, so
      // their code points below that index are dropped. The upper bound is the larger of the
      // cmap's highest code point and the OS/2 last index.
      int first = cmap.IsUnicode ? 0 : (int)this.m_firstCharIndex;
      int last = Math.Max(cmap.MaxCodePoint, (int)this.m_lastCharIndex);
      for (var code = first; code <= last; code++)
      {
        if (codePoints.Contains(code))
        {
          if (lastCodePoint + 1 != code)
          {
            if (rangeStart >= 0)
            {
              ranges.Add(new CodePointRange(rangeStart, lastCodePoint));
            }

            rangeStart = code;
          }

          lastCodePoint = code;
        }
      }

      if (rangeStart >= 0)
      {
        ranges.Add(new CodePointRange(rangeStart, lastCodePoint));
      }

      var map = new CharMap(ranges);
      // With no code points at all, ranges is empty and First and Last keep whatever CharMap set
      // them to.
      if (lastCodePoint >= 0)
      {
        map.First = ranges[0].First;
        map.Last = lastCodePoint;
      }

      this.m_charMap = map;
    }

    /// <summary>
    /// Keeps only the code points whose glyph names are in the given list.
    /// </summary>
    private static void FilterByGlyphNames(HashSet<int> codePoints, CmapTable cmap, PostTable post, string[] glyphNames)
    {
      // Removals are gathered first because a HashSet cannot be modified while it is enumerated.
      // Each code point's glyph name is looked up through its glyph index in the post table, and
      // names must match exactly.
      var removed = new List<int>(128);
      var names = new HashSet<string>(glyphNames);
      foreach (var codePoint in codePoints)
      {
        var name = post.GlyphNameAt(cmap.GlyphIndexOf(codePoint));
        if (!names.Contains(name))
        {
          removed.Add(codePoint);
        }
      }
      codePoints.ExceptWith(removed);
    }

    internal unsafe void ReadTableDirectory(byte* data, int offset)
    {
      int countOffset, directoryOffset, entryOffset, entryLength, entrySize;
      var compressed = false;

      // There are two directory layouts. Plain fonts keep the table count at byte 4 and the
      // records from byte 12, 16 bytes each, with the offset at +8 and the length at +12.
      // Compressed fonts keep the count at byte 12 and the records from byte 44, 20 bytes each,
      // with the offset at +4, the stored length at +8 and the decoded length at +12.
      if ((this.m_flags & FontFlags.Compressed) == 0)
      {
        countOffset = 4;
        directoryOffset = 12;
        entryOffset = 8;
        entryLength = 12;
        entrySize = 16;
      }
      else
      {
        compressed = true;
        countOffset = 12;
        directoryOffset = 44;
        entryOffset = 4;
        entryLength = 8;
        entrySize = 20;
      }

      var tableCount = BigEndian.ReadBe16AsInt32At(data, offset + countOffset);
      // More than 150 tables is rejected as a bad directory.
      if (tableCount > 150)
      {
        FontValidator.ThrowBadTableDirectory();
        return;
      }

      var index = new byte[ShapingUtilities.TableTagCount];
      var entries = new StructList<TableEntry>(tableCount);
      if (compressed)
      {
        this.m_compressedEntries = new StructList<CompressedTableEntry>(tableCount);
      }

      offset += directoryOffset;

      // count is the 1-based position the next entry will get, which is the value the index
      // stores.
      byte count = 1;
      for (int i = 0; i < tableCount; i++, offset += entrySize)
      {
        uint rawTag = BigEndian.ReadBe32UnsignedAt(data, offset);
        TableTag tag = ShapingUtilities.TagFromRaw(rawTag);

        // Tags that TagFromRaw does not know are skipped, and tables with length 0 or less get no
        // entry, so both read as absent.
        if (tag != default(TableTag))
        {
          int tableOffset = BigEndian.ReadBe32At(data, offset + entryOffset);
          int tableLength = BigEndian.ReadBe32At(data, offset + entryLength);

          if (tableLength > 0)
          {
            entries.Add(new TableEntry(tableOffset, tableLength));
            if (compressed)
            {
              this.m_compressedEntries.Add(new CompressedTableEntry(BigEndian.ReadBe32At(data, offset + 12)));
            }

            index[(int)tag] = count;
            count++;

            // Only these tags get a duplicate entry; for every other tag, continue moves on to the
            // next record.
            switch (tag)
            {
              case TableTag.glyf:
              case TableTag.kern:
              case TableTag.BASE:
              case TableTag.GDEF:
              case TableTag.GPOS:
              case TableTag.GSUB:
              case TableTag.JSTF:
              case TableTag.CPAL:
              case TableTag.EBLC:
                break;
              default:
                continue;
            }

            // These tables get a second entry that shares their data.
            entries.Add(new TableEntry(tableOffset, tableLength));
            // The duplicate's decoded length is copied from position count - 2, the 0-based index
            // of the entry just added: GPOS read as the second table gets position 2, count
            // becomes 3, and count - 2 = 1 selects it.
            if (compressed)
            {
              this.m_compressedEntries.Add(new CompressedTableEntry(this.m_compressedEntries[count - 2].CompressedOffset));
            }

            // The duplicate's position goes into a fixed slot for each tag. For example, a
            // directory listing cmap, GPOS and head gives cmap position 1, GPOS position 2 with
            // its duplicate at position 3 stored in slot 49, and head position 4.
            switch (tag)
            {
              case TableTag.glyf:
                index[44] = count;
                break;
              case TableTag.kern:
                index[46] = count;
                break;
              case TableTag.BASE:
                index[47] = count;
                break;
              case TableTag.GDEF:
                index[48] = count;
                break;
              case TableTag.GPOS:
                index[49] = count;
                break;
              case TableTag.GSUB:
                index[50] = count;
                break;
              case TableTag.JSTF:
                index[51] = count;
                break;
              case TableTag.CPAL:
                index[43] = count;
                break;
              case TableTag.EBLC:
                index[45] = count;
                break;
            }

            count++;
          }
        }
        else if (rawTag == 0x4D415448u) // 'MATH'
        {
          this.m_flags |= FontFlags.HasMathTable;
        }
      }

      // Both fields are published only after the whole directory has been read.
      this.m_tableIndex = index;
      this.m_tableEntries = entries;
    }

    internal unsafe string ReadFamilyName(byte* pdata)
    {
      // Slot 37 is the table checked as name, and a missing one throws. The parsed name table is
      // cached on its entry, and for compressed fonts its decoded bytes are cached too, so a later
      // load reuses them.
      var name = this.m_tableIndex[37] - 1;
      if (name < 0)
      {
        FontValidator.ThrowMissingTable("name");
      }

      ref TableEntry infoPdata = ref this.m_tableEntries[name];
      FontNameTable nameClass;
      if (infoPdata.Cache != null && infoPdata.Cache.TryGetTarget(out var target))
      {
        nameClass = (FontNameTable)target;
      }
      else
      {
        if (this.m_compressedEntries == null)
        {
          nameClass = new FontNameTable(pdata + infoPdata.Offset, infoPdata.Length);
        }
        else
        {
          ref CompressedTableEntry realPdata = ref this.m_compressedEntries[name];
          byte[] dataBuff;
          if (realPdata.ByteCache == null || !realPdata.ByteCache.TryGetTarget(out dataBuff))
          {
            dataBuff = DecompressTable(pdata + infoPdata.Offset, infoPdata.Length, realPdata.CompressedOffset);
            realPdata.ByteCache = new WeakReference<byte[]>(dataBuff);
          }

          nameClass = new FontNameTable(dataBuff);
        }

        infoPdata.Cache = new WeakReference<TagWriterBase>(nameClass);
      }

      // Name id 4 is the id SetNames treats as the full font name.
      return SelectNameRecord(nameClass.Records, 4);
    }

    internal static string SelectNameRecord(FontNameTable.NameRecord[] nameData, int nameId)
    {
      // The first Windows English record (platform 3, language 1033, encoding 0 or 1) is returned
      // at once. Otherwise the last Macintosh Roman record (platform 1, encoding 0, language 0) is
      // used, and failing that the first other record. Records whose text normalizes to nothing
      // are ignored, and the result is null when none is left.
      string macName = null;
      string otherName = null;
      for (var i = 0; i < nameData.Length; i++)
      {
        var t = nameData[i];
        if (t.NameId == nameId)
        {
          var str = t.Text;
          if (NormalizeName(ref str))
          {
            if (t.PlatformId == 1 && t.EncodingId == 0 && t.LanguageId == 0)
            {
              macName = str;
            }
            else
            {
              if (t.PlatformId == 3 && t.LanguageId == 1033 && (t.EncodingId == 1 || t.EncodingId == 0))
              {
                return str;
              }
              if (otherName == null)
              {
                otherName = str;
              }
            }
          }
        }
      }
      return macName ?? otherName;
    }

    internal unsafe void LoadMetrics(byte* data, bool initCodeMap, string[] eudcNames)
    {
      // Must run after ReadTableDirectory. head, maxp, hhea and hmtx are required at slots 31, 36,
      // 32 and 33; cmap at slot 24 is required only when initCodeMap asks for the character map
      // now.
      var info = this.m_tableIndex;
      var hasRequiredTables = true;
      if (info[31] == 0)
      {
        FontValidator.ThrowMissingTable("head");
      }
      if (info[36] == 0)
      {
        FontValidator.ThrowMissingTable("maxp");
      }
      if (info[32] == 0)
      {
        FontValidator.ThrowMissingTable("hhea");
      }
      if (info[33] == 0)
      {
        FontValidator.ThrowMissingTable("hmtx");
      }
      if (info[24] == 0 && initCodeMap)
      {
        FontValidator.ThrowMissingTable("cmap");
      }

      // Slot 42 is cleared when slot 41 is missing, and slot 6 when slot 7 is missing, so the
      // Vertical flag and IsColorFont need both tables of each pair.
      if (info[42] != 0 && info[41] == 0)
      {
        info[42] = 0;
      }
      if (info[6] != 0 && info[7] == 0)
      {
        info[6] = 0;
      }

      TableTag[] tags;
      // cmap is loaded only when the caller wants the code map built now; otherwise GetCharMap
      // builds it on first use.
      if (initCodeMap == false)
      {
        tags = new TableTag[]
        {
          TableTag.head, TableTag.maxp, TableTag.hhea, TableTag.name, TableTag.OS2, TableTag.post, TableTag.BASE,
          TableTag.vhea,
        };
      }
      else
      {
        tags = new TableTag[]
        {
          TableTag.head,
          TableTag.maxp,
          TableTag.hhea,
          TableTag.name,
          TableTag.OS2,
          TableTag.post,
          TableTag.cmap,
          TableTag.BASE,
          TableTag.vhea
        };
      }

      // TableNames carries eudcNames, so that a cmap load here keeps only the code points whose
      // post glyph names appear in that list.
      var tables = new FontTables(this) { TableNames = eudcNames };
      LoadTables(tables, data, tags);

      var hhea = tables.HorizontalHeader;
      var head = tables.FontHeader;
      m_unitsPerEm = head.UnitsPerEm;
      int em = m_unitsPerEm;
      var os2 = tables.Os2Metrics;
      m_hasOs2Table = os2 != null;
      // Without an OS/2 table, a default one is scaled from its design em to this font's em, and
      // RequiredTables stays unset.
      if (os2 == null)
      {
        if (this.PostScript)
        {
          os2 = Os2Table.ScaledCopy(s_defaultPostScriptOs2, s_defaultPostScriptUnitsPerEm, em);
        }
        else
        {
          os2 = Os2Table.ScaledCopy(s_defaultTrueTypeOs2, s_defaultTrueTypeUnitsPerEm, em);
        }
        hasRequiredTables = false;
      }
      var post = tables.PostScriptTable;

      m_numGlyphs = tables.MaximumProfile.GlyphCount;
      // Clamped so that hmtx parsing never expects more long metrics than there are glyphs.
      m_numHMetrics = Math.Min(m_numGlyphs, hhea.LongMetricCount);
      m_strikethroughPosition = os2.StrikeoutPosition;
      m_strikethroughThickness = os2.StrikeoutSize;
      m_avgCharWidth = os2.XAvgCharWidth;

      // Shared empty arrays are set first; SetNames replaces them only when matching records
      // exist, and SetNames is skipped entirely when there is no name table.
      this.m_localFamilyNames = s_emptyLocalNames;
      this.m_localTypographicFamilyNames = s_emptyLocalNames;
      this.m_localFullFontNames = s_emptyLocalNames;

      LoadBaselines(tables.BaseTable, os2);
      if (tables.NameTable != null)
      {
        SetNames(tables.NameTable.Records);
      }

      m_typoAscender = os2.TypoAscender;
      m_typoDescender = (short)-os2.TypoDescender;
      m_typoLineGap = os2.TypoLineGap;
      m_winAscent = os2.WinAscent;
      m_winDescent = os2.WinDescent;
      m_hheaAscender = hhea.AscenderValue;
      m_hheaDescender = -hhea.DescenderValue;

      if ((os2.FsSelection & 0x80) != 0) // USE_TYPO_METRICS
      {
        m_ascender = m_typoAscender;
        m_descender = m_typoDescender;
        m_lineGap = m_typoLineGap;
      }
      else
      {
        // Without the typo-metrics flag, the Win metrics are used with a gap of 0 when their
        // height covers the hhea height plus gap. Example: Win 900 + 300 = 1200 against hhea 800 -
        // (-200) = 1000 plus gap 100 picks Win. Otherwise the hhea gap is kept. The hhea ascent
        // and descent are then used when the Win height exceeds the hhea height, when hhea has no
        // gap, or when hhea equals the typographic values; in the remaining case the Win ascent
        // and descent are paired with the hhea gap.
        int winHeight = os2.WinAscent + os2.WinDescent;
        int hheaHeight = hhea.AscenderValue - hhea.DescenderValue;
        int hheaLineGap = hhea.LineGap;
        if (winHeight >= hheaHeight + hheaLineGap)
        {
          m_ascender = os2.WinAscent;
          m_descender = os2.WinDescent;
          m_lineGap = 0;
        }
        else
        {
          m_lineGap = hheaLineGap;
          if (winHeight > hheaHeight || hheaLineGap == 0 || hhea.AscenderValue == os2.TypoAscender && hhea.DescenderValue == os2.TypoDescender && hheaLineGap == os2.TypoLineGap)
          {
            m_ascender = hhea.AscenderValue;
            m_descender = -hhea.DescenderValue;
          }
          else
          {
            m_ascender = os2.WinAscent;
            m_descender = os2.WinDescent;
          }
        }
      }

      // Vertical ascent and descent split the em: 2048 gives 1024 and 1024, and 1001 gives 500 and
      // 501. The vertical header supplies only the gap and the long metric count, which is clamped
      // to the glyph count.
      m_verticalAscender = em / 2;
      m_verticalDescender = em - m_verticalAscender;
      m_verticalLineGap = 0;
      if (tables.VerticalHeader != null)
      {
        m_numVMetrics = Math.Min(m_numGlyphs, tables.VerticalHeader.LongVerMetricCount);
        m_verticalLineGap = tables.VerticalHeader.VerticalLineGap;
      }

      // For fonts flagged with a MATH table whose Win ascent or descent exceeds twice the em, the
      // PDF ascent and descent come from the typographic values instead. Both are scaled to 1000
      // units, so em 2048 and ascent 1854 give round(905.27) = 905.
      if (this.HasMathTable && (Math.Abs((int)os2.WinAscent) > em * 2 || Math.Abs((int)os2.WinDescent) > em * 2))
      {
        m_ascentPdf = (int)Math.Round(m_typoAscender * 1000d / em);
        m_descentPdf = (int)Math.Round(m_typoDescender * 1000d / em);
      }
      else
      {
        m_ascentPdf = (int)Math.Round(os2.WinAscent * 1000d / em);
        m_descentPdf = (int)Math.Round(os2.WinDescent * 1000d / em);
      }

      // External leading is the typographic gap minus how far the Win height exceeds the em,
      // floored at 0 and then scaled. With gap 67, Win 1854 + 434 and em 2048, 67 - 2288 + 2048 =
      // -173, so the result is 0.
      m_externalLeadingPdf = Math.Max(0, os2.TypoLineGap - os2.WinAscent - os2.WinDescent + em);
      m_externalLeadingPdf = (int)Math.Round(m_externalLeadingPdf * 1000d / em);
      m_bboxLeftPdf = (int)Math.Round(head.XMin * 1000d / em);
      m_bboxTopPdf = (int)Math.Round(head.YMax * 1000d / em);
      m_bboxRightPdf = (int)Math.Round(head.XMax * 1000d / em);
      m_bboxBottomPdf = (int)Math.Round(head.YMin * 1000d / em);

      // Cap height and x height exist only in OS/2 versions above 1, and older tables get the
      // fixed values 700 and 450. Example: cap height 1467 at em 2048 gives (int)(716.3 + 0.5) =
      // 716.
      if (os2.Version > 1)
      {
        m_capHeightPdf = (int)(1000f * os2.CapHeight / em + 0.5f);
        m_xHeightPdf = (int)(1000f * os2.XHeight / em + 0.5f);
      }
      else
      {
        m_capHeightPdf = 700;
        m_xHeightPdf = 450;
      }

      m_capHeight = os2.CapHeight;
      m_xHeight = os2.XHeight;
      m_subscriptYOffset = os2.SubscriptYOffset;
      m_superscriptYOffset = os2.SuperscriptYOffset;
      m_subscriptYSize = os2.SubscriptYSize;
      m_superscriptYSize = os2.SuperscriptYSize;
      m_panose = os2.Panose;
      m_unicodeRanges = os2.UnicodeRanges;
      m_codePageRange1 = os2.CodePageRange1;
      m_codePageRange2 = os2.CodePageRange2;
      m_fontRevision = head.FontRevision;
      m_familyClass = os2.FamilyClass;

      var flags = this.m_flags;
      // A maxp with no instruction size or no stack marks the font as having no glyph
      // instructions, which turns EnableHinting off.
      if (tables.MaximumProfile.MaxSizeOfInstructions == 0 || tables.MaximumProfile.MaxStackElements == 0)
      {
        flags |= FontFlags.NoGlyphInstructions;
      }
      // fsType bits 0x2 and 0x200 both set CannotEmbed, and bit 0x100 sets CannotSubset; CanEmbed
      // combines the two.
      if ((os2.FsType & 0x202) != 0)
      {
        flags |= FontFlags.CannotEmbed;
      }
      if ((os2.FsType & 4) != 0)
      {
        flags |= FontFlags.PreviewPrintEmbedding;
      }
      if ((os2.FsType & 8) != 0)
      {
        flags |= FontFlags.EditableEmbedding;
      }
      if ((os2.FsType & 0x100) != 0)
      {
        flags |= FontFlags.CannotSubset;
      }

      // Without a post table, the underline values and the italic angle take fixed defaults. An
      // angle within 0.001 of zero is also replaced with -15, so upright fonts report -15 as well.
      if (post == null)
      {
        m_underlinePosition = -170;
        m_underlineThickness = 119;
        m_italicAngle = -15f;
      }
      else
      {
        m_underlinePosition = post.UnderlinePosition;
        m_underlineThickness = post.UnderlineThickness;
        m_italicAngle = post.ItalicAngle;
        if (Math.Abs(m_italicAngle) < 0.001f)
        {
          m_italicAngle = -15f;
        }
        if (post.IsFixedPitch)
        {
          flags |= FontFlags.FixedPitch;
        }
      }

      if (hasRequiredTables)
      {
        flags |= FontFlags.RequiredTables;
      }
      // Slot 42 is still set only if it passed the pair check above.
      if (info[42] > 0)
      {
        flags |= FontFlags.Vertical;
      }

      // fsSelection bits map to style flags: 1 italic, 2 underscore, 4 negative, 8 hollow, 16
      // strikeout, 32 bold, 512 oblique.
      int selection = os2.FsSelection;
      if ((selection & 1) != 0)
      {
        flags |= FontFlags.Italic;
      }
      if ((selection & 32) != 0)
      {
        flags |= FontFlags.Bold;
      }
      if ((selection & 512) != 0)
      {
        flags |= FontFlags.Oblique;
      }
      if ((selection & 2) != 0)
      {
        flags |= FontFlags.Underscore;
      }
      if ((selection & 16) != 0)
      {
        flags |= FontFlags.Strikeout;
      }
      if ((selection & 4) != 0)
      {
        flags |= FontFlags.Negative;
      }
      if ((selection & 8) != 0)
      {
        flags |= FontFlags.Hollow;
      }
      // head flag bit 0x4000 sets LastResort; the long-offsets flag is needed later by LocaTable.
      if ((head.Flags & 0x4000) != 0)
      {
        flags |= FontFlags.LastResort;
      }
      if (head.LongLocaOffsets)
      {
        flags |= FontFlags.LongOffsets;
      }

      // The flags are collected in a local and published in a single assignment.
      this.m_flags = flags;
      m_weightClass = os2.WeightClass;
      m_widthClass = os2.WidthClass;
    }

    private void LoadBaselines(BaselineTable baseTable, Os2Table os2)
    {
      int hanging = 0;
      int ideographicTop = 0;
      int ideographicLow = 0;
      int math = 0;
      int roman = 0;
      bool hasHanging = false;
      bool hasIdeographicTop = false;
      bool hasIdeographicLow = false;
      bool hasMath = false;
      bool hasRoman = false;

      // Only the first script on the horizontal axis that has base values is read, because of the
      // break after the inner loop. Each coordinate is matched to the axis tag at the same index.
      var axis = baseTable?.HorizontalAxis;
      if (axis != null)
      {
        BaselineTag[] baselineTags = axis.Tags;
        if (baselineTags != null)
        {
          foreach (var script in axis.Scripts)
          {
            var values = script.BaseValues;
            if (values != null)
            {
              var coords = values.Coords;
              for (int i = 0; i < coords.Length; i++)
              {
                switch (baselineTags[i])
                {
                  case BaselineTag.hang:
                    hanging = coords[i].Value;
                    hasHanging = true;
                    break;
                  case BaselineTag.ideo:
                    ideographicLow = coords[i].Value;
                    hasIdeographicLow = true;
                    break;
                  case BaselineTag.idtp:
                    ideographicTop = coords[i].Value;
                    hasIdeographicTop = true;
                    break;
                  case BaselineTag.math:
                    math = coords[i].Value;
                    hasMath = true;
                    break;
                  case BaselineTag.romn:
                    roman = coords[i].Value;
                    hasRoman = true;
                    break;
                }
              }
              break;
            }
          }
        }
      }

      // Values are kept only relative to the roman baseline; with no roman value, every other
      // baseline read is discarded and replaced by the fallbacks below.
      if (!hasRoman)
      {
        hasHanging = false;
        hasIdeographicTop = false;
        hasIdeographicLow = false;
        hasMath = false;
      }
      else
      {
        hanging -= roman;
        ideographicTop -= roman;
        ideographicLow -= roman;
        math -= roman;
      }

      // Hanging falls back to the cap height when the OS/2 version is above 1, or else to 70% of
      // the em; for em 2048 that is 2048 * 700 / 1000 = 1433.
      if (!hasHanging)
      {
        if (os2.Version > 1)
        {
          hanging = os2.CapHeight;
        }
        else
        {
          hanging = m_unitsPerEm * 700 / 1000;
        }
      }

      // Without an ideographic low baseline, both ideographic values come from the raw OS/2
      // typographic descender and ascender, which keep the font's sign. When only the top is
      // missing, it becomes the low baseline plus one em.
      if (!hasIdeographicLow)
      {
        ideographicLow = os2.TypoDescender;
        ideographicTop = os2.TypoAscender;
        hasIdeographicTop = true;
      }

      if (!hasIdeographicTop)
      {
        ideographicTop = ideographicLow + m_unitsPerEm;
      }

      // Math falls back to half the x height, or to 22.5% of the em: 2048 * 225 / 1000 = 460.
      if (!hasMath)
      {
        if (os2.Version > 1)
        {
          math = os2.XHeight / 2;
        }
        else
        {
          math = m_unitsPerEm * 225 / 1000;
        }
      }

      m_hangingBaseline = (short)hanging;
      // Centered is the midpoint: a low of -410 and a top of 1638 give 614.
      m_ideographicCenteredBaseline = (short)((ideographicLow + ideographicTop) / 2);
      m_ideographicLowBaseline = (short)ideographicLow;
      m_mathBaseline = (short)math;
    }

    private void SetNames(FontNameTable.NameRecord[] strings)
    {
      // Each string field keeps three candidates filled by AssignName: Windows English, Macintosh
      // Roman and the first other record. The final value takes them in that order.
      string fullName = null, macFullName = null, otherFullName = null;
      string familyName = null, macFamilyName = null, otherFamilyName = null;
      string typoName = null, macTypoName = null, otherTypoName = null;
      string version = null, macVersion = null, otherVersion = null;
      string postScriptName = null, macPostScriptName = null, otherPostScriptName = null;
      string copyright = null, macCopyright = null, otherCopyright = null;
      string licenseDesc = null, macLicenseDesc = null, otherLicenseDesc = null;
      string licenseUrl = null, macLicenseUrl = null, otherLicenseUrl = null;
      List<string> familyNames = null;
      var localFamilyNames = new List<LocalFamilyName>();
      var localTypoNames = new List<LocalFamilyName>();
      var localFullNames = new List<LocalFamilyName>();
      string firstFamily = null;

      for (int n = 0; n < strings.Length; n++)
      {
        var t = strings[n];
        var dstr = t.Text;

        switch (t.NameId)
        {
          // Copyright notice
          case 0:
            AssignName(t, dstr, ref copyright, ref macCopyright, ref otherCopyright);
            break;

          // Font family name
          case 1:
            if (!NormalizeName(ref dstr))
            {
              break;
            }
            // Local names come from every non-Macintosh record with a nonzero language id, Windows
            // English included, in record order.
            if (!t.IsMacintosh && t.LanguageId != 0)
            {
              localFamilyNames.Add(new LocalFamilyName(t.LanguageId, dstr));
            }
            AssignName(t, dstr, ref familyName, ref macFamilyName, ref otherFamilyName);
            // Every distinct family string is collected, and the list is created only when a
            // second, different value appears. Example: records Arial, Arial, Arial Nova give
            // firstFamily Arial and the list [Arial, Arial Nova].
            if (firstFamily == null || firstFamily == dstr)
            {
              firstFamily = dstr;
            }
            else if (familyNames == null)
            {
              familyNames = new List<string>() { firstFamily, dstr };
            }
            else
            {
              var isMatch = false;
              for (var i = 0; i < familyNames.Count; i++)
              {
                if (familyNames[i] == dstr)
                {
                  isMatch = true;
                  break;
                }
              }

              if (!isMatch)
              {
                familyNames.Add(dstr);
              }
            }
            break;

          // Full font name
          case 4:
            if (!NormalizeName(ref dstr))
            {
              break;
            }
            if (!t.IsMacintosh && t.LanguageId != 0)
            {
              localFullNames.Add(new LocalFamilyName(t.LanguageId, dstr));
            }
            AssignName(t, dstr, ref fullName, ref macFullName, ref otherFullName);
            break;

          // Version string
          case 5:
            if (!NormalizeName(ref dstr))
            {
              break;
            }
            AssignName(t, dstr, ref version, ref macVersion, ref otherVersion);
            break;

          // PostScript name
          case 6:
            if (!NormalizeName(ref dstr))
            {
              break;
            }
            AssignName(t, dstr, ref postScriptName, ref macPostScriptName, ref otherPostScriptName);
            break;

          // License description
          case 13:
            AssignName(t, dstr, ref licenseDesc, ref macLicenseDesc, ref otherLicenseDesc);
            break;

          // License info URL
          case 14:
            AssignName(t, dstr, ref licenseUrl, ref macLicenseUrl, ref otherLicenseUrl);
            break;

          // Typographic family name
          case 16:
            if (!NormalizeName(ref dstr))
            {
              break;
            }
            if (!t.IsMacintosh && t.LanguageId != 0)
            {
              localTypoNames.Add(new LocalFamilyName(t.LanguageId, dstr));
            }
            AssignName(t, dstr, ref typoName, ref macTypoName, ref otherTypoName);
            break;
        }
      }

      this.m_fullFontName = fullName ?? macFullName ?? otherFullName;
      this.m_postScriptName = postScriptName ?? macPostScriptName ?? otherPostScriptName;
      this.m_copyrightNotice = copyright ?? macCopyright ?? otherCopyright;
      this.m_licenseDescription = licenseDesc ?? macLicenseDesc ?? otherLicenseDesc;
      this.m_licenseInfoUrl = licenseUrl ?? macLicenseUrl ?? otherLicenseUrl;
      // The family falls back to the PostScript name when there is no family record; once known,
      // it fills any missing full, typographic or PostScript name.
      var family = familyName ?? macFamilyName ?? otherFamilyName ?? this.m_postScriptName;
      this.m_typographicFamilyName = typoName ?? macTypoName ?? otherTypoName;
      this.m_version = version ?? macVersion ?? otherVersion;

      if (family != null)
      {
        this.m_familyName = family;
        if (this.m_fullFontName == null)
        {
          this.m_fullFontName = family;
        }
        if (this.m_typographicFamilyName == null)
        {
          this.m_typographicFamilyName = family;
        }
        if (this.m_postScriptName == null)
        {
          this.m_postScriptName = family;
        }

        // The chosen family is removed from the distinct names, and what remains becomes the
        // alternates, possibly an empty array.
        if (familyNames != null)
        {
          for (var i = 0; i < familyNames.Count; i++)
          {
            if (familyNames[i] == family)
            {
              familyNames.RemoveAt(i);
              break;
            }
          }
          this.m_alternateFamilyNames = familyNames.ToArray();
        }
      }

      if (localFamilyNames.Count > 0)
      {
        this.m_localFamilyNames = localFamilyNames.ToArray();
      }

      if (localTypoNames.Count > 0)
      {
        this.m_localTypographicFamilyNames = localTypoNames.ToArray();
      }
      else if (localFamilyNames.Count > 0)
      {
        // Without typographic local names, the local family names are used, and both fields share
        // the same array.
        this.m_localTypographicFamilyNames = this.m_localFamilyNames;
      }

      if (localFullNames.Count > 0)
      {
        this.m_localFullFontNames = localFullNames.ToArray();
      }
    }

    /// <summary>
    /// Cuts the name at the first line break (at most 255 characters), trims it and
    /// returns <c>true</c> if anything remains.
    /// </summary>
    private static bool NormalizeName(ref string ret)
    {
      // Example: "Arial\r\nBold" becomes "Arial". A 300-character name without a line break is cut
      // to 255 characters, and one with a break at position 10 is cut at 10. Trimming removes only
      // spaces and NUL characters.
      if (string.IsNullOrWhiteSpace(ret))
      {
        return false;
      }

      var c1 = ret.IndexOfAny(s_lineBreakChars);
      if (ret.Length > 255)
      {
        if (c1 < 0 || c1 > 255)
        {
          c1 = 255;
        }
      }
      if (c1 >= 0)
      {
        ret = ret.Substring(0, c1);
      }

      ret = ret.Trim(' ', '\0');
      return ret.Length > 0;
    }

    /// <summary>
    /// Stores a name as Windows English, Macintosh Roman or the first other record.
    /// </summary>
    private static void AssignName(FontNameTable.NameRecord t, string dstr, ref string windows, ref string mac, ref string other)
    {
      // Later Windows or Macintosh records overwrite earlier ones, while other keeps the first
      // record seen; SelectNameRecord instead returns the first Windows English record.
      if (t.PlatformId == 1 && t.EncodingId == 0 && t.LanguageId == 0)
      {
        mac = dstr;
      }
      else if (t.PlatformId == 3 && t.LanguageId == 1033 && (t.EncodingId == 1 || t.EncodingId == 0))
      {
        windows = dstr;
      }
      else if (other == null)
      {
        other = dstr;
      }
    }

    /// <summary>
    /// Language id and name of one localized name record; SetNames builds it and its fields are
    /// readonly.
    /// </summary>
    public struct LocalFamilyName
    {
      internal LocalFamilyName(int lid, string n)
      {
        this.LanguageID = lid;
        this.Name = n;
      }

      public readonly int LanguageID;
      public readonly string Name;

      public override string ToString()
      {
        // Shows the culture for the language id; GetCultureInfo throws for an id the platform does
        // not know.
        return string.Format("[{0}, {1}]", CultureInfo.GetCultureInfo(LanguageID), Name);
      }
    }
    #endregion
  }
}
