using System;
using System.Reflection;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the licence validator checks (LicenseManager's holder): the key set by
    /// Workbook.SetLicenseKey, the product and host the key must name, and the notice that the key
    /// changed (the validator checks it again then).
    /// </summary>
    internal interface LicenseBase
    {
        event EventHandler StatusChanged;

        string LicenseKey { get; }

        string ProductId { get; }

        string Host { get; }
    }

    /// <summary>The name and value of the key record a licence is read from.</summary>
    internal sealed class KeyInfo
    {
        public KeyInfo(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    /// <summary>The publisher's RSA public key (modulus and exponent, base64) a signed licence is verified with.</summary>
    internal sealed class PublicKeyInfo
    {
        public PublicKeyInfo(string modulus, string exponent)
        {
            this.Modulus = modulus;
            this.Exponent = exponent;
        }

        public string Modulus { get; }

        public string Exponent { get; }
    }

    /// <summary>
    /// What a validation found: the licence's status (oo: a invalid or not given, b evaluation,
    /// c licensed), the licensee it names (or; empty when the key names nobody), whether it has
    /// expired (op) and the days it runs from the validation day (oq; none: no end date).
    /// </summary>
    internal sealed class LicenseInfo
    {
        public LicenseStatus oo;

        public string or;

        public bool op;

        public int? oq;
    }

    /// <summary>
    /// Checks the holder's licence key whenever it changes and reports the result to the holder.
    /// A key is a licence signed by the publisher, which only the publisher's format and key can
    /// verify; this build does not carry the licence format, so no key passes: with no key the
    /// workbook runs as an evaluation (the holder keeps status b, and the evaluation behaviour of
    /// the manager applies), and a key that does not pass is reported invalid. Trusted callers are
    /// not let through either.
    /// </summary>
    internal sealed class LicenseValidator
    {
        private readonly LicenseBase holder;
        private readonly Func<string, KeyInfo> keyInfo;
        private readonly Func<string, PublicKeyInfo> publicKey;
        private readonly Action<bool, Func<LicenseInfo>> onValidated;
        private readonly Func<Assembly, bool> isTrusted;

        public LicenseValidator(LicenseBase holder, Func<string, KeyInfo> keyInfo, Func<string, PublicKeyInfo> publicKey,
            Action<bool, Func<LicenseInfo>> onValidated, Func<Assembly, bool> isTrusted)
        {
            this.holder = holder;
            this.keyInfo = keyInfo;
            this.publicKey = publicKey;
            this.onValidated = onValidated;
            this.isTrusted = isTrusted;
            holder.StatusChanged += (sender, e) => this.Validate();
            this.Validate();
        }

        /// <summary>
        /// Checks the current key: none gives a result of status a, which leaves the holder at
        /// evaluation; a key that does not verify gives status b naming nobody, which the holder
        /// marks invalid.
        /// </summary>
        public void Validate()
        {
            string key = this.holder.LicenseKey;
            if (string.IsNullOrEmpty(key))
            {
                this.onValidated(false, () => new LicenseInfo { oo = LicenseStatus.a });
                return;
            }
            bool verified = this.Verify(key);
            this.onValidated(verified, () => new LicenseInfo { oo = verified ? LicenseStatus.c : LicenseStatus.b });
        }

        /// <summary>
        /// Whether a key is a licence for this product signed with the publisher's key. The licence
        /// record's format is not part of this build, so no key is verified.
        /// </summary>
        private bool Verify(string key)
        {
            return false;
        }
    }
}
