/*
 * Holds one colour band for a chart: a colour, a numeric minimum and maximum, and a label. Every
 * property reads and writes its own field with no checks.
 */
using GrapeCity.DataVisualization.Options;
namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class ColorRange
	{
		private IColorOption color;
		private double minimum;
		private double maximum;
		private string label;
		public IColorOption Color
		{
			get
			{
				return this.color;
			}
			set
			{
				this.color = value;
			}
		}
		/// <summary>
		/// The setters never compare Minimum with Maximum, so a range with its bounds reversed is
		/// stored as given.
		/// </summary>
		public double Minimum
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
		public double Maximum
		{
			get
			{
				return 	this.maximum;
			}
			set
			{
				this.maximum = value;
			}
		}
		public string Label
		{
			get
			{
				return this.label;
			}
			set
			{
				this.label = value;
			}
		}
	}
}
