using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One name a formula refers to, kept in its snapshot (CalcSnapshot.entries) beside the cell
    /// references: the workbook index (0 this workbook, more than 0 an external book, -1 a
    /// function called by name), the sheet name (empty for a workbook-level name) and the name.
    /// Formula2.ResolveName binds it either to a range (BindRange) or to the name's formula (BindFormula); the
    /// formula's span of rows (GetBoundRows) is then the bound range's or the bound formula's.
    /// </summary>
    internal class CalcEntry
    {
        private IEvaluationOptions scope;

        public CalcEntry(int workbookIndex, string sheetName, string name)
        {
            this.WorkbookIndex = workbookIndex;
            this.SheetName = sheetName;
            this.Name = name;
        }

        /// <summary>The workbook index: 0 this workbook, more than 0 an external one, -1 a function name.</summary>
        public int WorkbookIndex;

        /// <summary>The sheet the name is scoped to (empty for a workbook name).</summary>
        public string SheetName;

        /// <summary>The name.</summary>
        public string Name;

        /// <summary>The name was written with its prefix (_xlfn. etc.): it is kept as it is and never resolved.</summary>
        public bool HasPrefix;

        /// <summary>The name is a function of a later version (a future function).</summary>
        public bool IsFutureFunction;

        /// <summary>The name stands for an operator.</summary>
        public bool IsOperator;

        /// <summary>The formula whose snapshot holds this entry.</summary>
        public Formula2 OwnerFormula;

        /// <summary>The formula the name resolved to (null while the name is bound to a range or unresolved).</summary>
        public Formula2 BoundFormula;

        /// <summary>The range the name resolved to (a reference, or an error range for #NAME?/#REF!).</summary>
        public RangeReference Reference;

        /// <summary>
        /// The options the owning formula evaluates under; a bound range follows them, as the
        /// formula's own references do when its options change.
        /// </summary>
        public IEvaluationOptions Options
        {
            get { return this.scope; }
            set
            {
                this.scope = value;
                if (this.Reference != null && value != null)
                {
                    this.Reference.Owner = value;
                }
            }
        }

        /// <summary>
        /// Whether what the name resolved to does not move with the cell: a range whose cells are all
        /// absolute, or a formula that is stable itself. An unresolved entry is not stable.
        /// </summary>
        public bool IsBindingStable
        {
            get
            {
                if (this.BoundFormula != null)
                {
                    return this.BoundFormula.IsStable;
                }
                if (this.Reference == null)
                {
                    return false;
                }
                foreach (CellReference cell in this.Reference.Cells)
                {
                    if (!cell.IsAbsolute)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Binds the name to a range (dropping a formula bound before).</summary>
        public void BindRange(RangeReference reference)
        {
            this.BoundFormula = null;
            this.Reference = reference;
            if (reference != null && this.scope != null)
            {
                reference.Owner = this.scope;
            }
        }

        /// <summary>Binds the name to a named formula (dropping a range bound before).</summary>
        public void BindFormula(Formula2 formula)
        {
            this.Reference = null;
            this.BoundFormula = formula;
        }

        /// <summary>
        /// The rows the bound value covers: a bound formula is calculated (sharing the visited set,
        /// so a name that refers back to a formula on the path is not followed again), a bound range
        /// gives its own span, an unresolved entry does not narrow the span.
        /// </summary>
        public IndexSpan GetBoundRows(CalcRequest request, bool force, WorkbookContext3 context, HashSet<Formula2> visited)
        {
            if (this.BoundFormula != null)
            {
                return this.BoundFormula.Calculate(request, force, context, visited);
            }
            if (this.Reference != null)
            {
                return this.Reference.ToRange(force);
            }
            return new IndexSpan(0, int.MaxValue);
        }

        /// <summary>A copy for a cloned snapshot: the bound range is copied, a bound formula shared.</summary>
        public CalcEntry CopyForSnapshot()
        {
            CalcEntry copy = new CalcEntry(this.WorkbookIndex, this.SheetName, this.Name)
            {
                HasPrefix = this.HasPrefix,
                IsFutureFunction = this.IsFutureFunction,
                IsOperator = this.IsOperator,
                OwnerFormula = this.OwnerFormula,
                BoundFormula = this.BoundFormula,
                Reference = this.Reference?.Copy()
            };
            copy.scope = this.scope;
            return copy;
        }
    }
}
