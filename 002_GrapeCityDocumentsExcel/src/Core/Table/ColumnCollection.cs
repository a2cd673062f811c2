/*
 * Keeps a table's columns and gives each one a numeric id in Options and a unique name. When a
 * column is added with Options still 0, it gets one more than the largest Options present, and
 * FindByIndex later looks columns up by that value. Removing a column asks the owning
 * TableDefinition, when there is one, to update its formula references. GenerateName builds an
 * unused name from a prefix and a counter, and tests each candidate with ContainsName. RichText
 * and TextRun only hold a list of text runs and two stored values.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Core.Table
{
    /// <summary>
    /// Column集合
    /// </summary>
    internal class ColumnCollection : ItemCollection<TableColumn>
    {
        const string c_defaultColumnName = "Column";
        private TableDefinition OwnerTable
        {
            get { return base.lx as TableDefinition; }
        }

        public ColumnCollection(TableDefinition owner)
            : base(owner)
        {
        }

        /// <summary>
        /// A column whose Options is 0 gets the largest existing Options plus 1. For example,
        /// columns holding 1, 4 and 2 give 5. A column that already has a nonzero value keeps it,
        /// even if another column shares it.
        /// </summary>
        protected override void OnItemAdded(TableColumn value)
        {
            base.OnItemAdded(value);
            if (value.Options == 0)
                value.Options = GetMaxId() + 1;
        }

        protected override void OnItemRemoved(TableColumn value)
        {
            base.OnItemRemoved(value);
            if (OwnerTable != null)
                OwnerTable.UpdateFormulaReferences();
        }

        /// <summary>
        /// Linear search using ordinal, case-sensitive string equality. The first column whose Name
        /// matches wins, and null means there is no match.
        /// </summary>
        public TableColumn this[string name]
        {
            get
            {
                foreach (TableColumn col in base.c)
                {
                    if (col.Name == name)
                        return col;
                }
                return null;
            }
        }

        /// <summary>
        /// Splits a trailing run of digits from the name, e.g. "Sales12" gives prefix "Sales" and
        /// index 12. Returns false when the digit run overflows an int.
        /// </summary>
        private bool TryParsePrefixAndIndex(string name, ref string prefix, ref int index)
        {
            // The pattern matches only a run of ASCII digits at the very end of the name, so
            // "Col2a" has no match and the method returns false.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(name, @"[0-9]+$",
                System.Text.RegularExpressions.RegexOptions.CultureInvariant);

            if (!m.Success)
                return false;
            // If the digits overflow, TryParse sets index to 0 and prefix is left untouched, so
            // the caller keeps its default prefix and a counter of 0.
            if (!int.TryParse(m.Value, out index))
                return false;
            // LastIndexOf finds the trailing run even when the same digits appear earlier. For
            // example, "12a12" splits at position 3.
            int i = name.LastIndexOf(m.Value, StringComparison.Ordinal);
            prefix = name.Substring(0, i);
            return true;
        }

        public bool ContainsName(string name)
        {
            foreach (TableColumn col in base.c)
            {
                if (col.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns name itself when it is non-null and unused. A taken name gets a counter from 2
        /// upward: "Sales" becomes "Sales2", then "Sales3". With a null name, useLastColumnName set
        /// and index above 0, the column before index drives the guess. "Column7" gives "Column8"
        /// if that is free; otherwise the whole previous name becomes the prefix, giving
        /// "Column72". Without a usable previous name the result is "Column1", "Column2" and so on.
        /// </summary>
        public string GenerateName(int index, string name, bool useLastColumnName)
        {
            if (name != null && !this.ContainsName(name))
                return name;

            string result = null;
            string prefix = c_defaultColumnName;
            int i = 0;
            if (name != null)
            {
                prefix = name;
                i = 1;
            }
            else if (useLastColumnName && index > 0)
            {
                name = this[index - 1].Name;
                if (TryParsePrefixAndIndex(name, ref prefix, ref i))
                {
                    result = prefix + (i + 1).ToString();
                    if (!ContainsName(result))
                        return result;
                    prefix = name;
                    i = 1;
                }
            }

            do
            {
                i++;
                result = prefix + i.ToString();
            }
            while (this.ContainsName(result));
            return result;
        }

        /// <summary>
        /// Returns 0 for an empty collection, so the first auto-numbered column gets 1.
        /// </summary>
        private int GetMaxId()
        {
            int id = 0;
            foreach (TableColumn item in base.c)
            {
                if (item.Options > id)
                    id = item.Options;
            }
            return id;
        }

        /// <summary>
        /// Matches on Options, the id assigned in OnItemAdded, not on position in the list. Returns
        /// the first match, or null.
        /// </summary>
        public TableColumn FindByIndex(int id)
        {
            foreach (TableColumn item in base.c)
            {
                if (item.Options == id)
                    return item;
            }
            return null;
        }
    }

    /// <summary>
    /// Runs starts as an empty list, but its setter accepts any list, including null.
    /// </summary>
    internal class RichText
    {
        private List<TextRun> _cells;

        public RichText()
        {
            _cells = new List<TextRun>();
        }

        public List<TextRun> Runs { get => _cells; set => _cells = value; }

        public uint Flags { get => _r; set => _r = value; }

        public bool IsVisible { get => _sorted; set => _sorted = value; }

        private uint _r;
        private bool _sorted;
    }

    internal class TextRun
    {
        private string _v;

        public string Text { get => _v; set => _v = value; }
    }
}
