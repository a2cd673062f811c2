using GrapeCity.Documents.Excel.Expressions;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Calculation
{
    public class FormulaSyntaxTests
    {
        // A sheet name is quoted when it is no plain identifier or when it reads as an A1 or R1C1
        // reference; the sheet's limits (XFD columns, 1048576 rows) decide what still reads as one.
        [Theory]
        [InlineData("Sheet1", false)]
        [InlineData("Data_2024", false)]
        [InlineData("XFE1", false)]
        [InlineData("A1048577", false)]
        [InlineData("A1", true)]
        [InlineData("xfd1048576", true)]
        [InlineData("R1C1", true)]
        [InlineData("RC", true)]
        [InlineData("R[2]C[-1]", true)]
        [InlineData("Q1 2024", true)]
        [InlineData("2019", true)]
        [InlineData("Bob's", true)]
        public void QuotesSheetNamesThatAreNoPlainNames(string name, bool quoted)
        {
            Assert.Equal(quoted, Reference.IsRequiredQuote(name));
        }

        // The workbook part written before a sheet name: by name, by file path and by web address.
        [Fact]
        public void WritesWorkbookPrefixes()
        {
            Assert.Equal("[Book1.xlsx]", WorkbookReference.FromName("Book1.xlsx").ToString());
            var web = WorkbookReference.FromUri("https://example.com/dir/Book%201.xlsx");
            Assert.Equal(("Book 1.xlsx", "https://example.com/dir"), (web.Name, web.BaseUri));
            Assert.Equal("https://example.com/dir/[Book 1.xlsx]", web.ToString());
            Assert.Equal(WorkbookReference.FromName("BOOK1.XLSX"), WorkbookReference.FromName("book1.xlsx"));
        }
    }
}

namespace GrapeCity.Documents.Tests.Excel.Calculation
{
    using System.Linq;
    using System.Text;
    using GrapeCity.Documents.Excel.Expressions;
    using Xunit;

    public class FormulaTokenizerTests
    {
        private static FormulaToken[] Tokens(string text, ParseContext context = null)
        {
            var tokens = new Tokenizer().Tokenize(text.ToCharArray(), context ?? new ParseContext());
            return tokens?.ToArray();
        }

        // The kinds and subtypes the parser reads: function names, sheet prefixes, reference flags
        // with zero-based rows and columns, operators by OperatorKind, prefix minus and postfix percent.
        [Fact]
        public void SplitsA1Formulas()
        {
            var t = Tokens("SUM(Sheet1!A1:$B$2,'My Sheet'!C3)*-5%");
            Assert.Equal(new[] { TokenKind.Name, TokenKind.LeftParenthesis, TokenKind.Name, TokenKind.Reference, TokenKind.Range, TokenKind.Reference,
                TokenKind.Comma, TokenKind.Name, TokenKind.Reference, TokenKind.RightParenthesis, TokenKind.Mul, TokenKind.Sub, TokenKind.Number, TokenKind.Per },
                t.Select(x => x.Kind));
            Assert.Equal((1, 2, 2), (t[0].Subtype, t[2].Subtype, t[7].Subtype));
            var relative = ReferenceFlags.Row | ReferenceFlags.Column | ReferenceFlags.RowIsRelative | ReferenceFlags.ColumnIsRelative;
            Assert.Equal(((int)relative, 0, 0), (t[3].Subtype, t[3].Row, t[3].Column));
            Assert.Equal(((int)(ReferenceFlags.Row | ReferenceFlags.Column), 1, 1), (t[5].Subtype, t[5].Row, t[5].Column));
            Assert.Equal(((int)OperatorKind.Subtraction, (int)OperatorKind.Percentage), (t[11].Subtype, t[13].Subtype));
            Assert.Null(Tokens("\"open"));
        }

