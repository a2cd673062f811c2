namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The kind of file a document is saved as.
    /// </summary>
    public enum DocumentType
    {
        /// <summary>A document (.docx).</summary>
        Document = 0,
        /// <summary>A template (.dotx).</summary>
        Template = 1,
        /// <summary>A document with macros (.docm).</summary>
        MacroEnabledDocument = 2,
        /// <summary>A template with macros (.dotm).</summary>
        MacroEnabledTemplate = 3,
    }

    /// <summary>
    /// Where new content goes, relative to a range or an object.
    /// </summary>
    public enum InsertLocation
    {
        /// <summary>Before the first item inside.</summary>
        Start = 0,
        /// <summary>After the last item inside.</summary>
        End = 1,
        /// <summary>Just before the object, outside it.</summary>
        Before = 2,
        /// <summary>Just after the object, outside it.</summary>
        After = 3,
    }

    /// <summary>
    /// The kind of a content object.
    /// </summary>
    public enum ContentKind
    {
        Other = 0,
        Body,
        Section,
        Paragraph,
        Run,
        Text,
        Table,
        TableRow,
        Cell,
        Hyperlink,
        Shape,
        Picture,
        GroupShape,
        Break,
        Tab,
        Blank,
        ContentControl,
        SimpleField,
        UnknownContent,
    }

    /// <summary>
    /// How formatting of the source goes with content that is copied or moved.
    /// </summary>
    public enum FormattingCopyStrategy
    {
        /// <summary>Copy the formatting with the content.</summary>
        Copy = 0,
        /// <summary>Leave the formatting behind.</summary>
        NoCopy = 1,
        /// <summary>Recreate styles in the target, updating later where they are missing.</summary>
        RecreateOrDeferUpdate = 2,
    }

    /// <summary>
    /// The fill of a shape.
    /// </summary>
    public enum FillType
    {
        /// <summary>No fill element: the shape takes the fill its style gives.</summary>
        Inherit = 0,
        /// <summary>No fill.</summary>
        NoFill = 1,
        /// <summary>One color.</summary>
        Solid = 2,
        /// <summary>A gradient.</summary>
        Gradient = 3,
        /// <summary>A pattern.</summary>
        Pattern = 4,
        /// <summary>An image.</summary>
        Image = 5,
        /// <summary>The fill of the group that holds the shape.</summary>
        Group = 6,
    }
}

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// How a date content control stores its date in the XML it is bound to (w:storeMappedDataAs).
    /// </summary>
    public enum DateStorageFormat
    {
        /// <summary>As the text the control shows.</summary>
        Text = 0,
        /// <summary>As an XML date.</summary>
        Date = 1,
        /// <summary>As an XML date and time.</summary>
        DateTime = 2,
    }
}
