using GrapeCity.Documents.Text;
using GrapeCity.Documents.Layout;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Immutable placement and style record for one cell; only Data, ContentRect and TextLayout can
    /// change after construction, and the last two only from inside the assembly.
    /// </summary>
    public class TableCell
    {
        readonly LayoutRect rect;
        readonly TableRenderer table;
        readonly int rowIndex;
        readonly int colIndex;
        readonly int rowSpan;
        readonly int colSpan;
        readonly CellStyle style;


        /// <summary>
        /// Caller-owned payload; the cell only stores the reference and never reads, copies or
        /// clears it.
        /// </summary>
        object data;
        /// <summary>
        /// Defaults to an empty rectangle until the table assigns it, so reading it before layout
        /// gives no margins-based area.
        /// </summary>
        LayoutRect contentRect;
        /// <summary>
        /// Stays null unless the table assigns a layout, which is how a cell without text is
        /// represented.
        /// </summary>
        TextLayout textLayout;

        /// <summary>
        /// Internal so that only the table creates cells; no argument is checked, so spans and
        /// indices are stored exactly as passed.
        /// </summary>
        internal TableCell(LayoutRect rect, TableRenderer table, int rowIndex, int colIndex, int rowSpan, int colSpan, CellStyle style)
        {
            this.rect = rect;
            this.table = table;
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
            this.rowSpan = rowSpan;
            this.colSpan = colSpan;
            this.style = style;
        }

        /// <summary>
        /// Gets the rectangle that defines the cell bounding box.
        /// </summary>
        public LayoutRect Rect => rect;

        /// <summary>
        /// Gets the <see cref="TableRenderer"/> that contains the cell.
        /// </summary>
        public TableRenderer Table => table;

        /// <summary>
        /// Gets the index of the row that contains the cell.
        /// </summary>
        public int RowIndex => rowIndex;

        /// <summary>
        /// Gets the index of the column that contains the cell.
        /// </summary>
        public int ColumnIndex => colIndex;

        /// <summary>
        /// Gets the number of rows spanned by the cell.
        /// </summary>
        public int RowSpan => rowSpan;

        /// <summary>
        /// Gets the number of columns spanned by the cell.
        /// </summary>
        public int ColumnSpan => colSpan;

        /// <summary>
        /// Gets the <see cref="CellStyle"/> of this cell.
        /// </summary>
        public CellStyle Style => style;

        /// <summary>
        /// Provides access to user data associated with the cell.
        /// </summary>
        /// <remarks>As indicated by its type (object), the property can hold data of any type - 
        /// an array, a collection or an arbitrary object. 
        /// Data added to the cell is retained while content of the cell remains the same, and state of the
        /// <see cref="TableRenderer"/> is not changed.
        /// </remarks>
        public object Data
        {
            get => data;
            set => data = value;
        }

        /// <summary>
        /// The rectangle defining the content area (with margins subtracted).
        /// </summary>
        public LayoutRect ContentRect
        {
            // Unlike Rect, which fixes the cell's outer bounds at construction, this value is set
            // later and excludes margins.
            get => contentRect;
            internal set => contentRect = value;
        }

        /// <summary>
        /// <see cref="TextLayout"/> instance defining the layout of the text in the cell, if the cell contains text.
        /// </summary>
        /// <remarks>The property is null if the cell has no text.</remarks>
        public TextLayout TextLayout
        {
            get => textLayout;
            internal set => textLayout = value;
        }


        /// <summary>
        /// The width of the bounding box.
        /// </summary>
        public float Width => rect.Width;

        /// <summary>
        /// The height of the bounding box.
        /// </summary>
        public float Height => rect.Height;


    }
}
