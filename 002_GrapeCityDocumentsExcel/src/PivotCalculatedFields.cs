using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The calculated fields of a pivot table (IPivotTable.CalculatedFields): the pivot fields whose
    /// cache field has a formula, as a field collection.
    /// </summary>
    public interface ICalculatedFields : IPivotFields
    {
    }

    /// <summary>
    /// The calculated fields of a pivot table (PivotTableImpl.CalculatedFields): a field collection
    /// over the slots of the table's fields that have a formula; PivotTableImpl builds it again when
    /// the cache's count of them changes.
    /// </summary>
    internal class CalculatedFields : PivotFieldCollection, ICalculatedFields
    {
        private readonly PivotTableModel table;

        public CalculatedFields(List<PivotFieldSlot> fields, PivotTableModel table) : base(fields, false)
        {
            this.table = table;
        }

        /// <summary>The pivot table the fields belong to.</summary>
        public PivotTableModel Table
        {
            get { return this.table; }
        }
    }

    /// <summary>
    /// The calculated items of a pivot field (IPivotField.CalculatedItems()): the items of the field
    /// that the pivot cache keeps a formula for, in the cache's order (PivotTableModel.GetFieldItems),
    /// with the field they belong to.
    /// </summary>
    internal class CalculatedItems : ICalculatedItems
    {
        private readonly List<FilterItem> items;

        private readonly IPivotField field;

        public CalculatedItems(List<FilterItem> items, PivotField2 field)
        {
            this.items = items;
            this.field = field;
        }

        /// <summary>The number of calculated items of the field.</summary>
        public int Count
        {
            get { return this.items == null ? 0 : this.items.Count; }
        }

        /// <summary>The field the items belong to.</summary>
        public IPivotField Field
        {
            get { return this.field; }
        }
    }

    /// <summary>
    /// The calculated fields of a pivot table as formulas (IPivotTable.PivotFormulas): one
    /// PivotFormula for each field of the table whose cache field has a formula, in the order the
    /// formulas are solved. The list follows the table's fields: a field that lost its formula
    /// leaves it, a new one is added at the end; Index moves a formula within the order.
    /// </summary>
    internal class PivotFormulas : IPivotFormulas
    {
        private readonly PivotTableModel table;

        private readonly List<PivotFormula> formulas = new List<PivotFormula>();

        public PivotFormulas(PivotTableModel table)
        {
            this.table = table;
        }

        public int Count
        {
            get { return this.Items.Count; }
        }

        public IPivotFormula this[int index]
        {
            get { return this.Items[index]; }
        }

        public IEnumerator<IPivotFormula> GetEnumerator()
        {
            foreach (PivotFormula formula in this.Items.ToArray())
            {
                yield return formula;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>The formulas brought up to date with the table's fields.</summary>
        private List<PivotFormula> Items
        {
            get
            {
                List<PivotField> withFormula = new List<PivotField>();
                if (this.table.fields != null)
                {
                    foreach (PivotField pivotField in this.table.fields)
                    {
                        if (!string.IsNullOrEmpty(pivotField.Formula))
                        {
                            withFormula.Add(pivotField);
                        }
                    }
                }
                this.formulas.RemoveAll(formula => !withFormula.Contains(formula.Field));
                foreach (PivotField pivotField in withFormula)
                {
                    if (!this.formulas.Exists(formula => formula.Field == pivotField))
                    {
                        this.formulas.Add(new PivotFormula(this, pivotField));
                    }
                }
                return this.formulas;
            }
        }

        internal int IndexOf(PivotFormula formula)
        {
            return this.Items.IndexOf(formula);
        }

        /// <summary>Moves the formula to the index (clamped to the list).</summary>
        internal void Move(PivotFormula formula, int index)
        {
            List<PivotFormula> items = this.Items;
            if (!items.Remove(formula))
            {
                return;
            }
            index = System.Math.Max(0, System.Math.Min(index, items.Count));
            items.Insert(index, formula);
        }
    }

    /// <summary>
    /// A calculated field of a pivot table (IPivotFormula): its name and formula are the field's,
    /// its index its place in the table's PivotFormulas.
    /// </summary>
    internal class PivotFormula : IPivotFormula
    {
        private readonly PivotFormulas owner;

        private readonly PivotField field;

        public PivotFormula(PivotFormulas owner, PivotField field)
        {
            this.owner = owner;
            this.field = field;
        }

        internal PivotField Field
        {
            get { return this.field; }
        }

        public string Formula
        {
            get { return this.field.Formula; }
        }

        public int Index
        {
            get { return this.owner.IndexOf(this); }
            set { this.owner.Move(this, value); }
        }

        public string Name
        {
            get { return this.field.SourceName; }
        }
    }
}
