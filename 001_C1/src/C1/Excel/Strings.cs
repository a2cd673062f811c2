/*
 * Exposes the library's user-facing error texts as static read-only properties. Each property
 * passes its own getter method and a default English text to ResourceLookup.NextResource, and
 * returns whatever that call yields. Nothing is cached here, so every read repeats the lookup. The
 * ResourceManager slot and UICulture stand apart: none of the string getters reads resourceMan or
 * UICulture directly. Texts whose names end in Fmt are composite format patterns and must go
 * through string.Format with one argument before display.
 */
namespace C1.Excel {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Provides the localized strings used by the library.
    /// </summary>
    public static class Strings {
        /// <summary>
        /// Starts out null and changes only through the ResourceManager setter; nothing else in
        /// this class reads it.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Gets or sets the ResourceManager instance used by this class.
        /// </summary>
        public static System.Resources.ResourceManager ResourceManager {
            // Returns the stored instance as it is, which is null until something assigns a
            // manager.
            get {
                return resourceMan;
            }
            set {
                // Accepts any value, null included, with no validation; a later assignment simply
                // replaces the earlier one.
                resourceMan = value;
            }
        }

        /// <summary>
        /// Gets the UI Culture.
        /// </summary>
        public static System.Globalization.CultureInfo UICulture {
            get {
                // Read afresh on every access, so it follows the calling thread's current UI
                // culture at that moment rather than a value captured earlier.
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot save book without any visible sheets.
        /// </summary>
        public static string CannotSaveWithoutSheets {
            get {
                // Inside a property getter, GetCurrentMethod yields the accessor method itself
                // (here get_CannotSaveWithoutSheets), so each property hands the lookup a distinct
                // member together with its English text.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Cannot save book without any visible sheets.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot save empty book (need at least one sheet).
        /// </summary>
        public static string CannotSaveEmptyBook {
            get {
                // This text covers a book with no sheets at all, while the previous one covers a
                // book whose sheets exist but none is visible.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Cannot save empty book (need at least one sheet).");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot seek to end of stream.
        /// </summary>
        public static string CannotSeekToEndOfStream {
            get {
                // Like every getter in this class, it repeats the lookup on each read, so code
                // that fetches the text in a loop pays that cost every time.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Cannot seek to end of stream.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot set stream length.
        /// </summary>
        public static string CannotSetStreamLength {
            get {
                // The text is a plain sentence with no placeholders, so it can be used directly as
                // an exception message.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Cannot set stream length.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Column belongs to another sheet.
        /// </summary>
        public static string ColumnFromOtherSheet {
            get {
                // Column texts come in a pair: one for a column owned by a different sheet, one
                // for a column added twice to the same sheet. The row and sheet texts below follow
                // the same pattern.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Column belongs to another sheet.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Column is already a member of this sheet.
        /// </summary>
        public static string ColumnAlreadyInSheet {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Column is already a member of this sheet.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Row belongs to another sheet.
        /// </summary>
        public static string RowFromOtherSheet {
            get {
                // This is the row counterpart of ColumnFromOtherSheet, with its own accessor
                // passed to the lookup.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Row belongs to another sheet.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Row is already a member of this sheet.
        /// </summary>
        public static string RowAlreadyInSheet {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Row is already a member of this sheet.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sheet belongs to another book.
        /// </summary>
        public static string SheetFromOtherBook {
            get {
                // This is the sheet-to-book counterpart of the column and row ownership texts
                // above.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Sheet belongs to another book.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sheet is already a member of this book.
        /// </summary>
        public static string SheetAlreadyInBook {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Sheet is already a member of this book.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sheet names must be unique.
        /// </summary>
        public static string DuplicateSheetName {
            get {
                // DuplicateSheetName and SheetNameInUse carry close meanings but are separate
                // properties, so each reaches the lookup with its own getter.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Sheet names must be unique.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to This sheet name is already in use.
        /// </summary>
        public static string SheetNameInUse {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "This sheet name is already in use.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed to create storage file.
        /// </summary>
        public static string CannotCreateStorageFile {
            get {
                // The storage and stream failure texts that follow are all fixed sentences with no
                // format placeholders.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Failed to create storage file.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed to create stream.
        /// </summary>
        public static string CannotCreateStream {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Failed to create stream.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed to open storage file.
        /// </summary>
        public static string CannotOpenStorageFile {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Failed to open storage file.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed to create storage stream.
        /// </summary>
        public static string CannotCreateStorageStream {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Failed to create storage stream.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Failed to open stream.
        /// </summary>
        public static string CannotOpenStream {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Failed to open stream.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Invalid file format.
        /// </summary>
        public static string InvalidFileFormat {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Invalid file format.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Invalid parameter in XLSheet ctor ('book' must be non-null).
        /// </summary>
        public static string BadParamInSheetCtor {
            get {
                // The escaped quotes are ordinary apostrophes in a C# literal, so the text shows
                // the word book between single quotes.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Invalid parameter in XLSheet ctor (\'book\' must be non-null).");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Invalid parameter in XLStyle ctor ('book' must be non-null).
        /// </summary>
        public static string BadParamInStyleCtor {
            get {
                // This text follows the same wording pattern as BadParamInSheetCtor, naming
                // XLStyle instead of XLSheet.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Invalid parameter in XLStyle ctor (\'book\' must be non-null).");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to This sheet name is invalid (must be between 1 and 31 characters and not contain any of the following characters: : * [ ] / \ or ?.
        /// </summary>
        public static string InvalidSheetName {
            get {
                // The two literals are joined at compile time into one constant, and the doubled
                // backslash yields a single backslash in the listed forbidden characters.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "This sheet name is invalid (must be between 1 and 31 characters and not contain any of" +
                        " the following characters: : * [ ] / \\ or ?.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Maximum number of columns exceeded ({0:N0}).
        /// </summary>
        public static string TooManyColsFmt {
            get {
                // Composite format whose single argument uses N0: no decimals and culture-specific
                // group separators. For example, 1000 formats as 1,000 under en-US.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Maximum number of columns exceeded ({0:N0}).");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Maximum number of rows exceeded ({0:N0}).
        /// </summary>
        public static string TooManyRowsFmt {
            get {
                // Same {0:N0} pattern as TooManyColsFmt, so callers must supply the row limit
                // through string.Format before showing the text.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Maximum number of rows exceeded ({0:N0}).");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to This file cannot be read because it is password-protected.
        /// </summary>
        public static string FilePasswordProtected {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "This file cannot be read because it is password-protected.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sheet '{0}' not found.
        /// </summary>
        public static string SheetNotFoundFmt {
            get {
                // The {0} placeholder takes the sheet name; because the escaped quotes are plain
                // apostrophes, the name appears in single quotes.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Sheet \'{0}\' not found.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Graphic canvas shape is already a member of this sheet.
        /// </summary>
        public static string ShapeAlreadyInSheet {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Graphic canvas shape is already a member of this sheet.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Invalid Excel OpenXml file (*.xlsx).
        /// </summary>
        public static string BadOpenXmlFile {
            get {
                // The asterisk belongs to the literal *.xlsx wording; this text has no format
                // placeholder.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Invalid Excel OpenXml file (*.xlsx).");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot save this book using this format, it has too many styles.
        /// </summary>
        public static string CannotSaveBookTooManyStyles {
            get {
                // The three CannotSaveBookTooMany texts share one prefix and differ only in what
                // exceeds the target format: styles, rows or columns.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Cannot save this book using this format, it has too many styles.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot save this book using this format, at least one sheet has too many rows.
        /// </summary>
        public static string CannotSaveBookTooManyRows {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Cannot save this book using this format, at least one sheet has too many rows.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cannot save this book using this format, at least one sheet has too many columns.
        /// </summary>
        public static string CannotSaveBookTooManyCols {
            get {
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Cannot save this book using this format, at least one sheet has too many columns.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Negative starting index of cell range.
        /// </summary>
        public static string NegativeStartIndexOfCellRange {
            get {
                // The text names no index value, so it carries no placeholder to fill.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Negative starting index of cell range.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Maximum number of sheets exceeded (32767).
        /// </summary>
        public static string MaxNoOfSheetsExceeded {
            get {
                // The sheet limit is written into the sentence itself rather than passed as an
                // argument, so this text is not a format pattern.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Maximum number of sheets exceeded (32767).");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to This named range is already a member of this workbook.
        /// </summary>
        public static string NamedRangeAlreadyInBook {
            get {
                // XLNamedRangeCollection.Insert throws an ArgumentException carrying this text
                // when IsDuplicate reports a clash.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "This named range is already a member of this workbook.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The workbook must be loaded prior to loading the workseets using the C1XLBook.Load() method.
        /// </summary>
        public static string WorkbookMustBeLoaded {
            get {
                // The split literal concatenates at compile time into one sentence ending in
                // C1XLBook.Load() method.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "The workbook must be loaded prior to loading the workseets using the C1XLBook.Load(" +
                        ") method.");
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Bad format run data length ({0}).
        /// </summary>
        public static string BadFormatRunDataLenFmt {
            get {
                // {0} takes the offending length with no format specifier, so it prints with
                // default integer formatting.
                return ResourceLookup.NextResource(System.Reflection.MethodBase.GetCurrentMethod(), "Bad format run data length ({0}).");
            }
        }
    }
}
