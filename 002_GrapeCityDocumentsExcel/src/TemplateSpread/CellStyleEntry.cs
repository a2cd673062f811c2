/*
 * Names one cell style. Properties holds the name under NameKey, HasProperties holds the XfIdKey
 * value and ReplaceOnMerge holds the BuiltinIdKey value, and both ids are defined with -1.
 * StyleSheet's constructor adds one entry named Normal with both ids set to 0 to its cellStyles
 * collection, where GetOrAdd finds duplicates by equality.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class CellStyleEntry : PropertyBag
    {
        public static readonly PropertyKey NameKey = PropertyKey.Define("Name", null, typeof(string), typeof(CellStyleEntry));

        public static readonly PropertyKey XfIdKey = PropertyKey.Define("XfId", -1, typeof(int), typeof(CellStyleEntry));

        public static readonly PropertyKey BuiltinIdKey = PropertyKey.Define("BuiltinId", -1, typeof(int), typeof(CellStyleEntry));

        public string Properties
        {
            get
            {
                return this.GetValue<string>(NameKey);
            }
            set
            {
                this.SetValue(NameKey, value);
            }
        }

        public int HasProperties
        {
            get
            {
                return this.GetValue<int>(XfIdKey);
            }
            set
            {
                this.SetValue(XfIdKey, value);
            }
        }

        public int ReplaceOnMerge
        {
            get
            {
                return this.GetValue<int>(BuiltinIdKey);
            }
            set
            {
                this.SetValue(BuiltinIdKey, value);
            }
        }
    }
}
