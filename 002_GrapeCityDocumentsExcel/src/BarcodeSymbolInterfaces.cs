namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Interface representing the DataMatrix barcode object.
    /// </summary>
    public interface IDataMatrix : IBarcode
    {
        /// <summary>Represents the ECC mode (ECC200 or ECC000-140).</summary>
        EccMode EccMode { get; }

        /// <summary>Represents the symbol size of an ECC200 symbol.</summary>
        string Ecc200SymbolSize { get; }

        /// <summary>Represents the encoding mode of an ECC200 symbol.</summary>
        string Ecc200EndcodingMode { get; }

        /// <summary>Represents the symbol size of an ECC000-140 symbol.</summary>
        string Ecc00140SymboleSize { get; }

        /// <summary>Represents whether the symbol is part of a structured append.</summary>
        bool StructureAppend { get; }

        /// <summary>Represents the position of the symbol in a structured append.</summary>
        int StructureNumber { get; }

        /// <summary>Represents the file identifier of a structured append.</summary>
        int FileIdentifier { get; }
    }

    /// <summary>
    /// Interface representing the EAN-13 barcode object.
    /// </summary>
    public interface IEAN13 : IBarcode
    {
        /// <summary>Represents the add-on code.</summary>
        string AddOn { get; }

        /// <summary>Represents where the add-on's label stands.</summary>
        string AddOnLabelPosition { get; }
    }

    /// <summary>
    /// Interface representing the PDF417 barcode object.
    /// </summary>
    public interface IPDF417 : IBarcode
    {
        /// <summary>Represents the error correction level.</summary>
        int ErrorCorrectionLevel { get; }

        /// <summary>Represents the number of rows.</summary>
        int Rows { get; }

        /// <summary>Represents the number of columns.</summary>
        int Columns { get; }

        /// <summary>Represents whether the compact form is used.</summary>
        bool Compact { get; }
    }

    /// <summary>
    /// The auto merge setting of a range of a worksheet.
    /// </summary>
    public interface IAutoMergeRangeInfo
    {
        /// <summary>Gets or sets the range that is auto merged.</summary>
        IRange Range { get; set; }

        /// <summary>Gets or sets the direction of the merge.</summary>
        AutoMergeDirection Direction { get; set; }

        /// <summary>Gets or sets the merge mode.</summary>
        AutoMergeMode Mode { get; set; }

        /// <summary>Gets or sets what a selection in a merged area selects.</summary>
        AutoMergeSelectionMode SelectionMode { get; set; }
    }
}
