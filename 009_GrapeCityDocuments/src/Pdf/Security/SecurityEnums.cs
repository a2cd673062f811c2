namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>What became of the decryption of a loaded document.</summary>
    public enum DecryptionStatus
    {
        NotEncrypted,
        Success,
        Failed,
    }

    /// <summary>The cipher of a standard security handler of revision 4.</summary>
    public enum EncryptionAlgorithm
    {
        RC4,
        AES,
    }

    /// <summary>Printing allowed by a standard security handler.</summary>
    public enum PrintingPermissions
    {
        No,
        /// <summary>The same as No.</summary>
        Disabled = No,
        LowResolutionPrint,
        HighResolutionPrint,
    }

    /// <summary>Changes allowed by a standard security handler.</summary>
    public enum EditingPermissions
    {
        No,
        /// <summary>Inserting, deleting and rotating pages.</summary>
        InsertOrDeletePages,
        /// <summary>Filling in form fields and signing.</summary>
        FillInFormFields,
        /// <summary>Comments and form fields.</summary>
        AddOrModifyTextAnnotations,
        /// <summary>Any change but page assembly.</summary>
        General,
    }
}
