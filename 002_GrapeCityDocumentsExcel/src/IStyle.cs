namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the collection of styles.
    /// </summary>
    public interface IStyle
    {
        /// <summary>
        /// Gets or sets a <see langword="bool"/> object indicating whether or not the text in a cell will be indented.
        /// </summary>
        bool AddIndent { get; set; }

        /// <summary>
        /// Returns an IBorder object that indicates the Border in the style.
        /// </summary>
        IBorders Borders{ get; }

        /// <summary>
        /// Gets a <see langword="bool"/> object indicating whether the style attributes are preset.
        /// </summary>
        /// <value>Returns a <see langword="bool"/> representing whether the style is built-in or not.</value>
        bool BuiltIn{ get; }

        /// <summary>
        /// Returns an IFont object indicating the specified style's font.
        /// </summary>
        IFont Font{ get; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating whether the formula is hidden.
        /// </summary>
        bool FormulaHidden{ get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment of the style.
        /// </summary>
        HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating the style attribute is to be changed or not.
        /// </summary>
        bool IncludeAlignment { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating the style attribute is to be changed or not.
        /// </summary>
        bool IncludeBorder { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating the style attribute is to be changed or not.
        /// </summary>
        bool IncludeFont { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating the style attribute is to be changed or not.
        /// </summary>
        bool IncludeNumber { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating the style attribute is to be changed or not.
        /// </summary>
        bool IncludePatterns { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating the style attribute is to be changed or not.
        /// </summary>
        bool IncludeProtection { get; set; }

        /// <summary>
        /// Gets or sets the IIndentLevel <see langword="int"/> object used to describe the indentation level of the text.
        /// </summary>
        int IndentLevel { get; set; }

        /// <summary>
        /// Returns the IInterior object indicating the specified style's Interior
        /// </summary>
        IInterior Interior{ get; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> object indicating whether the formula characters are locked.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Gets the <see langword="string"/> object indicaing the name of the style.
        /// </summary>
        string Name{ get; }

        /// <summary>
        /// Gets or sets a <see langword="string"/> object indicaing the cell number format.
        /// </summary>
        string NumberFormat { get; set; }

        /// <summary>
        /// Gets or sets the IOrientation <see langword="int"/> object indicating the orientation of the text in a cell.
        /// </summary>
        int Orientation { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating whether the text shrinks to fit into the cell.
        /// </summary>
        bool ShrinkToFit { get; set; }

        /// <summary>
        /// Gets or sets the vertical alignment of the style.
        /// </summary>
        VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Gets or sets a <see langword="bool"/> value indicating whether the text is wrapped.
        /// </summary>
        bool WrapText { get; set; }

        /// <summary>
        /// Deletes the style.
        /// </summary>
        /// <remarks>If the style is used for a cell, the style setting is changed to "Standard".</remarks>
        /// <returns>Returns a  <see langword="bool"/> value indicating the function terminated normally or not.</returns>
        bool Delete();

        /// <summary>
        /// From the data of Json format, it fills the most of the members of this Object.
        /// </summary>
        void FromJson(string json);

        /// <summary>
        /// Returns the driving data transmitted on objects content Json format.
        /// </summary>
        string ToJson();
  }
}
