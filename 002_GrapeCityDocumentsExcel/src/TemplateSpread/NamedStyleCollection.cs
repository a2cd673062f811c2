/*
 * A StyleCollection that also carries an item name next to the collection name, such as "font"
 * alongside "fonts" in StyleSheet. T must have a public parameterless constructor. ItemName is set
 * once by the constructor.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class NamedStyleCollection<T> : StyleCollection<T> where T : PropertyBag, new()
    {
        private string itemName;

        public string ItemName
        {
            get
            {
                return this.itemName;
            }
            private set
            {
                this.itemName = value;
            }
        }

        public NamedStyleCollection(string name, string itemName)
            : base(name)
        {
            this.ItemName = itemName;
        }
    }
}
