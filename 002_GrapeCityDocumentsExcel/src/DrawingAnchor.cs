/*
 * Plain holder of a cell range together with its pivot axis, protection level, source type and
 * pane region, set through the constructor or the properties.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class DrawingAnchor : IPivotCellInfo
	{
		private CellRange5 range = CellRange5.Empty;
		public CellRange5 Range
		{
			get { return this.range; }
			set { this.range = value; }
		}
		private PivotAxis axis;
		public PivotAxis Axis
		{
            get { return this.axis; }
            set { this.axis = value; }
		}
		private ProtectionLevel protection;
		public ProtectionLevel Protection
		{
			get { return this.protection; }
			set { this.protection = value; }
		}

		private CellSourceType source;
		public CellSourceType Source
		{
			get { return this.source; }
			set { this.source = value; }
		}
		private PaneRegion2 region;
		public PaneRegion2 Region
		{
			get { return this.region; }
			set { this.region = value; }
		}

		public DrawingAnchor()
		{

		}

		/// <summary>
		/// reso defaults to PaneRegion2.Viewport; the parameterless constructor leaves Range as
		/// CellRange5.Empty and the enums at their default values.
		/// </summary>
		public DrawingAnchor(CellRange5 range, PivotAxis selType, ProtectionLevel actType, CellSourceType actV, PaneRegion2 reso = PaneRegion2.Viewport)
		{
			this.range = range;
			this.axis = selType;
			this.protection = actType;
			this.source = actV;
			this.region = reso;
		}
	}
}
