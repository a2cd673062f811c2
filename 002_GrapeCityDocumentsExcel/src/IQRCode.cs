namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Interface representing the QRCode object.
    /// </summary>
    public interface IQRCode : IBarcode
    {
        /// <summary>
        /// Represents the error correction level setting.
        /// </summary>
        ErrorCorrectionLevel ErrorCorrectionLevel
        {
            // Every member of this interface is get-only, so a QR code's settings cannot be
            // changed through it.
            get;
        }

        /// <summary>
        /// Represents the model setting of the two-dimensional code.
        /// </summary>
        int Model

        {
            // No range is enforced here for the model number; any limits belong to the
            // implementing class.
            get;
        }

        /// <summary>
        /// Represents the version setting of the two-dimensional code.
        /// </summary>
        int Version
        {
            get;
        }

        /// <summary>
        /// Represents the mask setting of the two-dimensional code.
        /// </summary>
        int Mask
        {
            get;
        }

        /// <summary>
        /// Represents the connection setting of the two-dimensional code.
        /// </summary>
        bool Connection
        {
            get;
        }

        /// <summary>
        /// Represents the number of the connection setting of the two-dimensional code.
        /// </summary>
        int ConnectionNo
        {
            // Connection and ConnectionNo are separate getters, and nothing here ties the number
            // to the flag.
            get;
        }

        /// <summary>
        /// Represents the character code setting of the two-dimensional code.
        /// </summary>
        string CharCode
        {
            get;
        }

        /// <summary>
        /// Represents the character set setting of the two-dimensional code.
        /// </summary>
        string CharSet
        {
            // CharSet and CharCode are independent strings, and either may be empty or null.
            get;
        }
    }

}
