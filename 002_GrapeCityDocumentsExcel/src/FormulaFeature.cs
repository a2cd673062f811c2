/*
 * Wraps a formula, parsed as a ConditionalFormula, together with its anchor cell, its owning sheet
 * and an active flag, and exposes it as an ISelectionState whose table reference is that formula.
 * The constructor evaluates the formula text through the context's formula service and rethrows a
 * parse failure with the anchor cell in the message. Three events are raised by the internal On...
 * methods, and their add and remove accessors update the delegate fields with a compare-exchange
 * loop. Extend copies the feature for another worksheet, retargets the sheet and the formula, and
 * clears two of the three event lists on the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class FormulaFeature : ISelectionState
    {
        private ConditionalFormula formula;
        private readonly bool isActive;
        private int startRow;
        private int startColumn;
        private IWorksheet3 sheet;
        /// <summary>
        /// A null value means not yet computed; the property getter fills it on the first read.
        /// </summary>
        private bool? hasFormulaFeatures;
        private EventHandler selectionChanged;
        private EventHandler recalculated;
        private EventHandler valueChanged;
        public bool HasFormulaFeatures
        {
            get
            {
                // The result is cached after the first read and is not cleared when Formula is
                // reassigned, so it reflects the formula present at that first read.
                if (!this.hasFormulaFeatures.HasValue)
                    this.hasFormulaFeatures = this.formula != null && this.formula.FieldNames.Count > 0;
                return (bool)this.hasFormulaFeatures;
            }
        }
        public FormulaFeature(IFormulaContext context, string formulaText, int row, int column, bool active, bool flag = false)
        {
            try
            {
                // The as-cast leaves formula null instead of throwing when the result is another
                // type; HasFormulaFeatures and Extend both allow for a null formula.
                this.formula = ((IFormulaService)context).Evaluate(formulaText, row, column, (bool?)flag, false, FormulaKind.General, true, false) as ConditionalFormula;
            }
            catch (InvalidFormulaException ex)
            {
                // The range is 1 by 1 at row and column, so the message names the single anchor
                // cell, with the parser's message appended in brackets; the caught exception is
                // not passed on as an inner exception.
                throw new InvalidFormulaException($"The feature formula in {new CellRange5(row, column, 1, 1).ToString()} is invalid! [{ex.Message}]");
            }
            // These fields are assigned only after a successful parse; a failed parse throws
            // before they are set.
            this.isActive = active;
            this.startRow = row;
            this.startColumn = column;
        }
        public IWorksheet3 Sheet
        {
            get
            {
                return this.sheet;
            }
            set
            {
                this.sheet = value;
            }
        }
        public int StartRow
        {
            get
            {
                return this.startRow;
            }
            set
            {
                this.startRow = value;
            }
        }
        public int StartColumn
        {
            get
            {
                return this.startColumn;
            }
            set
            {
                this.startColumn = value;
            }
        }
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
        }
        public ConditionalFormula Formula
        {
            get
            {
                return this.formula;
            }
            set
            {
                this.formula = value;
            }
        }
        /// <summary>
        /// The table reference is null when the constructor got no ConditionalFormula.
        /// </summary>
        ITableReference ISelectionState.TableRef
        {
            get
            {
                return Formula;
            }
        }
        public event EventHandler SelectionChanged
        {
            add
            {
                EventHandler eventHandler;
                EventHandler eventHandler2 = this.selectionChanged;
                // Builds the combined delegate from a snapshot and stores it only if the field
                // still holds that snapshot; when another thread changed the field in between, the
                // loop retries with the new value, so no subscription is lost.
                do
                {
                    eventHandler = eventHandler2;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, eventHandler);
                }
                while ((object)eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler eventHandler;
                EventHandler eventHandler2 = this.selectionChanged;
                // Same retry loop as add, using Delegate.Remove on the snapshot.
                do
                {
                    eventHandler = eventHandler2;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.selectionChanged, value2, eventHandler);
                }
                while ((object)eventHandler2 != eventHandler);
            }
        }
        /// <summary>
        /// Raises SelectionChanged, with this feature as the sender.
        /// </summary>
        internal void OnSheetChanged()
        {
            // Copying to a local keeps a concurrent unsubscribe from making the delegate null
            // between the check and the call.
            var handler = this.selectionChanged;
            if (handler != null)
            {
                // Invoke handler
                handler.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler Recalculated
        {
            add
            {
                EventHandler eventHandler;
                EventHandler eventHandler2 = this.recalculated;
                // Same compare-exchange retry as the SelectionChanged accessors, applied to the
                // recalculated field.
                do
                {
                    eventHandler = eventHandler2;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.recalculated, value2, eventHandler);
                }
                while ((object)eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler eventHandler;
                EventHandler eventHandler2 = this.recalculated;
                do
                {
                    eventHandler = eventHandler2;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.recalculated, value2, eventHandler);
                }
                while ((object)eventHandler2 != eventHandler);
            }
        }
        /// <summary>
        /// Raises Recalculated.
        /// </summary>
        internal void OnFormulaChanged()
        {
            var handler = this.recalculated;
            if (handler != null)
            {
                // Invoke handler
                handler.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler ValueChanged
        {
            add
            {
                EventHandler eventHandler;
                EventHandler eventHandler2 = this.valueChanged;
                // Same compare-exchange retry, applied to the valueChanged field.
                do
                {
                    eventHandler = eventHandler2;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, value2, eventHandler);
                }
                while ((object)eventHandler2 != eventHandler);
            }
            remove
            {
                EventHandler eventHandler;
                EventHandler eventHandler2 = this.valueChanged;
                do
                {
                    eventHandler = eventHandler2;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, value2, eventHandler);
                }
                while ((object)eventHandler2 != eventHandler);
            }
        }
        /// <summary>
        /// Raises ValueChanged.
        /// </summary>
        internal void OnRangeChanged()
        {
            var handler = this.valueChanged;
            if (handler != null)
            {
                // Invoke handler
                handler.Invoke(this, EventArgs.Empty);
            }
        }
        public ISelectionState Extend(IWorksheet3 source, IWorksheet3 target)
        {
            bool sameWorkbook = source.Workbook == target.Workbook;
            // A shallow copy: it shares the formula reference until that is replaced below, and it
            // starts with the same three event delegates.
            FormulaFeature clone = (FormulaFeature)this.MemberwiseClone();
            // The sheet is retargeted only when it was the source sheet; otherwise it is kept
            // within the same workbook and set to null across workbooks.
            if (this.sheet == source)
                clone.sheet = target;
            else if (!sameWorkbook)
                clone.sheet = null;
            // A null formula is carried over to the clone as null.
            if (this.formula != null)
            {
                if (!sameWorkbook)
                {
                    bool needsUpdate = false;
                    // A reference counts when its first or last sheet name equals the source name,
                    // so a reference spanning Sheet1:Sheet3 with source Sheet3 matches;
                    // String.Equals here is case-sensitive.
                    foreach (CellReference cellRef in this.Formula.CellRefs)
                    {
                        if (source.Name.Equals(cellRef.SheetName) || source.Name.Equals(cellRef.LastSheetName))
                        {
                            needsUpdate = true;
                            break;
                        }
                    }
                    // Any column index also forces the update, even without a matching sheet
                    // reference.
                    if (!needsUpdate && this.Formula.ColumnIndexes.Any())
                        needsUpdate = true;
                    // Without an update, the original formula's address and kind are the ones
                    // looked up in the target workbook.
                    ConditionalFormula copied = this.Formula;
                    if (needsUpdate)
                    {
                        copied = copied.x(source, target);
                        // Column indexes missing from this map are computed with en against the
                        // target workbook and added to it, and the map is then given to the copied
                        // formula.
                        Dictionary<int, int> columnMap = source.Workbook.de;
                        foreach (int columnIndex in copied.ColumnIndexes)
                        {
                            if (!columnMap.TryGetValue(columnIndex, out var value))
                            {
                                value = source.Workbook.en(columnIndex, target.Workbook);
                                columnMap.Add(columnIndex, value);
                            }
                        }
                        copied.SetColumnMap(columnMap);
                    }
                    // Across workbooks, the formula is resolved through the target workbook's cz
                    // by address and kind; the as-cast gives null if the stored reference is not a
                    // ConditionalFormula.
                    int kindId = target.Workbook.cz.GetKindId(copied.Address, copied.Kind);
                    clone.Formula = target.Workbook.cz.GetTableReference(kindId) as ConditionalFormula;
                }
                else
                    clone.formula = this.formula.x(source, target);
            }
            // The copy keeps no SelectionChanged or ValueChanged subscribers, but recalculated is
            // not cleared, so the copy keeps the Recalculated handlers it had at cloning.
            clone.selectionChanged = (EventHandler)null;
            clone.valueChanged = (EventHandler)null;
            return (ISelectionState)clone;
        }
    }
}
