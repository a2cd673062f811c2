using GrapeCity.Documents.Pdf.Annotations;

namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        private AnnotationCollection m_Annotations;

        /// <summary>
        /// Gets the annotations of the page (links, form field widgets, comments...).
        /// </summary>
        public AnnotationCollection Annotations => m_Annotations ??= new AnnotationCollection(this);
    }
}
