/*
 * Gives runs of kind h the built-in Hyperlink style while controlling which formatting the run
 * keeps. Attach hands each such run to ApplyStyle. ApplyStyle rebuilds a shared set of excluded
 * property keys from the size keys, the Hyperlink style's font, the run's font and, for
 * sequence-like entries, its style chain. Those keys are either stripped from the run's direct
 * formatting or used as the filter when style formatting is copied onto the run. The run then gets
 * the Hyperlink style or has w_ cleared, as applyStyle says. Snapshot does no work and returns
 * null.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class HyperlinkStyleApplier : IContentLink
    {
        /// <summary>
        /// entryKind decides whether ApplyStyle walks the run's style chain, and applyStyle chooses
        /// between assigning the Hyperlink style and clearing w_.
        /// </summary>
        public HyperlinkStyleApplier(bool useHyperlinks, FieldUpdater.TocEntryKind entryKind, bool applyStyle)
        {
            this.useHyperlinks = useHyperlinks;
            this.entryKind = entryKind;
            this.applyStyle = applyStyle;
        }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        public void Attach(ContentObject content, bool visible)
        {
            // The visible flag is not consulted, so hidden runs of kind h are handled too.
            if (content.Kind != ContentKind.h)
            {
                return;
            }
            Run run = (Run)content;
            if (run.w_ != null)
            {
                _ = run.Style;
            }
            this.ApplyStyle(run, this.applyStyle);
        }

        public object Snapshot()
        {
            return null;
        }

        /// <summary>
        /// ExcludedKeys is rebuilt from scratch on every call, and Size and SizeBi are always
        /// excluded. With apply true, each property the Hyperlink style's font sets is added and
        /// then removed from the run's direct formatting, so the run no longer sets those itself. A
        /// run with w_ null just receives the style (when apply is true) and stops. A run whose
        /// paragraph passes IsInHeading stops before any style change.
        /// </summary>
        private void ApplyStyle(Run run, bool apply)
        {
            HyperlinkStyleApplier.ExcludedKeys.Clear();
            this.AddExcludedKey("Size");
            this.AddExcludedKey("SizeBi");
            Style style = run.ParentBody.Document.Styles[BuiltInStyleId.Hyperlink];
            // When the run's w_ already equals the style's aa, nothing is changed, not even direct
            // formatting.
            if (run.w_ == style.aa)
            {
                return;
            }

            // Only Sequence, LabeledSequence and TcField entries walk the style chain below; for
            // every other kind the loop body never runs.
            bool isSequenceEntry = this.entryKind == FieldUpdater.TocEntryKind.Sequence || this.entryKind == FieldUpdater.TocEntryKind.LabeledSequence || this.entryKind == FieldUpdater.TocEntryKind.TcField;
            if (apply)
            {
                this.CollectSetProperties(style.Font);
                this.RemoveExcludedFormatting(run.Font);
            }
            if (run.w_ == null)
            {
                if (apply)
                {
                    run.Style = style;
                }
                return;
            }

            if (this.IsInHeading(run))
            {
                return;
            }
            this.CollectSetProperties(run.Font);
            Style style2 = run.Style;
            // Walks from the run's style toward BaseStyle. Each level's font is passed to g with
            // the run's font, using IsExcludedKey as the filter. That level's own set properties
            // are added only after its copy, so each deeper level is filtered by the keys of the
            // run and of all nearer levels. The walk stops at a level whose ab is null or when
            // BaseStyle is null.
            while (style2 != null && isSequenceEntry)
            {
                this.CopyStyleFormatting(style2.Font, run);
                if (style2.ab == null)
                {
                    break;
                }
                this.CollectSetProperties(style2.Font);
                style2 = style2.BaseStyle;
            }

            if (apply)
            {
                run.Style = style;
                return;
            }
            run.w_ = null;
        }

        /// <summary>
        /// The paragraph comes from the ContentControl returned by run.a when there is one,
        /// otherwise from ParentContent, and the result is false if neither is a Paragraph. The
        /// result is true when the paragraph style's BuiltInId, as an int, lies in -10 through -2
        /// inclusive; for example -2 is in and -1 is out.
        /// </summary>
        private bool IsInHeading(Run run)
        {
            ContentControl contentControl = run.a<ContentControl>();
            Paragraph paragraph = (contentControl != null) ? contentControl.a<Paragraph>() : (run.ParentContent as Paragraph);
            if (paragraph == null)
            {
                return false;
            }

            Style style = paragraph.Style;
            return (int)style.BuiltInId <= -2 && (int)style.BuiltInId >= -10;
        }

        /// <summary>
        /// Keys are copied to an array first, so bx is not enumerated live while formatting is
        /// removed. Every matching key is assumed to start with "#" + BaseKey + "#", which is cut
        /// off to give the property name; with BaseKey F, "#F#Bold" becomes "Bold".
        /// </summary>
        private void RemoveExcludedFormatting(Font font)
        {
            FormattingBag bag = font;
            foreach (string text in System.Linq.Enumerable.ToArray<string>(bag.dr_.bx.Keys))
            {
                if (this.IsExcluded(text))
                {
                    string propName = text.Substring(("#" + font.BaseKey + "#").Length);
                    font.RemoveDirectFormatting(propName);
                }
            }
        }

        /// <summary>
        /// The style font and the run font are viewed as FormattingBag to reach their dr_.bx
        /// dictionaries, which go to g with IsExcludedKey as the filter.
        /// </summary>
        private void CopyStyleFormatting(Font font, Run run)
        {
            FormattingBag target = font;
            FormattingBag source = run.Font;
            font.g(target.dr_.bx, source.dr_.bx, new Predicate<string>(this.IsExcludedKey));
        }

        private void AddExcludedKey(string name)
        {
            HyperlinkStyleApplier.ExcludedKeys.Add("#" + name);
        }

        /// <summary>
        /// Adds the property name for each flag set on the font, reading some flags through its
        /// FontBase view; each script's name and theme keys are added as a pair. It only adds, so
        /// repeated calls accumulate.
        /// </summary>
        private void CollectSetProperties(Font font)
        {
            FontBase baseFont = font;
            if (font.w || font.al)
            {
                this.AddExcludedKey("NameAscii");
                this.AddExcludedKey("ThemeAscii");
            }
            if (font.x || font.am)
            {
                this.AddExcludedKey("NameBi");
                this.AddExcludedKey("ThemeBi");
            }
            if (font.y || font.an)
            {
                this.AddExcludedKey("NameFarEast");
                this.AddExcludedKey("ThemeFarEast");
            }
            if (font.z || font.ao)
            {
                this.AddExcludedKey("NameOther");
                this.AddExcludedKey("ThemeOther");
            }
            if (font.ab)
            {
                this.AddExcludedKey("Outline");
            }
            if (font.h)
            {
                this.AddExcludedKey("Fill");
            }
            if (baseFont.ew_)
            {
                this.AddExcludedKey("AllCaps");
            }
            if (baseFont.ex_)
            {
                this.AddExcludedKey("AlwaysHidden");
            }
            if (baseFont.ey_)
            {
                this.AddExcludedKey("Animation");
            }
            if (baseFont.ez_)
            {
                this.AddExcludedKey("Bidi");
            }
            if (baseFont.fa_)
            {
                this.AddExcludedKey("Bold");
            }
            if (baseFont.g)
            {
                this.AddExcludedKey("BoldBi");
            }
            if (font.ar)
            {
                this.AddExcludedKey("Border");
            }
            if (font.@as)
            {
                this.AddExcludedKey("WordColor");
            }
            if (font.eu_)
            {
                this.AddExcludedKey("ContextualAlternates");
            }
            if (baseFont.h)
            {
                this.AddExcludedKey("DisableCharacterSpaceGrid");
            }
            if (baseFont.i)
            {
                this.AddExcludedKey("DoubleStrikeThrough");
            }
            if (font.av)
            {
                this.AddExcludedKey("EastAsianLayout");
            }
            if (font.j)
            {
                this.AddExcludedKey("Effects");
            }
            if (baseFont.j)
            {
                this.AddExcludedKey("Emboss");
            }
            if (baseFont.k)
            {
                this.AddExcludedKey("EmphasisMark");
            }
            if (baseFont.l)
            {
                this.AddExcludedKey("Engrave");
            }
            if (baseFont.n)
            {
                this.AddExcludedKey("FitTextWidth");
            }
            if (baseFont.o)
            {
                this.AddExcludedKey("Hidden");
            }
            if (font.b)
            {
                this.AddExcludedKey("HighlightColor");
            }
            if (baseFont.p)
            {
                this.AddExcludedKey("HintType");
            }
            if (baseFont.q)
            {
                this.AddExcludedKey("Italic");
            }
            if (font.r)
            {
                this.AddExcludedKey("ItalicBi");
            }
            if (font.s)
            {
                this.AddExcludedKey("Kerning");
            }
            if (font.c)
            {
                this.AddExcludedKey("Ligatures");
            }
            if (font.i)
            {
                this.AddExcludedKey("Line");
            }
            if (font.d)
            {
                this.AddExcludedKey("NumberForm");
            }
            if (font.e)
            {
                this.AddExcludedKey("NumberSpacing");
            }
            if (font.ac)
            {
                this.AddExcludedKey("Position");
            }
            if (font.f)
            {
                this.AddExcludedKey("RightToLeft");
            }
            if (font.ad)
            {
                this.AddExcludedKey("Scaling");
            }
            if (font.at)
            {
                this.AddExcludedKey("Shading");
            }
            if (font.ae)
            {
                this.AddExcludedKey("Shadow");
            }
            if (font.ah)
            {
                this.AddExcludedKey("SmallCaps");
            }
            if (font.ai)
            {
                this.AddExcludedKey("Spacing");
            }
            if (font.aj)
            {
                this.AddExcludedKey("StrikeThrough");
            }
            if (font.g)
            {
                this.AddExcludedKey("StylisticSets");
            }
            if (font.fb_)
            {
                this.AddExcludedKey("Underline");
            }
            if (font.au)
            {
                this.AddExcludedKey("UnderlineColor");
            }
            if (font.ak)
            {
                this.AddExcludedKey("VerticalPosition");
            }
        }

        /// <summary>
        /// Matching is by substring, not equality, so a stored "#Bold" also matches a key
        /// containing "#BoldBi", and "#Size" matches "#SizeBi". An empty set gives false.
        /// </summary>
        private bool IsExcluded(string key)
        {
            using (HashSet<string>.Enumerator enumerator = HyperlinkStyleApplier.ExcludedKeys.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string excluded = enumerator.Current;
                    if (key.Contains(excluded))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Static, so all instances share one set; ApplyStyle clears it first, and its contents
        /// hold only for that call.
        /// </summary>
        private static HashSet<string> ExcludedKeys = new HashSet<string>();

        /// <summary>
        /// Wraps IsExcluded so it can be passed to g as a Predicate&lt;string&gt;.
        /// </summary>
        private bool IsExcludedKey(string key)
        {
            return this.IsExcluded(key);
        }

        private bool applyStyle;
        private bool useHyperlinks;
        private FieldUpdater.TocEntryKind entryKind;
    }
}
