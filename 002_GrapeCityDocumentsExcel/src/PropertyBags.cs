using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One value of a supporting property bag array (xl/richData/rdsupportingpropertybag.xml,
    /// spbArrays/a/v): its type (a, the t attribute, e.g. "s" for a string) and its text (b).
    /// </summary>
    internal class PropertyBagValue
    {
        /// <summary>t</summary>
        public string a;
        /// <summary>the text</summary>
        public string b;

        public PropertyBagValue()
        {
        }

        public PropertyBagValue(string type, string text)
        {
            this.a = type;
            this.b = text;
        }
    }

    /// <summary>
    /// One supporting property bag (spbData/spb): the index of the structure that describes it (a,
    /// the s attribute) and its values in order (b).
    /// </summary>
    internal class PropertyBagEntry
    {
        /// <summary>s</summary>
        public int a;
        /// <summary>the values</summary>
        public List<string> b = new List<string>();

        public PropertyBagEntry()
        {
        }

        public PropertyBagEntry(int structureIndex)
        {
            this.a = structureIndex;
        }
    }
}
