namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A value of a rich data structure's property-bag array or of a rich data array (a v element of
    /// rdsupportingpropertybag.xml or rdarray.xml, also named RichArrayItem): its type code (a, the t
    /// attribute) and its text (b).
    /// </summary>
    internal class ArrayItem
    {
        public string a;

        public string b;

        public ArrayItem()
        {
        }

        public ArrayItem(string type, string value)
        {
            this.a = type;
            this.b = value;
        }
    }
}
