/*
 * Keeps lists of nullable numbers, one per series name, beside a separate Values array. Values is
 * not linked to the dictionary in this code.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class NumericSeriesMap
	{
		public object[] Values;
		[IndexerName("Series")]
		public double?[] this[string index]
		{
			get
			{
				double?[] array;
				if (this.seriesValues.TryGetValue(index, out array))
				{
					return array;
				}
				return null;
			}
			set
			{
				if (!this.seriesValues.ContainsKey(index))
				{
					this.seriesValues.Add(index, value);
					return;
				}
				this.seriesValues[index] = value;
			}
		}
		/// <summary>
		/// The dictionary uses the default string comparer, so a null name throws in both the
		/// getter and the setter.
		/// </summary>
		private readonly Dictionary<string, double?[]> seriesValues = new Dictionary<string, double?[]>();
	}
}
