/*
 * Keeps a document's encryption state: the handler that decrypted what was read, the handler that
 * will encrypt on save, and the decryption status. SetEncryptOptions turns an EncryptOptions
 * object into a standard security handler and stores it through the EncryptHandler setter. The
 * same guards therefore apply whether the caller passes options or a ready handler. Reset clears
 * both handlers and the status. SecurityHandlerBase.ReportUnsupported sets the status to Failed,
 * which then blocks changes to the encrypt handler.
 */
using System;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>
    /// Represents methods and properties relating to the handling of encrypted documents.
    /// </summary>
    public class Security
    {
        private EldeRaDocument ownerDoc;
        internal SecurityHandlerBase DecryptionHandler;
        internal SecurityHandlerBase EncryptHandlerSlot;
        internal DecryptionStatus DecryptionState;

        internal Security(EldeRaDocument doc)
        {
            ownerDoc = doc;
        }

        internal void Reset()
        {
            DecryptionHandler = null;
            EncryptHandlerSlot = null;
            DecryptionState = DecryptionStatus.NotEncrypted;
        }

        /// <summary>
        /// Sets encrypt options.
        /// </summary>
        /// <param name="options">The <see cref="EncryptOptions"/> object that represents the options of encryption.</param>
        public void SetEncryptOptions(EncryptOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            // Declared as Rev4 because a Rev6 handler is assigned to it too. AES256 takes Rev6
            // with that handler's own algorithm and key length. AES128 and RC128 both take Rev4
            // with a 128-bit key and differ only in algorithm, so RC128 gives Rev4, RC4 and 128.
            StandardSecurityHandlerRev4 handler;
            if (options.EncryptionLevel == EncryptOptions.EncryptionLevelEnum.AES256)
            {
                handler = new StandardSecurityHandlerRev6();
            }
            else
            {
                handler = new StandardSecurityHandlerRev4();
                if (options.EncryptionLevel == EncryptOptions.EncryptionLevelEnum.RC128)
                {
                    handler.EncryptionAlgorithm = EncryptionAlgorithm.RC4;
                }
                else
                {
                    handler.EncryptionAlgorithm = EncryptionAlgorithm.AES;
                }
                handler.EncryptionKeyLength = 128;
            }

            // PasswordHolder is null when neither UserPassword nor UserPasswordBytes was set, and
            // it is passed on as is.
            handler.SetPasswordStrings(options.PasswordHolder);
            handler.EncryptMetadata = options.EncryptMetadata;
            handler.EncryptStreams = true;
            handler.EncryptStrings = true;

            var permissions = options.Permissions;
            // With no Permissions, the owner password and the permission flags are left at the
            // handler's defaults.
            if (permissions != null)
            {
                handler.SetOwnerPasswordStrings(permissions.OwnerPasswordHolder);
                handler.PrintingPermissions = permissions.PrintingPermissions;
                handler.EditingPermissions = permissions.EditingPermissions;
                handler.CopyContent = permissions.CopyContent;
            }

            // Goes through the property rather than the field, so the setter's checks run and can
            // throw here.
            EncryptHandler = handler;
        }

        /// <summary>
        /// Gets decription status. Is set while reading document.
        /// </summary>
        public DecryptionStatus DecryptionStatus
        {
            get
            {
                return DecryptionState;
            }
        }

        /// <summary>
        /// Gets the encrypted document.
        /// </summary>
        public EldeRaDocument Doc
        {
            get
            {
                return ownerDoc;
            }
        }

        /// <summary>
        /// Gets the security handler used for document decryption.
        /// </summary>
        public SecurityHandlerBase DecryptHandler
        {
            get
            {
                return DecryptionHandler;
            }
        }

        /// <summary>
        /// Gets or sets the security handler used for document encryption.
        /// </summary>
        public SecurityHandlerBase EncryptHandler
        {
            get
            {
                return EncryptHandlerSlot;
            }

            set
            {
                // Reassigning the current handler returns before any check, so it succeeds even in
                // CloseAndReuse mode or after a failed decryption.
                if (value == EncryptHandlerSlot)
                    return;

                // The decryption handler cannot double as the encryption handler; null passes this
                // check.
                if (value != null && value == DecryptionHandler)
                    throw new ArgumentException();

                if (Doc.Handle == DocumentMode.CloseAndReuse)
                {
                    throw new InvalidOperationException(Strings.PdfCannotChangeEncryptHandlerWhenCloseAndReuse);
                }

                // Once decryption has failed, any change is refused, including setting null.
                if (DecryptionState == DecryptionStatus.Failed)
                {
                    throw new InvalidOperationException(Strings.PdfCannotChangeEncryptHandlerWhenDecryptionFails);
                }

                EncryptHandlerSlot = value;
            }
        }
    }
}
