/*
 * Plain data record with a ctz Format, an Index, a Title and a Description behind properties, plus
 * public Key and Value fields; nothing here checks or links them.
 */
using GrapeCity.Documents.Excel.Core;
using System;

namespace GrapeCity.Documents.Excel.Template
{
    internal class ItemDescriptor
    {
        private ctz _valueType;
        private int _index;
        private string _nameU;
        private string _nameL;

        public ctz Format { get => _valueType; set => _valueType = value; }
        public int Index { get => _index; set => _index = value; }
        public string Title { get => _nameU; set => _nameU = value; }
        public string Description { get => _nameL; set => _nameL = value; }

        public string Key;
        public string Value;
    }
}
