using System;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public partial class FormXObject : IXObject
    {
        /// <summary>Gets the resources of the form (the same as <see cref="Resources"/>).</summary>
        internal PageResources bn_ => Resources;

        /// <summary>Gets the transparency group attributes of the form (the same as <see cref="TransparencyGroupInfo"/>).</summary>
        internal TransparencyInfo bq_ => TransparencyGroupInfo;

        /// <summary>Gives the content of the form (its decoded stream) to the callback.</summary>
        internal void ReadContent(Func<Stream, bool> use)
        {
            using (var stream = GetStream())
                use(stream);
        }

        /// <summary>Gets whether the form has associated files (a non-empty AF array).</summary>
        public bool HasAssociatedFiles => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.AF, true) > 0;

        /// <summary>Gets the files associated with the form (AF), made when it has none.</summary>
        public AssociatedFiles AssociatedFiles => AssociatedFiles.CreateFromDict(m_Doc, m_PdfObject, PdfName.Std.AF, true);
    }
}
