/*
 * Turns a font specification string into a font, size and color, and ranks installed fonts against
 * a requested style. ParseFontSpec runs the ASCII bytes of the spec through the content processor
 * and keeps whatever state was set, even if parsing throws. It then looks the font name up in the
 * given page resources, in the document's fonts by exact base name, and by parsed family name,
 * before SelectFont tries four resolution strategies. SelectBestFont drops fonts that lack
 * required tables or cannot be embedded, then sorts the rest one criterion at a time, narrowing to
 * the tied front group each round, with scores computed lazily and cached per candidate.
 */
namespace GrapeCity.Documents.Fonts
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using System.Drawing;
	using GrapeCity.Documents.Pdf;
	using GrapeCity.Documents.Pdf.Graphics;
	using GrapeCity.Documents.Pdf.Spec;
	using GrapeCity.Documents.Pdf.Text;

	using GrapeCity.Documents.Text;

	using StandardFonts = GrapeCity.Documents.Pdf.StandardFonts;
	using Font = GrapeCity.Documents.Text.Font;
	using PdfFont = GrapeCity.Documents.Pdf.Text.Font;
	using FontWeight = GrapeCity.Documents.Pdf.Text.FontWeight;
	using FontStretch = GrapeCity.Documents.Pdf.Text.FontStretch;

	internal class FontSpecParser : ContentProcessor
	{
		public FontSpecParser(ContentSource source) : base(source, System.Numerics.Matrix3x2.Identity, null, RenderOptions.c, null)
		{
		}

		/// <summary>
		/// Tries every candidate with one strategy before moving to the next: a font object the
		/// document already has, a font created from the candidate, a standard font matched by
		/// BaseFont for Type 1 candidates, and finally a resolved native font. Only that last
		/// strategy sets substituted. A later candidate's document font therefore wins over the
		/// first candidate's created font. Returns null when every pass fails or the list is empty.
		/// </summary>
		private static Font SelectFont(EldeRaDocument doc, IList<PdfFont> candidates, out bool substituted)
		{
			substituted = false;
			foreach (PdfFont candidate in candidates)
			{
				Font font = doc.FindFontObject(candidate);
				if (font != null)
				{
					return font;
				}
			}
			foreach (PdfFont candidate in candidates)
			{
				Font font2 = candidate.CreateNativeFont();
				if (font2 != null)
				{
					return font2;
				}
			}
			foreach (PdfFont font3 in candidates)
			{
				StandardFonts.StandardFont value;
				if (font3 is FontType1 && StandardFonts.ByName.TryGetValue(font3.BaseFont, out value))
				{
					return value.Font;
				}
			}
			foreach (PdfFont candidate in candidates)
			{
				Font font4 = candidate.ResolveNativeFont(doc, false, true);
				if (font4 != null)
				{
					substituted = true;
					return font4;
				}
			}
			return null;
		}

		/// <summary>
		/// All outputs start unset, and a null or empty spec returns them that way. Size and color
		/// are filled whenever parsed, while the font is looked up only when resolveFont is true.
		/// </summary>
		public static void ParseFontSpec(EldeRaDocument doc, string spec, HashSet<PageResources> resources, bool resolveFont, out Font font, out bool substituted, out float? fontSize, out Color? color)
		{
			font = null;
			substituted = false;
			fontSize = null;
			color = null;
			if (string.IsNullOrEmpty(spec))
			{
				return;
			}
			// The spec is encoded as ASCII, so any non-ASCII character reaches the parser as a
			// replacement byte.
			using (MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(spec)))
			{
				FontSpecParser parser = new FontSpecParser(new ContentStream2(doc, memoryStream, false, null));
				// Parse failures are swallowed so that values set before the error are still
				// reported.
				try
				{
					parser.dd();
				}
				catch
				{
				}
				if (parser.d.bn != -1f)
				{
					fontSize = new float?(parser.d.bn);
				}
				if (!PdfName.IsNullOrEmpty(parser.d.FontName) && resolveFont)
				{
					var matcher = new FontNameMatcher();
					matcher.FontName = parser.d.FontName;
					string text = matcher.FontName.AsString();
					List<PdfFont> list = new List<PdfFont>();
					// Stops at the first resource set that defines the name, so at most one font
					// comes from this step, and HashSet order decides which set is seen first.
					foreach (PageResources pageResources in resources)
					{
						PdfFont found;
						if (pageResources.Fonts.g(matcher.FontName, out found))
						{
							list.Add(found);
							break;
						}
					}
					ICollection<PdfFont> collection = null;
					// The document-wide lookup needs an exact base font name match and runs only
					// when the page resources gave nothing. Without a document, collection stays
					// null, which also disables the last fallback below.
					if (list.Count <= 0 && doc != null)
					{
						collection = doc.GetFonts();
						list.AddRange(collection.Where(matcher.MatchesFontName));
					}
					// In the family fallback, both the spec name and the family parsed from it are
					// compared, ignoring case, with the family parsed from each candidate's
					// BaseFont. Every match in every resource set is kept, so several candidates
					// can reach SelectFont.
					if (list.Count <= 0)
					{
						string text2 = null;
						FontWeight? weight = null;
						FontStretch? style = null;
						bool? expanded = null;
						PdfFont.ParseFontName(text, ref text2, ref weight, ref style, ref expanded);
						foreach (PageResources pageResources2 in resources)
						{
							foreach (PdfFont candidate in pageResources2.Fonts.Values)
							{
								string baseFont = candidate.BaseFont;
								string familyName = null;
								FontWeight? weight2 = null;
								FontStretch? style2 = null;
								bool? expanded2 = null;
								PdfFont.ParseFontName(baseFont, ref familyName, ref weight2, ref style2, ref expanded2);
								if (string.Compare(text, familyName, true) == 0)
								{
									list.Add(candidate);
								}
								else if (string.Compare(text2, familyName, true) == 0)
								{
									list.Add(candidate);
								}
							}
						}
						// Document fonts are scanned the same way only if the page resources
						// produced no family match.
						if (list.Count <= 0 && collection != null)
						{
							foreach (PdfFont docFont in collection)
							{
								if (!list.Contains<PdfFont>(docFont))
								{
									string baseFont2 = docFont.BaseFont;
									string familyName2 = null;
									FontWeight? weight3 = null;
									FontStretch? style3 = null;
									bool? expanded3 = null;
									PdfFont.ParseFontName(baseFont2, ref familyName2, ref weight3, ref style3, ref expanded3);
									if (string.Compare(text, familyName2, true) == 0)
									{
										list.Add(docFont);
									}
									else if (string.Compare(text2, familyName2, true) == 0)
									{
										list.Add(docFont);
									}
								}
							}
						}
					}
					if (list.Count > 0)
					{
						font = FontSpecParser.SelectFont(doc, list, out substituted);
					}
					StandardFonts.StandardFont value;
					// When no candidate resolved, a standard font registered under the spec name
					// itself is used, and substituted stays false in that case.
					if (font == null && StandardFonts.ByName.TryGetValue(text, out value))
					{
						font = value.Font;
					}
				}
				Color value2;
				// The value is scaled by 255 and rounded to even before the byte cast, so 0.5
				// gives 128 and 1 gives 255.
				if (parser.d.ay != null && parser.d.ay.TryGetColor((byte)Math.Round(parser.d.aw * 255f), out value2))
				{
					color = new Color?(value2);
				}
			}
		}
		/// <summary>
		/// Holds the parsed name so that its method can serve as the Where predicate for document
		/// fonts.
		/// </summary>
		private sealed class FontNameMatcher
		{
			public PdfName FontName;
			public FontNameMatcher()
			{
			}
			internal bool MatchesFontName(PdfFont font)
			{
				return font.propBaseFont == this.FontName;
			}
		}
	}

	internal class FontMatcher : ContentStore
	{
		/// <summary>
		/// Fallback family names for a requested family; a name's position in the list sets the
		/// distance GetFamilyDistance returns, so for "DIN" a Bahnschrift font scores 0.1 and a
		/// Leelawadee font 0.2. Keys are looked up with the default case-sensitive string comparer.
		/// </summary>
		public static readonly Dictionary<string, List<string>> FamilyAliases = new Dictionary<string, List<string>>
		{
			{
				"DIN",
				new List<string>
				{
					"Bahnschrift",
					"Leelawadee"
				}
			},
			{
				"TimesNewRomanPSMT",
				new List<string>
				{
					"Times New Roman"
				}
			}
		};

		public static readonly FontMatcher Instance = new FontMatcher();

		private FontMatcher()
		{
		}

		/// <summary>
		/// Lower scores are better for every criterion. Example: coverage scores of -10, -10 and -8
		/// sort to a front group of two; if their italic scores are 0 and 1, the group shrinks to
		/// one and that font is returned. If candidates stay tied through all nine criteria, the
		/// first one after the last sort wins, and because List.Sort is not stable, the order among
		/// equals is not fixed.
		/// </summary>
		public override Font SelectBestFont(IList<Font> fonts, string familyName, FontWeight weight, FontStretch stretch, bool italic, Dictionary<uint, FontGlyphMap> charUsage, FontDescriptor descriptor)
		{
			List<FontCandidate> list = new List<FontCandidate>();
			MatchCriteria criteria = new MatchCriteria(familyName, weight, stretch, italic, charUsage, descriptor);
			foreach (Font font in fonts)
			{
				FontCandidate candidate = FontCandidate.Create(font, criteria);
				if (candidate != null)
				{
					list.Add(candidate);
				}
			}
			if (list.Count <= 0)
			{
				return null;
			}
			if (list.Count == 1)
			{
				return list[0].Font;
			}
			int num = list.Count;
			for (int i = 0; i < FontCandidate.Comparers.Length; i++)
			{
				// Only the first num entries are re-sorted, so later criteria are scored just for
				// fonts that are still tied.
				list.Sort(0, num, FontCandidate.Comparers[i]);
				float num2 = list[0].GetScore(i);
				int num3 = 1;
				// Ties are judged with FloatComparer rather than ==, and num3 ends as the size of
				// the group equal to the best score.
				while (num3 < num && FloatComparer.AreEqual(list[num3].GetScore(i), num2))
				{
					num3++;
				}
				if (num3 == 1)
				{
					break;
				}
				num = num3;
			}
			return list[0].Font;
		}

		private class MatchCriteria
		{
			public readonly string FamilyName;
			public readonly FontWeight Weight;
			public readonly FontStretch Stretch;
			public readonly bool Italic;
			public readonly Dictionary<uint, FontGlyphMap> CharUsage;
			public readonly FontDescriptorFlags? DescriptorFlags;
			public MatchCriteria(string familyName, FontWeight weight, FontStretch stretch, bool italic, Dictionary<uint, FontGlyphMap> charUsage, FontDescriptor descriptor)
			{
				this.FamilyName = familyName;
				this.Weight = weight;
				this.Stretch = stretch;
				this.Italic = italic;
				this.CharUsage = charUsage;
				// Without a descriptor the flags stay null, and the pitch, script and serif scores
				// are 0 for every font, so those criteria never separate candidates.
				this.DescriptorFlags = ((descriptor != null) ? descriptor?.Flags : null);
			}
		}

		/// <summary>
		/// Pairs a font with the shared criteria and caches one score per criterion; bit i of
		/// ScoredMask records that Scores[i] is filled.
		/// </summary>
		private class FontCandidate
		{
			/// <summary>
			/// The indices follow the order of ScoreFunctions and Comparers, and SelectBestFont
			/// applies criteria in index order, so reordering either array changes the priority.
			/// </summary>
			public const int CoverageIndex = 0;
			public const int ItalicIndex = 1;
			public const int WeightIndex = 2;
			public const int GlyphIndex = 3;
			public const int FamilyIndex = 4;
			public const int StretchIndex = 5;
			public const int PitchIndex = 6;
			public const int ScriptIndex = 7;
			public const int SerifIndex = 8;
			public const int CriteriaCount = 9;
			public readonly Font Font;
			public readonly MatchCriteria Criteria;
			public int ScoredMask;
			public readonly float[] Scores = new float[9];

			private FontCandidate(Font font, MatchCriteria criteria)
			{
				this.Font = font;
				this.Criteria = criteria;
			}

			/// <summary>
			/// Counts used code points above 32 that the font contains, skipping space and control
			/// characters, and negates the count so that better coverage sorts first; five covered
			/// characters give -5. With no character usage, every font scores 0.
			/// </summary>
			private static float ScoreCoverage(Font font, MatchCriteria criteria)
			{
				int num = 0;
				if (criteria.CharUsage.Count > 0)
				{
					foreach (FontGlyphMap glyph in criteria.CharUsage.Values)
					{
						if (glyph.b != null && glyph.b.Length != 0)
						{
							for (int i = 0; i < glyph.b.Length; i++)
							{
								int codePoint = glyph.b[i];
								if (codePoint > 32 && font.ContainsCodePoint(codePoint))
								{
									num++;
								}
							}
						}
					}
				}
				return (float)(-(float)num);
			}

			private static float ScoreItalic(Font font, MatchCriteria criteria)
			{
				// Italic and oblique faces both count as italic; a match scores 0 and a mismatch
				// 1.
				return (float)((font.FontItalic || font.FontOblique) == criteria.Italic ? 0 : 1);
			}

			private static float ScoreWeight(Font font, MatchCriteria criteria)
			{
				// Absolute distance between the font's weight class and the requested weight's
				// integer value, e.g. 700 against 400 gives 300.
				return (float)Math.Abs(font.WeightClass - (int)criteria.Weight);
			}

			/// <summary>
			/// Sums the relative width error of each mapped glyph, weighted by glyph.c. Example: an
			/// expected width of 0.5 em against an advance of 1100 units in a 2000-unit em (0.55)
			/// adds 0.1 times that weight. Characters that map to glyph 0 and entries without an
			/// expected width are skipped, and a zero expected width becomes 0.01 to avoid dividing
			/// by zero.
			/// </summary>
			private static float ScoreGlyphWidths(Font font, MatchCriteria criteria)
			{
				float num = 0f;
				if (criteria.CharUsage.Count > 0)
				{
					FontTables fontTables = font.CreateFontTables(new TableTag[]
					{
						TableTag.hmtx,
						TableTag.loca
					});
					foreach (FontGlyphMap glyph in criteria.CharUsage.Values)
					{
						if (glyph.b != null && glyph.b.Length != 0)
						{
							for (int i = 0; i < glyph.b.Length; i++)
							{
								int codePoint = glyph.b[i];
								ushort glyphID = fontTables.MapChar(codePoint);
								if (glyphID != 0 && glyph.d != null)
								{
									float? expectedWidth = glyph.d;
									float num4 = expectedWidth.Value;
									if (num4 == 0f)
									{
										num4 = 0.01f;
									}
									float num5 = (float)fontTables.GetGlyphWidth((int)glyphID) / (float)font.UnitsPerEm;
									float num6 = Math.Abs(num4 - num5);
									num += num6 / num4 * glyph.c;
								}
							}
						}
					}
				}
				return num;
			}

			private static float ScoreFamily(Font font, MatchCriteria criteria)
			{
				return FontCandidate.GetFamilyDistance(font, criteria.FamilyName);
			}

			private static float ScoreStretch(Font font, MatchCriteria criteria)
			{
				// The stretch value is shifted by one before it is compared with the font's width
				// class, so a stretch whose integer value is 4 matches width class 5 with a score
				// of 0.
				return (float)Math.Abs(font.WidthClass - (int)(criteria.Stretch + 1));
			}

			private static float ScorePitch(Font font, MatchCriteria criteria)
			{
				int num = 0;
				// Scores 1 only when the font's fixed-pitch state differs from the descriptor's
				// FixedPitch flag.
				if (criteria.DescriptorFlags != null)
				{
					num = ((font.IsFixedPitch == ((criteria.DescriptorFlags.Value & FontDescriptorFlags.FixedPitch) != 0)) ? 0 : 1);
				}
				return (float)num;
			}

			private static float ScoreScript(Font font, MatchCriteria criteria)
			{
				int num = 0;
				// Scores 1 only when the font's script state differs from the descriptor's Script
				// flag.
				if (criteria.DescriptorFlags != null)
				{
					num = ((font.IsScriptFont == ((criteria.DescriptorFlags.Value & FontDescriptorFlags.Script) != 0)) ? 0 : 1);
				}
				return (float)num;
			}

			private static float ScoreSerif(Font font, MatchCriteria criteria)
			{
				int num = 0;
				// Scores 1 only when the font's serif state differs from the descriptor's Serif
				// flag.
				if (criteria.DescriptorFlags != null)
				{
					num = ((font.IsSerifFont == ((criteria.DescriptorFlags.Value & FontDescriptorFlags.Serif) != 0)) ? 0 : 1);
				}
				return (float)num;
			}

			public float GetScore(int index)
			{
				// A score is computed on first request and then cached. The comparers call this
				// during sorting, so a score, including the table loading in ScoreGlyphWidths, is
				// computed only for candidates that reach that criterion.
				if ((this.ScoredMask & 1 << index) == 0)
				{
					float num = FontCandidate.ScoreFunctions[index](this.Font, this.Criteria);
					this.Scores[index] = num;
					this.ScoredMask |= 1 << index;
					return num;
				}
				return this.Scores[index];
			}

			public bool IsScored(int index)
			{
				return (this.ScoredMask & 1 << index) != 0;
			}

			public override string ToString()
			{
				// Shows the family name, the coverage count turned back into a positive number,
				// the width error and the family distance.
				return string.Format("{0} {1} {2} {3}", new object[]
				{
					this.Font.FontFamilyName,
					-this.GetScore(0),
					this.GetScore(3),
					this.GetScore(4)
				});
			}

			/// <summary>
			/// Returns a tiered distance: 4 for an empty requested name, 0 when any family name
			/// equals it ignoring case, 0.1 and up for an alias, 1 for equality after removing
			/// spaces, 2 when one name contains the other, and 5 for no relation. Example:
			/// requesting ArialMT from a font named Arial fails the first three tiers and scores 2,
			/// because Arial is contained in ArialMT.
			/// </summary>
			private static float GetFamilyDistance(Font font, string familyName)
			{
				LookupState state = default(LookupState);
				state.Font = font;
				state.Name = familyName;
				if (string.IsNullOrEmpty(state.Name))
				{
					// Every candidate gets the same 4 here, so an empty name never separates
					// fonts.
					return 4f;
				}
				state.FamilyNames = state.Font.LocalFamilyNames;
				if (FontCandidate.MatchesAnyFamilyName(state.Name, ref state))
				{
					return 0f;
				}
				List<string> list;
				if (FontMatcher.FamilyAliases.TryGetValue(state.Name, out list))
				{
					for (int i = 0; i < list.Count; i++)
					{
						if (FontCandidate.MatchesAnyFamilyName(list[i], ref state))
						{
							return (float)(i + 1) / 10f;
						}
					}
				}
				// Space stripping is only tried for requested names without spaces, so
				// TimesNewRoman equals a font called Times New Roman and scores 1.
				if (state.Name.IndexOf(' ') < 0)
				{
					if (FontCandidate.NamesEqual(state.Font.FontFamilyName.Replace(" ", ""), state.Name) || FontCandidate.NamesEqual(state.Font.TypographicFamilyName.Replace(" ", ""), state.Name))
					{
						return 1f;
					}
					foreach (Font.LocalFamilyName localFamilyName in state.FamilyNames)
					{
						if (FontCandidate.NamesEqual(localFamilyName.Name.Replace(" ", ""), state.Name))
						{
							return 1f;
						}
					}
				}
				if (FontCandidate.ContainsEitherWay(state.Font.FontFamilyName, ref state) || FontCandidate.ContainsEitherWay(state.Font.TypographicFamilyName, ref state))
				{
					return 2f;
				}
				foreach (Font.LocalFamilyName localFamilyName2 in state.FamilyNames)
				{
					if (FontCandidate.ContainsEitherWay(localFamilyName2.Name, ref state))
					{
						return 2f;
					}
				}
				// As a last resort, space-stripped names are compared by containment, e.g. a
				// request for NewRoman against Times New Roman fails above but matches
				// TimesNewRoman here.
				if (state.Name.IndexOf(' ') < 0)
				{
					if (FontCandidate.ContainsEitherWay(state.Font.FontFamilyName.Replace(" ", ""), ref state) || FontCandidate.ContainsEitherWay(state.Font.TypographicFamilyName.Replace(" ", ""), ref state))
					{
						return 2f;
					}
					foreach (Font.LocalFamilyName localFamilyName3 in state.FamilyNames)
					{
						if (FontCandidate.ContainsEitherWay(localFamilyName3.Name.Replace(" ", ""), ref state))
						{
							return 2f;
						}
					}
				}
				return 5f;
			}

			public static FontCandidate Create(Font font, MatchCriteria criteria)
			{
				// Fonts without the required tables, or that may not be embedded, are never candidates.
				if (!font.ContainsRequiredTables || !font.CanEmbed)
				{
					return null;
				}
				return new FontCandidate(font, criteria);
			}

			private static readonly Func<Font, MatchCriteria, float>[] ScoreFunctions = new Func<Font, MatchCriteria, float>[]
			{
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreCoverage),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreItalic),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreWeight),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreGlyphWidths),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreFamily),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreStretch),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScorePitch),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreScript),
				new Func<Font, MatchCriteria, float>(FontCandidate.ScoreSerif)
			};

			public static readonly IComparer<FontCandidate>[] Comparers = new IComparer<FontCandidate>[]
			{
				new CriterionComparer(0),
				new CriterionComparer(1),
				new CriterionComparer(2),
				new CriterionComparer(3),
				new CriterionComparer(4),
				new CriterionComparer(5),
				new CriterionComparer(6),
				new CriterionComparer(7),
				new CriterionComparer(8)
			};

			private class CriterionComparer : IComparer<FontCandidate>
			{
				public readonly int Index;
				public CriterionComparer(int index)
				{
					this.Index = index;
				}

				public int Compare(FontCandidate x, FontCandidate y)
				{
					// Math.Sign maps the score difference to -1, 0 or 1, so sorting is ascending
					// and lower scores come first.
					return Math.Sign(x.GetScore(this.Index) - y.GetScore(this.Index));
				}
			}
			[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
			private struct LookupState
			{
				public Font Font;
				public Font.LocalFamilyName[] FamilyNames;
				public string Name;
			}
			internal static bool NamesEqual(string x, string y)
			{
				return string.Compare(x, y, System.StringComparison.OrdinalIgnoreCase) == 0;
			}

			private static bool MatchesAnyFamilyName(string name, ref LookupState state)
			{
				// Checks FontFamilyName, TypographicFamilyName and every local family name for a
				// case-insensitive ordinal match.
				if (FontCandidate.NamesEqual(state.Font.FontFamilyName, name) || FontCandidate.NamesEqual(state.Font.TypographicFamilyName, name))
				{
					return true;
				}
				Font.LocalFamilyName[] familyNames = state.FamilyNames;
				for (int i = 0; i < familyNames.Length; i++)
				{
					if (FontCandidate.NamesEqual(familyNames[i].Name, name))
					{
						return true;
					}
				}
				return false;
			}

			private static bool ContainsEitherWay(string name, ref LookupState state)
			{
				// True when either string contains the other, ignoring case, so Arial and Arial
				// Black match whichever of them is requested.
				return name.IndexOf(state.Name, StringComparison.OrdinalIgnoreCase) >= 0 || state.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0;
			}
		}
	}
}
