/*
 * Keeps a worksheet's data validation rules, each rule holding its cells as a CellRangeList in its
 * k member. Add, Modify, Paste, Remove and Validate edit the rule list directly. When only part of
 * a rule's cells change, the untouched cells stay on that rule and the changed cells go to a new
 * rule obtained from its n method. Row, column, move and copy edits ask the workbook's CellMap for
 * change lists keyed by worksheet, and each change list goes to that sheet's list through
 * ApplyChanges. CoveredCells is a cached CalcOperand built from every rule's ranges, and Remove
 * and ApplyChanges set it to null so it is rebuilt on the next read.
 */
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel
{
	internal class DataValidationList : IDataValidation, IFilterSheet, ITableSource  
	{
		#region 内部属性
		/// <summary>
		/// Cache behind CoveredCells; null means it must be rebuilt from the rules on the next
		/// read.
		/// </summary>
		private CalcOperand coveredCells;
		private Worksheet3 owner;
		private IWorkbook2 workbook;

		public bool IgnoreBlank { get; set; }

		public int Row { get; set; }

		public int Column { get; set; }

		public Worksheet3 Owner { get { return this.owner; } }

		public IList<DataValidationRule> Rules 
		{ 
			get 
			{ 
				return this.rules; 
			} 
		}

		/// <summary>
		/// Built anew on every read, mapping each rule's cells to that rule's position in rules;
		/// the indexes no longer match once a rule is added or removed, so the map should not be
		/// kept across edits.
		/// </summary>
		public RangeMap<int> ValidationIndexMap 
		{ 
			get
			{
				RangeMap<int> result = new RangeMap<int>();
				for (int i = 0; i < this.rules.Count; i++)
				{
					result.ad(this.rules[i].k.ToGrid(), i);
				}
				return result;
			} 
		}

		/// <summary>
		/// After a reset, the first read rebuilds the cache by feeding each rule's grid into a
		/// fresh CalcOperand through n; assigning null is how Remove and ApplyChanges force that
		/// rebuild.
		/// </summary>
		private CalcOperand CoveredCells 
		{ 
			get
			{
				if(this.coveredCells == null)
				{
					this.coveredCells = new CalcOperand();
					if(this.rules.Count != 0)
					{
						foreach(var item in this.rules)
						{
							this.coveredCells.n(item.k.ToGrid());
						}
					}
				}
				return this.coveredCells;
			}
			set
			{
				this.coveredCells = value;
			}
		}
		#endregion
		#region 公开属性
		public CellRange5 UsedRange 
		{ 
			// 1048576 rows by 16384 columns is a full Excel sheet, so no validated cell is left
			// outside the limit.
			get { return GetUsedRange(new CellRange5(0, 0, 1048576, 16384)); }
		}
		#endregion
		#region 公开方法

		/// <summary>
		/// Despite their names, left and right carry the row bounds and top and bottom the column
		/// bounds. When the trimmed operand's j flag is set, the sentinels stay in place and
		/// CellRange5.Empty is returned. Otherwise, for example, StartRow 4 and EndRow 10 give Row
		/// 4 and RowCount 6.
		/// </summary>
		public CellRange5 GetUsedRange(CellRange5 limitedToRange)
		{
			CellRange5 rtn = CellRange5.Empty;
			int left = int.MaxValue, right = int.MinValue;
			int top = int.MaxValue, bottom = int.MinValue;
			CalcOperand rel = this.CoveredCells.aa();
			// This trims a copy of the cached operand, so later reads of CoveredCells see the full
			// set.
			rel.q(limitedToRange);
			if (!rel.j)
			{
				var rd = rel.k;
				left = Math.Min(left, rd.StartRow);
				right = Math.Max(right, rd.EndRow);
				top = Math.Min(top, rd.StartColumn);
				bottom = Math.Max(bottom, rd.EndColumn);
			}
			if(left != int.MaxValue && right != int.MinValue)
			{
				rtn.Row = left;
				// The bounds' End is exclusive (CellRange5.EndRow), so End minus Start is the count.
				rtn.RowCount = right - left;
			}
			if(top != int.MaxValue && bottom != int.MinValue)
			{
				rtn.Column = top;
				rtn.ColumnCount = bottom - top;
			}
			return rtn;
		}
		#endregion

		#region 数据验证
		private List<DataValidationRule> rules = new List<DataValidationRule>();
		/// <summary>
		/// The owner sheet and its workbook are cached here; Clone replaces both, so a copied list
		/// refers to its new sheet.
		/// </summary>
		public DataValidationList(Worksheet3 wb)
		{
			this.owner = wb;
			this.workbook = wb.Workbook;
		}

		/// <summary>
		/// Every range is checked against CoveredCells before anything changes, so a single range
		/// that r reports makes the whole call throw with no rule added; null or empty input also
		/// throws. After AddRule succeeds, the new ranges are fed into the cached CoveredCells
		/// rather than resetting it.
		/// </summary>
		public void Add(ValidationType type, ValidationAlertStyle2 opera, ValidationOperator2 compType, object formula1, object formula2, IEnumerable<CellRange5> ranges)
		{
			if (ranges == null || !ranges.Any())
			{
				throw new ArgumentException(LocalizedMessages.ExceptionRangeEmpty);
			}
			foreach(var item in ranges)
			{
				if (CoveredCells.r(item))
				{
					throw new ArgumentException(LocalizedMessages.ExceptionDataValidationAlreadHasValidation);
				}
			}
			CellRangeList refers = new CellRangeList(ranges);			
			this.AddRule(type, opera, compType, formula1, formula2, refers);
			CoveredCells.n(refers.ToGrid());
		}

		/// <summary>
		/// Copy locates the rule whose ranges hold all the targets, and that rule's grid is then
		/// combined with the targets' grid through v. When the result's j flag is set, the rule is
		/// rewritten in place. Otherwise nf1 and nf2 are taken from c at the remaining ranges'
		/// first row and column before k is reassigned, and are then stored back with f. A new rule
		/// from n takes the target ranges and the new settings.
		/// </summary>
		public void Modify(ValidationType type, ValidationAlertStyle2 opera, ValidationOperator2 compType, object formula1, object formula2, IEnumerable<CellRange5> ranges)
		{
			DataValidationRule dvl = this.Copy(ranges);
			CalcOperand rel = dvl.k.ToGrid();
			rel.v(new CellRangeList(ranges).ToGrid());
			if (rel.j)
			{
				UpdateRule(dvl, type, opera, compType, formula1, formula2);
				return;
			}
			var rrs = CellRangeList.FromGrid(rel);
			var nf1 = dvl.c(FormulaIndex.Formula1, this.owner, rrs.FirstRow, rrs.FirstColumn, false);
			var nf2 = dvl.c(FormulaIndex.Formula2, this.owner, rrs.FirstRow, rrs.FirstColumn, false);
			dvl.k = rrs;
			dvl.f(FormulaIndex.Formula1, nf1);
			dvl.f(FormulaIndex.Formula2, nf2);
			var nsp = dvl.n();
			nsp.k = new CellRangeList(ranges);
			rules.Add(nsp);
			UpdateRule(nsp, type, opera, compType, formula1, formula2);
		}
		/// <summary>
		/// It returns the existing rule object, not a copy. A rule is chosen only when every target
		/// range sits inside exactly one of its ranges. It throws when a target only partly
		/// overlaps a rule range, lies inside two of them, or when the targets are split between
		/// inside and outside the rule. Rules with no ranges are skipped, and NoValidation is
		/// thrown when no rule holds the targets.
		/// </summary>
		public DataValidationRule Copy(IEnumerable<CellRange5> ranges)
		{
			if (ranges == null || !ranges.Any())
			{
				throw new ArgumentException(LocalizedMessages.ExceptionRangeEmpty);
			}
			var range = ranges.ToList();
			int rangeCount = range.Count;
			int count = rules.Count;
			for (int i = 0; i < count; i++)
			{
				var refers = rules[i].k;
				int refersCount = refers.Count;
				if (refersCount == 0)
					continue;
				// first starts true and, after the first target range, takes that range's result;
				// every later range must give the same result, and once first is false any overlap
				// with this rule throws. Example: targets A1 and D4 with a rule on A1:B2. A1 sets
				// first to true; D4 is not inside, so first != findr throws.
				bool first = true;
				bool getFirst = false;
				for (int j = 0; j < rangeCount; j++)
				{
					var tRange = range[j];
					bool findr = false;
					for (int k = 0; k < refersCount; k++)
					{
						var sRange = refers[k];
						if (first)
						{
							if (sRange.ContainsRange(tRange))
							{
								if (findr)
								{
									throw new ArgumentException(LocalizedMessages.ExceptionDataValidationMultipleValidation);
								}
								else
								{
									findr = true;
								}
							}
							else if (sRange.Intersects(tRange))
							{
								throw new ArgumentException(LocalizedMessages.ExceptionDataValidationHasNoValidationCell);
							}
						}
						else
						{
							if (sRange.Intersects(tRange))
							{
								throw new ArgumentException(LocalizedMessages.ExceptionDataValidationHasNoValidationCell);
							}
						}
					}
					if (!getFirst)
					{
						first = findr;
						getFirst = true;
					}
					else
					{
						if (first != findr)
						{
							throw new ArgumentException(LocalizedMessages.ExceptionDataValidationHasNoValidationCell);
						}
					}
				}
				if (first)
				{
					return this.rules[i];
				}
			}
			throw new ArgumentException(LocalizedMessages.ExceptionDataValidationNoValidation);
		}

		/// <summary>
		/// Only the first range picks the rule: the first rule having a range that contains it is
		/// chosen. All the given ranges are then split off that rule as in Modify, and the new rule
		/// from n is returned. When the combined grid's j flag is set, the existing rule is
		/// returned unchanged. No match returns null, and an empty sequence makes ElementAt throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public DataValidationRule Paste(IEnumerable<CellRange5> ranges)
		{
			var range = ranges.ElementAt(0);
			foreach (var dvl in rules)
			{
				foreach (var refer in dvl.k)
				{
					if (refer.ContainsRange(range))
					{
						var rcv = new CellRangeList(ranges);
						var rel = dvl.k.ToGrid();
						rel.v(rcv.ToGrid());
						if (rel.j)
						{
							return dvl;
						}
						dvl.k = CellRangeList.FromGrid(rel);
						var nsp = dvl.n();
						nsp.k = rcv;
						// Adding to rules while it is being enumerated works here only because the
						// method returns at once, before the enumerator moves again.
						rules.Add(nsp);
						return nsp;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Runs from the last rule down, so removing one does not shift the rules still to be
		/// visited. A rule whose combined grid has j set is dropped, and any other keeps the cells
		/// its grid leaves. CoveredCells is reset afterwards.
		/// </summary>
		public void Remove(IEnumerable<CellRange5> ranges)
		{
			var rels = new CellRangeList(ranges).ToGrid();
			for (int i = rules.Count - 1; i >= 0; i--)
			{
				var dvl = this.rules[i];
				var urel = dvl.k.ToGrid();
				urel.v(rels);
				if (urel.j)
				{
					this.rules.Remove(dvl);
				}
				else
				{
					dvl.k = CellRangeList.FromGrid(urel);
				}
			}
			CoveredCells = null;
		}

		/// <summary>
		/// For each multi-cell range, only the top-left cell keeps validation. The rule at that
		/// cell is looked up before Remove clears the whole range, and the cell is then given back
		/// to that rule, re-adding the rule if Remove dropped it. Single cells are left alone, and
		/// null input, empty input or a list without an owner does nothing. Example: a rule on
		/// A1:C3 with the range A1:C3 ends with the rule covering only A1.
		/// </summary>
		public void Validate(IEnumerable<CellRange5> ranges)
		{
			if (ranges == null || !ranges.Any() || this.owner == null)
			{
				return;
			}
			foreach (var item in ranges)
			{
				item.Normalize();
				if (item.RowCount == 1 && item.ColumnCount == 1)
				{
					continue;
				}
				var cell = new CellRange5(item.Row, item.Column, 1, 1);
				var dvl = this.FindRuleAt(cell.Row, cell.Column);
				this.Remove(new List<CellRange5>() { item });
				if (dvl != null)
				{
					var unv = new CellRange5()
					{
						Row = item.Row,
						Column = item.Column,
						RowCount = 1,
						ColumnCount = 1
					};
					if (this.rules.Contains(dvl))
					{
						dvl.k.Add(unv);
					}
					else
					{
						dvl.k.Clear();
						dvl.k.Add(unv);
						this.rules.Add(dvl);
					}
				}
			}
		}
		#endregion

		#region 引用更新
		/// <summary>
		/// GetRowHeaders returns a dictionary whose keys index worksheets, so a row edit on this
		/// sheet can change rules on other sheets; each entry is applied by that sheet's own list,
		/// and a null dictionary changes nothing.
		/// </summary>
		public void OffsetRows(int row, int rows)
		{
			var dic = this.workbook.CellMap.ff(this).GetRowHeaders(this.owner, row, rows);
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
					sxt.ApplyChanges(kv.Value);
				}
			}
		}

		/// <summary>
		/// Same dispatch as OffsetRows, with the changes taken from GetCornerCells.
		/// </summary>
		public void OffsetColumns(int col, int cols)
		{
			var dic = this.workbook.CellMap.ff(this).GetCornerCells(this.owner, col, cols);
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
					sxt.ApplyChanges(kv.Value);
				}
			}
		}

		/// <summary>
		/// Same dispatch as OffsetRows, with the changes taken from GetRowGroups.
		/// </summary>
		public void ResizeRows(int row, int rows)
		{
			var dic = this.workbook.CellMap.ff(this).GetRowGroups(this.owner, row, rows);
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
					sxt.ApplyChanges(kv.Value);
				}
			}
		}

		/// <summary>
		/// Same dispatch as OffsetRows, with the changes taken from GetColumnHeaders.
		/// </summary>
		public void ResizeColumns(int col, int cols)
		{
			var dic = this.workbook.CellMap.ff(this).GetColumnHeaders(this.owner, col, cols);
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
					sxt.ApplyChanges(kv.Value);
				}
			}
		}
		/// <summary>
		/// Names referenced by the formulas of rules that touch the moved area are added to brange
		/// before any change is applied. A key whose Workbook is the same object as this workbook's
		/// Protection is resolved in this workbook; any other key is resolved in the source list's
		/// workbook.
		/// </summary>
		public void MoveTo(NameRegistry brange, CellRange5 crange, int rowOffset, int colOffset, IDataValidation srcsx)
		{
			var refs = this.CollectFormulaNames(crange);
			foreach (var r in refs)
			{
				brange.Names.Add(r);
			}
			var dic = this.workbook.CellMap.ff(this).GetPageFields(this.owner, crange, srcsx.Owner, rowOffset, colOffset);
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					if (ReferenceEquals(this.workbook.Protection, kv.Key.Workbook))
					{
						var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
						sxt.ApplyChanges(kv.Value);
					}
					else
					{
						var sxt = (DataValidationList)srcsx.Owner.Workbook.Worksheets[kv.Key.Index].kx;
						sxt.ApplyChanges(kv.Value);
					}
				}
			}
		}

		/// <summary>
		/// For each non-null rule whose grid r reports setRange, ai_ and aj_ are parsed when they
		/// hold a formula. The Second of each reference from CellMap.gi whose First is null is
		/// collected, and duplicates are kept. A parse failure is rethrown as a new
		/// InvalidFormulaException carrying the range text and the parser's message.
		/// </summary>
		private List<string> CollectFormulaNames(CellRange5 setRange)
		{
			List<string> result = new List<string>();
			foreach (var cs in Rules)
			{
				if (cs != null && cs.k.ToGrid().r(setRange))
				{
					//添加formula1公式的引用
					if (cs.ai_ != null && cs.ai_.IsFormula)
					{
						object f1;
						try
						{
							f1 = cs.ai_.GetParsedFormula(Owner.dl);
						}
						catch (InvalidFormulaException ex)
						{
							throw new InvalidFormulaException(
								$"The conditon format's formula in" +
								$" {setRange.ToString()} is invalid! [{ex.Message}]");
						}
						if (f1 != null)
						{
							var refs = Owner.Workbook.CellMap.gi(f1);
							foreach (var item in refs)
							{
								if (item.First == null)
								{
									result.Add(item.Second);
								}
							}
						}
					}
					//添加formula2公式的引用
					if (cs.aj_ != null && cs.aj_.IsFormula)
					{
						object f2;
						try
						{
							f2 = cs.aj_.GetParsedFormula(Owner.dl);
						}
						catch (InvalidFormulaException ex)
						{
							throw new InvalidFormulaException(
								$"The conditon format's formula in" +
								$" {setRange.ToString()} is invalid! [{ex.Message}]");
						}
						if (f2 != null)
						{
							var refs = Owner.Workbook.CellMap.gi(f2);
							foreach (var item in refs)
							{
								if (item.First == null)
								{
									result.Add(item.Second);
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same steps as MoveTo, except that the changes come from GetSubtotals with an explicit
		/// target range and unmatched keys are resolved in sy's workbook.
		/// </summary>
		public void CopyTo(NameRegistry brange, CellRange5 crange, CellRange5 range, IDataValidation sy)
		{
			var refs = this.CollectFormulaNames(crange);
			foreach (var r in refs)
			{
				brange.Names.Add(r);
			}
			var dic = this.workbook.CellMap.ff(this).GetSubtotals(this.owner, crange, sy.Owner, range);
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					if (ReferenceEquals(this.workbook.Protection, kv.Key.Workbook))
					{
						var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
						sxt.ApplyChanges(kv.Value);
					}
					else
					{
						var sxt = (DataValidationList)sy.Owner.Workbook.Worksheets[kv.Key.Index].kx;
						sxt.ApplyChanges(kv.Value);
					}
				}
			}
		}

		/// <summary>
		/// The target range takes the offsets as its row and column and crange's size. For example,
		/// crange of 3 rows by 2 columns with offsets 10 and 4 gives CellRange5(10, 4, 3, 2). The
		/// rest works as in the other overload.
		/// </summary>
		public void CopyTo(NameRegistry brange, CellRange5 crange, int rowOffset, int colOffset,  IDataValidation sy)
		{
			var refs = this.CollectFormulaNames(crange);
			foreach (var r in refs)
			{
				brange.Names.Add(r);
			}
			var dic = this.workbook.CellMap.ff(this).GetSubtotals(this.owner, crange, sy.Owner, new CellRange5(rowOffset, colOffset, crange.RowCount, crange.ColumnCount));
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					if (ReferenceEquals(this.workbook.Protection, kv.Key.Workbook))
					{
						var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
						sxt.ApplyChanges(kv.Value);
					}
					else
					{
						var sxt = (DataValidationList)sy.Owner.Workbook.Worksheets[kv.Key.Index].kx;
						sxt.ApplyChanges(kv.Value);
					}
				}
			}
		}

		/// <summary>
		/// Each NodeGroup names a root rule and child ranges. If the root is one of this list's
		/// rules, found by reference searching from the end, the first child reshapes it, or
		/// removes it when that child's Range has j set. Each later child then becomes a new rule
		/// from the root's n, and a root with no children is removed. If the root is not in this
		/// list, every child becomes a new rule here. CoveredCells is reset at the end.
		/// </summary>
		public void ApplyChanges(IList<NodeGroup> changes)
		{
			foreach (var ch in changes)
			{
				bool find = false;
				for (int i = rules.Count - 1; i >= 0; i--)
				{
					var dvl = rules[i];
					if (ReferenceEquals(dvl, ch.Root))
					{
						if (ch.Children != null && ch.Children.Count() > 0)
						{
							for (int j = 0; j < ch.Children.Count(); j++)
							{
								var rs = ch.Children.ElementAt(j);
								// Later children are still built from dvl even if the first child
								// removed it from the list.
								if (j == 0)
								{
									if (rs.Range.j)
									{
										rules.Remove(dvl);
									}
									else
									{
										dvl.k = CellRangeList.FromGrid(rs.Range);
										dvl.m(rs.GetValues(this.owner.kd as IWorksheet3), this.owner.dl);
									}
								}
								else
								{
									var dnsp = dvl.n();
									dnsp.k = CellRangeList.FromGrid(rs.Range);
									dnsp.m(rs.GetValues(this.owner.kd as IWorksheet3), this.owner.dl);
									this.rules.Add(dnsp);
								}
							}
						}
						else
						{
							rules.Remove(dvl);
						}
						find = true;
						// break ends the search once the root is handled, so a root is matched at
						// most once and removing it does not disturb the loop.
						break;
					}
				}
				if (!find && ch.Children != null && ch.Children.Any())
				{
					for (int j = 0; j < ch.Children.Count(); j++)
					{
						var rs = ch.Children.ElementAt(j);
						var dnsp = ((DataValidationRule)ch.Root).n();
						dnsp.k = CellRangeList.FromGrid(rs.Range);
						dnsp.m(rs.GetValues(this.owner.kd as IWorksheet3), this.owner.dl);
						this.rules.Add(dnsp);
					}
				}
			}
			CoveredCells = null;
		}
		/// <summary>
		/// The type pattern also skips null entries, since null never matches a type test.
		/// </summary>
		public IEnumerable<IValueRow> EnumerateRules()
		{
			foreach(var rc in this.rules)
			{
				if (rc is not DataValidationRule rt)
				{
					continue;
				}
				yield return rt;
			}
		}

		/// <summary>
		/// Reads the rule list of the sheet passed in, not this instance's rules.
		/// </summary>
		IEnumerable<IValueRow> ITableSource.GetTables(Worksheet3 sheet)
		{
			return ((DataValidationList)sheet.kx).EnumerateRules();
		}

		/// <summary>
		/// Returns true as soon as any given range is contained in or intersects a range of any
		/// rule, and false when none does, including when there are no rules; null or empty input
		/// throws.
		/// </summary>
		public bool CanAdd(IEnumerable<CellRange5> ranges)
		{
			if (ranges == null || !ranges.Any())
			{
				throw new ArgumentException(LocalizedMessages.ExceptionRangeEmpty);
			}
			var range = ranges.ToList();
			int rangeCount = range.Count;
			int count = rules.Count;
			for (int i = 0; i < count; i++)
			{
				var refers = rules[i].k;
				if (refers == null || refers.Count == 0)
					continue;
				int refersCount = refers.Count;
				for (int j = 0; j < rangeCount; j++)
				{
					var tRange = range[j];
					for (int k = 0; k < refersCount; k++)
					{
						var sRange = refers[k];
						if (sRange.ContainsRange(tRange) || sRange.Intersects(tRange))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// A lone single cell returns true at once; otherwise every cell is checked against the
		/// rules. No covered cells gives true, and some but not all covered gives false. All
		/// covered gives true only if each found rule is AreEquivalent to the first. Example: a
		/// 2-by-2 range with 3 covered cells compares 3 with 4 and returns false. The cell walk
		/// costs rows times columns times rules.
		/// </summary>
		public bool CanRemove(IEnumerable<CellRange5> ranges)
		{
			if (ranges == null || !ranges.Any())
			{
				throw new ArgumentException(LocalizedMessages.ExceptionRangeEmpty);
			}
			if (ranges.Count() == 1 && ranges.First().RowCount == 1 && ranges.First().ColumnCount == 1)
			{
				return true;
			}
			List<DataValidationRule> sps = new List<DataValidationRule>();
			int allCount = 0;
			foreach(var item in ranges)
			{
				for(int row=item.StartRow;row<item.StartRow+item.RowCount;row++)
				{
					for(int col = item.StartColumn; col < item.StartColumn + item.ColumnCount; col++)
					{
						// FirstOrDefault takes the first rule that covers the cell, so a cell
						// under two rules is counted once.
						var dvl = rules.FirstOrDefault(x => x.k.Any(y => y.ContainsRange(new CellRange5(row, col, 1, 1))));
						if(dvl != null)
						{
							sps.Add(dvl);
						}
						allCount++;
					}
				}
			}
			if(sps.Count == 0)
			{
				return true;
			}
			else if(sps.Count != allCount)
			{
				return false;
			}
			for(int i=1;i<sps.Count;i++)
			{
				if(!this.AreEquivalent(sps[0], sps[i]))
				{
					return false;
				}
			}
			return true;
		}
		#endregion
		#region 使用Name更新引用
		/// <summary>
		/// Applies the GetViewportCells changes to each affected sheet and returns true in every
		/// case; its parameters run column first, unlike IsOverlapping.
		/// </summary>
		public bool IsInRange(int col, int row, int cols, int rows, bool insert)
		{
			var dic = this.workbook.CellMap.ff(this).GetViewportCells(this.owner, col, row, cols, rows, insert);
			if (dic != null)
			{
				foreach (var kv in dic)
				{

					var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
					sxt.ApplyChanges(kv.Value);
				}
			}
			return true;
		}

		/// <summary>
		/// Same as IsInRange, but with GetDataRegions and row-first parameters; it also returns
		/// true in every case.
		/// </summary>
		public bool IsOverlapping(int row, int col, int rows, int cols, bool insert)
		{
			var dic = this.workbook.CellMap.ff(this).GetDataRegions(this.owner, row, col, rows, cols, insert);
			if (dic != null)
			{
				foreach (var kv in dic)
				{
					var sxt = (DataValidationList)this.workbook.Worksheets[kv.Key.Index].kx;
					sxt.ApplyChanges(kv.Value);
				}
			}
			return true;
		}
		#endregion
		#region 辅助方法
		/// <summary>
		/// Compares a fixed set of members and both formulas as returned by d against the owner
		/// sheet. The ranges in k are not compared, so rules on different cells can be equivalent.
		/// </summary>
		private bool AreEquivalent(DataValidationRule vls, DataValidationRule vld)
		{
			return vls.p == vld.p &&
				vls.Type == vld.Type &&
				vls.v == vld.v &&
				vls.t == vld.t &&
				vls.u == vld.u &&
				vls.s == vld.s &&
				vls.o == vld.o &&
				vls.Operator == vld.Operator &&
				vls.x == vld.x &&
				vls.w == vld.w &&
				vls.r == vld.r &&
				vls.q == vld.q &&
				vls.d(FormulaIndex.Formula1, this.owner) == vld.d(FormulaIndex.Formula1, this.owner) &&
				vls.d(FormulaIndex.Formula2, this.owner) == vld.d(FormulaIndex.Formula2, this.owner);
		}

		/// <summary>
		/// Callers pass (Row, Column) into (column, row), and ContainsCell(column, row) gets them
		/// swapped back as (row, column), so the cell looked up is the right one.
		/// </summary>
		private DataValidationRule FindRuleAt(int column, int row)
		{
			foreach (var vs in rules)
			{
				foreach (var r in vs.k)
				{
					if (r.ContainsCell(row, column))
					{
						return vs;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// IsValidFormulas runs first, so a rejected call throws before any rule is created or
		/// added; the new rule takes refers as its ranges directly.
		/// </summary>
		private void AddRule(ValidationType type, ValidationAlertStyle2 opera, ValidationOperator2 compType, object formula1, object formula2, CellRangeList refers)
		{
			if (!IsValidFormulas(type, compType, formula1, formula2))
			{
				throw new ArgumentException(LocalizedMessages.ExceptionInvalidArgument);
			}
			var item = new DataValidationRule();
			item.Type = type;
			item.t = opera;
			item.Operator = compType;
			item.f(FormulaIndex.Formula1, formula1);
			item.f(FormulaIndex.Formula2, formula2);
			item.k = refers;
			item.p = true;
			item.r = true;
			item.q = true;
			this.rules.Add(item);
		}

		/// <summary>
		/// Only Whole, Decimal, Date, Time and TextLength are checked: formula1 must be '='-text or
		/// be accepted by ValueComparer2.a. formula2 is checked the same way only for Between and
		/// NotBetween, so Whole with GreaterThan ignores formula2 entirely. None, Custom and every
		/// other type always pass.
		/// </summary>
		private bool IsValidFormulas(ValidationType type, ValidationOperator2 compType, object formula1, object formula2)
		{
			switch (type)
			{
				case ValidationType.Whole:
				case ValidationType.Decimal:
				case ValidationType.Date:
				case ValidationType.Time:
				case ValidationType.TextLength:
					if (!IsFormulaText(formula1) && !ValueComparer2.a(formula1))
					{
						return false;
					}
					if ((compType == ValidationOperator2.Between || compType == ValidationOperator2.NotBetween) &&
						!(IsFormulaText(formula2) || ValueComparer2.a(formula2)))
					{
						return false;
					}
					return true;
				case ValidationType.None:
				case ValidationType.Custom:
				default:
					return true;
			}
		}

		/// <summary>
		/// True only for strings whose first character is '=' under ordinal comparison, so ' =A1'
		/// with a leading space, or any non-string value, is not formula text.
		/// </summary>
		private bool IsFormulaText (object formula)
		{
			return formula is string && formula.ToString().StartsWith("=", StringComparison.Ordinal);
		}

		/// <summary>
		/// Overwrites type, alert style, operator and both formulas on an existing rule; its ranges
		/// and other members stay as they were.
		/// </summary>
		private void UpdateRule(DataValidationRule dvl, ValidationType type, ValidationAlertStyle2 opera, ValidationOperator2 compType, object formula1, object formula2)
		{
			dvl.Type = type;
			dvl.t = opera;
			dvl.Operator = compType;
			dvl.f(FormulaIndex.Formula1, formula1);
			dvl.f(FormulaIndex.Formula2, formula2);
		}
		#endregion
		#region 复制
		/// <summary>
		/// MemberwiseClone copies the fields, and then owner, workbook, the CoveredCells cache
		/// (through aa) and the rule list are replaced, so the clone gets its own list with each
		/// rule taken through n. When the target sheet is in another workbook, sheet indexes above
		/// zero referenced by ai_ or aj_ are passed to SetSheetValue and recorded in dic.
		/// </summary>
		public DataValidationList Clone(Worksheet3 ws)
		{
			DataValidationList rtn = (DataValidationList)this.MemberwiseClone();
			rtn.owner = ws;
			rtn.workbook = ws.Workbook;
			if (this.coveredCells != null)
			{
				rtn.coveredCells = this.coveredCells.aa();
			}
			bool ws1 = this.Owner.Workbook == ws.Workbook;
			rtn.rules = new System.Collections.Generic.List<DataValidationRule>();
			foreach (DataValidationRule cont in this.rules)
			{
				if (!ws1)
				{
					// dic is the Protection's de map when that is set, otherwise a new dictionary
					// for this rule only; the TryGetValue check keeps an index already in dic from
					// being passed to SetSheetValue again.
					var dic = this.Owner.Workbook.Protection.de ?? new Dictionary<int, int>();
					if (cont.ai_ != null)
					{
						ITableReference f = cont.ai_.GetParsedFormula(this.Owner.dl) as ITableReference;
						if (f != null)
						{
							foreach (var item in f.CellRefs)
							{
								if (item.SheetIndex > 0 && !dic.TryGetValue(item.SheetIndex, out var cfIndex))
								{
									cfIndex = this.Owner.Workbook.SetSheetValue(item.SheetIndex, ws.Workbook);
									dic.Add(item.SheetIndex, cfIndex);
								}
							}
						}
					}
					if (cont.aj_ != null)
					{
						ITableReference f = cont.aj_.GetParsedFormula(this.Owner.dl) as ITableReference;
						if (f != null)
						{
							foreach (var item in f.CellRefs)
							{
								if (item.SheetIndex > 0 && !dic.TryGetValue(item.SheetIndex, out var cfIndex))
								{
									cfIndex = this.Owner.Workbook.SetSheetValue(item.SheetIndex, ws.Workbook);
									dic.Add(item.SheetIndex, cfIndex);
								}
							}
						}
					}
				}
				rtn.rules.Add(cont.n());
			}
			return rtn;
		}
		#endregion
	}
}
