using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Rendering;

namespace GrapeCity.Documents.Word.Layout
{
	/// <summary>
	/// Represents a table cell and its layout after layout has been performed.
	/// </summary>
	public class TableCell : LayoutElement
	{
		readonly Cell _cell;
		TableFragment _table;
		CellContent _content;
		ShapeAdjustments _adjustments;
		List<LayoutItemBase> _items;
		RectBox _leftEdge;
		RectBox _rightEdge;
		Shading2 _background;

		BorderEdge _left;
		BorderEdge _top;
		BorderEdge _right;
		BorderEdge _bottom;
		BorderEdge _diagonalDown;
		BorderEdge _diagonalUp;

		CellVerticalAlign _verticalAlign;
		TableCell _spanningCell;

		float _preferredWidth;
		int _rowIndex;
		int _columnIndex;
		int _rowSpan;
		int _columnSpan;

		bool _preferredWidthSet;
		bool _hidden;
		bool _verticallyMerged;
		bool _horizontallyMerged;

		internal TableCell(Cell cell)
		{
			_cell = cell;
		}

		/// <summary>
		/// Creates a copy of the cell for a table fragment. Items, edges, shading and borders are
		/// shared with the source by reference. The content starts empty and the row index is
		/// replaced.
		/// </summary>
		internal TableCell(TableCell source, TableFragment table, int rowIndex)
		{
			_cell = source._cell;

			_table = table;

			_content = new CellContent();

			_items = source._items;
			_leftEdge = source._leftEdge;
			_rightEdge = source._rightEdge;
			_background = source._background;

			_left = source._left;
			_top = source._top;
			_right = source._right;
			_bottom = source._bottom;
			_diagonalDown = source._diagonalDown;
			_diagonalUp = source._diagonalUp;

			_verticalAlign = source._verticalAlign;
			_preferredWidth = source._preferredWidth;
			_rowIndex = rowIndex;
			_columnIndex = source._columnIndex;
			_rowSpan = source._rowSpan;
			_columnSpan = source._columnSpan;

			_preferredWidthSet = source._preferredWidthSet;
			_hidden = source._hidden;
			_verticallyMerged = source._verticallyMerged;
			_horizontallyMerged = source._horizontallyMerged;
		}

		/// <summary>
		/// The Word.Layout.Cell.
		/// </summary>
		public Cell WordCell
		{
			get { return _cell; }
		}

		/// <summary>
		/// The unbroken table on which this cell is placed. 
		/// In general, you can expect the same TableFragment to be returned by the Table properties of multiple TableCell objects.
		/// </summary>
		public TableFragment Table
		{
			get { return _table; }
			internal set { _table = value; }
		}

		/// <summary>
		/// A fragment containing all Paragraphs and Tables inside the cell's range. 
		/// Note that although the fragment's Container is the cell itself, the Rect property is always empty.
		/// </summary>
		public CellContent Content
		{
			get { return _content; }
			internal set { _content = value; }
		}

		/// <summary>
		/// Zero-based row index of the cell in the table.
		/// </summary>
		public int RowIndex
		{
			get { return _rowIndex; }
			internal set { _rowIndex = value; }
		}

		/// <summary>
		/// Zero-based column index of the cell in the table.
		/// </summary>
		public int ColumnIndex
		{
			get { return _columnIndex; }
			internal set { _columnIndex = value; }
		}

		/// <summary>
		/// The count of row in the table this cell spans over.
		/// </summary>
		public int RowSpan
		{
			get { return _rowSpan; }
			internal set { _rowSpan = value; }
		}

		/// <summary>
		/// The count of column in the table this cell spans over.
		/// </summary>
		public int ColumnSpan
		{
			get { return _columnSpan; }
			internal set { _columnSpan = value; }
		}

		/// <summary>
		/// Returns and stores the _spanningCell reference. This member hides the base member of the
		/// same name.
		/// </summary>
		internal new TableCell IsVisible
		{
			get { return _spanningCell; }
			set { _spanningCell = value; }
		}

		internal new ShapeAdjustments HasMinimumSize { get => _adjustments; set => _adjustments = value; }
		internal List<LayoutItemBase> CellItems { get => _items; set => _items = value; }
		internal bool IsVerticallyMerged { get => _verticallyMerged; set => _verticallyMerged = value; }
		internal bool IsHorizontallyMerged { get => _horizontallyMerged; set => _horizontallyMerged = value; }
		internal RectBox LeftEdge { get => _leftEdge; set => _leftEdge = value; }
		internal RectBox RightEdge { get => _rightEdge; set => _rightEdge = value; }
		internal bool IsHidden { get => _hidden; set => _hidden = value; }
		/// <summary>
		/// Setting the width also marks it as set. Clearing HasPreferredWidth leaves the stored
		/// value unchanged.
		/// </summary>
		internal float PreferredWidth { get => _preferredWidth; set { _preferredWidth = value; _preferredWidthSet = true; } }
		internal bool HasPreferredWidth { get => _preferredWidthSet; set => _preferredWidthSet = value; }
		internal CellVerticalAlign Padding { get => _verticalAlign; set => _verticalAlign = value; }
		internal Shading2 Background { get => _background; set => _background = value; }
		internal BorderEdge LeftBorder { get => _left; set => _left = value; }
		internal BorderEdge TopBorder { get => _top; set => _top = value; }
		internal BorderEdge RightBorder { get => _right; set => _right = value; }
		internal BorderEdge BottomBorder { get => _bottom; set => _bottom = value; }
		internal BorderEdge DiagonalDown { get => _diagonalDown; set => _diagonalDown = value; }
		internal BorderEdge DiagonalUp { get => _diagonalUp; set => _diagonalUp = value; }

		internal override void Release()
		{
			_content?.Release();

			base.Release();
		}

		internal override void Paint(GcGraphics gr)
		{
			var fr = Rect;
			var b = fr.ToRectangleF(null);

			var fill = _background;
			// Falls back to the table's shading when the cell's pattern is Background, or when it
			// has no pattern and an empty fore colour.
			if (fill.Pattern == PatternTexture.Background || (fill.Pattern == default && fill.ForeColor.IsEmpty))
			{
				fill = _table.Shading;
			}

			fill.FillPattern(gr, b);

			// Edge borders are drawn only when the table has borders. Diagonals are drawn
			// regardless, unless their style is the default value.
			if (_table.HasBorders)
			{
				BorderEdge.DrawEdges(gr, b, _left, _top, _right, _bottom, false);
			}

			if (_diagonalDown != null && _diagonalDown.Style != default)
				_diagonalDown.DrawDashedLine(gr, fr.P0X, fr.P0Y, fr.P1X, fr.P2Y);

			if (_diagonalUp != null && _diagonalUp.Style != default)
				_diagonalUp.DrawDashedLine(gr, fr.P2X, fr.P2Y, fr.P1X, fr.P1Y);

			// Content is painted after the shading and borders so that it appears on top of them.
			_content?.Paint(gr);
		}

		internal override void Draw(GcGraphics gr)
		{
			_content?.Draw(gr);
		}
	}
}
