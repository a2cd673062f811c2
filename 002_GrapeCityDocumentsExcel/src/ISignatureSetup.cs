using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the setup of a <see cref="ISignature"/>.
    /// </summary>
    public interface ISignatureSetup
    {
        /// <summary>
        /// Gets or sets whether to allow the signers to add comments in the Sign dialog.
        /// </summary>
        bool AllowComments{ get; set; }

        ///<summary>
        /// Gets the Id value which is a unique guid of the signature.
        /// </summary>
        Guid Id{ get; }

        /// <summary>
        /// Gets or sets whether to include the date in this signature.
        /// </summary>
        bool ShowSignDate{ get; set; }

        ///<summary>
        /// Gets or sets the Instructions for the signer.
        /// </summary>
        string SigningInstructions{ get; set; }

        ///<summary>
        /// Gets or sets the SuggestedSigner for this signature.  
        /// It is used to specify the name of users authorized to sign this signature.
        /// </summary>
        string SuggestedSigner{ get; set; }

        ///<summary>
        /// Gets or sets the E-Mail of the users authorized to sign this signature. 
        /// </summary>
        string SuggestedSignerEmail{ get; set; }
        
        ///<summary>
        /// Gets or sets the job title of the users authorized to sign.
        /// </summary>
        string SuggestedSignerLine2{ get; set; }
    }
}
