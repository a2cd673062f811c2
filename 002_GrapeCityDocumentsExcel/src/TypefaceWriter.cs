/*
 * Holds a typeface name, and optionally a script, for an element named at construction, and emits
 * them as attributes through the writer.
 */
namespace GrapeCity.Documents.Excel
{
	internal class TypefaceWriter : ExcelPartBase
	{
		private readonly string typeface;

		private readonly string script;

		public TypefaceWriter(string elementName, string typeface)
			: base(elementName)
		{
			this.typeface = typeface;
		}

		public TypefaceWriter(string elementName, string script, string typeface)
			: base(elementName)
		{
			this.typeface = typeface;
			this.script = script;
		}

		public override void WriteAttributes(XmlPartWriter writer)
		{
			// Script stays null with the two-argument constructor, so only the typeface attribute
			// is written.
			if (script != null)
			{
				writer.abf("script", script);
			}
			writer.abf("typeface", typeface);
		}
	}
}
