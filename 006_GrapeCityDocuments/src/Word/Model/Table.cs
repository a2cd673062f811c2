using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A table.
    /// </summary>
    public partial class Table : ContentObject
    {
        internal static readonly ContentFactory<Table> Factory =
            new ContentFactory<Table>(e => e is W.Table, (d, e) => new Table(d, e));

        internal Table(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Table;

        /// <summary>
        /// Gets the rows of this table (not those of nested tables).
        /// </summary>
        public IReadOnlyList<Row> Rows => Element.Elements<W.TableRow>().Select(r => new Row(Document, r)).ToList();

        /// <summary>
        /// Gets the cell at the row and column index, or null.
        /// </summary>
        public Cell this[int row, int column] => Rows.ElementAtOrDefault(row)?.Cells.ElementAtOrDefault(column);

        /// <summary>
        /// Gets the widths of the table's grid columns in points.
        /// </summary>
        public IReadOnlyList<float> GridColumnWidths =>
            Element.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>()
                .Select(g => float.TryParse(g.Width?.Value, out var w) ? w / 20f : 0f).ToList()
            ?? new List<float>();

        /// <summary>
        /// Gets or sets the table style; null is none.
        /// </summary>
        public Style Style
        {
            get => Document.Styles.FindById(Element.GetFirstChild<W.TableProperties>()?.TableStyle?.Val?.Value, StyleType.Table);
            set
            {
                var tblPr = Element.GetFirstChild<W.TableProperties>();
                if (tblPr == null)
                    tblPr = Element.PrependChild(new W.TableProperties());
                tblPr.TableStyle = value == null ? null : new W.TableStyle { Val = value.Id };
                Document.Touch();
            }
        }

        /// <summary>
        /// A new table of empty cells, the width split evenly over the columns.
        /// </summary>
        internal static W.Table NewElement(int rows, int columns)
        {
            if (rows < 1)
                throw new ArgumentOutOfRangeException(nameof(rows));
            if (columns < 1)
                throw new ArgumentOutOfRangeException(nameof(columns));
            int width = 9360 / columns;
            var table = new W.Table(
                new W.TableProperties(new W.TableWidth { Width = "0", Type = W.TableWidthUnitValues.Auto }),
                new W.TableGrid(Enumerable.Range(0, columns).Select(_ => new W.GridColumn { Width = width.ToString() })));
            for (int r = 0; r < rows; r++)
            {
                var row = new W.TableRow();
                for (int c = 0; c < columns; c++)
                    row.AppendChild(new W.TableCell(
                        new W.TableCellProperties(new W.TableCellWidth { Width = width.ToString(), Type = W.TableWidthUnitValues.Dxa }),
                        new W.Paragraph()));
                table.AppendChild(row);
            }
            return table;
        }
    }

    /// <summary>
    /// A table row.
    /// </summary>
    public partial class Row : ContentObject
    {
        internal static readonly ContentFactory<Row> Factory =
            new ContentFactory<Row>(e => e is W.TableRow, (d, e) => new Row(d, e));

        internal Row(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.TableRow;

        /// <summary>
        /// Gets the cells of this row.
        /// </summary>
        public IReadOnlyList<Cell> Cells => Element.Elements<W.TableCell>().Select(c => new Cell(Document, c)).ToList();

        /// <summary>
        /// Gets the table holding the row.
        /// </summary>
        public Table Table => Element.Parent is W.Table t ? new Table(Document, t) : null;
    }

    /// <summary>
    /// A table cell.
    /// </summary>
    public partial class Cell : ContentObject
    {
        internal static readonly ContentFactory<Cell> Factory =
            new ContentFactory<Cell>(e => e is W.TableCell, (d, e) => new Cell(d, e));

        internal Cell(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Cell;

        /// <summary>
        /// Gets the row holding the cell.
        /// </summary>
        public Row Row => Element.Parent is W.TableRow r ? new Row(Document, r) : null;

        /// <summary>
        /// Adds a paragraph holding the text at the end of the cell.
        /// </summary>
        public Paragraph AddParagraph(string text = null) => GetRange().Paragraphs.Add(text);
    }

    /// <summary>
    /// The tables of a range.
    /// </summary>
    public class TableCollection : ContentObjectCollection<Table>
    {
        internal TableCollection(Range range)
            : base(range, Table.Factory)
        {
        }

        /// <summary>
        /// Adds a table of empty cells at the end of the range.
        /// </summary>
        public Table Add(int rows, int columns) => Insert(rows, columns, InsertLocation.End);

        /// <summary>
        /// Inserts a table of empty cells at the start or the end of the range.
        /// </summary>
        public Table Insert(int rows, int columns, InsertLocation location)
        {
            var element = Table.NewElement(rows, columns);
            Range.InsertBlock(element, location);
            return new Table(Range.Document, element);
        }
    }

    /// <summary>
    /// The table rows of a range.
    /// </summary>
    public class RowCollection : ContentObjectCollection<Row>
    {
        internal RowCollection(Range range)
            : base(range, Row.Factory)
        {
        }
    }

    /// <summary>
    /// The table cells of a range.
    /// </summary>
    public class CellCollection : ContentObjectCollection<Cell>
    {
        internal CellCollection(Range range)
            : base(range, Cell.Factory)
        {
        }
    }
}
