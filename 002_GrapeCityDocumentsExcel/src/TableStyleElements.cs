using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One element of a table, pivot, slicer or timeline style (a &lt;tableStyleElement&gt;): the
    /// part of the table it formats (g, Type, ElementType), the band size of a stripe (h, Size)
    /// and the format it gives, kept in the owner's style sheet by position (i, DxfIndex, DxfId,
    /// StyleIndex): among the extra styles when f (IsBuiltIn) is set, as the built-in styles and
    /// the slicer styles keep theirs, else among the workbook's differential formats.
    /// </summary>
    internal class TableStyleElement
    {
        private readonly INamedStyles owner;

        public TableStyleElementType g;

        public uint h = 1;

        public int i = -1;

        public bool f;

        public TableStyleElement(INamedStyles owner, bool isBuiltIn)
        {
            this.owner = owner;
            this.f = isBuiltIn;
        }

        public TableStyleElementType Type { get => g; set => g = value; }

        public TableStyleElementType ElementType { get => g; set => g = value; }

        public uint Size { get => h; set => h = value; }

        public int DxfIndex { get => i; set => i = value; }

        public int DxfId { get => i; set => i = value; }

        public int StyleIndex { get => i; set => i = value; }

        public bool IsBuiltIn { get => f; set => f = value; }

        private StyleSheet Sheet => this.owner?.RootStyle;

        /// <summary>
        /// The format the element gives: a copy of the extra style (extra set) or of the
        /// differential format at its position; null when the position holds none.
        /// </summary>
        public CellFormat4 GetFormat(bool extra)
        {
            StyleSheet sheet = this.Sheet;
            if (sheet == null || this.i < 0)
            {
                return null;
            }
            CellFormat4[] formats = extra ? sheet.ExtraStyles : sheet.Formats;
            int count = extra ? sheet.ExtraStyleCount : sheet.MaxRow;
            if (formats == null || this.i >= count || this.i >= formats.Length || formats[this.i] == null)
            {
                return null;
            }
            return formats[this.i].Clone();
        }

        /// <summary>
        /// Gives the element a format: it is stored in the owner's style sheet (among the extra
        /// styles when extra is set, else among the differential formats) and the element keeps
        /// its position.
        /// </summary>
        public void SetFormat(CellFormat4 format, bool extra)
        {
            StyleSheet sheet = this.Sheet;
            if (sheet == null || format == null)
            {
                return;
            }
            if (extra)
            {
                sheet.AddExtraStyle(format.Clone());
                this.i = sheet.ExtraStyleCount - 1;
            }
            else
            {
                this.i = sheet.IndexOfFormat(format.Clone());
            }
            this.f = extra;
        }

        /// <summary>
        /// The element for another owner (a copied style): the same part and band size; its
        /// format is stored in the other owner's style sheet unless both share one.
        /// </summary>
        public TableStyleElement e(INamedStyles other)
        {
            TableStyleElement copy = new TableStyleElement(other, this.f) { g = this.g, h = this.h };
            if (other == null || ReferenceEquals(other.RootStyle, this.Sheet))
            {
                copy.i = this.i;
                return copy;
            }
            CellFormat4 format = this.GetFormat(this.f);
            if (format != null)
            {
                copy.SetFormat(format, this.f);
            }
            return copy;
        }
    }

    /// <summary>
    /// The workbook's own table styles (those of its file or made by the user; the built-in ones
    /// are not listed): by name (case ignored, a later style replacing one of the same name), in
    /// the order they came (e), and grouped by what they may format (d: "Table", "Pivot",
    /// "Slicer", "Timeline"; a style that formats tables and pivot tables is in both groups).
    /// </summary>
    internal class TableStyleSource
    {
        private readonly INamedStyles owner;

        private readonly List<TableStyleDefinition> styles = new List<TableStyleDefinition>();

        public TableStyleSource(INamedStyles owner)
        {
            this.owner = owner;
        }

        public INamedStyles Owner => this.owner;

        public int Count => this.styles.Count;

        /// <summary>The style of the name, or null.</summary>
        public TableStyleDefinition this[string name]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }
                return this.styles.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void Add(TableStyleDefinition style)
        {
            if (style == null)
            {
                return;
            }
            int index = this.styles.FindIndex(s => string.Equals(s.Name, style.Name, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                this.styles[index] = style;
            }
            else
            {
                this.styles.Add(style);
            }
        }

        public bool Remove(string name)
        {
            return this.styles.RemoveAll(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) > 0;
        }

        /// <summary>Takes the style out of the list (the workbook's RemoveName); false when it was not in it.</summary>
        public bool b(TableStyleDefinition style)
        {
            return this.styles.Remove(style);
        }

        /// <summary>The styles by the kinds of object they format; every kind has a list, empty or not.</summary>
        public Dictionary<string, List<TableStyleDefinition>> d()
        {
            Dictionary<string, List<TableStyleDefinition>> groups = new Dictionary<string, List<TableStyleDefinition>>
            {
                { "Table", new List<TableStyleDefinition>() },
                { "Pivot", new List<TableStyleDefinition>() },
                { "Slicer", new List<TableStyleDefinition>() },
                { "Timeline", new List<TableStyleDefinition>() },
            };
            foreach (TableStyleDefinition style in this.styles)
            {
                if (style.IsHighlighted)
                {
                    groups["Slicer"].Add(style);
                    continue;
                }
                if (style.IsStriped)
                {
                    groups["Timeline"].Add(style);
                    continue;
                }
                if (style.IsActive)
                {
                    groups["Table"].Add(style);
                }
                if (style.IsBanded)
                {
                    groups["Pivot"].Add(style);
                }
            }
            return groups;
        }

        /// <summary>The styles in the order they came.</summary>
        public IEnumerable<TableStyleDefinition> e()
        {
            return this.styles.ToArray();
        }
    }
}
