/*
 * Holds the tables of one container and keeps their names unique, ignoring case. An add or
 * replacement fails when its name is already used by another table. It also fails when the
 * container's workbook has a cell map and the name is in that map's Names set. A table added with
 * a null or empty name gets the first free "TableN" name from GenerateName, which uses the same
 * ContainsName check. Removing a table clears its filter on the worksheet, lets the base class
 * remove it, and then updates formula references.
 */
using GrapeCity.Documents.Excel.Resources;
using System;

namespace GrapeCity.Documents.Excel.Core.Table
{
    internal class TableCollection : ItemCollection<TableDefinition>
    {
        /// <summary>
        /// Null when Owner is not a TableContainer; ContainsName then checks only the tables in
        /// this collection.
        /// </summary>
        TableContainer Container
        {
            get => this.Owner as TableContainer;
        }

        /// <summary>
        /// Returns the first table whose name matches ignoring case, or null when none does.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("NameList")]
        public TableDefinition this[string name]
        {
            get
            {
                foreach (var table in base.Items)
                {
                    if (IsNameEqual(name, table.TableName))
                        return table;
                }

                return null;
            }
        }

        public TableCollection(TableContainer parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Tries Table1, Table2, … in turn and returns the first one that is free. For example,
        /// with "Table1" and "TABLE2" taken, the result is "Table3".
        /// </summary>
        public string GenerateName()
        {
            int index = 1;
            while (true)
            {
                string name = "Table" + index;
                if (!ContainsName(name))
                {
                    return name;
                }
                index++;
            }
        }

        /// <summary>
        /// Ordinal and case-insensitive, so "Sales" and "SALES" count as the same name whatever the
        /// culture.
        /// </summary>
        static bool IsNameEqual(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A replacement may keep the name of the table it replaces in that slot, ignoring case,
        /// because that old table still holds the name during the check. Any other name already in
        /// use throws. A null name skips the check.
        /// </summary>
        protected override void ValidateItem(int index, TableDefinition item)
        {
            TableDefinition oldTable = this[index];

            if (item.TableName != null &&
                ContainsName(item.TableName))
            {
                if (oldTable == null || !IsNameEqual(item.TableName, oldTable.TableName))
                    throw new ArgumentException(string.Format(LocalizedMessages.ExceptionInvalidArgumentDuplicate, "table",
                        item.TableName));
            }
        }

        protected override void ValidateAdd(TableDefinition item)
        {
            if (ContainsName(item.TableName))
                throw new ArgumentException(string.Format(LocalizedMessages.ExceptionInvalidArgumentDuplicate, "table",
                    item.TableName));
            base.ValidateAdd(item);
        }

        /// <summary>
        /// The name is generated only after base initialization, and only when the name is null or
        /// empty.
        /// </summary>
        protected override void InitializeAdded(TableDefinition value)
        {
            base.InitializeAdded(value);
            if(string.IsNullOrEmpty(value.TableName))
                value.TableName = GenerateName();
        }
        /// <summary>
        /// The filter is removed while the table is still in the collection; formula references are
        /// updated only after base removal.
        /// </summary>
        protected override void OnRemoving(TableDefinition item)
        {
            item.Filter.Remove(item.Worksheet);
            base.OnRemoving(item);
            item.UpdateFormulaReferences();
        }

        public bool ContainsName(string name)
        {
            foreach (var table in this)
            {
                if (IsNameEqual(table.TableName, name))
                {
                    return true;
                }
            }
            // Names defined in the workbook's cell map also count as taken, so a table cannot take
            // a defined name.
            if(Container == null) return false;
            
            if (Container.Worksheet.Workbook.CellMap != null)
                return Container.Worksheet.Workbook.CellMap.Names.Contains(name);

            return false;
        }
    }
}
