#nullable enable

using System.Collections.Generic;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Annotations
{
	public abstract partial class AnnotationBase
	{
		/// <summary>
		/// Adds the glyphs of the font that the appearance streams of the annotation show (each
		/// stream read with its own resources, when they hold the font).
		/// </summary>
		internal void GetUsedCIDs(Pdf.Text.Font font, Dictionary<uint, FontGlyphMap> glyphs)
		{
			EnumerateUpdatedFormXObjects((key, form) =>
			{
				var resources = form.Resources;
				if (resources != null && resources.ContainsFont(font))
				{
					using (var stream = form.GetStream())
					{
						if (stream != null)
							GlyphUsageCollector.CollectGlyphUsages(Doc!, stream, resources, font, glyphs);
					}
				}
				return true;
			});
		}

		/// <summary>
		/// Adds the fonts the resources of the appearance streams of the annotation hold; resources
		/// in the set (met before) are not read again.
		/// </summary>
		internal void GetFonts(HashSet<Pdf.Text.Font> fonts, HashSet<PageResources> resources)
		{
			EnumerateUpdatedFormXObjects((key, form) =>
			{
				form.Resources?.CollectFonts(fonts, resources);
				return true;
			});
		}
	}
}