        // R1C1: bracketed parts are offsets, plain numbers one-based absolute; R alone is a whole row.
        [Fact]
        public void SplitsR1C1References()
        {
            var t = Tokens("R[1]C[-2]+R3C4+R2", new ParseContext { IsR1C1 = true });
            Assert.Equal((1, -2), (t[0].Row, t[0].Column));
            Assert.Equal((int)(ReferenceFlags.Row | ReferenceFlags.Column | ReferenceFlags.RowIsRelative | ReferenceFlags.ColumnIsRelative), t[0].Subtype);
            Assert.Equal((2, 3, (int)(ReferenceFlags.Row | ReferenceFlags.Column)), (t[2].Row, t[2].Column, t[2].Subtype));
            Assert.Equal((int)(ReferenceFlags.Range | ReferenceFlags.Row), t[4].Subtype);
        }

        // A relative reference keeps its offset from the formula's cell and is written against the
        // cell it is read at.
        [Fact]
        public void WritesRelativeReferencesAgainstTheBaseCell()
        {
            var token = Tokens("C3:$D$4", new ParseContext { BaseRow = 1, BaseColumn = 1 })[0];
            var reference = new Reference { Flags = (ReferenceFlags)token.Subtype, Row = token.Row, Column = token.Column };
            var text = new StringBuilder();
            reference.ToString(text, new UnParseContext { BaseRow = 3, BaseColumn = 1 });
            Assert.Equal("C5", text.ToString());
            Assert.Equal("R[1]C[1]", reference.ToString(null, new UnParseContext()));
        }

        // The copier makes a tree the shifter does not reach; the comparer tells the two apart.
        [Fact]
        public void ShiftsOnlyRelativePartsOfTheVisitedTree()
        {
            var relative = new Reference { Flags = ReferenceFlags.Row | ReferenceFlags.Column | ReferenceFlags.RowIsRelative | ReferenceFlags.ColumnIsRelative };
            var absolute = new Reference { Flags = ReferenceFlags.Row | ReferenceFlags.Column, Row = 1, Column = 1 };
            var tree = new OperatorNode(OperatorKind.Addition);
            tree.Children.Add(new ReferenceNode(relative));
            tree.Children.Add(new ReferenceNode(absolute));
            var copier = new SyntaxNodeCopier();
            tree.AcceptCore(copier);
            var comparer = SyntaxNodeComparer.GetInstance(copier.CopiedNode);
            tree.AcceptCore(comparer);
            Assert.True(comparer.IsEqual);

            tree.AcceptCore(new ReferenceShifter { RowOffset = 2, ColumnOffset = 1 });
            Assert.Equal((2, 1), (relative.Row, relative.Column));
            Assert.Equal((1, 1), (absolute.Row, absolute.Column));
            comparer = SyntaxNodeComparer.GetInstance(copier.CopiedNode);
            tree.AcceptCore(comparer);
            Assert.False(comparer.IsEqual);
        }
    }
}

namespace GrapeCity.Documents.Tests.Excel.Calculation
{
    using GrapeCity.Documents.Excel;
    using GrapeCity.Documents.Excel.Template;
    using Xunit;

    public class TemplateSyntaxTests
    {
        // A context of two names, "first*second", ends its second name at the end of the option's
        // value, as the first name does.
        [Fact]
        public void ReadsAContextOfTwoNames()
        {
            var tokens = new TemplateParser(new ParserOptions()).ParseArguments("ds.Name(C=ds.Team*ds.Kind)", new ParseState(), out int bracket);
            var context = Assert.IsType<ObjectPairToken>(Assert.Single(tokens));
            Assert.Equal(("DS.TEAM", "DS.KIND", 7), (context.First, context.Second, bracket));
        }

        // A sheet-qualified reference is read from the address after "!", with its sheet name.
        [Fact]
        public void ReadsTheAddressAfterTheSheetName()
        {
            var reference = Assert.IsType<CellReferenceOperand>(new TemplateParser(new ParserOptions()).Parse("Sheet2!B3", new ParseState()));
            Assert.Equal(("Sheet2", 2, 1), (reference.Reference.ohf, reference.Reference.m, reference.Reference.n));
        }
    }
}
