/*
 * Holds three strings as First, Second and Third; the constructor with arguments sets all three,
 * and the other constructor leaves them null.
 */
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class StringTriple
	{
		string first;

		public string First { get { return first; } set { first = value; } }

		string second;

		public string Second { get { return second; } set { second = value; } }

		string third;

		public string Third { get { return third; } set { third = value; } }
		public StringTriple()
		{
		}

		public StringTriple(string first, string second, string third)
		{
			First = first;
			Second = second;
			Third = third;
		}

	}
}
