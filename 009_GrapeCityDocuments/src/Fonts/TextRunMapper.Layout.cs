using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Fonts
{
	internal partial class TextRunMapper
	{
		/// <summary>
		/// Lays out replacement text in a font on one unbounded line (horizontal, or vertical for
		/// vertical text), taking missing characters from the document's fonts and then the
		/// system's; null when nothing can be laid out.
		/// </summary>
		private TextLayout CreateTextLayout(EldeRaDocument doc, Font font, string text, bool vertical)
		{
			if (font == null || string.IsNullOrEmpty(text))
				return null;
			TextLayout layout = new TextLayout(72f);
			layout.FontFallbackScope = FontFallbackScope.Default;
			layout.FlowDirection = vertical ? FlowDirection.VerticalRightToLeft : FlowDirection.TopToBottom;
			layout.Append(text, new TextFormat { Font = font, FontSize = 1f });
			if (!layout.PerformLayout(true))
				return null;
			return layout;
		}
	}
}
