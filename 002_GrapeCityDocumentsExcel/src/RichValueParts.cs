namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The rich data parts of a workbook being written.
    /// </summary>
    internal static class RichValueParts
    {
        /// <summary>
        /// Which of the rich value parts that hang on the rich values are written with a
        /// workbook: the web image part (xl/richData/rdRichValueWebImage.xml, WritesWebImages) for web images
        /// and the relationship part (xl/richData/richValueRel.xml, WritesRelationships) for local images; the
        /// content types list an override for each one written.
        /// </summary>
        internal sealed class PartSelection
        {
            private readonly bool webImages;

            private readonly bool relationships;

            public PartSelection(bool webImages, bool relationships)
            {
                this.webImages = webImages;
                this.relationships = relationships;
            }

            public bool WritesWebImages()
            {
                return this.webImages;
            }

            public bool WritesRelationships()
            {
                return this.relationships;
            }
        }
    }
}
