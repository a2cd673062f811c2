using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The header information of a sheet column as the sheet JSON keeps it: name (h), display
    /// name (i), formatter (j), width (g), cell type (k) and whether it can be resized (l). A
    /// column can be resized unless the file says otherwise.
    /// </summary>
    internal class ExpressionValue
    {
        public double? g;
        public string h;
        public string i;
        public string j;
        public GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle k;
        public bool l = true;

        public string Name { get { return h; } set { h = value; } }

        public string DisplayName { get { return i; } set { i = value; } }

        public string Formatter { get { return j; } set { j = value; } }

        public GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle CellType { get { return k; } set { k = value; } }

        public bool Resizable { get { return l; } set { l = value; } }
    }

    /// <summary>
    /// A rich value structure (the s element of the rich value structures part): its type name
    /// (jhs, the t attribute) and its keys in value order (jht). Two structures are equal when
    /// their type and keys (name and type, in order) are.
    /// </summary>
    internal class RichValueStructure : IEquatable<RichValueStructure>
    {
        public string jhs;
        public List<RichValueKey2> jht = new List<RichValueKey2>();

        public RichValueStructure()
        {
        }

        public RichValueStructure(string type)
        {
            jhs = type;
        }

        /// <summary>
        /// The structure of an error value in a cell (a spill, calc, busy, connect or blocked
        /// error): its kind and sub kind, as the value table writes them.
        /// </summary>
        public static RichValueStructure c
        {
            get
            {
                RichValueStructure structure = new RichValueStructure("_error");
                structure.jht.Add(new RichValueKey2("errorType", "i"));
                structure.jht.Add(new RichValueKey2("subType", "i"));
                return structure;
            }
        }

        /// <summary>
        /// The structure of a web image (IMAGE's result) in the order the value table writes its
        /// values: its image, where it came from, whether it is computed, the height and width of a
        /// custom size (sizing 3, when set), the sizing and the alternative text (when set).
        /// </summary>
        public static RichValueStructure ForWebImage(ItemProperties item)
        {
            RichValueStructure structure = new RichValueStructure("_webimage");
            structure.jht.Add(new RichValueKey2("_rvRel:WebImageIdentifier", "i"));
            structure.jht.Add(new RichValueKey2("CalcOrigin", "i"));
            structure.jht.Add(new RichValueKey2("ComputedImage", "b"));
            if (item.Priority == 3 && item.Weight != null)
                structure.jht.Add(new RichValueKey2("ImageHeight", null));
            structure.jht.Add(new RichValueKey2("ImageSizing", "i"));
            if (item.Priority == 3 && item.Scale != null)
                structure.jht.Add(new RichValueKey2("ImageWidth", null));
            if (item.Label != null)
                structure.jht.Add(new RichValueKey2("Text", "s"));
            return structure;
        }

        /// <summary>
        /// The structure of a picture placed in a cell: its image, where it came from and the
        /// alternative text (when set), in the order the value table writes them.
        /// </summary>
        public static RichValueStructure ForLocalImage(KeyedValue value)
        {
            RichValueStructure structure = new RichValueStructure("_localImage");
            structure.jht.Add(new RichValueKey2("_rvRel:LocalImageIdentifier", "i"));
            structure.jht.Add(new RichValueKey2("CalcOrigin", "i"));
            if (value.Name != null)
                structure.jht.Add(new RichValueKey2("Text", "s"));
            return structure;
        }

        public string Type { get { return jhs; } set { jhs = value; } }

        public string TypeName { get { return jhs; } set { jhs = value; } }

        public List<RichValueKey2> Keys { get { return jht; } set { jht = value; } }

        public bool Equals(RichValueStructure other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (!string.Equals(jhs, other.jhs, StringComparison.Ordinal) || jht.Count != other.jht.Count)
                return false;
            for (int index = 0; index < jht.Count; index++)
            {
                if (!Equals(jht[index], other.jht[index]))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RichValueStructure);
        }

        public override int GetHashCode()
        {
            int hash = jhs == null ? 0 : StringComparer.Ordinal.GetHashCode(jhs);
            foreach (RichValueKey2 key in jht)
                hash = hash * 31 + (key == null ? 0 : key.GetHashCode());
            return hash;
        }
    }
}
