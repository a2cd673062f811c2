#nullable enable

using System;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
	public partial class WidgetAnnotation
	{
		private static readonly PdfName s_XObject = PdfName.GetOrCreate("XObject");
		private static readonly PdfName s_Image = PdfName.GetOrCreate("Image");

		/// <summary>
		/// Calls the visitor for each image the appearances of the widget paint: the XObject
		/// entries of the resources of its appearance streams, with the dictionary that holds the
		/// image and its name there (the image wrapper takes the entry's place). Stops and returns
		/// false as soon as the visitor does.
		/// </summary>
		internal bool VisitAppearances(Func<IPdfDict, PdfName, IXObject, bool> visit)
		{
			return VisitAppearanceStreams((holder, key, stream) =>
			{
				if (!(stream.Dict.TryGetValue(PdfName.Std.Resources, out var res) && res?.Resolve() is IPdfDict resources))
					return true;
				if (!(resources.Dict.TryGetValue(s_XObject, out var xo) && xo?.Resolve() is IPdfDict xobjects))
					return true;
				foreach (var name in new System.Collections.Generic.List<PdfName>(xobjects.Dict.Keys))
				{
					var entry = xobjects.Dict[name];
					IXObject? x = entry as IXObject;
					if (x == null && entry?.Resolve() is IPdfDict d && d.GetName(PdfName.Std.Subtype) == s_Image)
					{
						var image = new PdfImage(Doc!, d);
						xobjects.Dict[name] = image;
						x = image;
					}
					if (x != null && !visit(xobjects, name, x))
						return false;
				}
				return true;
			});
		}
	}
}
