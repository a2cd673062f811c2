using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The value at a dotted path of a variable data source ("ds.Orders.Amount": ds the variable
    /// itself), each list on the way taken at the index its path prefix is given in the row paths
    /// (rowPaths: "ds.Orders" at item 3), else at its first item; records are read by name (their
    /// field, or the object's property or field of that name). The result comes as a binding
    /// context holding the value and the indexes it took.
    /// </summary>
    internal partial class ObjectDataSource
    {
        public BindingContext a(string path, List<List<NameIndexPair>> rowPaths)
        {
            string[] parts = path.Split('.');
            List<NameIndexPair> used = new List<NameIndexPair>();
            object current = this.data;
            string prefix = parts[0];
            for (int k = 1; k < parts.Length && current != null; k++)
            {
                current = this.ReadMember(current, parts[k]);
                prefix += "." + parts[k];
                IList list = current as IList;
                if (list != null && k < parts.Length - 1)
                {
                    int index = IndexOf(prefix, rowPaths);
                    if (index >= 0)
                    {
                        used.Add(new NameIndexPair(prefix, index));
                    }
                    index = index < 0 ? 0 : index;
                    current = index < list.Count ? list[index] : null;
                }
            }
            return new BindingContext { Value = current, Entries = used };
        }

        private object ReadMember(object target, string name)
        {
            IDataRecord record = target as IDataRecord;
            if (record != null)
            {
                return record.GetValue(name);
            }
            IRowSource row = target as IRowSource;
            if (row != null)
            {
                return row.GetCellValue(name);
            }
            IDictionary dictionary = target as IDictionary;
            if (dictionary != null)
            {
                return dictionary.Contains(name) ? dictionary[name] : null;
            }
            return ReflectionHelper.GetPropertyValue(target, null, name, true);
        }

        private static int IndexOf(string prefix, List<List<NameIndexPair>> rowPaths)
        {
            if (rowPaths == null)
            {
                return -1;
            }
            foreach (List<NameIndexPair> rowPath in rowPaths)
            {
                foreach (NameIndexPair pair in rowPath)
                {
                    if (pair.Name == prefix)
                    {
                        return pair.Index;
                    }
                }
            }
            return -1;
        }
    }
}
