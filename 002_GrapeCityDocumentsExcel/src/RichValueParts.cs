namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The rich data parts of a workbook being written.
    /// </summary>
    internal static class RichValueParts
    {
        /// <summary>
        /// Which of the rich value parts that hang on the rich values are written with a
        /// workbook: the web image part (xl/richData/rdRichValueWebImage.xml, a) for web images
        /// and the relationship part (xl/richData/richValueRel.xml, b) for local images; the
        /// content types list an override for each one written.
        /// </summary>
        internal sealed class hew
        {
            private readonly bool webImages;

            private readonly bool relationships;

            public hew(bool webImages, bool relationships)
            {
                this.webImages = webImages;
                this.relationships = relationships;
            }

            public bool a()
            {
                return this.webImages;
            }

            public bool b()
            {
                return this.relationships;
            }
        }
    }
}
