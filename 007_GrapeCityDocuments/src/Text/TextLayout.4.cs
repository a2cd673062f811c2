/*
 * Justifies one laid-out line by adding space to glyph advances and run lengths until the line
 * width reaches the box width. JustifyRuns first picks the range of runs to stretch and then tries
 * TryExpandWithKashidas. That method gathers Arabic insertion points through CollectKashidaPoints
 * into the shared BreakPositions and LineBreaks lists, inserts extender glyphs, and logs each
 * insertion in Segments as a KashidaRecord. If the kashidas do not fill the line, JustifyRuns
 * spreads what is left according to extensionStrategy, keeping width, remaining and each run's
 * Length in step with every advance change; most paths end by calling bd. RemoveKashidas later
 * uses the Segments log to unlink the inserted glyphs.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{

	public partial class TextLayout
	{
		/// <summary>
		/// Stretches runs so that width grows toward boxWidth; width is passed by ref and rises
		/// with every bit of space added. It returns with nothing changed in several cases: the gap
		/// is below MaxHeight, the line has no non-whitespace content, the last tab is aligned or
		/// ends the range, or, for the two Excel strategies, no gap is found. ellipsis only changes
		/// the divisor used by the Excel strategies.
		/// </summary>
		void JustifyRuns(GlyphRun[] runs, ref float width, float boxWidth, bool ellipsis)
		{
			float remaining = boxWidth - width;
			// threshold is used throughout as the smallest amount worth distributing, and as the
			// guard that keeps divisions away from near-zero totals.
			float threshold = MaxHeight;
			if (remaining < threshold)
			{
				return;
			}

			CodePointFlags[] codePointFlags = CodePointFlagValues;
			TextFormat[] formats = CodePointFormats;
			int runCount = runs.Length;

			bool rightToLeft = isRightToLeft;

			int firstIndex = 0;
			int lastIndex = runCount - 1;

			bool hasAdvance = false;
			bool hasContent = false;

			// Scans backward. It trims trailing runs that have no advancing glyph from lastIndex,
			// looks for non-whitespace content, and stops at the last tab so that only the runs
			// after it are justified.
			for (int i = lastIndex; i >= 0; --i)
			{
				GlyphRun run = runs[i];

				if (run.InlineObject != null)
				{
					// An inline object longer than threshold counts as content.
					if (run.Length > threshold)
					{
						hasAdvance = true;
						hasContent = true;
					}
				}
				else
				{
					if (run.IsTab)
					{
						// A tab that carries alignment, or a tab that is the last remaining run,
						// leaves nothing to justify.
						if (run.TabWithAlignment || i == lastIndex)
						{
							return;
						}
						firstIndex = i + 1;
						break;
					}

					// Once content has been found, glyphs are no longer scanned, but the loop
					// keeps going to look for a tab.
					if (!hasContent)
					{
						GlyphInfo glyph = run.FirstGlyph;
						int glyphCount = run.GlyphCount;

						for (int j = 0; j < glyphCount; ++j)
						{
							if (glyph.GlyphAdvance > 0)
							{
								hasAdvance = true;
								if ((codePointFlags[glyph.CodePointIndex] & GrapeCity.Documents.Text.CodePointFlags.Whitespace) == 0)
								{
									hasContent = true;
									break;
								}
							}
							glyph = glyph.NextGlyph;
						}

						// hasAdvance stays true once set. Trimming therefore stops at the first
						// run, from the end, that has any advancing glyph, even if that glyph is
						// whitespace.
						if (!hasAdvance)
						{
							lastIndex = i - 1;
						}
					}
				}
			}

			if (!hasContent)
			{
				return;
			}

			GlyphRun firstRun = runs[firstIndex];
			// offsetPrev is the first run's Offset, minus its Length when the run's direction
			// differs from the paragraph's; it is handed to bd on each exit below.
			float offsetPrev = firstRun.Offset;
			if (firstRun.RightToLeft != isRightToLeft)
			{
				offsetPrev -= firstRun.Length;
			}

			// Kashida insertion always runs first. Even when it returns false it may already have
			// changed width, remaining and the runs, and the strategies below then work with the
			// gap that is left.
			if (TryExpandWithKashidas(runs, firstIndex, ref remaining, ref width))
			{
				bd(runs, firstIndex, offsetPrev);
				return;
			}

			float totalKanjiWidthPrev = 0.0f;
			float deltaWidth;
			TextExtensionStrategy strategy = extensionStrategy;

			// None and Normal use up to three phases: stretch whitespace, spread the remaining gap
			// between clusters by average character width, and, if whitespace was stretched,
			// spread whitespace once more with the final gap.
			if (strategy == TextExtensionStrategy.None || strategy == TextExtensionStrategy.Normal)
			{
				// Sums the width (format ac times advance) of each whitespace glyph that is the
				// first advancing glyph after a grapheme start, and takes it out of its run's
				// Length so it can be added back at its new size.
				for (int i = firstIndex; i <= lastIndex; ++i)
				{
					GlyphRun run = runs[i];
					if (run.InlineObject != null)
					{
						continue;
					}

					GlyphInfo glyph = run.FirstGlyph;
					int glyphCount = run.GlyphCount;

					float kanjiWidthPrev = 0.0f;
					bool isClusterStart = false;

					for (int j = 0; j < glyphCount; ++j)
					{
						CodePointFlags flags = codePointFlags[glyph.CodePointIndex];
						if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
						{
							isClusterStart = true;
						}

						if (glyph.GlyphAdvance > 0 & isClusterStart)
						{
							if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
							{
								kanjiWidthPrev += formats[glyph.CodePointIndex].ac * glyph.GlyphAdvance;
							}
							isClusterStart = false;
						}

						glyph = glyph.NextGlyph;
					}

					run.Length -= kanjiWidthPrev;
					totalKanjiWidthPrev += kanjiWidthPrev;
				}

				// distribute excess space between word spaces
				deltaWidth = 0.0f;

				// canNotJustify becomes false only when there was whitespace to stretch, and that
				// enables the final pass.
				bool canNotJustify = true;

				if (totalKanjiWidthPrev > 0)
				{
					canNotJustify = false;
					width -= totalKanjiWidthPrev;
					// The target for all whitespace is its natural width plus the gap, capped at
					// (maxExpansionRatio + 1) times the natural width. Example: gap 6, whitespace
					// 10, ratio 0.5 gives min(16, 15) = 15.
					remaining = Math.Min(remaining + totalKanjiWidthPrev, (maxExpansionRatio + 1) * totalKanjiWidthPrev);
					for (int i = firstIndex; i <= lastIndex; ++i)
					{
						GlyphRun run = runs[i];
						if (run.InlineObject != null)
						{
							continue;
						}

						GlyphInfo glyph = run.FirstGlyph;
						int glyphCount = run.GlyphCount;

						float kanjiWidth = 0.0f;
						bool isClusterStart = false;

						for (int j = 0; j < glyphCount; ++j)
						{
							CodePointFlags flags = codePointFlags[glyph.CodePointIndex];
							if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								isClusterStart = true;
							}

							if (glyph.GlyphAdvance > 0 & isClusterStart)
							{
								if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
								{
									float charWidth = formats[glyph.CodePointIndex].ac;
									int glyphAdvance = glyph.GlyphAdvance;

									if (totalKanjiWidthPrev >= threshold)
									{
										// Running share: each whitespace glyph gets remaining
										// times its part of the whitespace not yet processed, and
										// both totals shrink afterwards, so rounding carries into
										// later glyphs. Example: two spaces of advance 500, ac
										// 0.01 (total 10), remaining 16: the first becomes
										// 16*500/10 = 800 (width 8), leaving 8 over 5, so the
										// second also becomes 800.
										glyph.GlyphAdvance = (int)((remaining * glyphAdvance) / totalKanjiWidthPrev + 0.5f);
									}

									totalKanjiWidthPrev -= charWidth * glyphAdvance;
									charWidth *= glyph.GlyphAdvance;
									remaining -= charWidth;
									kanjiWidth += charWidth;

								}
								isClusterStart = false;
							}
							glyph = glyph.NextGlyph;
						}

						run.Length += kanjiWidth;
						deltaWidth += kanjiWidth;
					}
					width += deltaWidth;
				}

				// The gap is recomputed from the box, so the expansion cap above no longer limits
				// the later phases.
				remaining = boxWidth - width;
				if (remaining < threshold)
				{
					bd(runs, firstIndex, offsetPrev);
					return;
				}

				// very very rough justification based only on average character width
				totalKanjiWidthPrev = 0.0f;
				float totalKanjiWidth = 0.0f;
				// Counts slots of the font's AvgCharWidth. Each qualifying cluster start after the
				// first in a run adds one slot before it. The slot after the run's last cluster is
				// halved for the first and last runs and dropped when the range holds a single
				// run. Horizontal and vertical slots are summed separately into
				// totalKanjiWidthPrev and totalKanjiWidth, scaled by the run format's ac.
				for (int i = firstIndex; i <= lastIndex; ++i)
				{
					GlyphRun run = runs[i];
					if (run.InlineObject != null)
					{
						continue;
					}

					GlyphInfo glyph = run.FirstGlyph;
					int avgCharWidth = run.Format.Font.AvgCharWidth;
					int glyphCount = run.GlyphCount;

					int spaceCountPrev = 0;
					int spaceCount = 0;
					int verticalSpaceCountPrevious = 0;
					int verticalSpaceCount = 0;
					bool isClusterStart = false;

					for (int j = 0; j < glyphCount; ++j)
					{
						CodePointFlags flags = codePointFlags[glyph.CodePointIndex];

						// A cluster qualifies when it has positive advance and is either not
						// Arabic or is emulated upright, so upright-less Arabic clusters get no
						// slot.
						bool isRightToLeftGlyph = glyph.GlyphAdvance > 0 && ((flags & GrapeCity.Documents.Text.CodePointFlags.Arabic) == 0 || glyph.EmulatedUpright);

						if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
						{
							isClusterStart = true;
						}

						if (isRightToLeftGlyph & isClusterStart)
						{
							spaceCountPrev += spaceCount;
							verticalSpaceCountPrevious += verticalSpaceCount;

							if (glyph.Vertical)
							{
								verticalSpaceCount = avgCharWidth;
								spaceCount = 0;
							}
							else
							{
								spaceCount = avgCharWidth;
								verticalSpaceCount = 0;
							}
							isClusterStart = false;
						}
						glyph = glyph.NextGlyph;
					}

					if (firstIndex == lastIndex)
					{
						spaceCount = 0;
						verticalSpaceCount = 0;
					}
					else if (i == firstIndex || i == lastIndex)
					{
						spaceCount /= 2;
						verticalSpaceCount /= 2;
					}

					float charWidth2 = run.Format.ac;

					totalKanjiWidthPrev += (spaceCountPrev + spaceCount) * charWidth2;
					totalKanjiWidth += (verticalSpaceCountPrevious + verticalSpaceCount) * charWidth2;
				}

				float totalWordSpaceWidth = totalKanjiWidthPrev + totalKanjiWidth;

				if (totalWordSpaceWidth >= threshold)
				{
					float deltaWidth2 = remaining;
					// The horizontal pool gets its proportional share of the gap, capped at
					// maxCompressionRatio times its slot width; deltaWidth2 keeps the rest for
					// vertical slots. Example: gap 12, horizontal 6, vertical 2, ratio 1:
					// horizontal min(9, 6) = 6, vertical 6.
					remaining = Math.Min(remaining * totalKanjiWidthPrev / totalWordSpaceWidth, totalKanjiWidthPrev * maxCompressionRatio);
					deltaWidth2 -= remaining;

					deltaWidth = 0.0f;

					for (int i = firstIndex; i <= lastIndex; ++i)
					{
						GlyphRun run = runs[i];
						if (run.InlineObject != null)
						{
							continue;
						}

						GlyphInfo glyph = run.FirstGlyph;
						GlyphInfo prevGlyph = null;
						int avgCharWidth = run.Format.Font.AvgCharWidth;

						int glyphCount = run.GlyphCount;

						float charWidth = run.Format.ac;
						bool useVertical = run.Vertical;
						bool spaceOnPrev = false;
						bool spaceOnCurrent = false;
						bool isClusterStart = false;

						for (int j = 0; j < glyphCount; ++j)
						{
							CodePointFlags flags = codePointFlags[glyph.CodePointIndex];

							bool isRightToLeftGlyph = glyph.GlyphAdvance > 0 && ((flags & GrapeCity.Documents.Text.CodePointFlags.Arabic) == 0 || glyph.EmulatedUpright);

							if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								// prevGlyph is the last glyph of the previous cluster, and the
								// space between the two clusters is added to its advance.
								prevGlyph = glyph.PrevGlyph;
								isClusterStart = true;
							}
							if (isRightToLeftGlyph && isClusterStart)
							{
								// spaceOnCurrent means the previous cluster was horizontal and
								// draws on the horizontal pool; spaceOnPrev means it was vertical.
								// Both use the same running share as the whitespace pass, weighted
								// by AvgCharWidth.
								if (spaceOnPrev || spaceOnCurrent)
								{
									float currentWidth;
									currentWidth = spaceOnCurrent ? totalKanjiWidthPrev : totalKanjiWidth;
									float remainWidth = spaceOnCurrent ? remaining : deltaWidth2;
									if (currentWidth >= threshold)
									{
										float cw = charWidth;
										int spaceDelta = (int)(((remainWidth) * avgCharWidth / currentWidth) + 0.5f);
										currentWidth -= (cw * avgCharWidth);
										cw *= spaceDelta;

										remainWidth -= cw;

										prevGlyph.GlyphAdvance += spaceDelta;

										run.Length += cw;
										deltaWidth += cw;
									}
									if (spaceOnCurrent)
									{
										totalKanjiWidthPrev = currentWidth;
										remaining = remainWidth;
									}
									else
									{
										totalKanjiWidth = currentWidth;
										deltaWidth2 = remainWidth;
									}
								}
								spaceOnPrev = glyph.Vertical;
								spaceOnCurrent = !spaceOnPrev;
								isClusterStart = false;
							}
							glyph = glyph.NextGlyph;
						}

						// The slot after the run's last cluster goes on the run's LastGlyph
						// advance, using whichever pool that last cluster belongs to.
						if (firstIndex != lastIndex && (spaceOnPrev || spaceOnCurrent))
						{
							float currentWidth;
							currentWidth = spaceOnCurrent ? totalKanjiWidthPrev : totalKanjiWidth;
							float remainWidth = spaceOnCurrent ? remaining : deltaWidth2;
							if (currentWidth >= threshold)
							{
								float cw = charWidth;
								// Edge runs get half a slot. Moving every glyph by the delta puts
								// the added space before the glyphs instead of after them; whether
								// that happens depends on run position, paragraph direction, run
								// direction and verticality.
								if (i == firstIndex || i == lastIndex)
								{
									avgCharWidth = avgCharWidth / 2;
									int spaceDelta = (int)(((remainWidth) * avgCharWidth / currentWidth) + 0.5f);
									currentWidth -= (cw * avgCharWidth);

									cw *= spaceDelta;

									remainWidth -= cw;

									run.LastGlyph.GlyphAdvance += spaceDelta;
									if (useVertical || !run.RightToLeft)
									{
										if ((i == firstIndex && rightToLeft) || (i == lastIndex && !rightToLeft))
										{
											glyph = run.FirstGlyph;
											for (int j = 0; j < glyphCount; ++j)
											{
												if (useVertical)
												{
													glyph.YPlacement += spaceDelta;
												}
												else
												{
													glyph.XPlacement += spaceDelta;
												}
												glyph = glyph.NextGlyph;
											}
										}
									}
									else if ((i == firstIndex && !rightToLeft) || (i == lastIndex && rightToLeft))
									{
										glyph = run.FirstGlyph;
										for (int j = 0; j < glyphCount; ++j)
										{
											glyph.XPlacement += spaceDelta;
											glyph = glyph.NextGlyph;
										}
									}
								}
								else
								{
									// Interior runs get a full slot. The advance grows by
									// spaceDelta and the glyphs move by half of it (integer
									// division), so the content sits centred in the added space.
									int spaceDelta = (int)(((remainWidth) * avgCharWidth / currentWidth) + 0.5f);
									currentWidth -= (cw * avgCharWidth);

									cw *= spaceDelta;

									remainWidth -= cw;

									run.LastGlyph.GlyphAdvance += spaceDelta;
									spaceDelta /= 2;
									glyph = run.FirstGlyph;
									for (int j = 0; j < glyphCount; ++j)
									{
										if (useVertical)
										{
											glyph.YPlacement += spaceDelta;
										}
										else
										{
											glyph.XPlacement += spaceDelta;
										}
										glyph = glyph.NextGlyph;
									}
								}
								run.Length += cw;
								deltaWidth += cw;
							}
							if (spaceOnCurrent)
							{
								totalKanjiWidthPrev = currentWidth;
								remaining = remainWidth;
							}
							else
							{
								totalKanjiWidth = currentWidth;
								deltaWidth2 = remainWidth;
							}
						}
					}
					width += deltaWidth;
					// When the slot pass has closed the gap to below threshold, the whitespace
					// re-spread is skipped.
					remaining = boxWidth - width;
					if (remaining < threshold)
					{
						bd(runs, firstIndex, offsetPrev);
						return;
					}
				}
				// Repeats the whitespace stretch without the expansion cap. Whatever gap is still
				// left, plus the current whitespace width, is spread again over the whitespace
				// glyphs.
				if (!canNotJustify)
				{
					// remove blank

					totalKanjiWidthPrev = 0.0f;
					for (int i = firstIndex; i <= lastIndex; ++i)
					{
						GlyphRun run = runs[i];
						if (run.InlineObject != null)
						{
							continue;
						}
						GlyphInfo glyph = run.FirstGlyph;
						int glyphCount = run.GlyphCount;

						float kanjiWidth = 0.0f;
						bool isClusterStart = false;

						for (int j = 0; j < glyphCount; ++j)
						{
							CodePointFlags flags = codePointFlags[glyph.CodePointIndex];
							if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								isClusterStart = true;
							}

							if (glyph.GlyphAdvance > 0 & isClusterStart)
							{
								if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
								{
									kanjiWidth += formats[glyph.CodePointIndex].ac * glyph.GlyphAdvance;
								}
								isClusterStart = false;
							}

							glyph = glyph.NextGlyph;
						}

						run.Length -= kanjiWidth;
						totalKanjiWidthPrev += kanjiWidth;
					}


					width -= totalKanjiWidthPrev;
					remaining += totalKanjiWidthPrev;

					deltaWidth = 0.0f;
					for (int i = firstIndex; i <= lastIndex; ++i)
					{
						GlyphRun run = runs[i];
						if (run.InlineObject != null)
						{
							continue;

						}

						GlyphInfo glyph = run.FirstGlyph;
						int glyphCount = run.GlyphCount;

						float kanjiWidth = 0.0f;
						bool isClusterStart = false;

						for (int j = 0; j < glyphCount; ++j)
						{
							CodePointFlags flags = codePointFlags[glyph.CodePointIndex];
							if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								isClusterStart = true;
							}

							if (glyph.GlyphAdvance > 0 & isClusterStart)
							{
								if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
								{
									float charWidth = formats[glyph.CodePointIndex].ac;
									int glyphAdvance = glyph.GlyphAdvance;

									if (totalKanjiWidthPrev >= threshold)
									{
										glyph.GlyphAdvance = (int)((remaining * glyphAdvance) / totalKanjiWidthPrev + 0.5f);
									}

									totalKanjiWidthPrev -= charWidth * glyphAdvance;
									charWidth *= glyph.GlyphAdvance;
									remaining -= charWidth;
									kanjiWidth += charWidth;
								}
								isClusterStart = false;
							}
							glyph = glyph.NextGlyph;
						}
						run.Length += kanjiWidth;
						deltaWidth += kanjiWidth;
					}
					width += deltaWidth;
				}
			}
			else if (strategy == TextExtensionStrategy.Excel)
			{
				// Excel counts gaps: each whitespace sequence followed by a non-whitespace
				// cluster, or by an inline object longer than threshold. Trailing whitespace is
				// not counted.
				int validSpaceCount = 0;
				bool isWhiteSpace = false;
				for (int i = firstIndex; i <= lastIndex; ++i)
				{
					GlyphRun run = runs[i];
					if (run.InlineObject != null)
					{
						if (run.Length > threshold & isWhiteSpace)
						{
							isWhiteSpace = false;
							validSpaceCount++;
						}
					}
					else
					{
						// Glyphs are walked from FirstGlyph when the run's direction matches the
						// paragraph's and from LastGlyph otherwise; vertical runs count as not
						// right-to-left.
						bool isForward = (!run.Vertical && run.RightToLeft) == rightToLeft;
						GlyphInfo glyph = isForward ? run.FirstGlyph : run.LastGlyph;
						for (int j = run.GlyphCount, k = 0; k < j; ++k)
						{
							CodePointFlags cpf = codePointFlags[glyph.CodePointIndex];
							if (glyph.GlyphAdvance > 0 && (cpf & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								if ((cpf & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
								{
									isWhiteSpace = true;
								}
								else if (isWhiteSpace)
								{
									isWhiteSpace = false;
									validSpaceCount++;
								}
							}
							glyph = isForward ? glyph.NextGlyph : glyph.PrevGlyph;
						}
					}
				}

				if (validSpaceCount == 0)
				{
					return;
				}

				if (ellipsis)
				{
					// With an ellipsis the divisor starts two higher, so the gaps together receive
					// less than the whole gap. Example: one gap, remaining 30, ac 0.01: divisor 3
					// gives spaceDelta 1000, which is width 10.
					validSpaceCount += 2;
				}

				GlyphRun whiteRun = null;
				GlyphInfo whiteGlyph = null;
				isWhiteSpace = false;

				for (int i = firstIndex; i <= lastIndex; ++i)
				{
					GlyphRun run = runs[i];
					if (run.InlineObject != null)
					{
						if (run.Length > threshold & isWhiteSpace)
						{
							float cw = whiteRun.Format.ac;
							// Each gap takes remaining divided by the number of gaps still left,
							// in advance units. remaining and the count both shrink, so rounding
							// carries forward and, without an ellipsis, the last gap takes the
							// rest.
							int spaceDelta = (int)((remaining / (cw * validSpaceCount)) + 0.5f);

							whiteGlyph.GlyphAdvance += spaceDelta;
							cw *= spaceDelta;
							whiteRun.Length += cw;
							width += cw;
							remaining -= cw;

							isWhiteSpace = false;
							--validSpaceCount;
						}
					}
					else
					{
						run.f();
						bool isForward = (!run.Vertical && run.RightToLeft) == rightToLeft;
						GlyphInfo glyph = isForward ? run.FirstGlyph : run.LastGlyph;

						int glyphCount = run.GlyphCount;
						for (int j = 0; j < glyphCount; ++j)
						{
							CodePointFlags cpf = codePointFlags[glyph.CodePointIndex];
							if (glyph.GlyphAdvance > 0 && (cpf & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								if ((cpf & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
								{
									whiteRun = run;
									// whiteGlyph is overwritten by each whitespace cluster, so the
									// space lands on the last whitespace glyph before the content.
									whiteGlyph = glyph;
									isWhiteSpace = true;
								}
								else if (isWhiteSpace)
								{
									float cw = whiteRun.Format.ac;
									int spaceDelta = (int)((remaining / (cw * validSpaceCount)) + 0.5f);
									whiteGlyph.GlyphAdvance += spaceDelta;
									cw *= spaceDelta;
									whiteRun.Length += cw;
									width += cw;
									remaining -= cw;
									isWhiteSpace = false;
									--validSpaceCount;
								}
							}
							glyph = isForward ? glyph.NextGlyph : glyph.PrevGlyph;
						}
					}
				}
			}
			else if (strategy == TextExtensionStrategy.EastAsianExcel)
			{
				// EastAsianExcel counts a point in two cases. One is before a horizontal cluster
				// or inline object that follows whitespace or a vertical glyph. The other is
				// before a vertical glyph that follows whitespace, a horizontal element or another
				// vertical glyph. Two adjacent horizontal clusters get no point.
				int expansionCount = 0;
				bool isWhiteSpace = false;
				bool isKanji = false;
				bool isTatekanji = false;
				for (int i = firstIndex; i <= lastIndex; ++i)
				{
					GlyphRun run = runs[i];
					if (run.InlineObject != null)
					{
						if (run.Length > threshold)
						{
							if (isWhiteSpace | isTatekanji)
							{
								expansionCount++;
							}
							isWhiteSpace = false;
							isKanji = true;
							isTatekanji = false;
						}
					}
					else
					{
						bool isForward = (!run.Vertical && run.RightToLeft) == rightToLeft;
						GlyphInfo glyph = isForward ? run.FirstGlyph : run.LastGlyph;
						for (int j = run.GlyphCount, k = 0; k < j; ++k)
						{
							CodePointFlags cpf = codePointFlags[glyph.CodePointIndex];
							if (glyph.GlyphAdvance > 0 && (cpf & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								if ((cpf & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
								{
									isWhiteSpace = true;
									isKanji = false;
									isTatekanji = false;
								}
								else if (glyph.Vertical)
								{
									if (isWhiteSpace | isKanji | isTatekanji)
									{
										expansionCount++;
									}
									isWhiteSpace = false;
									isKanji = false;
									isTatekanji = true;
								}
								else
								{
									if (isWhiteSpace | isTatekanji)
									{
										expansionCount++;
									}
									isWhiteSpace = false;
									isKanji = true;
									isTatekanji = false;
								}
							}
							glyph = isForward ? glyph.NextGlyph : glyph.PrevGlyph;
						}
					}
				}
				if (expansionCount == 0)
				{
					return;
				}
				if (ellipsis)
				{
					expansionCount += 2;
				}
				// The second pass adds each point's share to the glyph remembered for the element
				// before it, with the same running division as the Excel strategy.
				GlyphRun whiteRun = null;
				GlyphInfo whiteGlyph = null;
				GlyphRun tatekanjiRun = null;
				GlyphInfo tatekanjiGlyph = null;
				GlyphRun kanjiRun = null;
				GlyphInfo kanjiGlyph = null;
				isWhiteSpace = false;
				isKanji = false;
				isTatekanji = false;
				for (int i = firstIndex; i <= lastIndex; ++i)
				{
					GlyphRun run = runs[i];
					if (run.InlineObject != null)
					{
						if (run.Length > threshold)
						{
							if (isWhiteSpace)
							{
								isTatekanji = false;
								float cw = whiteRun.Format.ac;
								int spaceDelta = (int)((remaining / (cw * expansionCount)) + 0.5f);
								whiteGlyph.GlyphAdvance += spaceDelta;
								cw *= spaceDelta;
								whiteRun.Length += cw;
								width += cw;
								remaining -= cw;
								isWhiteSpace = false;
								--expansionCount;
							}
							else if (isTatekanji)
							{
								float cw = tatekanjiRun.Format.ac;
								int spaceDelta = (int)((remaining / (cw * expansionCount)) + 0.5f);
								tatekanjiGlyph.GlyphAdvance += spaceDelta;
								// For a vertical predecessor the placement also moves by the
								// delta: Y when its run is vertical in a right-to-left paragraph,
								// X when a horizontal run's direction differs from the
								// paragraph's.
								if (tatekanjiRun.Vertical)
								{
									if (rightToLeft)
									{
										tatekanjiGlyph.YPlacement += spaceDelta;
									}
								}
								else if (tatekanjiRun.RightToLeft != rightToLeft)
								{
									tatekanjiGlyph.XPlacement += spaceDelta;
								}
								cw *= spaceDelta;
								tatekanjiRun.Length += cw;
								width += cw;
								remaining -= cw;
								isTatekanji = false;
								--expansionCount;
							}
							if (run.Format.aa)
							{
								run.g();
							}
							kanjiRun = run;
							kanjiGlyph = null;
							isKanji = true;
						}
					}
					else
					{
						run.f();
						bool isForward = (!run.Vertical && run.RightToLeft) == rightToLeft;
						GlyphInfo glyph = isForward ? run.FirstGlyph : run.LastGlyph;

						int glyphCount = run.GlyphCount;
						for (int j = 0; j < glyphCount; ++j)
						{
							CodePointFlags cpf = codePointFlags[glyph.CodePointIndex];
							if (glyph.GlyphAdvance > 0 && (cpf & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
							{
								if ((cpf & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
								{
									whiteRun = run;
									whiteGlyph = glyph;
									isWhiteSpace = true;
									isKanji = false;
									isTatekanji = false;
								}
								else if (glyph.Vertical)
								{
									if (isWhiteSpace)
									{
										float cw = whiteRun.Format.ac;
										int spaceDelta = (int)((remaining / (cw * expansionCount)) + 0.5f);
										whiteGlyph.GlyphAdvance += spaceDelta;
										cw *= spaceDelta;
										whiteRun.Length += cw;
										width += cw;
										remaining -= cw;
										isWhiteSpace = false;
										--expansionCount;
									}
									else if (isTatekanji)
									{
										float cw = tatekanjiRun.Format.ac;
										int spaceDelta = (int)((remaining / (cw * expansionCount)) + 0.5f);
										tatekanjiGlyph.GlyphAdvance += spaceDelta;
										if (tatekanjiRun.Vertical)
										{
											if (rightToLeft)
											{
												tatekanjiGlyph.YPlacement += spaceDelta;
											}
										}
										else if (tatekanjiRun.RightToLeft != rightToLeft)
										{
											tatekanjiGlyph.XPlacement += spaceDelta;
										}
										cw *= spaceDelta;
										tatekanjiRun.Length += cw;
										width += cw;
										remaining -= cw;
										isTatekanji = false;
										--expansionCount;
									}
									else if (isKanji)
									{
										float cw = kanjiRun.Format.ac;
										// When the preceding horizontal element was an inline
										// object, kanjiGlyph is null. Its share is then added to
										// that run's Length as plain width, without changing any
										// glyph.
										if (kanjiGlyph == null)
										{
											cw = remaining / expansionCount;
										}
										else
										{
											int spaceDelta = (int)((remaining / (cw * expansionCount)) + 0.5f);
											kanjiGlyph.GlyphAdvance += spaceDelta;
											if (kanjiRun.Vertical)
											{
												if (rightToLeft)
												{
													kanjiGlyph.YPlacement += spaceDelta;
												}
											}
											else if (kanjiRun.RightToLeft != rightToLeft)
											{
												kanjiGlyph.XPlacement += spaceDelta;
											}
											cw *= spaceDelta;
										}
										kanjiRun.Length += cw;
										width += cw;
										remaining -= cw;
										isKanji = false;
										--expansionCount;
									}
									if (run.Format.aa)
									{
										run.h();
									}
									tatekanjiRun = run;
									tatekanjiGlyph = glyph;
									isTatekanji = true;
								}
								else
								{
									if (isWhiteSpace)
									{
										float cw = whiteRun.Format.ac;
										int spaceDelta = (int)((remaining / (cw * expansionCount)) + 0.5f);
										whiteGlyph.GlyphAdvance += spaceDelta;
										cw *= spaceDelta;
										whiteRun.Length += cw;
										width += cw;
										remaining -= cw;
										isWhiteSpace = false;
										--expansionCount;
									}
									else if (isTatekanji)
									{
										float cw = tatekanjiRun.Format.ac;
										int spaceDelta = (int)((remaining / (cw * expansionCount)) + 0.5f);
										tatekanjiGlyph.GlyphAdvance += spaceDelta;
										if (tatekanjiRun.Vertical)
										{
											if (rightToLeft)
											{
												tatekanjiGlyph.YPlacement += spaceDelta;
											}
										}
										else if (tatekanjiRun.RightToLeft != rightToLeft)
										{
											tatekanjiGlyph.XPlacement += spaceDelta;
										}
										cw *= spaceDelta;
										tatekanjiRun.Length += cw;
										width += cw;
										remaining -= cw;
										isTatekanji = false;
										--expansionCount;
									}
									if (run.Format.aa)
									{
										run.g();
									}
									kanjiRun = run;
									kanjiGlyph = glyph;
									isKanji = true;
								}
							}
							glyph = isForward ? glyph.NextGlyph : glyph.PrevGlyph;
						}
					}
				}
			}

			bd(runs, firstIndex, offsetPrev);
		}

		/// <summary>
		/// Undoes the insertions logged in Segments, newest first. For each record, the Count
		/// glyphs linked just before glyphs[GlyphIndex] are unlinked and ChangeCount drops by
		/// Count. The list is cleared afterwards, so a second call does nothing.
		/// </summary>
		void RemoveKashidas()
		{
			List<KashidaRecord> list = Segments;
			if (list != null && list.Count > 0)
			{
				GlyphInfo[] glyphs = Glyphs;
				for (int i = list.Count - 1; i >= 0; --i)
				{
					KashidaRecord info = list[i];

					GlyphInfo befor = glyphs[info.GlyphIndex];
					GlyphInfo before = befor.PrevGlyph;
					// before steps back Count times from the glyph right before befor, ending on
					// the glyph ahead of the removed ones. Example: with chain A,k1,k2,B and Count
					// 2, before moves from k2 to k1 to A, and A is then linked straight to B.
					for (int j = 0; j < info.Count; ++j)
					{
						before = before.PrevGlyph;
					}
					befor.PrevGlyph = before;
					before.NextGlyph = befor;


					ChangeCount -= info.Count;
				}

				list.Clear();
			}
		}

		/// <summary>
		/// Returns true only when the gap left is below MaxHeight. On false, any kashidas already
		/// inserted stay in place, and width, remaining and the affected runs reflect them.
		/// </summary>
		bool TryExpandWithKashidas(GlyphRun[] runs, int firstNonZeroRunIndex, ref float remaining, ref float width)
		{
			TextFormat[] formats = CodePointFormats;
			CodePointFlags[] flags = CodePointFlagValues;
			bool isVertical = IsVertical2;

			// BreakPositions holds code point positions, and LineBreaks holds the price
			// CollectKashidaPoints gave each one (lower is preferred); the two lists are kept
			// parallel.
			if (BreakPositions == null)
			{
				BreakPositions = new List<int>();
				LineBreaks = new List<int>();
			}
			else
			{
				BreakPositions.Clear();
				LineBreaks.Clear();
			}

			int i = firstNonZeroRunIndex;
			int n = runs.Length;

			int expandableCount = 0;
			float expandableSumWidth = 0.0f;
			float nonExpandableSumWidth = 0.0f;

			while (i < n)
			{
				GlyphRun run = runs[i];
				++i;

				// Ellipsis runs are never stretched, but their length still counts in the Arabic
				// proportion.
				if (run.IsEllipsis)
				{
					nonExpandableSumWidth += run.Length;
					continue;
				}

				int end = run.CodePointIndex + run.CodePointCount;

				// Runs whose code point ranges follow each other are merged into one span, so a
				// word split across runs is walked once; i already points past them.
				while (i < n)
				{
					GlyphRun nextRun = runs[i];
					if (nextRun.CodePointIndex != end)
					{
						break;
					}
					end = nextRun.CodePointIndex + nextRun.CodePointCount;
					++i;
				}

				InlineObject inlineObject = run.InlineObject;

				if (inlineObject != null)
				{
					if (run.Vertical)
					{
						nonExpandableSumWidth += inlineObject.Height;
					}
					else
					{
						nonExpandableSumWidth += inlineObject.Width;
					}
					continue;
				}

				// Glyphs is indexed by code point. stopGlyph is the first cluster start after the
				// glyph of the span's last code point, or null at the end of the list.
				GlyphInfo stopGlyph = Glyphs[end - 1].NextGlyph;
				while (stopGlyph != null && !stopGlyph.ClusterStart)
				{
					stopGlyph = stopGlyph.NextGlyph;
				}

				GlyphInfo glyph = run.FirstGlyph;

				GlyphInfo beginOf = null;

				do
				{
					int start = glyph.CodePointIndex;
					TextFormat format = formats[start];
					int totalAdvance = 0;

					// A cluster is expandable when its first code point is Arabic, unless the text
					// is vertical and the glyph is emulated upright.
					bool isArabic = (flags[start] & GrapeCity.Documents.Text.CodePointFlags.Arabic) != 0 && (!isVertical || !glyph.EmulatedUpright);

					do
					{
						if (!isArabic)
						{
							beginOf = null;
						}
						else
						{
							// A glyph flagged XL opens a candidate span and the next glyph flagged
							// XR closes it. The span is passed on only when format.y returns
							// extender glyphs for the arab tag, and non-Arabic clusters clear any
							// open span.
							switch (glyph.Flags & GlyphFlags.XM)
							{
								case GlyphFlags.XR:
									if (beginOf != null && format.y.GetExtenderGlyphs(ScriptTag.arab) != null)
									{
										CollectKashidaPoints(beginOf, glyph);
									}
									beginOf = null;
									break;
								case GlyphFlags.XL:
									beginOf = glyph;
									break;
							}
						}

						totalAdvance += glyph.GlyphAdvance;
						glyph = glyph.NextGlyph;
					} while (glyph != null && !glyph.ClusterStart);

					if (totalAdvance > 0)
					{
						if (!isArabic)
						{
							nonExpandableSumWidth += format.ac * totalAdvance;
						}
						else
						{
							expandableSumWidth += format.ac * totalAdvance;
						}
					}
				} while (glyph != stopGlyph);

				// Prunes the candidates added for this span. Walking backward over neighbouring
				// pairs, two candidates with a WordStart strictly between them are both kept.
				// Otherwise the one with the higher price is removed, and on a tie the earlier one
				// goes. Example: price 3 at 10 and price 1 at 12 in one word removes 10.
				int pc = BreakPositions.Count;
				int newPc = pc - expandableCount;
				pc--;
				if (newPc > 0)
				{
					int prevWordPos = BreakPositions[pc];
					int prevLevel = LineBreaks[pc];
					for (int k = pc - 1; k >= expandableCount; --k)
					{
						int wordPos = BreakPositions[k];
						int wordLevel = LineBreaks[k];

						bool inverse = false;
						for (int x = wordPos + 1; x < prevWordPos; ++x)
						{
							if ((flags[x] & GrapeCity.Documents.Text.CodePointFlags.WordStart) != 0)
							{
								inverse = true;
								break;
							}
						}

						if (inverse)
						{
							prevWordPos = wordPos;
							prevLevel = wordLevel;
						}
						else if (prevLevel <= wordLevel)
						{
							BreakPositions.RemoveAt(k);
							LineBreaks.RemoveAt(k);
						}
						else
						{
							BreakPositions.RemoveAt(k + 1);
							LineBreaks.RemoveAt(k + 1);
							prevWordPos = wordPos;
							prevLevel = wordLevel;
						}
					}
					// Candidates up to expandableCount are settled, so later spans never compare
					// against them.
					expandableCount = BreakPositions.Count;
				}
			}

			int pointCount = BreakPositions.Count;
			if (pointCount == 0)
			{
				return false;
			}

			// The Arabic share of the gap is proportional to Arabic width. Example: remaining 20,
			// expandable 30, other 70 gives 6.
			float expandableWidth = (remaining * expandableSumWidth) / (expandableSumWidth + nonExpandableSumWidth);

			List<KashidaRecord> info = Segments;
			if (info == null)
			{
				info = new List<KashidaRecord>();
				Segments = info;
			}

			// distribute kashidas

			int runIndex = firstNonZeroRunIndex;

			for (int k = 0; k < pointCount; ++k)
			{
				// pos is the code point before the break. CollectKashidaPoints only recorded
				// breaks whose preceding format returns extender glyphs, so kashidaGlyphs comes
				// from a format that was checked.
				int pos = BreakPositions[k] - 1;

				TextFormat format = formats[pos];
				// Each point's budget, in advance units, is the width left divided evenly among
				// the points not yet filled, so shortfalls at earlier points pass on. Example:
				// expandableWidth 6, ac 0.01, three points gives 200.
				int remainCount = (int)(expandableWidth / (format.ac * (pointCount - k)));

				HorizontalMetricsTable metrics = format.y.cd;
				ushort[] kashidaGlyphs = format.y.GetExtenderGlyphs(ScriptTag.arab);
				int kashidaCount = kashidaGlyphs.Length;

				int totalAdvance = 0;
				int insertedCount = 0;

				// Greedy fill: picks the largest value metrics.c gives for an extender glyph that
				// fits the budget, and calls bn with it while it still fits; it stops when none
				// fits. Example: budget 200 with values 150 and 40 inserts one 150, then one 40,
				// leaving 10.
				while (true)
				{
					int maxXa = 0;
					ushort maxXag = 0;
					for (int i2 = 0; i2 < kashidaCount; ++i2)
					{
						ushort kashidaGlyph = kashidaGlyphs[i2];
						ushort advance = metrics.c(kashidaGlyph);
						if (advance <= remainCount)
						{
							if (advance > maxXa)
							{
								maxXa = advance;
								maxXag = kashidaGlyph;
							}
						}
					}

					if (maxXa == 0)
					{
						break;
					}

					do
					{
						totalAdvance += maxXa;
						remainCount -= maxXa;

						bn(pos, maxXag, maxXa);
						insertedCount++;
					} while (remainCount >= maxXa);
				}

				if (insertedCount > 0)
				{
					// GlyphIndex is pos + 1; RemoveKashidas unlinks the Count glyphs linked before
					// it.
					info.Add(new KashidaRecord() { GlyphIndex = pos + 1, Count = insertedCount });

					float w = format.ac * totalAdvance;
					expandableWidth -= w;
					width += w;
					remaining -= w;

					// The search for the run that contains pos resumes at the last matched run,
					// and that run's GlyphCount and Length grow with the insertion.
					for (int r = runIndex; r < n; ++r)
					{
						GlyphRun targetRun = runs[r];
						int runStartPos = targetRun.CodePointIndex;
						if (runStartPos + targetRun.CodePointCount > pos && runStartPos <= pos)
						{
							targetRun.GlyphCount += insertedCount;
							targetRun.Length += w;
							runIndex = r;
							break;
						}
					}
				}
			}
			return remaining < MaxHeight;
		}

		/// <summary>
		/// Picks at most one position between a's and b's code points and records it with its
		/// price. A lower price wins, and because the tests use &gt;=, an equal price found later
		/// replaces an earlier one. The starting price of 7 lets any rule match.
		/// </summary>
		void CollectKashidaPoints(GlyphInfo a, GlyphInfo b)
		{
			int pos = a.CodePointIndex;
			int end = b.CodePointIndex;

			if (pos >= end)
			{
				return;
			}

			int[] codePoints = CodePoints;

			int prevCodePoint = 0;

			int cp = codePoints[pos];

			JoiningGroup joiningGroup = GrapeCity.Documents.Buffers.CharacterProperties.GetJoiningGroup(cp);
			int price = 7;

			int savedPos = -1;

			while (pos < end)
			{
				int prevPos = pos;
				int prevPrevCodePoint = prevCodePoint;
				prevCodePoint = cp;
				JoiningGroup prevJoiningGroup = joiningGroup;

				JoiningType joiningType;
				do
				{
					++pos;
					cp = codePoints[pos];
					joiningType = GrapeCity.Documents.Buffers.CharacterProperties.GetJoiningType(cp);
					// A code point of joining type U ends the span with nothing recorded; type T
					// code points are skipped.
					if (joiningType == JoiningType.U)
					{
						return;
					}
				} while (joiningType == JoiningType.T && pos < end);

				joiningGroup = GrapeCity.Documents.Buffers.CharacterProperties.GetJoiningGroup(cp);

				// A position right after code point 0x640 gets price 0, which no later rule can
				// replace.
				if (prevCodePoint == 0x640)
				{
					savedPos = pos;
					price = 0;
				}
				else if (price >= 1 && (prevJoiningGroup == JoiningGroup.Seen || prevJoiningGroup == JoiningGroup.Sad))
				{
					savedPos = pos;
					price = 1;
				}
				else if (pos == end && price >= 2 && (
					  joiningGroup == JoiningGroup.Teh_Marbuta ||
					  joiningGroup == JoiningGroup.Dal ||
					  joiningGroup == JoiningGroup.Hah))
				{
					savedPos = pos;
					price = 2;
				}
				else if (pos == end && price >= 3 && (
					  joiningGroup == JoiningGroup.Alef ||
					  joiningGroup == JoiningGroup.Lam ||
					  joiningGroup == JoiningGroup.Kaf ||
					  joiningGroup == JoiningGroup.Gaf))
				{
					savedPos = pos;
					price = 3;
				}
				else if (price >= 4 && prevPrevCodePoint != 0 && prevJoiningGroup == JoiningGroup.Beh && (
					joiningGroup == JoiningGroup.Reh ||
					joiningGroup == JoiningGroup.Yeh ||
					joiningGroup == JoiningGroup.Farsi_Yeh ||
					joiningGroup == JoiningGroup.Kashmiri_Yeh))
				{
					// Price 4 stores prevPos, the Beh-group letter's own position, and needs
					// another letter before it in the span.
					savedPos = prevPos;
					price = 4;
				}
				else if (pos == end && price >= 5 && (
					joiningGroup == JoiningGroup.Waw ||
					joiningGroup == JoiningGroup.Ain ||
					joiningGroup == JoiningGroup.Qaf ||
					joiningGroup == JoiningGroup.Feh))
				{
					savedPos = pos;
					price = 5;
				}
				else if (pos == end && price >= 6 && (
					joiningGroup == JoiningGroup.Reh ||
					(cp >= 0x60c && cp <= 0x6fe)))
				{
					savedPos = pos;
					price = 6;
				}
			}

			// Rejects position 0, word starts, and positions whose preceding format has no Arabic
			// extender glyphs.
			if (savedPos > 0 && (CodePointFlagValues[savedPos] & GrapeCity.Documents.Text.CodePointFlags.WordStart) == 0 && CodePointFormats[savedPos - 1].y.GetExtenderGlyphs(ScriptTag.arab) != null)
			{
				BreakPositions.Add(savedPos);
				LineBreaks.Add(price);
			}
		}

		/// <summary>
		/// GlyphIndex is the code point index of the glyph after the inserted kashidas, and Count
		/// is how many were inserted there.
		/// </summary>
		class KashidaRecord
		{
			internal int GlyphIndex;
			internal int Count;
		}

	}
}
