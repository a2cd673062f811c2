/*
 * Resolves the imaging messages through a ResourceManager created on first use, for the current
 * Culture, and falls back to the key itself. Each property passes a fixed key to GetString, so
 * every read does a fresh lookup under the culture set at that moment.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace GrapeCity.Documents.Imaging.Localization
{
    /// <summary>
    /// The messages of the imaging part, looked up by key in the assembly's
    /// "GrapeCity.Documents.Imaging.Localization.Strings" resources. Where no resource holds the
    /// key, the key itself is the message, so an exception still tells which one it is.
    /// </summary>
    internal static class Strings
    {
        private static ResourceManager s_ResourceManager;
        /// <summary>
        /// Set once the resources prove missing, so later lookups return the key at once.
        /// </summary>
        private static bool s_NoResources;

        /// <summary>
        /// When this is null, ResourceManager uses the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and kept for later calls.
                if (s_ResourceManager == null)
                    s_ResourceManager = new ResourceManager("GrapeCity.Documents.Imaging.Localization.Strings", typeof(Strings).GetTypeInfo().Assembly);
                return s_ResourceManager;
            }
        }

        internal static string GetString(string key)
        {
            if (!s_NoResources)
            {
                try
                {
                    // A key with no resource in any culture gives null and falls through to
                    // returning the key.
                    var s = ResourceManager.GetString(key, Culture);
                    if (s != null)
                        return s;
                }
                catch (MissingManifestResourceException)
                {
                    // Only a missing resource set turns lookups off; any other exception
                    // propagates to the caller.
                    s_NoResources = true;
                }
            }
            return key;
        }

        internal static string BitmapCleared => GetString("BitmapCleared");

        internal static string BitmapHasNoImage => GetString("BitmapHasNoImage");

        internal static string MaskSizeMismatch => GetString("MaskSizeMismatch");

        internal static string NoImage => GetString("NoImage");

        internal static string NoImageInGca => GetString("NoImageInGca");

        internal static string PbgraImageNotOpaque => GetString("PbgraImageNotOpaque");

        internal static string StringWasOutOfRange => GetString("StringWasOutOfRange");

        internal static string TransPremult => GetString("TransPremult");

        internal static string TranslucentBitmapsMustNotBePremultiplied => GetString("TranslucentBitmapsMustNotBePremultiplied");

        /// <summary>
        /// The keys from here on are passed as they stand; without a matching resource, the message
        /// is that key.
        /// </summary>
        internal static string PremultipliedNotOpaque => GetString("ab");

        internal static string BackgroundIsTarget => GetString("go");

        internal static string BackgroundSizeMismatch => GetString("gp");

        internal static string TransparencyMaskSizeMismatch => GetString("gq");

        internal static string UpdatedPixelMaskSizeMismatch => GetString("gr");

        internal static string PaletteIndexOutOfRange => GetString("h");

        internal static string NoTargetBitmap => GetString("q");

        internal static string BackgroundHasNoImage => GetString("r");
    }
}
