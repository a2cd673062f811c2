using System.Runtime.CompilerServices;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A group of properties kept in the property store of the object that owns them (a hyperlink's
    /// action, a shape's settings). Each property is stored under a detail key made of the bag's
    /// prefix, its base key and the property's name, e.g. "HyperlinkOnClick.Address".
    /// </summary>
    public abstract class FormattingBag
    {
        internal const char KeySeparator = '.';

        private readonly IFormattingSource _owner;
        private readonly string _detailKeyPrefix;

        internal FormattingBag(IFormattingSource formatOwner, string detailKeyPrefix)
        {
            _owner = formatOwner;
            _detailKeyPrefix = detailKeyPrefix ?? string.Empty;
        }

        /// <summary>
        /// Gets the key under which the bag's kind of properties is stored.
        /// </summary>
        protected internal abstract string BaseKey { get; }

        /// <summary>
        /// Gets the detail key of a property of this bag.
        /// </summary>
        private string DetailKey(string name)
        {
            var key = BaseKey + KeySeparator + name;
            return _detailKeyPrefix.Length == 0 ? key : _detailKeyPrefix + KeySeparator + key;
        }

        /// <summary>
        /// Reads a property from the owner's store; the default when it was never set.
        /// </summary>
        internal T GetPropertyFormatting<T>(T defaultValue, [CallerMemberName] string name = "")
        {
            return _owner.TryGetValue(DetailKey(name), defaultValue, out _);
        }

        /// <summary>
        /// Stores a property in the owner's store; a null value is stored too, and reads back as null.
        /// </summary>
        internal void SetPropertyFormatting<T>(T value, [CallerMemberName] string name = "")
        {
            _owner.SetProperty(DetailKey(name), value);
        }

        /// <summary>
        /// Tells whether a property was set on the owner itself. The key is the property's name, or
        /// the name after "HasDirect" ("HasDirectAddress" asks for Address).
        /// </summary>
        internal bool HasDirectPropertyFormatting(string key)
        {
            const string marker = "HasDirect";
            if (key.StartsWith(marker))
                key = key.Substring(marker.Length);
            return _owner.GetIndex(DetailKey(key)) == 0;
        }
    }
}
