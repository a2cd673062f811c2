using System.Collections.Generic;
using System.Text;
using GrapeCity.Documents.Excel.Expressions;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The grid a template sheet's regions are laid out on before they are split into pages (View).
    /// While CheckOverlap is set (as it is by default), a cell that already holds a region keeps it
    /// and its style: a later region placed on it does not take its place; the overwrite regions are
    /// placed with the check turned off, so that they replace what they cover.
    /// </summary>
    internal class PageLayoutBuilder
    {
        public static bool CheckOverlap { get; set; } = true;

        public PageLayoutView View { get; } = new PageLayoutView();
    }

    /// <summary>
    /// The cells of a template layout: the region each cell starts (GetCell, null for none), the
    /// style ordinal it takes (GetStyle, 0 for none) and the merged spans laid over the cells
    /// (GetSpan: the span a cell lies in, null for none).
    /// </summary>
    internal class PageLayoutView
    {
        private readonly Dictionary<long, object> cells = new Dictionary<long, object>();
        private readonly Dictionary<long, int> styles = new Dictionary<long, int>();
        private readonly List<CellRange5> spans = new List<CellRange5>();

        private static long Key(int row, int column)
        {
            return ((long)row << 32) | (uint)column;
        }

        public void SetCell(int row, int column, object value)
        {
            long key = Key(row, column);
            if (PageLayoutBuilder.CheckOverlap && this.cells.ContainsKey(key))
            {
                return;
            }
            this.cells[key] = value;
        }

        public object GetCell(int row, int column)
        {
            object value;
            return this.cells.TryGetValue(Key(row, column), out value) ? value : null;
        }

        public void SetStyle(int row, int column, int style)
        {
            long key = Key(row, column);
            if (PageLayoutBuilder.CheckOverlap && this.styles.ContainsKey(key))
            {
                return;
            }
            this.styles[key] = style;
        }

        public int GetStyle(int row, int column)
        {
            int style;
            return this.styles.TryGetValue(Key(row, column), out style) ? style : 0;
        }

        /// <summary>Lays a merged span over rowCount rows and columnCount columns from the cell.</summary>
        public void AddSpan(int row, int column, int rowCount, int columnCount)
        {
            this.spans.Add(new CellRange5(row, column, rowCount, columnCount));
        }

        /// <summary>Takes away the spans that meet the block of cells.</summary>
        public void ClearSpan(int row, int column, int rowCount, int columnCount)
        {
            this.spans.RemoveAll(span => span.Row < row + rowCount && row < span.EndRow
                && span.Column < column + columnCount && column < span.EndColumn);
        }

        /// <summary>The span the cell lies in (the last one laid, when spans were laid over each other).</summary>
        public CellRange5? GetSpan(int row, int column)
        {
            for (int index = this.spans.Count - 1; index >= 0; index--)
            {
                CellRange5 span = this.spans[index];
                if (row >= span.Row && row < span.EndRow && column >= span.Column && column < span.EndColumn)
                {
                    return span;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A data field of a template formula in brackets, as the parser reads it: its table (null for the
    /// current one), the Items it takes (#All, #Data, #Headers, #Totals, #This Row) and the field or
    /// the first and last fields of a run (Column, LastColumn); Position is where it starts in the formula. It is
    /// written back as it was given: the table, then one bracketed part, or the parts in brackets
    /// within brackets ([[#Headers],[A]:[B]]).
    /// </summary>
    internal class TableReference : Expression2
    {
        public TableReference(int position, string tableName, TableItemKind items, string column)
        {
            this.Position = position;
            this.TableName = tableName;
            this.Items = items;
            this.Column = column;
        }

        public int Position { get; }

        public string TableName { get; }

        public TableItemKind Items;

        public string Column;

        public string LastColumn;

        public override void WriteFormula(FormulaWriter writer, FormulaContext2 context)
        {
            writer.Append(this.ToText());
        }

        /// <summary>The reference as formula text.</summary>
        internal string ToText()
        {
            List<string> parts = new List<string>();
            if ((this.Items & TableItemKind.All) == TableItemKind.All)
            {
                parts.Add("[#All]");
            }
            else
            {
                if ((this.Items & TableItemKind.Headers) != 0)
                {
                    parts.Add("[#Headers]");
                }
                if ((this.Items & TableItemKind.Data) != 0)
                {
                    parts.Add("[#Data]");
                }
                if ((this.Items & TableItemKind.Totals) != 0)
                {
                    parts.Add("[#Totals]");
                }
            }
            if ((this.Items & TableItemKind.ThisRow) != 0)
            {
                parts.Add("[#This Row]");
            }
            if (this.Column != null)
            {
                parts.Add(this.LastColumn != null ? "[" + this.Column + "]:[" + this.LastColumn + "]" : "[" + this.Column + "]");
            }
            StringBuilder text = new StringBuilder(this.TableName ?? string.Empty);
            if (parts.Count == 1 && this.LastColumn == null)
            {
                text.Append(parts[0]);
            }
            else
            {
                text.Append('[').Append(string.Join(",", parts)).Append(']');
            }
            return text.ToString();
        }
    }
}
