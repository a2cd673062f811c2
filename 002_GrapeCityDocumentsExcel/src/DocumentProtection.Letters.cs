namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The names the workbook part's reader and writer use for the file sharing settings (the
    /// fileSharing element): e readOnlyRecommended, i write protected (a reservation password is
    /// set), l userName, k the legacy reservation password, j algorithmName, g hashValue,
    /// h saltValue, f spinCount, m whether nothing is set (no element is written).
    /// </summary>
    internal partial class DocumentProtection
    {
        public bool e { get { return Option1; } set { Option1 = value; } }

        public bool i { get { return Option2; } set { Option2 = value; } }

        public string l { get { return author; } set { author = value; } }

        public string k { get { return LegacyHash; } set { LegacyHash = value; } }

        public string j { get { return AlgorithmName; } set { AlgorithmName = value; } }

        public string g { get { return HashValue; } set { HashValue = value; } }

        public string h { get { return SaltValue; } set { SaltValue = value; } }

        public int f { get { return SpinCount; } set { SpinCount = value; } }

        public bool m => IsDefault;
    }
}
