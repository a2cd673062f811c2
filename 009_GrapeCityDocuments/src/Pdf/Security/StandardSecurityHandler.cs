/*
 * Implements the password checks, key derivation and per-object encryption of the PDF standard
 * security handler. When reading, TryAuthenticate loads P, EncryptMetadata and the crypt filters
 * from the encryption dictionary, then asks the revision's AuthenticateOwner and AuthenticateUser
 * for the file key. When writing, Initialize rebuilds the dictionary, and CreateEntries derives O,
 * U and the file key from the passwords. Either way the file key ends in m_Key, which the cipher
 * methods turn into a key per object through ObjectKey. Revisions 2 to 4 derive everything with
 * MD5 and RC4; the revision 6 and 5 subclasses use salted SHA-2 hashes and an AES-wrapped random
 * file key instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>
    /// The standard password security handler (/Filter /Standard): RC4 or AES with the key
    /// derived from the passwords, as the revisions 2 to 6 of the handler define it.
    /// </summary>
    public abstract class StandardSecurityHandler : SecurityHandlerBase
    {
        /// <summary>The 32 bytes a short password is padded with (revisions 2 to 4).</summary>
        private static readonly byte[] s_Padding =
        {
            0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
            0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A,
        };

        /// <summary>The bits of P that are reserved and set.</summary>
        private const int ReservedPermissionBits = unchecked((int)0xFFFFF0C0);

        /// <summary>
        /// Both forms of a password live in one PasswordValue; the string and byte properties read
        /// and write the same field, so the last setter wins.
        /// </summary>
        private PasswordValue m_UserPassword;
        private PasswordValue m_OwnerPassword;
        /// <summary>
        /// The file key. It is null until authentication succeeds or Initialize runs, and while it
        /// is null the cipher methods pass data through unchanged.
        /// </summary>
        private protected byte[] m_Key;
        /// <summary>
        /// Set by TryAuthenticate or Initialize. When the owner check succeeds, m_UserValid is not
        /// touched and keeps its earlier value.
        /// </summary>
        private bool m_UserValid;
        private bool m_OwnerValid;

        internal StandardSecurityHandler(IPdfDict dict) : base(dict)
        {
        }

        protected StandardSecurityHandler() : base()
        {
        }

        /// <summary>The revision (R) of the handler.</summary>
        private protected abstract int Revision { get; }

        /// <summary>The version (V) of the encryption dictionary.</summary>
        private protected abstract int Version { get; }

        /// <summary>The length of the file key in bytes.</summary>
        private protected virtual int KeyLength => 5;

        /// <summary>True when strings and streams are encrypted with AES rather than RC4.</summary>
        private protected virtual bool UseAes => false;

        public string UserPassword
        {
            get => m_UserPassword?.StringValue;
            set => m_UserPassword = PasswordValue.FromString(value);
        }

        public string OwnerPassword
        {
            get => m_OwnerPassword?.StringValue;
            set => m_OwnerPassword = PasswordValue.FromString(value);
        }

        public byte[] UserPasswordBytes
        {
            get => m_UserPassword?.BytesValue;
            set => m_UserPassword = PasswordValue.FromBytes(value);
        }

        public byte[] OwnerPasswordBytes
        {
            get => m_OwnerPassword?.BytesValue;
            set => m_OwnerPassword = PasswordValue.FromBytes(value);
        }

        internal void SetPasswordStrings(PasswordValue password) => m_UserPassword = password;

        internal void SetOwnerPasswordStrings(PasswordValue password) => m_OwnerPassword = password;

        public PrintingPermissions PrintingPermissions { get; set; } = PrintingPermissions.HighResolutionPrint;

        public EditingPermissions EditingPermissions { get; set; } = EditingPermissions.General;

        public bool CopyContent { get; set; } = true;

        public bool CopyContentAccessibility { get; set; } = true;

        public bool EncryptMetadata { get; set; } = true;

        public bool EncryptStreams { get; set; } = true;

        public bool EncryptStrings { get; set; } = true;

        #region permissions
        /// <summary>The P value of the permissions set.</summary>
        private protected int GetPermissionFlags()
        {
            // With HighResolutionPrint, General editing and both copy options, the bits 4, 2048,
            // 16, 512, 8, 32, 256 and 1024 (0xF3C in all) are added to the reserved bits. This
            // gives 0xFFFFFFFC, which is written as -4.
            int p = ReservedPermissionBits;
            if (PrintingPermissions != PrintingPermissions.No)
                p |= 4;
            if (PrintingPermissions == PrintingPermissions.HighResolutionPrint)
                p |= 2048;
            if (CopyContent)
                p |= 16;
            if (CopyContentAccessibility)
                p |= 512;
            // Each editing level sets its own bits only; EditingPermissions.No, like any value not
            // listed, adds none.
            switch (EditingPermissions)
            {
                case EditingPermissions.General:
                    p |= 8 | 32 | 256 | 1024;
                    break;
                case EditingPermissions.AddOrModifyTextAnnotations:
                    p |= 32 | 256;
                    break;
                case EditingPermissions.FillInFormFields:
                    p |= 256;
                    break;
                case EditingPermissions.InsertOrDeletePages:
                    p |= 1024;
                    break;
            }
            return p;
        }

        private void SetPermissionFlags(int p)
        {
            // Revision 2 has no bit for high-quality printing, so any permitted printing counts as
            // high resolution there. It also has no separate accessibility bit, so accessibility
            // follows the copy bit.
            PrintingPermissions = (p & 4) == 0 ? PrintingPermissions.No : (p & 2048) != 0 || Revision == 2 ? PrintingPermissions.HighResolutionPrint : PrintingPermissions.LowResolutionPrint;
            CopyContent = (p & 16) != 0;
            CopyContentAccessibility = (p & 512) != 0 || (Revision == 2 && CopyContent);
            // A P with several editing bits maps to the first level found, testing the bits in the
            // order 8, 32, 256, 1024. For example, 256 together with 1024 reads as
            // FillInFormFields, and the 1024 is not kept.
            if ((p & 8) != 0)
                EditingPermissions = EditingPermissions.General;
            else if ((p & 32) != 0)
                EditingPermissions = EditingPermissions.AddOrModifyTextAnnotations;
            else if ((p & 256) != 0)
                EditingPermissions = EditingPermissions.FillInFormFields;
            else if ((p & 1024) != 0)
                EditingPermissions = EditingPermissions.InsertOrDeletePages;
            else
                EditingPermissions = EditingPermissions.No;
        }
        #endregion

        #region reading
        internal override bool IsUserPasswordValid() => m_UserValid;

        internal override bool IsOwnerPasswordValid() => m_OwnerValid;

        internal override bool IsEncryptionSupported() => true;

        internal override bool IsStreamTypeEncrypted(EncryptionStreamType type)
        {
            // Cross-reference streams are never encrypted, and metadata only when both
            // EncryptMetadata and EncryptStreams are set; every other type follows EncryptStreams.
            if (type == EncryptionStreamType.CrossReferenceStream)
                return false;
            if (type == EncryptionStreamType.Metadata)
                return EncryptMetadata && EncryptStreams;
            return EncryptStreams;
        }

        private protected static byte[] GetBytes(IPdfDict dict, PdfName key)
        {
            // A missing entry reads as an empty array, so the authentication steps below work on
            // empty input instead of null.
            return dict.Get<PdfString>(key)?.Bytes ?? Array.Empty<byte>();
        }

        /// <summary>
        /// Only the permanent part of the file identifier enters key derivation; a document without
        /// one gives an empty array.
        /// </summary>
        private protected static byte[] FirstFileId(EldeRaDocument doc) => doc?.FileID?.PermanentID ?? Array.Empty<byte>();

        /// <summary>
        /// Checks the password of the options as the owner password, then as the user password,
        /// then the empty user password; the file key comes from the first that fits.
        /// </summary>
        private protected override bool TryAuthenticate(EldeRaDocument doc, DecryptionOptions options)
        {
            var dict = m_PdfObject;
            if (dict.TryGetInt(PdfName.Std.P, out int p))
                SetPermissionFlags(p);
            // EncryptMetadata is read before authenticating because ComputeKey hashes it into the
            // revision 4 file key. The crypt filters likewise settle the cipher before any data is
            // decrypted.
            if (dict.Get<IPdfBool>(PdfName.Std.EncryptMetadata) is IPdfBool em)
                EncryptMetadata = em.Bool;
            ReadCryptFilters(dict);
            // The same password bytes are tried first as the owner password, then as the user
            // password.
            var password = PasswordBytes(options?.password);
            m_Key = AuthenticateOwner(doc, password);
            m_OwnerValid = m_Key != null;
            if (m_Key == null)
            {
                m_Key = AuthenticateUser(doc, password);
                m_UserValid = m_Key != null;
            }
            // A wrong password still opens a file whose user password is empty. The empty retry is
            // skipped when the given password was already empty, since the user check just tried
            // it.
            if (m_Key == null && password.Length > 0)
            {
                m_Key = AuthenticateUser(doc, Array.Empty<byte>());
                m_UserValid = m_Key != null;
            }
            if (m_Key == null)
            {
                // The failure is recorded in the document's state before any exception, so it is
                // set either way.
                doc.Security.DecryptionState = DecryptionStatus.Failed;
                // Without options the handler throws; a caller that sets
                // ThrowExceptionIfInvalidPassword to false gets false instead.
                if (options == null || options.ThrowExceptionIfInvalidPassword)
                    throw new PdfSecurityException(Localization.Strings.PdfSecurityExceptionDecryptionFailed);
                return false;
            }
            doc.Security.DecryptionState = DecryptionStatus.Success;
            return true;
        }

        private protected virtual void ReadCryptFilters(IPdfDict dict)
        {
        }

        private protected virtual byte[] PasswordBytes(PasswordValue password)
        {
            if (password == null)
                return Array.Empty<byte>();
            // Raw bytes take precedence over the string form.
            if (password.BytesValue != null)
                return password.BytesValue;
            // Revisions 2 to 4 take the password in PDFDocEncoding.
            return PdfString.Encode(password.StringValue);
        }

        private protected abstract byte[] AuthenticateUser(EldeRaDocument doc, byte[] password);

        private protected abstract byte[] AuthenticateOwner(EldeRaDocument doc, byte[] password);

        internal override void Initialize(EldeRaDocument doc)
        {
            var dict = m_PdfObject;
            // Entries left from a read file are removed, so the dictionary holds only what this
            // handler writes.
            dict.Clear();
            dict.Set(PdfName.Std.Filter, PdfName.Std.Standard);
            dict.Set(PdfName.Std.V, PdfNumber.GetOrCreate(Version));
            dict.Set(PdfName.Std.R, PdfNumber.GetOrCreate(Revision));
            int p = GetPermissionFlags();
            dict.Set(PdfName.Std.P, new PdfNumber(p));
            if (!EncryptMetadata)
                dict.Set(PdfName.Std.EncryptMetadata, PdfBool.False);
            // Without an owner password, the user password serves as both, and a null user
            // password becomes empty bytes.
            m_Key = CreateEntries(doc, dict, PasswordBytes(m_UserPassword), PasswordBytes(m_OwnerPassword ?? m_UserPassword), p);
            // The key was just derived from passwords the handler holds, so both passwords count
            // as valid.
            m_UserValid = true;
            m_OwnerValid = true;
        }

        /// <summary>Writes O, U (and the other entries of the revision) for the passwords; returns the file key.</summary>
        private protected abstract byte[] CreateEntries(EldeRaDocument doc, IPdfDict dict, byte[] user, byte[] owner, int permissions);
        #endregion

        #region ciphers
        /// <summary>The key of one object (algorithm 1); revision 5 and 6 use the file key as it is.</summary>
        private protected virtual byte[] ObjectKey(int objNum, int genNum, bool aes)
        {
            // Builds the input of the per-object key: the file key, then the low three bytes of
            // the object number and the low two of the generation, least significant first, then
            // for AES the four salt bytes.
            var data = new byte[m_Key.Length + 5 + (aes ? 4 : 0)];
            Buffer.BlockCopy(m_Key, 0, data, 0, m_Key.Length);
            int n = m_Key.Length;
            data[n] = (byte)objNum;
            data[n + 1] = (byte)(objNum >> 8);
            data[n + 2] = (byte)(objNum >> 16);
            data[n + 3] = (byte)genNum;
            data[n + 4] = (byte)(genNum >> 8);
            if (aes)
            {
                data[n + 5] = 0x73; // "sAlT"
                data[n + 6] = 0x41;
                data[n + 7] = 0x6C;
                data[n + 8] = 0x54;
            }
            var hash = MD5.HashData(data);
            // Object keys are the key length plus 5 bytes, at most 16: a 5-byte file key gives a
            // 10-byte object key, and a 16-byte one gives 16.
            int length = Math.Min(m_Key.Length + 5, 16);
            var key = new byte[length];
            Buffer.BlockCopy(hash, 0, key, 0, length);
            return key;
        }

        /// <summary>
        /// The same call encrypts and decrypts, because RC4 XORs the data with a key stream. The
        /// key must hold at least one byte; count bytes are read from offset into a new array.
        /// </summary>
        internal static byte[] Rc4(byte[] key, byte[] data, int offset, int count)
        {
            var s = new byte[256];
            for (int i = 0; i < 256; i++)
                s[i] = (byte)i;
            // Key scheduling mixes the state permutation with the key bytes, repeating the key as
            // often as needed.
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            var result = new byte[count];
            // Each output byte is the input byte XORed with the next key-stream byte.
            for (int k = 0, i = 0, j = 0; k < count; k++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                result[k] = (byte)(data[offset + k] ^ s[(s[i] + s[j]) & 255]);
            }
            return result;
        }

        /// <summary>AES-CBC with the IV in the first 16 bytes and PKCS#7 padding; damaged data gives what can be read.</summary>
        internal static byte[] AesDecrypt(byte[] key, byte[] data)
        {
            // Data shorter than the IV plus two blocks, or not block-aligned, is not unpadded.
            // Sixteen bytes or fewer hold no cipher text and give an empty array; otherwise the
            // whole blocks after the IV are decrypted raw.
            if (data.Length < 32 || data.Length % 16 != 0)
                return data.Length <= 16 ? Array.Empty<byte>() : DecryptNoPadding(key, data);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, 16);
                try
                {
                    return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv, PaddingMode.PKCS7);
                }
                catch (CryptographicException)
                {
                    // Bad padding, as from a wrong key or damaged data, falls back to the raw
                    // decryption, which keeps the padding bytes in the result.
                    return DecryptNoPadding(key, data);
                }
            }
        }

        private static byte[] DecryptNoPadding(byte[] key, byte[] data)
        {
            // Only whole blocks after the IV are used: 40 bytes give (40 - 16) / 16 * 16 = 16
            // bytes of cipher text, and the last 8 are dropped.
            int length = (data.Length - 16) / 16 * 16;
            if (length <= 0)
                return Array.Empty<byte>();
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, 16);
                return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, length), iv, PaddingMode.None);
            }
        }

        internal static byte[] AesEncrypt(byte[] key, byte[] data, int count)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // Each call draws a new random IV and writes it in front of the cipher text, where
                // AesDecrypt reads it back; 20 bytes of data become 16 + 32 = 48 bytes.
                var iv = RandomNumberGenerator.GetBytes(16);
                var encrypted = aes.EncryptCbc(new ReadOnlySpan<byte>(data, 0, count), iv, PaddingMode.PKCS7);
                var result = new byte[16 + encrypted.Length];
                Buffer.BlockCopy(iv, 0, result, 0, 16);
                Buffer.BlockCopy(encrypted, 0, result, 16, encrypted.Length);
                return result;
            }
        }

        internal override byte[] DecryptBytes(byte[] bytes, int objNum, int genNum)
        {
            // Without a key, or for empty input, the same array is returned.
            if (m_Key == null || bytes.Length == 0)
                return bytes;
            var key = ObjectKey(objNum, genNum, UseAes);
            return UseAes ? AesDecrypt(key, bytes) : Rc4(key, bytes, 0, bytes.Length);
        }

        internal override byte[] EncryptBytes(byte[] bytes, int byteLen, int objNum, EncryptionStreamType type, int genNum)
        {
            // The Default type is always encrypted once a key exists, while other types follow
            // IsStreamTypeEncrypted. The unencrypted path still returns a new array of byteLen
            // bytes, so the caller never gets its own buffer back.
            if (m_Key == null || (type != EncryptionStreamType.Default && !IsStreamTypeEncrypted(type)))
            {
                var copy = new byte[byteLen];
                Buffer.BlockCopy(bytes, 0, copy, 0, byteLen);
                return copy;
            }
            var key = ObjectKey(objNum, genNum, UseAes);
            return UseAes ? AesEncrypt(key, bytes, byteLen) : Rc4(key, bytes, 0, byteLen);
        }

        internal override void DecryptString(PdfString str, int objNum, int genNum)
        {
            // With EncryptStrings off, strings stay as read.
            if (EncryptStrings)
                str.SetBytes(DecryptBytes(str.Bytes, objNum, genNum));
        }

        internal override void ProcessStream(Stream source, Stream destination, int count, EncryptionStreamType type, int objNum, int genNum)
        {
            var data = new byte[count];
            int read = 0;
            // Stream.Read may return fewer bytes than asked, so it loops. A stream that ends early
            // gives a shorter buffer rather than an error.
            while (read < count)
            {
                int n = source.Read(data, read, count - read);
                if (n <= 0)
                    break;
                read += n;
            }
            if (read < count)
                Array.Resize(ref data, read);
            // Stream types that are not encrypted are copied as read; the others go through
            // DecryptBytes.
            var result = IsStreamTypeEncrypted(type) ? DecryptBytes(data, objNum, genNum) : data;
            destination.Write(result, 0, result.Length);
        }
        #endregion

        #region revisions 2 to 4
        private protected static byte[] Pad(byte[] password)
        {
            // Passwords longer than 32 bytes are cut to 32, and shorter ones are filled from the
            // start of s_Padding. An empty password therefore becomes s_Padding itself, and a
            // 32-byte input is returned unchanged.
            var result = new byte[32];
            int n = Math.Min(32, password.Length);
            Buffer.BlockCopy(password, 0, result, 0, n);
            Buffer.BlockCopy(s_Padding, 0, result, n, 32 - n);
            return result;
        }

        /// <summary>The file key of a user password (algorithm 2).</summary>
        private protected byte[] ComputeKey(byte[] password, byte[] o, int p, byte[] id)
        {
            using (var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
            {
                md5.AppendData(Pad(password));
                // At most 32 bytes of O enter the hash, followed by P as four bytes and the whole
                // file ID.
                md5.AppendData(o, 0, Math.Min(32, o.Length));
                md5.AppendData(BitConverter.GetBytes(p));
                md5.AppendData(id);
                // Revision 4 and later also hash four 0xFF bytes when metadata stays unencrypted,
                // so the key differs with that flag.
                if (Revision >= 4 && !EncryptMetadata)
                    md5.AppendData(new byte[] { 255, 255, 255, 255 });
                var hash = md5.GetHashAndReset();
                // Revision 2 always uses a 5-byte key and later revisions use KeyLength. Each of
                // the 50 extra MD5 rounds hashes only the first n bytes of the previous digest.
                int n = Revision == 2 ? 5 : KeyLength;
                if (Revision >= 3)
                {
                    for (int i = 0; i < 50; i++)
                        hash = MD5.HashData(new ReadOnlySpan<byte>(hash, 0, n));
                }
                var key = new byte[n];
                Buffer.BlockCopy(hash, 0, key, 0, n);
                return key;
            }
        }

        /// <summary>The U value of a file key (algorithms 4 and 5).</summary>
        private protected byte[] ComputeU(byte[] key, byte[] id)
        {
            // Revision 2 stores the padding RC4-encrypted with the file key, and all 32 bytes are
            // compared.
            if (Revision == 2)
                return Rc4(key, s_Padding, 0, 32);
            var data = new byte[32 + id.Length];
            Buffer.BlockCopy(s_Padding, 0, data, 0, 32);
            Buffer.BlockCopy(id, 0, data, 32, id.Length);
            // Later revisions hash the padding with the file ID, encrypt the hash with the key,
            // then encrypt it 19 more times with the key XORed with 1 to 19. The 16-byte result is
            // followed by 16 zero bytes, and reading compares only the first 16.
            var value = Rc4(key, MD5.HashData(data), 0, 16);
            for (int i = 1; i <= 19; i++)
                value = Rc4(XorKey(key, i), value, 0, 16);
            var result = new byte[32];
            Buffer.BlockCopy(value, 0, result, 0, 16);
            return result;
        }

        private static byte[] XorKey(byte[] key, int x)
        {
            var result = new byte[key.Length];
            for (int i = 0; i < key.Length; i++)
                result[i] = (byte)(key[i] ^ x);
            return result;
        }

        /// <summary>The RC4 key of an owner password (algorithm 3, steps a to d).</summary>
        private byte[] OwnerKey(byte[] owner)
        {
            // Unlike ComputeKey, the 50 extra rounds hash the whole 16-byte digest each time, and
            // the result is cut to n bytes only at the end.
            var hash = MD5.HashData(Pad(owner));
            int n = Revision == 2 ? 5 : KeyLength;
            if (Revision >= 3)
            {
                for (int i = 0; i < 50; i++)
                    hash = MD5.HashData(hash);
            }
            var key = new byte[n];
            Buffer.BlockCopy(hash, 0, key, 0, n);
            return key;
        }

        private protected byte[] ComputeO(byte[] owner, byte[] user)
        {
            // An empty owner password is replaced by the user password.
            var key = OwnerKey(owner.Length > 0 ? owner : user);
            var value = Rc4(key, Pad(user), 0, 32);
            if (Revision >= 3)
            {
                // The same 19 passes as in ComputeU, here over all 32 bytes.
                for (int i = 1; i <= 19; i++)
                    value = Rc4(XorKey(key, i), value, 0, 32);
            }
            return value;
        }

        private protected byte[] AuthenticateUserRc4(EldeRaDocument doc, byte[] password)
        {
            var dict = m_PdfObject;
            var o = GetBytes(dict, PdfName.Std.O);
            var u = GetBytes(dict, PdfName.Std.U);
            int p = dict.GetInt(PdfName.Std.P, 0);
            var id = FirstFileId(doc);
            var key = ComputeKey(password, o, p, id);
            var check = ComputeU(key, id);
            // The check length follows ComputeU: 32 bytes for revision 2 and 16 later; a shorter U
            // never matches.
            int n = Revision == 2 ? 32 : 16;
            return u.Length >= n && BitFlags.BytesEqual(u, 0, check, 0, n) ? key : null;
        }

        private protected byte[] AuthenticateOwnerRc4(EldeRaDocument doc, byte[] password)
        {
            var o = GetBytes(m_PdfObject, PdfName.Std.O);
            if (o.Length < 32)
                return null;
            // Undoes ComputeO to recover the padded user password. O is decrypted with the owner
            // key, running the XOR keys from 19 down to 0, so the last encryption is undone first.
            var key = OwnerKey(password);
            byte[] user;
            if (Revision == 2)
                user = Rc4(key, o, 0, 32);
            else
            {
                user = new byte[32];
                Buffer.BlockCopy(o, 0, user, 0, 32);
                for (int i = 19; i >= 0; i--)
                    user = Rc4(XorKey(key, i), user, 0, 32);
            }
            // The recovered 32-byte padded password goes through the user check. Pad leaves a
            // 32-byte input as it is, so it yields the same file key as the real user password.
            return AuthenticateUserRc4(doc, user);
        }

        private protected byte[] CreateEntriesRc4(EldeRaDocument doc, IPdfDict dict, byte[] user, byte[] owner, int permissions)
        {
            var id = FirstFileId(doc);
            // O must be made first, because the file key hashes it in; U is then made from that
            // key.
            var o = ComputeO(owner, user);
            var key = ComputeKey(user, o, permissions, id);
            var u = ComputeU(key, id);
            // NotEncrypt keeps these strings from being encrypted on writing, since a reader needs
            // them to derive the key.
            dict.Set(PdfName.Std.O, new PdfString(o, PdfStringFlags.HexFormat | PdfStringFlags.NotEncrypt));
            dict.Set(PdfName.Std.U, new PdfString(u, PdfStringFlags.HexFormat | PdfStringFlags.NotEncrypt));
            return key;
        }
        #endregion
    }

    /// <summary>Revision 2: RC4 with a 40-bit key.</summary>
    public class StandardSecurityHandlerRev2 : StandardSecurityHandler
    {
        internal StandardSecurityHandlerRev2(IPdfDict dict) : base(dict)
        {
        }

        public StandardSecurityHandlerRev2()
        {
        }

        private protected override int Revision => 2;

        private protected override int Version => 1;

        private protected override byte[] AuthenticateUser(EldeRaDocument doc, byte[] password) => AuthenticateUserRc4(doc, password);

        private protected override byte[] AuthenticateOwner(EldeRaDocument doc, byte[] password) => AuthenticateOwnerRc4(doc, password);

        private protected override byte[] CreateEntries(EldeRaDocument doc, IPdfDict dict, byte[] user, byte[] owner, int permissions) => CreateEntriesRc4(doc, dict, user, owner, permissions);
    }

    /// <summary>Revision 3: RC4 with a key of 40 to 128 bits (128 when written).</summary>
    public class StandardSecurityHandlerRev3 : StandardSecurityHandlerRev2
    {
        private int m_KeyLengthBits = 128;

        internal StandardSecurityHandlerRev3(IPdfDict dict) : base(dict)
        {
            // A read dictionary without Length means 40 bits.
            m_KeyLengthBits = dict.GetInt(PdfName.Std.Length, 40);
        }

        public StandardSecurityHandlerRev3()
        {
        }

        private protected override int Revision => 3;

        private protected override int Version => 2;

        /// <summary>The key length in bits, a multiple of 8 from 40 to 128.</summary>
        public int EncryptionKeyLength
        {
            get => m_KeyLengthBits;
            // The value is rounded down to a multiple of 8 and kept between 40 and 128: 100 gives
            // 96, 20 gives 40, and 300 gives 128.
            set => m_KeyLengthBits = Math.Max(40, Math.Min(128, value / 8 * 8));
        }

        private protected override int KeyLength => m_KeyLengthBits / 8;

        private protected override byte[] CreateEntries(EldeRaDocument doc, IPdfDict dict, byte[] user, byte[] owner, int permissions)
        {
            // Length is written in bits before the RC4 entries are made.
            dict.Set(PdfName.Std.Length, PdfNumber.GetOrCreate(m_KeyLengthBits));
            return base.CreateEntries(doc, dict, user, owner, permissions);
        }
    }

    /// <summary>Revision 4: crypt filters, RC4 or AES with a 128-bit key.</summary>
    public class StandardSecurityHandlerRev4 : StandardSecurityHandlerRev3
    {
        internal StandardSecurityHandlerRev4(IPdfDict dict) : base(dict)
        {
        }

        public StandardSecurityHandlerRev4()
        {
            EncryptionKeyLength = 128;
        }

        private protected override int Revision => 4;

        private protected override int Version => 4;

        public EncryptionAlgorithm EncryptionAlgorithm { get; set; } = EncryptionAlgorithm.AES;

        private protected override bool UseAes => EncryptionAlgorithm == EncryptionAlgorithm.AES;

        /// <summary>The method of the crypt filter that StmF names (AESV2 is AES, V2 is RC4).</summary>
        private protected override void ReadCryptFilters(IPdfDict dict)
        {
            // StmF wins over StrF when both exist, and the filter it names settles the cipher for
            // streams and strings alike.
            var filterName = dict.Get<PdfName>(PdfName.Std.StmF) ?? dict.Get<PdfName>(PdfName.Std.StrF);
            if (filterName == null || filterName == PdfName.Std.Identity)
            {
                // Identity turns stream encryption off; when neither entry exists, the current
                // setting stays.
                EncryptStreams = filterName == null ? EncryptStreams : false;
                return;
            }
            var filter = dict.Get<IPdfDict>(PdfName.Std.CF)?.Get<IPdfDict>(filterName);
            var method = filter?.Get<PdfName>(PdfName.Std.CFM);
            // Only a CFM of V2 selects RC4; AESV2, a missing method or a missing filter all give
            // AES.
            EncryptionAlgorithm = method == PdfName.Std.V2 ? EncryptionAlgorithm.RC4 : EncryptionAlgorithm.AES;
            if (filter != null && filter.TryGetInt(PdfName.Std.Length, out int length))
                EncryptionKeyLength = length <= 32 ? length * 8 : length;
            // Strings are encrypted unless StrF is Identity, including when StrF is missing.
            EncryptStrings = dict.Get<PdfName>(PdfName.Std.StrF) != PdfName.Std.Identity;
        }

        private protected override byte[] CreateEntries(EldeRaDocument doc, IPdfDict dict, byte[] user, byte[] owner, int permissions)
        {
            var filter = new PdfDict();
            filter.Set(PdfName.Std.CFM, UseAes ? PdfName.Std.AESV2 : PdfName.Std.V2);
            filter.Set(PdfName.Std.AuthEvent, PdfName.Std.DocOpen);
            // The filter's Length is in bytes, while the Length that the base call writes on the
            // dictionary is in bits.
            filter.Set(PdfName.Std.Length, PdfNumber.GetOrCreate(KeyLength));
            dict.Set(PdfName.Std.CF, new PdfDict(PdfName.Std.StdCF, filter));
            dict.Set(PdfName.Std.StmF, PdfName.Std.StdCF);
            dict.Set(PdfName.Std.StrF, PdfName.Std.StdCF);
            // The base call writes Length and then O and U by the RC4 method of revisions 2 to 4.
            return base.CreateEntries(doc, dict, user, owner, permissions);
        }
    }

    /// <summary>
    /// Revision 6 (and 5, read only): AES with a 256-bit file key kept encrypted in UE and OE;
    /// passwords are UTF-8 and checked through SHA-2 hashes with salts.
    /// </summary>
    public class StandardSecurityHandlerRev6 : StandardSecurityHandlerRev4
    {
        internal StandardSecurityHandlerRev6(IPdfDict dict) : base(dict)
        {
            EncryptionAlgorithm = EncryptionAlgorithm.AES;
        }

        public StandardSecurityHandlerRev6()
        {
            EncryptionAlgorithm = EncryptionAlgorithm.AES;
        }

        private protected override int Revision => 6;

        private protected override int Version => 5;

        private protected override int KeyLength => 32;

        private protected override bool UseAes => true;

        /// <summary>
        /// Revisions 5 and 6 encrypt every object with the file key itself, with no per-object
        /// derivation.
        /// </summary>
        private protected override byte[] ObjectKey(int objNum, int genNum, bool aes) => m_Key;

        private protected override byte[] PasswordBytes(PasswordValue password)
        {
            if (password == null)
                return Array.Empty<byte>();
            if (password.BytesValue != null)
                return password.BytesValue;
            // Strings are normalized to NFKC and encoded as UTF-8, then cut to 127 bytes, so
            // longer passwords match on their first 127 bytes only. Raw bytes are not cut.
            var bytes = Encoding.UTF8.GetBytes(password.StringValue.Normalize(NormalizationForm.FormKC));
            return bytes.Length > 127 ? bytes.AsSpan(0, 127).ToArray() : bytes;
        }

        private protected override void ReadCryptFilters(IPdfDict dict)
        {
            var stmF = dict.Get<PdfName>(PdfName.Std.StmF);
            // A missing StmF or StrF leaves encryption on. The method is not read here, because it
            // is always AES.
            EncryptStreams = stmF != PdfName.Std.Identity;
            EncryptStrings = dict.Get<PdfName>(PdfName.Std.StrF) != PdfName.Std.Identity;
        }

        /// <summary>The hash of a password with a salt (and the U value for the owner): SHA-256 alone in revision 5, algorithm 2.B in revision 6.</summary>
        private protected virtual byte[] Hash(byte[] password, byte[] salt, byte[] userKey)
        {
            // The first K is SHA-256 of password, salt and userKey, where userKey is empty for the
            // user and the 48-byte U for the owner.
            var input = Concat(password, salt, userKey);
            var k = SHA256.HashData(input);
            for (int round = 0; ; round++)
            {
                // Each round repeats password, K and userKey 64 times. The size follows K, which
                // can be 32, 48 or 64 bytes, and is always a multiple of 64, so AES without
                // padding accepts it.
                var k1 = new byte[(password.Length + k.Length + userKey.Length) * 64];
                var block = Concat(password, k, userKey);
                for (int i = 0; i < 64; i++)
                    Buffer.BlockCopy(block, 0, k1, i * block.Length, block.Length);
                byte[] e;
                using (var aes = Aes.Create())
                {
                    // The AES-128 key is the first 16 bytes of K, and the IV is the next 16.
                    aes.Key = k.AsSpan(0, 16).ToArray();
                    e = aes.EncryptCbc(k1, k.AsSpan(16, 16), PaddingMode.None);
                }
                int mod = 0;
                // The sum of the first 16 bytes mod 3 equals those bytes read as one big-endian
                // number mod 3, because 256 leaves remainder 1. It picks SHA-256, SHA-384 or
                // SHA-512 for the next K.
                for (int i = 0; i < 16; i++)
                    mod += e[i];
                switch (mod % 3)
                {
                    case 0: k = SHA256.HashData(e); break;
                    case 1: k = SHA384.HashData(e); break;
                    default: k = SHA512.HashData(e); break;
                }
                // At least 64 rounds run (0 to 63). From then on the loop stops once the last byte
                // of E is at most round - 32; at round 63, a last byte of 31 or less ends it.
                if (round >= 63 && e[e.Length - 1] <= round - 32)
                    break;
            }
            // K may be 48 or 64 bytes long; only its first 32 bytes are the hash.
            return k.AsSpan(0, 32).ToArray();
        }

        private static byte[] Concat(byte[] a, byte[] b, byte[] c)
        {
            var result = new byte[a.Length + b.Length + c.Length];
            Buffer.BlockCopy(a, 0, result, 0, a.Length);
            Buffer.BlockCopy(b, 0, result, a.Length, b.Length);
            Buffer.BlockCopy(c, 0, result, a.Length + b.Length, c.Length);
            return result;
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            // Data too short for the range gives count zero bytes rather than an exception.
            if (data.Length >= offset + count)
                Buffer.BlockCopy(data, offset, result, 0, count);
            return result;
        }

        private static byte[] AesNoIv(byte[] key, byte[] data, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = new byte[16];
                // Uses a zero IV and no padding; this wraps and unwraps the 32-byte file key kept
                // in UE and OE.
                return encrypt ? aes.EncryptCbc(data, iv, PaddingMode.None) : aes.DecryptCbc(data, iv, PaddingMode.None);
            }
        }

        private byte[] Authenticate(byte[] password, PdfName hashKey, PdfName keyKey, byte[] userKey)
        {
            var h = GetBytes(m_PdfObject, hashKey);
            var encryptedKey = GetBytes(m_PdfObject, keyKey);
            // The hash entry holds 48 bytes: a 32-byte hash, an 8-byte validation salt and an
            // 8-byte key salt. The encrypted key takes 32 bytes.
            if (h.Length < 48 || encryptedKey.Length < 32)
                return null;
            // The hash over the validation salt (bytes 32 to 39) must equal the first 32 bytes.
            // Only then is the key salt (bytes 40 to 47) used to unwrap the file key.
            var check = Hash(password, Slice(h, 32, 8), userKey);
            if (!BitFlags.BytesEqual(check, 0, h, 0, 32))
                return null;
            var key = Hash(password, Slice(h, 40, 8), userKey);
            return AesNoIv(key, Slice(encryptedKey, 0, 32), false);
        }

        private protected override byte[] AuthenticateUser(EldeRaDocument doc, byte[] password) => Authenticate(password, PdfName.Std.U, PdfName.Std.UE, Array.Empty<byte>());

        /// <summary>
        /// The owner hashes also take the first 48 bytes of U, so O is tied to this U.
        /// </summary>
        private protected override byte[] AuthenticateOwner(EldeRaDocument doc, byte[] password) => Authenticate(password, PdfName.Std.O, PdfName.Std.OE, Slice(GetBytes(m_PdfObject, PdfName.Std.U), 0, 48));

        private protected override byte[] CreateEntries(EldeRaDocument doc, IPdfDict dict, byte[] user, byte[] owner, int permissions)
        {
            var fileKey = RandomNumberGenerator.GetBytes(32);
            var uSalts = RandomNumberGenerator.GetBytes(16);
            // U is the 32-byte hash followed by both salts, 48 bytes in all; UE is the file key
            // wrapped with the hash over the second salt.
            var u = Concat(Hash(user, Slice(uSalts, 0, 8), Array.Empty<byte>()), uSalts, Array.Empty<byte>());
            var ue = AesNoIv(Hash(user, Slice(uSalts, 8, 8), Array.Empty<byte>()), fileKey, true);
            var oSalts = RandomNumberGenerator.GetBytes(16);
            // O and OE come after U because the owner hashes include U.
            var o = Concat(Hash(owner, Slice(oSalts, 0, 8), u), oSalts, Array.Empty<byte>());
            var oe = AesNoIv(Hash(owner, Slice(oSalts, 8, 8), u), fileKey, true);
            var perms = new byte[16];
            // Perms holds P widened to eight bytes with the upper 32 bits set, then T or F for
            // EncryptMetadata, then "adb" and four random bytes. It is encrypted as one AES block
            // with the file key.
            BitConverter.GetBytes((long)permissions | unchecked((long)0xFFFFFFFF00000000)).CopyTo(perms, 0);
            perms[8] = (byte)(EncryptMetadata ? 'T' : 'F');
            perms[9] = (byte)'a';
            perms[10] = (byte)'d';
            perms[11] = (byte)'b';
            RandomNumberGenerator.Fill(perms.AsSpan(12, 4));
            using (var aes = Aes.Create())
            {
                aes.Key = fileKey;
                perms = aes.EncryptEcb(perms, PaddingMode.None);
            }
            var filter = new PdfDict();
            filter.Set(PdfName.Std.CFM, PdfName.Std.AESV3);
            filter.Set(PdfName.Std.AuthEvent, PdfName.Std.DocOpen);
            filter.Set(PdfName.Std.Length, PdfNumber.GetOrCreate(32));
            // The dictionary's Length is in bits and the filter's in bytes.
            dict.Set(PdfName.Std.Length, PdfNumber.GetOrCreate(256));
            dict.Set(PdfName.Std.CF, new PdfDict(PdfName.Std.StdCF, filter));
            dict.Set(PdfName.Std.StmF, PdfName.Std.StdCF);
            dict.Set(PdfName.Std.StrF, PdfName.Std.StdCF);
            const PdfStringFlags flags = PdfStringFlags.HexFormat | PdfStringFlags.NotEncrypt;
            dict.Set(PdfName.Std.O, new PdfString(o, flags));
            dict.Set(PdfName.Std.U, new PdfString(u, flags));
            dict.Set(PdfName.Std.OE, new PdfString(oe, flags));
            dict.Set(PdfName.Std.UE, new PdfString(ue, flags));
            dict.Set(PdfName.Std.Perms, new PdfString(perms, flags));
            return fileKey;
        }
    }

    /// <summary>Revision 5 (an early form of AES-256): the password hash is SHA-256 alone.</summary>
    public class StandardSecurityHandlerRev5 : StandardSecurityHandlerRev6
    {
        /// <summary>
        /// Only a constructor from a read dictionary exists here, unlike Rev6, which can also be
        /// created empty for writing.
        /// </summary>
        internal StandardSecurityHandlerRev5(IPdfDict dict) : base(dict)
        {
        }

        private protected override int Revision => 5;

        /// <summary>
        /// Version stays 5 from Rev6, and only the hash changes: one SHA-256 of password, salt and
        /// userKey, 32 bytes long, so authentication and the UE/OE unwrap work as in revision 6.
        /// </summary>
        private protected override byte[] Hash(byte[] password, byte[] salt, byte[] userKey)
        {
            var input = new byte[password.Length + salt.Length + userKey.Length];
            Buffer.BlockCopy(password, 0, input, 0, password.Length);
            Buffer.BlockCopy(salt, 0, input, password.Length, salt.Length);
            Buffer.BlockCopy(userKey, 0, input, password.Length + salt.Length, userKey.Length);
            return SHA256.HashData(input);
        }
    }
}
