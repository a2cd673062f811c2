using System;
using System.Collections.Generic;
using System.Data;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The shape of a template data source (DataSourceBase.GetSchema): a table's name and its
    /// columns with their value types, and for a data set its tables and the relations between
    /// them (parent table and columns to child table and columns), which the template's nested
    /// ranges follow.
    /// </summary>
    internal sealed class TableSchema
    {
        private readonly List<KeyValuePair<string, Type>> columns = new List<KeyValuePair<string, Type>>();
        private readonly List<TableSchema> tables = new List<TableSchema>();
        private readonly List<Tuple<string, string[], string, string[]>> relations = new List<Tuple<string, string[], string, string[]>>();

        public TableSchema(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        /// <summary>The columns in their order: name and value type.</summary>
        public IList<KeyValuePair<string, Type>> Columns => this.columns;

        /// <summary>The tables of a data set (empty for one table).</summary>
        public IList<TableSchema> Tables => this.tables;

        /// <summary>The relations of a data set: parent table, its columns, child table, its columns.</summary>
        public IList<Tuple<string, string[], string, string[]>> Relations => this.relations;

        /// <summary>The table of the name (case ignored), or null.</summary>
        public TableSchema GetTable(string name)
        {
            foreach (TableSchema table in this.tables)
            {
                if (string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return table;
                }
            }
            return null;
        }

        /// <summary>The position of the column of the name (case ignored), or -1.</summary>
        public int IndexOfColumn(string name)
        {
            for (int i = 0; i < this.columns.Count; i++)
            {
                if (string.Equals(this.columns[i].Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public static TableSchema FromTable(DataTable table)
        {
            TableSchema schema = new TableSchema(table.TableName);
            foreach (DataColumn column in table.Columns)
            {
                schema.columns.Add(new KeyValuePair<string, Type>(column.ColumnName, column.DataType));
            }
            return schema;
        }

        public static TableSchema FromDataSet(DataSet dataSet)
        {
            TableSchema schema = new TableSchema(dataSet.DataSetName);
            foreach (DataTable table in dataSet.Tables)
            {
                schema.tables.Add(FromTable(table));
            }
            foreach (DataRelation relation in dataSet.Relations)
            {
                schema.relations.Add(Tuple.Create(relation.ParentTable.TableName, ColumnNames(relation.ParentColumns),
                    relation.ChildTable.TableName, ColumnNames(relation.ChildColumns)));
            }
            return schema;
        }

        private static string[] ColumnNames(DataColumn[] columns)
        {
            string[] names = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                names[i] = columns[i].ColumnName;
            }
            return names;
        }
    }
}
