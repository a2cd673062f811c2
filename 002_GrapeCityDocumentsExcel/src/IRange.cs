using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the collection of cells.
    /// </summary>
    public interface IRange
    {
        /// <summary>
        /// Gets the address of the range.
        /// </summary>
        string Address { get;}

        /// <summary>
        /// Gets the address of the specified range.
        /// </summary>
        /// <param name="rowAbsolute">True if row is absolute, false otherwise.</param>
        /// <param name="columnAbsolute">True if column is absolute, false otherwise.</param>
        /// <param name="referenceStyle">Reference style of the address. Default: A1</param>
        /// <param name="relativeTo">The range the address is relative to, default: null</param>
        string GetAddress(bool rowAbsolute = true, bool columnAbsolute = true, ReferenceStyle referenceStyle = ReferenceStyle.A1, IRange relativeTo = null);
        /// <summary>
        /// Returns an IRanges representing the rows in the specified range. Read-only.
        /// </summary>
        IRange Rows { get;}

        /// <summary>
        /// Returns an IRanges representing the columns in the specified range. Read-only.
        /// </summary>
        IRange Columns { get;}

        /// <summary>
        /// Returns an IRange that represents all the cells in the specified range. Read-only.
        /// </summary>
        IRange Cells { get;}

        /// <summary>
        /// Gets the index of the first row in the specified range of cells..
        /// </summary>
        int Row { get;}

        /// <summary>
        /// Gets the index of the last row in the specified range of cells.
        /// </summary>
        int LastRow { get;}

        /// <summary>
        /// Returns the number of the rows in the specified range.
        /// </summary>
        int RowCount { get;}

        /// <summary>
        /// Gets the index of the first column in the specified range of cells.
        /// </summary>
        int Column { get;}

        /// <summary>
        /// Gets the index of the last column in the specified range of cells.
        /// </summary>
        int LastColumn { get;}

        /// <summary>
        /// Returns the number of the columns in the specified range.
        /// </summary>
        int ColumnCount { get;}

        /// <summary>
        /// Returns the number of cells in the specified range.
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Returns an IFont object that represents the font of the specified object.
        /// </summary>
        IFont Font { get;}

        /// <summary>
        /// Returns an IBorders collection that represents the borders of the specified object.
        /// </summary>
        IBorders Borders { get;}

        /// <summary>
        /// Returns an IInterior object representing the interior of the specified object.
        /// </summary>
        IInterior Interior { get;}

        /// <summary>
        /// Gets and sets a string object that represents the formatting code for each cell.
        /// </summary>
        string NumberFormat { get; set; }

        /// <summary>
        /// Gets and sets a bool object indicating whether the text in a cell is indented.
        /// </summary>
        bool AddIndent { get; set; }

        /// <summary>
        /// Gets and sets an int32 object indicating the indent level.
        /// </summary>
        int IndentLevel { get; set; }

        /// <summary>
        /// Gets and sets a bool object specifying if the formula is hidden.
        /// </summary>
        bool Hidden { get; set; }

        /// <summary>
        /// Gets and sets a bool object specifying if the cell is locked or not.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Gets and sets an int object indicating the text orientation.
        /// </summary>
        int Orientation { get; set; }

        /// <summary>
        /// Gets and sets a bool object specifying if the text shrinks to fit into the cell.
        /// </summary>
        bool ShrinkToFit { get; set; }

        /// <summary>
        /// Gets and sets a bool object specifying if wrap the text.
        /// </summary>
        bool WrapText { get; set; }

        /// <summary>
        /// Gets and sets the horizontal alignment of the specified object.
        /// </summary>
        HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Gets and sets the vertical alignment of the specified object.
        /// </summary>
        VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Returns an IDisplayFormat object, which represents the number format, font, borders, and interior of
        /// a formatted cell.
        /// </summary>
        IDisplayFormat DisplayFormat { get;}

        /// <summary>
        /// Gets and sets a bool object representing a formula hiding of the specified object.
        /// </summary>
        bool FormulaHidden { get; set; }

        /// <summary>
        /// Gets and sets the ReadingOrder that indicates the reading order.
        /// </summary>
        ReadingOrder ReadingOrder { get; set; }

        /// <summary>
        /// Gets and sets an IStyle object representing the style of the specified object.
        /// </summary>
        IStyle Style { get; set; }

        /// <summary>
        /// Returns an IValidations object representing the data validation for the range.
        /// </summary>
        IValidation Validation { get;}

        /// <summary>
        /// Returns an IHyperlinks object that represents the collection of Hyperlink for the specified range. Read-only.
        /// </summary>
        IHyperlinks Hyperlinks { get;}

        /// <summary>
        /// Returns an IComment object that represents the cell comment associated with the specified
        /// cell or array.
        /// </summary>
        IComment Comment { get;}

        /// <summary>
        /// Returns a Threaded Comment object. A threaded comment is associated with the beginning of the specified range
        /// - the top-left cell in the range. This cell is known as the anchor cell.
        /// </summary>
        ICommentThreaded CommentThreaded { get; }

        /// <summary>
        /// Returns an ISparklineGroups  object representing the collection of Sparkline Groups for the specified range. Read-only.
        /// </summary>
        ISparklineGroups SparklineGroups { get; }

        /// <summary>
        /// Returns an IWorksheet that represents the worksheet containing the specified range.
        /// </summary>
        IWorksheet Worksheet { get;}

        /// <summary>
        /// Returns an IRange object representing the entire row.
        /// </summary>
        IRange EntireRow { get;}

        /// <summary>
        /// Returns an IRange object representing the entire column.
        /// </summary>
        IRange EntireColumn { get;}

        /// <summary>
        /// Returns an IRange object representing the entire merge area containing the specified cell or range.
        /// </summary>
        IRange EntireMergeArea { get;}

        /// <summary>
        /// Returns an IRange object representing the merge area containing the specified cell or range.
        /// </summary>
        IRange MergeArea { get;}

        /// <summary>
        /// Gets and sets a string object representing a formula of the specified object.
        /// </summary>
        string Formula { get; set; }

        /// <summary>
        /// Gets and sets a string object representing a localized formula of the specified object.
        /// </summary>
        string FormulaLocal { get; set; }

        /// <summary>
        /// Gets and sets a string object representing a formula of the specified object.
        /// </summary>
        string FormulaR1C1 { get; set; }

        /// <summary>
        /// Gets and sets a string object representing a localized formula of the specified object.
        /// </summary>
        string FormulaR1C1Local { get; set; }

        /// <summary>
        /// Gets and sets a string object representing a formula of the specified object.
        /// </summary>
        string Formula2 { get; set; }

        /// <summary>
        /// Gets and sets a string object representing a localized formula of the specified object.
        /// </summary>
        string Formula2Local { get; set; }

        /// <summary>
        /// Gets and sets a string object representing a formula of the specified object.
        /// </summary>
        string Formula2R1C1 { get; set; }

        /// <summary>
        /// Gets and sets a string object representing a localized formula of the specified object.
        /// </summary>
        string Formula2R1C1Local { get; set; }

        /// <summary>
        /// Gets and sets a value representing a formula of the specified object.
        /// </summary>
        string FormulaArray { get; set; }

        /// <summary>
        /// Gets and sets a value representing a formula of the specified object.
        /// </summary>
        string FormulaArrayR1C1 { get; set; }

        /// <summary>
        /// Gets the IRange that represents the array.
        /// </summary>
        IRange CurrentArray { get;}

        /// <summary>
        /// Gets a bool value giving whether the specifild range has one or more cells with formulas.
        /// </summary>
        bool HasFormula { get;}

        /// <summary>
        /// Gets a bool value giving whether the specifild range has one or more cells with array.
        /// </summary>
        bool HasArray { get;}

        /// <summary>
        /// Gets and sets an Object representing a value in a cell.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Get and sets an Object representing a default value in a cell.
        /// </summary>
        object DefaultValue { get; set; }

        /// <summary>
        /// Calculates the value of the changing cell needed for the formula in this range to reach the goal.
        /// </summary>
        /// <param name="goal">The goal value for the goal seek evaluation.</param>
        /// <param name="changingCell">The cell of the the goal seek evaluation.</param>
        bool GoalSeek(double goal, IRange changingCell);

        /// <summary>
        /// Gets and sets an any type data to be stored in the Spread object by user.
        /// This information is also saved when save, and restored when load. 
        /// But this value is not accessible from the Excel program.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Gets and sets the array representing the background image of the specified cell.
        /// </summary>
        byte[] BackgroundImage { get; set; }

        /// <summary>
        /// Gets and sets the layout of the background image of the specified cell.
        /// </summary>
        BackgroundImageLayout BackgroundImageLayout { get; set; }

        /// <summary>
        /// Gets and sets the new value of BaseCellType.
        /// </summary>
        BaseCellType CellType { get; set; }

        /// <summary>
        /// Gets a ICellControl object.
        /// </summary>
        ICellControl CellControl { get;}

        /// <summary>
        /// Gets and sets a Padding object to specifiy cell padding.
        /// </summary>
        ICellPadding CellPadding { get; set; }

        /// <summary>
        /// Gets and sets the string that appears as watermark text in the cell.
        /// </summary>
        string Watermark { get; set; }

        /// <summary>
        /// Gets a LabelOptions objet that specifies the options of cell labels.
        /// Read-only.
        /// </summary>
        ILabelOptions LabelOptions { get; }

        /// <summary>
        /// Gets and sets a CellDecoration object that specifies the cell decoration
        /// properties. Returns null if the target is a merge area, otherwise it returns a CellDecoration object.
        /// </summary>
        ICellDecoration Decoration { get; set; }

        /// <summary>
        /// Gets and sets the path to a data-bound cell value.
        /// </summary>
        string BindingPath { get; set; }

        /// <summary>
        /// Gets the text of the cell.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Gets an IAreas object that represents a collection of IRange object which consists of more than one contiguous block of cells. 
        /// Without exception, it returns AreaCollection that has only one IRange object consisting of a single contiguous block of cells.
        /// </summary>
        IAreas Areas { get; }

        /// <summary>
        /// Returns an IRange object representing the used cells in the specified area.
        /// </summary>
        IRange UsedRange { get; }

        /// <summary>
        /// Returns an IRange object that represents a range that is offset from the specified range. Read-only.
        /// </summary>
        /// <param name="rowOffset">The range offset row.</param>
        /// <param name="columnOffset">The range offset column.</param>
        IRange this[int rowOffset, int columnOffset] { get;}

        /// <summary>
        /// Returns an IRange object that represents a range that is offset from the specified range. Read-only.
        /// </summary>
        /// <param name="index">The range offset index.</param>
        IRange this[int index] { get;}

        /// <summary>
        /// Gets and sets a bool representing a merging of the specified object.
        /// </summary>
        bool MergeCells { get; set; }

        /// <summary>
        /// Gets an IRange that represents the used range of the specified type.
        /// </summary>
        /// <param name="type">The used range type.</param>
        IRange GetUsedRange(UsedRangeType type = UsedRangeType.All);

        /// <summary>
        /// Merges cells in the range.
        /// </summary>
        /// <param name="isAcross">Representing whether the range is merged across its columns (for each row in the selection, 
        /// the multiple cells are joined into one larger cell across the columns of the row). True, if each row is merged.</param>
        void Merge(bool isAcross = false);

        /// <summary>
        /// Splits the cell area merged.
        /// </summary>
        void UnMerge();

        /// <summary>
        /// Inserts the cell of the range.
        /// </summary>
        /// <param name="shiftDirection">specifies in which direction to shift.</param>
        void Insert(InsertShiftDirection shiftDirection = InsertShiftDirection.Auto);

        /// <summary>
        /// Deletes the cell of the range.
        /// </summary>
        /// <param name="shiftDirection">specifies in which direction to shift.</param>
        void Delete(DeleteShiftDirection shiftDirection = DeleteShiftDirection.Auto);

        /// <summary>
        /// Clears the contents, formulas, array-form formulas, styles, etc. of the range.
        /// </summary>
        void Clear();

        /// <summary>
        /// Clears the contents of the specified cell or range.
        /// </summary>
        void ClearContents();

        /// <summary>
        /// Clears formatting for the specified range.
        /// </summary>
        void ClearFormats();

        /// <summary>
        /// Clears hyperlinks for the specified range.
        /// </summary>
        void ClearHyperlinks();

        /// <summary>
        /// Clears comments for the specified range.
        /// </summary>
        void ClearComments();

        /// <summary>
        /// Clear controls for the specified range.
        /// </summary>
        void RemoveControls();

        /// <summary>
        /// Adds a comment.
        /// </summary>
        /// <param name="text">Comment text.</param>
        IComment AddComment(string text);

        /// <summary>
        /// Deletes a Threaded Comment object for a cell.
        /// </summary>
        void ClearCommentsThreaded();

        /// <summary>
        /// Add a Threaded comment object for a cell.
        /// </summary>
        /// <param name="text">Comment text.</param>
        /// <param name="author"> The author of the threaded comment. </param>
        ICommentThreaded AddCommentThreaded(string text, string author = null);

        /// <summary>
        /// Sorts out the object.
        /// </summary>
        /// <param name="orientation">Representing whether to sort left and right or sort up and down.</param>
        /// <param name="caseSensitive">Set the string to be compare either uppercase or lowercase.</param>
        /// <param name="keys">Sort refernece.</param>
        void Sort(SortOrientation orientation = SortOrientation.Columns, bool caseSensitive = false, params IValueSortField[] keys);

        /// <summary>
        /// Sorts out the object.
        /// </summary>
        /// <param name="key">Sorted reference.</param>
        /// <param name="order">Sorting behavior.</param>
        /// <param name="orientation">Representing whether to sort left and right or sort up and down.</param>
        /// <param name="caseSensitive">Set the string to be compare either uppercase or lowercase.</param>
        void Sort(IRange key, SortOrder order = SortOrder.Ascending, SortOrientation orientation = SortOrientation.Columns, bool caseSensitive = false);

        /// <summary>
        /// Creates a autofilter.
        /// </summary>
        /// <param name="isFirstRowData">Whether the first row data.</param>
        /// <param name="field">The field.</param>
        /// <param name="criteria1">The first criteria.</param>
        /// <param name="op">filter operator</param>
        /// <param name="criteria2">The second criteria.</param>
        /// <param name="visibleDropDown">Whether show the autofilter droplist.</param>
        void AutoFilter(bool isFirstRowData, int field = 0, object criteria1 = null, AutoFilterOperator op = AutoFilterOperator.And, object criteria2 = null, bool visibleDropDown = true);

        /// <summary>
        /// Creates a autofilter.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="criteria1">The first criteria.</param>
        /// <param name="op">filter operator</param>
        /// <param name="criteria2">The second criteria.</param>
        /// <param name="visibleDropDown">Whether show the autofilter droplist.</param>
        void AutoFilter(int field = 0, object criteria1 = null, AutoFilterOperator op = AutoFilterOperator.And, object criteria2 = null, bool visibleDropDown = true);

        /// <summary>
        /// Returns a Double value that represents the width of the specified range.
        /// </summary>
        /// <remarks>It is read-only, and value is different from the width property of IColumn.</remarks>
        double Width { get;}

        /// <summary>
        /// Returns a Double value that represents the width of the specified range.
        /// </summary>
        /// <remarks>It is read-only, and value is different from the width property of IColumn.</remarks>
        double WidthInPixel { get;}

        /// <summary>
        /// Gets and sets a Double value that represents the width of the specified range.
        /// </summary>
        double ColumnWidth { get; set; }

        /// <summary>
        /// Gets and sets a Double value that represents the width of the specified range.
        /// </summary>
        double ColumnWidthInPixel { get; set; }

        /// <summary>
        /// Returns a Double value that represents the height of the specified range.
        /// </summary>
        /// <remarks>It is read-only, and value is different from the height property of IColumn.</remarks>
        double Height { get;}

        /// <summary>
        /// Returns a Double value that represents the height of the specified range.
        /// </summary>
        /// <remarks>It is read-only, and value is different from the height property of IColumn.</remarks>
        double HeightInPixel { get;}

        /// <summary>
        /// Gets and sets a Double value that represents the height of the specified range.
        /// </summary>
        double RowHeight { get; set; }

        /// <summary>
        /// Gets and sets a Double value that represents the height of the specified range.
        /// </summary>
        double RowHeightInPixel { get; set; }

        /// <summary>
        /// Gets an IFormatConditions object representing the conditional formattings for the specified range.
        /// </summary>
        IFormatConditions FormatConditions { get;}

        /// <summary>
        /// Specifies a TextRun object that represents a collection of texts with their
        /// respective formattings in a cell. This property returns an individual
        /// <see cref="ITextRun"/> object from the collection given an index and
        /// the number of adjacent <see cref="ITextRun"/> objects.
        /// </summary>
        /// <param name="startIndex">
        /// A zero-based index of the <see cref="ITextRun"/> object.
        /// </param>
        /// <param name="length">
        /// The number of <see cref="ITextRun"/> objects.
        /// </param>
        ITextRun Characters(int startIndex, int length);

        /// <summary>
        /// Gets a value that determines whether the cell contains rich text content.
        /// </summary>
        /// <remarks>True if cell value contains rich text content. Otherwise false.</remarks>
        bool IsRichText { get; }
        
        /// <summary>
        /// Gets the collection of <see cref="ITextRun"/> of the cell.
        /// </summary>
        IRichText RichText { get; }

        /// <summary>
        /// Deletes summary of the specified range.
        /// </summary>
        void ClearOutline();

        /// <summary>
        /// Merges a range to the next outlining level.
        /// </summary>
        void Group();

        /// <summary>
        /// Ungroup the cells in the specified range.
        /// </summary>
        void Ungroup();

        /// <summary>
        /// Calculates the total value in the range and displays the result in a row.
        /// </summary>
        /// <param name="groupBy">Grouping method.</param>
        /// <param name="subtotalFunction">Function Type.</param>
        /// <param name="totalList">Subtotal target refernece.</param>
        /// <param name="replace">Specify whether to replace existing Subtotal with reference to Subtotal. false if not replaced.</param>
        /// <param name="pageBreaks">true if you need page breaks after each group.</param>
        /// <param name="summaryRowLocation">Location to summarize, this methods equalt to click Ungroup button in Excel UI.</param>
        void Subtotal(int groupBy, ConsolidationFunction subtotalFunction, IEnumerable<int> totalList, bool replace = true, bool pageBreaks = false, SummaryRow summaryRowLocation = SummaryRow.Below);

        /// <summary>
        /// Delete subtotal.
        /// </summary>
        void RemoveSubtotal();

        /// <summary>
        /// Gets and sets an outline level.
        /// </summary>
        int OutlineLevel { get; set; }

        /// <summary>
        /// Gets and sets whether to displaydetails.
        /// </summary>
        bool ShowDetail { get; set; }

        /// <summary>
        /// Gets a value representing a summary row (if you set the location using SummaryRow, summary rows are below the detail),
        /// or a summary column (if you set the location by summary column, the summary column is on the right of the detail).
        /// </summary>
        bool Summary { get; }

        /// <summary>
        /// Activates the sheet where the range is in.
        /// </summary>
        void Activate();

        /// <summary>
        /// Selects the range.
        /// </summary>
        void Select();

        /// <summary>
        /// Copies the cell of the range.
        /// </summary>
        /// <param name="destination">Copy destination.</param>
        /// <param name="pasteType">Paste type.</param>
        [Obsolete("Please use the PasteOption overload instead.")]
        void Copy(IRange destination, PasteType pasteType = PasteType.Default);

        /// <summary>
        /// Copies the cell of the range.
        /// </summary>
        /// <param name="destination">Copy destination.</param>
        /// <param name="pasteOption">Paste option.</param>
        void Copy(IRange destination, PasteOption pasteOption);

        /// <summary>
        /// Copies the cell of the range.
        /// </summary>
        /// <param name="destination">Copy destination.</param>
        void Copy(IRange destination);

        /// <summary>
        /// Cuts the cell of the range.
        /// </summary>
        /// <param name="destination">Paste destination.</param>
        void Cut(IRange destination);

        /// <summary>
        /// Returns a Boolean value that is <see langword="true"/>if all cells in the range have data validation, or 
        /// <see langword="false"/> if no cells have data validation.
        /// </summary>
        bool HasValidation { get;}

        /// <summary>
        /// <see langword="true"/>if all cells in this range have the same data validation settings.
        /// </summary>
        bool ValidationIsSame { get;}

        /// <summary>
        /// <see langword="true"/> if the next height is a row of standard height; otherwise <see langword="false"/>.
        /// </summary>
        bool UseStandardHeight { get; set; }

        /// <summary>
        /// <see langword="true"/> if the next height is a column of standard width; otherwise <see langword="false"/>.
        /// </summary>
        bool UseStandardWidth { get; set; }

        /// <summary>
        /// Calculate the cell of the range. (Targeted for a candidate cell of Dirty cell)
        /// </summary>
        void Calculate();

        /// <summary>
        /// Set the cell being processed in the range to dirty. Cell which is Dirty is marked as recalculation target.
        /// </summary>
        void Dirty();

        /// <summary>
        /// Search for a specific value, formula or expression.
        /// </summary>
        /// <param name="what">The value or expression to search for.</param>
        /// <param name="after"> After this cell, the address of the search shall continue. Continue from the first cell if not specified.</param>
        /// <param name="options">The configuration for the search function.</param>
        IRange Find(object what, IRange after = null, FindOptions options = null);

        /// <summary>
        /// Replaces the specified value, formula or expression with a new value.
        /// </summary>
        /// <param name="what">The value or expression to be replaced.</param>
        /// <param name="replacement">The replacement.</param>
        /// <param name="options">The configuration for the replace function.</param>
        /// <returns>The number of replacements.</returns>
        int Replace(object what, object replacement, ReplaceOptions options = null);

        /// <summary>
        /// Adjusts the column width and row height of the range to fit the content.
        /// </summary>
        void AutoFit();

        /// <summary>
        /// Adjusts the column width and row height of the range to fit the content.
        /// </summary>
        /// <param name="considerMergedCell">Specifies whether to consider merged cells in the range.</param>
        void AutoFit(bool considerMergedCell);

        /// <summary>
        /// Gets direct-precedents ranges of the current range.
        /// </summary>
        IReadOnlyList<IRange> GetPrecedents();

        /// <summary>
        /// Gets precedents ranges of the current range.
        /// </summary>
        /// <param name="includeIndirect">True to include indirect-predecessor ranges, otherwise false.</param>
        IReadOnlyList<IRange> GetPrecedents(bool includeIndirect);

        /// <summary>
        /// Gets direct-dependent(s) ranges of the current range.
        /// </summary>
        IReadOnlyList<IRange> GetDependents();

        /// <summary>
        /// Gets direct-dependent(s) ranges of the current range.
        /// </summary>
        /// <param name="includeIndirect">True to include indirect-dependent ranges, otherwise false.</param>
        IReadOnlyList<IRange> GetDependents(bool includeIndirect);


        /// <summary>
        /// Save the contents of this range in image format
        /// </summary>
        /// <param name="imageFile">The name of the save target image file</param>
        void ToImage(string imageFile);

        /// <summary>
        /// Save the contents of this range in image format
        /// </summary>
        /// <param name="imageFile">The name of the save target image file</param>
        /// <param name="options">The options for rendering the image.</param>
        void ToImage(string imageFile, ImageSaveOptions options);

        /// <summary>
        /// Save the contents of this range in image format
        /// </summary>
        /// <param name="stream">The save target image stream.</param>
        /// <param name="imageType">The type of the save target image.</param>
        void ToImage(Stream stream, ImageType imageType);

        /// <summary>
        /// Save the contents of this range in image format
        /// </summary>
        /// <param name="stream">The save target image stream.</param>
        /// <param name="imageType">The type of the save target image.</param>
        /// <param name="options">The options for rendering the image.</param>
        void ToImage(Stream stream, ImageType imageType, ImageSaveOptions options);

        /// <summary>
        /// Collect cells that have specific conditions in the specified range and acquire it in IRange format.
        /// </summary>
        /// <param name="type">Cell type.</param>
        /// <param name="value">cell value.</param>
        IRange SpecialCells(SpecialCellType type, SpecialCellsValue? value = default);

        /// <summary>
        /// Gets and sets IgnoredErrorType. This property controls whether to display, in the format of three-corner
        /// underscore, the possible error message when clicking on the individual cell.
        /// </summary>
        IgnoredErrorType IgnoredError { get; set; }

        /// <summary>
        /// Reads from Json format data.
        /// </summary>
        /// <param name="json">Json data.</param>
        void FromJson(string json);

        /// <summary>
        /// Converts to Json format data.
        /// </summary>
        string ToJson();

        /// <summary>
        /// Gets new GETPIVOTDATA function.
        /// </summary>
        /// <param name="destination">Specific field value for get details of pivot.</param>
        string GenerateGetPivotDataFunction(IRange destination = null);

        /// <summary>
        /// Gets the intersection of a range with an additional range.
        /// </summary>
        /// <param name="range2">The additional range.</param>
        IRange Intersect(IRange range2);

        /// <summary>
        /// Gets the intersectionof a range with one or more additional ranges.
        /// </summary>
        /// <param name="ranges">The ranges to intersect.</param>
        IRange Intersect(params IRange[] ranges);

        /// <summary>
        /// Gets the union of a range with one or more additional ranges.
        /// </summary>
        /// <param name="range2">The additional range.</param>
        IRange Union(IRange range2);

        /// <summary>
        /// Gets the union of a range with one or more additional ranges.
        /// </summary>
        /// <param name="ranges">The ranges to union.</param>
        IRange Union(params IRange[] ranges);

        /// <summary>
        /// Gets a range that is offset from a base range by a specified number of rows and columns.
        /// </summary>
        /// <param name="rowOffset">Row offset.</param>
        /// <param name="columnOffset">Column offset.</param>
        IRange Offset(int rowOffset, int columnOffset);

        /// <summary>
        /// Import any items (POCO objects) into the worksheet at the specified location.
        /// </summary>
        /// <param name="items">The items to import.</param>
        /// <param name="options">The object which indicates the import settings.</param>
        /// <remarks>For example, you can import a list of Employee objects.</remarks>
        [RequiresUnreferencedCode("This method uses reflection to construct generic types or get members. Read the user manual or contact support if it has AOT compatibility issues at runtime.")]
        DataImportResult ImportData(IEnumerable items, DataImportOptions options = null);

        /// <summary>
        /// Imports any POCO collections into the worksheet at the specified location.
        /// </summary>
        /// <typeparam name="T">The element type of collection.</typeparam>
        /// <param name="items">The items to import.</param>
        /// <param name="options">The object which indicates the import settings.</param>
        /// <remarks>For example, you can import a list of Employee objects.</remarks>
        [RequiresUnreferencedCode("This method uses reflection to construct generic types or get members. Read the user manual or contact support if it has AOT compatibility issues at runtime.")]
        DataImportResult ImportData<T>(IEnumerable<T> items, DataImportOptions options = null);

        /// <summary>
        /// Imports a source DataTable to the worksheet starting at the upper-left corner of the specified range.
        /// </summary>
        /// <param name="table">A DataTable to import.</param>
        /// <param name="options">The object which indicates the import settings.</param>
        [RequiresUnreferencedCode("This method uses reflection to construct generic types or get members. Read the user manual or contact support if it has AOT compatibility issues at runtime.")]
        DataImportResult ImportData(DataTable table, DataImportOptions options = null);

        /// <summary>
        /// Gets and sets the cell picture.
        /// </summary>
        CellPicture CellPicture { get; set; }
    }
}
