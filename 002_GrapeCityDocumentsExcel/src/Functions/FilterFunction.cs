/*
 * Implements the dynamic-array functions FILTER, SORT, SORTBY, UNIQUE and SINGLE, an
 * anchor-reference resolver, a QUERY entry that only reports CalcError.Name, and the numeric
 * functions COMBINA, ABS, SUM, SUMIF and SUMIFS. Each class declares its name and argument specs
 * in its constructor, and its evaluate override reads arguments from the Dependency through calls
 * such as ol, oo and oq. Failures are written to a.jz, and the method then returns null, default
 * or 0.0. The array functions copy selected or reordered cells into a ValueGrid and return it
 * wrapped by rb in a new CalcResultCell. SUMIF and SUMIFS turn criteria into CalcOperand objects
 * through CalcHelper.a and qq, then total the sum range with ql.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
   // Dynamic Array Functions
   /*
      AnchorArray
      FILTER
      SORT
      SORTBY
      UNIQUE
      SINGLE
      QUERY
   */

   internal class AnchorArrayFunction : ReferenceFunction
   {
      public AnchorArrayFunction()
         : base("AnchorArray")
      {
         m = new ArgSpecList(ArgType.Value);
      }

      /// <summary>
      /// Always yields exactly one item: the resolved anchor when the first argument's ix is
      /// Reference, otherwise default with a.jz set to CalcError.Value.
      /// </summary>
      public override System.Collections.Generic.IEnumerable<CellResult> EnumerateResults(CalcContext2 a, Dependency b)
      {
         var itemsArgs = b.ol(a, 0);
         if (itemsArgs.ix == ResultKind.Reference)
         {
            var itemsRes = AnchorArrayFunction.ResolveAnchor(a, itemsArgs.jc);
            yield return itemsRes;
         }
         else
         {
            a.jz = CalcError.Value;
            yield return default;
         }
      }

      /// <summary>
      /// Takes the first reference and widens it to the block that gy or hb reports for that cell;
      /// every rejected input sets CalcError.Ref and returns default.
      /// </summary>
      public static CellResult ResolveAnchor(CalcContext2 a, IEnumerable<CellResult> b)
      {
         var arrRef = b.First();

         // Only a lone reference passes: more than one entry, aa being set, or z or y above 1 are
         // all rejected.
         if (b.Count() > 1 || arrRef.aa || arrRef.z > 1 || arrRef.y > 1)
         {
            a.jz = CalcError.Ref;
            return default;
         }

         // Wraps the reference in a fresh CalcResultCell and reads it back through ro with the
         // current sheet's Name, then continues with the first entry returned.
         var resolved = new CalcResultCell(a.jr, true);
         resolved.f(arrRef);
         var err = CalcError.None;
         arrRef = resolved.ro(a.jq.Name, ref err).First();

         // A null from a.jq.go, or a cell for which HasFormula is false, cannot act as an anchor.
         var w = a.jq.go(arrRef);
         if (w == null)
         {
            a.jz = CalcError.Ref;
            return default;
         }
         if (!w.HasFormula(arrRef.m, arrRef.n))
         {
            a.jz = CalcError.Ref;
            return default;
         }
         var f = w.gy(arrRef.m, arrRef.n);
         // When f.s is false the anchor must sit exactly at f.g and f.h, and the result becomes o
         // = m + f.i - 1 and p = n + f.j - 1; for example, m=2, n=3, i=4 and j=2 give o=5 and p=4.
         if (!f.s)
         {
            if (f.g == arrRef.m && f.h == arrRef.n)
            {
               arrRef = new CellResult
               {
                  iwd = arrRef.iwd,
                  iwg = CellResultKind.Row | CellResultKind.Column | CellResultKind.Range,
                  m = arrRef.m,
                  n = arrRef.n,
                  o = arrRef.m + f.i - 1,
                  p = arrRef.n + f.j - 1,
                  iwe = arrRef.iwe
               };
            }
            else
            {
               // The anchor lies inside that block but is not its g,h corner, so it is refused.
               a.jz = CalcError.Ref;
               return default;
            }
         }
         else
         {
            // Otherwise hb is consulted, and the reference is widened only when j.s is false and
            // j.i or j.j exceeds 1; in every other case the single-cell reference from ro is
            // returned unchanged.
            var j = w.hb(arrRef.m, arrRef.n);
            if (!j.s && (j.i > 1 || j.j > 1))
            {
               arrRef = new CellResult
               {
                  iwd = arrRef.iwd,
                  iwg = CellResultKind.Row | CellResultKind.Column | CellResultKind.Range,
                  m = arrRef.m,
                  n = arrRef.n,
                  o = arrRef.m + j.i - 1,
                  p = arrRef.n + j.j - 1,
                  iwe = arrRef.iwe
               };
            }
         }
         return arrRef;
      }
   }

   // Modeled based on https://support.microsoft.com/en-us/office/filter-function-f4f7cf82-2b4f-4bde-8431-13f3070de311

   internal class FilterFunction : ArrayFunctionBase
   {
      public FilterFunction()
         : base("FILTER")
      {
         m = new ArgSpecList(ArgType.Value, ArgType.Value, ArgType.Value);
         gx = true;
      }

      /// <summary>
      /// Keeps the rows or columns of arrArg whose matching include cell passes CalcHelper.u. The
      /// include argument's shape decides which of three branches runs.
      /// </summary>
      public override CalcReferenceResult Evaluate2(CalcContext2 a, Dependency b)
      {
         var arrArg = b.ol(a, 0);
         var incArg = b.ol(a, 1);
         var errArg = b.ol(a, 2);

         // An include argument that is null, or whose jh and ji both exceed 1, is rejected with
         // Value.
         if (incArg == null || incArg.jh > 1 && incArg.ji > 1)
         {
            a.jz = CalcError.Value;
            return null;
         }

         // Whichever extent of the include argument exceeds 1 must equal that extent of arrArg;
         // for example, an include jh of 5 against an arrArg jh of 4 fails.
         if (incArg.jh > 1 && incArg.jh != arrArg.jh
             || incArg.ji > 1 && incArg.ji != arrArg.ji)
         {
            a.jz = CalcError.Value;
            return null;
         }

         // With a 1x1 include, arrArg must have jh or ji equal to 1. The single flag then returns
         // the whole of arrArg unchanged or nothing at all.
         if (incArg.jh == 1 && incArg.ji == 1)
         {
            if (arrArg.jh != 1 && arrArg.ji != 1)
            {
               a.jz = CalcError.Value;
               return null;
            }
            var err = CalcError.None;
            // Only the boolean that u returns is used; the err it fills is not read afterward.
            if (CalcHelper.u(incArg.qk(0, 0), ref err, a.jr.jk))
               return arrArg;
            // When nothing is kept, the third argument is returned as the whole result if present;
            // otherwise a.jz becomes CalcError.Calc.
            if (errArg != null)
               return errArg;
            a.jz = CalcError.Calc;
            return null;
         }
         else if (incArg.jh > 1)
         {
            // Scans qk(row, 0) of the include argument and records each row index that passes.
            var indices = new List<int>();
            for (int row = 0; row < incArg.jh; row++)
            {
               var err = CalcError.None;
               if (CalcHelper.u(incArg.qk(row, 0), ref err, a.jr.jk))
                  indices.Add(row);
            }
            if (indices.Count == 0)
            {
               if (errArg != null)
                  return errArg;
               a.jz = CalcError.Calc;
               return null;
            }
            // The output keeps every column; output row r copies arrArg row indices[r]. For
            // example, flags true, false, true give indices {0, 2} and a 2-row grid.
            var outRes = new ValueGrid(indices.Count, arrArg.ji);
            for (int row = 0; row < indices.Count; row++)
            {
               for (int col = 0; col < arrArg.ji; col++)
               {
                  outRes[row, col] = arrArg.qk(indices[row], col);
               }
            }
            // The grid is handed to a new CalcResultCell through rb, the same hand-off every array
            // branch in this file uses.
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
         else
         {
            // Mirrors the row branch, reading flags with qk(0, col) and keeping every row of
            // arrArg.
            var indices = new List<int>();
            for (int col = 0; col < incArg.ji; col++)
            {
               var err = CalcError.None;
               if (CalcHelper.u(incArg.qk(0, col), ref err, a.jr.jk))
                  indices.Add(col);
            }
            if (indices.Count == 0)
            {
               if (errArg != null)
                  return errArg;
               a.jz = CalcError.Calc;
               return null;
            }
            var outRes = new ValueGrid(arrArg.jh, indices.Count);
            for (int row = 0; row < arrArg.jh; row++)
            {
               for (int col = 0; col < indices.Count; col++)
               {
                  int c = indices[col];
                  outRes[row, col] = arrArg.qk(row, c);
               }
            }
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
      }
   }

   internal class SortFunction : ArrayFunctionBase
   {
      public SortFunction()
         : base("SORT")
      {
         m = new ArgSpecList(new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number, 1), new ArgSpec(ArgType.Number, 1), new ArgSpec(ArgType.Logical, false));
         gx = true;
      }

      public override CalcReferenceResult Evaluate2(CalcContext2 a, Dependency b)
      {
         var valueArg = b.ol(a, 0);
         // ArgConverter.a receives CalcError.Num for failures, and a.jz is checked only once,
         // after all four arguments have been read.
         var sortIndexArg = ArgConverter.a(b.oo(a, 1), a, CalcError.Num);
         int sortOrderArg = ArgConverter.a(b.oo(a, 2), a, CalcError.Num);
         var byColArg = b.oq(a, 3);
         int dataRows = valueArg.jh;
         int dataCols = valueArg.ji;
         if (a.jz != CalcError.None)
            return null;

         // The index is 1-based and is bounded by dataRows when sorting by column, otherwise by
         // dataCols; for example, index 4 on 3-column data sorted by rows gives Value.
         if (sortIndexArg < 1 || sortIndexArg > (byColArg ? dataRows : dataCols))
         {
            a.jz = CalcError.Value;
            return null;
         }

         // The order has to be exactly 1 or -1 because CompareValues multiplies its comparison by
         // it.
         if ((sortOrderArg != 1) && (sortOrderArg != -1))
         {
            a.jz = CalcError.Value;
            return null;
         }

         // By column: column indices are reordered by comparing their values in row sortIndexArg -
         // 1.
         if (byColArg)
         {
            var order = new List<int>();
            for (int col = 0; col < dataCols; col++) order.Add(col);
            // List.Sort is not stable, so the x - y tie-break keeps equal keys in their original
            // order.
            order.Sort((x, y) =>
            {
               var left = valueArg.qk(sortIndexArg - 1, x);
               var right = valueArg.qk(sortIndexArg - 1, y);
               int c = CompareValues(a.jr.jk, left, right, sortOrderArg);
               if (c != 0) return c;
               return x - y;
            });
            // The output has the input's size; output column col is taken from source column
            // order[col].
            var outRes = new ValueGrid(dataRows, dataCols);
            for (int row = 0; row < dataRows; row++)
            {
               for (int col = 0; col < dataCols; col++)
               {
                  outRes[row, col] = valueArg.qk(row, order[col]);
               }
            }
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
         else
         {
            // By row: row indices are reordered by comparing their values in column sortIndexArg -
            // 1, with the same stable tie-break.
            var order = new List<int>();
            for (int row = 0; row < dataRows; row++) order.Add(row);
            order.Sort((x, y) =>
            {
               var left = valueArg.qk(x, sortIndexArg - 1);
               var right = valueArg.qk(y, sortIndexArg - 1);
               int c = CompareValues(a.jr.jk, left, right, sortOrderArg);
               if (c != 0) return c;
               return x - y;
            });
            var outRes = new ValueGrid(dataRows, dataCols);
            for (int row = 0; row < dataRows; row++)
            {
               for (int col = 0; col < dataCols; col++)
               {
                  outRes[row, col] = valueArg.qk(order[row], col);
               }
            }
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
      }

      // Empty values always go last, whatever the sort order
      private static int CompareValues(IIndexedValues reader, CalcValue2 left, CalcValue2 right, int order)
      {
         if (left.h == CellValueType.Empty)
         {
            if (right.h == CellValueType.Empty)
               return 0;
            return 1;
         }
         if (right.h == CellValueType.Empty)
            return -1;
         var err = CalcError.None;
         // Empty values return before the multiplication, so -1 reverses only non-empty pairs.
         // Ascending [3, empty, 1] becomes [1, 3, empty], and descending gives [3, 1, empty].
         return ValueComparer.CompareValues(ref err, reader, left, right, false) * order;
      }
   }

   internal class SortByFunction : ArrayFunctionBase
   {
      public SortByFunction()
         : base("SORTBY")
      {
         m = new ArgSpecList(ArgType.Value);
         n = new ArgSpecList(new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number, 1));
         gx = true;
      }

      /// <summary>
      /// Sorts arr by one or more key arrays, each with its own order, comparing the keys in
      /// argument order so that later keys only break ties.
      /// </summary>
      public override CalcReferenceResult Evaluate2(CalcContext2 a, Dependency b)
      {
         var arr = b.ol(a, 0);
         // Keys sit at odd positions and orders at the following even ones. With b.hn = 4,
         // itemPairs = 2: the keys come from positions 1 and 3, the first order from position 2,
         // and the second order defaults to 1 because 4 is not below b.hn.
         int itemPairs = (b.hn / 2);
         var keys = new CalcReferenceResult[itemPairs];
         var sortOrders = new int[itemPairs];
         int rows = 1, cols = 1;
         for (int i = 0; i < itemPairs; i++)
         {
            keys[i] = b.ol(a, i * 2 + 1);
            if (keys[i] == null)
            {
               a.jz = CalcError.Value;
               return null;
            }
            // The first key fixes rows and cols for all later keys. It is refused when both exceed
            // 1, or when its jh differs from arr.jh and its ji also differs from arr.ji; one
            // matching extent is enough.
            if (i == 0)
            {
               (rows, cols) = (keys[i].jh, keys[i].ji);
               if (rows > 1 && cols > 1 || (rows != arr.jh && cols != arr.ji))
               {
                  a.jz = CalcError.Value;
                  return null;
               }
            }
            else
            {
               if(keys[i].jh != rows || keys[i].ji != cols)
               {
                  a.jz = CalcError.Value;
                  return null;
               }
            }
            // An order is read only when its position exists, and it must be 1 or -1.
            if ((i* 2 + 2) < b.hn)
            {
               sortOrders[i]= ArgConverter.a(b.oo(a,i* 2 + 2), a, CalcError.Num);
               if(sortOrders[i] != 1 && sortOrders[i] != -1)
               {
                  a.jz = CalcError.Value;
                  return null;
               }

            }
            else
            {
               sortOrders[i] = 1;
            }
         }

         int dataRows = arr.jh;
         int dataCols = arr.ji;
         // The direction comes from the first key alone: rows above 1 reorders rows, and anything
         // else, a 1x1 key included, reorders columns.
         if (rows > 1)
         {
            var order = new List<int>();
            for (int row = 0; row < dataRows; row++) order.Add(row);
            order.Sort((x, y) =>
            {
               // Because every key has the same shape, either all keys take part or none do; with
               // none, only the index tie-break runs and the order stays unchanged.
               for (int k = 0; k < keys.Length; k++)
               {
                  if (keys[k].jh > 1)
                  {
                     var left = keys[k].qk(x, 0);
                     var right = keys[k].qk(y, 0);
                     var err = CalcError.None;
                     // Unlike SORT, empty values are not forced last here; they go straight to
                     // ValueComparer and are reversed along with everything else by a -1 order.
                     int c = ValueComparer.CompareValues(ref err, a.jr.jk, left, right, false);
                     if (c != 0)
                        return c * sortOrders[k];
                  }
               }
               return x - y;
            });
            var outRes = new ValueGrid(dataRows, dataCols);
            for (int row = 0; row < dataRows; row++)
            {
               for (int col = 0; col < dataCols; col++)
               {
                  outRes[row, col] = arr.qk(order[row], col);
               }
            }
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
         else
         {
            var order = new List<int>();
            for (int col = 0; col < dataCols; col++) order.Add(col);
            order.Sort((x, y) =>
            {
               for (int k = 0; k < keys.Length; k++)
               {
                  if (keys[k].ji > 1)
                  {
                     var left = keys[k].qk(0, x);
                     var right = keys[k].qk(0, y);
                     var err = CalcError.None;
                     int c = ValueComparer.CompareValues(ref err, a.jr.jk, left, right, false);
                     if (c != 0)
                        return c * sortOrders[k];
                  }
               }
               return x - y;
            });
            var outRes = new ValueGrid(dataRows, dataCols);
            for (int row = 0; row < dataRows; row++)
            {
               for (int col = 0; col < dataCols; col++)
               {
                  outRes[row, col] = arr.qk(row, order[col]);
               }
            }
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
      }
   }

   internal class UniqueFunction : ArrayFunctionBase
   {
      public UniqueFunction()
         : base("UNIQUE")
      {
         m = new ArgSpecList(ArgType.Value, ArgType.Logical, ArgType.Logical);
         gx = true;
      }

      /// <summary>
      /// Keeps the first occurrence of each distinct row, or of each column when byCol is true.
      /// When onceApplies is true it keeps only entries that occur exactly once, in order of first
      /// appearance.
      /// </summary>
      public override CalcReferenceResult Evaluate2(CalcContext2 a, Dependency b)
      {
         var arr = b.ol(a, 0);
         var byCol = b.oq(a, 1);
         var onceApplies = b.oq(a, 2);
         var ws = arr.kg;

         // The invariant culture's CompareInfo builds the case-insensitive text keys used by
         // UniqueCellKey.
         var comp = CultureInfo.InvariantCulture.CompareInfo;
         var arrToIndex = new Dictionary<UniqueRowKey, int>();

         if (byCol)
         {
            int maxCols = arr.ji;
            // With a non-null ws, a reference first has ws.ft called on its range, and the scan is
            // then capped at ws.UsedRange.j + 1 columns; for example, arr.ji = 100 with
            // UsedRange.j = 4 scans 5 columns.
            if (ws != null)
            {
               if (arr.ix == ResultKind.Reference)
               {
                  var err = CalcError.None;
                  var arrRef = arr.ro(a.jq.Name, ref err).First();
                  ws.ft(new CellRange(arrRef.m, arrRef.n, arrRef.y, arrRef.z));
               }
               maxCols = Math.Min(arr.ji, ws.UsedRange.j + 1);
            }
            var newCols = new List<int>();
            for (int col = 0; col < maxCols; col++)
            {
               var arrRow = new CalcValue2[arr.jh];
               for (int row = 0; row < arr.jh; row++)
               {
                  arrRow[row] = arr.qk(row, col);
               }
               var arrEq = new UniqueRowKey(arrRow, comp, b);
               // A new key records its first index and keeps it. A repeat with onceApplies removes
               // that first index; List.Remove of an index already gone does nothing, so A, B, A,
               // A leaves only B's index.
               if (!arrToIndex.ContainsKey(arrEq))
               {
                  arrToIndex[arrEq] = col;
                  newCols.Add(col);
               }
               else if (onceApplies)
               {
                  newCols.Remove(arrToIndex[arrEq]);
               }
            }
            // When every column was removed as a duplicate, the result is CalcError.Calc.
            if (newCols.Count == 0)
            {
               a.jz = CalcError.Calc;
               return null;
            }
            var outRes = new ValueGrid(arr.jh, newCols.Count);
            for (int row = 0; row < arr.jh; row++)
            {
               for (int col = 0; col < newCols.Count; col++)
               {
                  outRes[row, col] = arr.qk(row, newCols[col]);
               }
            }
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
         else
         {
            // Mirrors the column branch for rows, capping the scan at ws.UsedRange.i + 1 and
            // building each key from all arr.ji values of a row.
            int maxRows = arr.jh;
            if (ws != null)
            {
               if (arr.ix == ResultKind.Reference)
               {
                  var err = CalcError.None;
                  var arrRef = arr.ro(a.jq.Name, ref err).First();
                  ws.ft(new CellRange(arrRef.m, arrRef.n, arrRef.y, arrRef.z));
               }
               maxRows = Math.Min(arr.jh, ws.UsedRange.i + 1);
            }
            var newRows = new List<int>();
            for (int row = 0; row < maxRows; row++)
            {
               var arrCol = new CalcValue2[arr.ji];
               for (int col = 0; col < arr.ji; col++)
               {
                  arrCol[col] = arr.qk(row, col);
               }
               var arrEq = new UniqueRowKey(arrCol, comp, b);
               if (!arrToIndex.ContainsKey(arrEq))
               {
                  arrToIndex[arrEq] = row;
                  newRows.Add(row);
               }
               else if (onceApplies)
               {
                  newRows.Remove(arrToIndex[arrEq]);
               }
            }
            if (newRows.Count == 0)
            {
               a.jz = CalcError.Calc;
               return null;
            }
            var outRes = new ValueGrid(newRows.Count, arr.ji);
            for (int row = 0; row < newRows.Count; row++)
            {
               for (int col = 0; col < arr.ji; col++)
               {
                  outRes[row, col] = arr.qk(newRows[row], col);
               }
            }
            var r = new CalcResultCell(a.jr, true);
            r.rb(outRes);
            return r;
         }
      }

      //Basic hash logic for dictionary based on the values
      class UniqueRowKey
      {
         /// <summary>
         /// One key per cell, in position order. Equals requires the same count and pairwise-equal
         /// cell keys, so equal cells in different positions do not match.
         /// </summary>
         readonly List<UniqueCellKey> values;

         public UniqueRowKey(CalcValue2[] a, CompareInfo b, Dependency c)
         {
            values = new List<UniqueCellKey>();
            foreach (var v in a)
               values.Add(new UniqueCellKey(v, b, c));
         }

         public override bool Equals(object a)
         {
            if (a == null || GetType() != a.GetType())
               return false;
            UniqueRowKey o = (UniqueRowKey)a;

            if (o.values.Count != values.Count)
               return false;
            for (int i = 0; i < values.Count; i++)
            {
               if (!values[i].Equals(o.values[i]))
                  return false;
            }
            return true;
         }

         public override int GetHashCode()
         {
            // A 7/31 polynomial hash that depends on order; for two cells with hashes h1 and h2 it
            // yields 31 * (31 * 7 + h1) + h2.
            int hash = 7;
            foreach (var item in values)
            {
               hash = 31 * hash + (item != null ? item.GetHashCode() : 0);
            }
            return hash;
         }
      }

      /// <summary>
      /// Per-cell key. Text is compared through a case-insensitive invariant SortKey, so "Apple"
      /// and "apple" match; other values go through ValueComparer.
      /// </summary>
      class UniqueCellKey
      {
         private readonly CalcValue2 value;
         private readonly SortKey sortKey;
         private readonly Dependency options;

         public UniqueCellKey(CalcValue2 v, CompareInfo cmp, Dependency opts)
         {
            value = v;
            options = opts;

            // The string comes from v.a(opts.hp), and its SortKey is built with
            // CompareOptions.IgnoreCase.
            if (v.h == CellValueType.Text)
            {
               string str = v.a(opts.hp);
               sortKey = cmp.GetSortKey(str, CompareOptions.IgnoreCase);
            }
            else
            {
               sortKey = null;
            }
         }

         public override bool Equals(object a)
         {
            if (a == null || GetType() != a.GetType())
               return false;
            UniqueCellKey o = (UniqueCellKey)a;

            // Two text keys compare by SortKey. Any other pairing falls back to
            // ValueComparer.CompareValues with its last argument true, where 0 means equal.
            if (sortKey != null && o.sortKey != null)
               return sortKey.Equals(o.sortKey);

            var err = CalcError.None;
            return ValueComparer.CompareValues(ref err, options.hp, value, o.value, true) == 0;
         }

         public override int GetHashCode()
         {
            if (sortKey != null)
               return sortKey.GetHashCode();
            return value.GetHashCode();
         }
      }
   }


   internal class SingleFunction : ArrayFunctionBase
   {
      public SingleFunction()
         : base("SINGLE")
      {
         gw = ArgType.Number | ArgType.Text | ArgType.Logical | ArgType.Error | ArgType.CellReference;
         m = new ArgSpecList(ArgType.Value);
         gx = true;
         ReferenceAxes = ReferenceAxis.Row;
      }

      /// <summary>
      /// A 1x1 argument with jd of 1 is returned as is. A reference is reduced to one cell chosen
      /// by a.ju or a.jt. Any other value yields its qk(0, 0).
      /// </summary>
      public override CalcReferenceResult Evaluate2(CalcContext2 a, Dependency b)
      {
         var arg0 = b.ol(a, 0);
         if (arg0.jd == 1 && arg0.jh == 1 && arg0.ji == 1)
         {
            return arg0;
         }
         if (arg0.ix == ResultKind.Reference)
         {
            var err = CalcError.None;
            var arrRef = arg0.ro(a.jq.Name, ref err).First();
            // When y is 1, a.ju must lie between n and p inclusive, and the result is the cell (m,
            // a.ju); for example, n=2 and p=6 with a.ju=4 give (m, 4), while a.ju=7 falls through
            // to Value.
            if (arrRef.y == 1)
            {
               if (a.ju >= arrRef.n && a.ju <= arrRef.p)
               {
                  var r = new CellResult()
                  {
                     iwd = arrRef.iwd,
                     iwg = CellResultKind.Row | CellResultKind.Column,
                     m = arrRef.m,
                     n = a.ju,
                     iwe = arrRef.iwe
                  };
                  var cellResult = new CalcResultCell(a.jr, true);
                  cellResult.f(r);
                  return cellResult;
               }
            }
            else if (arrRef.z == 1)
            {
               // When z is 1, a.jt must lie between m and o inclusive, and the result is the cell
               // (a.jt, n).
               if (a.jt >= arrRef.m && a.jt <= arrRef.o)
               {
                  var c = new CellResult()
                  {
                     iwd = arrRef.iwd,
                     iwg = CellResultKind.Row | CellResultKind.Column,
                     m = a.jt,
                     n = arrRef.n,
                     iwe = arrRef.iwe
                  };
                  var cellResult = new CalcResultCell(a.jr, true);
                  cellResult.f(c);
                  return cellResult;
               }
            }
            // A reference of any other shape, or one whose position is outside the bounds, gives
            // CalcError.Value.
            a.jz = CalcError.Value;
            return null;
         }
         var valueResult = new CalcResultCell(a.jr, true);
         valueResult.ra(arg0.qk(0, 0));
         return valueResult;
      }
   }

   internal class QueryFunction : ArrayFunctionBase
   {
      public QueryFunction()
         : base("QUERY")
      {
         m = new ArgSpecList(ArgType.Value, 255);
      }

      /// <summary>
      /// Never computes anything: it always sets a.jz to CalcError.Name and returns a new
      /// CalcResultCell that has not been filled.
      /// </summary>
      public override CalcReferenceResult Evaluate2(CalcContext2 a, Dependency b)
      {
         a.jz = CalcError.Name;
         return new CalcResultCell(a.jr, true);
      }
   }

   internal class CombinaFunction : FunctionBase2
   {
      public CombinaFunction()
         : base("COMBINA")
      {
         m = new ArgSpecList(new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number));
      }

      /// <summary>
      /// Returns the count of combinations with repetition, C(n + k - 1, k): it multiplies n
      /// through n + k - 1, then divides by 2 through k. For example, n=4 and k=3 give 4*5*6 = 120,
      /// then 120 / 2 / 3 = 20.
      /// </summary>
      protected override double EvaluateNumber2(CalcContext2 a, Dependency b)
      {
         double arg0 = b.oo(a, 0);
         double arg1 = b.oo(a, 1);
         if (arg0 < 0 || arg1 < 0)
         {
            a.jz = CalcError.Num;
            return 0.0;
         }
         int num = ArgConverter.a(arg0, a, CalcError.Num);
         int num2 = ArgConverter.a(arg1, a, CalcError.Num);
         double num3 = 1.0;
         // The first argument is checked for negatives both as a double and after conversion to
         // int by ArgConverter.a.
         if (num >= 0 && num2 >= 0)
         {
            // k = 0 returns 1 for any n, including n = 0.
            if (num2 == 0)
            {
               return 1.0;
            }
            // n = 0 with k > 0 is not handled by the loops and ends in CalcError.Num.
            if (num >= 1)
            {
               for (int i = 1; i <= num2; i++)
               {
                  num3 *= (double)(num + i - 1);
               }
               for (int j = 2; j <= num2; j++)
               {
                  num3 /= (double)j;
               }
               return num3;
            }
         }
         a.jz = CalcError.Num;
         return 0.0;
      }
   }

   internal class AbsFunction : FunctionBase2
   {
      public AbsFunction()
         : base("ABS")
      {
         m = new ArgSpecList(ArgType.Number, 1);
      }

      protected override double EvaluateNumber2(CalcContext2 a, Dependency b)
      {
         return Math.Abs(b.oo(a, 0));
      }
   }

   internal partial class SumFunction : FunctionBase2
   {
      public SumFunction()
         : base("SUM")
      {
         n = new ArgSpecList(ArgType.Value);
      }

      /// <summary>
      /// a.jz is written only when SumValues reports an error, so an error already in a.jz is not
      /// cleared here.
      /// </summary>
      protected override double EvaluateNumber2(CalcContext2 a, Dependency b)
      {
         CalcError calcError = CalcError.None;
         var res = SumValues(ref calcError, b.ok(a, 0), false);
         if (calcError != CalcError.None)
            a.jz = calcError;
         return res;
      }

      /// <summary>
      /// Null entries are skipped. Any entry with iv set makes the whole sum 0 with Value.
      /// Otherwise each entry's ql total is added, and ql can update e.
      /// </summary>
      public static double SumValues(ref CalcError e, CalcReferenceResult[] b, bool ignoreError = false)
      {
         var calcError = e;
         double num = 0.0;
         foreach (var m in b)
         {
            if (m == null)
               continue;
            if (m.iv)
            {
               e = CalcError.Value;
               return 0.0;
            }
            num += m.ql(ref e, out _, false);
         }
         // With ignoreError, e is restored to its incoming value, dropping errors from ql; the iv
         // early return still reports Value.
         if (ignoreError)
            e = calcError;
         return num;
      }
   }

   internal class SumIfFunction : FunctionBase2
   {
      public SumIfFunction()
         : base("SUMIF")
      {
         m = new ArgSpecList(new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Value));
      }

      protected override double EvaluateNumber2(CalcContext2 a, Dependency b)
      {
         CalcReferenceResult arg0 = b.ol(a, 0);
         if (a.jz != CalcError.None)
         {
            return 0.0;
         }
         // If reading the criterion fails and a.ka is true, the result is 0. Otherwise the error
         // code is stored in arg.m, a.ri() is called, and evaluation goes on with that error as
         // the criterion.
         CalcValue2 arg = b.on(a, 1);
         if (a.jz != CalcError.None)
         {
            if (a.ka)
            {
               return 0.0;
            }
            arg.m = a.jz;
            a.ri();
         }
         CalcReferenceResult sumRange = b.ol(a, 2);
         // The range must have jd of exactly 1 and be a Reference: jd of 0 gives Null, and
         // anything else gives Value.
         if (arg0.jd == 0)
         {
            a.jz = CalcError.Null;
            return 0.0;
         }
         if (arg0.jd > 1 || arg0.ix != ResultKind.Reference)
         {
            a.jz = CalcError.Value;
            return 0.0;
         }
         double result = 0.0;
         CriteriaInfo criteriaInfo;
         object criteria;
         // Parses the criterion into criteriaInfo and criteria using arg0.c and arg0.b.
         GrapeCity.Documents.Excel.CalcHelper.a(arg0.c, arg, out criteriaInfo, out criteria, arg0.b, true);
         int argCount = 0;
         CalcError calcError = a.jz;
         // With no sum range, arg0 is summed over the operand that qq derives from its full
         // 0,0,jh,ji extent.
         if (sumRange == null)
         {
            sumRange = arg0;
            CalcOperand range = new CalcOperand();
            range.o(new CellRange(0, 0, arg0.jh, arg0.ji));
            range = arg0.qq(range, a.kf, criteriaInfo, criteria);
            result = sumRange.ql(ref calcError, range, out argCount);
            a.jz = calcError;
         }
         else
         {
            if (sumRange.jd == 0)
            {
               a.jz = CalcError.Null;
               return 0.0;
            }
            if (sumRange.jd > 1 || sumRange.ix != ResultKind.Reference)
            {
               a.jz = CalcError.Value;
               return 0.0;
            }
            CalcOperand criteriaRange = null;
            // A numeric equals-criterion with a.kf set first tries arg0.ToCellValue; a null result
            // falls back to the qq operand.
            if (AverageIfFunction.IsNumericCriterion(criteria) && criteriaInfo == CriteriaInfo.EqualsTo && a.kf)
            {
               criteriaRange = arg0.ToCellValue(criteria);
            }
            if (criteriaRange == null)
            {
               criteriaRange = new CalcOperand();
               criteriaRange.o(new CellRange(0, 0, arg0.jh, arg0.ji));
               criteriaRange = arg0.qq(criteriaRange, a.kf, criteriaInfo, criteria);
            }
            // When the shapes differ, the sum reference is resized from its own start: o = m +
            // arg0.jh and p = n + arg0.ji, clamped to 1048575 and 16383. For example, m=10 with
            // jh=5 gives o=15.
            if (sumRange.jh != arg0.jh || sumRange.ji != arg0.ji)
            {
               var err = CalcError.None;
               var arrRef = sumRange.ro(a.jq.Name, ref err).First();
               arrRef.o = arrRef.m + arg0.jh;
               if (arrRef.o >= 1048576)
                  arrRef.o = 1048575;
               arrRef.p = arrRef.n + arg0.ji;
               if (arrRef.p >= 16384)
                  arrRef.p = 16383;
               // The resized reference is rebuilt through Workbook.eb, takes the old sumRange.iw,
               // and has rd(true) called before it replaces sumRange.
               var workbook = a.jq.Workbook.eb(arrRef, false);
               workbook.iw = sumRange.iw;
               workbook.rd(true);
               sumRange = workbook;
            }
            result = sumRange.ql(ref calcError, criteriaRange, out argCount);
            a.jz = calcError;
         }
         return result;
      }
   }

   internal class SumIfsFunction : FunctionBase2
   {
      public SumIfsFunction()
         : base("SUMIFS")
      {
         m = new ArgSpecList(ArgType.Value);
         n = new ArgSpecList(ArgType.Value, ArgType.Element);
      }

      /// <summary>
      /// Sums arg0 over the combination of every criteria range and criterion pair. Each criteria
      /// range must be a Reference shaped exactly like arg0.
      /// </summary>
      protected override double EvaluateNumber2(CalcContext2 a, Dependency b)
      {
         CalcReferenceResult arg0 = b.ol(a, 0);
         if (a.jz != CalcError.None)
         {
            return 0.0;
         }
         if (arg0 == null || arg0.ix != ResultKind.Reference)
         {
            a.jz = CalcError.Value;
            return 0.0;
         }
         // Entries of oj(1) alternate: even positions are criteria ranges and odd positions are
         // criteria.
         var argList = b.oj(1);
         int argCount = argList.hn;
         CalcReferenceResult[] array = new CalcReferenceResult[argCount];
         for (int i = 0; i < argCount; i++)
         {
            array[i] = argList.ol(a, i);
            if (i % 2 == 0)
            {
               if (a.jz != CalcError.None)
               {
                  return 0.0;
               }
               CalcReferenceResult criteriaRange = array[i];
               if (criteriaRange == null || criteriaRange.ix != ResultKind.Reference || criteriaRange.jh != arg0.jh || criteriaRange.ji != arg0.ji)
               {
                  a.jz = CalcError.Value;
                  return 0.0;
               }
            }
            else
            {
               // An error while reading a criterion triggers a.ri() and returns 0; a null
               // criterion returns 0 without setting any error.
               if (a.jz != CalcError.None)
               {
                  a.ri();
                  return 0.0;
               }
               if (array[i] == null)
               {
                  return 0.0;
               }
            }
         }
         // A criteria range with no criterion leaves an odd count, which is rejected only after
         // the loop has validated every entry.
         if (array.Length % 2 != 0)
         {
            a.jz = CalcError.Value;
            return 0.0;
         }
         // res starts as arg0's full extent, and each pair's qq operand is combined into it
         // through p. The qq flag is set when either a.kf or b.hl is true.
         var res = new CalcOperand();
         res.o(new CellRange(0, 0, arg0.jh, arg0.ji));
         for (int j = 0; j < array.Length; j += 2)
         {
            CalcValue2 kn2 = array[j + 1]?.a(a) ?? default;
            CriteriaInfo criteriaInfo;
            object criteria;
            GrapeCity.Documents.Excel.CalcHelper.a(array[j].c, kn2, out criteriaInfo, out criteria, array[j].b, true);
            var r = new CalcOperand();
            r.o(new CellRange(0, 0, array[j].jh, array[j].ji));
            r = array[j].qq(r, a.kf || b.hl, criteriaInfo, criteria);
            res.p(r);
         }
         int argCount2 = 0;
         CalcError calcError = CalcError.None;
         // a.jz is overwritten with whatever ql reports, including CalcError.None.
         double result = arg0.ql(ref calcError, res, out argCount2);
         a.jz = calcError;
         return result;
      }
   }
}
