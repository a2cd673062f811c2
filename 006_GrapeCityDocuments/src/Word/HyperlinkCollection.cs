using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Word.DataObject;
using System;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A collection of <see cref="Hyperlink"/> objects.
    /// </summary>
    public class HyperlinkCollection : ContentObjectCollection<Hyperlink>
    {
        internal HyperlinkCollection(RangeBase range) : base(range)
        {
        }

        internal HyperlinkCollection(RangeBase range, Func<ContentFactory<Hyperlink>> loader) : base(range, loader)
        {
        }

        /// <summary>
        /// Adds an <see cref="Hyperlink"/> at the end of specified collection.
        /// </summary>
        public Hyperlink Add() =>
            Insert(InsertLocation.End);

        /// <summary>
        /// Adds an <see cref="Hyperlink"/>.
        /// </summary>
        public Hyperlink Insert(InsertLocation location) =>
            InsertHyperlink(location, null, null, null, null, null);

        /// <summary>
        /// Adds an <see cref="Hyperlink"/> at the end of specified collection.
        /// </summary>
        public Hyperlink Add(string anchor, string text, string screenTip = null, string target = null) =>
            Insert(anchor, text, InsertLocation.End, screenTip, target);

        /// <summary>
        /// Adds an <see cref="Hyperlink"/>.
        /// </summary>
        public Hyperlink Insert(string anchor, string text, InsertLocation location, string screenTip = null, string target = null) =>
            InsertHyperlink(location, null, anchor, screenTip, target, text);

        /// <summary>
        /// Adds an <see cref="Hyperlink"/> at the end of specified collection.
        /// </summary>
        public Hyperlink Add(Uri address, string anchor, string text, string screenTip = null, string target = null) =>
            Insert(address, anchor, text, InsertLocation.End, screenTip, target);

        /// <summary>
        /// Adds an <see cref="Hyperlink"/>.
        /// </summary>
        public Hyperlink Insert(Uri address, string anchor, string text, InsertLocation location, string screenTip = null, string target = null) =>
            InsertHyperlink(location, address, anchor, screenTip, target, text);

        /// <summary>
        /// The hyperlink is inserted before its properties are set, and null arguments are stored
        /// as values too.
        /// </summary>
        private Hyperlink InsertHyperlink(InsertLocation location, Uri address = null, string anchor = null, string screenTip = null, string target = null, string text = null)
        {
            var hyperlink = InsertItem(new Hyperlink(Range.Body), location);
            hyperlink.Address = address;
            hyperlink.Anchor = anchor;
            hyperlink.ScreenTip = screenTip;
            hyperlink.Target = target;
            // With null text the hyperlink is left empty. Empty text still creates a run holding
            // an empty Text.
            if (text != null)
            {
                var run = new Run(Range.Body);
                // Apply the style used by Word.
                run.Style = Range.Document.Styles[BuiltInStyleId.Hyperlink];
                // The run goes inside the hyperlink and the text inside the run; this nesting is
                // what makes the text part of the link.
                run.InsertAt(hyperlink, InsertLocation.End, addParaMark: false, isStart: false);
                new Text(Range.Body, text).InsertAt(run, InsertLocation.End, addParaMark: false, isStart: false);
            }
            return hyperlink;
        }

        /// <summary>
        /// Tests insertion with a detached hyperlink, so the collection is never changed.
        /// </summary>
        internal bool TryInsert(InsertLocation location, out Exception exception)
        {
            return CanInsertItem(new Hyperlink(Range.Body), location, out exception);
        }
    }
}
