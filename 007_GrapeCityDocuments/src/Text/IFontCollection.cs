using System.Collections.Generic;
using System.ComponentModel;

namespace GrapeCity.Documents.Text
{
	/// <summary>
	/// <para>
	/// The interface for managing a collection of fonts, most commonly installed fonts.
	/// </para>
	/// </summary>
	public interface IFontCollection : IList<Font>
	{

		#region default font
		/// <summary>
		/// Gets or sets the font used for glyphs with unpredictable fonts.
		/// </summary>
		Font DefaultFont { get; set; }
		#endregion

		#region fallback fonts
		/// <summary>
		/// Each list has a get, an append, a remove and a clear. Because these take params, a call
		/// that passes no fonts or names sends an empty array, not null.
		/// </summary>
		Font[] GetFallbackFonts(); void AppendFallbackFonts(params Font[] fonts); void RemoveFallbackFonts(params Font[] fonts); void ClearFallbackFonts();
		string[] GetFallbackFontFamilies(); void AppendFallbackFontFamilies(params string[] fontFamilyNames); void RemoveFallbackFontFamilies(params string[] fontFamilyNames); void ClearFallbackFontFamilies();
		#endregion

		#region ForJEITA
		/// <summary>
		/// EditorBrowsableState.Never only hides these members from editor completion. They can
		/// still be called, and every implementation must still provide them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		Font[] GetEudcFonts();
		[EditorBrowsable(EditorBrowsableState.Never)]
		void AppendEudcFonts(params Font[] fonts);
		[EditorBrowsable(EditorBrowsableState.Never)]
		void RemoveEudcFonts(params Font[] fonts);
		[EditorBrowsable(EditorBrowsableState.Never)]
		void ClearEudcFonts();
		#endregion

		/// <summary>
		/// Searches this collection for fonts matching the specified fullFontName. If there is no match, null is returned.
		/// </summary>
		Font FindFullName(string fullFontName);
		[EditorBrowsable(EditorBrowsableState.Never)]
		Font FindFullName(string fullFontName, string fontFileName);

		/// <summary>
		/// Searches this collection for fonts matching the specified familyName, Bold style, Italic style.
		/// </summary>
		Font FindFamilyName(string fontFamilyName, bool bold = false, bool italic = false);

		/// <summary>
		/// Searches this collection for fonts matching the specified familyName, Bold style, Italic style.
		/// </summary>
		/// <param name="fontFamilyNames">array of family names, in the order of priority</param>
		Font FindFamilyName(string[] fontFamilyNames, bool bold = false, bool italic = false);

		Font FindFileName(string fontFileName); Font FindFontPath(string fontPath); [EditorBrowsable(EditorBrowsableState.Never)] Font FindEudcByFontPath(string eudcFontPath);
		/// <summary>
		/// Each Select lookup has two forms. One returns a List; the other puts its results into
		/// the caller's res list.
		/// </summary>
		List<Font> SelectByFullName(string fullFontName); void SelectByFullName(string fullFontName, List<Font> res);
		List<Font> SelectByFamilyName(string fontFamilyName); void SelectByFamilyName(string fontFamilyName, List<Font> res);
		List<Font> SelectByTypographicFamilyName(string typographicFamilyName); void SelectByTypographicFamilyName(string typographicFamilyName, List<Font> res);
		List<Font> SelectByFileName(string fontFileName); void SelectByFileName(string fontFileName, List<Font> res);
		List<Font> SelectByFontPath(string fontPath); void SelectByFontPath(string fontPath, List<Font> res);
		[EditorBrowsable(EditorBrowsableState.Never)]
		List<Font> SelectEudcByFontPath(string eudcFontPath);
		[EditorBrowsable(EditorBrowsableState.Never)]
		void SelectEudcByFontPath(string eudcFontPath, List<Font> res);

		#region FindFallbackFont
		/// <summary>
		/// codePoint is an int, so a character above U+FFFF is passed as one code point rather than
		/// as a UTF-16 surrogate. vertical, embeddable and allowEudc default to false, so callers
		/// must ask for them.
		/// </summary>
		Font ChooseFallbackFont(int codePoint, Font baseFont, bool bold, bool italic, bool vertical = false, bool embeddable = false, bool allowEudc = false);
		#endregion
	}
}
