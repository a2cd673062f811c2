using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A JSON object of a data source read as a record: its property names in the order they were
    /// written (GetNames) and the value of each (GetValue, null for a name it lacks). A name written twice
    /// keeps its first place and its last value.
    /// </summary>
    internal class IDataRecord
    {
        private readonly List<string> names = new List<string>();

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Add(string name, object value)
        {
            if (!values.ContainsKey(name))
            {
                names.Add(name);
            }
            values[name] = value;
        }

        public IReadOnlyList<string> GetNames() => names;

        public object GetValue(string name)
        {
            object value;
            return name != null && values.TryGetValue(name, out value) ? value : null;
        }
    }
}
