using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One value of a supporting property bag array (xl/richData/rdsupportingpropertybag.xml,
    /// spbArrays/a/v): its type (Type, the t attribute, e.g. "s" for a string) and its text (Text).
    /// </summary>
    internal class PropertyBagValue
    {
        /// <summary>t</summary>
        public string Type;
        /// <summary>the text</summary>
        public string Text;

        public PropertyBagValue()
        {
        }

        public PropertyBagValue(string type, string text)
        {
            this.Type = type;
            this.Text = text;
        }
    }

    /// <summary>
    /// One supporting property bag (spbData/spb): the index of the structure that describes it (StructureIndex,
    /// the s attribute) and its values in order (Values).
    /// </summary>
    internal class PropertyBagEntry
    {
        /// <summary>s</summary>
        public int StructureIndex;
        /// <summary>the values</summary>
        public List<string> Values = new List<string>();

        public PropertyBagEntry()
        {
        }

        public PropertyBagEntry(int structureIndex)
        {
            this.StructureIndex = structureIndex;
        }
    }
}
