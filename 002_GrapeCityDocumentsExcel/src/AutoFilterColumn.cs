/*
 * Holds the auto filter state of one cell range: display flags, a per-column list of FilterColumn
 * entries built on first use, a sort definition and a dirty flag. CalculateRanges starts from one
 * row span covering the range and passes it through each column that has a filter, so every filter
 * receives the spans the previous one returned. It then derives the hidden rows as the gaps
 * between the surviving spans. CreateCriteria turns an operator plus one or two criteria arguments
 * into the matching FilterCriteria object. Clone copies the definition, column entries and flags
 * so the copy can be changed on its own.
 */
using GrapeCity.DataVisualization.TypeScript;
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal class AutoFilterColumn :DocumentBase
    {
        /// <summary>
        /// Per-filter switches, all defaulting to true; since every field is a bool, the
        /// member-wise Clone gives a fully independent copy.
        /// </summary>
        internal class FilterFlags
        {
            public FilterFlags Clone()
            {
                return (AutoFilterColumn.FilterFlags)this.MemberwiseClone();
            }
            public bool ShowButton = true;
            public bool Sortable = true;
            public bool Filterable = true;
            public bool Visible = true;
            public bool Enabled = true;

            // The letters the sheet serializer and the auto filter reader use for the filter
            // dialog's options (as SheetSerializer.PivotFieldsAndFilterReading.cs reads them by name): b filterByValue,
            // c sortByValue, d sortByColor, e listFilterArea, mpd/ncl filterByColor.
            public bool b { get => Sortable; set => Sortable = value; }

            public bool c { get => Filterable; set => Filterable = value; }

            public bool d { get => Visible; set => Visible = value; }

            public bool e { get => Enabled; set => Enabled = value; }

            /// <summary>
            /// mpd and ncl both read and write ShowButton, so setting either one changes what the
            /// other returns.
            /// </summary>
            public bool mpd { get => ShowButton; set => ShowButton = value; }

            public bool ncl { get => ShowButton; set => ShowButton = value; }
        }

		/// <summary>
		/// Starts as a fresh set of defaults, but the setter accepts null, which is why Clone
		/// checks Flags before copying it.
		/// </summary>
		private AutoFilterColumn.FilterFlags flags = new AutoFilterColumn.FilterFlags();

		public AutoFilterColumn.FilterFlags Flags
		{
			get
			{
				return this.flags;
			}
			set
			{
				this.flags = value;
			}
		}
		private SortState2 definition;
		private List<FilterColumn> items;
		public List<FilterColumn> Items
		{
			get
			{
				// The list is built on the first read and sized from Range, so Range must be set
				// before then; changing Range later doesn't resize a list that is already built.
				if (this.items == null)
				{
					this.items = new List<FilterColumn>();
					// ColumnIndex is relative to the range's first column: a range over columns
					// C:E gives three entries with indices 0, 1 and 2, and CalculateRanges adds
					// Range.Column back to each.
					int columnCount = this.Range.ColumnCount;
					if (this.Range.IsEntireRow)
					{
						columnCount = CalcOperand.MaxColumns;
					}
					for (int i = 0; i < columnCount; i++)
					{
						FilterColumn item = new FilterColumn
						{
							ColumnIndex = i
						};
						this.items.Add(item);
					}
				}
				return this.items;
			}
			set
			{
				this.items = value;
			}
		}
		public SortState2 Definition
		{
			get
			{
				return this.definition;
			}
			set
			{
                base.d<SortState2>(ref this.definition, value);
			}
		}
		private CellRange5 range;
		public CellRange5 Range
		{
			get
			{
				return this.range;
			}
			set
			{
				this.range = value;
			}
		}
		/// <summary>The filter's range, under the letter the sheet model reads it by.</summary>
		public new CellRange5 d
		{
			// Reads and writes the same field as Range, so the two properties always agree.
			get { return this.range; }
			set { this.range = value; }
		}
		/// <summary>
		/// When set, CalculateRanges filters the range's first row like any other row instead of
		/// treating it as a header.
		/// </summary>
		private bool isDirty;
		public bool IsDirty
		{
			get
			{
				return this.isDirty;
			}
			set
			{
				this.isDirty = value;
			}
		}
		public void CalculateVisibleRanges(Worksheet3 sheet, out IEnumerable<IndexSpan> visibleRows, out IEnumerable<IndexSpan> hiddenRows)
		{
			this.CalculateRanges(sheet, out visibleRows, out hiddenRows, false);
		}
		public void CalculateRanges(Worksheet3 sheet, out IEnumerable<IndexSpan> visibleRows, out IEnumerable<IndexSpan> hiddenRows, bool includeHeader)
		{
			// The formula cells of the range not yet calculated are calculated before it is filtered.
			((IWorksheet3)sheet.ChartObjects).ClearRange(this.Range);
			// When flag is false, the first row of Range is left out of the start span, so it ends
			// up in neither the visible nor the hidden spans.
			bool flag = includeHeader || this.IsDirty;
			IndexSpan span;
		    span = default(IndexSpan);
			span.iux = this.Range.Row;
			if (!flag)
			{
				span.iux = this.Range.Row + 1;
			}
			span.iuy = this.Range.EndRow;
			// If the start row is still negative, the span is widened to the whole sheet, rows 0
			// to int.MaxValue.
			if (span.iux < 0)
			{
				span.iux = 0;
				span.iuy = 2147483647;
			}
			visibleRows = new IndexSpan[]
			{
				span
			};
			foreach (FilterColumn current in this.Items)
			{
				// Each filter gets the absolute sheet column; columns without a Filter leave the
				// spans unchanged.
				int column = this.Range.Column + current.ColumnIndex;
				if (current.Filter != null)
				{
					visibleRows = current.Filter.aie(sheet as ICalcHost, column, visibleRows);
				}
			}
			// Spans are half-open [iux, iuy), and the gaps come out in order only when the filters
			// return spans in ascending row order. Example: start span [1,10) with visible [2,4)
			// and [6,8) gives hidden [1,2), [4,6) and [8,10).
			List<IndexSpan> list = new List<IndexSpan>();
			int last = span.iux;
			foreach (IndexSpan current2 in visibleRows)
			{
				if (current2.iux > last)
				{
					IndexSpan item = default(IndexSpan);
					item.iux = last;
					item.iuy = current2.iux;
					list.Add(item);
				}
				last = current2.iuy;
			}
			if (span.iuy > last)
			{
				IndexSpan item2= default(IndexSpan);
				item2.iux = last;
				item2.iuy = span.iuy;
				list.Add(item2);
			}
			hiddenRows = list;
		}
		/// <summary>
		/// Chains the filters like CalculateRanges, but starts from the given span, passes -1 as
		/// the column to every filter and computes no hidden rows.
		/// </summary>
		public IEnumerable<IndexSpan> ApplyToRange(ICalcHost host, IndexSpan span)
		{
			IEnumerable<IndexSpan> enumerable = new IndexSpan[]
			{
				span
			};
			foreach (FilterColumn current in this.Items)
			{
				int column = -1;
				if (current.Filter != null)
				{
					enumerable = current.Filter.aie(host, column, enumerable);
				}
			}
			return enumerable;
		}
		public FilterCriteria CreateCriteria(object criteria1, AutoFilterOperator op, object criteria2)
		{
			// Stays null for operators not handled below, and for Values when no value is
			// collected.
			FilterCriteria result = null;
			switch (op)
			{
			case AutoFilterOperator.And:
			case AutoFilterOperator.Or:
			{
				if (criteria1 == null)
				{
					throw new ArgumentNullException("criteria1");
				}
				string criteria = criteria1.ToString().Trim();
				// A blank or "=" criterion means blank cells are included; "<>" means they are
				// not. Neither case parses conditions.
				if (string.IsNullOrEmpty(criteria) || criteria.Equals("="))
				{
					result = new ValuesFilter
					{
						IncludeBlanks = true
					};
				}
				else if (criteria.Equals("<>"))
				{
					result = new ValuesFilter
					{
						IncludeBlanks = false
					};
				}
				else
				{
					CustomFilter custom = new CustomFilter(op);
					custom.ParseCriteria(criteria);
					if (criteria2 != null)
					{
						custom.ParseCriteria(criteria2.ToString());
					}
					bool handled = false;
					// A lone condition with the default operator and no wildcard becomes a plain
					// ValuesFilter listing its value instead of a CustomFilter.
					if (custom.Conditions.Count == 1)
					{
						FilterCondition condition = custom.Conditions[0];
						if (!condition.HasWildcard && condition.Operator == default)
						{
							result = new ValuesFilter(new List<object> { custom.Conditions[0].Value });
							handled = true;
						}
					}
					if (!handled)
					{
						result = custom;
					}
				}
				break;
			}
			case AutoFilterOperator.NoFill:
				// The color is left null here; ColorFilter.Apply builds the no-fill pattern
				// itself.
				result = new ColorFilter(null, op);
				break;
			case AutoFilterOperator.AutomaticFontColor:
				result = new ColorFilter(new ThemeColor2
				{
					Kind = ColorKind.Auto,
					Flags = ColorComponents.All
				}, op);
				break;
			case AutoFilterOperator.FontColor:
				// A criteria1 that isn't a ThemeColor2 fails this cast with InvalidCastException.
				result = new ColorFilter((ThemeColor2)criteria1, op);
				break;
			case AutoFilterOperator.CellColor:
				// A null criteria1 fails both type tests and so throws ArgumentException.
				if (!(criteria1 is SortFormat) && !(criteria1 is ThemeColor2))
				{
					throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + criteria1);
				}
				result = new ColorFilter(criteria1, op);
				break;
			case AutoFilterOperator.Bottom10Items:
			{
				if (criteria1 == null)
				{
					throw new ArgumentNullException("criteria1");
				}
				int count;
				// criteria1 is read through its text, so 10 and "10" both give a count of 10 while
				// "10.5" throws. In the four Top10Filter calls, the second argument is true for
				// the Percent operators and the third for the Top operators.
				if (!int.TryParse(criteria1.ToString(), out count))
				{
					throw new InvalidCastException(Resources.LocalizedMessages.ExceptionInvalidCastInt + criteria1);
				}
				result = new Top10Filter(count, false, false);
				break;
			}
			case AutoFilterOperator.Bottom10Percent:
			{
				if (criteria1 == null)
				{
					throw new ArgumentNullException("criteria1");
				}
				int count2;
				if (!int.TryParse(criteria1.ToString(), out count2))
				{
					throw new InvalidCastException(Resources.LocalizedMessages.ExceptionInvalidCastInt + criteria1);
				}
				result = new Top10Filter(count2, true, false);
				break;
			}
			case AutoFilterOperator.Top10Items:
			{
				if (criteria1 == null)
				{
					throw new ArgumentNullException("criteria1");
				}
				int count3;
				if (!int.TryParse(criteria1.ToString(), out count3))
				{
					throw new InvalidCastException(Resources.LocalizedMessages.ExceptionInvalidCastInt + criteria1);
				}
				result = new Top10Filter(count3, false, true);
				break;
			}
			case AutoFilterOperator.Top10Percent:
			{
				if (criteria1 == null)
				{
					throw new ArgumentNullException("criteria1");
				}
				int count4;
				if (!int.TryParse(criteria1.ToString(), out count4))
				{
					throw new InvalidCastException(Resources.LocalizedMessages.ExceptionInvalidCastInt + criteria1);
				}
				result = new Top10Filter(count4, true, true);
				break;
			}
			case AutoFilterOperator.Dynamic:
			{
				// The as-cast yields no value for null or any other type, which throws
				// ArgumentException; Icon below follows the same rule with IconSetSpec.
				DynamicFilterType? value2 = criteria1 as Nullable<DynamicFilterType>;
				if (!value2.HasValue)
					throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + criteria1);
				result = new DynamicFilter(value2.Value);

				break;
			}
			case AutoFilterOperator.Icon:
			{
				IconSetSpec? value3 = criteria1 as Nullable<IconSetSpec>;
				if (!value3.HasValue)
					throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + criteria1);
				result = new IconFilter(value3.Value.Icon, value3.Value.IconIndex, op);
				
				break;
            }
			case AutoFilterOperator.NoIcon:
				// NoIcon needs no criteria and always uses IconNoIcons with index -1.
				result = new IconFilter(IconSetType2.IconNoIcons, -1, op);
				break;
			case AutoFilterOperator.Values:
			{
				if (criteria1 == null)
				{
					throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + criteria1);
				}
				System.Collections.IEnumerable enumerable = criteria1 as System.Collections.IEnumerable;
				List<object> list = new List<object>();
				// The string test comes first because a string is itself IEnumerable and would
				// otherwise be walked char by char.
				string text = enumerable as string;
				if (text != null)
				{
					string text2 = text.trim();
					if (string.IsNullOrEmpty(text2) || "=".Equals(text2))
					{
						result = new ValuesFilter
						{
							IncludeBlanks = true
						};
					}
					else if ("<>".Equals(text2))
					{
						result = new ValuesFilter
						{
							IncludeBlanks = false
						};
					}
					else
					{
						list.Add(text2);
					}
				}
				else if (enumerable != null)
				{
					foreach (object current in enumerable)
					{
						// Inside a collection "<>" is rejected outright; only a single string may
						// use it to exclude blanks.
						if ("<>".Equals(current))
						{
							throw new ArgumentException(Resources.LocalizedMessages.ExceptionInvalidArgument + current);
						}
						string text3 = current as string;
						if (text3 != null)
						{
							list.Add(text3.Trim());
						}
						else
						{
							list.Add(current);
						}
					}
				}
				// Example: new object[] { " a ", 5 } gives a ValuesFilter with "a" and 5. A
				// non-enumerable criteria1 collects nothing, and the result stays null.
				if (list.Count > 0)
				{
					result = new ValuesFilter(list);
				}
				break;
			}
			}
			return result;
		}
		public AutoFilterColumn Clone()
		{
			// The member-wise copy brings over Range and IsDirty. Definition, items and flags are
			// then replaced with their own clones so edits on the copy don't reach the original.
			AutoFilterColumn copy = (AutoFilterColumn)MemberwiseClone();
			if (this.definition != null)
			{
				copy.definition = this.definition.Clone();
				((DocumentBase)copy.definition).e = copy;
			}
			if (this.items != null)
			{
				copy.items = new List<FilterColumn>();
				foreach (FilterColumn current in this.items)
				{
					copy.items.Add(current.Clone());
				}
			}
			if (this.Flags != null)
			{
				copy.Flags = this.Flags.Clone();
			}
			return copy;
		}
	}
}
