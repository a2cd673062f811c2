/*
 * Reads content stream operators through ContentSource. Each ReadOperator call fills the list with
 * the operands gathered since the last operator, gives the operator's name, and returns false at
 * the end of the data. After BI the caller reads the image with ReadInlineImage before asking for
 * the next operator. Syntax errors throw InvalidDataException unless the source is made to
 * suppress them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Parser
{
    public class ContentSourceTests
    {
        static ContentSource Source(string content, bool suppressErrors = false) =>
            new ContentSource(null, new MemoryStream(Encoding.Latin1.GetBytes(content)), suppressErrors);

        [Fact]
        public void ReadsOperatorsWithTheirOperands()
        {
            // #20 in the name stands for a space, the Tj after % is part of the comment rather
            // than an operator, and the hex string has an odd number of digits.
            var src = Source("q 1 0 0 1 72 -7.5 cm BT /F1#201 12 Tf % comment Tj\n[(A) -250 <4142 3>] TJ (x\\(y\\)\\101\\\n z) Tj true null ET Q");
            var ops = new List<IPdfObject>();
            var names = new List<string>();
            var all = new List<IPdfObject[]>();
            while (src.ReadOperator(ops, out var op))
            {
                names.Add(op);
                // The list holds only the current operator's operands, since cm's six operands sit
                // at indexes 0 to 5, so it is copied to keep them.
                all.Add(ops.ToArray());
            }
            Assert.Equal(new[] { "q", "cm", "BT", "Tf", "TJ", "Tj", "ET", "Q" }, names);
            Assert.Equal(-7.5, ((IPdfNumber)all[1][5]).Number);
            Assert.Equal("F1 1", ((PdfName)all[3][0]).Value);
            var array = (IPdfArray)all[4][0];
            Assert.Equal(3, array.Count());
            Assert.Equal("A", ((PdfString)array.Array[0]).AsString());
            // A final odd hex digit is taken as followed by 0 and the space inside is skipped, so
            // <4142 3> gives 0x41, 0x42, 0x30.
            Assert.Equal(new byte[] { 0x41, 0x42, 0x30 }, ((PdfString)array.Array[2]).Bytes);
            // Escapes, octal codes and a line continued by a backslash.
            Assert.Equal("x(y)A z", Encoding.Latin1.GetString(((PdfString)all[5][0]).Bytes));
            // Operands left before ET are kept with it.
            Assert.Equal(2, all[6].Length);
        }

        [Fact]
        public void ReadsInlineImagesAndDictionaries()
        {
            var src = Source("BI /W 2 /H 1 /CS /G /BPC 8 ID \u0001EI\u0002 EI /P <</MCID 3>> BDC EMC");
            var ops = new List<IPdfObject>();
            Assert.True(src.ReadOperator(ops, out var op));
            Assert.Equal("BI", op);
            // ReadInlineImage reads the key-value pairs up to ID and the data up to the closing
            // EI, and the next ReadOperator carries on after it.
            Assert.True(src.ReadInlineImage(out var dict, out var data));
            Assert.Equal(2, dict.GetInt(PdfName.Std.W, 0));
            // "EI" inside the data does not end it unless white space stands before it.
            Assert.Equal(new byte[] { 1, (byte)'E', (byte)'I', 2 }, data);
            Assert.True(src.ReadOperator(ops, out op));
            Assert.Equal("BDC", op);
            // BDC's operands are the tag /P at index 0 and the property dictionary at index 1.
            Assert.Equal(3, ((IPdfDict)ops[1]).GetInt(PdfName.GetOrCreate("MCID"), 0));
            Assert.True(src.ReadOperator(ops, out op));
            Assert.Equal("EMC", op);
            Assert.False(src.ReadOperator(ops, out op));
        }

        [Fact]
        public void SyntaxErrorsThrowUnlessSuppressed()
        {
            var ops = new List<IPdfObject>();
            // An array still open when an operator arrives is a syntax error.
            Assert.Throws<InvalidDataException>(() => Source("[1 2 Tj").ReadOperator(ops, out _));
            // With errors suppressed, the stray ) gives no operand, so w comes first with 5 as its
            // only operand.
            var src = Source(") 5 w [1 2 S", true);
            Assert.True(src.ReadOperator(ops, out var op));
            Assert.Equal("w", op);
            Assert.Equal(5, ((IPdfNumber)ops[0]).Number);
        }
    }
}
