using System.Collections.Generic;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Operators;

namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        /// <summary>
        /// Adds to infos the images the page draws, each with where it stands (in the device
        /// space of the given resolutions): those of its content and of the forms the content
        /// draws, then those of the appearances of its annotations but widgets; the widgets met
        /// go into widgetRefs (their appearances are gathered with the form fields).
        /// </summary>
        internal void GetSinglyReferencedImages(float dpiX, float dpiY, RenderOptions errors, PdfImageInfoCollection infos, HashSet<AnnotationBase> widgetRefs)
        {
            var operators = OperatorListBuilder.Build(this, null, dpiX, dpiY, errors);
            CollectImages(operators, null);

            var deviceMatrix = GetUserToDeviceMatrix(dpiX, dpiY, false);
            foreach (var annotation in Annotations)
            {
                if (annotation is WidgetAnnotation)
                {
                    widgetRefs.Add(annotation);
                    continue;
                }
                var form = annotation.GetAppearanceXObject();
                if (form == null)
                    continue;
                GetAppearanceTransform(annotation, form, deviceMatrix, out var transform, out var resources);
                using (var stream = form.GetStream())
                    AnnotationImageLocator.ProcessAnnotation(stream, this, annotation, form, resources, transform, infos, errors);
            }

            void CollectImages(OperatorList list, FormXObject form)
            {
                AnnotationImageLocator.CollectImageLocations(this, null, form, list, infos);
                foreach (var op in list)
                    if (op is DoFormXObject doForm && doForm.Operators != null)
                        CollectImages(doForm.Operators, doForm.FormXObject);
            }
        }
    }
}
