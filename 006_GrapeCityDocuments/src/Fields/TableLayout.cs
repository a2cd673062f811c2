/*
 * Builds a layout tree for a Word table at construction: a TableLayout holds a RowLayout for each
 * row, each RowLayout holds a CellLayout for each cell, and each cell's content is built by
 * ColorConverter.BuildContent. Each level keeps a back-reference to its parent, and Context is
 * resolved by walking up to the TableLayout. A table nested in a cell takes that cell's context
 * and records it as owningCell.
 */
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
	internal class TableLayout : LayoutItem, ContentItem
	{
		/// <summary>
		/// This constructor is for a nested table; it chains with the cell's context, and
		/// owningCell stays null for top-level tables.
		/// </summary>
		internal TableLayout(Table t, CellLayout p) : this(t, p.Context)
		{
			this.owningCell = p;
		}
		/// <summary>
		/// context is set before the rows are built because cells reach it through their row during
		/// construction.
		/// </summary>
		internal TableLayout(Table t, LayoutContext po)
		{
			this.table = t;
			this.context = po;
			var list = new List<RowLayout>();
			foreach (var r in t.Rows)
			{
				list.Add(new RowLayout(r, this));
			}
			this.rows = list;
		}

		private readonly Table table;
		public Table Table => table;

		private readonly LayoutContext context;
		public LayoutContext Context => context;

		private readonly CellLayout owningCell;
		public CellLayout OwningCell => owningCell;

		private readonly List<RowLayout> rows;
		public List<RowLayout> Rows => rows;

		internal Color BorderColor
		{
			get => borderColor;
			set => borderColor = value;
		}
		private Color borderColor;

		internal Color ShadingColor
		{
			get => shadingColor;
			set => shadingColor = value;
		}
		private Color shadingColor;
	}

	internal class CellLayout
	{
		/// <summary>
		/// row is assigned before the content is built, since nested content asks the cell for
		/// Context, which walks through row.
		/// </summary>
		internal CellLayout(Cell c, RowLayout p)
		{
			this.cell = c;
			this.row = p;
			this.children = ColorConverter.BuildContent(c.Children, this);
		}

		private readonly Cell cell;
		public Cell Cell => cell;

		/// <summary>
		/// Context and Table are not stored; each call resolves them through the row.
		/// </summary>
		public LayoutContext Context => row.Context;

		public TableLayout Table => row.Table;

		private readonly RowLayout row;
		public RowLayout Row => row;

		private readonly List<ContentItem> children;
		public List<ContentItem> Children => children;
	}
	internal class RowLayout
	{
		internal RowLayout(Row r, TableLayout p)
		{
			// table is assigned before the cells are built so that they can resolve Context
			// through this row.
			this.row = r;
			this.table = p;
			var list = new List<CellLayout>();
			foreach (var c in r.Cells)
			{
				list.Add(new CellLayout(c, this));
			}
			this.cells = list;
		}

		private readonly Row row;
		public Row Row => row;

		public LayoutContext Context => table.Context;

		public TableLayout Table => table;

		private readonly List<CellLayout> cells;
		public List<CellLayout> Cells => cells;
	}
}
