/*
 * Visibility flag with a table of string rows and a list of TableColumn items.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class DefinitionSet
    {
        public bool IsVisible = true;
        public List<List<string>> Rows = new List<List<string>>();
        public List<TableColumn> Items = new List<TableColumn>();

        public DefinitionSet Clone()
        {
            DefinitionSet clone = new DefinitionSet();
            clone.IsVisible = IsVisible;
            // Each row list is copied and each column cloned, so the clone can be edited without
            // changing the source.
            foreach (List<string> row in Rows)
            {
                clone.Rows.Add(new List<string>(row));
            }
            foreach (TableColumn column in Items)
            {
                clone.Items.Add(column.Clone());
            }
            return clone;
        }
    }
}
