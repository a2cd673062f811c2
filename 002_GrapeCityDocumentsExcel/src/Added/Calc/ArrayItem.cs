namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A value of a rich data structure's property-bag array (a v element): its type code (a, the t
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
