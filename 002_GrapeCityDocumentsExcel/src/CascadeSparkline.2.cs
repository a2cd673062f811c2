/*
 * Holds the settings of a cascade sparkline (its values, the index into them, optional labels and
 * bounds, colors, orientation and item types) and turns them into a JObject through ToJsonObject.
 * The constructor sets only the values and the index. Every other setting keeps its field default
 * until a property is set, and the JSON reflects whatever the properties hold at the time of the
 * call.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection.Metadata;

namespace GrapeCity.Documents.Excel{
	class CascadeSparkline:ShapeInfo
	{
		
		
		/// <summary>
		/// Starts empty rather than null, so a sparkline whose points are never set still writes an
		/// empty "points" array; the constructor overwrites it, and passing null there makes the
		/// key disappear.
		/// </summary>
		private double[] points = Array.Empty<double>();
		private double pointIndex = 0;
		private string[] labels = Array.Empty<string>();
		/// <summary>
		/// Null means no bound, and the key is then left out of the JSON instead of being written
		/// as null.
		/// </summary>
		private double? minimum = null;
		private double? maximum = null;
		
		
#nullable disable
		
		private string colorPositive = "#8CBF64";
		private string colorNegative = "#D6604D";
		private bool vertical = false;
        private string[] itemTypeRange = Array.Empty<string>();
		/// <summary>
		/// Has no default, so "colorTotal" is written only once a non-empty color is assigned.
		/// </summary>
		private string colorTotal;
        
		
		public CascadeSparkline(double[] points, double pointIndex):base(SparklineKind.CASCADESPARKLINE)
		{
			this.points = points;
			this.pointIndex = pointIndex;
		}
		public double[] Points
		{
			get
			{
				return this.points;
			}
			set
			{
				this.points = value;
			}
		}
		public double PointIndex
		{
			get
			{
				return this.pointIndex;
			}
			set
			{
				this.pointIndex = value;
			}
		}
		public string[] Labels
		{
			get
			{
				return this.labels;
			}
			set
			{
				this.labels = value;
			}
		}
		public double? Minimum
		{
			get
			{
				return this.minimum;
			}
			set
			{
				this.minimum = value;
			}
		}
		public double? Maximum
		{
			get
			{
				return this.maximum;
			}
			set
			{
				this.maximum = value;
			}
		}
		public string ColorPositive
		{
			get
			{
				return this.colorPositive;
			}
			set
			{
				this.colorPositive = value;
			}
		}
		public string ColorNegative
		{
			get
			{
				return this.colorNegative;
			}
			set
			{
				this.colorNegative = value;
			}
		}
		public bool Vertical
		{
			get
			{
				return this.vertical;
			}
			set
			{
				this.vertical = value;
			}
		}
		public string[] ItemTypeRange
		{
			get
			{
				return this.itemTypeRange;
			}
			set
			{
				this.itemTypeRange = value;
			}
		}
		public string ColorTotal
		{
			get
			{
				return this.colorTotal;
			}
			set
			{
				this.colorTotal = value;
			}
		}
		
		/// <summary>
		/// Arrays are written only when non-null and colors only when non-empty, while pointIndex
		/// and vertical are always written; for example new CascadeSparkline(new[] { 1.0, -2.0 },
		/// 0) gives points [1,-2], pointIndex 0, empty labels and itemTypeRange, both default
		/// colors and vertical false.
		/// </summary>
		public JObject ToJsonObject(){
			JObject jObject = new JObject();
			bool flag = this.Points != null;
			if (flag)
			{
				jObject["points"] = new JArray(this.Points);
			}
			jObject["pointIndex"] = this.PointIndex;
			bool flag2 = this.Labels != null;
			if (flag2)
			{
				jObject["labels"] = new JArray(this.Labels);
			}
			bool hasValue = this.Minimum.HasValue;
			if (hasValue)
			{
				jObject["minimum"] = this.Minimum.Value;
			}
			bool hasValue2 = this.Maximum.HasValue;
			if (hasValue2)
			{
				jObject["maximum"] = this.Maximum.Value;
			}
			bool flag3 = !string.IsNullOrEmpty(this.ColorPositive);
			if (flag3)
			{
				jObject["colorPositive"] = this.ColorPositive;
			}
			bool flag4 = !string.IsNullOrEmpty(this.ColorNegative);
			if (flag4)
			{
				jObject["colorNegative"] = this.ColorNegative;
			}
			jObject["vertical"] = this.Vertical;
			bool flag5 = this.ItemTypeRange != null;
			if (flag5)
			{
				jObject["itemTypeRange"] = new JArray(this.ItemTypeRange);
			}
			bool flag6 = !string.IsNullOrEmpty(this.ColorTotal);
			if (flag6)
			{
				jObject["colorTotal"] = this.ColorTotal;
			}
			// Always written last, as an int cast, under this key.
			jObject["sparkLineExType"] = (int)base.c;
			return jObject;
		}
	}
}
