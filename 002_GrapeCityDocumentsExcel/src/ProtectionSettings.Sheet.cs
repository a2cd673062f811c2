namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's protection (sheetProtection) under the names the public worksheet reads it by: the
    /// fields keep the element's attributes in their order (the third field is
    /// "sheet", ProtectWindows whether a password or hash is set). IsProtected the sheet flag,
    /// Enabled the second field, which the readers set to mirror the sheet flag and the public
    /// worksheet sets with it on worksheets only (not chart sheets), HasPassword whether a password
    /// protects it, and Unprotect() the protection taken off (every field back to its first value).
    /// </summary>
    internal partial class ProtectionSettings
    {
        public bool IsProtected
        {
            get => this.AllowFormatCells;
            set => this.AllowFormatCells = value;
        }

        public bool Enabled
        {
            get => this.IsPasswordSet;
            set => this.IsPasswordSet = value;
        }

        public bool HasPassword
        {
            get => this.ProtectWindows;
            set => this.ProtectWindows = value;
        }

        public void Unprotect()
        {
            this.Reset();
        }
    }
}
