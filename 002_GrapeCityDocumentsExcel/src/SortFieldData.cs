namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One sort condition of a sort state (a &lt;sortCondition&gt;): the cells it sorts by (ex),
    /// what it sorts on (c: values, cell colour, font colour, icon), whether descending (b), a
    /// custom list (d), the differential format of the colour (f, -1 none), the icon set and icon
    /// (g, h), and its priority among the conditions (j, from 0). The readable names are the same
    /// fields.
    /// </summary>
    internal class SortFieldData
    {
        public bool b;

        public SortOnType c;

        public string[] d;

        public CellRange5 ex;

        public int f = -1;

        public IconSetType2 g;

        public int h;

        public int j;

        public bool IsDescending { get => b; set => b = value; }

        public bool Descending { get => b; set => b = value; }

        public SortOnType Type { get => c; set => c = value; }

        public string[] CustomList { get => d; set => d = value; }

        public CellRange5 Range { get => ex; set => ex = value; }

        public CellRange5 RangeAddress { get => ex; set => ex = value; }

        public int DxfId { get => f; set => f = value; }

        public IconSetType2 IconSet { get => g; set => g = value; }

        public int IconId { get => h; set => h = value; }

        public SortFieldData Clone()
        {
            var copy = (SortFieldData)MemberwiseClone();
            copy.d = (string[])d?.Clone();
            return copy;
        }
    }
}
