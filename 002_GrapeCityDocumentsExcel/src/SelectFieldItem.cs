/*
 * Pairs a display string with a value of any type. The two-argument constructor sets both, and the
 * empty one leaves both null.
 */
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel
{
	public class SelectFieldItem
	{
		private string text;

		private object value;

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public object Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public SelectFieldItem(string text, object value)
		{
			Text = text;
			Value = value;
		}

		public SelectFieldItem()
		{
		}
	}
}
