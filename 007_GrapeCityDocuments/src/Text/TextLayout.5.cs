/*
 * Assigns a resolved text format to each code point of the layout, choosing fallback fonts where
 * the run's font has no glyph, and then turns the code points into a linked chain of glyph records
 * marked with shaping run boundaries. ResolveFontsAndFormats walks the inlines and fills
 * CodePointFormats with entries from a fresh Formats list. It gets those entries from
 * FindOrCreateFormat, which resolves fonts through ResolveFont and reuses a matching entry when
 * one exists. It then runs ComputeFormatMetrics on each list entry and loads font tables once per
 * distinct tables object. BuildGlyphs reads the per-code-point formats together with ScriptTags,
 * BidiLevels and the flag array, and calls MapCodePointToGlyph for each shaped code point to set
 * joining and kerning flags and the glyph index. The code point, category and flag arrays are
 * rewritten in place along the way, so later stages see full-width substitutions, sideways marks
 * and merged clusters.
 */
namespace GrapeCity.Documents.Text
{
  public partial class TextLayout
  {
    /// <summary>
    /// Gives every code point covered by a formattable inline with code points an entry in
    /// CodePointFormats, and sets HasMissingGlyphs when a code point that needs a glyph gets none
    /// from any source tried. After the per-inline pass, each collected format gets its metrics and
    /// its font tables.
    /// </summary>
    private void ResolveFontsAndFormats()
    {
      System.Collections.Generic.List<Inline> inlines = this.Inlines;
      GrapeCity.Documents.Text.TextFormat[] scriptRunTag = this.CodePointFormats;
      // Formats is replaced by a new empty list on each call, so formats from an earlier pass are
      // never reused; FindOrCreateFormat appends to this list.
      System.Collections.Generic.List<TextFormat> scriptTags = this.Formats = new System.Collections.Generic.List<TextFormat>();
      int[] codePointArray = this.CodePoints;
      GeneralCategory[] category = this.dev;
      BidiClass[] bidi = this.BidiClasses;
      CodePointFlags[] flags = this.CodePointFlagValues;

      TextFormat curRunTag = null;
      TextFormat curScriptTag = null;
      FontCollection fontCol = this.Fonts;
      SystemFontCollection systemFonts = GrapeCity.Documents.Text.FontCollection.SystemFonts;

      // autoKern is passed wherever a vertical flag is expected: to FindOrCreateFormat, to
      // IsVerticalUpright, and to the choice of whether vmtx is loaded. checkBaseUri is passed
      // through to the linked, EUDC and fallback font lookups.
      bool autoKern = this.IsVertical2;
      bool checkBaseUri = this.IsSimplified;

      bool useLinkedFonts = false;
      bool useUnicodeScriptLinks = false;
      bool useDefaultFonts = false;

      // With no fallback scope, all three flags stay false, so only the font's own links or EUDC
      // links can send a run down the per-code-point path. Otherwise a Fonts collection turns on
      // collection fallback, and system fonts are searched when there is no collection or when the
      // scope is Default.
      if (this.ActiveFallbackScope != GrapeCity.Documents.Text.FontFallbackScope.None)
      {
        useLinkedFonts = (fontCol != null);
        useDefaultFonts = (fontCol == null || this.ActiveFallbackScope == GrapeCity.Documents.Text.FontFallbackScope.Default);
        useUnicodeScriptLinks = true;
      }

      // lastEmpty becomes the index of the last inline that has code points, or stays -1; that
      // inline's range is widened by one below, so the code point just past its end is also given
      // its format.
      int lastEmpty = -1;
      if (this.ExtendLastRunToEnd)
      {
        // find the last run with a code point as lastEmpty
        for (int k = inlines.Count - 1; k >= 0; k--)
        {
          Inline inline = inlines[k];
          if (inline.CodePointCount > 0)
          {
            lastEmpty = k;
            break;
          }
        }
      }

      this.HasMissingGlyphs = false;
      for (int i = 0; i < inlines.Count; i++)
      {
        Inline inline = inlines[i];
        if (inline is FormattableInline fi && fi.CodePointCount > 0)
        {
          // A null Format falls back to DefaultFormat. Consecutive inlines sharing the same format
          // object reuse curScriptTag without searching scriptTags again; only reference equality
          // is checked here, and further matching is left to FindOrCreateFormat.
          TextFormat format = fi.Format ?? this.DefaultFormat;
          if (!ReferenceEquals(curRunTag, format))
          {
            curRunTag = format;
            // computeOffset is true only for these base formats, so the sub/superscript offset is
            // computed here and never for the fallback formats created below.
            curScriptTag = this.FindOrCreateFormat(scriptTags, format, autoKern, true);
          }

          int index = fi.CodePointIndex;
          int limit = fi.CodePointCount + index;

          if (i == lastEmpty)
            limit++;

          if (fi is GrapeCity.Documents.Text.TextRun)
          {
            // For text runs figure out the range of letters that can be
            // rendered with each font.
            Font curFont = curScriptTag.Font;
            bool fontHasLinks = curFont.HasLinkedFonts();
            bool fontHasEudcLinks = curFont.HasEudcFontLinks();
            bool usingEudcLinks = curScriptTag.AllowFallbackToEudcFonts;
            bool transToFullWidth = curScriptTag.TransformToFullWidth;
            bool allowSideways = curScriptTag.SidewaysInVerticalText;
            // Fast path: no fallback scope is active, the font has no linked fonts, and EUDC
            // fallback cannot help because it is turned off or because neither the font's EUDC
            // links nor a default EUDC font exist. Every code point keeps the run format and only
            // missing glyphs are recorded.
            if (!useUnicodeScriptLinks && !fontHasLinks
                && (!usingEudcLinks || (!fontHasEudcLinks && !Font.HasDefaultEudcFont)))
            {
              while (index < limit)
              {
                scriptRunTag[index] = curScriptTag;
                int cp = codePointArray[index];

                // Printable ASCII 33..126 moves to the full-width block by adding 65248 (0xFEE0),
                // so 'A' (65) becomes 65313, and space (32) becomes the ideographic space 12288.
                // The code point array itself is rewritten, and the flags drop
                // UprightIfTransformed and NeutralWidth and gain Wide.
                if (transToFullWidth && cp >= 32 && cp < 127)
                {
                  int ncp = codePointArray[index] = ((cp == 32) ? 12288 : cp + 65248);
                  cp = ncp;
                  CodePointFlags widthFlags = flags[index];
                  widthFlags &= ~(GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed | GrapeCity.Documents.Text.CodePointFlags.NeutralWidth);
                  flags[index] = widthFlags | GrapeCity.Documents.Text.CodePointFlags.Wide;
                }

                // Sideways is set only when the format allows it and autoKern is true; clearing
                // UprightIfTransformed matters because BuildGlyphs treats a code point as sideways
                // only when Sideways is set and UprightIfTransformed is clear.
                if (allowSideways & autoKern)
                {
                  CodePointFlags sidewaysFlags = flags[index];
                  sidewaysFlags &= ~GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed;
                  flags[index] = sidewaysFlags | GrapeCity.Documents.Text.CodePointFlags.Sideways;
                }

                // Only code points that need a visible glyph count as missing. ZWSP (8203) and ZWJ
                // (8205) never do. Others count when their category is at or below Zs in enum
                // order, is private use Co, or is a format character in U+0600..U+06FF (cp >> 8 ==
                // 6), U+070F or U+110BD.
                if (!curFont.ContainsCodePoint(cp))
                {
                  GeneralCategory cat = category[index];
                  if (
                   cp != 8203 /*ZWSP*/ && cp != 8205 /*ZWJ*/
                   && (cat <= GeneralCategory.Zs || cat == GeneralCategory.Co
                       || (cat == GeneralCategory.Cf && (cp >> 8 == 6 /* Arab */
                         || cp == 0x70F /* SYRIAC ABBREVIATION MARK */
                         || cp == 0x110BD /* KAITHI NUMBER SIGN */)))
                     )
                  {
                    this.HasMissingGlyphs = true;
                  }
                }
                index++;
              }
            }
            else
            {
              // lastFallbackFont and fallbackTag cache the latest fallback, so neighbouring code
              // points resolved to the same font share one format. unsupportStartPos holds the
              // first index of the current grapheme while it may need fallback, and -1 otherwise.
              // unsupportChg records that this cluster has already been moved to a fallback
              // format.
              Font lastFallbackFont = null;
              TextFormat fallbackTag = null;
              int unsupportStartPos = -1;
              bool unsupportChg = false;

              while (index < limit)
              {
                // Boundary-neutral code points that are not invisible break candidates take the
                // run format with no font check and never start or join a fallback cluster.
                if (bidi[index] == BidiClass.BN && !this.IsInvisibleBreakCandidate(index))
                {
                  scriptRunTag[index] = curScriptTag;
                  index++;
                  continue;
                }

                int cp = codePointArray[index];

                // A soft hyphen is checked against the font as HyphenCodePoint. When that value is
                // nonzero its category becomes Pd, so the category tests below use Pd instead of
                // the soft hyphen's own category. The code point array keeps 0xAD.
                if (cp == 0xAD /* SOFT HYPHEN */)
                {
                  cp = this.HyphenCodePoint;
                  if (cp != 0)
                    category[index] = GeneralCategory.Pd;
                }
                else if (transToFullWidth && cp >= 32 && cp < 127)
                {
                  cp = codePointArray[index] = (cp == 32) ? 12288 : cp + 65248;

                  CodePointFlags widthFlags = flags[index];
                  widthFlags &= ~(GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed | GrapeCity.Documents.Text.CodePointFlags.NeutralWidth);
                  widthFlags |= GrapeCity.Documents.Text.CodePointFlags.Wide;
                  flags[index] = widthFlags;
                }

                GeneralCategory cat = category[index];
                Font glyphs = null;
                float? scaleFactor = null;

                if (allowSideways & autoKern)
                {
                  flags[index] &= ~GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed;
                  flags[index] |= GrapeCity.Documents.Text.CodePointFlags.Sideways;
                }

                // The same set of code points as the fast path's missing-glyph test; only these
                // are checked against the font at all.
                bool mayNeedFallback;
                switch (cp)
                {
                case 8203: //ZWSP:
                case 8205: //ZWJ:
                  mayNeedFallback = false;
                  break;
                default:
                  mayNeedFallback =
                    cat <= GeneralCategory.Zs || cat == GeneralCategory.Co
                    || (cat == GeneralCategory.Cf && (cp >> 8 == 6 /* Arab */
                                                      || cp == 0x70F /* SYRIAC ABBREVIATION MARK */
                                                      || cp == 0x110BD /* KAITHI NUMBER SIGN */));
                  break;
                }

                // A code point that needs no glyph ends any pending cluster, so code points after
                // it cannot be attached to the earlier grapheme.
                if (!mayNeedFallback)
                {
                  unsupportStartPos = -1;
                  unsupportChg = false;
                }
                else
                {
                  CodePointFlags cpFlags = flags[index];
                  // A grapheme start only records where the cluster begins and then takes the
                  // single-code-point checks further down. Each following code point of that
                  // cluster first tries the font already in use: the run font if the cluster has
                  // not been moved, otherwise lastFallbackFont, which is always set before
                  // unsupportChg becomes true.
                  if ((cpFlags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                  {
                    unsupportStartPos = index;
                    unsupportChg = false;
                  }
                  else if (unsupportStartPos >= 0)
                  {
                    if (!unsupportChg)
                    {
                      if (curFont.ContainsCodePoint(cp))
                      {
                        scriptRunTag[index++] = curScriptTag;
                        continue;
                      }
                    }
                    else if (lastFallbackFont.ContainsCodePoint(cp))
                    {
                      scriptRunTag[index++] = fallbackTag;
                      continue;
                    }

                    // When that font lacks the code point, a font is sought for the whole range
                    // from unsupportStartPos through index: first through the font's links, then
                    // fontCol.j when useLinkedFonts is set, then systemFonts.a when
                    // useDefaultFonts is set. Only a link supplies a scaleFactor.
                    if (fontHasLinks)
                    {
                      FontLink linkedFont = curFont.FindLinkedFontForCodePoints(codePointArray
                        , unsupportStartPos, index
                        , checkBaseUri);
                      if (linkedFont != null)
                      {
                        glyphs = linkedFont.Font;
                        scaleFactor = linkedFont.ScaleFactor;
                      }
                    }

                    if (glyphs == null)
                    {
                      // upright is taken from the cluster's first code point, and only when
                      // autoKern is true.
                      bool upright = autoKern && GrapeCity.Documents.Buffers.CharacterProperties.IsVerticalUpright(codePointArray[unsupportStartPos]);
                      if (useLinkedFonts)
                      {
                        glyphs = fontCol.j(codePointArray
                          , unsupportStartPos, index, curFont
                          , curScriptTag.FontBold, curScriptTag.FontItalic
                          , upright, checkBaseUri);
                      }

                      if (glyphs == null & useDefaultFonts)
                      {
                        glyphs = systemFonts.a(codePointArray
                          , unsupportStartPos, index, curFont
                          , curScriptTag.FontBold, curScriptTag.FontItalic
                          , upright, checkBaseUri);
                      }
                    }

                    // With no font for the cluster, the cluster is dropped and this code point
                    // falls through to the single-code-point search below.
                    if (glyphs == null)
                    {
                      unsupportStartPos = -1;
                    }
                    else
                    {
                      lastFallbackFont = glyphs;

                      // The fallback format copies the run format, swaps in the fallback font and
                      // clears Palette.
                      TextFormat fontTag = new TextFormat(curScriptTag)
                      {
                        Font = glyphs
                        ,
                        Palette = null
                      };
                      // A link's scale factor wins. Otherwise, when RecalcFontSizeForFallbackFonts
                      // is set, the size is adjusted so that the two fonts' heights match in em
                      // units.
                      if (scaleFactor != null)
                        fontTag.FontSize *= scaleFactor.Value;
                      else if (fontTag.RecalcFontSizeForFallbackFonts)
                      {
                        // Cap heights are compared first. If either font reports zero or less,
                        // both sides switch to ascenders, horizontal or typographic depending on
                        // UseTypoMetrics.
                        int baseHeight = curFont.CapHeight;
                        int fallbackHeight = glyphs.CapHeight;
                        if (baseHeight <= 0 || fallbackHeight <= 0)
                        {
                          if (!fontTag.UseTypoMetrics)
                          {
                            baseHeight = curFont.HorizontalAscender;
                            fallbackHeight = glyphs.HorizontalAscender;
                          }
                          else
                          {
                            baseHeight = curFont.TypographicAscender;
                            fallbackHeight = glyphs.TypographicAscender;
                          }
                        }

                        // Example: a base cap height of 700 at 1000 units per em is 0.7 em, and a
                        // fallback cap height of 1400 at 2048 units per em is about 0.684 em. The
                        // factor is 700*2048/(1400*1000) = 1.024, so the fallback text is drawn
                        // 2.4% larger.
                        fontTag.FontSize *= (((float) baseHeight
                                              * (float) glyphs.UnitsPerEm) / ((float) fallbackHeight
                                                                              * (float) curFont.UnitsPerEm));
                      }

                      fallbackTag = this.FindOrCreateFormat(scriptTags, fontTag, autoKern, false);

                      // Every code point from the cluster start through index is moved to the
                      // fallback format, including any already given the run format. unsupportChg
                      // then makes the rest of the cluster try lastFallbackFont first.
                      for (int m = unsupportStartPos; m <= index; m++)
                      {
                        scriptRunTag[m] = fallbackTag;
                      }

                      unsupportChg = true;
                      index++;
                      continue;
                    }
                  }

                }

                // Private-use code points missing from the font try EUDC sources first when
                // allowed: the font's EUDC links, then the default EUDC font. After that they try
                // the normal link, collection and system chain, with usingEudcLinks passed on.
                // HasMissingGlyphs is set only when every source tried fails.
                if (cat == GeneralCategory.Co)
                {
                  if (!curFont.ContainsCodePoint(cp))
                  {
                    if (usingEudcLinks)
                    {
                      if (fontHasEudcLinks)
                      {
                        FontLink link = curFont.ChooseEudcFontLink(cp,
                          checkBaseUri);
                        if (link != null)
                        {
                          glyphs = link.Font;
                          scaleFactor = link.ScaleFactor;
                        }
                      }

                      if (glyphs == null)
                      {
                        Font eudc = Font.GetDefaultEudcFont();
                        // The default EUDC font is accepted only if it can be embedded or
                        // checkBaseUri is false, and only when its cmap maps cp to a nonzero glyph
                        // whose entry in GlyphOutlines.g is non-null. The cmap and glyf tables are
                        // created just for this check.
                        if (eudc != null && (eudc.CanEmbed || !checkBaseUri))
                        {
                          FontTables tb = eudc.CreateFontTables(new TableTag[]
                          {
                            TableTag.cmap,
                            TableTag.glyf
                          });

                          ushort gi = tb.MapChar(cp);
                          if (gi > 0 && tb.GlyphOutlines?.g[gi] != null)
                          {
                            glyphs = eudc;
                          }
                        }
                      }
                    }

                    if (glyphs == null)
                    {
                      if (fontHasLinks)
                      {
                        FontLink link = curFont.ChooseLinkedFont(cp,
                          checkBaseUri);
                        if (link != null)
                        {
                          glyphs = link.Font;
                          scaleFactor = link.ScaleFactor;
                        }
                      }

                      if (glyphs == null)
                      {
                        bool upright = autoKern && GrapeCity.Documents.Buffers.CharacterProperties.IsVerticalUpright(cp);
                        if (useLinkedFonts)
                        {
                          glyphs = fontCol.ChooseFallbackFont(cp, curFont,
                            curScriptTag.FontBold,
                            curScriptTag.FontItalic, upright, checkBaseUri, usingEudcLinks);
                        }

                        if (glyphs == null)
                        {
                          if (useDefaultFonts)
                          {
                            glyphs = systemFonts.ChooseFallbackFont(cp, curFont,
                              curScriptTag.FontBold,
                              curScriptTag.FontItalic, upright, checkBaseUri, usingEudcLinks);
                          }

                          if (glyphs == null)
                          {
                            this.HasMissingGlyphs = true;
                          }
                        }
                      }
                    }
                  }
                }
                else if (mayNeedFallback
                         && !curFont.ContainsCodePoint(cp))
                {
                  if (fontHasLinks)
                  {
                    FontLink link = curFont.ChooseLinkedFont(cp, checkBaseUri);
                    if (link != null)
                    {
                      glyphs = link.Font;
                      scaleFactor = link.ScaleFactor;
                    }
                  }

                  if (glyphs == null)
                  {
                    bool upright = autoKern && GrapeCity.Documents.Buffers.CharacterProperties.IsVerticalUpright(cp);

                    if (useLinkedFonts)
                    {
                      glyphs = fontCol.ChooseFallbackFont(cp, curFont, curScriptTag.FontBold,
                        curScriptTag.FontItalic, upright, checkBaseUri, false);
                    }

                    if (glyphs == null)
                    {
                      if (useDefaultFonts)
                      {
                        glyphs = systemFonts.ChooseFallbackFont(cp, curFont, curScriptTag.FontBold,
                          curScriptTag.FontItalic, upright, checkBaseUri, false);
                      }

                      if (glyphs == null)
                      {
                        this.HasMissingGlyphs = true;
                      }
                    }
                  }
                }

                // With no fallback font, the code point keeps the run format even when its glyph
                // is missing. A new fallback format is built only when the font differs by
                // reference from lastFallbackFont, so a run of code points from one fallback font
                // shares fallbackTag.
                if (glyphs == null)
                {
                  scriptRunTag[index] = curScriptTag;
                }
                else
                {
                  if (!ReferenceEquals(lastFallbackFont, glyphs))
                  {
                    lastFallbackFont = glyphs;

                    TextFormat fontTag = new TextFormat(curScriptTag)
                    {
                      Font = glyphs
                      ,
                      Palette = null
                    };

                    if (scaleFactor != null)
                      fontTag.FontSize *= scaleFactor.Value;
                    else if (fontTag.RecalcFontSizeForFallbackFonts)
                    {
                      int baseHeight = curFont.CapHeight;
                      int fallbackHeight = glyphs.CapHeight;
                      if (baseHeight <= 0 || fallbackHeight <= 0)
                      {
                        if (!fontTag.UseTypoMetrics)
                        {
                          baseHeight = curFont.HorizontalAscender;
                          fallbackHeight = glyphs.HorizontalAscender;
                        }
                        else
                        {
                          baseHeight = curFont.TypographicAscender;
                          fallbackHeight = glyphs.TypographicAscender;
                        }
                      }

                      fontTag.FontSize *= (((float) baseHeight
                                            * (float) glyphs.UnitsPerEm) / ((float) fallbackHeight
                                                                            * (float) curFont.UnitsPerEm));
                    }

                    fallbackTag = this.FindOrCreateFormat(scriptTags, fontTag, autoKern, false);
                  }

                  scriptRunTag[index] = fallbackTag;
                }

                index++;
              }
            }

            // The run is treated as a single cluster. After whitespace and bidi embedding controls
            // are trimmed from both ends, the first kept code point gets Sideways with
            // HiddenWhitespace cleared. Every later one up to the end loses GraphemeStart and
            // gains Sideways, so it joins the first grapheme. HiddenWhitespace is cleared on all
            // but the last kept code point. Nothing changes when fewer than two code points
            // remain.
            if (curScriptTag.TextRunAsCluster)
            {
              index = fi.CodePointIndex;

              // skip leading whitespace and embedding controls
              for (; index < limit; index++)
              {
                // The leading trim stops only at a code point that starts a grapheme, is not
                // whitespace, is not a bidi control, and has a bidi class other than BN, LRE, LRO,
                // PDF, RLE and RLO.
                CodePointFlags cpFlags = flags[index];
                if ((cpFlags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart)
                    != 0
                    && (cpFlags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) == 0
                    && !GrapeCity.Documents.Buffers.CharacterProperties.IsBidiControl(codePointArray[index]))
                {
                  BidiClass bidiClass = bidi[index];
                  if (bidiClass != BidiClass.BN
                      && bidiClass != BidiClass.LRE
                      && bidiClass != BidiClass.LRO
                      && bidiClass != BidiClass.PDF
                      && bidiClass != BidiClass.RLE
                      && bidiClass != BidiClass.RLO)
                  {
                    break;
                  }
                }
              }

              // skip trailing whitespace and embedding controls
              for (; index < limit; limit--)
              {
                // Since && binds tighter than ||, the trailing trim stops at a last code point
                // that does not start a grapheme, or that is neither whitespace nor a bidi
                // control, provided its bidi class is not one of the six listed. Example: for "ab
                // " the space is trimmed and 'b' (class L) stops the loop.
                int last = limit - 1;
                CodePointFlags cpFlags = flags[last];
                if ((cpFlags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart)
                    == 0
                    || (cpFlags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) == 0
                    && !GrapeCity.Documents.Buffers.CharacterProperties.IsBidiControl(codePointArray[last]))
                {
                  BidiClass bidiClass = bidi[last];
                  if (bidiClass != BidiClass.BN
                      && bidiClass != BidiClass.LRE
                      && bidiClass != BidiClass.LRO
                      && bidiClass != BidiClass.PDF
                      && bidiClass != BidiClass.RLE
                      && bidiClass != BidiClass.RLO)
                  {
                    break;
                  }
                }
              }

              int lastIndex = limit - 1;
              if (index < lastIndex)
              {
                flags[index] = flags[index] & ~GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace
                               | GrapeCity.Documents.Text.CodePointFlags.Sideways;

                index++;

                for (; index < limit; index++)
                {
                  CodePointFlags newFlags = flags[index];
                  if (index < lastIndex)
                    newFlags = newFlags & ~GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace;

                  newFlags &= ~GrapeCity.Documents.Text.CodePointFlags.GraphemeStart;
                  newFlags |= GrapeCity.Documents.Text.CodePointFlags.Sideways;
                  flags[index] = newFlags;
                }

              }
            }
          }
          else
          {
            // Formattable inlines that are not text runs give every code point they cover the run
            // format, with no font check.
            for (; index < limit; index++)
            {
              scriptRunTag[index] = curScriptTag;
            }
          }
        }
      }
      System.Collections.Generic.List<FontTables> loadedTables
        = new System.Collections.Generic.List<FontTables>(30);
      // Each collected format gets its metrics once. Tables objects shared by several formats are
      // matched by reference and loaded once. The full set adds BASE, GDEF, GPOS, GSUB and JSTF to
      // hmtx, kern and glyf, while LoadMinimalTables keeps only hmtx, kern and glyf; vmtx is added
      // in both cases when autoKern is true.
      for (int i = 0; i < scriptTags.Count; ++i)
      {
        curScriptTag = scriptTags[i];
        this.ComputeFormatMetrics(curScriptTag);

        // Every entry in scriptTags was added by FindOrCreateFormat, which always sets its y from
        // format.y or from a cmap-only CreateFontTables call.
        FontTables fontTables = curScriptTag.y;
        int loadedCount = loadedTables.Count;
        bool loaded = false;
        for (int n = 0; n < loadedCount; ++n)
        {
          if (ReferenceEquals(loadedTables[n], fontTables))
          {
            loaded = true;
            break;
          }
        }
        if (!loaded)
        {
          if (!this.LoadMinimalTables)
          {
            if (!autoKern)
            {
              fontTables.LoadTables(new TableTag[]
              {
                TableTag.hmtx, TableTag.kern, TableTag.BASE, TableTag.GDEF, TableTag.glyf, TableTag.GPOS, TableTag.GSUB, TableTag.JSTF
              });
            }
            else
            {
              fontTables.LoadTables(new TableTag[]
              {
                  TableTag.hmtx, TableTag.vmtx, TableTag.kern, TableTag.BASE, TableTag.GDEF
                , TableTag.glyf
                , TableTag.GPOS, TableTag.GSUB, TableTag.JSTF
              });
            }
          }
          else
          {
            if (!autoKern)
            {
              fontTables.LoadTables(new TableTag[]
              {
                TableTag.hmtx, TableTag.kern, TableTag.glyf
              });
            }
            else
            {
              fontTables.LoadTables(new TableTag[]
              {
                  TableTag.hmtx, TableTag.vmtx, TableTag.kern
                , TableTag.glyf
              });
            }
          }

          loadedTables.Add(fontTables);
        }
      }
    }

    /// <summary>
    /// Returns an entry of formats that matches the request, or appends a copy bound to the
    /// resolved font. FontValidator.t is called for a non-positive size and FontValidator.aw when
    /// no font resolves, both before the search. The search runs from the newest entry backwards,
    /// so the most recently added match wins, and matching is decided by existing.a with the
    /// resolved font and the vertical flag.
    /// </summary>
    private TextFormat FindOrCreateFormat(System.Collections.Generic.List<TextFormat> formats, TextFormat format, bool vertical, bool computeOffset)
    {
      if (format.FontSize <= 0)
        GrapeCity.Documents.Buffers.FontValidator.t();

      Font font = format.Font ?? this.ResolveFont(format);
      if (font == null)
        GrapeCity.Documents.Buffers.FontValidator.aw();

      // format.y is set to null on the caller's own object before the search.
      format.y = null;

      int index = formats.Count - 1;
      while (index >= 0)
      {
        TextFormat existing = formats[index];
        if (existing.a(format, font, vertical))
          return existing;
        index--;
      }

      // The copy gets a tables object holding only cmap unless format.y is set.
      // FontValidator.z("cmap") is called when that object has no CharacterMap, and the rest of
      // the tables are loaded by ResolveFontsAndFormats.
      var created = new GrapeCity.Documents.Text.TextFormat(format);
      created.Font = font;
      created.y = format.y ?? font.CreateFontTables(new TableTag[] { TableTag.cmap });

      if (created.y.CharacterMap == null)
        GrapeCity.Documents.Buffers.FontValidator.z("cmap");

      formats.Add(created);

      if (computeOffset)
      {
        // Per-font-unit scale: FontSize * LayoutScale / UnitsPerEm, multiplied by Dpi/72 when the
        // size is not in graphic units. Example: size 12, LayoutScale 1, 2048 units per em and 96
        // dpi give 12/2048*96/72, about 0.0104 per unit.
        float fontSize = created.FontSize
                         * this.LayoutScale
                         / font.UnitsPerEm;

        if(!created.FontSizeInGraphicUnits)
        {
          fontSize *= this.Dpi / 72f;
        }

        // The case is picked by masking z with ScriptPosition.r. For p, ae gets the scaled
        // SubscriptYOffset negated; for q, ae gets the scaled SuperscriptYOffset. When the masked
        // value equals r, those bits are cleared from z and ae is left untouched.
        switch (created.z & GrapeCity.Documents.Buffers.ScriptPosition.r)
        {
        case GrapeCity.Documents.Buffers.ScriptPosition.p:
          created.ae = (0f - fontSize) * font.SubscriptYOffset;
          break;
        case GrapeCity.Documents.Buffers.ScriptPosition.q:
          created.ae = fontSize * font.SuperscriptYOffset;
          break;
        case GrapeCity.Documents.Buffers.ScriptPosition.r:
          created.z &= ~GrapeCity.Documents.Buffers.ScriptPosition.r;
          break;
        }
      }

      return created;
    }

    /// <summary>
    /// Lookup order for an empty name: DefaultFormat.Font, then DefaultFormat.FontName, then the
    /// default font of Fonts, or of SystemFonts when Fonts is null. For a named family: Fonts, then
    /// SystemFonts unless DisableSystemFonts, then the default of Fonts. When Fonts is null,
    /// SystemFonts is searched whatever DisableSystemFonts says, with its default as the last
    /// resort.
    /// </summary>
    private Font ResolveFont(TextFormat format)
    {
      string fontName = format.FontName;
      FontCollection fontCollection = this.Fonts;

      if (string.IsNullOrEmpty(fontName))
      {
        var fontTag = this.DefaultFormat;
        if (fontTag.Font != null)
          return fontTag.Font;
        fontName = fontTag.FontName;
        if (string.IsNullOrEmpty(fontName))
        {
          if (fontCollection == null)
            return GrapeCity.Documents.Text.FontCollection.SystemFonts.DefaultFont;
          return fontCollection.DefaultFont;
        }
      }

      Font result;
      if (fontCollection != null)
      {

        result = fontCollection.FindFamilyName(fontName, format.FontBold, format.FontItalic);
        if (result == null)
        {
          if (!this.DisableSystemFonts)
          {
            result = GrapeCity.Documents.Text.FontCollection.SystemFonts.FindFamilyName(fontName,
              format.FontBold, format.FontItalic);
          }

          if (result == null)
            result = fontCollection.DefaultFont;
        }
      }
      else
      {
        result = GrapeCity.Documents.Text.FontCollection.SystemFonts.FindFamilyName(fontName, format.FontBold,
          format.FontItalic);
        if (result == null)
          result = GrapeCity.Documents.Text.FontCollection.SystemFonts.DefaultFont;
      }

      return result;
    }

    /// <summary>
    /// Stores in x the per-font-unit scale before any sub/superscript change, and keeps the
    /// unscaled size in ab. For p or q, FontSize and the scale shrink by SubscriptYSize or
    /// SuperscriptYSize over UnitsPerEm, and the result goes to w. Example: 1331 over 2048 units
    /// turns size 12 into about 7.8. FontSize is changed in place, so a second call on the same
    /// format would shrink it again.
    /// </summary>
    private void ComputeFormatMetrics(TextFormat format)
    {
      var runTag = format;
      Font font = runTag.Font;

      float num = runTag.FontSize
                  * this.LayoutScale
                  / font.UnitsPerEm;

      if (!runTag.FontSizeInGraphicUnits)
      {
        num *= this.Dpi / 72f;
      }

      runTag.x = num;
      runTag.ab = runTag.FontSize;

      switch (runTag.z & GrapeCity.Documents.Buffers.ScriptPosition.r)
      {
      case GrapeCity.Documents.Buffers.ScriptPosition.p:
        float subscriptScale = (float) font.SubscriptYSize / (float) font.UnitsPerEm;
        runTag.FontSize *= subscriptScale;
        num *= subscriptScale;
        break;
      case GrapeCity.Documents.Buffers.ScriptPosition.q:
        float superscriptScale = (float) font.SuperscriptYSize / (float) font.UnitsPerEm;
        runTag.FontSize *= superscriptScale;
        num *= superscriptScale;
        break;
      }

      runTag.w = num;
    }

    /// <summary>
    /// Builds one GlyphInfo per code point and chains them through PrevGlyph/NextGlyph, marking
    /// where a run, a GSUB run or a GPOS run starts. After the first position, a soft hyphen or an
    /// accepted variation selector reuses the previous GlyphInfo instead. Index 0 is read
    /// unconditionally, so at least one code point is required. ChangeCount ends as the number of
    /// GlyphInfo objects created.
    /// </summary>
    private void BuildGlyphs()
    {
      var scriptRunTag = this.CodePointFormats;
      var codePointArray = this.CodePoints;
      var scriptTags = this.ScriptTags;
      var bidiLvlArray = this.BidiLevels;
      var flags = this.CodePointFlagValues;

      int codePoint = codePointArray[0];
      var firstFlags = flags[0];
      // At index 0 a soft hyphen also counts as unshaped; at later positions it is folded into the
      // preceding glyph instead.
      bool noShaping = (firstFlags & (
                      GrapeCity.Documents.Text.CodePointFlags.Tabulation
                      | GrapeCity.Documents.Text.CodePointFlags.InlineObject
                      | GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace)) != 0
            || codePoint == 0xAD /* SOFT HYPHEN */;
      // excelJustify holds only for the Excel or EastAsianExcel extension strategy combined with
      // Justified or Distributed alignment; it decides whether whitespace can be marked
      // JDWhitespace.
      bool excelJustify = (this.extensionStrategy == GrapeCity.Documents.Text.TextExtensionStrategy.Excel
                    || this.extensionStrategy == GrapeCity.Documents.Text.TextExtensionStrategy.EastAsianExcel)
                   && (this.Alignment == GrapeCity.Documents.Text.TextAlignment.Justified
                       || this.Alignment == GrapeCity.Documents.Text.TextAlignment.Distributed);

      var runTag = scriptRunTag[0];
      var scriptTag = scriptTags[0];

      GrapeCity.Documents.Buffers.ShapingUtilities.ShapingContext shapingContext = null;

      if (!noShaping)
      {
        shapingContext = this.@as(runTag, scriptTag);
      }

      // The first glyph starts every kind of run and carries the shaping context, which stays null
      // when the first code point is unshaped.
      var localGlyphInfo = new GlyphInfo
      {
        CodePointIndex = 0
        ,
        BidiLevel = bidiLvlArray[0]
        ,
        Flags = (GlyphFlags.ClusterStart
                 | GlyphFlags.RunStart | GlyphFlags.GsubRunStart | GlyphFlags.GposRunStart
                 | GlyphFlags.BreakGposContext)
        ,
        v = shapingContext
      };

      // A leading tab, hidden whitespace or soft hyphen gets the font's space glyph with
      // NoAdvance; a tab is also marked IsTab.
      if ((firstFlags & (GrapeCity.Documents.Text.CodePointFlags.Tabulation
                    | GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace)
            ) != 0
          || codePoint == 0xAD /* SOFT HYPHEN */
         )
      {
        localGlyphInfo.GlyphIndex = runTag.y.MapChar(0x20 /* SPACE */);
        localGlyphInfo.Flags |= GlyphFlags.NoAdvance;
        if ((firstFlags & GrapeCity.Documents.Text.CodePointFlags.Tabulation) != 0)
          localGlyphInfo.Flags |= GlyphFlags.IsTab;
      }

      bool jdWhitespace = false;
      if (excelJustify
          && (firstFlags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0
          && runTag.aa)
      {
        localGlyphInfo.Flags |= GlyphFlags.JDWhitespace;
        jdWhitespace = true;
      }

      byte bidiLevel = localGlyphInfo.BidiLevel;
      // opens is null when the tables have no GlyphDefinitions. associationLeft and joinsRight
      // carry joining state from one MapCodePointToGlyph call to the next.
      var opens = runTag.y.GlyphDefinitions?.h;
      GlyphInfo associationLeft = null;
      bool joinsRight = false;
      if (!noShaping)
      {
        MapCodePointToGlyph(opens, localGlyphInfo, runTag.y, codePoint, ref associationLeft, ref joinsRight);
      }

      // mustBreak means MustBreak set without CanBreak. Because it is recomputed only after the
      // boundary checks in the loop, the value from one code point forces a full break at the next
      // grapheme start.
      bool mustBreak = (firstFlags & (GrapeCity.Documents.Text.CodePointFlags.CanBreak
                            | GrapeCity.Documents.Text.CodePointFlags.MustBreak))
                   == GrapeCity.Documents.Text.CodePointFlags.MustBreak;
      // sideways and wide hold the previous code point's state; a change in either starts new runs
      // below.
      bool sideways = (firstFlags & (GrapeCity.Documents.Text.CodePointFlags.Sideways
                            | GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed))
                   == GrapeCity.Documents.Text.CodePointFlags.Sideways;
      bool wide = (firstFlags & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth)
                   == GrapeCity.Documents.Text.CodePointFlags.Wide;
      // Only the z bits in positionMask break the GPOS context; which bits those are depends on
      // IsVertical2.
      GrapeCity.Documents.Buffers.ScriptPosition positionMask = this.IsVertical2 ?
        GrapeCity.Documents.Buffers.ScriptPosition.aj | GrapeCity.Documents.Buffers.ScriptPosition.ad |
          GrapeCity.Documents.Buffers.ScriptPosition.ab : GrapeCity.Documents.Buffers.ScriptPosition.a | GrapeCity.Documents.Buffers.ScriptPosition.ad |
          GrapeCity.Documents.Buffers.ScriptPosition.ab;

      this.Glyphs[0] = localGlyphInfo;
      this.ChangeCount = 1;
      for (int codePointIndex = 1; codePointIndex < this.TotalCodePoints; codePointIndex++)
      {
        codePoint = codePointArray[codePointIndex];

        // A soft hyphen adds to the previous glyph's ExtraCodePointCount and shares its GlyphInfo,
        // bidi level and script tag. It creates no glyph, does not advance ChangeCount, and leaves
        // its scriptRunTag entry as ResolveFontsAndFormats set it.
        if (codePoint == 0xAD /* SOFT HYPHEN */)
        {
          localGlyphInfo.ExtraCodePointCount += 1;

          this.Glyphs[codePointIndex] = localGlyphInfo;
          bidiLvlArray[codePointIndex] = bidiLevel;

          scriptTags[codePointIndex] = scriptTag;
          continue;
        }

        if (GrapeCity.Documents.Buffers.CharacterProperties.IsVariationSelector(codePoint))
        {
          // variation selector
          if (localGlyphInfo.ExtraCodePointCount == 0) // previous glyph started at this index?
          {
            var variationTable = runTag.y.CharacterMap.l;
            if (variationTable != null)
            {
              int prevCp = codePointArray[codePointIndex - 1];

              var coverage = variationTable.a(codePoint);
              if (coverage != null)
              {
                localGlyphInfo.ExtraCodePointCount = 1;
                if (!coverage.a(prevCp))
                {
                  ushort variantGlyph = coverage.b(prevCp);
                  if (variantGlyph != 0)
                  {
                    localGlyphInfo.GlyphIndex = variantGlyph;
                  }
                }

                this.Glyphs[codePointIndex] = localGlyphInfo;
                scriptRunTag[codePointIndex] = runTag;

                bidiLvlArray[codePointIndex] = bidiLevel;
                scriptTags[codePointIndex] = scriptTag;

                continue;
              }
            }
          }

          // A selector that is not absorbed becomes hidden whitespace with codePoint 0xFFFF, so it
          // is treated as unshaped and gets a zero-advance space glyph below.
          flags[codePointIndex] |= GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace;
          codePoint = 0xFFFF;
        }

        CodePointFlags curFlags = flags[codePointIndex];

        bool prevNoShaping = noShaping;
        noShaping = (curFlags & (
                  GrapeCity.Documents.Text.CodePointFlags.Tabulation
                  | GrapeCity.Documents.Text.CodePointFlags.InlineObject
                  | GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace)) != 0;

        bool newGposRun = false;
        bool newGsubRun = false;
        bool breakGposContext = false;
        bool newRun = false;

        // A switch into or out of a tab, inline object or hidden whitespace breaks every kind of
        // run and re-reads the format from scriptRunTag. The shaping context, opens and scriptTag
        // are refreshed only for a shaped code point.
        if (prevNoShaping || noShaping)
        {
          // control chars
          newGposRun = true;
          newGsubRun = true;
          breakGposContext = true;
          newRun = true;
          runTag = scriptRunTag[codePointIndex];

          shapingContext = null;
          if (!noShaping)
          {
            opens = runTag.y.GlyphDefinitions?.h;
            scriptTag = scriptTags[codePointIndex];
            shapingContext = this.@as(runTag, scriptTag);

          }
        }
        else
        {
          // Inside a grapheme, the previous format, bidi level and script tag are copied onto the
          // code point, so a cluster is never split across formats or bidi levels.
          if ((curFlags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) == 0)
          {
            scriptRunTag[codePointIndex] = runTag;
            bidiLvlArray[codePointIndex] = bidiLevel;
            scriptTags[codePointIndex] = scriptTag;
          }
          else
          {
            var runTag2 = scriptRunTag[codePointIndex];
            var scriptTag2 = scriptTags[codePointIndex];
            bool sameFormat = ReferenceEquals(runTag, runTag2);
            if (!sameFormat || scriptTag != scriptTag2)
            {
              GrapeCity.Documents.Buffers.ShapingUtilities.ShapingContext newShapingContext = shapingContext;
              // A new shaping context is made only when the script tag, font or language differs;
              // otherwise the current one carries over.
              if (scriptTag != scriptTag2 || !ReferenceEquals(runTag.Font, runTag2.Font) ||
                  runTag.Language != runTag2.Language)
              {
                newShapingContext = this.@as(runTag2, scriptTag2);
              }

              if (!sameFormat)
              {
                // Differences that change glyph positions (font, the masked z bits, size, size
                // unit, transverse offset, ae, width factor) break the GPOS context.
                if (!ReferenceEquals(runTag.Font, runTag2.Font)
                    || ((runTag.z ^ runTag2.z) & positionMask) != 0
                    || runTag.FontSize != runTag2.FontSize
                    || runTag.FontSizeInGraphicUnits != runTag2.FontSizeInGraphicUnits
                    || runTag.TransverseOffset != runTag2.TransverseOffset
                    || runTag.ae != runTag2.ae
                    || runTag.CharWidthFactor != runTag2.CharWidthFactor)
                {
                  breakGposContext = true;
                }
                else
                {
                  // Differences that affect only drawing or attached data start a new GSUB run and
                  // run but keep GPOS context. A fill brush difference is ignored when the format
                  // is hollow.
                  if (((runTag.z ^ runTag2.z) & (GrapeCity.Documents.Buffers.ScriptPosition.at
                                           | GrapeCity.Documents.Buffers.ScriptPosition.ab
                                           | GrapeCity.Documents.Buffers.ScriptPosition.aa
                                           | GrapeCity.Documents.Buffers.ScriptPosition.ac)) != 0
                      || runTag.ForeColor != runTag2.ForeColor
                      || (!GrapeCity.Documents.Drawing.Brush.a(runTag.FillBrush, runTag2.FillBrush)
                        && !runTag.Hollow)
                      || !GrapeCity.Documents.Drawing.Pen.a(runTag.StrokePen, runTag2.StrokePen)
                      || runTag.BackColor != runTag2.BackColor
                      || !ReferenceEquals(runTag.Palette, runTag2.Palette)
                      || !runTag.b(runTag2.GcTag)
                      || !runTag.d(runTag2.LineGap)
                      || !runTag.c(runTag2.Tag))
                  {
                    newGsubRun = true;
                    newRun = true;
                  }
                }
              }

              // A broken GPOS context starts every kind of run. Otherwise a new context object
              // only starts a GSUB run, and differing font features start both GSUB and GPOS runs.
              if (breakGposContext)
              {
                shapingContext = newShapingContext;
                newGsubRun = true;
                newGposRun = true;
                newRun = true;
              }
              else
              {
                if (!ReferenceEquals(shapingContext, newShapingContext))
                {
                  shapingContext = newShapingContext;
                  newGsubRun = true;
                }

                if (!FontFeature.a(runTag.FontFeatures, runTag2.FontFeatures))
                {
                  newGsubRun = true;
                  newGposRun = true;
                }
              }

              runTag = runTag2;
              opens = runTag2.y.GlyphDefinitions?.h;
              scriptTag = scriptTag2;
            }

            // mustBreak still holds the previous code point's value here, so a mandatory break
            // before this grapheme starts every kind of run.
            if (mustBreak)
            {
              newGsubRun = true;
              newGposRun = true;
              breakGposContext = true;
              newRun = true;
            }
          }
        }

        var glyphInfo = new GlyphInfo
        {
          CodePointIndex = codePointIndex
          ,
          BidiLevel = bidiLvlArray[codePointIndex]
          ,
          Flags = GlyphFlags.ClusterStart
        };

        // Tabs and hidden whitespace map to the space glyph with NoAdvance, and tabs are also
        // marked IsTab.
        if ((curFlags & (
                      GrapeCity.Documents.Text.CodePointFlags.Tabulation
                      | GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace)
            ) != 0
           )
        {
          glyphInfo.GlyphIndex = runTag.y.MapChar(0x20 /* SPACE */);
          glyphInfo.Flags |= GlyphFlags.NoAdvance;
          if ((curFlags & GrapeCity.Documents.Text.CodePointFlags.Tabulation) != 0)
            glyphInfo.Flags |= GlyphFlags.IsTab;
        }

        bool isJdWhitespace = false;
        if (excelJustify
            && (curFlags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0
            && runTag.aa)
        {
          glyphInfo.Flags |= GlyphFlags.JDWhitespace;
          isJdWhitespace = true;
        }

        mustBreak = (curFlags & (GrapeCity.Documents.Text.CodePointFlags.CanBreak
                           | GrapeCity.Documents.Text.CodePointFlags.MustBreak))
                == GrapeCity.Documents.Text.CodePointFlags.MustBreak;

        // ZWJ is left out of the sideways, width, bidi level and justification comparisons, so it
        // never splits a run by itself.
        if (codePoint != 0x200D /* ZWJ */)
        {
          bool isSideways = (curFlags & (GrapeCity.Documents.Text.CodePointFlags.Sideways
                                  | GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed))
                        == GrapeCity.Documents.Text.CodePointFlags.Sideways;
          if (sideways != isSideways)
          {
            sideways = isSideways;
            newGsubRun = true;
          }

          bool isWide = (curFlags & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth)
                        == GrapeCity.Documents.Text.CodePointFlags.Wide;
          // A change in width, bidi level or JDWhitespace starts every kind of run and breaks the
          // GPOS context.
          if (isWide != wide
              || bidiLevel != glyphInfo.BidiLevel
              || isJdWhitespace != jdWhitespace
            )
          {
            wide = isWide;
            bidiLevel = glyphInfo.BidiLevel;
            jdWhitespace = isJdWhitespace;
            newGsubRun = true;
            newGposRun = true;
            breakGposContext = true;
            newRun = true;
          }
        }

        if (!noShaping)
        {
          // When MapCodePointToGlyph returns true and the glyph is in the same GSUB run, x points
          // to the previous glyph, or to that glyph's own x when the previous glyph has MarkClass
          // set.
          if (MapCodePointToGlyph(opens, glyphInfo, runTag.y, codePoint, ref associationLeft, ref joinsRight)
              && !newGsubRun)
          {
            glyphInfo.x = localGlyphInfo.MarkClass
              ? localGlyphInfo.x
              : localGlyphInfo;
          }
        }

        if (newGsubRun)
        {
          glyphInfo.Flags |= GlyphFlags.GsubRunStart;
          // Only GSUB run starts carry a shaping context in v.
          glyphInfo.v = shapingContext;
        }

        if (newGposRun)
          glyphInfo.Flags |= GlyphFlags.GposRunStart;

        if (breakGposContext)
          glyphInfo.Flags |= GlyphFlags.BreakGposContext;

        if (newRun)
          glyphInfo.Flags |= GlyphFlags.RunStart;

        // The previous glyph is linked forward and this glyph becomes the tail, so the chain
        // follows code point order.
        this.Glyphs[codePointIndex] = glyphInfo;

        localGlyphInfo.NextGlyph = glyphInfo;
        glyphInfo.PrevGlyph = localGlyphInfo;
        localGlyphInfo = glyphInfo;

        this.ChangeCount++;
      }
    }

    /// <summary>
    /// Applies bidi-dependent kerning and joining flags, sets the glyph index and passes the
    /// joining state on through joinTarget and joinsRight. Bidi controls, and an unmapped ZWSP or
    /// ZWJ, get the space glyph with NoAdvance. The return value comes from cu for the glyph and
    /// subtables.
    /// </summary>
    private static bool MapCodePointToGlyph(GrapeCity.Documents.Buffers.CmapSubtable[] subtables, GrapeCity.Documents.Text.GlyphInfo glyph
      , GrapeCity.Documents.Text.FontTables fontTables, int codePoint, ref GrapeCity.Documents.Text.GlyphInfo joinTarget
      , ref bool joinsRight)
    {
      GlyphInfo nextJoinTarget = null;
      bool nextJoinsRight = false;
      // An odd bidi level is right-to-left. Mirrored brackets are swapped first, so the mirrored
      // code point is what gets classified and mapped.
      if ((glyph.BidiLevel & 1) != 0)
      {
        int mirrored = GrapeCity.Documents.Buffers.CharacterProperties.GetMirroredBracket(codePoint);
        if (mirrored != 0)
          codePoint = mirrored;
        // In right-to-left text, left-to-right and number characters are marked NoKerning and take
        // no part in joining, so the joining state resets after them.
        switch (GrapeCity.Documents.Buffers.CharacterProperties.GetBidiClass(codePoint))
        {
        // Left-to-right strong and number characters inside right-to-left levels, and
        // right-to-left strong characters in left-to-right levels, get NoKerning.
        case BidiClass.AN:
        case BidiClass.EN:
        case BidiClass.L:
          glyph.Flags |= GlyphFlags.NoKerning;
          break;
        default:
          // Example, dual, dual, right-joining: the first D sets no flags and becomes the target.
          // The second D sets XL on the first and gets XR itself. R sets XL on the second and gets
          // XR, then clears the target. U and any other type also reset the state.
          switch (GrapeCity.Documents.Buffers.CharacterProperties.GetJoiningType(codePoint))
          {
          case JoiningType.U:
            break;
          case JoiningType.C:
            if (joinTarget != null)
              joinTarget.Flags |= GlyphFlags.XL;
            nextJoinsRight = true;
            break;
          case JoiningType.D:
            if (joinTarget != null)
              joinTarget.Flags |= GlyphFlags.XL;
            if (joinsRight)
              glyph.Flags |= GlyphFlags.XR;
            nextJoinTarget = glyph;
            nextJoinsRight = true;
            break;
          case JoiningType.L:
            nextJoinTarget = glyph;
            nextJoinsRight = true;
            break;
          case JoiningType.R:
            if (joinTarget != null)
              joinTarget.Flags |= GlyphFlags.XL;
            if (!joinsRight)
              break;
            glyph.Flags |= GlyphFlags.XR;
            break;
          // A transparent code point passes the incoming target and joinsRight through unchanged,
          // so marks do not break joining between letters.
          case JoiningType.T:
            nextJoinTarget = joinTarget;
            nextJoinsRight = joinsRight;
            break;
          }
          break;
        }
      }
      else
      {
        // In left-to-right text, strong right-to-left letters are marked NoKerning, and the
        // joining state always resets.
        switch (GrapeCity.Documents.Buffers.CharacterProperties.GetBidiClass(codePoint))
        {
        case BidiClass.R:
        case BidiClass.AL:
          glyph.Flags |= GlyphFlags.NoKerning;
          break;
        }
      }
      joinTarget = nextJoinTarget;
      joinsRight = nextJoinsRight;
      ushort glyphIndex;
      // A zero glyph index for ZWSP (8203) or ZWJ (8205) is replaced with the space glyph with
      // NoAdvance; other unmapped code points keep index 0.
      if (!GrapeCity.Documents.Buffers.CharacterProperties.IsBidiControl(codePoint))
      {
        glyphIndex = fontTables.MapChar(codePoint);
        if (glyphIndex == (ushort) 0 && (codePoint == 8203 || codePoint == 8205))
        {
          glyph.Flags |= GlyphFlags.NoAdvance;
          glyphIndex = fontTables.MapChar(32);
        }
      }
      else
      {
        glyph.Flags |= GlyphFlags.NoAdvance;
        glyphIndex = fontTables.MapChar(32);
      }
      glyph.GlyphIndex = glyphIndex;
      return cu(subtables, glyph);
    }
  }

}
