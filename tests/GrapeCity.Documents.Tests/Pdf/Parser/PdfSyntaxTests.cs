/*
 * Round-trips PDF syntax through the library's writers and readers. The cases are a document with
 * a cross-reference table, hand-built cross-reference and object streams, FDF, number and name
 * trees, article threads, embedded files, a rebuilt damaged file, an incremental update and raw
 * content tokens. Most cases write objects with PdfDocStreamWriter: first the root, then
 * WritePending for the objects it reaches, then the cross-reference data. Load reads the bytes
 * back as loading a document does and checks that nothing was logged and that the expected kind of
 * cross-reference data was used.
 */
using System.IO.Compression;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Parser
{
    public class PdfSyntaxTests
    {
        /// <summary>
        /// Reads the structure of a file as loading a document does, through the kind of
        /// cross-reference data expected, with nothing logged.
        /// </summary>
        private static IPdfDict Load(Stream file, PdfCrossRefParser.XrefSource mode, out IPdfDict pages, out string version)
        {
            // The object pool and the cross-reference parser must be set on the document before
            // ReadDocumentStructure runs.
            var doc = new EldeRaDocument();
            doc.objectPool = new ObjectPool(doc);
            doc.incrementalState = new PdfCrossRefParser(doc, file);
            // ParserLog is static, so a fresh log is set for this read and cleared in finally,
            // even when an assertion fails.
            EldeRaDocument.ParserLog = new GrapeCity.Documents.Pdf.Log.Log();
            try
            {
                // None of these files is encrypted. The catalog, the page tree root and the header
                // version come back through the out parameters.
                doc.incrementalState.ReadDocumentStructure(new DecryptionOptions(), out var catalog, out _, out pages, out _, out version);
                Assert.Empty(EldeRaDocument.ParserLog.Items);
                // XrefMode tells whether the parser found a table or a stream.
                Assert.Equal(mode, doc.incrementalState.XrefMode);
                return catalog;
            }
            finally
            {
                EldeRaDocument.ParserLog = null;
            }
        }

        /// <summary>
        /// Objects written by the document writer, with a classic cross-reference table and
        /// trailer, read back the same through the parser: escaped names and strings, reals,
        /// references between objects.
        /// </summary>
        [Fact]
        public void WriterOutputReadsBack()
        {
            // The catalog's Pages and the page's Parent are set twice, and the later set replaces
            // the earlier, so the file holds the pages dictionary between them.
            var page = new PdfDictObject();
            var catalog = new PdfDictObject();
            catalog.Dict.Set(PdfName.Std.Type, PdfName.Std.Catalog);
            catalog.Dict.Set(PdfName.Std.Pages, page);
            page.Dict.Set(PdfName.Std.Type, PdfName.Std.Page);
            page.Dict.Set(PdfName.Std.Parent, catalog);
            // The name holds a space and a #, both escaped when written; the array mixes a real,
            // an integer, a boolean and null.
            page.Dict.Set(PdfName.GetOrCreate("A B#"), new PdfArray(new PdfNumber(-3.25), new PdfNumber(7), PdfBool.True, PdfNull.Instance));
            // The string holds parentheses, a backslash, CR LF and a character outside Latin1, and
            // all of them must survive writing and reading.
            page.Dict.Set(PdfName.Std.T, PdfString.FromString("a(b)\\c\r\n€"));
            // HexFormat writes the bytes as a hex string, including 0 and 255.
            page.Dict.Set(PdfName.Std.ID, new PdfString(new byte[] { 0, 255, 16 }, PdfStringFlags.HexFormat));

            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(page), PdfName.Std.Count, PdfNumber.Std.V1));
            catalog.Dict.Set(PdfName.Std.Pages, pages);
            page.Dict.Set(PdfName.Std.Parent, pages);

            var ms = new MemoryStream();
            var w = new PdfDocStreamWriter(null, ms);
            w.Write("%PDF-1.7\n");
            w.Write(catalog);
            // WritePending writes the objects reached from the catalog, so it comes before the
            // table that lists their offsets.
            w.WritePending();
            w.WriteXRefAndTrailer(catalog, null, null, null);
            // A space is 0x20 and # is 0x23, so the name "A B#" is written as /A#20B#23.
            Assert.Contains("/A#20B#23", Encoding.Latin1.GetString(ms.ToArray()));

            // The version comes from the %PDF-1.7 header written by hand.
            var readCatalog = Load(ms, PdfCrossRefParser.XrefSource.Table, out var readPages, out var version);
            Assert.Equal("1.7", version);
            Assert.Equal(PdfName.Std.Catalog, readCatalog.Get<PdfName>(PdfName.Std.Type));
            // Kids holds references, and Ref gives the object each one points to.
            var read = readPages.GetRefArray(PdfName.Std.Kids)[0].Ref as IPdfDict;
            Assert.Equal(PdfName.Std.Page, read.Get<PdfName>(PdfName.Std.Type));
            // The page's Parent is the same instance as the pages dictionary that Load returned,
            // so one number resolves to one object.
            Assert.Same(readPages, read.Get<IPdfDict>(PdfName.Std.Parent));
            var arr = read.Get<PdfArray>(PdfName.GetOrCreate("A B#"));
            Assert.Equal(4, arr.Count);
            Assert.Equal(-3.25, ((PdfNumber)arr[0]).Number);
            // 7 was written as an integer and reads back as one, while -3.25 keeps its fraction.
            Assert.Equal(7, ((PdfNumber)arr[1]).AsInt());
            Assert.Equal("a(b)\\c\r\n€", read.Get<PdfString>(PdfName.Std.T).AsString());
            Assert.Equal(new byte[] { 0, 255, 16 }, read.Get<PdfString>(PdfName.Std.ID).Bytes);
        }

        /// <summary>
        /// A file whose objects stand in an object stream, found through a cross-reference
        /// stream (with the PNG Up predictor): the parser reads each object from the right place,
        /// finds a stream's data when its Length is a reference, and references resolve.
        /// </summary>
        [Fact]
        public void XRefStreamWithObjectStream()
        {
            // Z compresses with zlib, the format FlateDecode reads. The last argument keeps o open
            // after the zlib stream is disposed, and disposing is what flushes the data.
            static byte[] Z(byte[] d) { var o = new MemoryStream(); using (var z = new ZLibStream(o, CompressionLevel.Optimal, true)) z.Write(d); return o.ToArray(); }
            var file = new MemoryStream();
            // Put writes a string as Latin1 bytes at the file's end. offsets records where each
            // object begins, indexed by object number.
            void Put(string s) { var b = Encoding.Latin1.GetBytes(s); file.Write(b); }
            var offsets = new long[6];

            Put("%PDF-1.5\n%\xE2\xE3\xCF\xD3\n");
            // Objects 2 (catalog) and 3 (pages) in object stream 1.
            string o2 = "<</Type/Catalog/Pages 3 0 R>>", o3 = "<</Type/Pages/Kids[4 0 R]/Count 1>>";
            // An object stream starts with pairs of object number and offset from First. o2 is 29
            // characters, so object 3 starts at 30, after the separating space, and the header "2
            // 0 3 30 " is 9 long, which becomes First.
            string header = "2 0 3 " + (o2.Length + 1) + " ";
            var objStm = Z(Encoding.ASCII.GetBytes(header + o2 + " " + o3));
            offsets[1] = file.Position;
            // Length is the compressed size, known because the data is built first.
            Put($"1 0 obj\n<</Type/ObjStm/N 2/First {header.Length}/Filter/FlateDecode/Length {objStm.Length}>>stream\r\n");
            file.Write(objStm);
            Put("\nendstream\nendobj\n");
            var content = Z(Encoding.ASCII.GetBytes("BT /F1 12 Tf 72 720 Td (Hello World) Tj ET"));
            offsets[4] = file.Position;
            // Length given by a reference: the reader finds the data by "endstream".
            Put($"4 0 obj\n<</Type/Page/Parent 3 0 R/Contents 4 0 R/Filter/FlateDecode/Length 9 0 R>>stream\n");
            file.Write(content);
            Put("\nendstream\nendobj\n");

            // Rows: type (1 byte), offset or object stream (2), generation or index (1).
            var rows = new MemoryStream();
            // Row writes one entry for W [1 2 1]: the type byte, field 2 big-endian in two bytes,
            // then field 3 in one byte. Offsets must therefore stay below 65536.
            void Row(int t, long f2, int f3) { rows.WriteByte((byte)t); rows.WriteByte((byte)(f2 >> 8)); rows.WriteByte((byte)f2); rows.WriteByte((byte)f3); }
            offsets[5] = file.Position;
            // The entries cover objects 0 to 5: 0 is free, 1, 4 and 5 sit at file offsets, and 2
            // and 3 are entries 0 and 1 of object stream 1.
            Row(0, 0, 255); Row(1, offsets[1], 0); Row(2, 1, 0); Row(2, 1, 1); Row(1, offsets[4], 0); Row(1, offsets[5], 0);
            // The predictor works on rows of 4 bytes, matching Columns 4, and Predictor 12 in
            // DecodeParms is the PNG Up predictor the reader undoes.
            var xref = Z(PredictorCodec.EncodePngUpRows(rows.ToArray(), (int)rows.Length, 4));
            Put($"5 0 obj\n<</Type/XRef/Size 6/W[1 2 1]/Root 2 0 R/Filter/FlateDecode/DecodeParms<</Predictor 12/Columns 4>>/Length {xref.Length}>>stream\n");
            file.Write(xref);
            // startxref gives the offset of object 5, the cross-reference stream where reading
            // starts.
            Put($"\nendstream\nendobj\nstartxref\n{offsets[5]}\n%%EOF\n");

            var root = Load(file, PdfCrossRefParser.XrefSource.Stream, out var pages, out _);
            Assert.Equal(PdfName.Std.Catalog, root.Get<PdfName>(PdfName.Std.Type));
            Assert.Same(pages, root.Get<IPdfDict>(PdfName.Std.Pages));
            Assert.Equal(1, pages.GetInt(PdfName.Std.Count, 0));
            // The page comes back as a StreamBuffer because its dictionary carries stream data.
            var page = Assert.IsType<StreamBuffer>(pages.GetRefArray(PdfName.Std.Kids)[0].Ref);
            Assert.Same(pages, page.Get<IPdfDict>(PdfName.Std.Parent));
            // The data is found without a usable Length and comes back inflated.
            Assert.Equal("BT /F1 12 Tf 72 720 Td (Hello World) Tj ET", Encoding.ASCII.GetString(page.GetData()));
        }

        /// <summary>
        /// Form data written as FDF by the writer of numbered objects reads back through the FDF
        /// reader: the catalog from the trailer, a field value held in another object.
        /// </summary>
        [Fact]
        public void FdfWrittenAndRead()
        {
            // PdfWriter writes numbered objects and dictionaries piece by piece, each Begin closed
            // by its End in reverse order of opening.
            var ms = new MemoryStream();
            var w = new PdfWriter(null, ms);
            w.Write("%FDF-1.2\r\n");
            w.BeginIndirect(1);
            w.BeginDict();
            w.AddDictEntry(PdfName.Std.Type, PdfName.Std.Catalog);
            w.BeginDictEntry(PdfName.Std.FDF);
            w.BeginArrayEntry(PdfName.Std.Fields);
            w.BeginDict();
            // The parentheses in the value must come back after escaping.
            w.AddDictEntryStringNotEmpty(PdfName.Std.T, "Name (first)");
            // V is a reference to object 2, written below, so the reader must resolve it for
            // GetString to return the name.
            w.AddDictEntryObjRef(PdfName.Std.V, 2);
            w.EndDict();
            w.EndArrayEntry();
            w.EndDictEntry();
            w.EndDict();
            w.EndIndirect();
            w.BeginIndirect(2);
            // The string alone is the body of object 2.
            PdfString.FromString("Jürgen").Write(w);
            w.EndIndirect();
            // The trailer carries only Root, and no cross-reference table is written, so the
            // reader finds the catalog through the trailer.
            w.Write(MaskConstants.TRAILER);
            w.Write(MaskConstants.LF);
            w.BeginDict();
            w.AddDictEntryObjRef(PdfName.Std.Root, 1);
            w.EndDict();
            w.Write(MaskConstants.LF);
            w.Write(MaskConstants.EOF);

            var reader = new FdfReader(new MemoryStream(ms.ToArray()));
            Assert.True(reader.Read());
            // The first entry of Fields is a direct dictionary inside object 1.
            var field = reader.Root.Get<IPdfDict>(PdfName.Std.FDF).Get<IPdfArray>(PdfName.Std.Fields).Get<IPdfDict>(0);
            Assert.Equal("Name (first)", field.GetString(PdfName.Std.T, null));
            Assert.Equal("Jürgen", field.GetString(PdfName.Std.V, null));
        }

        /// <summary>
        /// Page labels read from a number tree spread over kids give each page its label; after
        /// a change the tree is written back as one sorted leaf.
        /// </summary>
        [Fact]
        public void PageLabelsFromNumberTree()
        {
            // The tree's root has only Kids, each kid a leaf whose Nums pairs a start page with a
            // range dictionary.
            var parser = new PdfStreamReader(new MemoryStream(Encoding.ASCII.GetBytes(
                "<</PageLabels <</Kids [<</Nums [0 <</S /r>>]>> <</Nums [3 <</S /D /P (A-) /St 7>> 5 <</S /A>>]>>]>>>>")));
            // MoveTo(0) places the reader at the start of the data before one direct object is
            // read.
            parser.MoveTo(0);
            var catalog = (IPdfDict)parser.ReadDirectObject();
            var labels = PageLabelTree.GetOrCreate(null, catalog, PdfName.Std.PageLabels);
            // Page 0 starts a lower roman range, so page 2 is iii. Page 3 starts a decimal range
            // with prefix A- and start 7, so page 4 is A-8. Page 5 starts a letter range, so page
            // 7, its third page, is C.
            Assert.Equal(new[] { "i", "iii", "A-7", "A-8", "A", "C" }, new[] { 0, 2, 3, 4, 5, 7 }.Select(labels.GetPageLabel));

            // RangeMap is keyed by the first page of each range, so pages 1 and 2 now form the
            // range with prefix x.
            labels.RangeMap.Add(1, new PageLabelingRange("x", NumberingStyle.Decimal, 1));
            labels.PrepareTree();
            var nums = catalog.Get<IPdfDict>(PdfName.Std.PageLabels).Get<IPdfArray>(PdfName.Std.Nums);
            // Nums alternates keys and values, so the keys sit at even positions: 0, 1, 3 and 5,
            // in order.
            Assert.Equal(new[] { 0, 1, 3, 5 }, Enumerable.Range(0, 4).Select(i => ((IPdfNumber)nums.Array[i * 2]).AsInt()));
        }

        /// <summary>
        /// With object streams on, the writer puts the dictionaries into an object stream and
        /// keeps streams apart; a cross-reference stream made from its table lets the parser
        /// find every object again.
        /// </summary>
        [Fact]
        public void ObjectStreamsWrittenAndRead()
        {
            // The ObjectStreamLimit set here turns object streams on for this writer, as the
            // single entry in WriteDataList below shows.
            var doc = new EldeRaDocument { ObjectStreamLimit = 100, CompressionLevel = CompressionLevel.Optimal };
            // The content is a stream, so it stays outside the object stream. Only the catalog,
            // pages and page go in, which gives the count of 3.
            var content = new StreamBuffer(new PdfDict()) { Data = Encoding.ASCII.GetBytes("BT (Hello World) Tj ET") };
            var page = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Page, PdfName.Std.Contents, content));
            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(page), PdfName.Std.Count, PdfNumber.Std.V1));
            var catalog = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Catalog, PdfName.Std.Pages, pages));
            var ms = new MemoryStream();
            var w = new PdfDocStreamWriter(doc, ms);
            w.Write("%PDF-1.5\n");
            w.Write(catalog);
            w.WritePending();
            w.DeleteContentReferenceToIndirectObjects();
            Assert.Single(w.WriteDataList);
            Assert.Equal(3, w.WriteDataList[0].ObjectCount);

            // For an object inside an object stream, StreamIndex indexes WriteDataList and Offset
            // is its index there. Otherwise StreamIndex is negative and Offset is a byte position.
            var xref = w.CrossReferences;
            var rows = new MemoryStream();
            // There is one row per object number up to xref.Count; the last row is the
            // cross-reference stream itself, numbered xref.Count.
            for (int id = 0; id <= xref.Count; id++)
            {
                var e = id < xref.Count ? xref.GetEntry(id) : null;
                // Nothing is written between here and BeginObj, so ms.Position is where the
                // cross-reference stream object will start.
                long offset = id == xref.Count ? ms.Position : e.Offset;
                // Type 0 is the free entry at number 0, type 2 an object inside an object stream,
                // and type 1 an object at a byte offset.
                int type = id == 0 ? 0 : e != null && e.StreamIndex >= 0 ? 2 : 1;
                long field2 = type == 2 ? w.WriteDataList[e.StreamIndex].ObjID : type == 1 ? offset : 0;
                // The free entry gets generation 255, the largest a one-byte field holds.
                int field3 = type == 2 ? (int)e.Offset : type == 0 ? 255 : 0;
                rows.WriteByte((byte)type);
                // With W [1 4 1], field 2 takes four big-endian bytes.
                GeneralHelpers.WriteBigEndian(rows, field2, 4);
                rows.WriteByte((byte)field3);
            }
            long startxref = ms.Position;
            w.BeginObj(new PdfObjID(xref.Count, 0), false);
            w.BeginDict();
            w.AddDictEntry(PdfName.Std.Type, PdfName.Std.XRef);
            w.AddDictEntry(PdfName.Std.W, new[] { 1, 4, 1 });
            // Size is one more than the writer's table, to count the cross-reference stream.
            w.AddDictEntry(PdfName.Std.Size, xref.Count + 1);
            w.AddDictEntryObjRef(PdfName.Std.Root, catalog.ObjID);
            w.EndStream(rows, null, null, true, EncryptionStreamType.CrossReferenceStream, true);
            w.EndObj();
            w.Write("startxref\n" + startxref + "\n%%EOF\n");
            // The dictionaries are compressed inside the object stream, so no /Pages key appears
            // as plain text.
            Assert.DoesNotContain("/Pages", Encoding.Latin1.GetString(ms.ToArray()));

            var readCatalog = Load(ms, PdfCrossRefParser.XrefSource.Stream, out var readPages, out _);
            var readPage = (IPdfDict)readPages.GetRefArray(PdfName.Std.Kids)[0].Ref;
            // The content stream reads back from its own object, outside the object stream.
            Assert.Equal("BT (Hello World) Tj ET", Encoding.ASCII.GetString(readPage.Get<PdfStreamObjectBase>(PdfName.Std.Contents).GetData()));
        }

        /// <summary>
        /// When startxref points at nothing, and the offsets of the table are wrong, the parser
        /// finds the objects by scanning the file and the trailer after them.
        /// </summary>
        [Fact]
        public void DamagedCrossReferenceIsRebuilt()
        {
            var page = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Page, PdfName.Std.T, PdfString.FromString("kept")));
            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(page), PdfName.Std.Count, PdfNumber.Std.V1));
            var catalog = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Catalog, PdfName.Std.Pages, pages));
            var ms = new MemoryStream();
            var w = new PdfDocStreamWriter(null, ms);
            w.Write("%PDF-1.4\n");
            w.Write(catalog);
            w.WritePending();
            w.WriteXRefAndTrailer(catalog, null, null, null);
            var text = Encoding.Latin1.GetString(ms.ToArray());
            // Every in-use entry is pointed at offset 3, inside the header, and startxref at
            // 999999, past the end, so neither leads to an object.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\d{10} 00000 n", "0000000003 00000 n");
            text = System.Text.RegularExpressions.Regex.Replace(text, @"startxref\n\d+", "startxref\n999999");

            var doc = new EldeRaDocument();
            doc.objectPool = new ObjectPool(doc);
            // The structure is read here without Load, so neither the log nor the kind of
            // cross-reference data is checked.
            doc.incrementalState = new PdfCrossRefParser(doc, new MemoryStream(Encoding.Latin1.GetBytes(text)));
            doc.incrementalState.ReadDocumentStructure(new DecryptionOptions(), out var readCatalog, out _, out var readPages, out _, out _);
            Assert.Equal(PdfName.Std.Catalog, readCatalog.Get<PdfName>(PdfName.Std.Type));
            var readPage = (IPdfDict)readPages.GetRefArray(PdfName.Std.Kids)[0].Ref;
            Assert.Equal("kept", readPage.GetString(PdfName.Std.T, null));
        }

        /// <summary>
        /// An incremental update appends a changed object with a cross-reference section whose
        /// Prev leads to the first one: the newer section wins, the older one gives the rest.
        /// </summary>
        [Fact]
        public void IncrementalUpdateWins()
        {
            var page = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Page, PdfName.Std.T, PdfString.FromString("old")));
            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(page), PdfName.Std.Count, PdfNumber.Std.V1));
            var catalog = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Catalog, PdfName.Std.Pages, pages));
            var ms = new MemoryStream();
            var w = new PdfDocStreamWriter(null, ms);
            w.Write("%PDF-1.4\n");
            w.Write(catalog);
            w.WritePending();
            // firstXref is taken just before the table is written, so it is the offset Prev must
            // point to.
            long firstXref = ms.Position;
            w.WriteXRefAndTrailer(catalog, null, null, null);

            long changedAt = ms.Position;
            // Using the page's own number with generation 0 makes this object replace the page.
            w.Write($"{page.ObjID.ID} 0 obj\n<</Type/Page/Parent {pages.ObjID.ID} 0 R/T(new)>>\nendobj\n");
            long secondXref = ms.Position;
            // The new section has one subsection of one entry, the page's number at changedAt
            // padded to ten digits. Size is the count of the first table, and startxref points at
            // this section.
            w.Write($"xref\n{page.ObjID.ID} 1\n{changedAt:D10} 00000 n\r\ntrailer\n<</Size {w.CrossReferences.Count}/Root {catalog.ObjID.ID} 0 R/Prev {firstXref}>>\nstartxref\n{secondXref}\n%%EOF\n");

            var readCatalog = Load(ms, PdfCrossRefParser.XrefSource.Table, out var readPages, out _);
            var readPage = (IPdfDict)readPages.GetRefArray(PdfName.Std.Kids)[0].Ref;
            // The page comes from the newer section, while the pages dictionary is still found
            // through Prev in the older one.
            Assert.Equal("new", readPage.GetString(PdfName.Std.T, null));
        }

        /// <summary>
        /// A loaded file written again, with a new object referenced before the loaded ones
        /// (their numbers must not clash), then written a second time by a new writer: every
        /// object is there each time.
        /// </summary>
        [Fact]
        public void LoadedFileRewrittenTwice()
        {
            var page = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Page, PdfName.Std.T, PdfString.FromString("p")));
            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(page), PdfName.Std.Count, PdfNumber.Std.V1));
            var catalog = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Catalog, PdfName.Std.Pages, pages));
            var file = new MemoryStream();
            var w = new PdfDocStreamWriter(null, file);
            w.Write("%PDF-1.4\n");
            w.Write(catalog);
            w.WritePending();
            w.WriteXRefAndTrailer(catalog, null, null, null);

            var loadedCatalog = Load(file, PdfCrossRefParser.XrefSource.Table, out _, out _);
            var info = new PdfDictObject(new PdfDict(PdfName.Std.Title, PdfString.FromString("added")));
            // The new object is added first, then every loaded entry but Type is copied over, so
            // Pages still leads to the loaded objects.
            var rootDict = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Catalog, PdfName.Std.Metadata, info));
            foreach (var kv in loadedCatalog.Dict)
                if (kv.Key != PdfName.Std.Type)
                    rootDict.Dict[kv.Key] = kv.Value;

            // Each pass writes the same rootDict with a new writer into a new stream, and both
            // results must read back whole.
            for (int save = 0; save < 2; save++)
            {
                var ms = new MemoryStream();
                var w2 = new PdfDocStreamWriter(null, ms);
                w2.Write("%PDF-1.4\n");
                w2.Write(rootDict);
                w2.WritePending();
                w2.WriteXRefAndTrailer(rootDict, null, null, null);

                var read = Load(ms, PdfCrossRefParser.XrefSource.Table, out var readPages, out _);
                Assert.Equal("added", read.Get<IPdfDict>(PdfName.Std.Metadata).GetString(PdfName.Std.Title));
                var readPage = (IPdfDict)readPages.GetRefArray(PdfName.Std.Kids)[0].Ref;
                Assert.Equal("p", readPage.GetString(PdfName.Std.T));
            }
        }

        /// <summary>
        /// The beads of an article thread are read from their chain (which may loop back), and
        /// linked again into a closed chain when written.
        /// </summary>
        [Fact]
        public void ArticleThreadBeads()
        {
            // R holds two corners, so [0 200 100 400] becomes a rectangle at (0, 200) with width
            // 100 and height 200.
            var b1 = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Bead, PdfName.Std.R, new PdfArray(0f, 0f, 100f, 200f)));
            var b2 = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Bead, PdfName.Std.R, new PdfArray(0f, 200f, 100f, 400f)));
            b1.Dict.Set(PdfName.Std.N, b2);
            // The two beads point at each other through N, so the chain loops back to the first.
            b2.Dict.Set(PdfName.Std.N, b1);
            var thread = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Thread, PdfName.Std.F, b1));
            var catalog = new PdfDict(PdfName.Std.Threads, new PdfArray(thread));

            // Reading follows N from the thread's first bead F and stops on reaching it again,
            // which gives 2 beads.
            var threads = ArticleThreads.GetOrCreate(null, catalog, PdfName.Std.Threads, null, false);
            var read = Assert.Single(threads);
            Assert.Equal(2, read.Beads.Count);
            Assert.Equal(new System.Drawing.RectangleF(0, 200, 100, 200), read.Beads[1].Bounds);

            var added = new GrapeCity.Documents.Pdf.Articles.ArticleBead { Bounds = new System.Drawing.RectangleF(0, 0, 50, 50) };
            read.Beads.Add(added);
            // PrepareToWrite relinks all beads into a ring: the last bead's N leads to the first,
            // and the first bead's V leads to the last.
            threads.PrepareToWrite();
            Assert.Same(read.Beads[0], ((IPdfDict)added).Get<IPdfDict>(PdfName.Std.N));
            Assert.Same(added, ((IPdfDict)read.Beads[0]).Get<IPdfDict>(PdfName.Std.V));
        }

        /// <summary>
        /// A file attached through the EmbeddedFiles name tree is written (its data compressed)
        /// and read back by name with the same bytes.
        /// </summary>
        [Fact]
        public void AttachmentRoundTrip()
        {
            var names = new PdfDictObject();
            // GetOrCreate makes the EmbeddedFiles tree under the names dictionary, with entries
            // keyed by file name.
            var tree = EmbeddedFileTree.GetOrCreate(null, names, PdfName.Std.EmbeddedFiles);
            var data = Encoding.UTF8.GetBytes("<fields><name>Jane</name></fields>");
            tree.Entries["form.xml"] = new FileSpecification("form.xml", new EmbeddedFileStream(data) { MimeType = "text/xml" });
            // PrepareTree turns the entries into the tree's PDF objects before the catalog is
            // written.
            tree.PrepareTree();
            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Page))), PdfName.Std.Count, PdfNumber.Std.V1));
            var catalog = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Catalog, PdfName.Std.Pages, pages, PdfName.Std.Names, names));
            var ms = new MemoryStream();
            var w = new PdfDocStreamWriter(null, ms);
            w.Write("%PDF-1.7\n");
            w.Write(catalog);
            w.WritePending();
            w.WriteXRefAndTrailer(catalog, null, null, null);

            var readCatalog = Load(ms, PdfCrossRefParser.XrefSource.Table, out _, out _);
            // The tree is rebuilt from the Names dictionary that was read, the same way it was
            // made.
            var readTree = EmbeddedFileTree.GetOrCreate(null, readCatalog.Get<IPdfDict>(PdfName.Std.Names), PdfName.Std.EmbeddedFiles);
            var spec = readTree.Entries["form.xml"];
            Assert.Equal("form.xml", spec.FileName);
            Assert.Equal("text/xml", spec.EmbeddedFile.MimeType);
            using var read = new MemoryStream();
            // GetStream gives the file's bytes decompressed, equal to the bytes put in.
            spec.EmbeddedFile.GetStream().CopyTo(read);
            Assert.Equal(data, read.ToArray());
        }

        /// <summary>
        /// Content syntax: operands, operators as keywords, and the raw data of an inline image
        /// up to the EI that stands between white space (an "EI" inside the data is kept).
        /// </summary>
        [Fact]
        public void ContentTokensAndInlineImage()
        {
            // The single space after ID is the separator. The data is 1, E, I, 2, and the EI that
            // ends it stands between spaces.
            var bytes = Encoding.Latin1.GetBytes("q 1 0 0 1 72 720 cm BI /W 2 /H 1 /BPC 8 /CS /G ID \u0001EI\u0002 EI Q");
            // PdfTokenReader returns operands and operators one at a time, operators as
            // PdfKeyword, and null at the end.
            var reader = new PdfTokenReader(new MemoryStream(bytes));
            reader.MoveTo(0);
            var tokens = new List<IPdfObject>();
            IPdfObject token;
            while ((token = reader.ReadDirectObject()) != null)
            {
                tokens.Add(token);
                // ReadInlineImageData is called right after the ID keyword. It returns the data
                // and consumes the closing EI, so EI never appears as a keyword.
                if (token is PdfKeyword { Keyword: "ID" })
                    Assert.Equal(new byte[] { 1, (byte)'E', (byte)'I', 2 }, reader.ReadInlineImageData());
            }
            var keywords = tokens.OfType<PdfKeyword>().Select(k => k.Keyword).ToArray();
            Assert.Equal(new[] { "q", "cm", "BI", "ID", "Q" }, keywords);
            // Tokens 0 to 5 are q, 1, 0, 0, 1 and 72, so the sixth is the matrix's x translation.
            Assert.Equal(72, ((PdfNumber)tokens[5]).AsInt());
        }
    }
}
