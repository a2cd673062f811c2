/*
 * Converts Word document model values (colors, fonts, content trees, borders, shading, table
 * positions and paragraph spacing) into the objects the layout and rendering code consumes. Font
 * resolution runs from ResolveFont, which picks an explicit or theme font and then either matches
 * a family name or hands off to FindBestFont; that method tries embedded font data, then names,
 * and finally ranks the fallback fonts with ScoreFont. The content walkers flatten block-level
 * content controls and link each visible paragraph box to the one before it, so later spacing
 * rules can see neighbours. CreateFontCollection builds the font set, fallback fonts and default
 * font that ResolveFont later reads back through the layout context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using GrapeCity.Documents.Word.Layout.Localization;
using Color = System.Drawing.Color;
using Font = GrapeCity.Documents.Text.Font;
using FontFamily = GrapeCity.Documents.Word.FontFamily;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// Stateless helpers; the only shared mutable data are the cached loaded fonts on EmbeddedFont
  /// objects and the linking flags set on ParagraphBox instances.
  /// </summary>
  static class ModelConverter
  {
    /// <summary>
    /// Turns transparency into an alpha byte with rounding: transparency 0 gives (1 * 255 + 0.5)
    /// truncated to 255, and 0.5 gives 127.5 + 0.5 = 128.
    /// </summary>
    internal static Color ToDrawingColor(SolidColor color)
    {
      return System.Drawing.Color.FromArgb((int)((1f - color.Transparency) * byte.MaxValue + 0.5f), color.RGB);
    }

    /// <summary>
    /// Resolves a Word run font to a concrete font and falls back to the collection's DefaultFont
    /// whenever no lookup succeeds.
    /// </summary>
    internal static Font ResolveFont(DocumentLayoutContext context, GrapeCity.Documents.Word.Font font)
    {
      ThemeFont themeFont = null;
      IDictionary<string, string> supplemental = null;
      FontInfo fontInfo = null;
      FontScheme fontScheme = context.FontSet;
      FontInfoCollection fontInfos = context.FontInfos;
      FontCollection fonts = context.FontList;
      Font[] fallbackFonts = context.FallbackFonts;
      bool byName = true;
      string name;
      ThemeFontType themeType;
      // When no Latin font name is given, the theme font type is used instead; if the theme yields
      // neither a font nor supplemental fonts, the lookup falls back to plain name matching.
      if (!font.TryGetLatinFont(out name, out themeType))
      {
        ModelConverter.SelectThemeFont(fontScheme, themeType, ref themeFont, ref supplemental);
        byName = themeFont == null && supplemental == null;
      }
      else if (fontInfos != null)
      {
        fontInfo = fontInfos.Find(name);
        byName = fontInfo == null;
      }
      Font result;
      // With a supplemental map but no theme font, FindBestFont receives neither FontInfo nor
      // ThemeFont and returns null, so the result becomes the default font.
      if (!byName)
        result = ModelConverter.FindBestFont(fonts, fallbackFonts, fontInfo, themeFont, font.Bold, font.Italic);
      else
        result = fonts.FindFamilyName(name, font.Bold, font.Italic);
      return result ?? fonts.DefaultFont;
    }

    /// <summary>
    /// Tries, in order: an embedded font of the requested style, the font's own family name, its
    /// alternate names, and finally the lowest-scoring candidate by signature, PANOSE, pitch,
    /// family and style. Returns null when none of these steps applies.
    /// </summary>
    internal static Font FindBestFont(FontCollection fonts, Font[] candidates, FontInfo fontInfo, ThemeFont themeFont, bool bold, bool italic)
    {
      Font font = null;
      FontSignature signature = null;
      FontFamily family = FontFamily.Auto;
      byte[] panose = null;
      bool anyPitch = true;
      bool fixedPitch = false;
      bool emptyPanose = false;
      if (fontInfo != null)
      {
        EmbeddedFont embedded;
        // Each style branch asks for the exact embedded style first and then the nearest ones; for
        // bold italic the order is BoldItalic, Bold, Italic, Regular.
        if (bold)
        {
          if (italic)
          {
            if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.BoldItalic, out embedded))
              font = ModelConverter.LoadEmbeddedFont(embedded);
            else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Bold, out embedded))
              font = ModelConverter.LoadEmbeddedFont(embedded);
            else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Italic, out embedded))
              font = ModelConverter.LoadEmbeddedFont(embedded);
            else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Regular, out embedded))
              font = ModelConverter.LoadEmbeddedFont(embedded);
          }
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Bold, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.BoldItalic, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Regular, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Italic, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
        }
        else if (italic)
        {
          if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Italic, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.BoldItalic, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Regular, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Bold, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
        }
        else
        {
          if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Regular, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Bold, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.Italic, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
          else if (fontInfo.Embedded.TryGetValue(EmbeddedFontType.BoldItalic, out embedded))
            font = ModelConverter.LoadEmbeddedFont(embedded);
        }
        // An embedded font wins over any installed font with the same name.
        if (font != null)
          return font;
        font = fonts.FindFamilyName(fontInfo.Name, bold, italic);
        if (font != null)
          return font;
        if (fontInfo.AlternateNames != null)
        {
          foreach (string alternateName in fontInfo.AlternateNames)
          {
            font = fonts.FindFamilyName(alternateName, bold, italic);
            if (font != null)
              return font;
          }
        }
        // Only a FontInfo carrying PANOSE data enables candidate scoring; signature, family and
        // pitch are collected here for ScoreFont and are ignored otherwise.
        if (fontInfo.Panose != null)
        {
          // A 10-byte copy is made so the scoring reads a fixed-length array.
          panose = new byte[10];
          fontInfo.Panose.CopyTo(panose, 0);
          // Ten zero bytes mark the PANOSE value as empty, so ScoreFont skips the PANOSE distance;
          // a non-zero first byte ends the check early.
          if (panose[0] == 0)
          {
            int bits = 0;
            for (int i = 1; i < 10; ++i)
              bits |= panose[i];
            if (bits == 0)
              emptyPanose = true;
          }
          signature = fontInfo.Signature;
          if (fontInfo.HasFamily)
            family = fontInfo.Family;
          if (fontInfo.HasPitch)
          {
            // Pitch stays unconstrained (anyPitch) unless Fixed or Variable is stated; Fixed
            // additionally requires IsFixedPitch to match true.
            switch (fontInfo.Pitch)
            {
              case FontPitch.Fixed:
                anyPitch = false;
                fixedPitch = true;
                break;
              case FontPitch.Variable:
                anyPitch = false;
                break;
            }
          }
        }
      }
      else if (themeFont != null)
      {
        // A theme font has no embedded data, alternate names or signature, so only its name and
        // PANOSE-derived hints are used.
        font = fonts.FindFamilyName(themeFont.Name, bold, italic);
        if (font != null)
          return font;
        if (themeFont.HasPanose)
        {
          panose = new byte[10];
          themeFont.Panose.CopyTo(panose, 0);
          if (panose[0] == 0)
          {
            int bits = 0;
            for (int i = 1; i < 10; ++i)
              bits |= panose[i];
            if (bits == 0)
              emptyPanose = true;
          }
          if (themeFont.HasFamily)
            family = themeFont.Family;
          if (themeFont.HasPitch)
          {
            switch (themeFont.Pitch)
            {
              case FontPitch.Fixed:
                anyPitch = false;
                fixedPitch = true;
                break;
              case FontPitch.Variable:
                anyPitch = false;
                break;
            }
          }
        }
      }
      // Strict less-than means the earliest candidate wins on a tie; with no candidates, font
      // stays null.
      if (panose != null)
      {
        int bestScore = int.MaxValue;
        for (int i = 0; i < candidates.Length; ++i)
        {
          Font candidate = candidates[i];
          int score = ModelConverter.ScoreFont(candidate, signature, panose, family, emptyPanose, anyPitch, fixedPitch, bold, italic);
          if (score < bestScore)
          {
            bestScore = score;
            font = candidate;
          }
        }
      }
      return font;
    }

    /// <summary>
    /// Loads embedded font bytes at most once per EmbeddedFont and caches the result on it; the
    /// lock keeps concurrent resolvers from parsing the same data twice.
    /// </summary>
    private static Font LoadEmbeddedFont(EmbeddedFont embeddedFont)
    {
      Font font = null;
      lock (embeddedFont)
      {
        font = (Font) embeddedFont.LoadedFont;
        if (font == null)
        {
          font = Font.FromArray(embeddedFont.FontData, true);
          embeddedFont.LoadedFont = font;
        }
      }
      return font;
    }

    /// <summary>
    /// Lower is better. Each requested code page range the font lacks costs 2000 and each requested
    /// Unicode range it lacks costs 1000, so script coverage outweighs everything else. PANOSE adds
    /// 4 times the first byte's difference plus the plain difference of the other nine; for
    /// example, a first byte off by 2 and three other bytes off by 1 add 8 + 3 = 11. Pitch and
    /// family mismatches cost 100 each, and a missing bold or italic face 3 each.
    /// </summary>
    private static int ScoreFont(Font font, FontSignature signature, byte[] panose, FontFamily family, bool ignorePanose, bool anyPitch, bool fixedPitch, bool bold, bool italic)
    {
      int penalty = 0;
      if (signature != null)
      {
        for (int i = 0; i < 64; ++i)
        {
          if (signature.TestCodePageRange(i) && !font.TestCodePageRange(i))
            penalty += 2000;
        }
        for (int i = 0; i < 128; ++i)
        {
          if (signature.TestUnicodeRange(i) && !font.TestUnicodeRange(i))
            penalty += 1000;
        }
      }
      if (!ignorePanose)
      {
        byte[] fontPanose = font.Panose;
        // The first PANOSE byte is weighted by shifting left two bits, i.e. multiplying by 4.
        penalty += Math.Abs(panose[0] - fontPanose[0]) << 2;
        for (int i = 1; i < 10; ++i)
          penalty += Math.Abs(panose[i] - fontPanose[i]);
      }
      if (!anyPitch && font.IsFixedPitch != fixedPitch)
        penalty += 100;
      // Auto family adds no penalty; only Modern, Roman and Swiss are compared against the font's
      // masked family class, and any other family value also adds nothing.
      if (family != FontFamily.Auto)
      {
        FontFamilyClass familyClass = font.FamilyClass & (FontFamilyClass) 32512;
        switch (family)
        {
          case FontFamily.Modern:
            if (familyClass != FontFamilyClass.ModernSerifs)
            {
              penalty += 100;
              break;
            }
            break;
          case FontFamily.Roman:
            if (familyClass != FontFamilyClass.TransitionalSerifs)
            {
              penalty += 100;
              break;
            }
            break;
          case FontFamily.Swiss:
            if (familyClass != FontFamilyClass.SansSerif)
            {
              penalty += 100;
              break;
            }
            break;
        }
      }
      if (bold && !font.FontBold)
        penalty += 3;
      if (italic && !font.FontItalic)
        penalty += 3;
      return penalty;
    }

    /// <summary>
    /// Picks the theme font for the major or minor scheme and script; ComplexScript and EastAsian
    /// fall back to the Latin entry when they have no name. Both ref arguments are left untouched
    /// when nothing matches, and supplemental is set only when the map has at least one entry.
    /// </summary>
    internal static void SelectThemeFont(FontScheme fontScheme, ThemeFontType themeType, ref ThemeFont themeFont, ref IDictionary<string, string> supplemental)
    {
      switch (themeType)
      {
        case ThemeFontType.MajorAscii:
        case ThemeFontType.MajorHAnsi:
          ThemeFontCollection majorLatin = fontScheme.MajorFont;
          if (majorLatin.Latin.HasName)
            themeFont = majorLatin.Latin;
          if (majorLatin.Supplemental.Count <= 0)
            break;
          supplemental = majorLatin.Supplemental;
          break;
        case ThemeFontType.MajorBidi:
          ThemeFontCollection majorBidi = fontScheme.MajorFont;
          if (majorBidi.ComplexScript.HasName)
            themeFont = majorBidi.ComplexScript;
          else if (majorBidi.Latin.HasName)
            themeFont = majorBidi.Latin;
          if (majorBidi.Supplemental.Count <= 0)
            break;
          supplemental = majorBidi.Supplemental;
          break;
        case ThemeFontType.MajorEastAsian:
          ThemeFontCollection majorEastAsian = fontScheme.MajorFont;
          if (majorEastAsian.EastAsian.HasName)
            themeFont = majorEastAsian.EastAsian;
          else if (majorEastAsian.Latin.HasName)
            themeFont = majorEastAsian.Latin;
          if (majorEastAsian.Supplemental.Count <= 0)
            break;
          supplemental = majorEastAsian.Supplemental;
          break;
        case ThemeFontType.MinorAscii:
        case ThemeFontType.MinorHAnsi:
          ThemeFontCollection minorLatin = fontScheme.MinorFont;
          if (minorLatin.Latin.HasName)
            themeFont = minorLatin.Latin;
          if (minorLatin.Supplemental.Count <= 0)
            break;
          supplemental = minorLatin.Supplemental;
          break;
        case ThemeFontType.MinorBidi:
          ThemeFontCollection minorBidi = fontScheme.MinorFont;
          if (minorBidi.ComplexScript.HasName)
            themeFont = minorBidi.ComplexScript;
          else if (minorBidi.Latin.HasName)
            themeFont = minorBidi.Latin;
          if (minorBidi.Supplemental.Count <= 0)
            break;
          supplemental = minorBidi.Supplemental;
          break;
        case ThemeFontType.MinorEastAsian:
          ThemeFontCollection minorEastAsian = fontScheme.MinorFont;
          if (minorEastAsian.EastAsian.HasName)
            themeFont = minorEastAsian.EastAsian;
          else if (minorEastAsian.Latin.HasName)
            themeFont = minorEastAsian.Latin;
          if (minorEastAsian.Supplemental.Count <= 0)
            break;
          supplemental = minorEastAsian.Supplemental;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Builds the top-level block list for layout; the previous paragraph reference threads through
    /// nested content controls so linking continues across them.
    /// </summary>
    internal static List<BlockItem> GetContentBlocks(IEnumerable<ContentObject> content, DocumentLayoutContext context)
    {
      List<BlockItem> blocks = new List<BlockItem>();
      ParagraphBox previous = null;
      ModelConverter.CollectContentBlocks(blocks, content, context, ref previous);
      return blocks;
    }

    private static void CollectContentBlocks(List<BlockItem> blocks, IEnumerable<ContentObject> content, DocumentLayoutContext context, ref ParagraphBox previous)
    {
      foreach (ContentObject item in content)
      {
        switch (item)
        {
          // Inline content controls are skipped here; block-level ones are expanded in place by
          // recursing into their children.
          case ContentControl contentControl:
            if (contentControl.Level == ContentControlLevel.Inline)
              continue;
            ModelConverter.CollectContentBlocks(blocks, contentControl.Content.Children, context, ref previous);
            continue;
          case Paragraph paragraph:
            // Paragraphs whose content is only hidden text produce no box at all, so they neither
            // take space nor become the previous paragraph.
            if (!ModelConverter.HasVisibleText(paragraph))
              continue;
            ParagraphBox box = new ParagraphBox(paragraph, context, previous, null);
            blocks.Add(box);
            previous = box;
            continue;
          case Table table:
            TableModel tableModel = new TableModel(table, context);
            blocks.Add(tableModel);
            // The paragraph before a table is flagged SameFormat, which makes GetSpaceBefore use
            // the following paragraph's own spacing instead of collapsing against it.
            if (previous != null)
            {
              previous.SameFormat = true;
              TableFormat format = tableModel.SourceTable.Format;
              // Only a table that wraps text and has a non-default position keeps the preceding
              // paragraph as previous; any other table breaks the chain so the next paragraph
              // starts fresh.
              if (!format.WrapAroundText || !ModelConverter.HasNonDefaultPosition(format.Position))
              {
                previous = null;
                continue;
              }
              continue;
            }
            continue;
          default:
            continue;
        }
      }
    }

    /// <summary>
    /// Returns false only when at least one hidden run holds nothing but Text children and no other
    /// child is found; an empty or childless paragraph counts as visible.
    /// </summary>
    internal static bool HasVisibleText(Paragraph paragraph)
    {
      IEnumerable<ContentObject> children = paragraph.Children;
      bool result = true;
      if (children != null)
      {
        foreach (ContentObject child in children)
        {
          // A visible run, or any hidden run containing a non-Text child, makes the paragraph
          // visible immediately.
          if (child is Run run)
          {
            if (!run.Font.Hidden)
              return true;
            result = false;
            foreach (ContentObject runChild in run.Children)
            {
              if (!(runChild is Word.Text))
                return true;
            }
          }
          else
            return true;
        }
      }
      return result;
    }

    /// <summary>
    /// Same flattening as GetContentBlocks but for cell content, building items bound to the given
    /// cell.
    /// </summary>
    internal static List<ILayoutItem> GetLayoutItems(IEnumerable<ContentObject> content, CellModel cell)
    {
      List<ILayoutItem> items = new List<ILayoutItem>();
      ParagraphBox previous = null;
      ModelConverter.CollectLayoutItems(items, content, cell, ref previous);
      return items;
    }

    private static void CollectLayoutItems(List<ILayoutItem> items, IEnumerable<ContentObject> content, CellModel cell, ref ParagraphBox previous)
    {
      foreach (ContentObject item in content)
      {
        switch (item)
        {
          case ContentControl contentControl:
            if (contentControl.Level == ContentControlLevel.Inline)
              continue;
            ModelConverter.CollectLayoutItems(items, contentControl.Content.Children, cell, ref previous);
            continue;
          case Paragraph paragraph:
            if (!ModelConverter.HasVisibleText(paragraph))
              continue;
            ParagraphBox box = new ParagraphBox(paragraph, cell, previous);
            items.Add(box);
            previous = box;
            continue;
          // Inside a cell, every table breaks the previous-paragraph chain regardless of its
          // positioning.
          case Table table:
            items.Add(new TableModel(table, cell));
            if (previous != null)
            {
              previous.SameFormat = true;
              previous = null;
              continue;
            }
            continue;
          default:
            continue;
        }
      }
    }

    /// <summary>
    /// Source precedence is: an explicit FontCollection from settings, then a font directory, then
    /// system fonts. The count of fonts taken is used for the fallback and default-font scans that
    /// follow.
    /// </summary>
    internal static FontCollection CreateFontCollection(WordLayoutSettings settings)
    {
      int count;
      FontCollection fonts = new FontCollection();
      Font defaultFont = null;
      FontCollection customFonts = settings.FontCollection;
      if (customFonts == null)
      {
        string fontDirectory = settings.FontDirectory;
        if (!string.IsNullOrEmpty(fontDirectory))
        {
          // A configured but missing directory is an error rather than a silent switch to system
          // fonts.
          if (!Directory.Exists(fontDirectory))
            throw new WordLayoutException(Strings.FontDirectoryNotFound);
          count = fonts.RegisterDirectory(fontDirectory, false);
        }
        else
        {
          SystemFontCollection systemFonts = FontCollection.SystemFonts;
          count = systemFonts.Count;
          for (int i = 0; i < count; ++i)
            ((ICollection<Font>) fonts).Add(((IReadOnlyList<Font>) systemFonts)[i]);
        }
        // With no fonts at all, fallback and default-font selection are skipped and the default
        // stays null.
        if (count > 0)
        {
          string[] fallbackFamilies = settings.FallbackFontFamilies;
          if (fallbackFamilies != null)
          {
            List<Font> fallbackFonts = new List<Font>();
            for (int i = 0; i < count; ++i)
            {
              Font font = ((IList<Font>) fonts)[i];
              // The inner break adds each font at most once even when it matches several fallback
              // family names.
              for (int j = 0; j < fallbackFamilies.Length; ++j)
              {
                if (font.MatchFontFamilyName(fallbackFamilies[j]))
                {
                  fallbackFonts.Add(font);
                  break;
                }
              }
            }
            if (fallbackFonts.Count > 0)
              fonts.AppendFallbackFonts(fallbackFonts.ToArray());
          }
          defaultFont = fonts.FindFamilyName(settings.DefaultFontFamilies, false, false);
        }
      }
      else
      {
        count = ((ICollection<Font>) customFonts).Count;
        for (int i = 0; i < count; ++i)
          ((ICollection<Font>) fonts).Add(((IList<Font>) customFonts)[i]);
        // Fallback fonts already defined on the custom collection are appended before those found
        // by family name.
        fonts.AppendFallbackFonts(customFonts.GetFallbackFonts());
        string[] fallbackFamilies = customFonts.GetFallbackFontFamilies();
        if (fallbackFamilies != null)
        {
          List<Font> fallbackFonts = new List<Font>();
          for (int i = 0; i < count; ++i)
          {
            Font font = ((IList<Font>) fonts)[i];
            for (int j = 0; j < fallbackFamilies.Length; ++j)
            {
              if (font.MatchFontFamilyName(fallbackFamilies[j]))
              {
                fallbackFonts.Add(font);
                break;
              }
            }
          }
          if (fallbackFonts.Count > 0)
            fonts.AppendFallbackFonts(fallbackFonts.ToArray());
        }
        defaultFont = customFonts.DefaultFont;
      }
      // When no default was found, the first font covering code points 32 through 126 is used; if
      // none covers that range, the loop ends with the last font in the list.
      if (defaultFont == null)
      {
        for (int i = 0; i < count; ++i)
        {
          defaultFont = ((IList<Font>) fonts)[i];
          if (defaultFont.FirstCharCode <= 32 && defaultFont.LastCharCode >= 126)
            break;
        }
      }
      fonts.DefaultFont = defaultFont;
      return fonts;
    }

    /// <summary>
    /// Copies page-border settings into a CellBorderStyle, reusing its flags for the AppliesTo,
    /// front, offset, header and footer options; only edges marked IsSet get a BorderEdge.
    /// </summary>
    internal static CellBorderStyle ToPageBorders(PageBorderCollection borders)
    {
      CellBorderStyle style = new CellBorderStyle()
      {
        LeftSet = borders.AppliesTo == PageBorderAppliesTo.FirstPage,
        TopSet = borders.AppliesTo == PageBorderAppliesTo.OtherPages,
        RightSet = borders.AlwaysInFront,
        BottomSet = borders.OffsetFrom == PageBorderOffsetFrom.PageEdge,
        DiagonalDown = borders.SurroundsHeader,
        DiagonalUp = borders.SurroundsFooter
      };
      if (borders.Left.IsSet)
        style.LeftBorder = ModelConverter.ToBorderLine(borders.Left);
      if (borders.Right.IsSet)
        style.RightBorder = ModelConverter.ToBorderLine(borders.Right);
      if (borders.Top.IsSet)
        style.TopBorder = ModelConverter.ToBorderLine(borders.Top);
      if (borders.Bottom.IsSet)
        style.BottomBorder = ModelConverter.ToBorderLine(borders.Bottom);
      return style;
    }

    /// <summary>
    /// Converts all five paragraph edges unconditionally, with the inside border placed in
    /// Diagonal.
    /// </summary>
    internal static CellBorders ToParagraphBorders(ParagraphBorderCollection borders)
    {
      return new CellBorders()
      {
        Left = ModelConverter.ToBorderLine(borders.Left),
        Right = ModelConverter.ToBorderLine(borders.Right),
        Top = ModelConverter.ToBorderLine(borders.Top),
        Bottom = ModelConverter.ToBorderLine(borders.Bottom),
        Diagonal = ModelConverter.ToBorderLine(borders.Inside)
      };
    }

    /// <summary>
    /// Line styles not listed below render as Solid; ComputeMetrics runs once color, width, padding
    /// and style are all assigned.
    /// </summary>
    internal static BorderEdge ToBorderLine(Border border)
    {
      BorderEdge edge = new BorderEdge()
      {
        Color = border.Color.RGB,
        Width = border.LineWidth,
        Padding = (float) border.Space
      };
      switch (border.LineStyle)
      {
        case LineStyle.Nil:
        case LineStyle.None:
          edge.Style = LineEndStyle.None;
          break;
        case LineStyle.Single:
        case LineStyle.Thick:
          edge.Style = LineEndStyle.Solid;
          break;
        case LineStyle.Double:
          edge.Style = LineEndStyle.Double;
          break;
        case LineStyle.Dotted:
          edge.Style = LineEndStyle.Dotted;
          break;
        case LineStyle.Dashed:
          edge.Style = LineEndStyle.DashDot;
          break;
        case LineStyle.DotDash:
          edge.Style = LineEndStyle.DashDotDot;
          break;
        case LineStyle.DotDotDash:
          edge.Style = LineEndStyle.LongDashed;
          break;
        case LineStyle.Triple:
          edge.Style = LineEndStyle.Triple;
          break;
        case LineStyle.ThinThickSmallGap:
          edge.Style = LineEndStyle.ThickThin;
          break;
        case LineStyle.ThickThinSmallGap:
          edge.Style = LineEndStyle.ThinThick;
          break;
        case LineStyle.ThinThickThinSmallGap:
          edge.Style = LineEndStyle.ThinDouble;
          break;
        case LineStyle.ThinThickMediumGap:
          edge.Style = LineEndStyle.ThickThinOuter;
          break;
        case LineStyle.ThickThinMediumGap:
          edge.Style = LineEndStyle.ThickDouble;
          break;
        case LineStyle.ThinThickThinMediumGap:
          edge.Style = LineEndStyle.ThinDoubleOuter;
          break;
        case LineStyle.ThinThickLargeGap:
          edge.Style = LineEndStyle.ThinDoubleThick;
          break;
        case LineStyle.ThickThinLargeGap:
          edge.Style = LineEndStyle.ThickDoubleThin;
          break;
        case LineStyle.ThinThickThinLargeGap:
          edge.Style = LineEndStyle.ThickCenterThin;
          break;
        case LineStyle.Wave:
          edge.Style = LineEndStyle.DiagonalHatchLight;
          break;
        case LineStyle.DoubleWave:
          edge.Style = LineEndStyle.DiagonalHatchDark;
          break;
        case LineStyle.DashSmallGap:
          edge.Style = LineEndStyle.Dashed;
          break;
        case LineStyle.DashDotStroked:
          edge.Style = LineEndStyle.CustomHatch;
          break;
        case LineStyle.ThreeDEmboss:
          edge.Style = LineEndStyle.ColoredTriple;
          break;
        case LineStyle.ThreeDEngrave:
          edge.Style = LineEndStyle.ColoredDouble;
          break;
        case LineStyle.Outset:
          edge.Style = LineEndStyle.Blank;
          break;
        case LineStyle.Inset:
          edge.Style = LineEndStyle.Hidden;
          break;
        default:
          edge.Style = LineEndStyle.Solid;
          break;
      }
      edge.ComputeMetrics();
      return edge;
    }

    internal static Shading2 ToShadingInfo(Shading shading)
    {
      Color backColor = shading.BackgroundPatternColor.RGB;
      Color foreColor = shading.ForegroundPatternColor.RGB;
      // An empty foreground color falls back to black; unknown textures fall back to Clear.
      if (foreColor.IsEmpty)
        foreColor = Color.Black;
      PatternTexture pattern;
      switch (shading.Texture)
      {
        case TexturePattern.Clear:
          pattern = PatternTexture.Clear;
          break;
        case TexturePattern.Solid:
          pattern = PatternTexture.Solid;
          break;
        case TexturePattern.HorizontalStripe:
          pattern = PatternTexture.HorizontalStripe;
          break;
        case TexturePattern.VerticalStripe:
          pattern = PatternTexture.VerticalStripe;
          break;
        case TexturePattern.ReverseDiagonalStripe:
          pattern = PatternTexture.ReverseDiagonalStripe;
          break;
        case TexturePattern.DiagonalStripe:
          pattern = PatternTexture.DiagonalStripe;
          break;
        case TexturePattern.HorizontalCross:
          pattern = PatternTexture.HorizontalCross;
          break;
        case TexturePattern.DiagonalCross:
          pattern = PatternTexture.DiagonalCross;
          break;
        case TexturePattern.ThinHorizontalStripe:
          pattern = PatternTexture.ThinHorizontalStripe;
          break;
        case TexturePattern.ThinVerticalStripe:
          pattern = PatternTexture.ThinVerticalStripe;
          break;
        case TexturePattern.ThinReverseDiagonalStripe:
          pattern = PatternTexture.ThinReverseDiagonalStripe;
          break;
        case TexturePattern.ThinDiagonalStripe:
          pattern = PatternTexture.ThinDiagonalStripe;
          break;
        case TexturePattern.ThinHorizontalCross:
          pattern = PatternTexture.ThinHorizontalCross;
          break;
        case TexturePattern.ThinDiagonalCross:
          pattern = PatternTexture.ThinDiagonalCross;
          break;
        case TexturePattern.Percent5:
          pattern = PatternTexture.Percent5;
          break;
        case TexturePattern.Percent10:
          pattern = PatternTexture.Percent10;
          break;
        case TexturePattern.Percent12:
          pattern = PatternTexture.Percent12_5;
          break;
        case TexturePattern.Percent15:
          pattern = PatternTexture.Percent15;
          break;
        case TexturePattern.Percent20:
          pattern = PatternTexture.Percent20;
          break;
        case TexturePattern.Percent25:
          pattern = PatternTexture.Percent25;
          break;
        case TexturePattern.Percent30:
          pattern = PatternTexture.Percent30;
          break;
        case TexturePattern.Percent35:
          pattern = PatternTexture.Percent35;
          break;
        case TexturePattern.Percent37:
          pattern = PatternTexture.Percent37_5;
          break;
        case TexturePattern.Percent40:
          pattern = PatternTexture.Percent40;
          break;
        case TexturePattern.Percent45:
          pattern = PatternTexture.Percent45;
          break;
        case TexturePattern.Percent50:
          pattern = PatternTexture.Percent50;
          break;
        case TexturePattern.Percent55:
          pattern = PatternTexture.Percent55;
          break;
        case TexturePattern.Percent60:
          pattern = PatternTexture.Percent60;
          break;
        case TexturePattern.Percent62:
          pattern = PatternTexture.Percent62_5;
          break;
        case TexturePattern.Percent65:
          pattern = PatternTexture.Percent65;
          break;
        case TexturePattern.Percent70:
          pattern = PatternTexture.Percent70;
          break;
        case TexturePattern.Percent75:
          pattern = PatternTexture.Percent75;
          break;
        case TexturePattern.Percent80:
          pattern = PatternTexture.Percent80;
          break;
        case TexturePattern.Percent85:
          pattern = PatternTexture.Percent85;
          break;
        case TexturePattern.Percent87:
          pattern = PatternTexture.Percent87_5;
          break;
        case TexturePattern.Percent90:
          pattern = PatternTexture.Percent90;
          break;
        case TexturePattern.Percent95:
          pattern = PatternTexture.Percent95;
          break;
        default:
          pattern = PatternTexture.Clear;
          break;
      }
      return new Shading2()
      {
        BackColor = foreColor,
        ForeColor = backColor,
        Pattern = pattern
      };
    }

    /// <summary>
    /// The default position is horizontal relative to the margin and vertical relative to the
    /// paragraph, with left and top alignment or zero offsets. Any difference counts as positioned.
    /// </summary>
    internal static bool HasNonDefaultPosition(TablePosition position)
    {
      TableHorizontalPosition horizontal = position.Horizontal;
      TableVerticalPosition vertical = position.Vertical;
      if (horizontal.RelativeTo != TableHorizontalRelativePosition.Margin || vertical.RelativeTo != TableVerticalRelativePosition.Paragraph)
        return true;
      // For offset positioning only a non-zero offset counts; for alignment positioning only a
      // non-left (or non-top) alignment counts.
      if (horizontal.Type != TablePositionType.Alignment)
      {
        if ((double) horizontal.Offset != 0.0)
          return true;
      }
      else if (horizontal.Alignment != TableHorizontalRelativeAlignment.Left)
        return true;
      if (vertical.Type != TablePositionType.Alignment)
      {
        if ((double) vertical.Offset != 0.0)
          return true;
      }
      else if (vertical.Alignment != TableVerticalRelativeAlignment.Top)
        return true;
      return false;
    }

    /// <summary>
    /// Returns the space to add above a paragraph. Without collapsing, auto spacing is 0. With
    /// collapsing, auto spacing is 14, and the result is reduced by the previous paragraph's space
    /// after, so the visible gap equals the larger of the two. For example, previous after 10 and
    /// this before 12 returns 2, giving 12 in total.
    /// </summary>
    internal static float GetSpaceBefore(Spacing spacing, ParagraphBox paragraph, bool collapse)
    {
      if (!collapse || paragraph == null)
      {
        if (spacing.SpaceBeforeAuto)
          return 0.0f;
        return spacing.SpaceBefore;
      }
      ParagraphBox previous = paragraph.Parent;
      // The first paragraph in a chain has no previous space to collapse against, so its auto
      // spacing becomes 14.
      if (previous == null)
      {
        if (spacing.SpaceBeforeAuto)
          return 14f;
        return spacing.SpaceBefore;
      }
      // A previous paragraph followed by a table (SameFormat) does not take part in collapsing, so
      // this paragraph's own value is used.
      if (previous.SameFormat)
      {
        if (spacing.SpaceBeforeAuto)
          return 0.0f;
        return spacing.SpaceBefore;
      }
      Spacing previousSpacing = previous.Format.Spacing;
      // When both paragraphs are in the same section and the previous paragraph asks for no space
      // between paragraphs of the same style, no space is added at all.
      if (previous.SameSection && previousSpacing.NoSpaceBetweenParagraphsOfSameStyle)
        return 0.0f;
      float spaceAfter = 0.0f;
      float spaceBefore = 0.0f;
      // An auto space after on the previous paragraph contributes 0 to subtract but raises the
      // space-before floor to 14; for example, an auto previous with this before 6 yields 14.
      if (!previousSpacing.SpaceAfterAuto)
        spaceAfter = previousSpacing.SpaceAfter;
      else
        spaceBefore = 14f;
      if (!spacing.SpaceBeforeAuto)
        spaceBefore = Math.Max(spaceBefore, spacing.SpaceBefore);
      else
        spaceBefore = 14f;
      // Clamped at zero so a larger space after never pulls this paragraph upward.
      return Math.Max(0.0f, spaceBefore - spaceAfter);
    }
  }
}
