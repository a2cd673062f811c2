// ValueProviderInfo: what ValueProvider.CreateInfo gives, the shape of the provider's value: the other version's name of
// TableSchema, which DataSourceBase.GetSchema gives for the same sources (a table's columns, a data set's tables and relations).
global using ValueProviderInfo = GrapeCity.Documents.Excel.TableSchema;
// ValueProviderOptions: how a field path is looked up in the provider's value: the template's LookupContext (the node's
// value and order, the result mode, its filters and the source the path is scoped to), which IDataSource.Query takes.
global using ValueProviderOptions = GrapeCity.Documents.Excel.Template.LookupContext;
using System;
using System.Collections;
using System.Data;
using System.Reflection;

namespace GrapeCity.Documents.Excel
{
    /// <summary>A data table as a template value (ValueProvider.CreateFromTable): its shape is the table's columns.</summary>
    internal sealed class DataTableValueProvider : ValueProvider
    {
        private readonly DataTable table;

        public DataTableValueProvider(DataTable table)
        {
            this.table = table;
        }

        public override object Value
        {
            get { return this.table; }
        }

        public override ValueProviderInfo CreateInfo()
        {
            return TableSchema.FromTable(this.table);
        }
    }

    /// <summary>A data set as a template value (ValueProvider.CreateFromDataSet): its shape is its tables and relations.</summary>
    internal sealed class DataSetValueProvider : ValueProvider
    {
        private readonly DataSet dataSet;

        public DataSetValueProvider(DataSet dataSet)
        {
            this.dataSet = dataSet;
        }

        public override object Value
        {
            get { return this.dataSet; }
        }

        public override ValueProviderInfo CreateInfo()
        {
            return TableSchema.FromDataSet(this.dataSet);
        }
    }

    /// <summary>One row of a data table as a template value (ValueProvider.CreateFromRow): its shape is its table's columns.</summary>
    internal sealed class DataRowValueProvider : ValueProvider
    {
        private readonly DataRow row;

        public DataRowValueProvider(DataRow row)
        {
            this.row = row;
        }

        public override object Value
        {
            get { return this.row; }
        }

        public override ValueProviderInfo CreateInfo()
        {
            return TableSchema.FromTable(this.row.Table);
        }
    }

    /// <summary>
    /// Any other object as a template value (ValueProvider.CreateFromObject): its shape is the public
    /// readable properties of the object, or of the first item of a list, by name and type; null has
    /// no columns.
    /// </summary>
    internal sealed class ObjectValueProvider : ValueProvider
    {
        private readonly object value;

        public ObjectValueProvider(object value)
        {
            this.value = value;
        }

        public override object Value
        {
            get { return this.value; }
        }

        public override ValueProviderInfo CreateInfo()
        {
            object record = this.value;
            IList list = record as IList;
            if (list != null && !(record is string))
            {
                record = list.Count > 0 ? list[0] : null;
            }
            TableSchema schema = new TableSchema(record == null ? string.Empty : record.GetType().Name);
            if (record != null)
            {
                foreach (PropertyInfo property in record.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanRead && property.GetIndexParameters().Length == 0)
                    {
                        schema.Columns.Add(new System.Collections.Generic.KeyValuePair<string, Type>(property.Name, property.PropertyType));
                    }
                }
            }
            return schema;
        }
    }
}
