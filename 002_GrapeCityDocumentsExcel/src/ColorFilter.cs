/*
 * Filters rows by the fill or font color of one column's cells. The constructor stores the color
 * and the operator; FontColor and AutomaticFontColor turn IsEnabled off, which makes the match use
 * the font color. Apply runs at the start of each matching pass. On the first call it registers a
 * cell format carrying the filter's fill and keeps its index; on later calls it reads that format
 * back and refreshes the color from it. ApplyToSpans then tests each row of the given spans,
 * returns the matching rows as spans, and records them as one-column ranges that GetCachedValues
 * turns into a cached value set.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class ColorFilter: FilterCriteria
    {
		private object color;

        public object Color
        {
            get
            {
                return this.color;
            }
        }

		private readonly AutoFilterOperator operation;
		/// <summary>
		/// Rebuilt by every ApplyToSpans call; GetCachedValues reads these ranges.
		/// </summary>
		private List<CellRange5> matchedRanges;
		/// <summary>
		/// Built lazily from matchedRanges and reset by each ApplyToSpans, so it never outlives the
		/// ranges it came from.
		/// </summary>
		private HashSet<object> cachedValues;
		/// <summary>
		/// -1 means no format has been registered yet; the constructor sets it, so the first Apply
		/// adds one.
		/// </summary>
		private int formatIndex;
		public int FormatIndex
		{
			get
			{
				return formatIndex;
			}
			set
			{
				formatIndex = value;
			}
		}
		/// <summary>
		/// Always false; the setter discards its value.
		/// </summary>
		public bool IsInverted
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		public object SecondaryValue
		{
			get
			{
				return null;
			}
		}
		public AutoFilterOperator Operation
		{
			get
			{
				return this.operation;
			}
		}

		public bool IsEnabled = true;
		public ColorFilter(object color = null, AutoFilterOperator operation = AutoFilterOperator.None)
		{
			this.color = color;
			if (operation == AutoFilterOperator.FontColor || operation == AutoFilterOperator.AutomaticFontColor)
			{
				IsEnabled = false;
			}
			FormatIndex = -1;
			this.operation = operation;
		}
		public bool Apply(ICalcHost host)
		{
			SheetModel model = host.Charts as SheetModel;
			if (FormatIndex == -1)
			{
				CellFormat4 format = new CellFormat4();
				SortFormat fill = null;
				// NoFill ignores any color passed in and stores the built no-fill pattern as the
				// color instead.
				if (Operation == AutoFilterOperator.NoFill)
				{
					PatternFill noFill = new PatternFill
					{
						ncj = PatternType2.None
					};
					noFill.nck = new ThemeColor2
					{
						Flags = ColorComponents.All,
						Kind = ColorKind.Index,
						Value = 64
					};
					noFill.ncl = new ThemeColor2
					{
						Flags = ColorComponents.All,
						Kind = ColorKind.Index,
						Value = 65
					};
					
					noFill.Normalize();
					fill = noFill;
					color = fill;
				}
				else if (color is ThemeColor2)
				{
					ThemeColor2 themeColor = (ThemeColor2)color;
					// A theme color with no components makes Apply fail, so ApplyToSpans returns
					// an empty list and no row matches.
					if (themeColor.Flags == ColorComponents.None)
					{
						return false;
					}
					PatternFill solidFill = new PatternFill();
					solidFill.ncj = PatternType2.Solid;
					solidFill.nck = themeColor;
					solidFill.ncl = themeColor;
					solidFill.Normalize();
					fill = solidFill;
				}
				else if (color is GradientFill3)
				{
					fill = (GradientFill3)color;
				}
				else
				{
					// Any other value becomes null here unless it is a PatternFill.
					fill = (color as PatternFill);
				}
				format.Fill = fill;
				format.appliedFlags |= StyleParts.Fill;
				model.ty.aow(format);
				// Keeping the index sends later calls to the else branch, which reuses this format
				// instead of adding another.
				FormatIndex = model.ty.uw - 1;
			}
			else
			{
				// An index that no longer fits the format list makes Apply fail, and no rows
				// match.
				if (FormatIndex < 0 || FormatIndex >= model.ty.uw)
				{
					return false;
				}
				CellFormat4 existing = model.ty.apn(FormatIndex);
				if (existing.Fill is PatternFill)
				{
					PatternFill patternFill = (PatternFill)existing.Fill;
					// For a theme color filter, the color becomes the stored fill's foreground if
					// the pattern is solid and its background otherwise. A non-pattern fill yields
					// a gradient or null.
					if (color != null && color is ThemeColor2)
					{
						color = ((patternFill.ncj == PatternType2.Solid) ? patternFill.nck : patternFill.ncl);
					}
					else
					{
						color = patternFill;
					}
				}
				else
				{
					color = (existing.Fill as GradientFill3);
				}
			}
			return true;
		}
		public IEnumerable<IndexSpan> ApplyToSpans(ICalcHost host, int column, IEnumerable<IndexSpan> spans)
		{
			List<IndexSpan> list = new List<IndexSpan>();
			if (!Apply(host))
			{
				return list;
			}
			IndexSpan current = default(IndexSpan);
			foreach (IndexSpan current2 in spans)
			{
				for (int row = current2.iux; row < current2.iuy; row++)
				{
					CellFormat4 format = host.GetValueOrBlank(row, column, false, true, true) as CellFormat4;
					bool flag = false;
					// The mode is picked once per row: NoFill first, then cell color while
					// IsEnabled is true, otherwise font color.
					if (Operation == AutoFilterOperator.NoFill)
					{
						// A cell counts as unfilled when it has no fill, a fill not set by the
						// user, a pattern of type None, or a gradient with no parts.
						flag = (format.Fill == null || !format.Fill.IsUserSet || (format.Fill is PatternFill && ((PatternFill)format.Fill).ncj == PatternType2.None) || (format.Fill is GradientFill3 && ((GradientFill3)format.Fill).ncm == GradientParts.None));
					}
					else if (this.IsEnabled)
					{
						if (color is ThemeColor2)
						{
							if (format.Fill is PatternFill)
							{
								PatternFill cellFill = (PatternFill)format.Fill;
								// Colors are compared through host.ToIndex rather than directly,
								// so two different color objects that resolve to the same index
								// still match.
								if (host.ToIndex((cellFill.ncj == PatternType2.Solid) ? cellFill.nck : cellFill.ncl, true) == host.ToIndex((ThemeColor2)color, true))
								{
									flag = true;
								}
							}
						}
						else
						{
							PatternFill filterFill = color as PatternFill;
							PatternFill cellFill2 = format.Fill as PatternFill;
							if (filterFill != null && filterFill.ncj == PatternType2.Solid && cellFill2 != null && cellFill2.ncj == PatternType2.Solid)
							{
								if (host.ToIndex(filterFill.nck, false) == host.ToIndex(cellFill2.nck, false))
								{
									flag = true;
								}
							}
							else if (color is SortFormat && ((SortFormat)color).Equals(format.Fill, false))
							{
								flag = true;
							}
						}
					}
					else
					{
						ThemeColor2 fontColor = format.Font.ncs;
						if (Operation == AutoFilterOperator.AutomaticFontColor)
						{
							// AutomaticFontColor ignores the stored color and matches fonts whose
							// color is automatic or theme value 1.
							if (fontColor.Kind == ColorKind.Auto || (fontColor.Kind == ColorKind.Theme && fontColor.Value == 1))
							{
								flag = true;
							}
						}
						else if (color is ThemeColor2 && host.ToIndex(fontColor, false) == host.ToIndex((ThemeColor2)color, false))
						{
							flag = true;
						}
					}
					if (flag)
					{
						if (row == current.iuy)
						{
							current.c++;
						}
						else
						{
							if (current.iux >= 0 && current.c != 0)
							{
								list.Add(current);
							}
							current.iux = row;
							current.c = 1;
						}
					}
				}
			}
			// The last pending span is added after the loop, under the same non-empty check used
			// inside it.
			if (current.iux >= 0 && current.c != 0)
			{
				list.Add(current);
			}
			this.cachedValues = null;
			this.matchedRanges = new List<CellRange5>();
			foreach (IndexSpan current3 in list)
			{
				// Each span becomes a one-column range at the filtered column, starting at iux and
				// c rows tall.
				this.matchedRanges.Add(new CellRange5
				{
					Row = current3.iux,
					Column = column,
					RowCount = current3.c,
					ColumnCount = 1
				});
			}
			return list;
		}
		public HashSet<object> GetCachedValues(Worksheet3 sheet, bool useAddresses = false)
		{
			// The set is built only once per ApplyToSpans pass; if no pass has run, matchedRanges
			// is null and the set stays empty.
			if (this.cachedValues == null)
			{
				this.cachedValues = new HashSet<object>();
				if (this.matchedRanges != null)
				{
					// With useAddresses, one entry per cell of each matched range comes from
					// sheet.ta; otherwise the entries are whatever sheet.tc yields for all the
					// ranges together.
					if (useAddresses)
					{
						foreach (CellRange5 current in this.matchedRanges)
						{
							for (int column = current.StartColumn; column < current.EndColumn; column++)
							{
								for (int row = current.StartRow; row < current.EndRow; row++)
								{
									this.cachedValues.Add(sheet.ta(row, column));
								}
							}
						}
					}
					else
					{
						foreach (object current2 in sheet.tc(this.matchedRanges, false))
						{
							this.cachedValues.Add(current2);
						}
					}
				}
			}
			return this.cachedValues;
		}
		object FilterCriteria.Criteria => Color;

		object FilterCriteria.SecondaryCriteria => SecondaryValue;

		AutoFilterOperator FilterCriteria.Operator => Operation;

		IEnumerable<IndexSpan> FilterCriteria.GetMatchingRanges(ICalcHost host, int column, IEnumerable<IndexSpan> rows) => ApplyToSpans(host, column, rows);

		/// <summary>
		/// The interface's useText flag is passed on as useAddresses.
		/// </summary>
		HashSet<object> FilterCriteria.GetValues(Worksheet3 sheet, bool useText) => GetCachedValues(sheet, useText);

		public FilterCriteria Clone()
		{
			// The list and the set are rebuilt as new containers so the copy's later passes don't
			// change the original's caches.
			ColorFilter copy = (ColorFilter)MemberwiseClone();
			if (this.matchedRanges != null)
			{
				copy.matchedRanges = new List<CellRange5>();
				copy.matchedRanges.AddRange(this.matchedRanges);
			}
			if (this.cachedValues != null)
			{
				copy.cachedValues = new HashSet<object>();
				foreach (object current in this.cachedValues)
				{
					copy.cachedValues.Add(current);
				}
			}
			return copy;
		}
	}
}
