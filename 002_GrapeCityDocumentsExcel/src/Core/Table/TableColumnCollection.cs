/*
 * Keeps a list of TableItem entries looked up by their name u and rejects duplicate names on
 * insert and replace. Name comparisons ignore case, and ContainsName also returns the result of
 * Parent.bp.Workbook.dn.em.lr, so a name can clash with something outside the list. Items left
 * without a name get Table1, Table2 and so on.
 */
using GrapeCity.Documents.Excel.Resources;
using System;

namespace GrapeCity.Documents.Excel.Core.Table
{
    internal class TableColumnCollection : qd<TableItem>
    {
        #region properties

        /// <summary>
        /// Null when Item is not a dbq; ContainsName then checks only this list.
        /// </summary>
        private dbq Parent => this.Item as dbq;

        public TableItem this[string name]
        {
            get
            {
                // Returns the first item whose u matches ignoring case, so "sales" finds "Sales";
                // returns null when none matches.
                foreach (var tableItem in base.c)
                {
                    if (NamesEqual(name, tableItem.u))
                    {
                        return tableItem;
                    }
                }

                return null;
            }
        }

        #endregion

        #region constructor

        public TableColumnCollection(dbq parent)
            : base(parent)
        {
        }

        #endregion

        #region methods

        /// 一意な表の名前を生成する
        public string NextDefaultName()
        {
            // Counts up from 1 and returns the first free name; with Table1 and Table2 taken, it
            // returns Table3.
            int number = 1;
            for(;;)
            {
                var candidate = "Table" + number.ToString();
                if (!this.ContainsName(candidate))
                {
                    return candidate;
                }
                number++;
            }
        }

        private static bool NamesEqual(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        protected override void ValidateSetItem(int index, TableItem item)
        {
            var current = this[index];
            if (item.u != null && this.ContainsName(item.u))
            {
                // Replacing an item with one of the same name, even in different case, is allowed;
                // a name found elsewhere throws.
                if (current == null || !NamesEqual(item.u, current.u))
                {
                    throw new ArgumentException(string.Format(ResourceStrings.ExceptionInvalidArgumentDuplicate2, "table", item.u));
                }
            }
            
        }

        protected override void ValidateInsert(TableItem item)
        {
            // Any clash throws before the base validation runs.
            if (this.ContainsName(item.u))
            {
                throw new ArgumentException(string.Format(ResourceStrings.ExceptionInvalidArgumentDuplicate2, "table", item.u));
            }
            base.ValidateInsert(item);
        }

        protected override void AssignDefaultName(TableItem value)
        {
            // The base assignment runs first; a name is generated only if u is still null or
            // empty.
            base.AssignDefaultName(value);
            if (string.IsNullOrEmpty(value.u))
            {
                value.u = this.NextDefaultName();
            }


        }

        protected override void RemoveItem(TableItem item)
        {
            // k.vc runs with the item's i before the item leaves the list, and be runs after it
            // has left.
            item.k.vc(item.i);
            base.RemoveItem(item);
            item.be();
        }

        /// <summary>
        /// ワークブック内の定義済みの名前または他の表の名前と指定した名前が重複しないかどうかを確認する
        /// </summary>
        /// <param name="name">確認する名前</param>
        public bool ContainsName(string name)
        {
            foreach (var tableItem in this)
            {
                if (NamesEqual(tableItem.u,name))
                {
                    return true;
                }
            }

            // The list is checked first; without a dbq parent or a dn, only the list decides.
            if (this.Parent == null)
            {
                return false;
            }

            if (this.Parent.bp.Workbook.dn != null)
            {
                return this.Parent.bp.Workbook.dn.em.lr(name);
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
} 
