/*
 * Finds every indirect object in a PDF file and resolves the document catalog, page tree and info
 * dictionary, rebuilding the object index by a full scan when the normal route fails.
 * ReadDocumentStructure is the entry point: it reads the header version and checks the first
 * object for a linearization dictionary. It then calls ReadCrossReference, which locates the
 * newest cross-reference section and walks the Prev/XRefStm chain of tables and streams,
 * registering entries in document.objectPool under a section number. ResolveCatalog then sets up
 * decryption, registers objects held in object streams and resolves Root and Pages; if either is
 * missing, the pool and security state are cleared and RebuildCrossReference scans the file for
 * object headers and trailers. The stream methods share UndecryptedObjects, which exempts
 * cross-reference streams and the Encrypt dictionary from decryption, and they bracket raw file
 * access with document.BeginRead/EndRead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Reads cross-reference data and stream bodies from the underlying PDF stream m_Stream. All
    /// positioning goes through that one shared stream, so every method moves the reader's position
    /// and callers must not rely on it afterwards.
    /// </summary>
    internal class PdfCrossRefParser : PdfStreamReader
    {
        /// <summary>
        /// Offset where cross-reference reading started: either the value after the last startxref
        /// keyword or, on fallback, the offset of an "xref" keyword found by scanning backwards. It
        /// stays negative when neither was found.
        /// </summary>
        public long StartXrefOffset;
        /// <summary>
        /// Set only on the startxref path: Table when the keyword "xref" sits at the offset, Stream
        /// otherwise. The scan fallback leaves it unchanged.
        /// </summary>
        public XrefSource XrefMode;
        /// <summary>
        /// Parsed object streams keyed by their object number. Failures are cached as null so that
        /// a broken object stream is not parsed again for every compressed object that points to
        /// it.
        /// </summary>
        public readonly Dictionary<int, ObjectStream> ObjectCache;
        /// <summary>
        /// IDs of objects whose strings and stream data are read without decryption: every
        /// cross-reference stream read and the referenced Encrypt dictionary.
        /// </summary>
        public readonly HashSet<PdfObjID> UndecryptedObjects;
        private readonly EldeRaDocument document;
        /// <summary>
        /// Bits OR-ed into m_State through FlagScope; CreateDecryptedString tests the mask 6, so
        /// setting either bit changes how Contents and DigestValue strings are treated.
        /// </summary>
        protected const int FlagTrailer = 2;
        protected const int FlagLoadObjects = 4;
        protected const int FlagRecovery = 4;
        public PdfCrossRefParser(EldeRaDocument eldeRaDocument, Stream s) : base(s)
        {
            ObjectCache = new Dictionary<int, ObjectStream>();
            UndecryptedObjects = new HashSet<PdfObjID>();
            document = eldeRaDocument;
        }
        /// <summary>
        /// Saves m_State when a scope is entered and writes the saved value back on Dispose. Nested
        /// scopes therefore unwind correctly only when they are disposed in reverse order.
        /// </summary>
        private struct FlagScope : IDisposable
        {
            private readonly int savedFlags;

            private readonly PdfCrossRefParser parser;

            private FlagScope(PdfCrossRefParser parser)
            {
                this.parser = parser;
                savedFlags = parser.m_State;
            }

            public void Dispose()
            {
                parser.m_State = savedFlags;
            }

            /// <summary>
            /// The state is captured before the OR. For example, with m_State 0, Enter(parser, 2)
            /// sets it to 2, and Dispose restores 0 rather than merely clearing bit 2.
            /// </summary>
            public static FlagScope Enter(PdfCrossRefParser parser, int flags)
            {
                FlagScope result = new FlagScope(parser);
                parser.m_State |= flags;
                return result;
            }
        }

        /// <summary>
        /// Returns the number after the last startxref keyword, or -1 with a log entry. The search
        /// first finds the last end-of-file marker (the longer form, then the short form), then
        /// searches for the keyword (either spelling) before that marker.
        /// </summary>
        private long FindStartXrefOffset()
        {
            long num = GeneralHelpers.LastIndexOfBytes(this.m_Stream, CMapOperators.Eof, -1L);
            if (num < 0L)
            {
                num = GeneralHelpers.LastIndexOfBytes(this.m_Stream, CMapOperators.ShortEof, -1L);
                if (num < 0L)
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.bf));
                    return -1L;
                }
            }
            // The search is bounded by the end-of-file position, so a startxref that appears after
            // the last end-of-file marker is ignored.
            long num2 = GeneralHelpers.LastIndexOfBytes(this.m_Stream, CMapOperators.StartXref, num);
            int count;
            if (num2 < 0L)
            {
                num2 = GeneralHelpers.LastIndexOfBytes(this.m_Stream, CMapOperators.StartRef, num);
                if (num2 < 0L)
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.cr));
                    return -1L;
                }
                count = CMapOperators.StartRef.Length;
            }
            else
            {
                count = CMapOperators.StartXref.Length;
            }
            // Positions the reader just past whichever keyword spelling matched, so that the
            // offset number is the next token.
            MoveTo(num2 + count);
            if (SkipWhiteSpaceAndComments() < 0)
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Warning, Strings.ch));
                return -1L;
            }
            if (!TryReadLong(out var objectOffset))
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Warning, Strings.ch));
                return -1L;
            }
            // The cross-reference section must lie before its startxref keyword. For example, a
            // keyword at 5000 with the value 6000 is rejected, which sends the caller into the
            // backward scan.
            if (objectOffset >= num2)
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntry(LogEntrySeverity.Warning, Strings.ch));
                return -1L;
            }
            return objectOffset;
        }

        /// <summary>
        /// Fallback search that reads the file backwards in 16 KB blocks for an "xref" keyword with
        /// whitespace on both sides, and returns the file offset of its first byte. It gives up
        /// with -1 as soon as it meets an endobj marker, so only a keyword after the last endobj in
        /// the file is accepted. Files shorter than 6 bytes, or a read that returns no data, also
        /// yield -1.
        /// </summary>
        private long ScanForXrefOffset()
        {
            long length = m_Stream.Length;
            if (length < 6L)
            {
                return -1L;
            }
            int length2 = 16384;
            // The extra 12 bytes hold the leading bytes of the block read before (the later one in
            // the file), so a keyword that straddles the block boundary is still seen.
            var array = new byte[length2 + 12];
            long num = length;
            int num2 = 0;
            while (num > 0L)
            {
                var num3 = Math.Min(length2, (int)num);
                if (num2 > 0)
                {
                    // Copies the first num2 bytes of the previously read block to just past where
                    // the new block will land, because those bytes directly follow the new block
                    // in the file. This must happen before the read overwrites the start of the
                    // array.
                    Buffer.BlockCopy(array, 0, array, num3, num2);
                }
                num -= num3;
                m_Stream.Seek(num, SeekOrigin.Begin);
                int num4 = 0;
                // Stream.Read may return fewer bytes than requested, so it loops until the block
                // is full; a return of zero or less aborts the scan with -1.
                while (num4 != num3)
                {
                    var i = m_Stream.Read(array, num4, num3 - num4);
                    if (i <= 0)
                    {
                        return -1L;
                    }

                    num4 += i;
                }

                // Starting 6 bytes from the end leaves room for a whitespace byte, the keyword and
                // a trailing whitespace byte, so the index num6 + Xref.Length + 1 stays inside the
                // filled part of the buffer.
                for (var num6 = num3 + num2 - 6; num6 >= 0; num6--)
                {
                    if (PdfTokenReader.IsWhiteSpace(array[num6]))
                    {
                        if (BitFlags.BytesEqual(CMapOperators.Xref, 0, array, num6 + 1, CMapOperators.Xref.Length) && PdfTokenReader.IsWhiteSpace(array[num6 + CMapOperators.Xref.Length + 1]))
                        {
                            // num is the file offset of array[0], so this is the offset of the
                            // keyword's first letter. For example, a block starting at 100000 with
                            // whitespace at index 20 returns 100021.
                            return num + num6 + 1;
                        }
                    }
                    else if (BitFlags.BytesEqual(CMapOperators.EndObj, 0, array, num6, CMapOperators.EndObj.Length))
                    {
                        return -1L;
                    }
                }

                // From the second block on, 5 bytes of the earlier block are carried over. This is
                // enough for the whitespace-keyword-whitespace pattern to span the boundary.
                num2 = 5;
            }

            return -1L;
        }

        /// <summary>
        /// Loads object stream num (generation 0) and parses its header of N pairs, each an object
        /// number and an offset relative to First. The offsets are stored as absolute positions
        /// within the decoded data. Every outcome is cached, and any failure (missing object,
        /// missing N or First, decode failure, short header) yields null.
        /// </summary>
        private ObjectStream GetObjectStream(int num)
        {
            if (ObjectCache.TryGetValue(num, out var value))
            {
                return value;
            }
            var objID = new PdfObjID(num, 0);
            if (!(((PdfTokenReader)this).Document.GetStoredObject(objID) is PdfIndirectObject streamObject))
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Warning, string.Format(Strings.cn, objID)));
                ObjectCache.Add(num, null);
                return null;
            }

            if (!streamObject.TryGetInt(PdfName.Std.N, out var count) || !streamObject.TryGetInt(PdfName.Std.First, out var first))
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.cd, objID)));
                ObjectCache.Add(num, null);
                return null;
            }

            // A non-null filter name reported back by TryOpenStream counts as a failure, as does a
            // stream that cannot be opened.
            if (!TryOpenStream(streamObject, EncryptionStreamType.Default, out var stream, out var name, out _, out _, out _, out _) || name != null)
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.cd, objID)));
                ObjectCache.Add(num, null);
                return null;
            }

            var reader = new ObjectStreamReader(this, stream);
            var list = new List<ObjectStreamEntry>();
            // Header tokens are read from the start of the decoded data, not from the position
            // where the underlying stream was left.
            reader.MoveTo(0L);
            bool flag = true;
            for (int i = 0; i < count; i++)
            {
                flag = PdfTokenReader.TryParseInt(reader.NextToken(), out var objectNumber);
                if (!flag)
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.cd, objID)));
                    break;
                }

                flag = PdfTokenReader.TryParseLong(reader.NextToken(), out var offset);
                if (!flag)
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.cd, objID)));
                    break;
                }

                // For example, First 120 and a pair offset of 35 give an entry Offset of 155
                // within the decoded stream.
                list.Add(new ObjectStreamEntry
                {
                    Number = objectNumber,
                    Offset = offset + first
                });
            }

            ObjectStream result;
            if (flag)
            {
                // On success the decoded stream stays open inside the reader held by the
                // ObjectStream; it is disposed here only when the header could not be parsed.
                result = new ObjectStream(streamObject, list, reader);
            }
            else
            {
                stream.Dispose();
                result = null;
            }

            ObjectCache.Add(num, result);
            return result;
        }

        /// <summary>
        /// Finds the newest cross-reference section and reads the chain from it, returning false if
        /// nothing usable is found. The out value counts the sections along the main chain,
        /// starting at 1; ReadDocumentStructure keeps the linearized flag only when it ends at 2.
        /// hashSet collects visited section offsets so that a Prev loop ends in failure rather than
        /// running forever.
        /// </summary>
        private bool ReadCrossReference(TrailerInfo trailer, out int num)
        {
            var hashSet = new HashSet<long>();
            var num2 = 1;
            num = 1;
            StartXrefOffset = FindStartXrefOffset();
            if (StartXrefOffset < 0)
            {
                StartXrefOffset = ScanForXrefOffset();
                if (StartXrefOffset < 0)
                {
                    return false;
                }

                hashSet.Add(StartXrefOffset);
                MoveTo(StartXrefOffset);
                // The scan fallback only ever recovers a classic table, because the offset it
                // returns must hold the literal xref keyword.
                if (NextToken() != "xref")
                {
                    return false;
                }

                return ReadXrefChain(trailer, true, hashSet, ref num2, ref num);
            }

            this.MoveTo(StartXrefOffset);
            if (this.SkipWhiteSpaceAndComments() >= 0)
            {
                // After skipping, m_Current holds the first significant byte, which is already
                // consumed, so its offset is one less than the stream position.
                var item = m_Stream.Position - 1;
                hashSet.Add(item);
                if (this.TryMatchKeyword(CMapOperators.Xref) && PdfTokenReader.EndsToken(m_Current))
                {
                    XrefMode = XrefSource.Table;
                    if (ReadXrefChain(trailer, true, hashSet, ref num2, ref num))
                    {
                        return true;
                    }
                }
                else
                {
                    // Rewinds to the first significant byte so that ReadAnyObject can parse the
                    // whole "N G obj" header of a cross-reference stream.
                    MoveTo(item);
                    XrefMode = XrefSource.Stream;
                    if (ReadXrefChain(trailer, false, hashSet, ref num2, ref num))
                    {
                        return true;
                    }
                }
            }

            // Reached when the startxref value points at unreadable data or the chain from it
            // fails. The backward scan then gets a second chance.
            StartXrefOffset = ScanForXrefOffset();
            if (StartXrefOffset < 0L)
            {
                return false;
            }

            hashSet.Add(StartXrefOffset);
            MoveTo(StartXrefOffset);
            if (NextToken() != "xref")
            {
                return false;
            }

            return ReadXrefChain(trailer, true, hashSet, ref num2, ref num);
        }

        /// <summary>
        /// Follows the cross-reference chain starting at the current position. flag true means the
        /// reader sits just after an xref keyword; false means it sits on a cross-reference stream
        /// object. num is the section number passed with each entry; it grows by one per section
        /// read, so older sections get larger numbers. num2 counts sections along the main Prev
        /// chain. In the loop, obj holds the next stream offset (XRefStm or a stream's Prev) and
        /// num5 holds the next table offset (a table's Prev), with -1 meaning none.
        /// </summary>
        private bool ReadXrefChain(TrailerInfo trailer, bool flag, HashSet<long> set, ref int num, ref int num2)
        {
            int obj;
            int num4;
            int num5;
            if (flag)
            {
                if (!ReadXrefTable(trailer, num, out num4, out obj, out num5))
                {
                    return false;
                }

                // This applies only to a single standalone table with no Prev and no XRefStm. When
                // its first subsection does not start at object 0, that first object number is
                // handed to objectPool.RenumberFromOffsets.
                if (num == 1 && num5 <= 0 && obj <= 0)
                {
                    if (num4 > 0)
                    {
                        this.document.objectPool.RenumberFromOffsets(num4);
                    }

                    return true;
                }
            }
            else
            {
                if (!ReadXrefStream(trailer, num, out obj))
                {
                    return false;
                }

                // Cross-reference streams carry no table Prev, so only obj (the stream's own Prev)
                // can continue the chain.
                num5 = -1;
            }

            while (true)
            {
                if (num5 <= 0 && obj <= 0)
                {
                    return true;
                }

                // This is a hybrid table with both XRefStm and Prev. The stream chain is read
                // first, following each stream's Prev, then the table's Prev chain recursively
                // with its own counter num7. The final chain length is the larger of the two
                // counts.
                if (obj > 0 && num5 > 0)
                {
                    var num6 = num2;
                    do
                    {
                        // HashSet.Add returns false for an offset already visited, which turns a
                        // cyclic chain into a failure.
                        if (!set.Add(obj))
                        {
                            return false;
                        }

                        num6++;
                        num++;
                        MoveTo(obj);
                        if (!ReadXrefStream(trailer, num, out obj))
                        {
                            return false;
                        }
                    } while (obj > 0);

                    if (!set.Add(num5))
                    {
                        return false;
                    }

                    var num7 = num2 + 1;
                    num++;
                    MoveTo(num5);
                    if (NextToken() != "xref")
                    {
                        EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.cp, m_Stream.Position));
                        return false;
                    }

                    // A failing Prev chain breaks out to the final return false, so the whole
                    // chain is reported as unreadable.
                    if (!ReadXrefChain(trailer, true, set, ref num, ref num7))
                    {
                        break;
                    }

                    num2 = Math.Max(num7, num6);
                    return true;
                }

                // This is a single link: either a stream's Prev (obj) or a table's Prev (num5).
                // The section number and the chain length both advance.
                num2++;
                num++;
                if (obj > 0)
                {
                    if (!set.Add(obj))
                    {
                        return false;
                    }

                    MoveTo(obj);
                    if (!ReadXrefStream(trailer, num, out obj))
                    {
                        return false;
                    }

                    num5 = -1;
                    continue;
                }

                if (!set.Add(num5))
                {
                    return false;
                }

                MoveTo(num5);
                if (NextToken() != "xref")
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.cp, m_Stream.Position));
                    return false;
                }

                // The Prev table's own XRefStm and Prev values feed the next iteration of the
                // loop.
                if (!ReadXrefTable(trailer, num, out var num8, out obj, out num5))
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads "start count" subsection headers, each followed by count entries of "offset
        /// generation n|f", until the trailer keyword. It then reads the trailer dictionary. The
        /// outputs are the first object number of the first subsection, the XRefStm offset and the
        /// Prev offset, each -1 when absent.
        /// </summary>
        private bool ReadXrefTable(TrailerInfo trailer, int num, out int num2, out int num3, out int num4)
        {
            num3 = -1;
            num4 = -1;
            num2 = -1;
            while (true)
            {
                var text = NextToken();
                if (text == "trailer")
                {
                    break;
                }

                if (!PdfTokenReader.TryParseInt(text, out var num5))
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.br, m_Stream.Position));
                    return false;
                }

                text = NextToken();
                if (!PdfTokenReader.TryParseInt(text, out var num6))
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.br, m_Stream.Position));
                    return false;
                }

                if (num2 < 0)
                {
                    num2 = num5;
                }

                for (var i = 0; i < num6; i++)
                {
                    text = NextToken();
                    if (!PdfTokenReader.TryParseLong(text, out var num7))
                    {
                        EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.br, m_Stream.Position));
                        return false;
                    }

                    text = NextToken();
                    if (!PdfTokenReader.TryParseInt(text, out var gen))
                    {
                        EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.br, m_Stream.Position));
                        return false;
                    }

                    // SkipWhiteSpace returns the next significant byte, which is taken as the
                    // entry type; any value other than 'n' or 'f' fails the table.
                    var c = (char)SkipWhiteSpace();
                    // For example, in subsection "10 3" the entry with i = 2 describes object 12.
                    var num8 = num5 + i;
                    if (c == 'n')
                    {
                        // An in-use entry with offset 0 or below is logged and skipped instead of
                        // failing the whole table.
                        if (num7 > 0)
                        {
                            this.document.objectPool.AddInUse(num, num8, gen, num7);
                        }
                        else
                        {
                            EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Warning, Strings.br, m_Stream.Position));
                        }
                    }
                    else if (c == 'f')
                    {
                        this.document.objectPool.AddFree(num, num8, gen, num7);
                    }
                    else
                    {
                        EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.br, m_Stream.Position));
                        return false;
                    }

                    // Consumes the byte after the type letter so that the next NextToken call
                    // starts past the entry.
                    m_Current = m_Stream.ReadByte();
                }
            }

            if (!(ReadDirectObject() is PdfDict pdfDict))
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.ct, m_Stream.Position));
                return false;
            }

            // Merging without overwrite keeps values already taken from newer sections, since the
            // chain is read from newest to oldest.
            trailer.Merge(pdfDict, false);
            if (!pdfDict.TryGetInt(PdfName.Std.XRefStm, out num3))
            {
                num3 = -1;
            }

            if (!pdfDict.TryGetInt(PdfName.Std.Prev, out num4))
            {
                num4 = -1;
            }

            return true;
        }

        /// <summary>
        /// Reads the cross-reference stream object at the current position. Entries are laid out by
        /// the three widths in W over the Index subsections, which default to a single subsection
        /// [0, Size]. Type 0 entries become free slots unless a slot from the same or an earlier
        /// section already exists, type 1 entries become in-use slots, and type 2 entries are
        /// queued in trailer.ObjectEntries. An unknown type fails the stream. The out value is the
        /// stream's Prev, or -1.
        /// </summary>
        private bool ReadXrefStream(TrailerInfo trailer, int num, out int num2)
        {
            var state = default(XrefStreamState);
            num2 = -1;
            if (!(ReadAnyObject() is PdfIndirectObject xrefObject))
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.bq, m_Stream.Position));
                return false;
            }

            if (!xrefObject.TryGetInt(PdfName.Std.Size, out var num3))
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.bq, m_Stream.Position));
                return false;
            }

            var intArray = xrefObject.GetIntArray(PdfName.Std.W, false);
            if (intArray == null || intArray.Length != 3)
            {
                EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.bq, m_Stream.Position));
                return false;
            }

            XrefSubsection[] array;
            if (xrefObject.ContainsKey(PdfName.Std.Index))
            {
                var intArray2 = xrefObject.GetIntArray(PdfName.Std.Index, false);
                // Index must hold an even, non-zero number of integers, because they are read as
                // (first object, count) pairs.
                if (intArray2 == null || intArray2.Length == 0 || intArray2.Length % 2 != 0)
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.bq, m_Stream.Position));
                    return false;
                }

                array = new XrefSubsection[intArray2.Length / 2];
                for (var i = 0; i < array.Length; i++)
                {
                    array[i] = new XrefSubsection
                    {
                        FirstObject = intArray2[i * 2],
                        Count = intArray2[i * 2 + 1]
                    };
                }
            }
            else
            {
                array = new[]
                {
                    new XrefSubsection
                    {
                        FirstObject = 0,
                        Count = num3
                    }
                };
            }

            using (var pdfStreamInfo = this.GetStreamInfo(xrefObject, EncryptionStreamType.Default))
            {
                state.Data = pdfStreamInfo?.Stream;
                if (state.Data == null)
                {
                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.bq, m_Stream.Position));
                    return false;
                }

                var num4 = intArray[0];
                state.Field2Width = intArray[1];
                state.Field3Width = intArray[2];
                // With a zero-width type field, no type is stored and every entry is read as type
                // 1 (in use).
                if (num4 == 0)
                {
                    for (var j = 0; j < array.Length; j++)
                    {
                        var subsection = array[j];
                        for (var k = 0; k < subsection.Count; k++)
                        {
                            ReadXrefStreamEntry(num, subsection.FirstObject + k, ref state);
                        }
                    }
                }
                else
                {
                    for (var l = 0; l < array.Length; l++)
                    {
                        var subsection2 = array[l];
                        for (var m = 0; m < subsection2.Count; m++)
                        {
                            // For example, with W = [1 2 1] each entry is 4 bytes: a 1-byte type,
                            // a 2-byte big-endian offset or number, and a 1-byte generation or
                            // index.
                            var num7 = GeneralHelpers.ReadBigEndianFromStream(state.Data, intArray[0]);
                            switch (num7)
                            {
                                default:
                                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, Strings.bq, m_Stream.Position));
                                    // Fields 2 and 3 are consumed before failing so that the data
                                    // position stays aligned with the entry boundary.
                                    GeneralHelpers.ReadBigEndianFromStream(state.Data, state.Field2Width);
                                    GeneralHelpers.ReadBigEndianFromStream(state.Data, state.Field3Width);
                                    return false;
                                case 0L:
                                    var num8 = (int)GeneralHelpers.ReadBigEndianFromStream(state.Data, intArray[1]);
                                    var num9 = (int)GeneralHelpers.ReadBigEndianFromStream(state.Data, intArray[2]);
                                    var location = document.objectPool.GetSlot(num8);
                                    // Section numbers grow toward older sections, so an existing
                                    // slot from this or a newer section wins over this free entry.
                                    if (location != null && num >= location.Section)
                                    {
                                        break;
                                    }

                                    this.document.objectPool.AddFree(num, num8, num9, 0L);
                                    break;
                                case 1L:
                                    ReadXrefStreamEntry(num, subsection2.FirstObject + m, ref state);
                                    break;
                                case 2L:
                                    var num10 = (int)GeneralHelpers.ReadBigEndianFromStream(state.Data, state.Field2Width);
                                    var num11 = (int)GeneralHelpers.ReadBigEndianFromStream(state.Data, state.Field3Width);
                                    // Compressed objects are recorded rather than loaded here.
                                    // ResolveCatalog opens their object streams only after
                                    // decryption has been set up; field 2 is the object-stream
                                    // number and field 3 the index within it.
                                    trailer.ObjectEntries.Add(new XrefObjectEntry
                                    {
                                        Section = num,
                                        ObjectNumber = num10,
                                        StreamIndex = num11
                                    });
                                    break;
                            }
                        }
                    }
                }
            }

            // The stream's own object ID is exempted from decryption, and only then are its
            // trailer keys merged.
            UndecryptedObjects.Add(xrefObject.ObjID);
            trailer.Merge(xrefObject, false);
            if (!xrefObject.TryGetInt(PdfName.Std.Prev, out num2))
            {
                num2 = -1;
            }

            return true;
        }

        /// <summary>
        /// Works out how many bytes of stream data follow streamObject.DataOffset. length receives
        /// the declared /Length or -1. num receives a checked length: the declared one if an
        /// endstream marker (in one of its whitespace variants) directly follows it, otherwise the
        /// distance to the first endstream found by a forward search. It returns false when neither
        /// works. The reader position is left wherever the check ended.
        /// </summary>
        public bool TryGetStreamLength(PdfIndirectObject streamObject, out long length, out long num)
        {
            if (streamObject.TryGetInt(PdfName.Std.Length, out var value))
            {
                length = value;
            }
            else
            {
                length = -1L;
            }

            var num2 = document.BeginRead();
            num = length;
            // A declared length running past the end of the file is discarded, which forces the
            // forward search.
            if (num > m_Stream.Length - streamObject.DataOffset)
            {
                num = -1L;
            }

            if (num >= 0)
            {
                m_Stream.Seek(streamObject.DataOffset + num, SeekOrigin.Begin);
                var buffer = m_Token.Buffer;
                var read = m_Stream.Read(buffer, 0, 11);
                if (read < 11)
                {
                    // After a short read near the end of the file, the unread part of the shared
                    // token buffer is zeroed so that leftover bytes from earlier tokens cannot
                    // produce a false match.
                    Array.Clear(buffer, Math.Max(read, 0), 11 - Math.Max(read, 0));
                }
                if (!BitFlags.BytesEqual(buffer, 0, CMapOperators.CrLfEndStream, 0, CMapOperators.CrLfEndStream.Length) && !BitFlags.BytesEqual(buffer, 0, CMapOperators.LfEndStream, 0, CMapOperators.LfEndStream.Length) && !BitFlags.BytesEqual(buffer, 0, CMapOperators.CrEndStream, 0, CMapOperators.CrEndStream.Length) && !BitFlags.BytesEqual(buffer, 0, CMapOperators.SpaceEndStream, 0, CMapOperators.SpaceEndStream.Length) && !BitFlags.BytesEqual(buffer, 0, CMapOperators.EndStream, 0, CMapOperators.EndStream.Length))
                {
                    num = -1L;
                }
            }

            if (num < 0)
            {
                m_Stream.Seek(streamObject.DataOffset, SeekOrigin.Begin);
                var loc2 = BitFlags.FindFirst(m_Stream, out var length2, new[] { CMapOperators.EndStream, CMapOperators.EndObj });
                // length2 is the index of the pattern found. The search succeeds only when
                // endstream (index 0) appears before any endobj.
                if (loc2 < 0 || length2 != 0)
                {
                    num = -1L;
                }
                else
                {
                    // For example, DataOffset 1000 with endstream found at 1250 gives a length of
                    // 250, which includes any end-of-line bytes before the keyword.
                    num = (int)(loc2 - streamObject.DataOffset);
                }
            }

            document.EndRead(num2);
            return num >= 0;
        }

        /// <summary>
        /// Handles the "trailer" keyword met during the rebuild scan. If a "&lt;&lt;" follows, the
        /// dictionary is read and merged with overwrite when it has a Root, so the last such
        /// trailer in the file wins. It returns false only when a negative result signals the end
        /// of the data; anything else that is not a parseable dictionary rewinds to the keyword and
        /// lets the scan go on.
        /// </summary>
        private bool ReadTrailerDuringScan(TrailerInfo trailer)
        {
            var position = base.Position - 1L;
            if (this.SkipWhiteSpace() < 0)
            {
                return false;
            }

            if (this.j() < 0)
            {
                return false;
            }

            // 60 is '<'. A dictionary needs two of them, so a single '<' (a hex string) also
            // rewinds.
            if (m_Current != 60)
            {
                MoveTo(position);
                return true;
            }

            m_Current = m_Stream.ReadByte();
            if (m_Current != 60)
            {
                MoveTo(position);
                return true;
            }

            try
            {
                // Both '<' bytes have been consumed at this point.
                var pdfDict = ((PdfTokenReader)this).ReadDict();
                if (pdfDict.ContainsKey(PdfName.Std.Root))
                {
                    trailer.Merge(pdfDict, true);
                }
            }
            catch
            {
                MoveTo(position);
            }

            return true;
        }

        /// <summary>
        /// During the rebuild scan, inspects an object to see whether it is a cross-reference
        /// stream (Type XRef) and, if so, takes what the scan cannot see directly. This means free
        /// entries for numbers not yet in the pool, compressed-object entries in section 0, and the
        /// trailer keys, which are merged without overwrite. Type 1 entries are read and discarded,
        /// because the scan registers those objects from their headers. Non-matching or malformed
        /// objects return false without logging.
        /// </summary>
        private bool ReadScannedXrefStream(TrailerInfo trailer, IPdfObject pdfObject)
        {
            if (!(pdfObject is PdfIndirectObject xrefObject))
            {
                return false;
            }

            if (xrefObject.Get<IPdfName>(PdfName.Std.Type, true)?.Name != PdfName.Std.XRef)
            {
                return false;
            }

            if (!xrefObject.TryGetInt(PdfName.Std.Size, out var num))
            {
                return false;
            }

            var intArray = xrefObject.GetIntArray(PdfName.Std.W, false);
            if (intArray == null || intArray.Length != 3)
            {
                return false;
            }

            XrefSubsection[] array;
            if (xrefObject.ContainsKey(PdfName.Std.Index))
            {
                var intArray2 = xrefObject.GetIntArray(PdfName.Std.Index, false);
                if (intArray2 == null || intArray2.Length == 0 || intArray2.Length % 2 != 0)
                {
                    return false;
                }

                array = new XrefSubsection[intArray2.Length / 2];
                for (var i = 0; i < array.Length; i++)
                {
                    array[i] = new XrefSubsection
                    {
                        FirstObject = intArray2[i * 2],
                        Count = intArray2[i * 2 + 1]
                    };
                }
            }
            else
            {
                array = new[]
                {
                    new XrefSubsection
                    {
                        FirstObject = 0,
                        Count = num
                    }
                };
            }

            if (!TryOpenStream(xrefObject, EncryptionStreamType.CrossReferenceStream, out var stream, out var name, out _, out _, out _, out _) || name != null)
            {
                return false;
            }

            using (stream)
            {
                var num2 = intArray[0];
                var num3 = intArray[1];
                var num4 = intArray[2];
                // With a zero-width type field, the entries are not read at all here.
                if (num2 != 0)
                {
                    for (var j = 0; j < array.Length; j++)
                    {
                        var subsection = array[j];
                        for (var k = 0; k < subsection.Count; k++)
                        {
                            var num5 = GeneralHelpers.ReadBigEndianFromStream(stream, num2);
                            switch (num5)
                            {
                                default:
                                    // Unlike ReadXrefStream, an unknown type is logged and
                                    // skipped, so one bad entry does not lose the rest of the
                                    // stream.
                                    EldeRaDocument.ParserLog?.AddItem(new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.cx, num5), m_Stream.Position));
                                    GeneralHelpers.ReadBigEndianFromStream(stream, num3);
                                    GeneralHelpers.ReadBigEndianFromStream(stream, num4);
                                    break;
                                case 0L:
                                    var num6 = (int)GeneralHelpers.ReadBigEndianFromStream(stream, num3);
                                    var num7 = (int)GeneralHelpers.ReadBigEndianFromStream(stream, num4);
                                    if (document.objectPool.GetSlot(num6) != null)
                                    {
                                        break;
                                    }

                                    this.document.objectPool.AddFree(0, num6, num7, 0L);
                                    break;
                                case 1L:
                                    GeneralHelpers.ReadBigEndianFromStream(stream, num3);
                                    if (num4 == 0)
                                    {
                                        break;
                                    }

                                    GeneralHelpers.ReadBigEndianFromStream(stream, num4);
                                    break;
                                case 2L:
                                    var num8 = (int)GeneralHelpers.ReadBigEndianFromStream(stream, num3);
                                    var num9 = (int)GeneralHelpers.ReadBigEndianFromStream(stream, num4);
                                    trailer.ObjectEntries.Add(new XrefObjectEntry
                                    {
                                        Section = 0,
                                        ObjectNumber = num8,
                                        StreamIndex = num9
                                    });
                                    break;
                            }
                        }
                    }
                }
            }

            UndecryptedObjects.Add(xrefObject.ObjID);
            trailer.Merge(xrefObject, false);
            return true;
        }

        /// <summary>
        /// Checks whether the scan is at an "N G obj" header at offset num. It returns true to keep
        /// scanning after both matches and non-matches, and false only when l() reports a negative
        /// result. A header counts only if the byte after obj is '&lt;', '%', CR or LF (60, 37, 13,
        /// 10), so an object starting with '[' is not registered.
        /// </summary>
        private bool ProcessScannedToken(string text, long num, TrailerInfo trailer)
        {
            if (!int.TryParse(text, out var objectNumber))
            {
                return true;
            }

            if (l() < 0)
            {
                return false;
            }

            if (!int.TryParse(ReadToken(), out var num2))
            {
                return true;
            }

            if (l() < 0)
            {
                return false;
            }

            if (ReadToken() != "obj")
            {
                return true;
            }

            if (l() < 0)
            {
                return false;
            }

            if (m_Current != 60 && m_Current != 37 && m_Current != 13 && m_Current != 10)
            {
                return true;
            }

            // Recovered objects go into section 0 with the header offset. A later header for the
            // same number is passed to AddInUse again in file order.
            document.objectPool.AddInUse(0, objectNumber, num2, num);
            // Rewinds to the header so that ReadAnyObject parses the complete indirect object and
            // can check whether it is a cross-reference stream.
            MoveTo(num);
            var pdfObject = ReadAnyObject();
            if (pdfObject != null)
            {
                ReadScannedXrefStream(trailer, pdfObject);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the object index by tokenizing the whole file from the start, recording each
        /// token's offset and passing trailers and object headers to the helpers. It succeeds when
        /// a Root was found, either from a trailer dictionary or from a cross-reference stream's
        /// keys.
        /// </summary>
        private bool RebuildCrossReference(TrailerInfo trailer)
        {
            MoveTo(0L);
            while (m_Current >= 0)
            {
                // m_Current already holds the first byte of the coming token, so the token starts
                // one byte before the stream position.
                var num = base.Position - 1L;
                var text = ReadToken();
                if (text == "trailer")
                {
                    if (!ReadTrailerDuringScan(trailer))
                    {
                        break;
                    }
                }
                else if (!ProcessScannedToken(text, num, trailer))
                {
                    break;
                }

                if (SkipSpaces() > 0)
                {
                    SkipLine();
                }
            }

            return trailer.Root != null;
        }

        /// <summary>
        /// Prepares the document from the collected trailer data, in an order that matters. First
        /// it sets FileID, resets decryption to NotEncrypted and builds the decryption handler from
        /// Encrypt, so that object streams opened next are decrypted. It then registers the
        /// compressed objects, and finally resolves Root and Pages. flag true means the index came
        /// from real cross-reference data; flag false means it was rebuilt, and only then may a
        /// page tree be synthesized.
        /// </summary>
        private void ResolveCatalog(DecryptionOptions decryptionOptions, TrailerInfo trailer, bool flag, out IPdfDict pdfDict, out IPdfDict pdfDict2)
        {
            this.Document.FileID = PdfObjectResolver.GetWrapper<FileID, IPdfArray>(this.Document, trailer.FileID, FileID.Create);
            document.Security.DecryptionState = DecryptionStatus.NotEncrypted;
            if (trailer.Encrypt != null && trailer.Encrypt != PdfNull.Instance)
            {
                var pdfDict3 = trailer.Encrypt as IPdfDict;
                if (pdfDict3 == null && trailer.Encrypt is IPdfRef pdfRef)
                {
                    // A referenced Encrypt dictionary is exempted from string decryption before it
                    // is resolved, because the handler is built from its values.
                    UndecryptedObjects.Add(pdfRef.Ref.ObjID);
                    pdfDict3 = pdfRef.Resolve<IPdfDict>(true);
                }

                if (pdfDict3 == null)
                {
                    SecurityHandlerBase.ReportUnsupported(document, decryptionOptions, string.Format("Can't convert {0} to a PDF dictionary.", trailer.Encrypt.GetType()));
                }
                else
                {
                    this.Document.Security.DecryptionHandler = SecurityHandlerBase.Create(this.Document, pdfDict3, decryptionOptions);
                    if (this.Document.Security.DecryptionState == DecryptionStatus.Failed)
                    {
                        // When the handler reports Failed, it is also stored in
                        // EncryptHandlerSlot.
                        Document.Security.EncryptHandlerSlot = Document.Security.DecryptionHandler;
                    }
                }
            }

            // A compressed object whose object stream cannot be loaded is skipped; GetObjectStream
            // has already logged it and cached null.
            for (var i = 0; i < trailer.ObjectEntries.Count; i++)
            {
                var entry = trailer.ObjectEntries[i];
                var objectStream = GetObjectStream(entry.ObjectNumber);
                if (objectStream != null)
                {
                    document.objectPool.AddInStream(entry.Section, objectStream, entry.StreamIndex);
                }
            }

            pdfDict2 = null;
            // Root is resolved with bit 2 set in m_State, and the using block restores the
            // previous state afterwards.
            using (FlagScope.Enter(this, 2))
            {
                pdfDict = trailer.Root?.ResolveAs<IPdfDict>();
            }

            // A Root reference that resolves to an object with a different ID is treated as
            // missing. For example, 5 0 R leading to object 7 points to a bad offset, so it
            // triggers the rebuild in ReadDocumentStructure.
            if (pdfDict != null && trailer.Root is IPdfRef pdfRef2 && pdfRef2.Ref.ObjID != pdfDict.ObjID)
            {
                pdfDict = null;
            }

            if (pdfDict != null)
            {
                pdfDict2 = pdfDict.Get<IPdfDict>(PdfName.Std.Pages, true);
                // With real cross-reference data, Pages is trusted only if it has Kids and at
                // least one kid resolves to a Page or Pages dictionary; otherwise it is nulled so
                // that the caller rebuilds.
                if (pdfDict2 != null && flag)
                {
                    var refArray = pdfDict2.GetRefArray(PdfName.Std.Kids, true);
                    if (refArray != null)
                    {
                        var flag2 = false;
                        var array = refArray;
                        foreach (var iPdfRef in array)
                        {
                            if (iPdfRef.Resolve() is IPdfDict pdfDict5)
                            {
                                var name = pdfDict5.Get<IPdfName>(PdfName.Std.Type, true)?.Name;
                                if (name == PdfName.Std.Page || name == PdfName.Std.Pages)
                                {
                                    flag2 = true;
                                    break;
                                }
                            }
                        }

                        if (!flag2)
                        {
                            pdfDict2 = null;
                        }
                    }
                    else
                    {
                        pdfDict2 = null;
                    }
                }

                // After a rebuild with no usable Pages, slots are scanned in number order up to
                // MaxNumber. A one-page Pages node (Count 1) is synthesized around the first Page
                // dictionary found, and that page's Parent is set to it.
                if (pdfDict2 == null && !flag)
                {
                    for (var j = 0; j <= this.Document.objectPool.MaxNumber; j++)
                    {
                        if (Document.objectPool.GetSlot(j) is ObjectSlot slot)
                        {
                            if (slot.GetObject() is IPdfDict pdfDict6 && pdfDict6.TryGet<IPdfName>(PdfName.Std.Type, out var value, true) && value.Name == PdfName.Std.Page)
                            {
                                pdfDict2 = new PdfDictObject();
                                pdfDict2.Set(PdfName.Std.Type, PdfName.Std.Pages);
                                pdfDict2.Set(PdfName.Std.Count, PdfNumber.Std.V1);
                                var pdfArray = new PdfArray();
                                pdfArray.Add(new PdfRef(this.Document, slot.Id));
                                pdfDict2.Set(PdfName.Std.Kids, pdfArray);
                                pdfDict6.Set(PdfName.Std.Parent, pdfDict2);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a freshly read string is decrypted. After a Failed decryption, strings
        /// outside exempt objects are flagged Encrypted when the handler supports the encryption,
        /// and their bytes are left as read. After Success, strings are decrypted with the current
        /// object's number and generation unless the object is exempt. Strings under Contents or
        /// DigestValue are also left undecrypted while bit 2 or 4 of m_State is set.
        /// </summary>
        protected override PdfString CreateDecryptedString()
        {
            var pdfString = base.CreateDecryptedString();
            if (this.Document.Security.DecryptionState == DecryptionStatus.Failed)
            {
                if (!UndecryptedObjects.Contains(m_ObjectId) && this.Document.Security.DecryptHandler.IsEncryptionSupported())
                {
                    pdfString.Flags |= PdfStringFlags.Encrypted;
                }
            }
            else if (this.Document.Security.DecryptionState == DecryptionStatus.Success && !UndecryptedObjects.Contains(m_ObjectId) && ((m_State & 6) == 0 || (m_Key != PdfName.Std.Contents && m_Key != PdfName.Std.DigestValue)))
            {
                this.Document.Security.DecryptHandler.DecryptString(pdfString, m_ObjectId.ID, m_ObjectId.Gen);
            }

            return pdfString;
        }

        /// <summary>
        /// Sets bit 4 of m_State until the returned scope is disposed; callers must dispose it to
        /// restore the previous state.
        /// </summary>
        public IDisposable BeginStructureScope()
        {
            return FlagScope.Enter(this, 4);
        }

        /// <summary>
        /// Entry point that fills catalog, pages and info, or throws PdfException when even a
        /// rebuild finds no catalog or page tree. text receives the token after the header keyword
        /// (null without a header), and flag reports linearization.
        /// </summary>
        public void ReadDocumentStructure(DecryptionOptions decryptionOptions, out IPdfDict catalog, out IPdfDict info, out IPdfDict pages, out bool flag, out string text)
        {
            text = null;
            MoveTo(0L);
            if (TryMatchKeyword(CMapOperators.PdfHeader))
            {
                text = ReadToken();
            }

            flag = false;
            // The linearization dictionary must be the first object in the file, so only the
            // object right after the header is checked.
            if (ReadAnyObject() is IPdfDict pdfDict4)
            {
                flag = pdfDict4.ContainsKey(PdfName.Std.Linearized);
            }

            var trailer = new TrailerInfo();
            var num = ReadCrossReference(trailer, out var num2);
            // A linearized file normally has two sections (first-page and main). For example, a
            // linearized file with one incremental update has three, so it is reported as not
            // linearized.
            flag = flag && num2 == 2;
            catalog = null;
            pages = null;
            if (num)
            {
                ResolveCatalog(decryptionOptions, trailer, true, out catalog, out pages);
            }

            if (catalog == null || pages == null)
            {
                // Entries, file ID and security state from the failed attempt are cleared so that
                // the rebuilt index does not mix with them.
                this.document.objectPool.Clear();
                this.Document.FileID = null;
                this.Document.Security.Reset();
                if (!RebuildCrossReference(trailer))
                {
                    throw new PdfException(Strings.bu);
                }

                ResolveCatalog(decryptionOptions, trailer, false, out catalog, out pages);
                if (catalog == null || pages == null)
                {
                    throw new PdfException(Strings.bu);
                }
            }

            // Writes the resolved or synthesized page tree back into the catalog, so later lookups
            // of Pages get the same dictionary.
            catalog.Set(PdfName.Std.Pages, pages);
            info = trailer.Info?.ResolveAs<IPdfDict>();
        }

        /// <summary>
        /// Returns the stored bytes of a stream without applying its filters, or null when no
        /// length can be found. The data is decrypted only when flag is true, decryption succeeded
        /// and the object is not exempt. Otherwise, when BeginRead returns -1, the file range is
        /// wrapped in a RangeStream instead of being read into a buffer; for any other value, the
        /// bytes are read into a MemoryStream.
        /// </summary>
        public Stream OpenRawStream(PdfIndirectObject streamObject, EncryptionStreamType encryptionStreamType, bool flag)
        {
            GeneralHelpers.EnsureReadableOrSeekable(m_Stream);
            if (!TryGetStreamLength(streamObject, out var _, out var num))
            {
                return null;
            }

            var num2 = document.BeginRead();
            Stream stream;
            if (flag && this.Document.Security.DecryptionState == DecryptionStatus.Success && !UndecryptedObjects.Contains(streamObject.Id))
            {
                stream = new MemoryStream((int)num);
                m_Stream.Seek(streamObject.DataOffset, SeekOrigin.Begin);
                this.Document.Security.DecryptHandler.ProcessStream(m_Stream, stream, (int)num, encryptionStreamType, streamObject.Id.ID, streamObject.Id.Gen);
                stream.Seek(0L, SeekOrigin.Begin);
            }
            else if (num2 == -1)
            {
                stream = new RangeStream(m_Stream, streamObject.DataOffset, num);
            }
            else
            {
                var buffer = new byte[num];
                m_Stream.Seek(streamObject.DataOffset, SeekOrigin.Begin);
                m_Stream.Read(buffer, 0, buffer.Length);
                stream = new MemoryStream(buffer);
            }

            document.EndRead(num2);
            return stream;
        }

        /// <summary>
        /// Thin wrapper that packs the outputs of TryOpenStream into a PdfStreamInfo, or returns
        /// null when the stream cannot be opened or decoded.
        /// </summary>
        public PdfStreamInfo GetStreamInfo(PdfIndirectObject streamObject, EncryptionStreamType encryptionStreamType)
        {
            if (TryOpenStream(streamObject, encryptionStreamType, out var stream, out var name, out var dict, out var isStreamDecrypted, out var crypt, out var tag))
            {
                return new PdfStreamInfo(name, dict, isStreamDecrypted, crypt, stream, tag);
            }

            return null;
        }

        /// <summary>
        /// Opens a stream's data fully decoded. length receives the checked length from
        /// TryGetStreamLength, not the declared one. The raw bytes are decrypted when decryption
        /// succeeded and the object is not exempt. After a Failed decryption, an encrypted stream
        /// type that has filters throws, because its encrypted bytes cannot be decoded; an
        /// unfiltered one passes through raw. StreamFilter.DecodeStream then applies the filters,
        /// and the result is positioned at 0.
        /// </summary>
        public bool TryOpenStream(PdfIndirectObject streamObject, EncryptionStreamType encryptionStreamType, out Stream stream, out PdfName filter, out IPdfDict decodeParams, out bool isStreamDecrypted, out IPdfDict cryptParams, out long length)
        {
            GeneralHelpers.EnsureReadableOrSeekable(m_Stream);
            long num;
            if (!TryGetStreamLength(streamObject, out _, out length))
            {
                stream = null;
                filter = null;
                decodeParams = null;
                isStreamDecrypted = false;
                cryptParams = null;
                return false;
            }

            num = document.BeginRead();
            Stream stream2;
            if (Document.Security.DecryptionState == DecryptionStatus.Success && !UndecryptedObjects.Contains(streamObject.Id))
            {
                stream2 = new MemoryStream((int)length);
                m_Stream.Seek(streamObject.DataOffset, SeekOrigin.Begin);
                Document.Security.DecryptHandler.ProcessStream(m_Stream, stream2, (int)length, encryptionStreamType, streamObject.Id.ID, streamObject.Id.Gen);
                stream2.Seek(0L, SeekOrigin.Begin);
            }
            else
            {
                if (Document.Security.DecryptionState == DecryptionStatus.Failed && !UndecryptedObjects.Contains(streamObject.Id) && Document.Security.DecryptHandler.IsStreamTypeEncrypted(encryptionStreamType))
                {
                    var nameArray = streamObject.GetNameArray(PdfName.Std.Filter, true);
                    if (nameArray != null && nameArray.Length != 0)
                    {
                        throw new PdfSecurityException(Strings.fq);
                    }
                }

                if (num == -1)
                {
                    stream2 = new RangeStream(m_Stream, streamObject.DataOffset, length);
                }
                else
                {
                    var buffer = new byte[length];
                    m_Stream.Seek(streamObject.DataOffset, SeekOrigin.Begin);
                    m_Stream.Read(buffer, 0, buffer.Length);
                    stream2 = new MemoryStream(buffer);
                }
            }

            stream = StreamFilter.DecodeStream(stream2, (int)stream2.Length, streamObject, out filter, out decodeParams, out isStreamDecrypted, out cryptParams);
            // When decoding returned a new stream, the intermediate raw or decrypted stream is
            // disposed; when it returned the same one, that stream is handed to the caller.
            if (stream != stream2)
            {
                stream2.Dispose();
            }

            stream?.Seek(0L, SeekOrigin.Begin);
            document.EndRead(num);
            return stream != null;
        }

        /// <summary>
        /// Fills a StreamBuffer with a stream's stored (not decoded) data. With no length found or
        /// a zero length, Data is empty. After successful decryption, Data holds the decrypted
        /// bytes and Length is reset to their count. With reuse, the bytes come from
        /// OpenStoredData. Otherwise only the source stream, offset and length are recorded, so
        /// m_Stream must stay usable for as long as the buffer refers to it.
        /// </summary>
        public void LoadStreamContent(PdfIndirectObject streamObject, StreamBuffer buffer, bool reuse)
        {
            GeneralHelpers.EnsureReadableOrSeekable(m_Stream);
            TryGetStreamLength(streamObject, out var _, out var num);
            // A failed length lookup leaves num at -1, so it lands here together with empty
            // streams.
            if (num <= 0)
            {
                buffer.Data = BitFlags.EmptyBytes;
                return;
            }

            var encryptionStreamType = streamObject.GetEncryptionType();
            if (Document.Security.DecryptionState == DecryptionStatus.Success && !UndecryptedObjects.Contains(streamObject.ObjID))
            {
                using (var memoryStream = new MemoryStream((int)num))
                {
                    m_Stream.Seek(streamObject.DataOffset, SeekOrigin.Begin);
                    Document.Security.DecryptHandler.ProcessStream(m_Stream, memoryStream, (int)num, encryptionStreamType, streamObject.ObjID.ID, streamObject.ObjID.Gen);
                    buffer.Data = memoryStream.ToArray();
                    buffer.Set(PdfName.Std.Length, PdfNumber.GetOrCreate(buffer.Data.Length));
                }
            }
            else if (reuse)
            {
                using (var stream = streamObject.OpenStoredData(encryptionStreamType, false))
                {
                    var array = new byte[stream.Length];
                    stream.Read(array, 0, array.Length);
                    buffer.Data = array;
                }
            }
            else
            {
                buffer.SourceFile = m_Stream;
                buffer.FileOffset = streamObject.DataOffset;
                buffer.FileLength = num;
            }
        }

        /// <summary>
        /// Reads fields 2 and 3 of a type 1 cross-reference stream entry and registers the object
        /// as in use. Any type field must already have been consumed. A zero-width field 3 gives
        /// generation 0, for example with W = [1 2 0].
        /// </summary>
        private void ReadXrefStreamEntry(int section, int objectNumber, ref XrefStreamState state)
        {
            var num = GeneralHelpers.ReadBigEndianFromStream(state.Data, state.Field2Width);
            var gen = state.Field3Width == 0 ? 0 : (int)GeneralHelpers.ReadBigEndianFromStream(state.Data, state.Field3Width);
            this.document.objectPool.AddInUse(section, objectNumber, gen, num);
        }

        public override EldeRaDocument Document => document;

        public enum XrefSource
        {
            Table,
            Stream
        }

        /// <summary>
        /// Trailer keys collected across cross-reference sections, plus the compressed-object
        /// entries waiting for ResolveCatalog.
        /// </summary>
        private class TrailerInfo
        {
            public IPdfObject Root;

            public IPdfObject Encrypt;

            public IPdfObject Info;

            public IPdfObject FileID;

            public readonly List<XrefObjectEntry> ObjectEntries = new List<XrefObjectEntry>();

            /// <summary>
            /// Without overwrite, a key is taken only while its field is still null, so the newest
            /// section read first wins. With overwrite, the latest dictionary merged wins. PdfNull
            /// values are ignored for Encrypt, Info and ID but not for Root.
            /// </summary>
            public void Merge(IPdfDict pdfDict, bool flag)
            {
                var dict = pdfDict.Dict;
                if ((Root == null | flag) && dict.TryGetValue(PdfName.Std.Root, out var value))
                {
                    Root = value;
                }

                if ((Encrypt == null | flag) && dict.TryGetValue(PdfName.Std.Encrypt, out value) && value != PdfNull.Instance)
                {
                    Encrypt = value;
                }

                if ((Info == null | flag) && dict.TryGetValue(PdfName.Std.Info, out value) && value != PdfNull.Instance)
                {
                    Info = value;
                }

                if ((FileID == null | flag) && dict.TryGetValue(PdfName.Std.ID, out value) && value != PdfNull.Instance)
                {
                    FileID = value;
                }
            }
        }

        /// <summary>
        /// A type 2 cross-reference entry: the section it came from, the number of the object
        /// stream holding the object, and the object's index within that stream.
        /// </summary>
        private struct XrefObjectEntry
        {
            public int Section;

            public int ObjectNumber;

            public int StreamIndex;
        }

        /// <summary>
        /// One (first object, count) pair from an Index array, or the default [0, Size].
        /// </summary>
        private struct XrefSubsection
        {
            public int FirstObject;

            public int Count;
        }

        /// <summary>
        /// Decoded cross-reference stream data and the byte widths of fields 2 and 3, shared with
        /// ReadXrefStreamEntry so that each entry is read from the current data position.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct XrefStreamState
        {
            public Stream Data;

            public int Field2Width;

            public int Field3Width;
        }
    }
}
