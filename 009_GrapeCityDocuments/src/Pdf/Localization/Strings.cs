/*
 * Turns message keys into text for exceptions and logs. Each named property passes its own name as
 * the key to GetString, which asks a ResourceManager, created on first use, for the string in
 * Culture. When the lookup yields nothing, or the assembly turns out to have no such resources at
 * all, GetString returns the key instead. After the first missing-resources failure, no later
 * lookup tries the manager again. No call order is required, and the manager and the failure flag
 * are shared by all callers for the life of the process.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace GrapeCity.Documents.Pdf.Localization
{
    /// <summary>
    /// The messages of the PDF part, looked up by key in the assembly's
    /// "GrapeCity.Documents.Pdf.Localization.Strings" resources. Where no resource holds the
    /// key, the key itself is the message, so a log entry or exception still tells which one it is.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Created on the first read of ResourceManager and reused for every later lookup.
        /// </summary>
        private static ResourceManager s_ResourceManager;
        /// <summary>
        /// Set once GetString meets MissingManifestResourceException; from then on every call
        /// returns the key at once instead of repeating a lookup that is known to throw.
        /// </summary>
        private static bool s_NoResources;

        /// <summary>
        /// When this is null, ResourceManager.GetString uses the current UI culture of the thread,
        /// so a caller sets it only to force one language.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource's full name; otherwise the lookup
                // throws MissingManifestResourceException, which GetString turns into the key
                // fallback.
                if (s_ResourceManager == null)
                    s_ResourceManager = new ResourceManager("GrapeCity.Documents.Pdf.Localization.Strings", typeof(Strings).GetTypeInfo().Assembly);
                return s_ResourceManager;
            }
        }

        internal static string GetString(string key)
        {
            if (!s_NoResources)
            {
                try
                {
                    // A key that the resources lack gives null here rather than an exception, and
                    // falls through to returning the key.
                    var s = ResourceManager.GetString(key, Culture);
                    if (s != null)
                        return s;
                }
                catch (MissingManifestResourceException)
                {
                    // Only this exception disables lookups; any other exception from the manager
                    // passes to the caller.
                    s_NoResources = true;
                }
            }
            return key;
        }

        /// <summary>
        /// Each property looks the text up again on every read, so a change of Culture shows in the
        /// next read; with no resources, AcroformIsStream gives "AcroformIsStream".
        /// </summary>
        internal static string AcroformIsStream => GetString("AcroformIsStream");

        internal static string BitsPerComponentError => GetString("BitsPerComponentError");

        internal static string CannotSaveLinearized => GetString("CannotSaveLinearized");

        internal static string CannotSetEmbedModeBecauseFontWasAlreadyEmbedded => GetString("CannotSetEmbedModeBecauseFontWasAlreadyEmbedded");

        internal static string CannotSetPdfFontFormatBecauseFontsAlreadyEmbedded => GetString("CannotSetPdfFontFormatBecauseFontsAlreadyEmbedded");

        internal static string ColorSpace => GetString("ColorSpace");

        internal static string ContentNeedsToBeRead => GetString("ContentNeedsToBeRead");

        internal static string ExceptionN_DeviceNWithColorants => GetString("ExceptionN_DeviceNWithColorants");

        internal static string FieldFromDifferentDoc => GetString("FieldFromDifferentDoc");

        internal static string GcCollectionItemBelongsToAnotherCollection => GetString("GcCollectionItemBelongsToAnotherCollection");

        internal static string IncrementalUpdateRequiresOriginalData => GetString("IncrementalUpdateRequiresOriginalData");

        internal static string InvalidSaveStream => GetString("InvalidSaveStream");

        internal static string InvalidSignEmptyDocument => GetString("InvalidSignEmptyDocument");

        internal static string LayerDoesNotExist => GetString("LayerDoesNotExist");

        internal static string NumberOfComponents => GetString("NumberOfComponents");

        internal static string OutputIntentIccPreconditionFalse => GetString("OutputIntentIccPreconditionFalse");

        internal static string OutputStreamNotBeSameAsSourceStream => GetString("OutputStreamNotBeSameAsSourceStream");

        internal static string PageCollectionDocTypeNotSupported => GetString("PageCollectionDocTypeNotSupported");

        internal static string PdfCannotChangeEncryptHandlerWhenCloseAndReuse => GetString("PdfCannotChangeEncryptHandlerWhenCloseAndReuse");

        internal static string PdfCannotChangeEncryptHandlerWhenDecryptionFails => GetString("PdfCannotChangeEncryptHandlerWhenDecryptionFails");

        internal static string PdfSecurityExceptionDecryptionFailed => GetString("PdfSecurityExceptionDecryptionFailed");

        internal static string PdfSignatureLengthTooShort => GetString("PdfSignatureLengthTooShort");

        internal static string TextMapOutOfDate => GetString("TextMapOutOfDate");

        internal static string UnknownSecurityHandler => GetString("UnknownSecurityHandler");

        /// <summary>
        /// These properties work like the ones above: each looks up the key spelled exactly as the
        /// property's name, and yields that same text when no resource holds it.
        /// </summary>
        internal static string aj => GetString("aj");

        internal static string bf => GetString("bf");

        internal static string bh => GetString("bh");

        internal static string bk => GetString("bk");

        internal static string bo => GetString("bo");

        internal static string bq => GetString("bq");

        internal static string br => GetString("br");

        internal static string bu => GetString("bu");

        internal static string cd => GetString("cd");

        internal static string ch => GetString("ch");

        internal static string cn => GetString("cn");

        internal static string cp => GetString("cp");

        internal static string cr => GetString("cr");

        internal static string ct => GetString("ct");

        internal static string cu => GetString("cu");

        internal static string cx => GetString("cx");

        internal static string er => GetString("er");

        internal static string fq => GetString("fq");

        internal static string i => GetString("i");

        internal static string t => GetString("t");

        internal static string v => GetString("v");
    }
}
