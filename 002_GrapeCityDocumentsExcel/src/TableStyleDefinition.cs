/*
 * Holds a table style's name, its list of elements and switches such as IsTotal, and looks up each
 * element's format and size by element type. GetStyle and GetSize scan Elements in order and use
 * the first element whose g equals the requested type. CloneWithContext copies the definition and
 * rebuilds every element against a given INamedStyles.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 表格样式的元素，比如首行，首列，整体等等
    /// </summary>
    internal class TableStyleDefinition
    {
        public List<TableStyleElement> Elements
        {
            get
            {
                return elements;
            }
            set
            {
                
                elements = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                
                name = value;
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                
                isActive = value;
            }
        }

        public bool IsBanded
        {
            get
            {
                return isBanded;
            }
            set
            {
                
                isBanded = value;
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return isHighlighted;
            }
            set
            {
                
                isHighlighted = value;
            }
        }

        public bool IsStriped
        {
            get
            {
                return isStriped;
            }
            set
            {
                
                isStriped = value;
            }
        }

        public bool IsTotal
        {
            get
            {
                return isTotal;
            }
            set
            {
                
                isTotal = value;
            }
        }

        /// <summary>
        /// A new definition starts with an empty list and with IsBanded, IsActive and IsTotal true;
        /// IsHighlighted and IsStriped start false.
        /// </summary>
        private List<TableStyleElement> elements = new List<TableStyleElement>();
        private string name;
        private bool isBanded = true;
        private bool isActive = true;
        private bool isHighlighted;
        private bool isStriped;
        private bool isTotal = true;

        /// <summary>
        /// 获取表样式元素类型相对应的表样式元素
        /// </summary>
        /// <param name="type">表样式元素的枚举类型</param>
        /// <returns></returns>
        public CellFormat4 GetStyle(TableStyleElementType type)
        {
            // The first match wins, so a later element of the same type is never reached; IsTotal
            // is passed to that element's GetFormat.
            foreach (TableStyleElement tableStyleElement in Elements)
            {
                if (tableStyleElement.g == type)
                {
                    return tableStyleElement.GetFormat(this.IsTotal);
                }
            }
            // No match, including an empty list, gives null, so callers must check for null.
            return null;
        }

        /// <summary>
        /// 获取表格样式中元素类型的边框条数，默认值为1
        /// </summary>
        /// <param name="type">表格样式元素的类型</param>
        /// <returns></returns>
        public int GetSize(TableStyleElementType type)
        {
            foreach (TableStyleElement tableStyleElement in Elements)
            {
                if (tableStyleElement.g == type)
                {
                    // The first match's h is cast to int; with no match the size is 1.
                    return (int)tableStyleElement.h;
                }
            }
            return 1;
        }

        /// <summary>
        /// 对TableStyle克隆使用传入的对象池
        /// </summary>
        /// <param name="styles"></param>
        /// <returns></returns>
        public TableStyleDefinition CloneWithContext(INamedStyles styles)
        {
            // MemberwiseClone copies the name and the switches but would share the element list,
            // so a new list replaces it before any element is added. Each entry comes from
            // element.e(styles), and the source definition's list itself is not modified.
            var dictionary = (TableStyleDefinition)this.MemberwiseClone();
            dictionary.Elements = new List<TableStyleElement>();
            foreach (var element in this.Elements)
            {
                dictionary.Elements.Add(element.e(styles));
            }
            return dictionary;
        }
    }
}
