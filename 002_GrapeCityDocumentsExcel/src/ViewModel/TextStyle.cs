/*
 * Holds text formatting as plain values: font family, size, colour, alignment and line height.
 * Colour and alignment are strings that are stored without parsing or checks.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class TextStyle
	{
		private string fontFamily;
		/// <summary>
		/// FontSize and LineHeight start at zero and accept any double, including negative values.
		/// </summary>
		private double fontSize;
		private string foreColor;
		private string alignment;
		private double lineHeight;
		public string FontFamily
		{
			get
			{
				return this.fontFamily;
			}
			set
			{
				this.fontFamily = value;
			}
		}
		public double FontSize
		{
			get
			{
				return this.fontSize;
			}
			set
			{
				this.fontSize = value;
			}
		}
		public string ForeColor
		{
			get
			{
				return this.foreColor;
			}
			set
			{
				this.foreColor = value;
			}
		}
		public string Alignment
		{
			get
			{
				return this.alignment;
			}
			set
			{
				this.alignment = value;
			}
		}
		public double LineHeight
		{
			get
			{
				return this.lineHeight;
			}
			set
			{
				this.lineHeight = value;
			}
		}
	}
}
