using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Word.DataObject;
using GrapeCity.Documents.Word.Fields;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents a hyperlink in a Word document.
    /// </summary>
    public class Hyperlink : ContentObject, IFormattingSource, IBrowsable<Hyperlink>
    {
        private readonly DocumentBase _document;
        private readonly HyperlinkFormatting _formatting;

        /// <summary>
        /// Gets the preceding <see cref="Hyperlink"/> object.
        /// </summary>
        [PublicApi]
        public Hyperlink Previous => ParentBody.FindPreviousContent<Hyperlink>(Start, null, MarkerType.End);

        /// <summary>
        /// Gets the next <see cref="Hyperlink"/> object.
        /// </summary>
        [PublicApi]
        public Hyperlink Next => ParentBody.FindNextContent<Hyperlink>(End, null, MarkerType.Start);

        /// <summary>
        /// Gets or sets the resource pointed to by the hyperlink.
        /// </summary>
        /// <remarks>
        /// The resource may be on an external system or on your system. 
        /// Set the Anchor property to specify a bookmark name in the document to which the hyperlink should jump.
        /// </remarks>
        public Uri Address
        {
            // Reads only this hyperlink's own properties, with null as the default when Address
            // was never set.
            get => _formatting.GetPropertyFormatting<Uri>(null, nameof(Address));
            set
            {
                _formatting.SetPropertyFormatting(value, nameof(Address));
                // Clears the cached address text so it cannot go stale against the new Address.
                CachedAddressText = null;
            }
        }

        /// <summary>
        /// Gets or sets the named location of the destination of the hyperlink.
        /// </summary>
        /// <remarks>
        /// Set the Address property to specify the resource loaded when this hyperlink is triggered.
        /// </remarks>
        public string Anchor
        {
            get => _formatting.GetPropertyFormatting<string>(null, nameof(Anchor));
            set => _formatting.SetPropertyFormatting(value, nameof(Anchor));
        }

        /// <summary>
        /// Gets or sets the screen tip string for the hyperlink.
        /// </summary>
        public string ScreenTip
        {
            get => _formatting.GetPropertyFormatting<string>(null, nameof(ScreenTip));
            set => _formatting.SetPropertyFormatting(value, nameof(ScreenTip));
        }

        /// <summary>
        /// Gets or sets the target in which the linked resource will be loaded.
        /// </summary>
        public string Target
        {
            get => _formatting.GetPropertyFormatting<string>(null, nameof(Target));
            set => _formatting.SetPropertyFormatting(value, nameof(Target));
        }

        /// <summary>
        /// Gets or sets the location of the destination of the hyperlink.
        /// </summary>
        public string Location
        {
            get => _formatting.GetPropertyFormatting<string>(null, nameof(Location));
            set => _formatting.SetPropertyFormatting(value, nameof(Location));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the hyperlink has been clicked.
        /// </summary>
        public bool Viewed
        {
            // An unset Viewed reads as false here, whereas HyperlinkOnAction defaults it to true.
            get => _formatting.GetPropertyFormatting<bool>(false, nameof(Viewed));
            set => _formatting.SetPropertyFormatting(value, nameof(Viewed));
        }

        /// <summary>
        /// Adds a <see cref="SimpleField"/> object at the end of the hyperlink's range.
        /// </summary>
        public SimpleField AddSimpleField(string code) => GetRange().SimpleFields.Add(code);

        /// <summary>
        /// Adds a <see cref="SimpleField"/> object at the end of the hyperlink's range.
        /// </summary>
        public SimpleField AddSimpleField(string code, string result) => GetRange().SimpleFields.Add(code, result);

        #region Insertion

        /// <summary>
        /// Adds a hyperlink at the end of the hyperlink's range.
        /// </summary>
        public Hyperlink AddHyperlink() => GetRange().Hyperlinks.Add();

        /// <summary>
        /// Adds a hyperlink at the end of the hyperlink's range.
        /// </summary>
        public Hyperlink AddHyperlink(string anchor, string text, string screenTip = null, string target = null) =>
           GetRange().Hyperlinks.Add(anchor, text, screenTip, target);

        /// <summary>
        /// Adds a hyperlink at the end of the hyperlink's range.
        /// </summary>
        public Hyperlink AddHyperlink(Uri address, string anchor, string text, string screenTip = null, string target = null) =>
            GetRange().Hyperlinks.Add(address, anchor, text, screenTip, target);

        /// <summary>
        /// Adds a <see cref="BidirectionalOverride"/> object at the end of the hyperlink's range.
        /// </summary>
        public BidirectionalOverride AddBidirectionalOverride() => GetRange().BidirectionalOverrides.Add();

        /// <summary>
        /// Adds a <see cref="BidirectionalOverride"/> object at the end of the hyperlink's range.
        /// </summary>
        public BidirectionalOverride AddBidirectionalOverride(BiDirection direction) => GetRange().BidirectionalOverrides.Add(direction);

        /// <summary>
        /// Adds a <see cref="OMathParagraph"/> object at the end of the hyperlink's range.
        /// </summary>
        public OMathParagraph AddOMathParagraph() => GetRange().OMathParagraphs.Add();

        /// <summary>
        /// Adds a <see cref="OMathParagraph"/> object at the end of the hyperlink's range.
        /// </summary>
        public OMathParagraph AddOMathParagraph(OMathBuiltInEquation equation) => GetRange().OMathParagraphs.Add(equation);

        /// <summary>
        /// Adds an <see cref="OMath"/> object at the end of the hyperlink's range.
        /// </summary>
        public OMath AddOMath() => GetRange().OMaths.Add();

        /// <summary>
        /// Adds an <see cref="OMath"/> object at the end of the hyperlink's range.
        /// </summary>
        public OMath AddOMath(OMathBuiltInEquation equation) => GetRange().OMaths.Add(equation);

        /// <summary>
        /// Adds a <see cref="Run"/> object at the end of the hyperlink's range.
        /// </summary>
        public Run AddRun() => GetRange().Runs.Add();

        /// <summary>
        /// Adds a <see cref="Run"/> object at the end of the hyperlink's range.
        /// </summary>
        public Run AddRun(string text) => GetRange().Runs.Add(text);

        /// <summary>
        /// Adds a <see cref="Run"/> object at the end of the hyperlink's range.
        /// </summary>
        public Run AddRun(Style style) => GetRange().Runs.Add(style);

        /// <summary>
        /// Adds a <see cref="Run"/> object at the end of the hyperlink's range.
        /// </summary>
        public Run AddRun(string text, Style style) => GetRange().Runs.Add(text, style);

        /// <summary>
        /// Adds a <see cref="Footnote"/> object at the end of the hyperlink's range.
        /// </summary>
        public Footnote AddFootnote(string text = null) => GetRange().Footnotes.Add(text);

        /// <summary>
        /// Adds a <see cref="Footnote"/> object at the end of the hyperlink's range.
        /// </summary>
        public Footnote AddFootnote(string text, string reference) => GetRange().Footnotes.Add(text, reference);

        /// <summary>
        /// Adds a <see cref="Footnote"/> object at the end of the hyperlink's range.
        /// </summary>
        public Footnote AddFootnote(string text, char referenceCharacter, string referenceFontName) => GetRange().Footnotes.Add(text, referenceCharacter, referenceFontName);

        /// <summary>
        /// Adds a <see cref="Endnote"/> object at the end of the hyperlink's range.
        /// </summary>
        public Endnote AddEndnote(string text = null) => GetRange().Endnotes.Add(text);

        /// <summary>
        /// Adds a <see cref="Endnote"/> object at the end of the hyperlink's range.
        /// </summary>
        public Endnote AddEndnote(string text, string reference) => GetRange().Endnotes.Add(text, reference);

        /// <summary>
        /// Adds a <see cref="Endnote"/> object at the end of the hyperlink's range.
        /// </summary>
        public Endnote AddEndnote(string text, char referenceCharacter, string referenceFontName) => GetRange().Endnotes.Add(text, referenceCharacter, referenceFontName);

        /// <summary>
        /// Adds a <see cref="ComplexField"/> object at the end of the hyperlink's range.
        /// </summary>
        public ComplexField AddComplexField(string code) => GetRange().ComplexFields.Add(code, (string)null);

        /// <summary>
        /// Adds a <see cref="ComplexField"/> object at the end of the hyperlink's range.
        /// </summary>
        public ComplexField AddComplexField(string code, string result) => GetRange().ComplexFields.Add(code, result);

        /// <summary>
        /// Adds a <see cref="ComplexField"/> object at the end of the hyperlink's range.
        /// </summary>
        public ComplexField AddComplexField(IFieldOptions options) => GetRange().ComplexFields.Add(options);

        /// <summary>
        /// Adds a <see cref="ContentControl"/> object to the hyperlink's range.
        /// </summary>
        /// <param name="type">The <see cref="ContentControlType"/> of the control to be added.</param>
        /// <param name="fillContent">Whether to fill the content with the default content.</param>
        public ContentControl AddContentControl(ContentControlType type, bool fillContent = true) => GetRange().ContentControls.Add(type, fillContent);

        #endregion

        internal Hyperlink(Body parent) : base(parent)
        {
            _document = parent.Document;
            // The empty base key is not used for lookup, because HyperlinkFormatting overrides
            // BaseKey to "Hyperlink".
            _formatting = new HyperlinkFormatting(this, string.Empty);
        }

        /// <summary>
        /// The source's directly set properties are copied into the new hyperlink's own property
        /// dictionary.
        /// </summary>
        internal Hyperlink(Body parent, Hyperlink source) : base(parent)
        {
            _document = parent.Document;
            _formatting = new HyperlinkFormatting(this, string.Empty);
            ((IFormattingSource)source).CopyFrom(this);
        }

        #region Content

        /// <summary>
        /// Child kinds a hyperlink may contain; it is inline, so only inline content and paragraph
        /// markers belong here.
        /// </summary>
        private static readonly Type[] ContentCollection = new Type[] {
            typeof(Paragraph),
            typeof(SimpleField),
            typeof(Hyperlink),
            typeof(ControlContent),
            typeof(BidirectionalOverride),
            typeof(OMath),
            typeof(OMathElement),
        };

        /// <summary>
        /// Content controls inside a hyperlink are limited to the inline level.
        /// </summary>
        private static readonly ContentControlLevel[] Levels = new ContentControlLevel[] { ContentControlLevel.Inline };

        internal override ContentKind ObjectKind => ContentKind.Hyperlink;
        internal override Type[] ChildTypes => ContentCollection;
        internal override ContentControlLevel[] ContentControlLevels => Levels;

        #endregion

        internal string CachedAddressText
        {
            get;
            set;
        }

        internal override bool IsBlockContainer => false;

        internal override ContentObject AsContentObject() => this;

        internal override ContentCategory Category => ContentCategory.Inline;

        internal override ContentObject CloneInto(Body body)
        {
            var clone = new Hyperlink(body, this);
            // The cached address text is not part of the formatting properties, so it is copied
            // separately.
            clone.CachedAddressText = CachedAddressText;
            return clone;
        }

        #region Equals

        /// <summary>
        /// Each property compares equal only if both sides either set it directly or leave it
        /// unset. An unset value never equals a set one, even when the set value matches the
        /// default.
        /// </summary>
        internal override bool MatchesContent(ContentObject other)
        {
            var otherHyperlink = other as Hyperlink;
            if (otherHyperlink == null)
                return false;

            if (HasAddress != otherHyperlink.HasAddress)
                return false;
            if (HasAddress && !Address.Equals(otherHyperlink.Address))
                return false;

            if (HasAnchor != otherHyperlink.HasAnchor)
                return false;
            if (HasAnchor && !Anchor.Equals(otherHyperlink.Anchor))
                return false;

            if (HasScreenTip != otherHyperlink.HasScreenTip)
                return false;
            if (HasScreenTip && !ScreenTip.Equals(otherHyperlink.ScreenTip))
                return false;

            if (HasTarget != otherHyperlink.HasTarget)
                return false;
            if (HasTarget && !Target.Equals(otherHyperlink.Target))
                return false;

            if (HasLocation != otherHyperlink.HasLocation)
                return false;
            if (HasLocation && !Location.Equals(otherHyperlink.Location))
                return false;

            if (HasViewed != otherHyperlink.HasViewed)
                return false;
            if (HasViewed && !Viewed.Equals(otherHyperlink.Viewed))
                return false;

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return MatchesContent((Hyperlink)obj);
        }
        /// <summary>
        /// Uses the same directly-set checks as MatchesContent, so hyperlinks that compare equal
        /// get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (HasAddress)
                hash = HashCombiner.Combine(Address, hash);
            if (HasAnchor)
                hash = HashCombiner.Combine(Anchor, hash);
            if (HasScreenTip)
                hash = HashCombiner.Combine(ScreenTip, hash);
            if (HasTarget)
                hash = HashCombiner.Combine(Target, hash);
            if (HasLocation)
                hash = HashCombiner.Combine(Location, hash);
            if (HasViewed)
                hash = HashCombiner.Combine(Viewed, hash);
            return HashCombiner.Combine(hash, base.GetHashCode());
        }

        #endregion

        internal class HyperlinkFormatting : FormattingBag
        {
            internal HyperlinkFormatting(IFormattingSource formatOwner, string baseKey)
                : base(formatOwner, baseKey)
            {
            }

            internal static string Key => "Hyperlink";
            protected internal override string BaseKey => Key;
        }

        /// <summary>
        /// The "HasDirect" keys check whether a value was stored on this hyperlink itself, not
        /// whether it differs from the default.
        /// </summary>
        internal bool HasAddress => _formatting.HasDirectPropertyFormatting("HasDirectAddress");

        internal bool HasAnchor => _formatting.HasDirectPropertyFormatting("HasDirectAnchor");

        internal bool HasScreenTip => _formatting.HasDirectPropertyFormatting("HasDirectScreenTip");

        internal bool HasTarget => _formatting.HasDirectPropertyFormatting("HasDirectTarget");

        internal bool HasLocation => _formatting.HasDirectPropertyFormatting("HasDirectLocation");

        internal bool HasViewed => _formatting.HasDirectPropertyFormatting("HasDirectViewed");

        DocumentBase IFormattingSource.Document => _document;

        #region IProperties

        System.Collections.Generic.Dictionary<string, object> _properties;
        /// <summary>
        /// The dictionary is created on first access, so a hyperlink with no properties keeps it
        /// null.
        /// </summary>
        Dictionary<string, object> IFormattingSource.Properties =>
            _properties ?? (_properties = new Dictionary<string, object>());

        /// <summary>
        /// With a null or empty prefix, this reports whether any property at all is set.
        /// </summary>
        bool IFormattingSource.HasDirectFormatting(string detailKeyPrefix)
        {
            if (_properties == null || _properties.Count == 0)
                return false;

            if (string.IsNullOrEmpty(detailKeyPrefix))
                return true;

            detailKeyPrefix = FormattingBag.MapKeyPrefix(detailKeyPrefix);
            foreach (var key in _properties.Keys)
            {
                if (key.StartsWith(detailKeyPrefix))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies from this object into the target. Existing target keys not present here are kept.
        /// </summary>
        void IFormattingSource.CopyFrom(IFormattingSource target)
        {
            if (!((IFormattingSource)this).HasDirectFormatting(null))
                return;

            var sd = ((IFormattingSource)this).Properties;
            var td = target.Properties;
            foreach (var key in sd.Keys)
            {
                FormattingBag.copyDetailAndKeyId(sd, td, key);
            }
        }

        T IFormattingSource.GetValue<T>(string baseKey, T defaultValue)
        {
            int _;
            return ((IFormattingSource)this).TryGetValue<T>(baseKey, defaultValue, out _);
        }

        /// <summary>
        /// Properties come only from this object and no style chain is involved. Level 0 means set
        /// directly, and int.MaxValue means not found.
        /// </summary>
        T IFormattingSource.TryGetValue<T>(string baseKey, T defaultValue, out int styleHierarchyLevel)
        {
            if (_properties != null && _properties.ContainsKey(baseKey))
            {
                styleHierarchyLevel = 0;
                return (T)_properties[baseKey];
            }

            styleHierarchyLevel = int.MaxValue;
            return defaultValue;
        }

        /// <summary>
        /// The prefix is used as given here, unlike HasDirectFormatting, which maps it first.
        /// </summary>
        Dictionary<string, object> IFormattingSource.GetProperties(string detailKeyPrefix)
        {
            var result = new Dictionary<string, object>();
            if (_properties != null)
            {
                foreach (var key in _properties.Keys)
                {
                    if (key.StartsWith(detailKeyPrefix))
                        result[key] = _properties[key];
                }
            }
            return result;
        }

        void IFormattingSource.SetProperty(string detailKey, object value)
        {
            ((IFormattingSource)this).Properties[detailKey] = value;
        }

        void IFormattingSource.RemoveProperty(string detailKey)
        {
            ((IFormattingSource)this).Properties.Remove(detailKey);
        }

        int IFormattingSource.GetIndex(string detailKey)
        {
            return (_properties != null && _properties.ContainsKey(detailKey)) ? 0 : int.MaxValue;
        }

        IFormattingSource IFormattingSource.GetChild(string detailKey)
        {
            return (_properties != null && _properties.ContainsKey(detailKey)) ? this : null;
        }

        #endregion
    }
}
