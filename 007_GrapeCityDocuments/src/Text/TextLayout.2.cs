/*
 * Prepares per-code-point layout data in place: line-break opportunities, script codes and tags,
 * and bidirectional embedding levels. Every method works on parallel arrays indexed by code point
 * (CodePoints, CodePointFlagValues, dev, CodePointFormats, LineBreakClasses, BidiClasses,
 * BidiLevels and the script arrays) over the first TotalCodePoints entries. SetLineBreakFlags
 * records a break after position i-1 by OR-ing CanBreak or MustBreak into that position's flags.
 * ResolveAmbiguousScriptCodes and IsInvisibleBreakCandidate later read those break flags, so they
 * give meaningful answers only after the break pass. ResolveBidiLevels splits the text into
 * paragraphs and assigns levels, then compacts the arrays by dropping explicit formatting and
 * ignorable code points, which shrinks TotalCodePoints and shifts Inline indices.
 */
using GrapeCity.Documents.Buffers;
using System.Collections.Generic;
namespace GrapeCity.Documents.Text
{
    public partial class TextLayout
    {
        /// <summary>
        /// Bit mask over the width-related flags. The first-position case of SetLineBreakFlags and
        /// FindBaseLineBreakingClass clear these bits before OR-ing in Narrow, so any previously
        /// recorded width is replaced rather than combined with Narrow.
        /// </summary>
        private const GrapeCity.Documents.Text.CodePointFlags WidthFlagsMask = (GrapeCity.Documents.Text.CodePointFlags)0x3C000;

