using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A value a template expression gives (a field of a data row, a constant, a function's result):
    /// the Value itself (also read as Content) and the settings that say which rows of
    /// the data it came from (a row of a table, the rows of a group), so that the fields below it
    /// are looked up in the same rows.
    /// </summary>
    internal class CellValue2
    {
        public CellValue2(object value)
        {
            this.Value = value;
        }

        public object Value;

        public object Content
        {
            get { return this.Value; }
        }

        public EvalSettings Settings { get; set; }

        public override string ToString()
        {
            return this.Value == null ? string.Empty : this.Value.ToString();
        }
    }

    /// <summary>A template value made from a plain object (a constant, a computed result, a table's cell).</summary>
    internal class CellValue3 : CellValue2
    {
        public CellValue3(object value)
            : base(value)
        {
        }
    }

    /// <summary>
    /// The settings of a node that narrows no rows of its own: only the settings of the nodes beside
    /// it (Left, Right) narrow the lookup.
    /// </summary>
    internal class DefaultEvalSettings : EvalSettings
    {
        public override bool MergeFrom(EvalSettings other)
        {
            return other is DefaultEvalSettings && other.Left == null && other.Right == null;
        }
    }

    /// <summary>
    /// The settings of a group node: the row parent's settings as Right and the column parent's as
    /// Left (a cross table's cell lies in both).
    /// </summary>
    internal class CompositeSettings : DefaultEvalSettings
    {
    }

    /// <summary>
    /// The rows of one table a value belongs to: a lookup of a field of that table reads these rows
    /// only. Values of the same table merge by taking in each other's rows.
    /// </summary>
    internal class RowSetExpression : EvalSettings
    {
        public RowSetExpression(TableDataSourceNode node, int row)
        {
            this.Node = node;
            this.Rows = new List<int> { row };
        }

        public RowSetExpression(TableDataSourceNode node, IEnumerable<int> rows)
        {
            this.Node = node;
            this.Rows = new List<int>(rows);
        }

        public TableDataSourceNode Node { get; }

        public List<int> Rows { get; }

        public override bool MergeFrom(EvalSettings other)
        {
            RowSetExpression rows = other as RowSetExpression;
            if (rows == null || !object.ReferenceEquals(rows.Node, this.Node))
            {
                return false;
            }
            foreach (int row in rows.Rows)
            {
                if (!this.Rows.Contains(row))
                {
                    this.Rows.Add(row);
                }
            }
            return true;
        }

        /// <summary>The rows of that table the settings (or the settings they chain to) narrow to; null when none do.</summary>
        public static List<int> FindRows(EvalSettings settings, TableDataSourceNode node)
        {
            if (settings == null)
            {
                return null;
            }
            RowSetExpression rows = settings as RowSetExpression;
            if (rows != null && object.ReferenceEquals(rows.Node, node))
            {
                return rows.Rows;
            }
            return FindRows(settings.Left, node) ?? FindRows(settings.Right, node);
        }
    }
}
