namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The place of one row or column in a range template cell type, as fractions of the
    /// template's total height or width: c (Start) where it begins, d (Size) how much it takes.
    /// </summary>
    internal class CellTypeSegment
    {
        public double? c;
        public double? d;

        public double? Start
        {
            get { return c; }
            set { c = value; }
        }

        public double? Size
        {
            get { return d; }
            set { d = value; }
        }
    }

    /// <summary>
    /// A column of a table sheet view as JSON writes it: Value = the value (the field it shows),
    /// Caption = its name (caption), Width = its width.
    /// </summary>
    internal class ColumnValue
    {
        public string Value;
        public string Caption;
        public double? Width;
    }

    /// <summary>
    /// A person of the persons part (threaded comment authors): DisplayName = display name, h = id (without
    /// its braces), UserId = user id, ProviderId = provider id.
    /// </summary>
    internal class Person
    {
        public string DisplayName;
        public string h;
        public string UserId;
        public string ProviderId;

        public Person()
        {
        }

        public Person(string displayName, string id)
        {
            DisplayName = displayName;
            h = id;
        }

        public string Id => h;

        public Person Clone()
        {
            return new Person { DisplayName = DisplayName, h = h, UserId = UserId, ProviderId = ProviderId };
        }
    }

    /// <summary>
    /// The persons of a workbook, in part order (Items).
    /// </summary>
    internal class PersonList
    {
        public System.Collections.Generic.List<Person> Items = new System.Collections.Generic.List<Person>();

        /// <summary>
        /// The person of the given id, or null.
        /// </summary>
        public Person Find(string id)
        {
            foreach (Person person in Items)
            {
                if (string.Equals(person.h, id, System.StringComparison.OrdinalIgnoreCase))
                    return person;
            }
            return null;
        }
    }

    /// <summary>
    /// How much a data import wrote: the rows and columns it filled. Empty when nothing was
    /// imported.
    /// </summary>
    public sealed class DataImportResult
    {
        /// <summary>Nothing imported.</summary>
        public static readonly DataImportResult Empty = new DataImportResult(0, 0);

        internal DataImportResult(int rowsImported, int columnsImported)
        {
            RowsImported = rowsImported;
            ColumnsImported = columnsImported;
        }

        /// <summary>Gets the number of rows written.</summary>
        public int RowsImported { get; }

        /// <summary>Gets the number of columns written.</summary>
        public int ColumnsImported { get; }
    }
}
