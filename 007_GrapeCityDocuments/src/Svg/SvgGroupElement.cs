/*
 * Models the SVG "g" element. Its attribute table, filled once by the static constructor, is the
 * shared graphics set with nothing added. ReadAttributes uses the table to parse XML and
 * ApplyAttributes uses it to write back, while CloneElement copies state into a fresh group.
 */
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Svg
{
	public class SvgGroupElement : SvgGraphicsElement
	{
		private static readonly Dictionary<string, System.Func<SvgAttribute>> _elementFactory;

		public const string SvgName = "g";

		static SvgGroupElement()
		{
			_elementFactory = CreateGraphicsAttributeFactories();
		}

		#region IReadXml

		internal override void ReadAttributes(XmlReader reader, GcSvgDocument doc)
		{
			ReadXmlCore(reader, doc, _elementFactory);
		}

		internal override void ApplyAttributes()
		{
			WriteXmlCore(_elementFactory);
		}

		#endregion

		internal override SvgElement CloneElement()
		{
			return CopyTo(new SvgGroupElement());
		}

		#region Constructor

		public SvgGroupElement()
			: base(SvgElementType.Group)
		{ }

		#endregion

		#region SvgElement implemetation
		public override string ElementName { get { return "g"; } }
		#endregion

		#region Element Definition

		/// <summary>
		/// Adds no group-specific attributes.
		/// </summary>
		internal static Dictionary<string, System.Func<SvgAttribute>> CreateGraphicsAttributeFactories()
		{
			var dict = SvgGraphicsElement.CreateGraphicsAttributeFactories();
			return dict;
		}

		#endregion
	}
}
