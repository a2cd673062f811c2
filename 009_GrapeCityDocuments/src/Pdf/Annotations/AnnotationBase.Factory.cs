#nullable enable

using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
	public abstract partial class AnnotationBase
	{
		/// <summary>
		/// Makes the wrapper of an annotation dictionary read from a document, by its Subtype: a
		/// link, a widget, or an <see cref="UnknownAnnotation"/> for the kinds without a class of
		/// their own here. Null for a null dictionary.
		/// </summary>
		internal static AnnotationBase? Create(EldeRaDocument? doc, IPdfDict? dict)
		{
			if (dict == null)
				return null;
			var subtype = dict.GetName(PdfName.Std.Subtype)?.AsString();
			switch (subtype)
			{
				case "Link":
					return new LinkAnnotation(dict);
				case "Widget":
					return new WidgetAnnotation(dict, null);
				case "Popup":
					return new PopupAnnotation(dict);
				case "Redact":
					return new RedactAnnotation(dict);
				case "3D":
					return new Model3DAnnotation(dict);
				case "Polygon":
					return new PolygonAnnotation(dict);
				case "PolyLine":
					return new PolyLineAnnotation(dict);
				default:
					return new UnknownAnnotation(dict);
			}
		}

		/// <summary>The factory under the name some callers use (see <see cref="Create"/>).</summary>
		internal static AnnotationBase? b(EldeRaDocument? doc, IPdfDict? dict) => Create(doc, dict);
	}

	/// <summary>
	/// An annotation of a kind that has no class of its own: its dictionary is kept and written back
	/// as it is, and the common properties (Rect, Contents, Flags, color...) work on it.
	/// </summary>
	public class UnknownAnnotation : AnnotationBase
	{
		internal UnknownAnnotation(IPdfDict dict) : base(dict)
		{
		}

		/// <summary>Gets the Subtype of the annotation as written in the document.</summary>
		public string? SubtypeName => Subtype?.AsString();
	}
}
