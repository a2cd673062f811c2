/*
 * Parses a JPEG 2000 file through a BigEndianReader. It records where each contiguous codestream
 * lies, fills Jp2Info flags and the Jp2Boxes metadata, and runs a CodestreamValidator over the
 * result. ReadBoxes is the entry point: it checks the signature, requires a File Type box, then
 * walks the top-level boxes and sends each known type to its reader, with the header box walked
 * again by ReadHeaderBox into its subbox readers. A file without the signature is accepted only
 * when it begins with a codestream marker, and then validation is skipped. Most per-box readers
 * catch their own exceptions, so a damaged optional box only leaves its metadata unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class Jp2Decoder
    {
        private readonly BigEndianReader reader;
        /// <summary>
        /// Filled only by ReadCodestreamBox, one entry per codestream box and in file order, in
        /// step with codestreamLengths. ReadBoxes never clears them, so a second call appends to
        /// what the first found.
        /// </summary>
        private List<int> codestreamOffsets = default;
        private List<int> codestreamLengths = default;
        /// <summary>
        /// Set true once the signature matches and false on the raw codestream path; it stays at
        /// its default until ReadBoxes runs.
        /// </summary>
        public bool IsJp2Format = default;

        /// <summary>
        /// Returns a fresh long[] copy on each call, so callers can change it without touching the
        /// decoder. If ReadBoxes took the raw codestream path or was never called, the list is
        /// still null and this getter throws NullReferenceException.
        /// </summary>
        public virtual long[] CodestreamOffsets
        {
            get
            {
                int amount = this.codestreamOffsets.Count;
                long[] values = new long[amount];
                for (int ix = 0; ix < amount; ix++)
                {
                    values[ix] = this.codestreamOffsets[ix];
                }

                return values;
            }
        }

        /// <summary>
        /// Both first-codestream properties need ReadBoxes to have stored at least one codestream
        /// box; otherwise the null or empty list throws.
        /// </summary>
        public virtual int FirstCodestreamOffset => this.codestreamOffsets[0];
        public virtual int FirstCodestreamLength => this.codestreamLengths[0];

        /// <summary>
        /// Created once per decoder and never reset, so the box readers add to the same lists each
        /// time ReadBoxes is called.
        /// </summary>
        private readonly Jp2Boxes metadata = new Jp2Boxes();
        public Jp2Boxes Metadata => this.metadata;

        private Jp2Info info = default;
        public Jp2Info Info
        {
            get => this.info;
            private set => this.info = value;
        }

        private CodestreamValidator validator = default;
        public CodestreamValidator Validator
        {
            get => this.validator;
            private set => this.validator = value;
        }

        /// <summary>
        /// When true, a failed validation in ReadBoxes throws; when false, the error text is built
        /// but not raised.
        /// </summary>
        private bool strictValidation = default;
        public bool StrictValidation
        {
            get => this.strictValidation;
            set => this.strictValidation = value;
        }

        /// <summary>
        /// Chooses which validator entry point ReadBoxes passes the codestream prefix to: n with
        /// the byte count when true, l otherwise.
        /// </summary>
        private bool readCodestreamFull = default;
        public bool ReadCodestreamFull
        {
            get => this.readCodestreamFull;
            set => this.readCodestreamFull = value;
        }

        /// <summary>
        /// Caps how many leading codestream bytes ReadBoxes hands to the validator; zero or a
        /// negative value means the whole first codestream is read.
        /// </summary>
        private int maxCodestreamBytes = 65536;
        public int MaxCodestreamBytes
        {
            get => this.maxCodestreamBytes;
            set => this.maxCodestreamBytes = value;
        }

        public Jp2Decoder(
            BigEndianReader reader
        )
        {
            this.reader = reader;
        }

        /// <summary>
        /// Info and Validator are replaced on every call, but the codestream lists and Metadata are
        /// not. Control goes: signature check, File Type box, box walk, codestream check,
        /// validation of the first codestream prefix, and finally Validator.a with Info.
        /// </summary>
        public virtual void ReadBoxes()
        {
            this.Info = new Jp2Info();
            this.Validator = new CodestreamValidator();
            int boxType;
            int boxLength;
            long extendedLength = 0;
            int boxStart;

            bool headerFound = false;

            bool end = false;
            int subboxOrder = 0;
            try
            {
                // Signature box
                int signatureLength = this.reader.ot();
                int signatureType = this.reader.ot();
                int signatureContent = this.reader.ot();
                // All three leading values must equal these constants for the JP2 path; any
                // mismatch goes to the raw codestream branch, which rewinds to offset 0 before
                // testing again.
                if ((signatureLength == 12) && (signatureType == 1783636000) && (signatureContent == 218793738))
                {
                    this.IsJp2Format = true;
                    this.Info.af = true;
                    this.Info.ag = 0;
                    this.Info.ah = 12;

                    // File Type box
                    if (!this.ReadFileTypeBox())
                    {
                        // The File Type box must come right after the signature. ReadFileTypeBox
                        // returns false only when the type value does not match; a zero length
                        // throws from inside it instead.
                        throw new InvalidOperationException("Invalid JP2 file: File Type box missing");
                    }

                    // Box handling
                    do
                    {
#pragma warning disable 162, 219, 642
                        // pointer to start of current box
                        boxStart = this.reader.hc;

                        // Read box length
                        boxLength = this.reader.ot();
                        // A box ending exactly at om() is treated as the last one. The loop then
                        // stops after handling it and skips the seek at the bottom.
                        if (boxStart + boxLength == this.reader.om())
                        {
                            end = true;
                        }

                        // Read box type
                        boxType = this.reader.ot();

                        // A stored length of zero means the box runs to om(). Example: boxStart
                        // 1000 with om() at 5000 gives a boxLength of 4000.
                        if (boxLength == 0)
                        {
                            // This is the last box in file
                            end = true;

                            // Length is determined by starting position of box and length of file
                            boxLength = this.reader.om() - boxStart;
                        }
                        else if (boxLength == 1)
                        {
                            // Special case where length is determined by following long
                            extendedLength = this.reader.ov();
                            // An extended length is read with ov and then refused. The IOException
                            // is not an EndOfStreamException, so it passes through the catch below
                            // to the caller.
                            throw new IOException("File too long.");
                        }
                        else
                        {
                            // Reset for every ordinary box, so an earlier value never reaches the
                            // box readers.
                            extendedLength = 0;
                        }

                        switch (boxType)
                        {
                            case 1785737827: // 'jp2c' Contiguous codestream box
                                // The header must come before any codestream box. A codestream box
                                // met first stops parsing, while later codestream boxes are each
                                // recorded.
                                if (!headerFound)
                                {
                                    throw new InvalidOperationException("Invalid JP2 file: JP2Header box not found before Contiguous codestream box ");
                                }

                                // Store the position and length of this codestream
                                this.ReadCodestreamBox(boxStart, boxLength, extendedLength);

                                // Info.bi keeps the start of the most recent codestream box, so
                                // with several codestream boxes it ends up pointing at the last
                                // one.
                                this.Info.bh = true;
                                this.Info.bi = boxStart;
                                break;

                            case 1785737832: // 'jp2h' JP2 Header box
                                // A second header box raises Info.ar before throwing, so the count
                                // is already 2 when the exception leaves.
                                if (headerFound)
                                {
                                    this.Info.ar++;
                                    throw new InvalidOperationException("Invalid JP2 file: Multiple JP2Header boxes found");
                                }

                                // subboxOrder is passed by ref so the ordinal recorded for each
                                // subbox keeps counting across the whole header.
                                this.ReadHeaderBox(boxStart, boxLength, extendedLength, ref subboxOrder);

                                headerFound = true;

                                this.Info.ao = true;
                                this.Info.ap = boxStart;
                                this.Info.aq = boxLength;
                                this.Info.ar = 1;
                                break;

                            // 'jp2i'
                            case 1785737833:
                                this.ReadXmlBox(boxLength);

                                // Info.bj is set when any of these three box types shows up before
                                // the header box; the same boxes after the header leave it
                                // unchanged.
                                if (!headerFound)
                                {
                                    this.Info.bj = true;
                                }

                                break;

                            // 'xml '
                            case 2020437024:
                                this.ReadTextBox(boxLength);

                                if (!headerFound)
                                {
                                    this.Info.bj = true;
                                }

                                break;

                            // 'uuid'
                            case 1970628964:
                                this.ReadUuidBox(boxLength);

                                if (!headerFound)
                                {
                                    this.Info.bj = true;
                                }

                                break;

                            // 'uinf'
                            case 1969843814:
                                // The remaining cases hand only the box length to their readers,
                                // which read from the reader's current position, and none of them
                                // set Info flags.
                                this.ReadUuidInfoBox(boxLength);
                                break;

                            // 'rreq'
                            case 1920099697:
                                this.ReadExtendedHeaderBox(boxLength);
                                break;

                            // 'jpr '
                            case 1785754144:
                                this.ReadMetadataBox(boxLength);
                                break;

                            // 'lbl '
                            case 1818389536:
                                this.ReadAnnotationBox(boxLength);
                                break;

                            // 'asoc'
                            case 1634955107:
                                this.ReadDataEntryBox(boxLength);
                                break;

                            // 'dtbl'
                            case 1685348972:
                                this.ReadColorSpaceBox(boxLength);
                                break;

                            // 'ftbl'
                            case 1718903404:
                                this.ReadCaptureInfoBox(boxLength);
                                break;

                            // 'cref'
                            case 1668441446:
                                this.ReadDisplayInfoBox(boxLength);
                                break;

                            // 'jpch'
                            case 1785750376:
                                this.ReadIntellectualPropertyBox(boxLength);
                                break;

                            // 'jplh'
                            case 1785752680:
                                this.ReadXmlMetadataBox(boxLength);
                                break;
                            // Unknown box types are skipped over by the seek below.
                            default:
                                break;
                        }

                        if (!end)
                        {
                            // Seeking to boxStart + boxLength after every box keeps the walk
                            // aligned however far a box reader got, including after one that
                            // swallowed an exception halfway through.
                            this.reader.ol(boxStart + boxLength);
                        }
#pragma warning restore 162, 219, 642
                    } while (!end);
                }
                else
                {
                    // File is not JP2, perhaps it's a single J2K codestream,
                    // this we can check only for identifier 0xFF4F
                    this.reader.ol(0);
                    int marker = this.reader.@or();
                    // Only this marker value is accepted here; anything else means the input is
                    // neither a JP2 file nor a bare codestream.
                    if (marker != -177)
                    {
                        throw new InvalidOperationException("File is neither valid JP2 file nor valid JPEG 2000 codestream");
                    }

                    this.IsJp2Format = false;
                    // Rewinds so the caller can decode the codestream from its first byte. This
                    // path returns before any validation or codestream-list checks.
                    this.reader.ol(0);
                    return;
                }
            }
            catch (EndOfStreamException)
            {
                // Any EndOfStreamException during the walk, from a read or from EnsureAvailable,
                // becomes this error. That includes one raised after a codestream box was already
                // recorded.
                throw new InvalidOperationException("EOF reached before finding Contiguous Codestream Box");
            }

            // The loop can end at the last box without having met a codestream box, so this check
            // is what makes one required.
            if (this.codestreamOffsets == null || this.codestreamOffsets.Count == 0)
            {
                throw new InvalidOperationException("Invalid JP2 file: Contiguous codestream box missing");
            }

            try
            {
                // The position is saved and restored so that reading the codestream prefix leaves
                // the reader where the box walk finished.
                int savedPosition = this.reader.hc;
                this.reader.ol(this.codestreamOffsets[0]);
                // Example: a 200000-byte codestream with MaxCodestreamBytes 65536 gives idx 65536;
                // with MaxCodestreamBytes 0 it gives 200000.
                int idx = (this.MaxCodestreamBytes > 0) ? Math.Min(this.codestreamLengths[0], this.MaxCodestreamBytes) : this.codestreamLengths[0];
                // Checked before allocating, so a length larger than what remains throws here. The
                // empty catch below then skips validation of the prefix without failing the call.
                this.EnsureAvailable(idx);
                byte[] ba = new byte[idx];
                this.reader.op(ba, 0, idx);
                if (this.ReadCodestreamFull)
                {
                    this.Validator.n(ba, idx);
                }
                else
                {
                    this.Validator.l(ba);
                }

                this.reader.ol(savedPosition);
            }
            catch (Exception)
            {
            }

            // Runs even when the prefix read above failed, so this validator step always sees the
            // Info gathered from the box walk.
            this.Validator.a(this.Info);

            // check
            if (this.Validator.f)
            {
                string err = this.Validator.o();
                // Validator.o is called whenever f is set, but its text only leaves the method
                // through this exception in strict mode.
                if (this.StrictValidation)
                {
                    throw new InvalidOperationException("JP2 validation failed:\n" + err);
                }
            }
            else
            {
                var xx = this.Validator.g;
            }

            return;
        }

        /// <summary>
        /// Reads a File Type box at the current position and returns true when its type matches. It
        /// records its offset and length in Info, notes whether the brand and the compatibility
        /// list contain the same constant, and hands the list to the validator.
        /// </summary>
        public virtual bool ReadFileTypeBox()
        {
            int len = 0;
            long extendedLength = 0L;
            // The position is taken before the length is read, so Info.aj is the start of the box
            // header.
            int pos = this.reader.hc;

            // Read length
            len = this.reader.ot();
            // A zero length is refused here, even though the box walk treats zero as "to end of
            // file"; the File Type box may not be the last box.
            if (len == 0)
            {
                throw new InvalidOperationException("Zero-length of Profile Box");
            }

            // Read type ('ftyp')
            if (this.reader.ot() != 1718909296)
            {
                return false;
            }

            // These Info fields are set once the type matches, before the extended-length case can
            // abort, so they survive that IOException.
            this.Info.ai = true;
            this.Info.aj = pos;
            this.Info.ak = len;

            // Special case where length is determined by following long
            if (len == 1)
            {
                // Validator.k receives the marker and the extended value before the method gives
                // up with IOException.
                extendedLength = this.reader.ov();
                this.Validator.k(len, extendedLength);
                throw new IOException("File too long.");
            }

            // brand ('jp2 ')
            int brand = this.reader.ot();
            this.Info.al = brand == 1785737760;
            this.Info.an = this.reader.ot();

            // compatibility list
            int count = (len - 16) / 4;
            // count is (len - 16) / 4, so len 24 gives two entries and len 18 gives zero. A len
            // below 16 makes the byte count negative, and EnsureAvailable throws
            // EndOfStreamException.
            this.EnsureAvailable(count * 4);
            int[] compatibility = new int[count];
            for (int index = 0; index < count; ++index)
            {
                compatibility[index] = this.reader.ot();
                // Info.am becomes true if any entry matches, no matter where in the list it sits.
                if (compatibility[index] == 1785737760)
                {
                    this.Info.am = true;
                }
            }


            this.Validator.m(compatibility, true);
            return true;

        }

        /// <summary>
        /// Walks the subboxes of the header box by absolute position, seeking before each header
        /// read, and records each subbox's presence and ordinal in Info. Any exception stops the
        /// walk without error, and the method always returns true.
        /// </summary>
        public virtual bool ReadHeaderBox(
            long boxStart, int boxLength, long extendedLength, ref int subboxOrder
        )
        {

            // Get length of box
            if (boxLength == 0)
            {
                // A zero length would make headerEnd equal to boxStart, so the check refuses it
                // before the loop.
                throw new InvalidOperationException("Zero-length of JP2Header Box");
            }

            // Loop on the sub-boxes of the header
            try
            {
                byte[] buf = new byte[16];
                // Example: boxStart 32 and boxLength 45 give subbox reading from 40 up to 77.
                long headerEnd = boxStart + boxLength;
                // The first 8 bytes of the box are skipped; ReadBoxes has already taken its length
                // and type.
                int position = (int)(boxStart + 8);
                while (position < headerEnd)
                {
                    // read header
                    this.reader.ol(position);
                    this.reader.op(buf, 0, 8);
                    int subboxLength;
                    int subboxType;
                    unchecked
                    {
                        // Assembled big-endian by hand, so bytes 00 00 00 16 give a length of 22.
                        // The unchecked block lets a high bit in the first byte produce a negative
                        // int rather than overflow.
                        subboxLength = (int)(((uint)buf[0] << 24) | ((uint)buf[1] << 16) | ((uint)buf[2] << 8) |
                                     (uint)buf[3]);
                        subboxType = (int)(((uint)buf[4] << 24) | ((uint)buf[5] << 16) | ((uint)buf[6] << 8) |
                                    (uint)buf[7]);
                    }

                    switch (subboxType)
                    {
                        // ihdr records its ordinal and keeps one value from 10 bytes into its
                        // payload. The seek to position + 18 counts the 8-byte subbox header plus
                        // those 10 bytes.
                        case 1768449138: /* 'ihdr' */
                            this.Info.@as = true;
                            this.Info.at = subboxOrder++;

                            this.reader.ol(position + 8 + 10);
                            this.Info.au = this.reader.on();
                            break;

                        // 'colr' color specification box
                        case 1668246642:
                            this.Info.av = true; // colr present
                            this.Info.aw = subboxOrder++;

                            // The payload is subboxLength - 8 bytes. A colr subbox with no payload
                            // reaches colourData[0] on an empty array, and the catch at the end
                            // then stops the header walk.
                            this.EnsureAvailable(subboxLength - 8);
                            byte[] colourData = new byte[subboxLength - 8];
                            reader.op(colourData, 0, subboxLength - 8);

                            // Only when the first payload byte is 2 is an embedded profile pulled
                            // out.
                            if (colourData[0] == 2)
                            {
                                unchecked
                                {
                                    // The profile length is read big-endian from bytes 3..6, and
                                    // the copy also starts at byte 3, so the stored array begins
                                    // with those four length bytes.
                                    int profileLength = (int)(((uint)colourData[3] << 24) | ((uint)colourData[4] << 16) |
                                                      ((uint)colourData[5] << 8) | (uint)colourData[6]);
                                    // A zero or oversized length skips the profile quietly.
                                    // Example: a 100-byte payload accepts lengths up to 97.
                                    if (profileLength > 0 && profileLength <= colourData.Length - 3)
                                    {
                                        byte[] profile = new byte[profileLength];
                                        Array.Copy(colourData, 3, profile, 0, profileLength);
                                        if (this.Validator.j(profile))
                                        {
                                            this.Metadata.SetContiguousCodestream(profile);
                                        }
                                        else
                                        {
                                            this.Metadata.SetContiguousCodestream(profile);
                                        }
                                    }
                                }
                            }

                            break;

                        // 'bpcc'
                        case 1651532643:
                            this.Info.ax = true;
                            this.Info.ay = subboxOrder++;
                            // A bpcc subbox with 8 or fewer bytes still records its presence and
                            // ordinal but stores no raw components.
                            int szDataLen = subboxLength - 8;
                            if (szDataLen > 0)
                            {
                                this.EnsureAvailable(szDataLen);
                                byte[] bitsData = new byte[szDataLen];
                                this.reader.op(bitsData, 0, szDataLen);
                                this.Metadata.CaptureResolution = new BitsPerComponentBox2 { RawComponents = bitsData };
                            }

                            break;

                        // 'res ' Resolution box
                        case 1919251232:
                            this.Info.bf = true; // res present
                            this.Info.bg = subboxOrder++;

                            // The nested boxes are read from just past this subbox's 8-byte header
                            // up to its end, both as absolute positions.
                            int resolutionStart = position + 8;
                            int resolutionEnd = position + subboxLength;
                            this.ReadResolutionBoxes(resolutionStart, resolutionEnd);
                            break;

                        // 'cdef' Channel definition
                        case 1667523942:
                            this.Info.bd = true;
                            this.Info.be = subboxOrder++;

                            // These three subbox readers get the full subbox length and start
                            // reading wherever the reader stands after the 8-byte header.
                            this.ReadChannelDefinitionBox(subboxLength);
                            break;

                        // 'pclr' Palette
                        case 1885564018:
                            this.Info.az = true;
                            this.Info.ba = subboxOrder++;

                            this.ReadPaletteBox(subboxLength);
                            break;

                        // 'cmap' Component mapping
                        case 1668112752:
                            this.Info.bb = true;
                            this.Info.bc = subboxOrder++;

                            this.ReadComponentMappingBox(subboxLength);
                            break;

                        default:
                            break;
                    }

                    // move counter till next box
                    position += subboxLength;
                    // A zero-length subbox would keep position still forever, so the walk stops at
                    // it.
                    if (subboxLength == 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return true;

        }

        /// <summary>
        /// Walks the nested boxes between two absolute positions, turning each of the two
        /// recognised types into a pair of double resolutions stored on Metadata.DisplayResolution.
        /// Other nested types are stepped over by their length.
        /// </summary>
        private void ReadResolutionBoxes(
            int start, int szFirstResolutionEnd
        )
        {
            byte[] buf = new byte[8];

            int position = start;
            while (position < szFirstResolutionEnd)
            {
                this.reader.ol(position);
                this.reader.op(buf, 0, 8);
                int len, type;

                unchecked
                {
                    // Big-endian assembly as in ReadHeaderBox; len moves position to the next
                    // nested box.
                    len = (int)(((uint)buf[0] << 24) | ((uint)buf[1] << 16) | ((uint)buf[2] << 8) | (uint)buf[3]);
                    type = (int)(((uint)buf[4] << 24) | ((uint)buf[5] << 16) | ((uint)buf[6] << 8) | (uint)buf[7]);
                }

                // 'resc' capture resolution
                if (type == 1919251299)
                {

                    // The ten bytes hold four unsigned 16-bit fields followed by two signed
                    // exponent bytes.
                    byte[] resData = new byte[10];

                    reader.op(resData, 0, 10);
                    // Values are read as unsigned 16-bit fields. A zero
                    // denominator gives infinity or NaN, not an exception.
                    var verticalRes = (ushort)(((uint)resData[0] << 8) | resData[1]);
                    var verticalResDenom = (ushort)(((uint)resData[2] << 8) | resData[3]);
                    var horizontalRes = (ushort)(((uint)resData[4] << 8) | resData[5]);
                    var horizontalResDenom = (ushort)(((uint)resData[6] << 8) | resData[7]);

                    // exponents { -128 .. +127 } so must check first bit for sign extension
                    var verticalResExponent = (sbyte)resData[8];
                    var horizontalResExponent = (sbyte)resData[9];

                    // Each value is numerator / denominator * 10^exponent. Example: 300, 1,
                    // exponent 2 gives 30000; 72, 1, exponent 0 gives 72.
                    var horizumtalReslution = (double)horizontalRes / (double)horizontalResDenom * Math.Pow(10, horizontalResExponent);
                    var verticalReslution = (double)verticalRes / (double)verticalResDenom * Math.Pow(10, verticalResExponent);

                    // DisplayResolution is created on first use and then shared by both nested
                    // types, so a later box updates the same object.
                    if (this.Metadata.DisplayResolution == default)
                    {
                        this.Metadata.DisplayResolution = new DisplayResolutionBox();
                    }

                    // For this type c receives the horizontal value first and the vertical second.
                    this.Metadata.DisplayResolution.c(horizumtalReslution, verticalReslution);
                }
                // 'resd' default display resolution
                else if (type == 1919251300)
                {
                    // Same ten-byte layout as above, with the x fields first and the y fields
                    // second.
                    byte[] resData = new byte[10];
                    reader.op(resData, 0, 10);
                    var xRes = (ushort)(((uint)resData[0] << 8) | resData[1]);
                    var xResDenom = (ushort)(((uint)resData[2] << 8) | resData[3]);
                    var yRes = (ushort)(((uint)resData[4] << 8) | resData[5]);
                    var yResDenom = (ushort)(((uint)resData[6] << 8) | resData[7]);

                    var xResExp = (sbyte)resData[8];
                    var yResExp = (sbyte)resData[9];

                    var xReslution = (double)xRes / (double)xResDenom * Math.Pow(10, xResExp);
                    var yReslution = (double)yRes / (double)yResDenom * Math.Pow(10, yResExp);

                    if (this.Metadata.DisplayResolution == default)
                    {
                        this.Metadata.DisplayResolution = new DisplayResolutionBox();
                    }

                    // d receives the y value first and the x value second.
                    this.Metadata.DisplayResolution.d(yReslution, xReslution);
                }

                position += len;
                // A zero length would loop forever, so the walk stops at it.
                if (len == 0)
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Reads an entry count and then three values per entry, passing each entry to
        /// Metadata.BitsPerComponent.a. Any read failure ends parsing quietly and keeps the entries
        /// already added.
        /// </summary>
        private void ReadChannelDefinitionBox(
            int boxLength
        )
        {
            try
            {

                short entryCount = this.reader.@or();
                // The count is a signed short, so a stored count above 32767 reads as negative and
                // the whole box is skipped.
                if (entryCount <= 0)
                {
                    return;
                }

                // Created only when missing, so entries from several such boxes pile up in one
                // object.
                if (this.Metadata.BitsPerComponent == default)
                {
                    this.Metadata.BitsPerComponent = new BitsPerComponentBox();
                }


                for (int index = 0; index < entryCount; index++)
                {
                    short channel = this.reader.@or();
                    short channelType = this.reader.@or();
                    unchecked
                    {
                        // Masked to 16 bits, so a raw -1 becomes 65535.
                        int association = this.reader.@or() & (int)0xffff;
                        Compression kind;

                        // Types 0, 1 and 2 map to the first three enum values; any other type,
                        // including negatives, maps to Compression.Max.
                        switch (channelType)
                        {
                            case 0:
                                kind = Compression.None;
                                break;
                            case 1:
                                kind = Compression.Fast;
                                break;
                            case 2:
                                kind = Compression.Best;
                                break;
                            default:
                                kind = Compression.Max;
                                break;
                        }
                        this.Metadata.BitsPerComponent.a(channel, kind, association);
                    }
                }
                var xx = this.Metadata.BitsPerComponent.c;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Stores the start and length of one codestream box's payload. The start is taken from the
        /// reader's hc value when called, and the length is what remains of the box from that
        /// point. It always returns true.
        /// </summary>
        public virtual bool ReadCodestreamBox(
            long boxStart, int boxLength, long extendedLength
        )
        {
            int codestreamOffset = this.reader.hc;

            // Save current position as start of the codestream
            if (this.codestreamOffsets == default)
            {
                this.codestreamOffsets = new List<int>(10);
            }

            this.codestreamOffsets.Add(codestreamOffset);
            // Example: boxStart 100, hc 108 and boxLength 5000 give 4992. For a box marked "to end
            // of file", boxLength was already replaced by ReadBoxes.
            int codestreamLength = boxLength - (int)(codestreamOffset - boxStart);

            // A negative length is refused only after the offset was added, so on this error the
            // two lists differ in count.
            if (codestreamLength < 0)
            {
                throw new InvalidOperationException("Invalid JP2 file: Contiguous Codestream box length is smaller than its own header");
            }

            if (this.codestreamLengths == default)
            {
                this.codestreamLengths = new List<int>(10);
            }

            this.codestreamLengths.Add(codestreamLength);

            return true;
        }

        /// <summary>
        /// Box lengths of 8 or less carry no payload and add nothing. Otherwise both the raw bytes
        /// and their UTF-8 text go into IntellectualPropertyBoxes.
        /// </summary>
        public virtual void ReadXmlBox(
            int boxLength
        )
        {
            if (boxLength <= 8)
            {
                return;
            }

            try
            {
                // The payload is everything after the 8-byte header; EnsureAvailable refuses it
                // before allocation when too few bytes remain.
                int dataLength = boxLength - 8;
                this.EnsureAvailable(dataLength);
                byte[] buf = new byte[dataLength];
                this.reader.op(buf, 0, dataLength);
                string text = default;
                try
                {
                    text = Encoding.UTF8.GetString(buf);
                }
                catch
                {
                }

                this.Metadata.IntellectualPropertyBoxes.Add(new IntellectualPropertyBox { Data = buf, Text = text });
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Decodes the payload as UTF-8 and adds one XmlBox per box. A failure while reading drops
        /// the whole box.
        /// </summary>
        public virtual void ReadTextBox(
            int boxLength
        )
        {
            if (boxLength <= 8)
            {
                return;
            }

            try
            {
                int dataLength = boxLength - 8;
                this.EnsureAvailable(dataLength);
                byte[] buf = new byte[dataLength];
                this.reader.op(buf, 0, dataLength);

                string str = Encoding.UTF8.GetString(buf);
                this.Metadata.XmlBoxes.Add(new XmlBox { Contents = str });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Needs more than 24 bytes, the 8-byte header plus the 16-byte UUID, so a UUID box with no
        /// payload is left out.
        /// </summary>
        public virtual void ReadUuidBox(
            int boxLength
        )
        {
            // check
            if (boxLength <= 24)
            {
                return;
            }

            // read
            try
            {
                byte[] buf = new byte[16];
                this.reader.op(buf, 0, 16);

                // The UUID is read big-endian, so its string form follows the byte order stored in
                // the file, as UuidBox.XmpId and ExifId do.
                Guid guid = new Guid(buf, true);

                // the payload is everything left in the box
                int dataLength = boxLength - 24;
                // Example: boxLength 100 leaves 76 payload bytes.
                this.EnsureAvailable(dataLength);
                byte[] payload = new byte[dataLength];
                this.reader.op(payload, 0, dataLength);
                this.Metadata.UuidBoxes.Add(new UuidBox { Uuid = guid, Data = payload });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks the nested boxes inside this box until the reader's hc passes the end computed
        /// from the position after the header. The result replaces Metadata.UuidInfo only if the
        /// walk ends without an exception.
        /// </summary>
        public virtual void ReadUuidInfoBox(
            int boxLength
        )
        {
            if (boxLength <= 8)
            {
                return;
            }

            try
            {
                var box = new UuidInfoBox();

                var pos = this.reader.hc;
                // The bound is pos + boxLength - 8 because pos was taken after ReadBoxes had
                // consumed the 8-byte header.
                while (this.reader.hc < pos + boxLength - 8)
                {
                    byte[] buf = new byte[8];
                    this.reader.op(buf, 0, 8);
                    int len, type;

                    unchecked
                    {
                        len = (int)(((uint)buf[0] << 24) | ((uint)buf[1] << 16) | ((uint)buf[2] << 8) | (uint)buf[3]);
                        type = (int)(((uint)buf[4] << 24) | ((uint)buf[5] << 16) | ((uint)buf[6] << 8) | (uint)buf[7]);
                    }

                    if (type == 1970041716)
                    {
                        // The count read here gives how many 16-byte UUIDs follow; each one is
                        // added to box.Uuids.
                        short uuidCount = this.reader.@or();

                        for (int index = 0; index < uuidCount; index++)
                        {
                            byte[] uuidBytes = new byte[16];
                            this.reader.op(uuidBytes, 0, 16);
                            box.Uuids.Add(new Guid(uuidBytes));
                        }
                    }
                    // 'url '
                    else if (type == 1970433056)
                    {
                        // Four values are read; only the first and fourth are kept, as MajorFlags
                        // and MinorFlags.
                        box.MajorFlags = this.reader.on();
                        this.reader.on();
                        this.reader.on();
                        box.MinorFlags = this.reader.on();

                        // The name is what remains after the 8-byte header and the four values.
                        // Example: len 30 gives an 18-byte name, with trailing NULs trimmed.
                        int nameLen = len - 12;
                        if (nameLen > 0)
                        {
                            this.EnsureAvailable(nameLen);
                            byte[] name = new byte[nameLen];
                            this.reader.op(name, 0, nameLen);

                            box.Url = Encoding.UTF8.GetString(name).TrimEnd('\0');
                        }
                    }
                    else
                    {
                        // Unknown nested boxes are skipped by seeking past their payload; a length
                        // of 8 or less moves nothing.
                        int leftover = len - 8;
                        if (leftover > 0)
                        {
                            this.reader.ol(this.reader.hc + leftover);
                        }
                    }
                }

                this.Metadata.UuidInfo = box;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads two masks of maskLength bytes, then a list of standard features and a list of
        /// vendor UUIDs, each followed by its own mask. The parsed box replaces
        /// Metadata.ReaderRequirements only when every read succeeds.
        /// </summary>
        public virtual void ReadExtendedHeaderBox(
            int boxLength
        )
        {
            if (boxLength <= 8)
            {
                return;
            }

            try
            {
                var box = new ReaderRequirementsBox();

                byte maskLength = this.reader.on();

                byte[] fullyUnderstandMask = new byte[maskLength];
                this.reader.op(fullyUnderstandMask, 0, maskLength);
                byte[] displayMask = new byte[maskLength];
                this.reader.op(displayMask, 0, maskLength);

                short standardFeatureCount = this.reader.@or();
                short vendorFeatureCount;

                // Only the feature numbers are kept; the per-feature mask that follows each one is
                // passed over by calling on maskLength times.
                for (int index = 0; index < standardFeatureCount; index++)
                {
                    ushort feature = (ushort)this.reader.@or();
                    box.StandardFeatures.Add(feature);

                    for (int skip = 0; skip < maskLength; skip++)
                    {
                        this.reader.on();
                    }
                }

                // The count is a signed short, so a stored value above 32767 makes the loop below
                // run zero times.
                vendorFeatureCount = this.reader.@or();

                for (int index = 0; index < vendorFeatureCount; index++)
                {
                    byte[] vendorBytes = new byte[16];
                    this.reader.op(vendorBytes, 0, 16);

                    box.VendorFeatures.Add(new Guid(vendorBytes));

                    for (int skip = 0; skip < maskLength; skip++)
                    {
                        this.reader.on();
                    }
                }

                // Example: a first mask byte of 0x20 gives false and 0x00 gives true. A zero
                // maskLength always gives false.
                box.IsJp2Compatible = maskLength > 0 && (fullyUnderstandMask[0] & 32) == 0;
                this.Metadata.ReaderRequirements = box;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Decodes the payload as UTF-8 into a JprBox Text. The raw-bytes fallback runs only if
        /// decoding throws.
        /// </summary>
        public virtual void ReadMetadataBox(int szDataLen)
        {
            if (szDataLen <= 8)
            {
                return;
            }

            try
            {
                int szSubboxDataLen = szDataLen - 8;
                this.EnsureAvailable(szSubboxDataLen);
                byte[] dataBuf = new byte[szSubboxDataLen];
                this.reader.op(dataBuf, 0, szSubboxDataLen);

                try
                {
                    string metadataId = Encoding.UTF8.GetString(dataBuf);
                    this.Metadata.JprBoxes.Add(new JprBox { Text = metadataId });
                }
                catch
                {
                    this.Metadata.JprBoxes.Add(new JprBox { Data = dataBuf });
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Same pattern as ReadMetadataBox, except the entries go into Metadata.AssociationBoxes as
        /// LabelBox values.
        /// </summary>
        public virtual void ReadAnnotationBox(int szDataLen)
        {
            if (szDataLen <= 8)
            {
                return;
            }

            try
            {
                int szSubboxDataLen = szDataLen - 8;
                this.EnsureAvailable(szSubboxDataLen);
                byte[] dataBuf = new byte[szSubboxDataLen];
                this.reader.op(dataBuf, 0, szSubboxDataLen);

                try
                {
                    string metadataId = Encoding.UTF8.GetString(dataBuf);
                    this.Metadata.AssociationBoxes.Add(new LabelBox { Label = metadataId });
                }
                catch
                {
                    this.Metadata.AssociationBoxes.Add(new LabelBox { Data = dataBuf });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns an empty array for lengths of 8 or less; otherwise it returns the payload after
        /// the 8-byte header. It has no catch, so EnsureAvailable's EndOfStreamException reaches
        /// the caller, which swallows it.
        /// </summary>
        private byte[] ReadBoxData(int szDataLen)
        {
            if (szDataLen <= 8)
            {
                return Array.Empty<byte>();
            }

            int szSubboxDataLen = szDataLen - 8;
            this.EnsureAvailable(szSubboxDataLen);
            byte[] dataBuf = new byte[szSubboxDataLen];
            this.reader.op(dataBuf, 0, szSubboxDataLen);

            return dataBuf;
        }

        /// <summary>
        /// The gate used before every length-driven allocation: a negative length, or one above
        /// om() minus hc, throws EndOfStreamException, which ReadBoxes turns into
        /// InvalidOperationException.
        /// </summary>
        private void EnsureAvailable(int length)
        {
            if (length < 0 || length > this.reader.om() - this.reader.hc)
            {
                throw new EndOfStreamException();
            }
        }

        /// <summary>
        /// The five readers below share one pattern: ReadBoxData gets the payload and a Parse
        /// method turns it into an object stored on Metadata. A box of 8 bytes or less still
        /// reaches Parse with an empty array.
        /// </summary>
        public virtual void ReadDataEntryBox(
            int boxLength
        )
        {
            try
            {
                AssociationBox boxRes = AssociationBox.Parse(this.ReadBoxData(boxLength));
                this.Metadata.ColourBoxes.Add(boxRes);
            }
            catch (Exception)
            {
            }
        }

        public virtual void ReadColorSpaceBox(
            int boxLength
        )
        {
            try
            {
                // Unlike the others, this reader replaces a single property, so only the last such
                // box parsed without error is kept.
                this.Metadata.FileType = DataReferenceBox.Parse(this.ReadBoxData(boxLength));
            }
            catch (Exception)
            {
            }
        }

        public virtual void ReadCaptureInfoBox(
            int boxLength
        )
        {
            try
            {
                FragmentTableBox box = FragmentTableBox.Parse(this.ReadBoxData(boxLength));
                this.Metadata.PaletteBoxes.Add(box);
            }
            catch (Exception)
            {
            }
        }

        public virtual void ReadDisplayInfoBox(
            int boxLength
        )
        {
            try
            {
                CrossReferenceBox box = CrossReferenceBox.Parse(this.ReadBoxData(boxLength));
                this.Metadata.ComponentMappingBoxes.Add(box);
            }
            catch (Exception)
            {
            }
        }

        public virtual void ReadIntellectualPropertyBox(
            int boxLength
        )
        {
            try
            {
                CodestreamHeaderBox box = CodestreamHeaderBox.Parse(this.ReadBoxData(boxLength));
                this.Metadata.ChannelDefinitionBoxes.Add(box);
            }
            catch (Exception)
            {
            }

        }
        public virtual void ReadXmlMetadataBox(
            int boxLength
        )
        {
            try
            {
                CompositingLayerHeaderBox box = CompositingLayerHeaderBox.Parse(this.ReadBoxData(boxLength));
                this.Metadata.ResolutionBoxes.Add(box);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads a row count, a column count, one depth byte per column and then a table of
        /// samples. Each sample is sign-extended or masked to its column depth before the table
        /// goes to Metadata.SetComponentInfo.
        /// </summary>
        private void ReadPaletteBox(
            int szComponentMappingDataLen
        )
        {
            // Boxes of 11 bytes or less are skipped before anything is read.
            if (szComponentMappingDataLen <= 11)
            {
                return;
            }

            try
            {
                // Number of palette entries
                int szComponentMapEntryCount = this.reader.@or() & 0xFFFF;

                // Number of palette columns
                int szImageComponentCount = this.reader.on() & 0xFF;

                // Zero length denotes NOOP for this processing stage
                if (szComponentMapEntryCount == 0 || szImageComponentCount == 0)
                {
                    // An empty palette returns without touching Metadata.
                    return;
                }

                // Bit depth and signedness per column
                this.EnsureAvailable(szImageComponentCount + szComponentMapEntryCount * szImageComponentCount);
                // Example: 256 rows and 3 columns make the check above ask for 3 + 768 = 771
                // bytes.
                short[] szBitDepthSizes = new short[szImageComponentCount];

                // consume
                for (int column = 0; column < szImageComponentCount; column++)
                {
                    // position 6..0 = bit depth
                    // 7th bit = signedness
                    szBitDepthSizes[column] = (short)(this.reader.on() & 0xff);
                }

                // Stored row-major, one int per column per palette row.
                int[][] cmap = new int[szComponentMapEntryCount][];

                // read and parse palette entries
                for (int row = 0; row < szComponentMapEntryCount; row++)
                {
                    // init for assignment 
                    cmap[row] = new int[szImageComponentCount];

                    for (int column = 0; column < szImageComponentCount; column++)
                    {
                        // analyze header byte
                        int bitDepth = (szBitDepthSizes[column] & 127) + 1;
                        // The low seven bits hold the depth minus one and the top bit marks a
                        // signed column. Example: 0x87 means 8 bits, signed; 0x0F means 16 bits,
                        // unsigned.
                        bool isSigned = (szBitDepthSizes[column] & 128) != 0;

                        int sample;
                        // Depths of 1 to 8 take their sample from on and depths of 9 to 16 from
                        // @or, each masked to 8 or 16 bits.
                        if (bitDepth <= 8)
                        {
                            sample = (int)(this.reader.on() & 0xFF);
                        }
                        else if (bitDepth <= 16)
                        {
                            sample = (int)(this.reader.@or() & 0xFFFF);
                        }
                        else
                        {
                            // Deeper columns abort the whole palette through the catch below, and
                            // nothing is stored.
                            throw new InvalidOperationException(
                                string.Format("Palette bit depth > 16 not supported: {0}", bitDepth)
                            );
                        }

                        int pixelValue;
                        // Example at 8 bits: a signed sample 0xF0 has its top bit set, so -256 |
                        // 0xF0 gives -16.
                        if (isSigned && (sample & (1 << (bitDepth - 1))) != 0)
                        {
                            // Signed value and MSB set -> do sign extension
                            int sign = -1 << bitDepth;
                            pixelValue = sign | sample;
                        }
                        else
                        {
                            // If unsigned or signed and MSB is zero, MSBs are forced to zero
                            int mask = (1 << bitDepth) - 1;
                            // Example: an unsigned 8-bit sample 0xF0 stays 240; the mask also
                            // clears any bits above the depth.
                            pixelValue = mask & sample;
                        }

                        // Store palette lookup entry
                        cmap[row][column] = pixelValue;
                    } // col
                } // row

                this.Metadata.SetComponentInfo(szComponentMapEntryCount, szImageComponentCount, szBitDepthSizes, cmap);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Reads four-byte entries, each a channel then a type and an association value, into a new
        /// ComponentMappingBox that replaces Metadata.ColourMap.
        /// </summary>
        private void ReadComponentMappingBox(
            int boxLength
        )
        {
            if (boxLength <= 8)
            {
                return;
            }

            try
            {
                int dataLength = boxLength - 8;

                // Each entry takes four bytes
                if (dataLength % 4 != 0)
                {
                    // A payload that is not a whole number of entries is skipped entirely, leaving
                    // any earlier ColourMap in place.
                    return;
                }

                // Number of table items
                int szMappingCount = dataLength / 4;
                // Example: boxLength 20 leaves 12 payload bytes, so three entries.
                ComponentMappingBox box = new ComponentMappingBox();

                // Consume table items
                for (int index = 0; index < szMappingCount; index++)
                {
                    // Each entry is one @or value masked to 16 bits for the channel, then two on
                    // values kept as typ and ass.
                    var channel = (ushort)(this.reader.@or() & 0xFFFF);
                    var typ = (byte)(this.reader.on() & 0xFF);
                    var ass = (byte)(this.reader.on() & 0xFF);
                    box.Add(channel, typ, ass);
                }

                this.Metadata.ColourMap = box;
            }
            catch (Exception)
            {
            }

        }



    }
}
