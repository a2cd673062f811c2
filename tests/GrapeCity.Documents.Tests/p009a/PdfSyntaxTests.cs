using System.IO.Compression;
using System.Text;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;
using Xunit;

namespace GrapeCity.Documents.Tests.p009a
{
    public class PdfSyntaxTests
    {
        /// <summary>
        /// Reads the structure of a file as loading a document does, through the kind of
        /// cross-reference data expected, with nothing logged.
        /// </summary>
        private static IPdfDict Load(Stream file, PdfCrossRefParser.XrefSource mode, out IPdfDict pages, out string version)
        {
            var doc = new EldeRaDocument();
            doc.objectPool = new ObjectPool(doc);
            doc.incrementalState = new PdfCrossRefParser(doc, file);
            EldeRaDocument.ParserLog = new GrapeCity.Documents.Pdf.Log.Log();
            try
            {
                doc.incrementalState.ReadDocumentStructure(new DecryptionOptions(), out var catalog, out _, out pages, out _, out version);
                Assert.Empty(EldeRaDocument.ParserLog.Items);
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
            var page = new PdfDictObject();
            var catalog = new PdfDictObject();
            catalog.Dict.Set(PdfName.Std.Type, PdfName.Std.Catalog);
            catalog.Dict.Set(PdfName.Std.Pages, page);
            page.Dict.Set(PdfName.Std.Type, PdfName.Std.Page);
            page.Dict.Set(PdfName.Std.Parent, catalog);
            page.Dict.Set(PdfName.GetOrCreate("A B#"), new PdfArray(new PdfNumber(-3.25), new PdfNumber(7), PdfBool.True, PdfNull.Instance));
            page.Dict.Set(PdfName.Std.T, PdfString.FromString("a(b)\\c\r\n€"));
            page.Dict.Set(PdfName.Std.ID, new PdfString(new byte[] { 0, 255, 16 }, PdfStringFlags.HexFormat));

            var pages = new PdfDictObject(new PdfDict(PdfName.Std.Type, PdfName.Std.Pages, PdfName.Std.Kids, new PdfArray(page), PdfName.Std.Count, PdfNumber.Std.V1));
            catalog.Dict.Set(PdfName.Std.Pages, pages);
            page.Dict.Set(PdfName.Std.Parent, pages);

            var ms = new MemoryStream();
            var w = new PdfDocStreamWriter(null, ms);
            w.Write("%PDF-1.7\n");
            w.Write(catalog);
            w.WritePending();
            w.WriteXRefAndTrailer(catalog, null, null, null);
            Assert.Contains("/A#20B#23", Encoding.Latin1.GetString(ms.ToArray()));

            var readCatalog = Load(ms, PdfCrossRefParser.XrefSource.Table, out var readPages, out var version);
            Assert.Equal("1.7", version);
            Assert.Equal(PdfName.Std.Catalog, readCatalog.Get<PdfName>(PdfName.Std.Type));
            var read = readPages.GetRefArray(PdfName.Std.Kids)[0].Ref as IPdfDict;
            Assert.Equal(PdfName.Std.Page, read.Get<PdfName>(PdfName.Std.Type));
            Assert.Same(readPages, read.Get<IPdfDict>(PdfName.Std.Parent));
            var arr = read.Get<PdfArray>(PdfName.GetOrCreate("A B#"));
            Assert.Equal(4, arr.Count);
            Assert.Equal(-3.25, ((PdfNumber)arr[0]).Number);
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
            static byte[] Z(byte[] d) { var o = new MemoryStream(); using (var z = new ZLibStream(o, CompressionLevel.Optimal, true)) z.Write(d); return o.ToArray(); }
            var file = new MemoryStream();
            void Put(string s) { var b = Encoding.Latin1.GetBytes(s); file.Write(b); }
            var offsets = new long[6];

            Put("%PDF-1.5\n%\xE2\xE3\xCF\xD3\n");
            // Objects 2 (catalog) and 3 (pages) in object stream 1.
            string o2 = "<</Type/Catalog/Pages 3 0 R>>", o3 = "<</Type/Pages/Kids[4 0 R]/Count 1>>";
            string header = "2 0 3 " + (o2.Length + 1) + " ";
            var objStm = Z(Encoding.ASCII.GetBytes(header + o2 + " " + o3));
            offsets[1] = file.Position;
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
            void Row(int t, long f2, int f3) { rows.WriteByte((byte)t); rows.WriteByte((byte)(f2 >> 8)); rows.WriteByte((byte)f2); rows.WriteByte((byte)f3); }
            offsets[5] = file.Position;
            Row(0, 0, 255); Row(1, offsets[1], 0); Row(2, 1, 0); Row(2, 1, 1); Row(1, offsets[4], 0); Row(1, offsets[5], 0);
            var xref = Z(PredictorCodec.EncodePngUpRows(rows.ToArray(), (int)rows.Length, 4));
            Put($"5 0 obj\n<</Type/XRef/Size 6/W[1 2 1]/Root 2 0 R/Filter/FlateDecode/DecodeParms<</Predictor 12/Columns 4>>/Length {xref.Length}>>stream\n");
            file.Write(xref);
            Put($"\nendstream\nendobj\nstartxref\n{offsets[5]}\n%%EOF\n");

            var root = Load(file, PdfCrossRefParser.XrefSource.Stream, out var pages, out _);
            Assert.Equal(PdfName.Std.Catalog, root.Get<PdfName>(PdfName.Std.Type));
            Assert.Same(pages, root.Get<IPdfDict>(PdfName.Std.Pages));
            Assert.Equal(1, pages.GetInt(PdfName.Std.Count, 0));
            var page = Assert.IsType<StreamBuffer>(pages.GetRefArray(PdfName.Std.Kids)[0].Ref);
            Assert.Same(pages, page.Get<IPdfDict>(PdfName.Std.Parent));
            Assert.Equal("BT /F1 12 Tf 72 720 Td (Hello World) Tj ET", Encoding.ASCII.GetString(page.GetData()));
        }

        /// <summary>
        /// Form data written as FDF by the writer of numbered objects reads back through the FDF
        /// reader: the catalog from the trailer, a field value held in another object.
        /// </summary>
        [Fact]
        public void FdfWrittenAndRead()
        {
            var ms = new MemoryStream();
            var w = new PdfWriter(null, ms);
            w.Write("%FDF-1.2\r\n");
            w.BeginIndirect(1);
            w.BeginDict();
            w.AddDictEntry(PdfName.Std.Type, PdfName.Std.Catalog);
            w.BeginDictEntry(PdfName.Std.FDF);
            w.BeginArrayEntry(PdfName.Std.Fields);
            w.BeginDict();
            w.AddDictEntryStringNotEmpty(PdfName.Std.T, "Name (first)");
            w.AddDictEntryObjRef(PdfName.Std.V, 2);
            w.EndDict();
            w.EndArrayEntry();
            w.EndDictEntry();
            w.EndDict();
            w.EndIndirect();
            w.BeginIndirect(2);
            PdfString.FromString("Jürgen").Write(w);
            w.EndIndirect();
            w.Write(MaskConstants.TRAILER);
            w.Write(MaskConstants.LF);
            w.BeginDict();
            w.AddDictEntryObjRef(PdfName.Std.Root, 1);
            w.EndDict();
            w.Write(MaskConstants.LF);
            w.Write(MaskConstants.EOF);

            var reader = new FdfReader(new MemoryStream(ms.ToArray()));
            Assert.True(reader.Read());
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
            var parser = new PdfStreamReader(new MemoryStream(Encoding.ASCII.GetBytes(
                "<</PageLabels <</Kids [<</Nums [0 <</S /r>>]>> <</Nums [3 <</S /D /P (A-) /St 7>> 5 <</S /A>>]>>]>>>>")));
            parser.v(0);
            var catalog = (IPdfDict)parser.hg();
            var labels = PageLabelTree.b(null, catalog, PdfName.Std.PageLabels);
            Assert.Equal(new[] { "i", "iii", "A-7", "A-8", "A", "C" }, new[] { 0, 2, 3, 4, 5, 7 }.Select(labels.GetPageLabel));

            labels.axf.Add(1, new PageLabelingRange("x", NumberingStyle.Decimal, 1));
            labels.PrepareTree();
            var nums = catalog.Get<IPdfDict>(PdfName.Std.PageLabels).Get<IPdfArray>(PdfName.Std.Nums);
            Assert.Equal(new[] { 0, 1, 3, 5 }, Enumerable.Range(0, 4).Select(i => ((IPdfNumber)nums.Array[i * 2]).AsInt()));
        }
    }
}
