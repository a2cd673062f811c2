/*
 * Supplies two security handlers that leave bytes as they are: one for a file whose encryption
 * cannot be opened, and one shared instance for data that is never encrypted. Both hand streams to
 * BitFlags.CopyBytes. Both return the array given to DecryptBytes itself and give EncryptBytes a
 * fresh copy of its first byteLen bytes. They differ in what they report and mark. The unknown
 * handler fails every check, keeps its dictionary unchanged and tags strings as still encrypted.
 * The no-encryption handler passes every check, empties its dictionary and clears that tag.
 */
using System;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>
    /// The handler of an encryption this library cannot open (an unknown filter or version):
    /// nothing is decrypted, and the document reads as it is stored.
    /// </summary>
    internal sealed class UnknownSecurityHandler : SecurityHandlerBase
    {
        /// <summary>
        /// Passes the encryption dictionary to the base class; nothing else is set up here.
        /// </summary>
        internal UnknownSecurityHandler(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>
        /// Authentication always fails, so no password opens a document through this handler.
        /// </summary>
        private protected override bool TryAuthenticate(EldeRaDocument doc, DecryptionOptions options) => false;

        internal override bool IsUserPasswordValid() => false;

        internal override bool IsOwnerPasswordValid() => false;

        internal override bool IsEncryptionSupported() => false;

        /// <summary>
        /// Every stream type except cross-reference streams is reported as encrypted.
        /// </summary>
        internal override bool IsStreamTypeEncrypted(EncryptionStreamType type) => type != EncryptionStreamType.CrossReferenceStream;

        /// <summary>The dictionary read from the file is written back as it is.</summary>
        internal override void Initialize(EldeRaDocument doc)
        {
            // Only the change flag is reset; no key is derived and no entry of the dictionary is
            // read.
            m_PdfObject.Changed = false;
        }

        internal override void DecryptString(PdfString str, int objNum, int genNum)
        {
            // The bytes stay as read, and the Encrypted flag records that; PdfString.SetBytes is
            // what clears it again.
            str.Flags |= PdfStringFlags.Encrypted;
        }

        internal override void ProcessStream(Stream source, Stream destination, int count, EncryptionStreamType type, int objNum, int genNum)
        {
            BitFlags.CopyBytes(source, destination, count);
        }

        internal override byte[] DecryptBytes(byte[] bytes, int objNum, int genNum) => bytes;

        internal override byte[] EncryptBytes(byte[] bytes, int byteLen, int objNum, EncryptionStreamType type, int genNum)
        {
            // Copies only the first byteLen bytes: a 10-byte array with byteLen 4 gives a 4-byte
            // result, and a byteLen above the array length makes Buffer.BlockCopy throw.
            var copy = new byte[byteLen];
            Buffer.BlockCopy(bytes, 0, copy, 0, byteLen);
            return copy;
        }
    }

    public abstract partial class SecurityHandlerBase
    {
        /// <summary>The handler of data that is never encrypted (the text of a CMap, a content stream being built).</summary>
        internal static readonly SecurityHandlerBase DataNotEncrypted = new NoEncryptionHandler();

        /// <summary>
        /// A single instance, DataNotEncrypted, is shared by every caller.
        /// </summary>
        private sealed class NoEncryptionHandler : SecurityHandlerBase
        {
            private protected override bool TryAuthenticate(EldeRaDocument doc, DecryptionOptions options) => true;

            internal override bool IsUserPasswordValid() => true;

            internal override bool IsOwnerPasswordValid() => true;

            internal override bool IsEncryptionSupported() => true;

            internal override bool IsStreamTypeEncrypted(EncryptionStreamType type) => false;

            internal override void Initialize(EldeRaDocument doc)
            {
                // Empties the dictionary, so no encryption entries remain with this handler.
                m_PdfObject.Clear();
            }

            internal override void DecryptString(PdfString str, int objNum, int genNum)
            {
                // Clears the Encrypted tag that the unknown handler sets, so the string is taken
                // as plain bytes.
                str.Flags &= ~PdfStringFlags.Encrypted;
            }

            internal override void ProcessStream(Stream source, Stream destination, int count, EncryptionStreamType type, int objNum, int genNum)
            {
                BitFlags.CopyBytes(source, destination, count);
            }

            internal override byte[] DecryptBytes(byte[] bytes, int objNum, int genNum) => bytes;

            internal override byte[] EncryptBytes(byte[] bytes, int byteLen, int objNum, EncryptionStreamType type, int genNum)
            {
                var copy = new byte[byteLen];
                Buffer.BlockCopy(bytes, 0, copy, 0, byteLen);
                return copy;
            }
        }
    }
}
