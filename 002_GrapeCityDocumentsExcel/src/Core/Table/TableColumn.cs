/*
 * Holds one column of a TableItem: its name, caption, calculated-column and totals-row formulas,
 * totals settings and metadata, and it returns the values of its slice of the table's data range
 * d. Formulas arrive as text, and CompileFormulas turns them into calculatedResult and
 * totalsResult. After that the text is dropped, and the formula getters regenerate text from the
 * result. While Table.ac is false, the totals function and value come from stored fields; when it
 * is true, they come from the sheet cell at row b.r - 1 and column b.o + Index. Every position is
 * derived from the column's place in Table.o, so the column must belong to a TableItem for these
 * members to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Resources;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.Core.Table
{
    internal class TableColumn : SheetBase
    {
        #region fields

        private readonly static ILogger _logger = AppLogger.CreateLogger<TableColumn>();

        /// <summary>
        /// Raw calculated-column formula text; CompileFormulas nulls it once calculatedResult has
        /// been produced.
        /// </summary>
        private string calculatedFormulaText;

        /// <summary>
        /// When non-null, this takes precedence over calculatedFormulaText in CalculatedFormula and
        /// GetFormulaText.
        /// </summary>
        public object calculatedResult;

        /// <summary>
        /// Totals-row counterpart of calculatedFormulaText, anchored at e.g and e.h + Index instead
        /// of d.g and d.h + Index.
        /// </summary>
        private string totalsFormulaText;

        public object totalsResult;

        private bool isR1C1;

        /// <summary>
        /// Returned by TotalsFunction only while Table.ac is false.
        /// </summary>
        public TotalsCalculationModel totalsFunction;

        /// <summary>
        /// The TotalsValue setter updates this in both modes, but the getter returns it only while
        /// Table.ac is false.
        /// </summary>
        public string totalsValue;

        private string headerCaption;
        private string name;
        private uint id;
        private bool isCalculated;
        private string comment;
        private string description;
        private string category;
        private string columnFormula;
        private CellStyle style;

        /// <summary>
        /// Copied by CopyFrom and Clone; nothing else here reads it.
        /// </summary>
        public int ordinal;
        #endregion

        /// <summary>
        /// Null when e is not a TableItem. Only the TotalsFunction setter checks for that; every
        /// other member dereferences Table directly.
        /// </summary>
        public TableItem Table => this.e as TableItem;

        public CellStyle Style
        {
            get
            {
                return this.style;
            }
            set
            {
                this.style = value;
            }
        }

        /// <summary>
        /// Recomputed from Table.o on each access, so every derived row or column follows any
        /// reordering of that list.
        /// </summary>
        public int Index => this.Table.o.IndexOf(this);

        public string CalculatedFormula
        {
            get
            {
                // A compiled result wins. Its text is regenerated by dn.jh, anchored at row d.g
                // and column d.h + Index; for example, Index 2 with d.h = 4 anchors at column 6.
                if (this.calculatedResult != null)
                {
                    return this.Table.i.dn.jh(this.calculatedResult, Table.d.g, Table.d.h + Index, null, TextSourceKind.File, false, false, false);
                }
                return this.calculatedFormulaText;
            }
            set
            {
                // Only the text is stored. If calculatedResult is already set, the getter keeps
                // rendering that result until ClearCalculatedFormula runs or CompileFormulas
                // replaces it.
                this.calculatedFormulaText = value;
            }
        }

        public string TotalsFormula
        {
            get
            {
                // Same scheme as CalculatedFormula, but anchored at row e.g and column e.h +
                // Index.
                if (this.totalsResult != null)
                {
                    return this.Table.i.dn.jh(this.totalsResult, Table.e.g, Table.e.h + Index, null, TextSourceKind.File, false, false, false);
                }
                return this.totalsFormulaText;
            }
            set
            {
                this.totalsFormulaText = value;
            }
        }

        public bool IsR1C1
        {
            get { return this.isR1C1; }
            set
            {
                this.isR1C1 = value;
            }
        }

        public string HeaderCaption
        {
            get { return this.headerCaption; }
            set
            {
                this.headerCaption = value;
            }
        }

        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
            }
        }

        public TotalsCalculationModel TotalsFunction
        {
            get
            {
                // Without Table.ac, the stored field is returned; otherwise the function is
                // derived from the formula in the totals cell.
                if (!this.Table.ac)
                {
                    return this.totalsFunction;
                }
                // For example, b.r = 10, b.o = 2 and Index 1 give row 9, column 3.
                int row = Table.b.r - 1;
                int column = Table.b.o + this.Index;
                int formulaIndex = Table.i.ja(row, column);
                // A negative index from i.ja yields none, without calling dn.ge.
                if (formulaIndex < 0) return TotalsCalculationModel.none;

                // The number dn.ge returns for this formula index, table name u and column Name is
                // mapped by the switch. A 0, or any unlisted number such as 106 or 108, yields
                // custom.
                var functionNumber = Table.i.Workbook.dn.ge(formulaIndex, Table.u, Name);
                switch (functionNumber)
                {
                    case 0:
                        return TotalsCalculationModel.custom;
                    case 101:
                        return TotalsCalculationModel.average;
                    case 102:
                        return TotalsCalculationModel.countNums;
                    case 103:
                        return TotalsCalculationModel.count;
                    case 104:
                        return TotalsCalculationModel.max;
                    case 105:
                        return TotalsCalculationModel.min;
                    case 107:
                        return TotalsCalculationModel.stdDev;
                    case 109:
                        return TotalsCalculationModel.sum;
                    case 110:
                        return TotalsCalculationModel.var;
                }
                return TotalsCalculationModel.custom;
            }
            set
            {
                // The value is stored even when the column is detached; when attached, Table.ax
                // also receives the column position and the new function.
                this.totalsFunction = value;
                if (this.Table != null)
                    this.Table.ax(this.Index, value);
            }
        }

        public string TotalsValue
        {
            get
            {
                if (!this.Table.ac)
                {
                    return this.totalsValue;
                }

                var row = this.Table.b.r - 1;
                int column = Table.b.o + this.Index;
                // The cell value from i.iv is returned through ToString, or as null when i.iv
                // returns null.
                var cellValue = this.Table.i.iv(row, column, false, true);
                return cellValue?.ToString();
            }
            set
            {
                if (!this.Table.ac)
                {
                    this.totalsValue = value;
                    return;
                }
                var row = this.Table.b.r - 1;
                int column = Table.b.o + this.Index;
                // The field is kept in sync even though the value also goes to the totals cell
                // through i.to.
                this.totalsValue = value;
                this.Table.i.to(row, column, value, true, false);
            }
        }

        public uint Id
        {
            get { return this.id; }
            set
            {
                this.id = value;
            }
        }

        public bool IsCalculated
        {
            get { return this.isCalculated; }
            set
            {
                this.isCalculated = value;
            }
        }

        public int SortOrder
        {
            get { return this.sortOrder; }
            set
            {
                this.sortOrder = value;
            }
        }

        public string Comment
        {
            get { return this.comment; }
            set
            {
                this.comment = value;
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value;
            }
        }

        public string Category
        {
            get { return this.category; }
            set
            {
                this.category = value;
            }
        }

        public string ColumnFormula
        {
            get { return this.columnFormula; }
            set
            {
                this.columnFormula = value;
                // Every assignment is forwarded to Table.bf with the column position; FormulaText
                // sets the same field without that call.
                Table.bf(this.Index, this.columnFormula);
            }
        }

        public string FormulaText
        {
            // Write-only path that sets columnFormula without calling Table.bf, unlike
            // ColumnFormula.
            set { this.columnFormula = value; }
        }

        #region methods

        public string GetFormulaText()
        {
            // Mirrors the CalculatedFormula getter, but renders a compiled result through dn.jc,
            // which takes fewer arguments than the dn.jh call there.
            if (this.calculatedResult == null)
            {
                return this.calculatedFormulaText;
            }

            return Table.i.dn.jc(this.calculatedResult, Table.d.g, Table.d.h + Index, null, TextSourceKind.File, false);
        }


        public void ClearCalculatedFormula()
        {
            // Both fields must be cleared; if only the text were cleared, the getters would still
            // render the old result.
            this.calculatedResult = null;
            this.calculatedFormulaText = null;
        }

        public void SetName(string value, bool skipUniqueCheck = false, bool skipReferenceUpdate = false)
        {
            // The check is ordinal and case-sensitive, so renaming "Sales" to "sales" proceeds.
            // Null to null returns early.
            if (this.Name == value || (this.Name != null && this.Name.Equals(value)))
            {
                return;
            }
            string oldName = this.Name;
            // Unless skipUniqueCheck is set, a true result from Table.o.b swaps value for what o.c
            // returns; that replacement is what gets written and stored below.
            if (!skipUniqueCheck && this.Table.o.b(value))
            {
                value = this.Table.o.c(this.Index, value, false);
            }
            // This cell sits at row b.g and column b.h + position, unlike the totals cell, which
            // uses b.r - 1 and b.o.
            var row = this.Table.b.g;
            var column = this.Table.b.h + this.Table.o.IndexOf(this);
            // The cell is written only when Table.z is true; Name is updated either way.
            if (this.Table.z)
            {
                this.Table.i.to(row, column, value, false, false);
            }

            this.Name = value;
            // oldName was captured before the change, so dn.fq receives the table name u with both
            // the old and the new name.
            if (!skipReferenceUpdate)
                this.Table.i.Workbook.dn.fq(this.Table.u, oldName, value);
            // Table.be runs last, after the name and any cell have been updated.
            this.Table.be();
        }

        public IEnumerable<object> GetValues(bool asText = false)
        {
            // The slice keeps the data range's g and i, shifts h by Index and sets j to 1; for
            // example, d.h = 3 and Index 2 give h = 5.
            var dataRange = Table.d;
            var columnRange = new CellRange
            {
                g = dataRange.g,
                i = dataRange.i,
                h = dataRange.h + Index,
                j = 1
            };
            if (asText)
            {
                var texts = new List<object>();
                // Rows run from p up to, but not including, r of the slice, with one i.th result
                // per row.
                for (int row = columnRange.p; row < columnRange.r; row++)
                {
                    texts.Add(this.Table.i.th(row, columnRange.h));
                }

                return texts;
            }

            // Otherwise the one-range list goes to i.tj, and its result is returned as is.
            return this.Table.i.tj(new List<CellRange>
            {
                columnRange,
            }, false);
        }

        public Dictionary<string, object> GetNamedValues()
        {
            var dataRange = Table.d;
            var columnRange = new CellRange
            {
                g = dataRange.g,
                i = dataRange.i,
                h = dataRange.h + Index,
                j = 1
            };
            var namedValues = new Dictionary<string, object>();
            var values = this.Table.i.tj(new List<CellRange>
            {
                columnRange
            }, false).ToList();
            for (int index = 0; index < values.Count; index++)
            {
                var value = values[index];
                // The key comes from FormulaDecoder.aj when FormulaDecoder.ag accepts the value;
                // otherwise it comes from i.th at row index + p of the slice.
                var key = FormulaDecoder.ag(value) ? FormulaDecoder.aj(value, this.Table.i.Workbook.Culture) : this.Table.i.th(index + columnRange.p, columnRange.h);
                // A repeated key keeps the first value. For example, keys A, B, A give two
                // entries, with A holding the first value.
                if (!namedValues.ContainsKey(key))
                    namedValues.Add(key, value);
            }

            return namedValues;
        }

        public IEnumerable<object> EnumerateValues()
        {
            var dataRange = Table.d;
            var columnRange = new CellRange
            {
                g = dataRange.g,
                i = dataRange.i,
                h = dataRange.h + Index,
                j = 1
            };
            // Because this is an iterator, nothing here runs, including i.tk, until enumeration
            // starts.
            var values = this.Table.i.tk(columnRange.g, columnRange.h, columnRange.i, columnRange.j, false);
            // Bounds are read from the array, so a non-zero lower bound is handled; values are
            // yielded row by row.
            for (int row = values.GetLowerBound(0); row <= values.GetUpperBound(0); row++)
            {
                for (int column = values.GetLowerBound(1); column <= values.GetUpperBound(1); column++)
                {
                    var value = values[row, column];
                    yield return value;
                }
            }
        }

        public void CompileFormulas(InvalidFormulaHandling handling = InvalidFormulaHandling.Throw)
        {
            // Each formula is processed only when its text is present, so a column already
            // compiled, with its text nulled, is left untouched.
            if (this.calculatedFormulaText != null)
            {
                try
                {
                    // The calculated formula honours IsR1C1; the totals formula below is always
                    // compiled as General.
                    this.calculatedResult = Table.i.dn.iu(this.calculatedFormulaText, Table.d.g, Table.d.h + Index, null, false, IsR1C1 ? FormulaKind.R1C1 : FormulaKind.General, true, false);
                }
                catch (InvalidFormulaException excp)
                {
                    // Throw rethrows with the table name u and the inner message. Because the
                    // calculated formula is handled first, a failure there leaves the totals
                    // formula uncompiled.
                    if (handling == InvalidFormulaHandling.Throw)
                    {
                        throw new InvalidFormulaException($"The table {this.Table.u}'s formula is invalid! [{excp.Message}]");
                    }

                    _logger.LogWarning(
                        excp,
                        "Catch InvalidFormulaException in table \"{TableName}\" calculated column formula[{Formula}], handling[{Handling}]",
                        this.Table.u, this.calculatedFormulaText, handling
                    );

                    // Under any other handling the result is dropped. Discard and
                    // DiscardFormulaOnly also drop the text, while other modes keep it, so a later
                    // call tries it again.
                    this.calculatedResult = null;
                    if (handling == InvalidFormulaHandling.Discard || handling == InvalidFormulaHandling.DiscardFormulaOnly)
                    {
                        this.calculatedFormulaText = null;
                    }
                }
                // On success the text is nulled, so the getters render from the result from now
                // on.
                if (this.calculatedResult != null)
                {
                    this.calculatedFormulaText = null;
                }
            }

            if (this.totalsFormulaText != null)
            {
                try
                {
                    this.totalsResult = Table.i.dn.iu(this.totalsFormulaText, Table.e.g, Table.e.h + Index, null, false, FormulaKind.General, true, false);
                }
                catch (InvalidFormulaException excp)
                {
                    if (handling == InvalidFormulaHandling.Throw)
                    {
                        throw new InvalidFormulaException($"The table {this.Table.u}'s formula is invalid! [{excp.Message}]");
                    }

                    _logger.LogWarning(
                        excp,
                        "Catch InvalidFormulaException in table \"{TableName}\" totals row formula[{Formula}], handling[{Handling}]",
                        this.Table.u,
                        this.totalsFormulaText,
                        handling
                    );

                    this.totalsResult = null;
                    if (handling == InvalidFormulaHandling.Discard || handling == InvalidFormulaHandling.DiscardFormulaOnly)
                    {
                        this.totalsFormulaText = null;
                    }
                }
                if (this.totalsResult != null)
                {
                    this.totalsFormulaText = null;
                }
            }
        }

        public void CopyFrom(TableColumn value)
        {
            // Text is copied rather than compiled results, so the copy needs CompileFormulas
            // before its results exist.
            this.name = value.name;
            this.ordinal = value.ordinal;

            this.headerCaption = value.headerCaption;
            this.id = value.id;
            this.isCalculated = value.isCalculated;
            this.columnFormula = value.columnFormula;
            this.isR1C1 = value.isR1C1;

            this.calculatedResult = null;
            // A compiled source has null text, so its CalculatedFormula getter renders it from the
            // source's result at the source's own anchor.
            this.calculatedFormulaText = value.calculatedFormulaText != null ? value.calculatedFormulaText : value.CalculatedFormula;

            this.totalsResult = null;
            this.totalsFormulaText = value.totalsFormulaText != null ? value.totalsFormulaText : value.TotalsFormula;

            this.totalsFunction = value.totalsFunction;
            this.totalsValue = value.totalsValue;
            this.rowIndex = value.rowIndex;
            this.sortOrder = value.sortOrder;
            this.columnIndex = value.columnIndex;
            this.comment = value.comment;
            this.description = value.description;
            this.category = value.category;
            this.Style = value.Style;
        }

        public void SetFormula(string value, bool flag)
        {
            // Only one leading "=" is stripped: "=A1+1" becomes "A1+1", while "==x" keeps one "=".
            if (value.StartsWith("=", StringComparison.Ordinal))
            {
                value = value.Substring(1);
            }
            try
            {
                // Unlike CompileFormulas, this passes flag where that call passes null and always
                // uses General regardless of IsR1C1. It leaves calculatedFormulaText as is, though
                // the getters prefer the new result.
                this.calculatedResult = Table.i.dn.iu(value, Table.d.g, Table.d.h + Index, flag, false, FormulaKind.General, true, false);
            }
            catch (InvalidFormulaException excp)
            {
                // Every InvalidFormulaException is rethrown with the table name; there is no
                // handling option here.
                throw new InvalidFormulaException($"The table {this.Table.u}'s formula is invalid! [{excp.Message}]");
            }
        }

        #endregion

        public TableColumn Clone()
        {
            // Copies every instance field this class declares, assigning calculatedResult,
            // totalsResult and style as the same references; e is not assigned here.
            var clone = new TableColumn();
            clone.calculatedResult = this.calculatedResult;
            clone.calculatedFormulaText = this.calculatedFormulaText;
            clone.totalsFunction = this.totalsFunction;
            clone.totalsResult = this.totalsResult;
            clone.totalsFormulaText = this.totalsFormulaText;
            clone.totalsValue = this.totalsValue;
            clone.rowIndex = this.rowIndex;
            clone.columnIndex = this.columnIndex;
            clone.headerCaption = this.headerCaption;
            clone.name = this.name;
            clone.sortOrder = this.sortOrder;
            clone.comment = this.comment;
            clone.description = this.description;
            clone.category = this.category;
            clone.ordinal = this.ordinal;
            clone.columnFormula = this.columnFormula;
            clone.style = this.style;
            clone.isR1C1 = this.isR1C1;
            clone.id = this.id;
            clone.isCalculated = this.isCalculated;
            return clone;
        }

        /// <summary>
        /// Both default to -1 and are only copied by CopyFrom and Clone here.
        /// </summary>
        public int rowIndex = -1;

        public int columnIndex = -1;

        /// <summary>
        /// Backing field for SortOrder; -1 until set.
        /// </summary>
        private int sortOrder = -1;
    }
}
