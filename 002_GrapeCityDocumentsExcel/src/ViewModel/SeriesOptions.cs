/*
 * Holds the display settings for one chart series: its name, its group, its line aspect and a set
 * of on/off flags. Each property only reads or writes its own backing field. No property checks or
 * adjusts another, so combinations such as visible and hidden together are stored as set.
 */
namespace GrapeCity.Documents.Excel.ViewModel {
	internal class SeriesOptions
	{
		private string name;
		private global::GrapeCity.DataVisualization.Options.Group seriesGroup;
		/// <summary>
		/// Like every flag here, this starts false, so a new instance reports itself as not visible
		/// until a caller sets it.
		/// </summary>
		private bool isVisible;
		private bool isSmooth;
		private global::GrapeCity.DataVisualization.Options.LineAspect aspect;
		private bool isMarkerShown;
		private bool isLabelShown;
		private bool isFilled;
		private bool isStacked;
		private bool isHighlighted;
		private bool isSelected;
		private bool isLocked;
		private bool isHidden;
		private bool isReversed;
		private bool isAutoScaled;
		/// <summary>
		/// Starts at -1, unlike the other fields, which start at false or null. A caller can test
		/// for -1 to tell whether an index has been assigned yet.
		/// </summary>
		public int SeriesIndex = -1;
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public global::GrapeCity.DataVisualization.Options.Group SeriesGroup
		{
			get
			{
				return this.seriesGroup;
			}
			set
			{
				this.seriesGroup = value;
			}
		}
		/// <summary>
		/// This does not depend on IsHidden. The two flags are separate fields, and neither setter
		/// changes the other.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return this.isVisible;
			}
			set
			{
				this.isVisible = value;
			}
		}
		public bool IsSmooth
		{
			get
			{
				return this.isSmooth;
			}
			set
			{
				this.isSmooth = value;
			}
		}
		public global::GrapeCity.DataVisualization.Options.LineAspect Aspect
		{
			get
			{
				return this.aspect;
			}
			set
			{
				this.aspect = value;
			}
		}
		public bool IsMarkerShown
		{
			get
			{
				return this.isMarkerShown;
			}
			set
			{
				this.isMarkerShown = value;
			}
		}
		public bool IsLabelShown
		{
			get
			{
				return this.isLabelShown;
			}
			set
			{
				this.isLabelShown = value;
			}
		}
		public bool IsFilled
		{
			get
			{
				return this.isFilled;
			}
			set
			{
				this.isFilled = value;
			}
		}
		public bool IsStacked
		{
			get
			{
				return this.isStacked;
			}
			set
			{
				this.isStacked = value;
			}
		}
		public bool IsHighlighted
		{
			get
			{
				return this.isHighlighted;
			}
			set
			{
				this.isHighlighted = value;
			}
		}
		public bool IsSelected
		{
			get
			{
				return this.isSelected;
			}
			set
			{
				this.isSelected = value;
			}
		}
		public bool IsLocked
		{
			get
			{
				return this.isLocked;
			}
			set
			{
				this.isLocked = value;
			}
		}
		public bool IsHidden
		{
			get
			{
				return this.isHidden;
			}
			set
			{
				this.isHidden = value;
			}
		}
		public bool IsReversed
		{
			get
			{
				return this.isReversed;
			}
			set
			{
				this.isReversed = value;
			}
		}
		/// <summary>
		/// This is stored like the other flags. Nothing here reads it.
		/// </summary>
		public bool IsAutoScaled
		{
			get
			{
				return this.isAutoScaled;
			}
			set
			{
				this.isAutoScaled = value;
			}
		}
	}
}
