namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.AutoIo.Styles;

    /// <summary>
    /// The copies a style converter (StyleConverter2) makes between its record tables and the style
    /// part's JSON model (AutoIo.Styles.StyleSheet): Instantiate* takes a model entry into a table,
    /// InstantiateD* gives a table entry to the model. Both sides hold the same record types, so
    /// each is a copy: a property bag record by its properties (CloneProperties), the parsed CSS
    /// font field by field; the model and the tables never share a record.
    /// </summary>
    internal static class StyleConverters
    {
        private static T Copy<T>(T item) where T : class
        {
            if (item == null)
            {
                return null;
            }
            PropertyBag bag = item as PropertyBag;
            if (bag != null)
            {
                return (T)bag.CloneProperties();
            }
            return item;
        }

        private static RuleEntry CopyFont(RuleEntry item)
        {
            if (item == null)
            {
                return null;
            }
            RuleEntry copy = new RuleEntry();
            if (item.IsSet(RuleEntry.o))
            {
                copy.a = item.a;
            }
            if (item.IsSet(RuleEntry.p))
            {
                copy.b = item.b;
            }
            if (item.IsSet(RuleEntry.l))
            {
                copy.c = item.c;
            }
            if (item.IsSet(RuleEntry.q))
            {
                copy.d = (string[])item.d?.Clone();
            }
            return copy;
        }

        public static object InstantiateNumberFormat(NumberFormatStyle item) => Copy(item);

        public static NumberFormatStyle InstantiateDNumberFormat(object item) => Copy(item as NumberFormatStyle);

        public static NumberFormat InstantiateBorder(NumberFormat item) => Copy(item);

        public static NumberFormat InstantiateDBorder(NumberFormat item) => Copy(item);

        public static RuleEntry InstantiateTheme(RuleEntry item) => CopyFont(item);

        public static RuleEntry InstantiateDTheme(RuleEntry item) => CopyFont(item);

        public static FontData InstantiateFont(FontData item) => Copy(item);

        public static FontData InstantiateDFont(FontData item) => Copy(item);

        public static StyleRecordBase InstantiateProtection(StyleRecordBase item) => Copy(item);

        public static StyleRecordBase InstantiateDProtection(StyleRecordBase item) => Copy(item);

        public static BorderStyle InstantiateIndices2(BorderStyle item) => Copy(item);

        public static BorderStyle InstantiateDIndices2(BorderStyle item) => Copy(item);

        public static BorderSet InstantiateIndices3(BorderSet item) => Copy(item);

        public static BorderSet InstantiateDIndices3(BorderSet item) => Copy(item);

        public static CellFormat2 InstantiateWorkbookRecords(CellFormat2 item) => Copy(item);

        public static CellFormat2 InstantiateDWorkbookRecords(CellFormat2 item) => Copy(item);
    }
}
