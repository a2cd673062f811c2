using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The style sheet's table of named table styles (StyleSheet.NameTable, the INamedStyles the
    /// table styles hang on): the workbook's table style settings (StyleSet, vk) with its own
    /// styles (StyleSet.Source) and the default styles of tables, slicers, pivot tables and
    /// timelines (PrimaryName .. QuaternaryName; vl, vm, vn are the first three as the workbook's
    /// style removal reads them), and the style sheet the styles' formats resolve through.
    /// </summary>
    internal class WorkbookContext2 : INamedStyles
    {
        public WorkbookContext2(StyleSheet root)
        {
            this.RootStyle = root;
            this.StyleSet = new TableStyleSettings(this);
        }

        public StyleSheet RootStyle { get; set; }

        public TableStyleSettings StyleSet { get; set; }

        public TableStyleSettings vk
        {
            get { return this.StyleSet; }
        }

        /// <summary>The default table style.</summary>
        public string PrimaryName
        {
            get { return this.StyleSet.TableStyleName; }
            set { this.StyleSet.TableStyleName = value; }
        }

        /// <summary>The default slicer style.</summary>
        public string SecondaryName
        {
            get { return this.StyleSet.SlicerStyleName; }
            set { this.StyleSet.SlicerStyleName = value; }
        }

        /// <summary>The default pivot table style.</summary>
        public string TertiaryName
        {
            get { return this.StyleSet.PivotStyleName; }
            set { this.StyleSet.PivotStyleName = value; }
        }

        /// <summary>The default timeline style.</summary>
        public string QuaternaryName
        {
            get { return this.StyleSet.TimeSlicerStyleName; }
            set { this.StyleSet.TimeSlicerStyleName = value; }
        }

        public string vl
        {
            get { return this.PrimaryName; }
            set { this.PrimaryName = value; }
        }

        public string vm
        {
            get { return this.SecondaryName; }
            set { this.SecondaryName = value; }
        }

        public string vn
        {
            get { return this.TertiaryName; }
            set { this.TertiaryName = value; }
        }

        /// <summary>Whether the workbook defines a table style of the name.</summary>
        public bool HasStyle(string name)
        {
            return this.StyleSet.Source != null && this.StyleSet.Source[name] != null;
        }

        public bool IsDefined(string name)
        {
            return this.HasStyle(name);
        }

        /// <summary>The workbook's table style of the name, or null.</summary>
        public TableStyleDefinition GetStyle(string name)
        {
            return this.StyleSet.Source != null ? this.StyleSet.Source[name] : null;
        }

        /// <summary>The workbook's table style at a position in the order they were added, or null.</summary>
        public TableStyleDefinition GetStyle(int index)
        {
            if (this.StyleSet.Source == null || index < 0)
            {
                return null;
            }
            return this.StyleSet.Source.e().ElementAtOrDefault(index);
        }

        private static readonly System.Text.RegularExpressions.Regex BuiltInName = new System.Text.RegularExpressions.Regex(
            @"^(TableStyle(Light|Medium|Dark)|PivotStyle(Light|Medium|Dark)|SlicerStyle(Light|Other|Dark)|TimeSlicerStyle(Light|Other|Dark))[0-9]+$",
            System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>Whether the name is one of the file format's built-in table, pivot, slicer or timeline style names.</summary>
        public bool IsBuiltIn(string name)
        {
            return !string.IsNullOrEmpty(name) && BuiltInName.IsMatch(name);
        }

        /// <summary>
        /// Adds a table style of the name to the workbook's styles: a copy of the base style when
        /// one is named and defined, else a style without elements.
        /// </summary>
        public TableStyleDefinition CreateNamedStyle(string name, string baseName = null)
        {
            TableStyleDefinition source = baseName != null ? this.GetStyle(baseName) : null;
            TableStyleDefinition style = source != null ? source.CloneWithContext(this) : new TableStyleDefinition();
            style.Name = name;
            this.StyleSet.Source.Add(style);
            return style;
        }
        /// <summary>
        /// The elements of the workbook's table styles that format with the differential format at
        /// index (what a change or removal of that format touches).
        /// </summary>
        public List<TableStyleElement> FindStyles(int index)
        {
            List<TableStyleElement> found = new List<TableStyleElement>();
            if (this.StyleSet.Source == null)
            {
                return found;
            }
            foreach (TableStyleDefinition style in this.StyleSet.Source.e())
            {
                found.AddRange(style.Elements.Where(element => element.DxfIndex == index));
            }
            return found;
        }

        /// <summary>The elements of the workbook's table style of the name (empty when none is defined).</summary>
        public List<TableStyleElement> FindStyles(string name)
        {
            TableStyleDefinition style = this.GetStyle(name);
            return style != null ? new List<TableStyleElement>(style.Elements) : new List<TableStyleElement>();
        }

        /// <summary>The first free name of a new table style ("Table Style 1", "Table Style 2", ...).</summary>
        public string GetLocalName()
        {
            return this.GetFreeName("Table Style ");
        }

        /// <summary>The first free name of a new pivot table style ("PivotTable Style 1", ...).</summary>
        public string GetQualifiedName()
        {
            return this.GetFreeName("PivotTable Style ");
        }

        /// <summary>The first free name of a new slicer style ("Slicer Style 1", ...).</summary>
        public string GetFallbackName()
        {
            return this.GetFreeName("Slicer Style ");
        }

        private string GetFreeName(string prefix)
        {
            int number = 1;
            while (this.HasStyle(prefix + number.ToString(System.Globalization.CultureInfo.InvariantCulture)))
            {
                number++;
            }
            return prefix + number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The name under which a style of another table (a table or pivot table copied from another
        /// workbook) is found here: a built-in or already defined name as it is; a custom style of the
        /// source is copied into this workbook first; a name neither table knows falls back to the
        /// default table style.
        /// </summary>
        public string ResolveName(string name, INamedStyles source)
        {
            if (string.IsNullOrEmpty(name) || this.IsBuiltIn(name) || this.HasStyle(name))
            {
                return name;
            }
            TableStyleDefinition style = source != null && !ReferenceEquals(source, this) ? source.GetStyle(name) : null;
            if (style == null)
            {
                return this.PrimaryName;
            }
            this.StyleSet.Source.Add(style.CloneWithContext(this));
            return name;
        }
    }
}
