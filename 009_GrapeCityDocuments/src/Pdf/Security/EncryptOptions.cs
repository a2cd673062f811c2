using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>
    /// Represents the options for PDF document encryption.
    /// </summary>
    public class EncryptOptions
    {
        /// <summary>
        /// A single holder backs both UserPassword and UserPasswordBytes, so setting one replaces
        /// whatever the other set; when nothing was set, both getters return null.
        /// </summary>
        internal PasswordValue PasswordHolder;

        /// <summary>
        /// Gets or sets the <see cref="string"/> representing the password required to open a document.
        /// </summary>
        public string UserPassword
        {
            get
            {
                return PasswordHolder?.StringValue;
            }

            set
            {
                // The string form is converted by PasswordValue, so reading UserPasswordBytes
                // afterwards returns whatever that conversion produced, not bytes the caller gave.
                PasswordHolder = PasswordValue.FromString(value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="byte"/>[] representing the password required to open a document.
        /// </summary>
        public byte[] UserPasswordBytes
        {
            get
            {
                return PasswordHolder?.BytesValue;
            }

            set
            {
                PasswordHolder = PasswordValue.FromBytes(value);
            }
        }

        /// <summary>
        /// Contains the password for a document and flags governing what a user can and can’t do once it has been opened.
        /// </summary>
        public class PermissionOptions
        {
            /// <summary>
            /// Set only by the constructors; there is no setter, so the owner password cannot
            /// change after construction.
            /// </summary>
            internal PasswordValue OwnerPasswordHolder;

            /// <summary>
            /// Creates a permissions options object.
            /// </summary>
            /// <param name="ownerPassword">The <see cref="string"/> representing the password that allows changing security settings on a document.</param>
            public PermissionOptions(string ownerPassword)
            {
                OwnerPasswordHolder = PasswordValue.FromString(ownerPassword);
            }

            /// <summary>
            /// Creates a permissions options object.
            /// </summary>
            /// <param name="ownerPasswordBytes">The <see cref="byte"/>[] representing the password that allows changing security settings on a document.</param>
            public PermissionOptions(byte[] ownerPasswordBytes)
            {
                OwnerPasswordHolder = PasswordValue.FromBytes(ownerPasswordBytes);
            }

            /// <summary>
            /// Gets a <see cref="string"/> representing the password that allows changing security settings on a document.
            /// </summary>
            public string OwnerPassword
            {
                get
                {
                    return OwnerPasswordHolder?.StringValue;
                }
            }

            /// <summary>
            /// Gets a <see cref="byte"/>[] representing the password that allows changing security settings on a document.
            /// </summary>
            public byte[] OwnerPasswordBytes
            {
                get
                {
                    return OwnerPasswordHolder?.BytesValue;
                }
            }

            /// <summary>
            /// Printing starts out disabled, while editing and copying fall to the enum default and
            /// false, so a new PermissionOptions grants nothing until flags are set.
            /// </summary>
            private PrintingPermissions printingPermissions = PrintingPermissions.Disabled;
            /// <summary>
            /// Gets or sets a <see cref="PrintingPermissions"/> value specifying the document printing permissions.
            /// </summary>
            /// <remarks>The default value is <see cref="PrintingPermissions.Disabled"/>.</remarks>
            public PrintingPermissions PrintingPermissions
            {
                get
                {
                    return printingPermissions;
                }

                set
                {
                    printingPermissions = value;
                }
            }

            private EditingPermissions editingPermissions;
            /// <summary>
            /// Gets or sets the <see cref="EditingPermissions"/> value specifying the document editing permissions.
            /// </summary>
            public EditingPermissions EditingPermissions
            {
                get
                {
                    return editingPermissions;
                }

                set
                {
                    editingPermissions = value;
                }
            }

            private bool copyContent;
            /// <summary>
            /// Gets or sets a boolean value specifying whether text and graphics can be extracted from the document.
            /// </summary>
            public bool CopyContent
            {
                get
                {
                    return copyContent;
                }

                set
                {
                    copyContent = value;
                }
            }
        }

        /// <summary>
        /// When null, SetEncryptOptions applies no owner password or permission flags to the
        /// handler, leaving the handler's own defaults in place.
        /// </summary>
        private PermissionOptions permissions;
        /// <summary>
        /// Gets or sets the <see cref="PermissionOptions"/> object containing the password for a document and flags governing what a user can and can’t do once it has been opened.
        /// </summary>
        public PermissionOptions Permissions
        {
            get
            {
                return permissions;
            }

            set
            {
                permissions = value;
            }
        }

        /// <summary>
        /// An enumeration defining levels of algorithm and key length strength of encryption.
        /// </summary>
        public enum EncryptionLevelEnum
        {
            /// <summary>
            /// 256-bit AES Encryption.
            /// </summary>
            AES256,

            /// <summary>
            /// 128-bit AES Encryption.
            /// </summary>
            AES128,

            /// <summary>
            /// 128-bit RC4 Encryption.
            /// </summary>
            RC128,
        }

        /// <summary>
        /// The default enum value is AES256, so options left untouched pick the Rev6 handler.
        /// </summary>
        private EncryptionLevelEnum encryptionLevel;
        /// <summary>
        /// Gets or sets item of <see cref="EncryptionLevelEnum"/> that specify the encryption level.
        /// </summary>
        public EncryptionLevelEnum EncryptionLevel
        {
            get
            {
                return encryptionLevel;
            }

            set
            {
                encryptionLevel = value;
            }
        }

        /// <summary>
        /// Defaults to true, unlike the permission flags, so metadata is encrypted unless turned
        /// off.
        /// </summary>
        private bool encryptMetadata = true;
        /// <summary>
        /// Gets or sets a boolean value specifying whether metadata must be encrypted.
        /// </summary>
        public bool EncryptMetadata
        {
            get
            {
                return encryptMetadata;
            }

            set
            {
                encryptMetadata = value;
            }
        }
    }
}
