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
        private sealed class DocReader : PdfStreamReader
        {
            private readonly EldeRaDocument doc;
            public DocReader(EldeRaDocument doc, Stream s) : base(s) => this.doc = doc;
            public override EldeRaDocument Document => doc;
        }

        /// <summary>
        /// Objects written by the document writer read back the same through the file reader:
        /// escaped names and strings, reals, references between objects and the offsets of the
        /// cross-reference table.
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

            var ms = new MemoryStream();
            var w = new PdfDocStreamWriter(null, ms);
            w.Write("%PDF-1.7\n");
            w.Write(catalog);
            w.WritePending();
            w.WriteXRefAndTrailer(catalog, null, null, null);
            var text = Encoding.Latin1.GetString(ms.ToArray());
            Assert.Contains("/A#20B#23", text);

            var reader = new PdfStreamReader(ms);
            for (int id = 1; id < w.CrossReferences.Count; id++)
            {
                reader.v(w.CrossReferences.GetOffset(id));
                var obj = Assert.IsType<PdfIndirectObject>(reader.c());
                Assert.Equal(id, obj.h.ID);
            }
            reader.v(w.CrossReferences.GetOffset(page.ObjID.ID));
            var read = (PdfIndirectObject)reader.c();
            Assert.Equal(PdfName.Std.Page, read.Get<PdfName>(PdfName.Std.Type));
            Assert.Equal(catalog.ObjID, Assert.IsType<PdfRef>(read.Dict[PdfName.Std.Parent]).ObjID);
            var arr = read.Get<PdfArray>(PdfName.GetOrCreate("A B#"));
            Assert.Equal(-3.25, ((PdfNumber)arr[0]).Number);
            Assert.Equal(4, arr.Count);
            Assert.Equal(7, ((PdfNumber)arr[1]).AsInt());
            Assert.Equal("a(b)\\c\r\n€", read.Get<PdfString>(PdfName.Std.T).AsString());
            Assert.Equal(new byte[] { 0, 255, 16 }, read.Get<PdfString>(PdfName.Std.ID).Bytes);
        }

        /// <summary>
        /// A file whose objects stand in an object stream, found through a cross-reference
        /// stream (with the PNG Up predictor): the pool reads each object from the right place
        /// and references resolve through the document.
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

            var doc = new EldeRaDocument();
            var reader = new DocReader(doc, file);
            doc.objectPool = new ObjectPool(doc) { Reader = reader };
            reader.v(offsets[5]);
            var xrefObj = new PdfStreamObject(Assert.IsType<PdfIndirectObject>(reader.c()));
            var w = xrefObj.GetIntArray(PdfName.Std.W);
            using (var data = xrefObj.GetStream())
            {
                var objectStreams = new Dictionary<int, ObjectStream>();
                for (int id = 0; id < xrefObj.GetInt(PdfName.Std.Size, 0); id++)
                {
                    long type = GeneralHelpers.ReadBigEndianFromStream(data, w[0]);
                    long f2 = GeneralHelpers.ReadBigEndianFromStream(data, w[1]);
                    int f3 = (int)GeneralHelpers.ReadBigEndianFromStream(data, w[2]);
                    if (type == 1)
                        doc.objectPool.k(1, id, f3, f2);
                    else if (type == 2)
                    {
                        if (!objectStreams.TryGetValue((int)f2, out var os))
                        {
                            reader.v(offsets[f2]);
                            var stm = (PdfIndirectObject)reader.c();
                            var decoded = new PdfStreamObject(stm).GetStream();
                            var osReader = new ObjectStreamReader(reader, decoded);
                            osReader.v(0);
                            var entries = new List<ObjectStreamEntry>();
                            for (int i = 0; i < stm.GetInt(PdfName.Std.N, 0); i++)
                            {
                                PdfTokenReader.y(osReader.q(), out int num);
                                PdfTokenReader.y(osReader.q(), out int off);
                                entries.Add(new ObjectStreamEntry { awi = num, b = off + stm.GetInt(PdfName.Std.First, 0) });
                            }
                            objectStreams[(int)f2] = os = new ObjectStream(stm, entries, osReader);
                        }
                        doc.objectPool.l(1, os, f3);
                    }
                }
            }

            var root = xrefObj.Get<IPdfDict>(PdfName.Std.Root);
            Assert.Equal(PdfName.Std.Catalog, root.Get<PdfName>(PdfName.Std.Type));
            var pages = root.Get<IPdfDict>(PdfName.Std.Pages);
            Assert.Equal(1, pages.GetInt(PdfName.Std.Count, 0));
            var page = Assert.IsType<PdfStreamObject>(pages.GetRefArray(PdfName.Std.Kids)[0].Ref);
            Assert.Same(pages, page.Get<IPdfDict>(PdfName.Std.Parent));
            Assert.Equal("BT /F1 12 Tf 72 720 Td (Hello World) Tj ET", Encoding.ASCII.GetString(page.GetData()));
        }
    }
}
