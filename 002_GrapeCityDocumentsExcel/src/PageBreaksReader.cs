using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads either rowBreaks or colBreaks, chosen by isRowBreaks, which sets both the element name
    /// and the target.
    /// </summary>
    internal class PageBreaksReader : SheetPartBase
    {
        private readonly Worksheet worksheet;

        private readonly bool isRowBreaks;

        /// <summary>
        /// The list is created once per reader and never cleared, and Apply hands over this same
        /// instance.
        /// </summary>
        private System.Collections.Generic.List<ObjectSettings> breaks = new System.Collections.Generic.List<ObjectSettings>();

        public PageBreaksReader(Worksheet worksheet, bool isRowBreaks)
            : base()
        {
            this.isRowBreaks = isRowBreaks;
            this.worksheet = worksheet;
            if (this.isRowBreaks)
            {
                base.b = "rowBreaks";
            }
            else
            {
                base.b = "colBreaks";
            }
            c = 2;
        }

        public override void ReadArray(JsonReader reader)
        {
            int num = reader.aah();
            while (reader.aai())
            {
                bool mIsTheme = reader.aaq() == JsonTokenType.EndArray && num == reader.aah();
                if (mIsTheme)
                {
                    break;
                }
                bool mIsTheme1 = reader.aaq() == JsonTokenType.StartObject;
                if (mIsTheme1)
                {
                    // One entry per object. Fields that are absent keep their ObjectSettings
                    // defaults.
                    ObjectSettings _entry = new ObjectSettings();
                    while (reader.aai())
                    {
                        bool mIsTheme2 = reader.aaq() == JsonTokenType.EndObject && reader.aah() == num + 1;
                        if (mIsTheme2)
                        {
                            break;
                        }
                        bool mIsTheme3 = reader.aaq() == JsonTokenType.PropertyName;
                        if (mIsTheme3)
                        {
                            string mIsTheme4 = reader.aao() as string;
                            string str = mIsTheme4;
                            if (str == "id")
                            {
                                _entry.obs = reader.aak();
                            }
                            else
                            {
                                if (str == "min")
                                {
                                    _entry.b = reader.aak();
                                }
                                else
                                {
                                    if (str == "max")
                                    {
                                        _entry.c = reader.aak();
                                    }
                                    else
                                    {
                                        if (str == "man")
                                        {
                                            _entry.d = reader.aaj();
                                        }
                                        else
                                        {
                                            if (str == "pt")
                                            {
                                                _entry.e = reader.aaj();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every object adds an entry, even an empty one.
                    this.breaks.Add(_entry);
                }
            }
        }

        public override void Apply()
        {
            // Row breaks go to zt and column breaks to zu.
            if (this.isRowBreaks)
            {
                this.worksheet.CellStoreAccess.zt = this.breaks;
            }
            else
            {
                this.worksheet.CellStoreAccess.zu = this.breaks;
            }
        }
    }
}
