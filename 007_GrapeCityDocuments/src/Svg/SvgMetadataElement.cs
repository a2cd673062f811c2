/*
 * Represents the SVG metadata element. It carries only the common element attributes through a
 * shared factory table built once in its static constructor. It reads, writes and clones like
 * other elements but defines no drawing or layout of its own.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Represents a <see cref="SvgMetadataElement"/> object.
    /// </summary>
    public class SvgMetadataElement : SvgElement
    {
        private static readonly Dictionary<string, Func<SvgAttribute>> _attributes;

        public const string SvgName = "metadata";

        static SvgMetadataElement()
        {
            _attributes = CreateMetadataAttributes();
        }

        internal override void ReadAttributes(XmlReader reader, GcSvgDocument document)
            => CreateAttributes(reader, document, _attributes);

        internal override void WriteAttributes()
            => ResetAttributes(_attributes);

        internal override SvgElement CloneElement()
            => DeepCopy(new SvgMetadataElement());

        public SvgMetadataElement() : base(SvgElementType.Metadata)
        {
        }

        public override string ElementName { get { return SvgName; } }

        /// <summary>
        /// Returns the base attribute table unchanged, since metadata recognizes no attributes
        /// beyond the common ones.
        /// </summary>
        internal static Dictionary<string, Func<SvgAttribute>> CreateMetadataAttributes()
        {
            var result = SvgElement.CreateAttributes();
            return result;
        }
    }
}
