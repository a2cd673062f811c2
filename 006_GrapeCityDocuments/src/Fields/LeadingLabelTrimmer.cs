/*
 * Trims lead-in and trailing whitespace-like items from visible content reported through Attach.
 * Until real text arrives, breaks, tabs and blank text are buffered in pending, with optional
 * space substitution, and a leading colon can be stripped. After that, pending holds only the
 * latest stretch of tabs, breaks and blanks, and it is dropped whenever real content appears.
 * Snapshot deletes whatever is still pending, then the breaks that were swapped for spaces, and
 * reports whether a first tab was seen while replaceTabs was on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class LeadingLabelTrimmer : IContentLink
    {
        public LeadingLabelTrimmer(bool ignoreTabs, bool replaceTabs, bool replaceBreaks, bool trimColon)
        {
            this.ignoreTabs = ignoreTabs;
            this.replaceTabs = replaceTabs;
            this.replaceBreaks = replaceBreaks;
            this.trimColon = trimColon;
        }

        /// <summary>
        /// Invisible content is neither buffered nor counted as the start of content.
        /// </summary>
        public void Attach(ContentObject content, bool visible)
        {
            if (!visible)
            {
                return;
            }

            LeadingLabelTrimmer.ContentKind kind = this.Classify(content);
            if (!this.contentStarted)
            {
                this.ProcessLeading(content, kind);
                return;
            }
            this.ProcessContent(content, kind);
        }

        public object Snapshot()
        {
            this.FlushPending();
            this.DeleteRemoved();
            // firstTab is only set after content has started, so a tab seen only in the lead-in
            // never makes this true.
            return this.replaceTabs && !this.ignoreTabs && this.firstTab != null;
        }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The kind &lt;= Blank test relies on Break, Tab and Blank being the three lowest enum
        /// values. Buffered lead-in items are deleted once real content starts. The exception is a
        /// buffer whose first item is a tab with replaceTabs off, or a break with replaceBreaks
        /// off: that buffer is just dropped and the lead-in stays. For example, with replaceTabs
        /// off, a tab, a blank and then "Intro" keeps both the tab and the blank.
        /// </summary>
        private void ProcessLeading(ContentObject content, LeadingLabelTrimmer.ContentKind kind)
        {
            if (kind <= LeadingLabelTrimmer.ContentKind.Blank)
            {
                if (this.replaceBreaks && kind == LeadingLabelTrimmer.ContentKind.Break)
                {
                    content = this.ReplaceBreak(content as Break, " ");
                }
                if (this.replaceTabs && kind == LeadingLabelTrimmer.ContentKind.Tab)
                {
                    content = this.ReplaceTab(content);
                }
                this.pending.Add(new ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>(content, kind));
                return;
            }
            // A colon handled by TryTrimColon does not start content here; TryTrimColon starts
            // content itself when text remains after the colon.
            if (!this.TryTrimColon(content, kind))
            {
                this.contentStarted = true;
                if (this.pending.Count != 0)
                {
                    if (!this.replaceTabs || !this.replaceBreaks)
                    {
                        if ((!this.replaceTabs && this.pending[0].Item2 == LeadingLabelTrimmer.ContentKind.Tab) || (!this.replaceBreaks && this.pending[0].Item2 == LeadingLabelTrimmer.ContentKind.Break))
                        {
                            this.pending.Clear();
                            return;
                        }
                        this.FlushPending();
                        return;
                    }
                }
                this.FlushPending();
            }
        }

        /// <summary>
        /// Applies only once, to the first Text with nothing buffered before it. ": Intro" becomes
        /// "Intro" and starts content. A bare ":" or ": " keeps its text but is remembered in
        /// colonText and buffered. If real content follows, the flush deletes it; if Snapshot comes
        /// first, the flush sets it to ":".
        /// </summary>
        private bool TryTrimColon(ContentObject content, LeadingLabelTrimmer.ContentKind kind)
        {
            Text text;
            if (!this.trimColon || System.Linq.Enumerable.Any<ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>>(this.pending) || this.colonText != null)
            {
                return false;
            }

            text = content as Text;
            if (text == null)
            {
                return false;
            }

            string value = text.Value;
            if (!value.StartsWith(LeadingLabelTrimmer.ColonString))
            {
                return false;
            }
            this.FlushPending();
            value = value.Remove(0, LeadingLabelTrimmer.ColonString.Length).TrimStart(System.Array.Empty<char>());
            if (value.Length != 0)
            {
                this.contentStarted = true;
                text.Value = value;
                return true;
            }
            this.colonText = text;
            this.pending.Add(new ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>(content as Text, kind));
            return true;
        }

        /// <summary>
        /// Any Text or Other item clears pending without deleting, so whitespace between content
        /// survives and only trailing items are deleted at Snapshot. The first tab is left as is in
        /// firstTab unless ignoreTabs is set, and later tabs become spaces when replaceTabs is on.
        /// Even firstTab is deleted if it is still pending at the end.
        /// </summary>
        private void ProcessContent(ContentObject content, LeadingLabelTrimmer.ContentKind kind)
        {
            if (kind == LeadingLabelTrimmer.ContentKind.Tab)
            {
                if (this.firstTab == null && !this.ignoreTabs)
                {
                    this.firstTab = (content as Text);
                } else if (this.replaceTabs)
                {
                    this.ReplaceTab(content);
                }
                this.pending.Add(new ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>(content as Text, kind));
                return;
            }
            if (kind == LeadingLabelTrimmer.ContentKind.Break)
            {
                if (this.replaceBreaks)
                {
                    content = this.ReplaceBreak(content as Break, " ");
                }
                this.pending.Add(new ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>(content, kind));
                return;
            }
            if (kind == LeadingLabelTrimmer.ContentKind.Blank)
            {
                this.pending.Add(new ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>(content as Text, kind));
                return;
            }
            this.pending.Clear();
        }

        /// <summary>
        /// A tab is also whitespace, so IsTab must run before IsBlank to keep a lone "\t" as Tab;
        /// "\t\t" fails IsTab and becomes Blank.
        /// </summary>
        private LeadingLabelTrimmer.ContentKind Classify(ContentObject content)
        {
            if (this.IsBreak(content))
            {
                return LeadingLabelTrimmer.ContentKind.Break;
            }
            if (this.IsTab(content))
            {
                return LeadingLabelTrimmer.ContentKind.Tab;
            }
            if (this.IsBlank(content))
            {
                return LeadingLabelTrimmer.ContentKind.Blank;
            }
            if (content is Text)
            {
                return LeadingLabelTrimmer.ContentKind.Text;
            }
            return LeadingLabelTrimmer.ContentKind.Other;
        }

        private bool IsTab(ContentObject content)
        {
            Text text = content as Text;
            return text != null && text.Value == LeadingLabelTrimmer.TabString;
        }

        private bool IsBlank(ContentObject content)
        {
            Text text = content as Text;
            return text != null && string.IsNullOrWhiteSpace(text.Value);
        }

        private bool IsBreak(ContentObject content)
        {
            return content is Break;
        }

        /// <summary>
        /// Every buffered item is deleted, except colonText while content has not started, which is
        /// set to ":" instead.
        /// </summary>
        private void FlushPending()
        {
            foreach (ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind> entry in this.pending)
            {
                ContentObject item = entry.Item1;
                if (this.contentStarted || item != this.colonText)
                {
                    item.Delete();
                }
                else
                {
                    (item as Text).Value = LeadingLabelTrimmer.ColonString;
                }
            }
            this.pending.Clear();
        }

        private void DeleteRemoved()
        {
            foreach (ContentObject contentObject in this.removed)
            {
                contentObject.Delete();
            }
        }

        /// <summary>
        /// The break goes to removed and is deleted only in Snapshot, after the final flush. Its
        /// replacement Text is passed to m on the break's range Texts with InsertLocation.Before.
        /// </summary>
        private Text ReplaceBreak(Break breakObject, string value)
        {
            Text text = new Text(breakObject.ParentBody, value);
            breakObject.GetRange().Texts.m(text, InsertLocation.Before);
            this.MarkRemoved(breakObject);
            return text;
        }

        /// <summary>
        /// Changes the tab in place and returns the same object, so callers may ignore the result.
        /// </summary>
        private Text ReplaceTab(ContentObject content)
        {
            (content as Text).Value = " ";
            return content as Text;
        }

        private void MarkRemoved(ContentObject content)
        {
            this.removed.Add(content);
        }

        /// <summary>
        /// Set by the first real Text or Other, or by a colon trim that leaves text; it is never
        /// reset.
        /// </summary>
        private bool contentStarted;

        private bool ignoreTabs;

        private bool replaceTabs;

        private bool replaceBreaks;

        private bool trimColon;

        private List<ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>> pending = new List<ValueTuple<ContentObject, LeadingLabelTrimmer.ContentKind>>();

        private List<ContentObject> removed = new List<ContentObject>();

        private Text firstTab;

        /// <summary>
        /// The buffered bare colon; once set, it also blocks any later colon trim.
        /// </summary>
        private Text colonText;

        private static string TabString = '\t'.ToString(CultureInfo.InvariantCulture);

        private static string ColonString = ":";

        private enum ContentKind
        {
            Break = 0,
            Tab = 1,
            Blank = 2,
            Text = 3,
            Other = 4
        }
    }
}
