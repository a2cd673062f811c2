namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the write protection options of a workbook (its file sharing settings): a
    /// workbook can recommend opening read-only, and a password can be required to save it, with
    /// the name of the user who reserved it.
    /// </summary>
    public class WriteProtection
    {
        private readonly IWorkbookDocument document;

        internal WriteProtection(IWorkbookDocument document)
        {
            this.document = document;
        }

        private DocumentProtection Settings => document.Names;

        /// <summary>
        /// Gets or sets whether the workbook is recommended to be opened read-only.
        /// </summary>
        public bool ReadOnlyRecommended
        {
            get { return Settings.Option1; }
            set { Settings.Option1 = value; }
        }

        /// <summary>
        /// Gets or sets the name of the user who reserved the workbook for writing.
        /// </summary>
        public string WriteReservedBy
        {
            get { return Settings.Author; }
            set { Settings.Author = value; }
        }

        /// <summary>
        /// Gets whether a password is required to save the workbook.
        /// </summary>
        public bool WriteProtected => Settings.Option2;

        /// <summary>
        /// Sets the password required to save the workbook; a null or empty password removes it.
        /// Only its salted hash is kept.
        /// </summary>
        public string WritePassword
        {
            set
            {
                DocumentProtection settings = Settings;
                if (string.IsNullOrEmpty(value))
                {
                    settings.Option2 = false;
                    settings.LegacyHash = null;
                    settings.HashValue = null;
                    settings.SaltValue = null;
                    return;
                }
                settings.SetPassword(value);
                settings.Option2 = true;
            }
        }

        /// <summary>
        /// Returns whether the password is the one required to save the workbook.
        /// </summary>
        public bool ValidatePassword(string password)
        {
            return Settings.Option2 && Settings.VerifyPassword(password);
        }
    }
}
