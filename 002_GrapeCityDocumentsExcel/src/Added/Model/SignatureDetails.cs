namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The details a signer gives when signing a workbook (ISignature.Sign): the signer's role and
    /// address, the purpose of the signature (commitment type) and comments. The system and
    /// certificate details of a signature are read from the signature itself
    /// (IReadOnlySignatureDetails).
    /// </summary>
    public class SignatureDetails
    {
        /// <summary>Gets or sets the first line of the signer's address.</summary>
        public string Address1 { get; set; }

        /// <summary>Gets or sets the second line of the signer's address.</summary>
        public string Address2 { get; set; }

        /// <summary>Gets or sets the signer's city.</summary>
        public string City { get; set; }

        /// <summary>Gets or sets the signer's state or province.</summary>
        public string StateOrProvince { get; set; }

        /// <summary>Gets or sets the signer's postal code.</summary>
        public string PostalCode { get; set; }

        /// <summary>Gets or sets the signer's country or region.</summary>
        public string CountryName { get; set; }

        /// <summary>Gets or sets the role or title the signer claims.</summary>
        public string ClaimedRole { get; set; }

        /// <summary>Gets or sets the purpose of the signature (e.g. "Approved this document").</summary>
        public string CommitmentTypeDescription { get; set; }

        /// <summary>Gets or sets the qualifier of the commitment type.</summary>
        public string CommitmentTypeQualifier { get; set; }

        /// <summary>Gets or sets the signer's comments.</summary>
        public string SignatureComments { get; set; }
    }
}
