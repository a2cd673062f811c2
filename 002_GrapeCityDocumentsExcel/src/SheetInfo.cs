namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One sheet entry of a workbook part read from the JSON (SJS) form (WorkbookPartReader,
    /// SjsWorkbookWriter): a relationship id, name, sheet id, whether its tab is selected, the
    /// part it is in (resolved from the relationship) and its state ("hidden", "veryHidden", or
    /// null for visible). The sheet id is also the sheet's UsedRangeCount (the key the drawing
    /// contexts and the active sheet lookup use).
    /// </summary>
    internal sealed class SheetInfo
    {
        /// <summary>The relationship id ("r:id").</summary>
        public string a;

        /// <summary>The sheet name.</summary>
        public string b;

        /// <summary>The sheet id.</summary>
        public int c;

        /// <summary>Whether the sheet's tab is selected.</summary>
        public bool d;

        /// <summary>The path of the sheet's part.</summary>
        public string e;

        /// <summary>"hidden" or "veryHidden"; null when the sheet is visible.</summary>
        public string f;

        public string RelationshipId
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public string Name
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public int SheetId
        {
            get { return this.c; }
            set { this.c = value; }
        }

        public int UsedRangeCount
        {
            get { return this.c; }
            set { this.c = value; }
        }

        public bool IsSelected
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public string Target
        {
            get { return this.e; }
            set { this.e = value; }
        }

        public string State
        {
            get { return this.f; }
            set { this.f = value; }
        }
    }
}
