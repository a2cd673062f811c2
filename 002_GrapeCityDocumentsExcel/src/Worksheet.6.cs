/*
 * Builds a rendering snapshot of a worksheet rectangle and handles single-cell and range value
 * writes. BuildCellLayout calls GetCellArray to get one CellEntry2 per visible cell with its
 * value, styles, outline state, sparkline data and text. It then adds style spans, merged-area
 * spans and border maps into a PageGrid. The setters write through Pivots and then call
 * RefreshRange, which forwards the same rectangle to both Cache2 and Drawings. Most setters do
 * this inside the disposable scope that Book.dn.hu returns.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
#pragma warning disable format
	internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, GrapeCity.Documents.Excel.Drawing.IDrawingHost, GrapeCity.Documents.Excel.Drawing.IDrawingHost2, FilterContext
	{
		#region 005
		/// <summary>
		/// Parameter a is the requested rectangle. ToPhysicalRange gives its visible size, and
		/// actualRange.i and .j are used everywhere below as the grid's column and row counts. c, e
		/// and f decide whether grid lines are drawn; d and e decide whether the collected areas
		/// are passed to the border maps; e alone turns off inner borders. b is passed through to
		/// every border query.
		/// </summary>
		public PageGrid BuildCellLayout(CellRange a, bool b, bool c, bool d, bool e, bool f = false)
		{
			var rangeInfo = new PageGrid();
			var actualRange = ToPhysicalRange(a);
			rangeInfo.a = actualRange.i;
			rangeInfo.b = actualRange.j;
			// GetCellArray returns an array indexed [row, column], so the physical height
			// actualRange.j is its first dimension.
			rangeInfo.c = GetCellArray(a.g, a.h, actualRange.i, actualRange.j);
			var spans = ComputeStyles(CrossProductRanges(a.g, a.h, actualRange.i, actualRange.j), true, true, true, true, true, true);

			var spans2 = new RangeMap<CellStyle>();
			int rowOffset = 0;
			// Turns the row and column runs of the style result into rectangles whose origin is
			// the top-left of the range. For example, a first row run of length 2 with spans of
			// widths 3 and 1 gives (0,0,3,2) and (3,0,1,2), and the next row run then starts at
			// rowOffset 2.
			for (int prowIndex = 0; prowIndex < spans.e.k; prowIndex++)
			{
				var prow = spans.e[prowIndex];
				int colOffset = 0;
				for (int pspanIndex = 0; pspanIndex < prow.Content.h; pspanIndex++)
				{
					var pspan = prow.Content[pspanIndex];
					spans2.g(new CellRange((int)(colOffset), (int)(rowOffset), pspan.d, prow.Length), spans.d[pspan.jbt]);
					colOffset += pspan.d;
				}
				rowOffset += prow.Length;
			}

			rangeInfo.d = spans;
			var comments = new RangeMap<bzc>();
			// Only style areas whose key has a non-null nqv are kept. A bzd whose nqb and both noz
			// bytes are zero is also skipped.
			foreach (var s in spans2.p())
			{
				if (s.Key.nqv == null) continue;
				var c2 = s.Key.nqv as bzd;
				if (c2 != null && c2.nqb == 0 && (byte)c2.nqd.noz == 0 && (byte)c2.nqc.noz == 0) continue;
				comments.i(s.Value, s.Key.nqv);
			}

			rangeInfo.e = comments;

			bool hs;
			// When f is set, the caller's flags decide whether grid lines are drawn; otherwise
			// SheetView.g decides.
			if (f)
			{
				hs = c && !e;
			}
			else
			{
				hs = SheetView.g;
			}

			var rowBreaks = new RangeMap<BorderLine>();
			var colBreaks = new RangeMap<BorderLine>();
			if (hs)
			{
				// The row map is queried over a range one row taller and the column map over a
				// range one column wider. A 3×2 range asks for 3×3 and 4×2, which includes the
				// line on the far edge.
				rowBreaks.d(GetGridLineBorders(new CellRange(a.g, a.h, actualRange.i, actualRange.j + 1), b, false, f));
				colBreaks.d(GetGridLineBorders(new CellRange(a.g, a.h, actualRange.i + 1, actualRange.j), b, true, f));

				// When d and e are both false and the collected map's c flag is not set, each
				// collected rectangle is widened the same way and handed to ak on both border
				// maps.
				if (!d && !e && !comments.c)
				{
					foreach (var cm in comments.e.av().ac())
					{
						rowBreaks.e.ak(new CellRange(cm.g, cm.h, cm.i, cm.j + 1));
						colBreaks.e.ak(new CellRange(cm.g, cm.h, cm.i + 1, cm.j));
					}
				}
			}

			var todos = new System.Collections.Generic.List<CellRange>();

			// Each rectangle from Pivots.ar_.mw is treated as one spanning area: its top-left
			// entry keeps the span data and every other covered entry is nulled.
			todos.AddRange(Pivots.ar_.mw(a, b));

			RangeMap<CellStyle> bmp = null;
			// bmp is only built when there are rectangles, which is the only case in which bmp.b
			// is reached below.
			if (todos != null && todos.Count > 0)
			{
				bmp = GetStyleAreas(todos);
			}

			if (todos != null)
			{
				foreach (var itor in todos)
				{
					// The do/while(false) lets continue and break leave the current rectangle
					// only, because the false condition ends the loop either way.
					do
					{
						if (itor.s) continue;
						var wtr = ToPhysicalRange(itor);
						if (wtr.s) continue;
						if (!wtr.f(actualRange)) continue;

						wtr.d(-actualRange.h, -actualRange.g);

						// Clamps the area to the grid. A rectangle with rows -1 to 3 on a grid of
						// height 2 gives row_s 0 and row_e 2.
						int row_s = (int)(Math.Max(0, wtr.o));
						int col_s = (int)(Math.Max(0, wtr.p));
						int row_e = (int)(Math.Min(wtr.q, actualRange.j));
						int col_e = (int)(Math.Min(wtr.r, actualRange.i));

						var rc = rangeInfo.c[row_s, col_s] as CellEntry2;
						// A null top-left entry means an earlier rectangle already nulled this
						// cell, so this rectangle is dropped.
						if (rc == null) break;

						for (var r = row_s; r < row_e; ++r)
						{
							for (var col = col_s; col < col_e; ++col)
							{
								if ((r == row_s) && (col == col_s))
								{
									// The top-left entry gets the area's logical size in f and g
									// and the clamped physical origin and size in h to k. l marks
									// it as a span head.
									rc.f = itor.i;
									rc.g = itor.j;
									rc.h = wtr.g;
									rc.i = wtr.h;
									rc.j = wtr.i;
									rc.k = wtr.j;
									rc.l = true;
									rc.m = bmp.b(itor.g, itor.h);
									rc.a = Pivots.iv((int)(itor.g), (int)(itor.h), true);
									int index = Pivots.bp((int)itor.g, (int)itor.h);
									// A value found through Pivots.ae.y overrides the one from
									// Pivots.iv, in the same way GetCellArray picks its values.
									if ((index >= 0) && Pivots.ae.y.f(index))
									{
										rc.a = Pivots.ae.y.d(index);
									}
									CellComment sty = Charts2.a((int)(itor.g), (int)(itor.h), false);
									if (sty != null)
									{
										rc.n = sty;
									}
									GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle sty2 = CellFormats.a((int)(itor.g), (int)(itor.h), false);
									if (sty2 != null)
									{
										rc.b = sty2;
									}
								}
								else
								{
									rangeInfo.c[r, col] = null;
								}
							}
						}
						// The area is added to the collected map with its full clamped size, so it
						// is covered as one block.
						if ((rc.m != null) && (rc.m.nqv != null))
						{
							comments.g(new CellRange(col_s, row_s, col_e - col_s, row_e - row_s), rc.m.nqv);
						}
					} while (false);
				}
			}

			bool bmr = true;
			// e suppresses the inner border queries as well as the grid lines.
			if (e)
			{
				bmr = false;
			}
			if (bmr)
			{
				rowBreaks.d(GetInnerVerticalBorders(new CellRange(a.g, a.h, actualRange.i, actualRange.j), b, f));
				colBreaks.d(GetInnerHorizontalBorders(new CellRange(a.g, a.h, actualRange.i, actualRange.j), b, f));
			}

			// Both border maps go through FilterVisibleRanges before they are stored.
			rangeInfo.f = FilterVisibleRanges(rowBreaks);
			rangeInfo.g = FilterVisibleRanges(colBreaks);
			return rangeInfo;
		}

		static RangeMap<BorderLine> FilterVisibleRanges(RangeMap<BorderLine> a)
		{
			bool bms = false;
			// The map is returned as is unless some value has f equal to bzh.Manual. In that case
			// a new map is built without those entries, so the caller may get either the same
			// instance or a new one.
			foreach (var b in a.d)
			{
				if (b.f == bzh.Manual) bms = true;
			}
			if (!bms) return a;
			var c = new RangeMap<BorderLine>();
			foreach (var d in a.p())
			{
				if (d.Key.f != bzh.Manual) c.i(d.Value, d.Key);
			}
			return c;
		}
		/// <summary>
		/// 指定した列のグループ化情報を作って返します。
		/// </summary>
		/// <param name="a">0ベースの列のインデックスを指定します。</param>
		cfq GetOutlineColumnState(int a)
		{
			// When OutlineColumn.n is set, l is marked. If ColumnSpans.ii accepts the column,
			// ColumnSpans.be chooses between flag n with the byte array from OutlineColumn.o and
			// flag o with the one from OutlineColumn.p.
			var cm = new cfq();
			if (OutlineColumn.n)
			{
				cm.l = true;
				if (ColumnSpans.ii(a))
				{
					if (ColumnSpans.be((int)a))
					{
						cm.n = true;
						if (OutlineColumn.o != null && OutlineColumn.o.Item1 is byte[])
							cm.m = (byte[])OutlineColumn.o.Item1;
					}
					else
					{
						cm.o = true;
						if (OutlineColumn.p != null && OutlineColumn.p.Item1 is byte[])
							cm.m = (byte[])OutlineColumn.p.Item1;
					}
				}
			}
			// p is cleared whenever either of the two byte arrays exists, even if OutlineColumn.n
			// is off.
			if ((OutlineColumn.o != null && OutlineColumn.o.Item1 is byte[]) || (OutlineColumn.p != null && OutlineColumn.p.Item1 is byte[]))
			{
				cm.p = false;
			}
			cm.j = OutlineColumn.m;
			cm.k = OutlineColumn.r.Contains((int)a);
			int gl_count = OutlineColumn.l.Count;
			if (OutlineColumn.k == true && gl_count > 0)
			{
				cm.q = true;
				// Searches downward from the index ColumnSpans.ik returns; the first index inside
				// the list ends the search. With ik giving 5 and three entries, indexes 5 and 4
				// are skipped and entry 2 decides. A null entry or one without a byte array leaves
				// r unset.
				for (var ix = ColumnSpans.ik((int)a); ix >= 0; --ix)
				{
					if (ix < gl_count)
					{
						if (OutlineColumn.l[ix] == null) break;
						if (!(OutlineColumn.l[ix].Item1 is byte[])) break;
						cm.r = (byte[])OutlineColumn.l[ix].Item1;
						break;
					}
				}
			}
			return cm;
		}

		public CellEntry2[,] GetCellArray(int a, int b, int c, int d)
		{
			// Rows and columns come back as runs of visible indexes. Array positions count only
			// the cells inside the runs, so gaps between runs take no space.
			var rows = RowSpans.ax(b, d, true).ToList();
			var cols = ColumnSpans.ax(a, c, true).ToList();
			var captured = new CellEntry2[d, c];
			for (int ri = 0; ri < d; ri++)
			{
				for (int ci = 0; ci < c; ci++)
				{
					// h and i hold the array position; d and e are filled below with the sheet
					// column and row.
					captured[ri, ci] = new CellEntry2() { h = ci, i = ri };
				}
			}
			Pivots.as_.al(new CellRange(a, b, c, d));
			int rowBase = 0;
			int prowIndex = 0;
			int prowOffset, pcolIndex, pcolOffset;
			ColumnData colBounds;
			object[,] data;
			IndexRange prow;
			for (prowIndex = 0; prowIndex < rows.Count; prowIndex++)
			{
				prowOffset = 0;
				for (; prowOffset < rows[prowIndex].Length; prowOffset++)
				{
					// Despite its name, pcolOffset holds the sheet row number, and
					// cols[pcolIndex].Start + rowIndex is the sheet column.
					pcolOffset = rows[prowIndex].Start + prowOffset;
					// Rows at or past this limit get only their coordinates, which leaves their
					// value null.
					if (pcolOffset < Pivots.ColumnCount + Pivots.as_.s.Count)
					{
						colBounds = Pivots.d(pcolOffset, true);
						int colIndex = 0;
						for (pcolIndex = 0; pcolIndex < cols.Count; pcolIndex++)
						{
							prow = cols[pcolIndex];
							data = new object[prow.Length, 1];
							Pivots.cd(cols[pcolIndex].Start, pcolOffset, prow.Length, colBounds, data, 0, 0);
							for (int rowIndex = 0; rowIndex < data.Length; rowIndex++)
							{
								// rowBase adds up the run lengths, so row runs starting at 10
								// (length 2) and 20 (length 1) fill array rows 0, 1 and 2.
								var captured_cell = captured[rowBase + prowOffset, colIndex + rowIndex];
								captured_cell.d = cols[pcolIndex].Start + rowIndex;
								captured_cell.e = (int)pcolOffset;
								// A value stored through Pivots.ae.y takes precedence over the
								// fetched data.
								var isinfo = Pivots.bp((int)(captured_cell.d), captured_cell.e);
								if ((isinfo >= 0) && Pivots.ae.y.f(isinfo))
								{
									captured_cell.a = Pivots.ae.y.d(isinfo);
								}
								else
								{
									captured_cell.a = data[rowIndex, 0];
								}
								// Only cells in the column OutlineColumn.j get outline state.
								if (captured_cell.e == OutlineColumn.j)
								{
									captured_cell.u = GetOutlineColumnState(captured_cell.d);
								}
							}
							for (int rowIndex = data.Length; rowIndex < cols[pcolIndex].Length; rowIndex++)
							{
								var captured_cell = captured[rowBase + prowOffset, colIndex + rowIndex];
								captured_cell.d = cols[pcolIndex].Start + rowIndex;
								captured_cell.e = (int)pcolOffset;
								if (captured_cell.e == OutlineColumn.j)
								{
									captured_cell.u = GetOutlineColumnState(captured_cell.d);
								}
							}
							colIndex += cols[pcolIndex].Length;
						}
					}
					else
					{
						int colIndex = 0;
						for (pcolIndex = 0; pcolIndex < cols.Count; pcolIndex++)
						{
							for (int rowIndex = 0; rowIndex < cols[pcolIndex].Length; rowIndex++)
							{
								var captured_cell = captured[rowBase + prowOffset, colIndex + rowIndex];
								captured_cell.d= cols[pcolIndex].Start + rowIndex;
								captured_cell.e = (int)pcolOffset;
							}
							colIndex += cols[pcolIndex].Length;
						}
					}
				}
				rowBase += rows[prowIndex].Length;
			}

			// Each extra layer is filled only when its backing store exists; otherwise those
			// fields keep their defaults.
			if (styleCache != null)
			{
				for (int r = 0; r < d; r++)
				{
					for (int c2 = 0; c2 < c; c2++)
					{
						var cm = captured[r, c2];
						cm.b = CellFormats.a((int)cm.d, (int)cm.e, true);
					}
				}
			}
			if (noteStore != null)
			{
				for (int r = 0; r < d; r++)
				{
					for (int c2 = 0; c2 < c; c2++)
					{
						var cm = captured[r, c2];
						cm.c = Filters.a((int)cm.d, (int)cm.e, true);
					}
				}
			}
			if (commentCells != null)
			{
				for (int r = 0; r < d; r++)
				{
					for (int c2 = 0; c2 < c; c2++)
					{
						var cm = captured[r, c2];
						cm.n = Charts2.a((int)cm.d, (int)cm.e, true);
					}
				}
			}

			// Styles are recomputed over every row-run by column-run block. The walk below assumes
			// ComputeStyles returns regions in array row order, with spans summing to the array
			// width.
			var partsb = new CellRange3();
			for (int ci2 = 0; ci2 < cols.Count; ci2++)
			{
				for (int ri2 = 0; ri2 < rows.Count; ri2++)
				{
					partsb.o(new CellRange(cols[ci2].Start, rows[ri2].Start, cols[ci2].Length, rows[ri2].Length));
				}
			}
			var spans3 = ComputeStyles(partsb, true, true, true, true, true, true);
			int spanOfs = 0;
			for (int spanRegionIndex = 0; spanRegionIndex < spans3.e.k; spanRegionIndex++)
			{
				var spanRegion = spans3.e[spanRegionIndex];
				for (int rowIndex = 0; rowIndex < spanRegion.Length; rowIndex++)
				{
					int colOffset = 0;
					for (int colIndex = 0; colIndex < spanRegion.Content.h; colIndex++)
					{
						PositionEntry<int> span = spanRegion.Content[colIndex];
						for (int cm = 0; cm < span.d; ++cm)
						{
							// spanOfs is the array row where the current region starts, and
							// colOffset is the array column where the current span starts.
							captured[(rowIndex + spanOfs), (cm + colOffset)].m = spans3.d[span.jbt];
						}
						colOffset += span.d;
					}
				}
				spanOfs += spanRegion.Length;
			}

			var align = GetPivotCells(a, b, c, d);
			if (!align.c)
			{
				// rcIndexStart carries the last matching region into the next array row. This
				// relies on both the sheet rows and align.e being in ascending order.
				int rcIndexStart = 0;
				for (int ri = 0; ri < d; ++ri)
				{
					int rowPos = captured[ri, 0].e;
					for (int rowIndex = rcIndexStart; rowIndex < align.e.k; ++rowIndex)
					{
						var p = align.e[rowIndex];
						if (rowPos < p.Start) break;
						if (rowPos < p.End)
						{
							int colOffset = 0;
							for (int ci = 0; ci < c; ++ci)
							{
								var cm = captured[ri, ci];
								int pcol = cm.d;
								// Resuming at colOffset only works if columns within a row
								// increase. A region's style sets o and p when they are non-null,
								// and sets s to false when its d is null.
								for (int colIndex = colOffset; colIndex < p.Content.h; ++colIndex)
								{
									var span = p.Content[colIndex];
									if (pcol < span.jbr) break;
									if (pcol < span.jbs)
									{
										var before = align.d[span.jbt];
										if (before.npf != null) cm.o = before.npf;
										if (before.npg != null) cm.p = before.npg;
										if (before.d != null) cm.s = (bool)before.d;
										else cm.s = false;
										colOffset = colIndex;

										break;
									}
								}
							}
							rcIndexStart = rowIndex;
						}
					}
				}
			}


			// The query box spans from the first run's start to the last run's end, hidden gaps
			// included. Column runs [2,4) and [7,9) give a width of 7.
			var z = GetCellPairs((int)(cols[0].Start), (int)(rows[0].Start), (int)(cols[cols.Count - 1].End - cols[0].Start), (int)(rows[rows.Count - 1].End - rows[0].Start));
			if (z != null)
			{
				for (int ri = 0; ri < d; ++ri)
				{
					for (int ci = 0; ci < c; ++ci)
					{
						var rc = captured[ri, ci];
						bld q = null;
						foreach (var itor in z)
						{
							// Each cell looks for a pair whose Item2 range is exactly its own
							// single cell. The first match builds q, and cells without a match get
							// null.
							if (itor.Item2.Range.Equals(new CellRange(rc.d, rc.e, 1, 1)))
							{
								var it1 = itor.Item1;
								q = new bld();
								q.aa = it1.SeriesFormat;
								q.ab = it1.NegativeFormat;
								q.ac = it1.AxisFormat;
								q.ad = it1.FirstMarkerFormat;
								q.ae = it1.LastMarkerFormat;
								q.af = it1.HighMarkerFormat;
								q.ag = it1.LowMarkerFormat;
								q.ah = it1.SparkType;
								q.ai = it1.MarkerFormat;
								q.aj = it1.LineWeight;
								q.ak = it1.ShowFirst;
								q.al = it1.ShowLast;
								q.am = it1.ShowNegative;
								q.an = it1.ShowHigh;
								q.ao = it1.ShowLow;
								q.ap = it1.ShowMarkers;
								q.aq = it1.DisplayBlanksAs;
								q.ar = it1.IsRightToLeft;
								q.@as = it1.ShowAxis;
								q.at = it1.ShowHiddenData;
								q.au = it1.IsCustomized;
								var wl = itor.Item1.GetCells();
								// Data values are read relative to the formula's gr and gs when a
								// formula exists, otherwise relative to the pair's own range
								// origin.
								if (itor.Item1.Formula != null)
								{
									q.z = GetValuesInRange(wl, itor.Item1.Formula.gr, itor.Item1.Formula.gs, itor.Item1.ShowHiddenData);
								}
								else
								{
									q.z = GetValuesInRange(wl, itor.Item2.Range.g, itor.Item2.Range.h, itor.Item1.ShowHiddenData);
								}
								q.av = GetValuesInRange(itor.Item2.GetCells(), itor.Item2.Range.g, itor.Item2.Range.h, itor.Item1.ShowHiddenData);
								{
									// GetMinMax returns (max, min), so Item2 is the minimum.
									// "individual" uses this cell's av values, "group" pools the
									// values of every sparkline in it1, "custom" uses ManualMin,
									// and any other text leaves double.MinValue.
									var min = double.MinValue;
									switch (it1.MinScale)
									{
									case "individual":
										{
											min = GetMinMax(q.av).Item2;
										}
										break;
									case "group":
										{
											var vf = new System.Collections.Generic.List<object>();
											for (var i = 0; i < it1.Sparklines.Count; ++i)
											{
												var wa = it1.Sparklines[i];
												vf.AddRange(GetValuesInRange(wa.GetCells(), wa.Range.g, wa.Range.h, it1.ShowHiddenData));
											}
											min = GetMinMax(vf).Item2;
										}
										break;
									case "custom":
										{
											min = it1.ManualMin;
										}
										break;
									default:
										break;
									}
									q.aw = min;
								}

								{
									// Same choice as for the minimum, using Item1; an unmatched
									// MaxScale leaves double.MaxValue.
									var max = double.MaxValue;
									switch (it1.MaxScale)
									{
									case "individual":
										{
											max = GetMinMax(q.av).Item1;
										}
										break;
									case "group":
										{
											var vf = new System.Collections.Generic.List<object>();
											for (var i = 0; i < it1.Sparklines.Count; ++i)
											{
												var wa = it1.Sparklines[i];
												vf.AddRange(GetValuesInRange(wa.GetCells(), wa.Range.g, wa.Range.h, it1.ShowHiddenData));
											}
											max = GetMinMax(vf).Item1;
										}
										break;
									case "custom":
										{
											max = it1.ManualMax;
										}
										break;
									default:
										break;
									}
									q.ax = max;
								}
								break;
							}
						}
						rc.q = q;
					}
				}
			}
			if (printSetup != null)
			{
				for (int ri = 0; ri < d; ri++)
				{
					for (int ci = 0; ci < c; ci++)
					{
						var cm = captured[ri, ci];
						cm.r = GetCellText2(cm.d, cm.e);
					}
				}
			}
			return captured;
		}

		public System.Tuple<double, double> GetMinMax(System.Collections.Generic.List<object> a)
		{
			double maxValue = double.MinValue;
			double minValue = double.MaxValue;
			for (int i = 0; i < a.Count; ++i)
			{
				var g = a[i];
				if (g == null) continue;
				double val;
				if (g is string || g is WebImageValue || g is LocalImageValue)
				{
					val = (0.0);
				}
				else if (g is CalcError)
				{
					continue;
				}
				else
				{
					val = Convert.ToDouble(g);
				}
				if (val < minValue)
				{
					minValue = val;
				}
				if (val > maxValue)
				{
					maxValue = val;
				}
			}
			return new System.Tuple<double, double>(maxValue, minValue);
		}

		string GetCellText2(int a, int b)
		{
			// Text from Pivots.h wins; otherwise the first printSetup.nn entry whose ne equals
			// this single cell is passed to ImagePart2.b.
			string format = Pivots.h(a, b);
			if (format != null)
			{
				return format;
			}
			if (printSetup == null || printSetup.nn == null)
			{
				return null;
			}
			var osa = new CellRange(a, b, 1, 1);

			foreach (var cfItem in printSetup.nn)
			{
				if (!(cfItem.ne.Equals(osa)))
				{
					continue;
				}
				return ImagePart2.b(cfItem);
			}
			return null;
		}
		private void AppendRangeValues(System.Collections.Generic.List<object> a, CellResult b, int c, int d, bool e)
		{
			object[,] objs = null;

			// When b.q is set, values come from this sheet at b's stored position and size.
			// Otherwise they come from the sheet Book.al[b.iwe], after shifting the coordinates
			// whose flag is set.
			if (b.q)
			{
				if (e)
				{
					objs = GetValueArray(b.m, b.n, b.y, b.z, false);
				}
				else
				{
					objs = GetValues(b.m, b.n, b.y, b.z, false);
				}
			}
			else
			{
				var ss = b.m;
				var ts = b.n;
				var us = b.o;
				var vs = b.p;
				var ws = b.y;
				var xs = b.z;
				// When x is set, the end point is shifted too and the size is recomputed from the
				// corners. With ss 2, us 4, both flagged and c 3, the result is ss 5, us 7 and
				// width 3. Without x, only the start moves and the size is kept.
				if (b.x == true)
				{
					if (b.s) ss += c;
					if (b.t) ts += d;
					if (b.v) us += c;
					if (b.w) vs += d;
					ws = us - ss + 1;
					xs = vs - ts + 1;
				}
				else
				{
					if (b.s) ss += c;
					if (b.t) ts += d;
				}
				var p = Book.al[b.iwe];
				// If no sheet is found at that index, nothing is appended.
				if (p != null)
				{
					if (e)
					{
						objs = p.GetValueArray(ss, ts, ws, xs, false);
					}
					else
					{
						objs = p.GetValues(ss, ts, ws, xs, false);
					}
				}
			}
			if (objs != null)
			{
				// Values are appended with the first dimension in the outer loop and the second in
				// the inner loop.
				for (int ci = 0; ci < objs.GetLength(0); ++ci)
				{
					for (int ri = 0; ri < objs.GetLength(1); ++ri)
					{
						a.Add(objs[ci, ri]);
					}
				}
			}
		}

		public System.Collections.Generic.List<object> GetValuesInRange(System.Collections.Generic.List<CellResult> a, int b, int c, bool d)
		{
			var e = new System.Collections.Generic.List<object>();
			// A null list gives an empty list, not null.
			if (a == null)
			{
				return e;
			}

			foreach (var itor in a)
			{
				AppendRangeValues(e, itor, b, c, d);
			}
			return e;
		}
		private void RefreshRange(int i, int j, int w = 1, int h = 1)
		{
			// The same rectangle is sent to Cache2 and Drawings, so neither falls out of step with
			// the other.
			Cache2.di(i, j, w, h);
			Drawings.di(i, j, w, h);
		}
		private void RefreshRanges(CellRange3 a)
		{
			foreach (var item in a.ac())
			{
				Cache2.di(item.g, item.h, item.i, item.j);
				Drawings.di(item.g, item.h, item.i, item.j);
			}
		}

		public void SetDouble(int a, int b, double c)
		{
			// The write and the refresh both run inside the scope from Book.dn.hu(false, false)
			// and finish before it is disposed.
			using (Book.dn.hu(false, false))
			{
				Pivots.ci(a, b, c);
				RefreshRange(a, b, 1, 1);
			}
		}
		public void SetFlag(int a, int b, bool c)
		{
			using (Book.dn.hu(false, false))
			{
				Pivots.cj(a, b, c);
				RefreshRange(a, b, 1, 1);
			}
		}
		public void SetErrorValue(int a, int b, CalcError c)
		{
			using (Book.dn.hu(false, false))
			{
				Pivots.co(a, b, c);
				RefreshRange(a, b, 1, 1);
			}
		}
		public void SetText(int a, int b, string c, bool d = true, bool e = false)
		{
			using (Book.dn.hu(false, false))
			{
				Pivots.ck(a, b, c, e);
				// With d false the cell is written without a refresh, leaving RefreshRange to the
				// caller.
				if (d)
				{
					RefreshRange(a, b, 1, 1);
				}
			}
		}
		/// <summary>
		/// 指定した計算式を設定します。
		/// </summary>
		public void SetFormulaOrText(int a, int b, string c, bool d, bool e, bool? f = null)
		{
			SetFormulaOrText(new CellRange[] { new CellRange(a, b, 1, 1) }, c, d, e, f);
		}

		public void SetFormulaOrText(System.Collections.Generic.IEnumerable<CellRange> a, string b, bool c, bool d, bool? e = null)
		{
			using (Book.dn.hu(true, true))
			{
				// Empty text clears content and returns before Book.dn.hd runs.
				if (string.IsNullOrEmpty(b))
				{
					ApplyUpdates(a, GrapeCity.Documents.Excel.CellUpdateFlags.Content, true);
					return;
				}

				Book.dn.hd();

				string ecma;
				string functionName;
				var targets = Pivots.cq(a, b, c, d, e, out ecma, out functionName, default(CellRange));

				// A format code returned by Pivots.cq is applied to the targets as a style that
				// carries only the FormatCode flag.
				if (ecma != null)
				{
					var f = new CellStyle() { nqz = ecma, nqt = CellControlFlags.FormatCode };
					Tables.anm(targets.av(), f, false, false);
				}

				// Formulas reported as HYPERLINK also get the "Hyperlink" style name.
				if (functionName == "HYPERLINK")
				{
					Tables.ano(targets.av(), "Hyperlink");
				}
				HiddenFlags.e.arr(a);

				foreach (var i in a)
					this.RefreshRange((int)(i.g), (int)(i.h), (int)(i.i), (int)(i.j));
			}
		}
		public void SetFormulaWithSpill(System.Collections.Generic.IEnumerable<CellRange> a, string b, bool c, bool d, bool? e = null)
		{
			using (Book.dn.hu(true, true))
			{
				if (string.IsNullOrEmpty(b))
				{
					ApplyUpdates(a, GrapeCity.Documents.Excel.CellUpdateFlags.Content, true);
					return;
				}

				Book.dn.hd();

				// Unlike SetFormulaOrText, Cache is updated first and the targets are widened by
				// GetAffectedRanges. a.First() throws InvalidOperationException if a is empty.
				Cache.c(a, b);

				var ranges = GetAffectedRanges(a);
				string ecma2;
				string functionName2;
				var targets = Pivots.cq(ranges, b, c, d, e, out ecma2, out functionName2, a.First());
				HiddenFlags.e.Add(ranges, true);
				if (ecma2 != null)
				{
					var f2 = new CellStyle() { nqz = ecma2, nqt = CellControlFlags.FormatCode };
					Tables.anm(targets.av(), f2, false, false);
				}

				if (functionName2 == "HYPERLINK")
				{
					Tables.ano(targets.av(), "Hyperlink");
				}

				foreach (var i in ranges)
				{
					this.RefreshRange((int)(i.g), (int)(i.h), (int)(i.i), (int)(i.j));
				}
			}
		}

		public void SetHyperlinkText(CellRange a, string b, bool c, bool d)
		{
			using (Book.dn.hu(true, true))
			{
				if (string.IsNullOrEmpty(b))
				{
					ApplyUpdates(new CellRange[] { a }, GrapeCity.Documents.Excel.CellUpdateFlags.Content, true);
					return;
				}
				Pivots.cr(a, b, c, d, out string f);

				if (f != null)
				{
					var g = new CellStyle() { nqz = f, nqt = CellControlFlags.FormatCode };
					Tables.anm(new CellRange[] { a }, g, false);
				}

				RefreshRange((int)(a.g), (int)(a.h), (int)(a.i), (int)(a.j));
			}
		}

		public void SetObject(int a, int b, object c, bool d = false)
		{
			SetRangeValues(new[] { new CellRange(a, b, 1, 1) }, c, d);
		}

		public void SetRangeValues(System.Collections.Generic.IEnumerable<CellRange> a, object b, bool c = false, bool d = true)
		{
			using (Book.dn.hu(true, true))
			{
				// a is turned into a list once, because it is enumerated four times below.
				var e = a as System.Collections.Generic.IList<CellRange> ?? a.ToList();
				Drawings.ayt(e);

				Pivots.cy(e, b, c, d);

				ApplyRangeValue(e, b);

				foreach (var i in e)
				{
					this.RefreshRange((int)(i.g), (int)(i.h), (int)(i.i), (int)(i.j));
				}
			}
		}

		void ApplyRangeValue(System.Collections.Generic.IEnumerable<CellRange> targets, object value)
		{
			// Only a null value walks the cached cells; any other value goes to HiddenFlags.e.arr.
			if (value == null)
			{
				foreach (var rect in targets)
				{
					ApplyCellValue(rect, value);
				}
			}
			else
			{
				HiddenFlags.e.arr(targets);
			}
		}

		void ApplyCellValue(CellRange a, object b)
		{
			if (b != null)
			{
				HiddenFlags.e.c.v(a);
				return;
			}

			// The tuple's Item1 caps the columns and Item2 caps the rows, so only cells inside the
			// cached extent are visited.
			var pr = this.Cache.cl_.e.e();
			int hte = Math.Min(pr.Item1, a.r);
			for (int wr = a.h, we = Math.Min(pr.Item2, a.q); wr < we; wr++)
			{
				for (int cl = a.g; cl < hte; cl++)
				{
					var c = this.Cache.cl_.e.c(cl, wr);
					if (c is null)
						continue;
					// Formula cells are rewritten through Layout, which must be a FormulaFactory
					// or the cast throws. Other cells get their cached value back through
					// SetCellValue.
					if (c.n == CellValueKind.Formula)
					{
						SetFormulaOrText(cl, wr, ((FormulaFactory)Layout).jc(c.l.gp, cl, wr, default, TextSourceKind.General, true), Book.wd, true, default);
					}
					else
					{
						SetCellValue(cl, wr, c.a());
					}
					HiddenFlags.e.Add(cl, wr, true);
				}
			}
		}

		private void ApplyValueAt(int i, int j, object a)
		{
			ApplyCellValue(new CellRange(i, j, 1, 1), a);
		}


		public void SetValues(System.Collections.Generic.IEnumerable<CellRange> a, object b, bool c = false, bool d = true)
		{
			using (Book.dn.hu(true, true))
			{
				// The converted value goes to Cache before GetAffectedRanges runs, and every
				// affected range is then written through Pivots.ds.
				Cache.b(a, this.ToCellValue(b));
				var ranges = this.GetAffectedRanges(a);

				foreach (var ix in ranges)
					this.Pivots.ds((int)(ix.g), (int)(ix.h), (int)(ix.i), (int)(ix.j), b, c, d);

				// A null value uses the caller's ranges; any other value marks the widened ranges.
				if (b == null)
					HiddenFlags.e.arr(a);
				else
					HiddenFlags.e.Add(ranges, true);
				foreach (var i in ranges)
				{
					this.RefreshRange((int)(i.g), (int)(i.h), (int)(i.i), (int)(i.j));
				}

				// ValueChanged is raised once for the whole call, after every refresh.
				this.Pivots.e(GrapeCity.Documents.Excel.WorkbookChangeFlags.ValueChanged);
			}
		}

		System.Collections.Generic.IEnumerable<CellRange> GetAffectedRanges(System.Collections.Generic.IEnumerable<CellRange> a)
		{
			// Union removes duplicate rectangles by CellRange equality and is lazy, so callers
			// that enumerate the result several times run it again each time.
			var b = Pivots.fo(a);
			var c = HiddenFlags.e.d(a, true);
			var wjs = b.Union(c);
			return wjs;
		}

		public void SetNumberAt(int a, int b, int c, int d, double e)
		{
			// Unlike the single-cell setters, this writes without opening the Book.dn.hu scope.
			Pivots.ct(a, b, c, d, e);
			RefreshRange(a, b, c, d);
		}
		public void SetBoolAt(int a, int b, int c, int d, bool e)
		{
			Pivots.cu(a, b, c, d, e);
			RefreshRange(a, b, c, d);
		}
		public void SetParsedValue(int a, int b, int c, int d, string e, bool f)
		{
			// When f is false, the text is stored literally.
			if (!f)
			{
				SetStringAt(a, b, c, d, e);
				return;
			}

			// Checks run in a fixed order: empty, apostrophe, equals sign, number, boolean, error,
			// text. "'=1" stores the text "=1", "=SUM(A1)" stores the formula "SUM(A1)", and
			// anything CalcHelper.g accepts as a number never reaches bool.TryParse.
			if (string.IsNullOrEmpty(e))
			{
				ClearRange(a, b, c, d, true);
				return;
			}

			if (e.StartsWith("'", StringComparison.Ordinal))
			{
				e = e.Substring(1);
				SetStringAt(a, b, c, d, e);
				return;
			}
			if (e.StartsWith("=", StringComparison.Ordinal))
			{
				e = e.Substring(1);
				SetFormulaOrText(new CellRange[] { new CellRange(a, b, c, d) }, e, false, false);
				return;
			}
			var xls = CalcError.None;
			double h8 = 0.0;
			// Numbers are parsed with the workbook culture.
			if (CalcHelper.g(ref xls, e, out h8, Book.Culture))
			{
				SetNumberAt(a, b, c, d, h8);
				return;
			}
			bool h9;
			if (bool.TryParse(e, out h9))
			{
				SetBoolAt(a, b, c, d, h9);
				return;
			}
			if (ErrorText.b(e, out xls))
			{
				SetErrorAt(a, b, c, d, xls);
				return;
			}
			SetStringAt(a, b, c, d, e);
		}
		public void SetErrorAt(int a, int b, int c, int d, CalcError e)
		{
			Pivots.cv(a, b, c, d, e);
			RefreshRange(a, b, c, d);
		}

		private void SetStringAt(int a, int b, int c, int d, string e)
		{
			Pivots.cx(a, b, c, d, e, false);
			RefreshRange(a, b, c, d);
		}
		private static double SumVisibleSizes(AnchorCollection<double> a, int b, int c)
		{
			// prr and prl are the first and one-past-last index of the current run. Each run adds
			// its size (jbt) times its overlap with the inclusive range b to c. Runs of length 3
			// and size 20 and of length 2 and size 15, with b 2 and c 3, give 20 + 15 = 35. When c
			// is less than b, as with c -1 and b 0, the result is 0.
			int prr = 0;
			int prl = 0;
			double prl2 = 0.0;
			for (int i = 0; i < a.h; i++)
			{
				prl += a[i].d;
				if (b < prl && c >= prr)
				{
					int num = Math.Max(prr, b);
					int num2 = Math.Min(prl - 1, c);
					prl2 += (double)a[i].jbt * (double)(num2 - num + 1);
				}
				prr = prl;
				if (c < prr)
				{
					break;
				}
			}
			return prl2;
		}
		public System.Drawing.RectangleF GetBounds(int a, int b, int c, int d)
		{
			// Row sizes are taken for Screen and column sizes for Pdf.
			AnchorCollection<double> pr = this.RowSpans.ao(GrapeCity.Documents.Excel.RenderTarget.Screen);
			AnchorCollection<double> pr2 = this.ColumnSpans.ao(GrapeCity.Documents.Excel.RenderTarget.Pdf);
			// Positions become visible indexes through av, and each end index is one before the
			// index of the range's end.
			int startRow = this.RowSpans.av(a);
			int endRow = this.RowSpans.av(a + b) - 1;
			int startCol = this.ColumnSpans.av(c);
			int endCol = this.ColumnSpans.av(c + d) - 1;
			double num = FormulaDecoder.h(SumVisibleSizes(pr, 0, startRow - 1), -1.0);
			double num2 = FormulaDecoder.h(SumVisibleSizes(pr, startRow, endRow), -1.0);
			double num3 = SumVisibleSizes(pr2, 0, startCol - 1);
			double num4 = SumVisibleSizes(pr2, startCol, endCol);

			// The row sums go into the rectangle's first and third arguments and the column sums
			// into its second and fourth.
			return new System.Drawing.RectangleF((float)num, (float)num3, (float)num2, (float)num4);
		}
		public void SetCellValue(int i, int j, object a)
		{
			// formatWriter is created once, bound to this sheet, and reused by later calls.
			if (this.formatWriter == null)
			{
				formatWriter = this.Book.kn.c(this.Host);
				formatWriter.ad = this;
			}
			formatWriter.da(i, j, a, 0);
			// Runs after the write, so ApplyCellValue sees the value just stored.
			ApplyValueAt(i, j, a);
		}

		public void SetCellValueRaw(int a, int b, object c)
		{
			// Cache is always updated, but Pivots and HiddenFlags only change when Pivots.jb
			// returns None for the cell.
			Cache.a(a, b, this.ToCellValue(c));
			if (Pivots.jb(a, b) == GrapeCity.Documents.Excel.@in.None)
			{
				this.Pivots.da(a, b, c, 0);
				HiddenFlags.e.Add(a, b, true);
			}
		}
		#endregion
	}
#pragma warning restore format
}
