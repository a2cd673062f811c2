/*
 * Pairs an integer Index, which the serializer sets to a type's position, with an ordered list of
 * string values.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class StringListRecord
    {
        public int Index;
        public List<string> Strings = new List<string>();

        public StringListRecord() { }

        public StringListRecord(int index)
        {
            this.Index = index;
        }
    }
}