        /// <summary>
        /// Walks each adjacent pair of code points (i-1, i) and decides whether a line may, must or
        /// may not break between them. It uses the resolved classes on both sides, a one-step
        /// look-back (beforePrevious), a look-ahead (next) and several running flags that persist
        /// across spaces. The decision is stored on position i-1, and a `continue` leaves that
        /// position without any break flag. Index 0 is read unconditionally, so TotalCodePoints
        /// must be at least 1.
        /// </summary>
        private void SetLineBreakFlags()
        {
            CodePointFlags[] flags = CodePointFlagValues;
            LineBreakingClass[] classes = LineBreakClasses;
            int[] codePoints = CodePoints;
            GeneralCategory[] categories = dev;
            int count = TotalCodePoints;
            // A combining mark or joiner at the very start has no base to attach to, so it is
            // treated as a letter: its class becomes AL, its category Lu and its width Narrow.
            // FindBaseLineBreakingClass does the same for an orphan mark later in the text.
            LineBreakingClass afterRaw = classes[0];
            LineBreakingClass after = afterRaw;
            if (afterRaw == LineBreakingClass.CM || afterRaw == LineBreakingClass.ZWJ)
            {
                after = LineBreakingClass.AL;
                categories[0] = GeneralCategory.Lu;
                flags[0] &= ~WidthFlagsMask;
                flags[0] |= GrapeCity.Documents.Text.CodePointFlags.Narrow;
            }
            // The text start behaves as if a mandatory break preceded it, so the first pair (i =
            // 1) sees BK as beforePrevious.
            LineBreakingClass before = LineBreakingClass.BK;
            // Counts the consecutive RI classes that end at 'before'. Its parity decides whether a
            // pair of regional indicators is still open.
            int regionalIndicators = 0;
            int last = count - 1;
            // An inline object on either side of a pair can force or forbid a break. The object at
            // the current 'after' position is carried into the next iteration as beforeObject.
            InlineObject afterObject = null;
            if ((flags[0] & GrapeCity.Documents.Text.CodePointFlags.InlineObject) != 0)
            {
                afterObject = GetInlineObjectAt(0);
            }
            bool beforeEastAsian = false;
            bool afterEastAsian = (flags[0] & GrapeCity.Documents.Text.CodePointFlags.EastAsian) != 0;
            // Dotted-circle tracking compares the raw code point with 9676 instead of testing a
            // class. It keeps three positions (previous, before, after) for the AP/AK/AS/VF/VI
            // rules further down.
            bool beforeDottedCircle = false;
            bool afterDottedCircle = codePoints[0] == 9676;
            // Each of these flags remembers a class seen at 'before' and stays set across any run
            // of SP, because several rules apply to, say, OP followed by spaces. Any class other
            // than SP clears the flag again.
            bool afterZeroWidthSpace = false;
            bool afterOpening = false;
            bool afterInitialQuote = false;
            bool afterClosing = false;
            bool afterB2 = false;
            // True while the scan is inside a numeric run: the run starts at NU and continues
            // through SY and IS.
            bool inNumber = false;
            for (int i = 1; i < count; i++)
            {
                // Shifts the window one step: the old 'after' becomes 'before', and the old
                // resolved 'before' becomes beforePrevious. beforeRaw keeps the unresolved class
                // so a raw ZWJ can still be recognised.
                LineBreakingClass beforePrevious = before;
                LineBreakingClass beforeRaw = afterRaw;
                before = after;
                afterRaw = classes[i];
                after = afterRaw;
                // A combining mark or joiner takes the class of the base it attaches to. Because
                // this resolved value is later shifted into 'before', a base with its marks acts
                // as one class. For example, AL CM CM is handled as AL AL AL, so no break falls
                // inside the cluster.
                if (afterRaw == LineBreakingClass.CM || afterRaw == LineBreakingClass.ZWJ)
                {
                    after = FindBaseLineBreakingClass(classes, i);
                }
                bool previousEastAsian = beforeEastAsian;
                beforeEastAsian = afterEastAsian;
                afterEastAsian = (flags[i] & GrapeCity.Documents.Text.CodePointFlags.EastAsian) != 0;
                bool previousDottedCircle = beforeDottedCircle;
                beforeDottedCircle = afterDottedCircle;
                afterDottedCircle = (codePoints[i] == 9676);
                // The look-ahead uses the raw class of i+1. Past the last code point it is BK.
                LineBreakingClass next = (i == last) ? LineBreakingClass.BK : classes[i + 1];
                InlineObject beforeObject = afterObject;
                afterObject = null;
                if ((flags[i] & GrapeCity.Documents.Text.CodePointFlags.InlineObject) != 0)
                {
                    afterObject = GetInlineObjectAt(i);
                }
                // Example with RI RI RI: at i=1 'before' is the first RI and the count is 1 (odd),
                // so there is no break. At i=2 the count is 2 (even), so a break is allowed
                // between the second and third RI.
                if (before == LineBreakingClass.RI)
                {
                    regionalIndicators++;
                }
                else
                {
                    regionalIndicators = 0;
                }
                if (before == LineBreakingClass.ZW)
                {
                    afterZeroWidthSpace = true;
                }
                else if (before != LineBreakingClass.SP)
                {
                    afterZeroWidthSpace = false;
                }
                if (before == LineBreakingClass.OP)
                {
                    afterOpening = true;
                }
                else if (before != LineBreakingClass.SP)
                {
                    afterOpening = false;
                }
                // An initial quote (category Pi) counts as opening only when beforePrevious is
                // class value 0, CR, LF, NL, OP, QU, GL, SP or ZW.
                if (before == LineBreakingClass.QU && categories[i - 1] == GeneralCategory.Pi && (beforePrevious == 0 || beforePrevious == LineBreakingClass.CR || beforePrevious == LineBreakingClass.LF || beforePrevious == LineBreakingClass.NL || beforePrevious == LineBreakingClass.OP || beforePrevious == LineBreakingClass.QU || beforePrevious == LineBreakingClass.GL || beforePrevious == LineBreakingClass.SP || beforePrevious == LineBreakingClass.ZW))
                {
                    afterInitialQuote = true;
                }
                else if (before != LineBreakingClass.SP)
                {
                    afterInitialQuote = false;
                }
                if (before == LineBreakingClass.CL || before == LineBreakingClass.CP)
                {
                    afterClosing = true;
                }
                else if (before != LineBreakingClass.SP)
                {
                    afterClosing = false;
                }
                if (before == LineBreakingClass.B2)
                {
                    afterB2 = true;
                }
                else if (before != LineBreakingClass.SP)
                {
                    afterB2 = false;
                }
                // numberClosed is true only on the pair right after a numeric run ends in CL or
                // CP. A following PO or PR then stays attached; for NU CP PO, the pair CP|PO sees
                // numberClosed set.
                bool numberClosed = false;
                if (before == LineBreakingClass.NU)
                {
                    inNumber = true;
                }
                else if (inNumber && before != LineBreakingClass.SY && before != LineBreakingClass.IS)
                {
                    inNumber = false;
                    if (before == LineBreakingClass.CL || before == LineBreakingClass.CP)
                    {
                        numberClosed = true;
                    }
                }
                // The default outcome is an allowed break. Any rule below that reaches `continue`
                // leaves flags[i-1] without a break flag instead.
                CodePointFlags breakFlag = GrapeCity.Documents.Text.CodePointFlags.CanBreak;
                // CR LF is kept together. A CR followed by anything else forces a break after the
                // CR.
                if (before == LineBreakingClass.CR)
                {
                    if (after == LineBreakingClass.LF)
                    {
                        continue;
                    }
                    breakFlag = GrapeCity.Documents.Text.CodePointFlags.MustBreak;
                }
                else if (before == 0 || before == LineBreakingClass.LF || before == LineBreakingClass.NL || (beforeObject != null && beforeObject.MustBreakAfter) || (afterObject != null && afterObject.MustBreakBefore))
                {
                    breakFlag = GrapeCity.Documents.Text.CodePointFlags.MustBreak;
                }
                else
                {
                    // There is no break before a line terminator, class value 0, SP or ZW, so a
                    // break lands after a run of spaces, not inside or before it. An inline object
                    // on either side can also veto the break here.
                    if (beforeObject != null && beforeObject.MayNotBreakAfter || afterObject != null && afterObject.MayNotBreakBefore || (after == 0 || after == LineBreakingClass.CR || after == LineBreakingClass.LF || after == LineBreakingClass.NL || after == LineBreakingClass.SP || after == LineBreakingClass.ZW))
                    {
                        continue;
                    }
                    // After ZW, including any spaces that follow it, all remaining rules are
                    // skipped and the pair keeps CanBreak.
                    if (!afterZeroWidthSpace)
                    {
                        // Glue rules forbid a break: after a raw ZWJ; on either side of WJ; after
                        // GL; before GL unless it follows SP, BA or HY; before CL, CP, EX or SY;
                        // after OP or an initial quote, even across spaces. They also forbid one
                        // before a Pf quote followed by SP, GL, WJ, CL, QU, CP, EX, IS, SY, ZW,
                        // class value 0 or a line terminator.
                        if (beforeRaw == LineBreakingClass.ZWJ || before == LineBreakingClass.WJ || after == LineBreakingClass.WJ || before == LineBreakingClass.GL || (after == LineBreakingClass.GL && before != LineBreakingClass.SP && before != LineBreakingClass.BA && before != LineBreakingClass.HY) || (after == LineBreakingClass.CL || after == LineBreakingClass.CP || after == LineBreakingClass.EX || after == LineBreakingClass.SY || afterOpening || afterInitialQuote) || (after == LineBreakingClass.QU && categories[i] == GeneralCategory.Pf && (next == LineBreakingClass.SP || next == LineBreakingClass.GL || next == LineBreakingClass.WJ || next == LineBreakingClass.CL || next == LineBreakingClass.QU || next == LineBreakingClass.CP || next == LineBreakingClass.EX || next == LineBreakingClass.IS || next == LineBreakingClass.SY || next == 0 || next == LineBreakingClass.CR || next == LineBreakingClass.LF || next == LineBreakingClass.NL || next == LineBreakingClass.ZW)))
                        {
                            continue;
                        }
                        // The sequence SP IS NU is exempt from the next rules, so the break after
                        // the space stays allowed there.
                        if (!(before == LineBreakingClass.SP && after == LineBreakingClass.IS && next == LineBreakingClass.NU))
                        {
                            // There is also no break before IS, between CL or CP (possibly with
                            // spaces between) and NS, or between two B2 even with spaces between.
                            if (after == LineBreakingClass.IS || (afterClosing && after == LineBreakingClass.NS) || (afterB2 && after == LineBreakingClass.B2))
                            {
                                continue;
                            }
                            // From here on, a space on the left always keeps the break. The
                            // remaining rules only concern characters that touch directly.
                            if (before != LineBreakingClass.SP)
                            {
                                // A break before a QU survives only for a Pi quote with East Asian
                                // characters on both sides, which are checked through flags[i+1];
                                // the last position never qualifies. A break after a QU survives
                                // only for a Pf quote whose neighbours on both sides are East
                                // Asian. Every other quote sticks to its neighbours.
                                if ((after == LineBreakingClass.QU && categories[i] != GeneralCategory.Pi) || (before == LineBreakingClass.QU && categories[i - 1] != GeneralCategory.Pf) || (after == LineBreakingClass.QU && (!beforeEastAsian || i == last || (flags[i + 1] & GrapeCity.Documents.Text.CodePointFlags.EastAsian) == 0)) || (before == LineBreakingClass.QU && (!afterEastAsian || !previousEastAsian)))
                                {
                                    continue;
                                }
                                // A contingent break (CB) on either side skips the pairwise rules
                                // below and keeps the allowed break.
                                if (before != LineBreakingClass.CB && after != LineBreakingClass.CB)
                                {
                                    // A hyphen, meaning class HY or code point 8208, stays
                                    // attached to a following AL when it stands after class value
                                    // 0, CR, LF, NL, SP, ZW, CB or GL.
                                    if ((before == LineBreakingClass.HY || codePoints[i - 1] == 8208) && (after == LineBreakingClass.AL && (beforePrevious == 0 || beforePrevious == LineBreakingClass.CR || beforePrevious == LineBreakingClass.LF || beforePrevious == LineBreakingClass.NL || beforePrevious == LineBreakingClass.SP || beforePrevious == LineBreakingClass.ZW || beforePrevious == LineBreakingClass.CB || beforePrevious == LineBreakingClass.GL)))
                                    {
                                        continue;
                                    }
                                    // Never break before BA, HY or NS.
                                    switch (after)
                                    {
                                        case LineBreakingClass.BA:
                                        case LineBreakingClass.HY:
                                        case LineBreakingClass.NS:
                                            continue;
                                    }
                                    // There is no break after BB, between SY and HL, or before IN.
                                    // There is also none after HL followed by HY, or by a
                                    // non-East-Asian BA, unless the next class is HL again.
                                    if (before == LineBreakingClass.BB || (beforePrevious == LineBreakingClass.HL && after != LineBreakingClass.HL && (before == LineBreakingClass.HY || (before == LineBreakingClass.BA && !beforeEastAsian))) || (before == LineBreakingClass.SY && after == LineBreakingClass.HL) || after == LineBreakingClass.IN)
                                    {
                                        continue;
                                    }
                                    // Letters and digits stay together in both directions (AL or
                                    // HL next to NU).
                                    if (after == LineBreakingClass.NU)
                                    {
                                        switch (before)
                                        {
                                            case LineBreakingClass.AL:
                                            case LineBreakingClass.HL:
                                                continue;
                                        }
                                    }
                                    if (before == LineBreakingClass.NU)
                                    {
                                        switch (after)
                                        {
                                            case LineBreakingClass.AL:
                                            case LineBreakingClass.HL:
                                                continue;
                                        }
                                    }
                                    // PR stays before ID, EB or EM, and PO stays after ID, EB or
                                    // EM.
                                    if ((before == LineBreakingClass.PR && (after == LineBreakingClass.ID || after == LineBreakingClass.EB || after == LineBreakingClass.EM)) || (after == LineBreakingClass.PO && (before == LineBreakingClass.ID || before == LineBreakingClass.EB || before == LineBreakingClass.EM)))
                                    {
                                        continue;
                                    }
                                    // PR or PO stays with a following AL or HL.
                                    if (before == LineBreakingClass.PR || before == LineBreakingClass.PO)
                                    {
                                        switch (after)
                                        {
                                            case LineBreakingClass.AL:
                                            case LineBreakingClass.HL:
                                                continue;
                                        }
                                    }
                                    // These numeric rules forbid a break: between AL or HL and a
                                    // following PR or PO; inside a numeric run before NU, PO or
                                    // PR; after a run closed by CL or CP, before PO or PR. PR or
                                    // PO also stays before NU, or before an OP followed by NU or
                                    // by IS then NU. Example: in PR OP NU, the pair PR|OP has next
                                    // == NU, so there is no break.
                                    if (((before == LineBreakingClass.AL || before == LineBreakingClass.HL) && (after == LineBreakingClass.PR || after == LineBreakingClass.PO)) || (inNumber && (after == LineBreakingClass.NU || after == LineBreakingClass.PO || after == LineBreakingClass.PR)) || (numberClosed && (after == LineBreakingClass.PO || after == LineBreakingClass.PR)) || ((before == LineBreakingClass.PO || before == LineBreakingClass.PR) && (after == LineBreakingClass.NU || (after == LineBreakingClass.OP && (next == LineBreakingClass.NU || (next == LineBreakingClass.IS && i + 1 != last && classes[i + 2] == LineBreakingClass.NU))))))
                                    {
                                        continue;
                                    }
                                    // HY or IS directly before a digit stays attached.
                                    if (after == LineBreakingClass.NU)
                                    {
                                        switch (before)
                                        {
                                            case LineBreakingClass.HY:
                                            case LineBreakingClass.IS:
                                                continue;
                                        }
                                    }
                                    // Jamo classes join: JL with JL, JV, H2 or H3; JV or H2 with
                                    // JV or JT; JT or H3 with JT. Any of them joins a following
                                    // PO, and PR joins any following jamo class.
                                    if ((before == LineBreakingClass.JL && (after == LineBreakingClass.JL || after == LineBreakingClass.JV || after == LineBreakingClass.H2 || after == LineBreakingClass.H3)) || ((before == LineBreakingClass.JV || before == LineBreakingClass.H2) && (after == LineBreakingClass.JV || after == LineBreakingClass.JT)) || (after == LineBreakingClass.JT && (before == LineBreakingClass.JT || before == LineBreakingClass.H3)) || (after == LineBreakingClass.PO && (before == LineBreakingClass.JL || before == LineBreakingClass.JV || before == LineBreakingClass.JT || before == LineBreakingClass.H2 || before == LineBreakingClass.H3)) || (before == LineBreakingClass.PR && (after == LineBreakingClass.JL || after == LineBreakingClass.JV || after == LineBreakingClass.JT || after == LineBreakingClass.H2 || after == LineBreakingClass.H3)))
                                    {
                                        continue;
                                    }
                                    // Runs of AL and HL never break internally.
                                    if (before == LineBreakingClass.AL || before == LineBreakingClass.HL)
                                    {
                                        switch (after)
                                        {
                                            case LineBreakingClass.AL:
                                            case LineBreakingClass.HL:
                                                continue;
                                        }
                                    }
                                    // AP/AK/AS/VF/VI clusters allow no break after AP before AK,
                                    // AS or a dotted circle. None falls after AK, AS or a dotted
                                    // circle before VF or VI, or before another such base that is
                                    // itself followed by VF. When beforePrevious is such a base,
                                    // there is none between VI and a following AK or dotted
                                    // circle.
                                    if ((before == LineBreakingClass.AP && (afterDottedCircle || after == LineBreakingClass.AK || after == LineBreakingClass.AS)) || ((beforeDottedCircle || before == LineBreakingClass.AK || before == LineBreakingClass.AS) && (after == LineBreakingClass.VF || after == LineBreakingClass.VI || (afterDottedCircle || after == LineBreakingClass.AK || after == LineBreakingClass.AS) && next == LineBreakingClass.VF)) || ((previousDottedCircle || beforePrevious == LineBreakingClass.AK || beforePrevious == LineBreakingClass.AS) && (before == LineBreakingClass.VI && (afterDottedCircle || after == LineBreakingClass.AK))))
                                    {
                                        continue;
                                    }
                                    // IS before AL or HL stays attached.
                                    if (before == LineBreakingClass.IS)
                                    {
                                        switch (after)
                                        {
                                            case LineBreakingClass.AL:
                                            case LineBreakingClass.HL:
                                                continue;
                                        }
                                    }
                                    // An OP that is not East Asian stays with a preceding AL, HL
                                    // or NU.
                                    if (after == LineBreakingClass.OP && !afterEastAsian)
                                    {
                                        switch (before)
                                        {
                                            case LineBreakingClass.AL:
                                            case LineBreakingClass.HL:
                                                continue;
                                        }
                                        if (before == LineBreakingClass.NU)
                                        {
                                            continue;
                                        }
                                    }
                                    // A CP that is not East Asian stays with a following AL, HL or
                                    // NU.
                                    if (before == LineBreakingClass.CP && !beforeEastAsian)
                                    {
                                        switch (after)
                                        {
                                            case LineBreakingClass.AL:
                                            case LineBreakingClass.HL:
                                                continue;
                                        }
                                        if (after == LineBreakingClass.NU)
                                        {
                                            continue;
                                        }
                                    }
                                    // Regional indicators pair up: when an odd number of RI
                                    // precede, the current RI closes the pair.
                                    if ((regionalIndicators & 1) != 0 && after == LineBreakingClass.RI)
                                    {
                                        continue;
                                    }
                                    // EM stays with a preceding EB, or with a preceding unassigned
                                    // (Cn) code point flagged ExtendedPictographic.
                                    if (after == LineBreakingClass.EM && (before == LineBreakingClass.EB || (categories[i - 1] == GeneralCategory.Cn && (flags[i - 1] & GrapeCity.Documents.Text.CodePointFlags.ExtendedPictographic) != 0)))
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
                // The decision is stored on the left code point, so its flag means a line may, or
                // must, end after it.
                flags[i - 1] |= breakFlag;
            }
            // The loop only writes positions up to count-2, so the end of the text is marked as a
            // break opportunity here.
            flags[count - 1] |= GrapeCity.Documents.Text.CodePointFlags.CanBreak;
        }

        /// <summary>
        /// Scans left from index over further CM or ZWJ entries and returns the first other class.
        /// If the scan reaches the text start, SP, a line terminator, class value 0 or ZW first,
        /// the mark has no base. In that case the code point at the original index is rewritten as
        /// Lu with Narrow width, and AL is returned. Example: SP CM gives AL for the CM.
        /// </summary>
        private LineBreakingClass FindBaseLineBreakingClass(LineBreakingClass[] classes, int index)
        {
            int start = index;
            // The pre-decrement starts the scan at index-1 and ends it once the text start is
            // passed.
            while ((index = index - 1) >= 0)
            {
                LineBreakingClass lineBreakingClass = classes[index];
                if (lineBreakingClass == LineBreakingClass.CM || lineBreakingClass == LineBreakingClass.ZWJ)
                {
                    continue;
                }
                if (lineBreakingClass == LineBreakingClass.SP || lineBreakingClass == LineBreakingClass.LF || lineBreakingClass == 0 || lineBreakingClass == LineBreakingClass.CR || lineBreakingClass == LineBreakingClass.NL || lineBreakingClass == LineBreakingClass.ZW)
                {
                    break;
                }
                return lineBreakingClass;
            }
            // No base was found, so the orphan mark is rewritten just like a leading mark in
            // SetLineBreakFlags.
            dev[start] = GeneralCategory.Lu;
            CodePointFlagValues[start] &= ~WidthFlagsMask;
            CodePointFlagValues[start] |= GrapeCity.Documents.Text.CodePointFlags.Narrow;
            return LineBreakingClass.AL;
        }

        /// <summary>
        /// Decides whether a BN code point is kept by RemoveIgnorableCodePoints instead of being
        /// dropped. Code points 8203 and 8205 are always kept. Code point 173 is kept only when
        /// HyphenCodePoint is non-negative, Wrap has its zero value, it is neither first nor last,
        /// and no break is recorded after the code point before it.
        /// </summary>
        private bool IsInvisibleBreakCandidate(int index)
        {
            int codePoint = CodePoints[index];
            if (codePoint == 8203 || codePoint == 8205)
            {
                return true;
            }
            if (codePoint == 173 && HyphenCodePoint >= 0 && Wrap == 0 && index > 0 && index < TotalCodePoints - 1 && (CodePointFlagValues[index - 1] & (GrapeCity.Documents.Text.CodePointFlags.CanBreak | GrapeCity.Documents.Text.CodePointFlags.MustBreak)) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills ScriptCodes and ResolvedScriptCodes from the character property tables. When
        /// LoadMinimalTables is set, the tables are not consulted and every entry, ScriptTags
        /// included, becomes Unknown.
        /// </summary>
        private void ResolveScriptCodes()
        {
            ScriptCode[] scriptCodes = ScriptCodes;
            int[] codePoints = CodePoints;
            ScriptCode[] resolvedCodes = ResolvedScriptCodes;
            int count = TotalCodePoints;
            if (!LoadMinimalTables)
            {
                for (int i = 0; i < count; i++)
                {
                    int codePoint = codePoints[i];
                    scriptCodes[i] = CharacterProperties.GetScriptCodeByIndex(codePoint);
                    resolvedCodes[i] = CharacterProperties.GetScriptCode(codePoint);
                }
            }
            else
            {
                ScriptTag[] scriptTags = ScriptTags;
                for (int i = 0; i < count; i++)
                {
                    scriptCodes[i] = ScriptCode.Unknown;
                    resolvedCodes[i] = ScriptCode.Unknown;
                    scriptTags[i] = ScriptTag.Unknown;
                }
            }
        }

        /// <summary>
        /// Applies a script explicitly set on a code point's TextFormat, overwriting the table
        /// value. Consecutive code points with the same tag reuse the previous lookup, so
        /// GetScriptCodeByTag runs once per change of tag.
        /// </summary>
        private void AssignScriptCodes()
        {
            int count = TotalCodePoints;
            TextFormat[] formats = CodePointFormats;
            ScriptTag lastTag = ScriptTag.Unknown;
            ScriptCode lastCode = ScriptCode.Unknown;
            ScriptCode[] scriptCodes = ScriptCodes;
            for (int i = 0; i < count; i++)
            {
                ScriptTag tag = formats[i].Script;
                // A Script of 0 means the format sets none, and the table value stays.
                if (tag != 0)
                {
                    if (tag != lastTag)
                    {
                        lastCode = CharacterProperties.GetScriptCodeByTag(tag);
                        lastTag = tag;
                    }
                    scriptCodes[i] = lastCode;
                }
            }
        }

        /// <summary>
        /// Replaces Inherited, Common and Unknown codes in the first length entries of scCodes with
        /// a concrete script, one grapheme at a time. It first picks a fallback script for the
        /// whole text, then tries progressively wider neighbourhoods for each grapheme. The result
        /// is written to every code point of the grapheme. It reads GraphemeStart and the
        /// CanBreak/MustBreak flags, so those must already be set.
        /// </summary>
        protected virtual void ResolveAmbiguousScriptCodes(ScriptCode[] scCodes, int length)
        {
            CodePointFlags[] flags = CodePointFlagValues;
            ScriptCode[] resolvedCodes = ResolvedScriptCodes;
            TextFormat[] formats = CodePointFormats;
            // The fallback is the first concrete script in scCodes that is not sideways in
            // vertical layout.
            int i = 0;
            ScriptCode defaultScript = ScriptCode.Unknown;
            bool vertical = IsVertical2;
            for (; i < length; i++)
            {
                ScriptCode scriptCode = scCodes[i];
                if (scriptCode != ScriptCode.Unknown && scriptCode != ScriptCode.Common && scriptCode != ScriptCode.Inherited && (!vertical || (flags[i] & GrapeCity.Documents.Text.CodePointFlags.Sideways) == 0))
                {
                    defaultScript = scriptCode;
                    break;
                }
            }
            // With no concrete script anywhere, the fallback becomes the first non-Unknown
            // ResolvedScriptCodes entry that is not sideways in vertical layout, and failing that
            // Latn.
            if (defaultScript == ScriptCode.Unknown)
            {
                for (i = 0; i < length; i++)
                {
                    ScriptCode scriptCode = resolvedCodes[i];
                    if (scriptCode != ScriptCode.Unknown && (!vertical || (flags[i] & GrapeCity.Documents.Text.CodePointFlags.Sideways) == 0))
                    {
                        defaultScript = scriptCode;
                        break;
                    }
                }
                if (defaultScript == ScriptCode.Unknown)
                {
                    defaultScript = ScriptCode.Latn;
                }
            }
            // In the main pass, i always points to a grapheme start; the trailing loop copies the
            // decided script to the rest of that grapheme.
            i = 0;
            while (i < length)
            {
                Language language = formats[i].Language;
                ScriptCode script = scCodes[i];
                if (script == ScriptCode.Inherited || script == ScriptCode.Common || script == ScriptCode.Unknown)
                {
                    bool found = false;
                    // The search first looks inside the same grapheme. A concrete script on a
                    // later code point, such as a base after a leading mark, decides the whole
                    // cluster.
                    for (int j = i + 1; j < length && (flags[j] & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) == 0; j++)
                    {
                        ScriptCode candidate = scCodes[j];
                        if (candidate != ScriptCode.Inherited && candidate != ScriptCode.Common && candidate != ScriptCode.Unknown)
                        {
                            script = candidate;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // Next comes the per-character resolved script from the tables.
                        ScriptCode fallback = resolvedCodes[i];
                        if (fallback != ScriptCode.Unknown)
                        {
                            script = fallback;
                        }
                        else
                        {
                            // Next comes the preceding code point's already-resolved script. It is
                            // used only if no break lies between the two code points, both have
                            // the same language, and both share the same sideways state.
                            bool sideways = (flags[i] & GrapeCity.Documents.Text.CodePointFlags.Sideways) != 0;
                            if (i > 0 && (flags[i - 1] & (GrapeCity.Documents.Text.CodePointFlags.CanBreak | GrapeCity.Documents.Text.CodePointFlags.MustBreak)) == 0 && formats[i - 1].Language == language && ((flags[i - 1] & GrapeCity.Documents.Text.CodePointFlags.Sideways) != 0) == sideways)
                            {
                                script = scCodes[i - 1];
                            }
                            else
                            {
                                // Otherwise the search looks ahead through the unbroken
                                // same-language segment. It stops where the sideways state changes
                                // in vertical layout.
                                for (int j = i + 1; j < length && (flags[j - 1] & (GrapeCity.Documents.Text.CodePointFlags.CanBreak | GrapeCity.Documents.Text.CodePointFlags.MustBreak)) == 0 && formats[j].Language == language; j++)
                                {
                                    if (vertical && ((flags[j] & GrapeCity.Documents.Text.CodePointFlags.Sideways) != 0) != sideways)
                                    {
                                        break;
                                    }
                                    ScriptCode candidate = scCodes[j];
                                    if (candidate != ScriptCode.Inherited && candidate != ScriptCode.Common && candidate != ScriptCode.Unknown)
                                    {
                                        script = candidate;
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    // The search then relaxes further. It accepts the previous
                                    // code point even across a break, and then looks ahead over
                                    // the whole same-language run regardless of breaks.
                                    if (i > 0 && formats[i - 1].Language == language && ((flags[i - 1] & GrapeCity.Documents.Text.CodePointFlags.Sideways) != 0) == sideways)
                                    {
                                        script = scCodes[i - 1];
                                    }
                                    else
                                    {
                                        for (int j = i + 1; j < length && formats[j].Language == language; j++)
                                        {
                                            if (vertical && ((flags[j] & GrapeCity.Documents.Text.CodePointFlags.Sideways) != 0) != sideways)
                                            {
                                                break;
                                            }
                                            ScriptCode candidate = scCodes[j];
                                            if (candidate != ScriptCode.Inherited && candidate != ScriptCode.Common && candidate != ScriptCode.Unknown)
                                            {
                                                script = candidate;
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            // With nothing found nearby, sideways text defaults to
                                            // Latn and other text to the fallback chosen at the
                                            // start.
                                            script = sideways ? ScriptCode.Latn : defaultScript;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    scCodes[i] = script;
                }
                i++;
                for (; i < length && (flags[i] & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) == 0; i++)
                {
                    scCodes[i] = script;
                }
            }
        }

        /// <summary>
        /// Converts each script code to a script tag; HasTabs is passed to GetScriptTag as well.
        /// </summary>
        private void ComputeScriptTags()
        {
            ScriptTag[] scriptTags = ScriptTags;
            ScriptCode[] scriptCodes = ScriptCodes;
            int count = TotalCodePoints;
            bool hasTabs = HasTabs;
            for (int i = 0; i < count; i++)
            {
                scriptTags[i] = CharacterProperties.GetScriptTag(scriptCodes[i], hasTabs);
            }
        }

        /// <summary>
        /// An explicit Script on the TextFormat overrides the computed tag. The Arabic flag is then
        /// set from the final tag, so an override to arab sets it.
        /// </summary>
        private void ResolveScriptTags()
        {
            int count = TotalCodePoints;
            TextFormat[] formats = CodePointFormats;
            ScriptTag[] scriptTags = ScriptTags;
            CodePointFlags[] flags = CodePointFlagValues;
            for (int i = 0; i < count; i++)
            {
                ScriptTag tag = formats[i].Script;
                if (tag != 0)
                {
                    scriptTags[i] = tag;
                }
                if (scriptTags[i] == ScriptTag.arab)
                {
                    flags[i] |= GrapeCity.Documents.Text.CodePointFlags.Arabic;
                }
            }
        }

        /// <summary>
        /// Fills BidiClasses from the character properties. ApplyRunDirection and
        /// ComputeExplicitLevels may rewrite these classes later.
        /// </summary>
        private void ComputeBidiClasses()
        {
            BidiClass[] classes = BidiClasses;
            int[] codePoints = CodePoints;
            for (int count = TotalCodePoints, i = 0; i < count; i++)
            {
                classes[i] = CharacterProperties.GetBidiClass(codePoints[i]);
            }
        }

        /// <summary>
        /// Each class B code point ends a paragraph. Its own level is the base level (1 when
        /// isRightToLeft, otherwise 0), and it lies outside the range [start, i) passed to the
        /// per-paragraph methods. The text after the last separator forms a final paragraph, which
        /// may be empty; both methods then do nothing.
        /// </summary>
        private void ResolveBidiLevels()
        {
            BidiClass[] classes = BidiClasses;
            int i = 0;
            int start = 0;
            byte paragraphLevel = (byte)(isRightToLeft ? 1 : 0);
            while (i < TotalCodePoints)
            {
                if (classes[i] == BidiClass.B)
                {
                    if (ApplyRunDirection(start, i))
                    {
                        ComputeExplicitLevels(start, i);
                    }
                    BidiLevels[i] = paragraphLevel;
                    start = i + 1;
                }
                i++;
            }
            if (ApplyRunDirection(start, i))
            {
                ComputeExplicitLevels(start, i);
            }
            // Compaction runs last because it moves code points, so the paragraph indices used
            // above would no longer match.
            RemoveIgnorableCodePoints();
        }

        /// <summary>
        /// A fast path for a paragraph that nothing can take out of the base direction. In
        /// left-to-right mode, any AL, R, RLE, RLO, RLI, LRI or FSI requires full processing and
        /// the method returns true; otherwise each code point becomes L at level 0. Right-to-left
        /// mode mirrors this with AN, EN, L, LRE, LRO, LRI, RLI or FSI, and sets R at level 1. The
        /// method returns false when the fast path was applied.
        /// </summary>
        private bool ApplyRunDirection(int start, int end)
        {
            BidiClass[] classes = BidiClasses;
            byte[] levels = BidiLevels;
            if (!isRightToLeft)
            {
                for (int i = start; i < end; i++)
                {
                    switch (classes[i])
                    {
                        case BidiClass.AL:
                        case BidiClass.FSI:
                        case BidiClass.LRI:
                        case BidiClass.R:
                        case BidiClass.RLE:
                        case BidiClass.RLI:
                        case BidiClass.RLO:
                            return true;
                    }
                }
                // BN and the explicit controls keep their class, so RemoveIgnorableCodePoints
                // still recognises and drops them.
                for (int i = start; i < end; i++)
                {
                    switch (classes[i])
                    {
                        case BidiClass.BN:
                        case BidiClass.LRE:
                        case BidiClass.LRO:
                        case BidiClass.PDF:
                            break;
                        default:
                            classes[i] = BidiClass.L;
                            levels[i] = 0;
                            break;
                    }
                }
            }
            else
            {
                for (int i = start; i < end; i++)
                {
                    switch (classes[i])
                    {
                        case BidiClass.AN:
                        case BidiClass.EN:
                        case BidiClass.FSI:
                        case BidiClass.L:
                        case BidiClass.LRE:
                        case BidiClass.LRI:
                        case BidiClass.LRO:
                        case BidiClass.RLI:
                            return true;
                    }
                }
                for (int i = start; i < end; i++)
                {
                    switch (classes[i])
                    {
                        case BidiClass.BN:
                        case BidiClass.PDF:
                        case BidiClass.RLE:
                        case BidiClass.RLO:
                            break;
                        default:
                            classes[i] = BidiClass.R;
                            levels[i] = 1;
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies explicit embeddings, overrides and isolates to [start, end), with ShortBuffer
        /// serving as the stack. Each entry packs a level in the low byte, 0x1000 for an LRO entry,
        /// 0x2000 for an RLO entry and 0x4000 for an isolate entry. The bottom entry holds the
        /// paragraph level. The overflow counters record pushes refused at the level limit of 125,
        /// so the matching PDF or PDI cancels a counter instead of popping the stack.
        /// </summary>
        private void ComputeExplicitLevels(int start, int end)
        {
            BidiClass[] classes = BidiClasses;
            byte[] levels = BidiLevels;
            short[] stack = ShortBuffer;
            int overflowIsolates = 0;
            int overflowEmbeddings = 0;
            int validIsolates = 0;
            int depth = 1;
            stack[0] = (short)(isRightToLeft ? 1 : 0);
            for (int i = start; i < end; i++)
            {
                BidiClass bidiClass = classes[i];
                switch (bidiClass)
                {
                    case BidiClass.RLE:
                        {
                            if (overflowIsolates != 0)
                            {
                                continue;
                            }
                            // This computes the next odd level above the current one as ((level+1)
                            // & 0xFE) + 1. For example, 0 gives 1, and 1 or 2 give 3; the & 0xFF
                            // first drops the flag bits.
                            int level = ((stack[depth - 1] & 0xFF) + 1 & 0xFE) + 1;
                            // Once an embedding has overflowed, every further push is refused and
                            // only counted, until a PDF or PDI clears the count.
                            if (level <= 125 && overflowEmbeddings == 0)
                            {
                                stack[depth] = (short)level;
                                depth++;
                            }
                            else
                            {
                                overflowEmbeddings++;
                            }
                            continue;
                        }
                    case BidiClass.LRE:
                        {
                            if (overflowIsolates != 0)
                            {
                                continue;
                            }
                            // This computes the next even level as (level & 0xFE) + 2. For
                            // example, 0 or 1 give 2, and masking with 0xFE also clears the flag
                            // bits.
                            int level = (stack[depth - 1] & 0xFE) + 2;
                            if (level <= 125 && overflowEmbeddings == 0)
                            {
                                stack[depth] = (short)level;
                                depth++;
                            }
                            else
                            {
                                overflowEmbeddings++;
                            }
                            continue;
                        }
                    case BidiClass.RLO:
                        {
                            if (overflowIsolates != 0)
                            {
                                continue;
                            }
                            int level = ((stack[depth - 1] & 0xFF) + 1 & 0xFE) + 1;
                            if (level <= 125 && overflowEmbeddings == 0)
                            {
                                // The level rule is the same as for RLE. The 0x2000 bit turns
                                // every following non-BN code point into class R until the entry
                                // is popped.
                                stack[depth] = (short)(level | 0x2000);
                                depth++;
                            }
                            else
                            {
                                overflowEmbeddings++;
                            }
                            continue;
                        }
                    case BidiClass.LRO:
                        {
                            if (overflowIsolates != 0)
                            {
                                continue;
                            }
                            int level = (stack[depth - 1] & 0xFE) + 2;
                            if (level <= 125 && overflowEmbeddings == 0)
                            {
                                stack[depth] = (short)(level | 0x1000);
                                depth++;
                            }
                            else
                            {
                                overflowEmbeddings++;
                            }
                            continue;
                        }
                    case BidiClass.RLI:
                        {
                            // An isolate initiator belongs to the enclosing embedding: it takes
                            // the current top's level and override before its own entry is pushed.
                            // The push is refused, and counted in overflowIsolates, if the level
                            // exceeds 125 or any overflow is pending.
                            int entry = stack[depth - 1];
                            switch (entry & 0x3000)
                            {
                                case 4096:
                                    classes[i] = BidiClass.L;
                                    break;
                                case 8192:
                                    classes[i] = BidiClass.R;
                                    break;
                            }
                            entry &= 0xFF;
                            levels[i] = (byte)entry;
                            entry = (entry + 1 & 0xFE) + 1;
                            if (entry <= 125 && overflowIsolates == 0 && overflowEmbeddings == 0)
                            {
                                validIsolates++;
                                stack[depth] = (short)(entry | 0x4000);
                                depth++;
                            }
                            else
                            {
                                overflowIsolates++;
                            }
                            continue;
                        }
                    case BidiClass.LRI:
                        {
                            int entry = stack[depth - 1];
                            switch (entry & 0x3000)
                            {
                                case 4096:
                                    classes[i] = BidiClass.L;
                                    break;
                                case 8192:
                                    classes[i] = BidiClass.R;
                                    break;
                            }
                            entry &= 0xFF;
                            levels[i] = (byte)entry;
                            entry = (entry & 0xFE) + 2;
                            if (entry <= 125 && overflowIsolates == 0 && overflowEmbeddings == 0)
                            {
                                validIsolates++;
                                stack[depth] = (short)(entry | 0x4000);
                                depth++;
                            }
                            else
                            {
                                overflowIsolates++;
                            }
                            continue;
                        }
                    case BidiClass.FSI:
                        {
                            int entry = stack[depth - 1];
                            switch (entry & 0x3000)
                            {
                                case 4096:
                                    classes[i] = BidiClass.L;
                                    break;
                                case 8192:
                                    classes[i] = BidiClass.R;
                                    break;
                            }
                            entry &= 0xFF;
                            levels[i] = (byte)entry;
                            // FSI behaves like RLI or LRI, depending on the first strong class
                            // found up to its matching PDI.
                            entry = FirstStrongIsRtl(i + 1, end) ? ((entry + 1 & 0xFE) + 1) : ((entry & 0xFE) + 2);
                            if (entry <= 125 && overflowIsolates == 0 && overflowEmbeddings == 0)
                            {
                                validIsolates++;
                                stack[depth] = (short)(entry | 0x4000);
                                depth++;
                            }
                            else
                            {
                                overflowIsolates++;
                            }
                            continue;
                        }
                    case BidiClass.PDI:
                        {
                            // A PDI first cancels an overflowed isolate. Otherwise, if a valid
                            // isolate is open, it clears embedding overflow and pops down to and
                            // including the nearest isolate entry. Example: with stack [0,
                            // 2|0x4000, 3] and depth 3, depth drops to 2; stack[2] lacks 0x4000,
                            // so it drops to 1, and stack[1] has it, leaving only the base. With
                            // no open isolate, the stack is unchanged.
                            if (overflowIsolates > 0)
                            {
                                overflowIsolates--;
                            }
                            else if (validIsolates > 0)
                            {
                                overflowEmbeddings = 0;
                                depth--;
                                while ((stack[depth] & 0x4000) == 0)
                                {
                                    depth--;
                                }
                                validIsolates--;
                            }
                            // The PDI takes the level and override of the entry now on top,
                            // matching its initiator.
                            int entry = stack[depth - 1];
                            levels[i] = (byte)(entry & 0xFF);
                            switch (entry & 0x3000)
                            {
                                case 4096:
                                    classes[i] = BidiClass.L;
                                    break;
                                case 8192:
                                    classes[i] = BidiClass.R;
                                    break;
                            }
                            continue;
                        }
                    // PDF is ignored inside an overflowed isolate, and otherwise first cancels an
                    // overflowed embedding. Failing that, it pops one embedding entry, but never
                    // an isolate entry or the base entry.
                    case BidiClass.PDF:
                        if (overflowIsolates != 0)
                        {
                            continue;
                        }
                        if (overflowEmbeddings > 0)
                        {
                            overflowEmbeddings--;
                        }
                        else if (depth >= 2 && (stack[depth - 1] & 0x4000) == 0)
                        {
                            depth--;
                        }
                        continue;
                }
                // Ordinary code points take the top entry's level, and under an override their
                // class is replaced. BN keeps its class, and its level is not written.
                if (bidiClass != BidiClass.BN)
                {
                    int entry = stack[depth - 1];
                    levels[i] = (byte)(entry & 0xFF);
                    switch (entry & 0x3000)
                    {
                        case 4096:
                            classes[i] = BidiClass.L;
                            break;
                        case 8192:
                            classes[i] = BidiClass.R;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first strong direction in [start, end), skipping the content of nested
        /// isolates by counting initiators against PDIs. L or LRO gives false, and AL, R or RLO
        /// gives true. A PDI at depth 0, or reaching end without a strong class, also gives false.
        /// </summary>
        private bool FirstStrongIsRtl(int start, int end)
        {
            BidiClass[] classes = BidiClasses;
            int isolateDepth = 0;
            for (int i = start; i < end; i++)
            {
                BidiClass bidiClass = classes[i];
                if (isolateDepth == 0)
                {
                    switch (bidiClass)
                    {
                        case BidiClass.L:
                        case BidiClass.LRO:
                        case BidiClass.PDI:
                            return false;
                        case BidiClass.AL:
                        case BidiClass.R:
                        case BidiClass.RLO:
                            return true;
                        case BidiClass.FSI:
                        case BidiClass.LRI:
                        case BidiClass.RLI:
                            isolateDepth++;
                            break;
                    }
                    continue;
                }
                switch (bidiClass)
                {
                    case BidiClass.PDI:
                        isolateDepth--;
                        break;
                    case BidiClass.FSI:
                    case BidiClass.LRI:
                    case BidiClass.RLI:
                        isolateDepth++;
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Compacts the parallel arrays in place, dropping LRE, LRO, PDF, RLE, RLO and any BN that
        /// IsInvisibleBreakCandidate does not keep. read visits every entry while write marks the
        /// next free slot, so write never passes read and survivors keep their order. The arrays
        /// moved here are codePoints, categories, flags, formats, classes and levels.
        /// </summary>
        private void RemoveIgnorableCodePoints()
        {
            BidiClass[] classes = BidiClasses;
            byte[] levels = BidiLevels;
            int[] codePoints = CodePoints;
            GeneralCategory[] categories = dev;
            CodePointFlags[] flags = CodePointFlagValues;
            TextFormat[] formats = CodePointFormats;
            List<Inline> inlines = Inlines;
            int read = 0;
            int write = 0;
            while (read < TotalCodePoints)
            {
                bool remove;
                switch (classes[read])
                {
                    case BidiClass.BN:
                        remove = !IsInvisibleBreakCandidate(read);
                        break;
                    case BidiClass.LRE:
                    case BidiClass.LRO:
                    case BidiClass.PDF:
                    case BidiClass.RLE:
                    case BidiClass.RLO:
                        remove = true;
                        break;
                    default:
                        remove = false;
                        break;
                }
                // Removing a code point at compacted position write shifts every later Inline down
                // by one. Scanning from the last Inline backwards, those starting after write are
                // decremented. The first one starting at or before write gets
                // RemapCodepointIndices(write), and the scan stops, which relies on Inlines being
                // ordered by CodePointIndex.
                if (remove)
                {
                    read++;
                    for (int k = inlines.Count - 1; k >= 0; k--)
                    {
                        Inline inline = inlines[k];
                        int index = inline.CodePointIndex;
                        if (index > write)
                        {
                            inline.CodePointIndex = index - 1;
                            continue;
                        }
                        inline.RemapCodepointIndices(write);
                        break;
                    }
                    continue;
                }
                // Until something has been removed, read equals write and no copy is needed.
                if (read != write)
                {
                    codePoints[write] = codePoints[read];
                    categories[write] = categories[read];
                    flags[write] = flags[read];
                    formats[write] = formats[read];
                    classes[write] = classes[read];
                    levels[write] = levels[read];
                }
                read++;
                write++;
            }
            // Shrinks the logical length. Entries at or beyond the new length keep their old
            // contents.
            TotalCodePoints = write;
        }
    }
}
