/*
 * Wraps a PDF signature dictionary, both for writing a new signature and for verifying an existing
 * one. On save, Write leaves fixed-width placeholders for Contents and ByteRange and records their
 * offsets on the document. FinalizeSignature later seeks back and fills in ByteRange. It then
 * signs or time-stamps the bytes outside the Contents placeholder and writes the padded result
 * there as hex. For verification, CreateParser feeds the signed byte ranges of the document's
 * source stream to a SignatureParser. The static helpers build reference, field-lock and DocMDP
 * dictionaries, and the properties read and write dictionary entries.
 */
using System;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Writer;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>
    /// Signature.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class Signature : PdfDictWrapper
    {
        internal const string AdobePpkLite = "Adobe.PPKLite";
        internal const string AdobePpkms = "Adobe.PPKMS";
        internal const string AdbeX509RsaSha1 = "adbe.x509.rsa_sha1";
        internal const string AdbePkcs7Detached = "adbe.pkcs7.detached";
        internal const string EtsiCadesDetached = "ETSI.CAdES.detached";
        internal const string EtsiRfc3161 = "ETSI.RFC3161";
        internal const string AdbePkcs7Sha1 = "adbe.pkcs7.sha1";
        internal const string DocTimeStamp = "DocTimeStamp";

        private EldeRaDocument doc;

        internal Signature(EldeRaDocument doc, IPdfDict pdfDict)
            : base(pdfDict)
        {
            this.doc = doc;
        }

        /// <summary>
        /// A newly created signature starts with Type set to /Sig.
        /// </summary>
        internal Signature(EldeRaDocument doc)
            : base(new PdfDictObject())
        {
            this.doc = doc;
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Sig);
        }

        internal static Signature Create(EldeRaDocument doc, IPdfDict dict)
        {
            return new Signature(doc, dict);
        }

        internal override void Write(PdfStreamWriterBase writer)
        {
            writer.BeginDict();

            // In this branch no placeholders are reserved and the document's signature offsets are
            // left unchanged.
            if (ContainsKey(PdfName.Std.Contents))
            {
                // externally signed document save
                writer.AddDictEntries(m_PdfObject);
            }
            else
            {
                // Contents and ByteRange are skipped here and replaced by blank placeholders of
                // fixed width. Contents needs two hex digits per byte plus two delimiter
                // characters, so a SignatureContentSize of 8192 reserves 16386 characters.
                // ByteRange needs two brackets, four numbers of at most MaxLongDigits digits and
                // three separators. The two offsets are stored for FinalizeSignature.
                writer.AddDictEntries(m_PdfObject, PdfName.Std.Contents, PdfName.Std.ByteRange);
                writer.AddDictEntryPlaceHolder(PdfName.Std.Contents, doc.SignatureContentSize * 2 + 2, out doc.PreviousSignatureOffset);
                writer.AddDictEntryPlaceHolder(PdfName.Std.ByteRange, 2 + PdfStreamWriterBase.MaxLongDigits * 4 + 3, out doc.SignatureOffset);
            }

            writer.EndDict();
        }

        internal override void WriteIndirectObject(PdfDocStreamWriter writer)
        {
            WriteIndirectObject(writer, false);
        }

        internal override bool IsContentChanged(EldeRaDocument doc)
        {
            return false;
        }

        internal override void ResetContentChanged(EldeRaDocument doc)
        {
            // nop
        }

        /// <summary>
        /// Must run after the rest of the file is written. The writer's current position is taken
        /// as the end of the signed data, and the offsets recorded by Write are used to seek back.
        /// </summary>
        internal void FinalizeSignature(long byteLen, object textFormat)
        {
            // go back to ByteRange and correct the place holder
            var w = doc.streamWriter;
            long pos = w.GetPosition();
            w.Seek(doc.SignatureOffset, SeekOrigin.Begin);
            w.BeginArray();
            FileRange r1 = new FileRange(byteLen, doc.PreviousSignatureOffset);
            w.WriteLong(r1.Left);
            w.WriteLong(r1.Length);
            FileRange r2 = new FileRange();
            // r2 starts after the Contents hole, which begins where r1 ends and has the
            // placeholder's width. For r1 = [0, 1000], size 8192 and pos 20000, r2.Left = 1000 +
            // 16386 = 17386 and r2.Length = 2614.
            r2.Left = r1.Left + r1.Length + doc.SignatureContentSize * 2 + 2;
            r2.Length = pos - r2.Left;
            w.WriteLong(r2.Left);
            w.WriteLong(r2.Length);
            w.EndArray();

            // update the signature dict
            m_PdfObject.Set(PdfName.Std.ByteRange, new PdfArray { new PdfNumber(r1.Left), new PdfNumber(r1.Length), new PdfNumber(r2.Left), new PdfNumber(r2.Length) });

            byte[] content;
            // Only r1 and r2 are read from the written output, so the hex Contents hole itself is
            // not part of the signed data.
            using (Stream dataForSigning = new RangeStream(doc.streamWriter.Stream, new FileRange[] { r1, r2 }))
            {
                byte[] timeStampToken;

                // A signature builder is used when SignatureProperties is set. Otherwise only a
                // time stamp token is produced, and a null token is an error.
                if (Doc.SignatureProperties != null)
                {
                    timeStampToken = Doc.SignatureProperties.SignatureBuilder.Build(
                        doc, dataForSigning, textFormat);
                }
                else
                {
                    timeStampToken = Doc.TimeStampProperties.TimeStamp.GetTimeStampToken(dataForSigning);
                    if (timeStampToken == null)
                        throw new Exception("Can't generate Time-Stamp token.");
                }

                // A result larger than the reserved size cannot fit. A smaller one is padded with
                // the zero bytes of the new array, so the hex output fills the placeholder width
                // exactly; a 3000-byte token with size 8192 leaves 5192 zero bytes.
                if (timeStampToken.Length > doc.SignatureContentSize)
                    throw new PdfSecurityException(Strings.PdfSignatureLengthTooShort);

                // place it into buffer with PAD
                content = new byte[doc.SignatureContentSize];
                Array.Copy(timeStampToken, content, timeStampToken.Length);
            }

            // write signature
            w.Seek(doc.PreviousSignatureOffset, SeekOrigin.Begin);
            w.WriteHexString(content, false);

            // Stored as hex and flagged not to be encrypted, matching the bytes written to the
            // file.
            Set(PdfName.Std.Contents, new PdfString(content, PdfStringFlags.HexFormat | PdfStringFlags.NotEncrypt));
        }

        internal void AddReference(IPdfDict dict)
        {
            // The Reference array is created on the first call, and each call appends one
            // dictionary.
            if (!TryGet(PdfName.Std.Reference, out IPdfArray arr, false))
            {
                arr = new PdfArray();
                Set(PdfName.Std.Reference, arr);
            }
            arr.Add(dict);
        }

        /// <summary>
        /// Builds a /SigRef dictionary; DigestLocation holds the two given numbers in order,
        /// docMDPsig then modif.
        /// </summary>
        internal static PdfDict CreateSignatureReference(PdfName hashAlg, PdfString hash, PdfNumber docMDPsig, PdfNumber modif, PdfName tm, PdfDict tp)
        {
            PdfDict d = new PdfDict();
            d.Set(PdfName.Std.Type, PdfName.Std.SigRef);
            d.Set(PdfName.Std.DigestMethod, hashAlg);
            d.Set(PdfName.Std.DigestValue, hash);
            d.Set(PdfName.Std.DigestLocation, new PdfArray(new[] { docMDPsig, modif }));
            d.Set(PdfName.Std.TransformMethod, tm);
            d.Set(PdfName.Std.TransformParams, tp);
            return d;
        }

        /// <summary>
        /// Action and Fields are copied only when sigFields is given; otherwise the dictionary
        /// holds just V.
        /// </summary>
        internal static PdfDict CreateFieldLockDict(AcroForms.SignatureLockedFields sigFields)
        {
            PdfDict d = new PdfDict();
            d.Set(PdfName.Std.V, PdfName.Std._1_2);
            if (sigFields != null)
            {
                d.Set(PdfName.Std.Action, sigFields.Get<PdfName>(PdfName.Std.Action, true));
                d.Set(PdfName.Std.Fields, PdfArray.CreateStringsArray(sigFields.FieldNames, true));
            }
            return d;
        }

        /// <summary>
        /// P holds the integer value of the AccessPermissions enum.
        /// </summary>
        internal static PdfDict CreateDocMdpDict(AccessPermissions accessPermissions)
        {
            PdfDict d = new PdfDict();
            d.Set(PdfName.Std.V, PdfName.Std._1_2);
            d.Set(PdfName.Std.P, new PdfNumber((int)accessPermissions));
            return d;
        }

        /// <summary>
        /// Cert entries as strings; CreateParser uses the first one for adbe.x509.rsa_sha1.
        /// </summary>
        internal PdfString[] Certificates
        {
            get
            {
                return GetArray<PdfString>(PdfName.Std.Cert, true);
            }
        }

        internal FileRange[] ByteRanges
        {
            get
            {
                // Returns null when ByteRange is missing, empty or has an odd count. Otherwise
                // each pair is read as offset and length, so [0, 1000, 17386, 2614] gives two
                // ranges.
                if (!TryGetIntArray(PdfName.Std.ByteRange, out var arr, false))
                    return null;
                if (arr.Length == 0 || arr.Length % 2 != 0)
                    return null;

                FileRange[] a = new FileRange[arr.Length / 2];
                for (int i = 0; i < a.Length; i++)
                {
                    a[i] = new FileRange { Left = arr[i * 2], Length = arr[i * 2 + 1] };
                }

                return a;
            }
        }
        internal int? Revision
        {
            get
            {
                return GetInt(PdfName.Std.R);
            }
        }


        internal int Version
        {
            get
            {
                return GetInt(PdfName.Std.V);
            }
        }

        internal int? AuthTime
        {
            get
            {
                return GetInt(PdfName.Std.Prop_AuthTime);
            }
        }
        internal PdfName AuthType
        {
            get
            {
                return Get<PdfName>(PdfName.Std.Prop_AuthType, true);
            }
        }
        /// <summary>
        /// Create a signature parser.
        /// </summary>
        public ISignatureParser CreateParser()
        {
            SignatureParser p;

            // For adbe.x509.rsa_sha1 the parser receives the first Cert entry; any other SubFilter
            // is passed to the parser by name.
            string filter = SubFilter;

            if (filter == AdbeX509RsaSha1)
            {
                p = new SignatureParser(
                    Contents.ToArray(),
                    Certificates[0].Bytes);
            }
            else
            {
                p = new SignatureParser(
                    Contents.ToArray(),
                    filter);
            }

            // The signed ranges are read from the document's source stream in 8192-byte chunks and
            // fed to the parser. The parser is then returned to the caller, who must dispose it.
            using (var s = new RangeStream(doc.incrementalState.SourceStream, ByteRanges))
            {
                byte[] buff = new byte[8192];
                int len;
                while ((len = s.Read(buff, 0, buff.Length)) > 0)
                {
                    p.Update(buff, 0, len);
                }
            }

            return p;
        }

        /// <summary>
        /// Verify the signature.
        /// </summary>
        public bool VerifySignatureValue()
        {
            // The parser is disposed once the result is known.
            using (ISignatureParser p = CreateParser())
                return p.VerifySignatureValue();
        }

        /// <summary>
        /// Verify the signature.
        /// </summary>
        /// <remarks>Obsolete. Use <see cref="VerifySignatureValue()"/> instead.</remarks>
        [Obsolete("Use VerifySignatureValue() instead")]
        public bool VerifySignature()
        {
            return VerifySignatureValue();
        }

        /// <summary>
        /// The type of PDF object that this dictionary describes.
        /// </summary>
        public string Type
        {
            get
            {
                return GetName(PdfName.Std.Type);
            }

            internal set
            {
                SetNameNotEmpty(PdfName.Std.Type, value);
            }
        }

        /// <summary>
        /// The name of the preferred security handler for verifying this signature. It shall be used when the value of Filter in the signature dictionary is Adobe.PPKLite; Adobe, the name of the default security handler, shall be used for all other cases.
        /// If the security handler for a digital signature is not available, the application can still determine that the ByteRange specifies the entire file.
        /// </summary>
        public string Filter
        {
            get
            {
                return GetName(PdfName.Std.Filter);
            }

            internal set
            {
                SetNameNotEmpty(PdfName.Std.Filter, value);
            }
        }

        /// <summary>
        /// The encoding format that shall be used by the security handler to write the signature value and to establish the byte range when signing and when validating the signature value via the ByteRange entry in the signature dictionary.
        /// </summary>
        public string SubFilter
        {
            get
            {
                return GetName(PdfName.Std.SubFilter);
            }

            internal set
            {
                SetNameNotEmpty(PdfName.Std.SubFilter, value);
            }
        }

        /// <summary>
        /// The signature value.
        /// </summary>
        public byte[] Contents
        {
            get
            {
                return GetPdfStringBytes(PdfName.Std.Contents);
            }

            internal set
            {
                SetPdfStringBytes(PdfName.Std.Contents, value);
            }
        }

        /// <summary>
        /// Owner Document.
        /// </summary>
        public EldeRaDocument Doc
        {
            get
            {
                return doc;
            }
        }

        /// <summary>
        /// The name of the person or authority signing the document.
        /// </summary>
        public string Name
        {
            get
            {
                return GetString(PdfName.Std.Name);
            }

            internal set
            {
                SetStringNotEmpty(PdfName.Std.Name, value);
            }
        }

        /// <summary>
        /// The time of signing.
        /// </summary>
        public PdfDateTime? SigningTime
        {
            get
            {
                return GetPdfDateTime(PdfName.Std.M);
            }

            internal set
            {
                SetPdfDateTime(PdfName.Std.M, value);
            }
        }

        /// <summary>
        /// Location.
        /// </summary>
        public string Location
        {
            get
            {
                return GetString(PdfName.Std.Location);
            }

            internal set
            {
                SetStringNotEmpty(PdfName.Std.Location, value);
            }
        }

        /// <summary>
        /// Reason.
        /// </summary>
        public string Reason
        {
            get
            {
                return GetString(PdfName.Std.Reason);
            }

            internal set
            {
                SetStringNotEmpty(PdfName.Std.Reason, value);
            }
        }
        /// <summary>
        /// Contact info.
        /// </summary>
        public string ContactInfo
        {
            get
            {
                return GetString(PdfName.Std.ContactInfo);
            }

            internal set
            {
                SetStringNotEmpty(PdfName.Std.ContactInfo, value);
            }
        }
    }
}
