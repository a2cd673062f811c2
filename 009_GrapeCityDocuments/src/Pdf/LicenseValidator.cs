using System;
using System.ComponentModel;
using System.Reflection;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The licence state of a document. A licence key is a signed licence that only the
    /// publisher's key can verify; this build carries no such key, so no key passes and every
    /// document keeps the trial behaviour: the notice drawn on its pages.
    /// </summary>
    internal sealed class LicenseValidator
    {
        /// <summary>The notice drawn on the pages of a document without a valid licence.</summary>
        private const string TrialNotice = "Unlicensed copy: created for evaluation only.";
        private const string InvalidKeyNotice = "Invalid license key: created for evaluation only.";

        private readonly string m_Key;

        public LicenseValidator(string licenseKey, Assembly callingAssembly)
        {
            m_Key = licenseKey;
            CallingAssembly = callingAssembly;
            IsValid = LicenseHelper.VerifyKey(licenseKey);
        }

        public Assembly CallingAssembly { get; }

        /// <summary>True when a valid licence key was given.</summary>
        public bool IsValid { get; }

        /// <summary>The most pages a loaded document keeps (no limit).</summary>
        public int d => EldeRaDocument.UnlimitedObjectLimit;

        /// <summary>
        /// The notice for the pages (null when licensed): on every page, telling apart a missing
        /// key from one that did not pass.
        /// </summary>
        public string GetWatermarkText(out bool firstPageOnly)
        {
            firstPageOnly = false;
            if (IsValid)
                return null;
            return string.IsNullOrEmpty(m_Key) ? TrialNotice : InvalidKeyNotice;
        }
    }

    /// <summary>
    /// Where a licence key comes from and whether it passes.
    /// </summary>
    internal static class LicenseHelper
    {
        /// <summary>True when the code runs in a designer rather than in an application.</summary>
        public static bool IsDesignTime(Assembly callingAssembly, bool checkProcess)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;
            if (!checkProcess)
                return false;
            var name = AppDomain.CurrentDomain.FriendlyName ?? string.Empty;
            return name.IndexOf("devenv", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("XDesProc", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Which of the two stored keys (design time or run time) the calling assembly sets.</summary>
        public static bool GetLicenseVersion(Assembly callingAssembly, bool checkProcess) => IsDesignTime(callingAssembly, checkProcess);

        /// <summary>
        /// A signed licence key is verified with the publisher's public key, which this build
        /// does not carry: no key passes.
        /// </summary>
        internal static bool VerifyKey(string key) => false;

        /// <summary>Checks a key being set: none (null or empty) is allowed, a key that does not pass is refused.</summary>
        public static void ValidateLicenseKey(bool designTime, string key, bool throwOnError)
        {
            if (string.IsNullOrEmpty(key) || VerifyKey(key))
                return;
            if (throwOnError)
                throw new ArgumentException("The license key is not valid.", nameof(key));
        }

        /// <summary>
        /// Checks the key a document is made with: with no key the document runs as a trial;
        /// a key that does not pass leaves it a trial too (the notice tells which).
        /// </summary>
        public static void CheckLicense(bool designTime, string key, bool allowTrial)
        {
            if (!allowTrial && !VerifyKey(key))
                throw new InvalidOperationException("A valid license key is required.");
        }
    }
}
