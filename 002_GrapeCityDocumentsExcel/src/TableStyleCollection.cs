using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's table styles as the public API hands them out (Workbook.TableStyles): a
    /// style by its name over the workbook's table style table (INamedStyles: the built-in styles
    /// and the workbook's own), or null when the workbook has no style of that name.
    /// </summary>
    internal sealed class TableStyleCollection : ITableStyleCollection
    {
        private readonly Workbook workbook;
        private readonly INamedStyles styles;

        public TableStyleCollection(Workbook workbook, INamedStyles styles)
        {
            this.workbook = workbook;
            this.styles = styles;
        }

        public ITableStyle this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name) || this.styles == null)
                {
                    return null;
                }
                if (!this.styles.HasStyle(name) && !this.styles.IsBuiltIn(name))
                {
                    return null;
                }
                return new NamedTableStyle(this.styles, name);
            }
        }
    }

    /// <summary>A table style of the workbook by its name (what TableStyleCollection hands out).</summary>
    internal sealed class NamedTableStyle : ITableStyle
    {
        private readonly INamedStyles styles;

        public NamedTableStyle(INamedStyles styles, string name)
        {
            this.styles = styles;
            this.Name = name;
        }

        public string Name { get; }

        /// <summary>Whether the style may format pivot tables (its pivot flag; the built-in pivot styles by name).</summary>
        public bool ShowAsAvailablePivotStyle
        {
            get
            {
                TableStyleDefinition definition = this.styles.GetStyle(this.Name);
                if (definition != null)
                {
                    return definition.IsBanded;
                }
                return this.Name.StartsWith("PivotStyle", StringComparison.Ordinal);
            }
        }
    }
}
