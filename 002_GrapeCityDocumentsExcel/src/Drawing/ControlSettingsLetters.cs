namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A form control's properties (x14:controlPr) under the letters the control shape, the
    /// controls and their importer read them by, in the order the record keeps them: l StartIndex,
    /// m EndIndex, n RowSpan, o ColumnSpan, p Offset, q Length (the control is disabled when it is
    /// not 0), r Depth, s Caption, t Tag, u Style (its anchor), v Data (its picture's bytes).
    /// </summary>
    internal partial class FormatOptions
    {
        public int? l { get => this.StartIndex; set => this.StartIndex = value; }

        public int? m { get => this.EndIndex; set => this.EndIndex = value; }

        public int? n { get => this.RowSpan; set => this.RowSpan = value; }

        public int? o { get => this.ColumnSpan; set => this.ColumnSpan = value; }

        public int? p { get => this.Offset; set => this.Offset = value; }

        public int? q { get => this.Length; set => this.Length = value; }

        public int? r { get => this.Depth; set => this.Depth = value; }

        public string s { get => this.Caption; set => this.Caption = value; }

        public string t { get => this.Tag; set => this.Tag = value; }

        public ControlAnchor u { get => this.Style; set => this.Style = value; }

        public byte[] v { get => this.Data; set => this.Data = value; }
    }

    /// <summary>
    /// A sheet's form control entry (x14:control) under the letters and names the controls and
    /// their importer read it by: f and ShapeId the id of its shape (Id), g the relationship id of
    /// its properties part (Text), h its name (Name), i its properties (Format), j whether its
    /// shape was found among the sheet's drawings (Visible).
    /// </summary>
    internal partial class ChartItem
    {
        public int f { get => this.Id; set => this.Id = value; }

        public int ShapeId { get => this.Id; set => this.Id = value; }

        public string g { get => this.Text; set => this.Text = value; }

        public string h { get => this.Name; set => this.Name = value; }

        public FormatOptions i { get => this.Format; set => this.Format = value; }

        public bool j { get => this.Visible; set => this.Visible = value; }
    }
}
