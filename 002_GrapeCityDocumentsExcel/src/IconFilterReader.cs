/*
 * Reads an iconFilter into an IconFilter and hands it to the owning FilterColumnReader on Apply.
 */
namespace GrapeCity.Documents.Excel
{
    internal class IconFilterReader : SheetPartBase
    {
        private readonly FilterColumnReader owner;

        private IconFilter filter;

        public IconFilterReader(FilterColumnReader owner)
            : base()
        {
            base.b = "iconFilter";
            this.owner = owner;
            c = 6;
        }

        public override void Reset()
        {
            // Starts with no icons, an icon index of -1 and the Icon operator until attributes
            // override them.
            this.filter = new IconFilter(IconSetType2.IconNoIcons, -1, AutoFilterOperator.Icon);
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str == "iconId")
            {
                // iconId goes into IconIndex as read, with no shift; without it, the -1 set by
                // Reset stays.
                this.filter.IconIndex = reader.aak();
                return;
            }
            // The iconSet text is converted by IconSetCatalog.ParseIconSet; without it, IconSet
            // stays IconNoIcons.
            if (str == "iconSet")
            {
                // "3Arrows" names IconSetType2.Icon3Arrows.
                this.filter.IconSet = IconSetCatalog.ParseIconSet(reader.aam());
            }
        }

        public override void Apply()
        {
            // Apply hands the filter over even when neither attribute was read.
            this.owner.Filter = this.filter;
        }
    }
}
