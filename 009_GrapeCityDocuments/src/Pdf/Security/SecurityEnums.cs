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

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>Which certificates of a signature get their verification data in the document security store.</summary>
    public enum CertificatesSet
    {
        /// <summary>The signing certificate only.</summary>
        DocumentCertificate,
        /// <summary>Every certificate of the chain of the signing certificate.</summary>
        WholeSigningChain,
    }

    /// <summary>The revocation data added for a certificate to the document security store.</summary>
    public enum VerificationInfoType
    {
        /// <summary>OCSP responses.</summary>
        OCSP,
        /// <summary>Certificate revocation lists.</summary>
        CRL,
        /// <summary>Both OCSP responses and revocation lists.</summary>
        OCSP_AND_CRL,
        /// <summary>OCSP responses, and revocation lists where no OCSP response can be had.</summary>
        OCSP_OPTIONAL_CRL,
    }
}
