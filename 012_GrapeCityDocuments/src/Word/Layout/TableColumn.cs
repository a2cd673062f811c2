/*
 * Holds the width settings of one table column, pairing each value with a flag that records
 * whether it was set. Setting a value through its property also raises its flag, while the
 * Is...Set properties can clear a flag and leave the value in place. The copy constructor copies
 * all nine fields, so a copy keeps both the values and the flags.
 */
namespace GrapeCity.Documents.Word.Layout
{
	/// <summary>
	/// Represents a table column and its layout after layout has been performed.
	/// </summary>
	public class TableColumn : LayoutElement
	{
		float _actualWidth;
		float _requestedWidth;
		float _preferredWidth;
		float _spacing;
		float _maxWidth;
		bool _requestedWidthSet;
		bool _preferredWidthSet;
		bool _spacingSet;
		bool _maxWidthSet;

		internal TableColumn()
		{
		}

		internal TableColumn(TableColumn source)
		{
			_actualWidth = source._actualWidth;
			_requestedWidth = source._requestedWidth;
			_preferredWidth = source._preferredWidth;
			_spacing = source._spacing;
			_maxWidth = source._maxWidth;
			_requestedWidthSet = source._requestedWidthSet;
			_preferredWidthSet = source._preferredWidthSet;
			_spacingSet = source._spacingSet;
			_maxWidthSet = source._maxWidthSet;
		}

		/// <summary>
		/// Represents the actual width of the column in points as laied out by Word.
		/// </summary>
		public float ActualWidth
		{
			get { return _actualWidth; }
			internal set { _actualWidth = value; }
		}

		/// <summary>
		/// True when either a requested or a preferred width has been set; maximum width and
		/// spacing do not count.
		/// </summary>
		internal new bool IsVisible
		{
			get { return _requestedWidthSet || _preferredWidthSet; }
		}

		/// <summary>
		/// Reads and writes the requested width; any write, including zero, marks it as set.
		/// </summary>
		internal new float HasMinimumSize
		{
			get { return _requestedWidth; }
			set { _requestedWidth = value; _requestedWidthSet = true; }
		}

		/// <summary>
		/// Clearing this flag leaves the stored requested width unchanged, but IsVisible then
		/// ignores it unless a preferred width is set.
		/// </summary>
		internal bool IsRequestedWidthSet
		{
			get { return _requestedWidthSet; }
			set { _requestedWidthSet = value; }
		}

		internal float PreferredWidth
		{
			get { return _preferredWidth; }
			set { _preferredWidth = value; _preferredWidthSet = true; }
		}

		internal bool IsPreferredWidthSet
		{
			get { return _preferredWidthSet; }
			set { _preferredWidthSet = value; }
		}

		internal float MaxWidth
		{
			get { return _maxWidth; }
			set { _maxWidth = value; _maxWidthSet = true; }
		}

		internal bool IsMaxWidthSet
		{
			get { return _maxWidthSet; }
			set { _maxWidthSet = value; }
		}

		internal float Spacing
		{
			get { return _spacing; }
			set { _spacing = value; _spacingSet = true; }
		}

		internal bool IsSpacingSet
		{
			get { return _spacingSet; }
			set { _spacingSet = value; }
		}
	}
}
