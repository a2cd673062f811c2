using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Word.DataObject;
using GrapeCity.Documents.Word.OpenXmlSchema;
using System;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents the action settings of a hyperlink.
    /// </summary>
    public class HyperlinkOnAction : FormattingBag
    {
        #region Internal

        private string _baseKey;
        #endregion
        /// <summary>
        /// The detail prefix goes to the base class, while baseKey overrides BaseKey. This lets one
        /// class serve under different keys.
        /// </summary>
        internal HyperlinkOnAction(IFormattingSource formatOwner, string detailKeyPrefix, string baseKey) : base(formatOwner, detailKeyPrefix)
        {
            _baseKey = baseKey;
        }
        #region Public API

        /// <summary>
        /// Sets or gets the address to the resource pointed to by the hyperlink.
        /// </summary>
        /// <remarks>
        /// Set the Anchor property to specify a bookmark name in the document to which the hyperlink should jump.
        /// </remarks>
        public Uri Address
        {
            get => GetPropertyFormatting<Uri>(null, nameof(Address));
            set
            {
                SetPropertyFormatting(value, nameof(Address));
                // Clears the cached address so it cannot disagree with the new Address.
                CachedAddress = null;
            }
        }

        /// <summary>
        /// Gets or sets the action to be taken when the hyperlink is clicked.
        /// </summary>
        public string Action
        {
            get => GetPropertyFormatting<string>(null, nameof(Action));
            set => SetPropertyFormatting(value, nameof(Action));
        }

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether the hyperlink will be highlighted when clicked.
        /// </summary>
        public bool HighlightClick
        {
            get => GetPropertyFormatting<bool>(false, nameof(HighlightClick));
            set => SetPropertyFormatting(value, nameof(HighlightClick));
        }

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether the hyperlink has been clicked.
        /// </summary>
        public bool Viewed
        {
            // Unlike Hyperlink.Viewed, an unset value here reads as true.
            get => GetPropertyFormatting<bool>(true, nameof(Viewed));
            set => SetPropertyFormatting(value, nameof(Viewed));
        }

        /// <summary>
        /// Gets or sets the target in which the document will be loaded.
        /// </summary>
        public string Target
        {
            get => GetPropertyFormatting<string>(null, nameof(Target));
            set => SetPropertyFormatting(value, nameof(Target));
        }

        /// <summary>
        /// Gets or sets the URL to navigate to if the Address can not be found.
        /// </summary>
        public string InvalidUrl
        {
            get => GetPropertyFormatting<string>(null, nameof(InvalidUrl));
            set => SetPropertyFormatting(value, nameof(InvalidUrl));
        }

        /// <summary>
        /// Gets or sets the ScreenTip that appears when the mouse pointer is held over the hyperlink.
        /// </summary>
        public string ScreenTip
        {
            get => GetPropertyFormatting<string>(null, nameof(ScreenTip));
            set => SetPropertyFormatting(value, nameof(ScreenTip));
        }

        protected internal override string BaseKey => _baseKey;

        #endregion

        #region Internal API

        internal string CachedAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Stop playing any existing sound before this hyperlink is navigated to.
        /// </summary>
        internal bool StopSound
        {
            get => GetPropertyFormatting<bool>(false, nameof(StopSound));
            set => SetPropertyFormatting(value, nameof(StopSound));
        }

        /// <summary>
        /// Sound to play when the hyperlink is clicked or the underlying document is navigated to.
        /// </summary>
        internal ClonedElement Sound
        {
            get => GetPropertyFormatting<ClonedElement>(null, nameof(Sound));
            set => SetPropertyFormatting(value, nameof(Sound));
        }

        /// <summary>
        /// Stored under its own key instead of nameof, so it does not collide with other extension
        /// lists in the same bag.
        /// </summary>
        internal ClonedElement ExtensionList
        {
            get => GetPropertyFormatting<ClonedElement>(null, "HyperlinkOnExtensionList");
            set => SetPropertyFormatting(value, "HyperlinkOnExtensionList");
        }
        #region Settings

        /// <summary>
        /// These report whether a value is stored directly, which lets unset properties be told
        /// apart from ones set to their defaults.
        /// </summary>
        internal bool HasAction => HasDirectPropertyFormatting("HasDirectAction");

        internal bool HasAddress => HasDirectPropertyFormatting("HasDirectAddress");

        internal bool HasViewed => HasDirectPropertyFormatting("HasDirectViewed");

        internal bool HasStopSound => HasDirectPropertyFormatting("HasDirectStopSound");

        internal bool HasHighlightClick => HasDirectPropertyFormatting("HasDirectHighlightClick");

        internal bool HasTarget => HasDirectPropertyFormatting("HasDirectTarget");

        internal bool HasInvalidUrl => HasDirectPropertyFormatting("HasDirectInvalidUrl");

        internal bool HasScreenTip => HasDirectPropertyFormatting("HasDirectScreenTip");

        #endregion

        #endregion
    }
}
