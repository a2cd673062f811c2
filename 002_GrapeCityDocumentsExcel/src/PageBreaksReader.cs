/*
 * Reads the rowBreaks or colBreaks array, chosen by isRowBreaks in the constructor, into a list of
 * Annotation entries, one per object, with its id, min, max, man and pt values. Apply stores that
 * same list on worksheet.PrintSetup, as PrintTitleRows for row breaks or as PrintTitleColumns for
 * column breaks.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class PageBreaksReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;

        private readonly bool isRowBreaks;

        /// <summary>
        /// Created once with the reader and never cleared here, so entries from every ReadArray
        /// call accumulate. Apply stores this list object itself, not a copy.
        /// </summary>
        private System.Collections.Generic.List<Annotation> breaks = new System.Collections.Generic.List<Annotation>();

        public PageBreaksReader(Worksheet2 worksheet, bool isRowBreaks)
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
            // num is aah at the start of the array; an EndArray with that aah ends the array, and
            // an EndObject with aah num + 1 ends one entry.
            int num = reader.aah();
            while (reader.aai())
            {
                bool mIsTheme = reader.aaq() == JsonTokenType.EndArray && num == reader.aah();
                if (mIsTheme)
                {
                    break;
                }
                // Array items that are not objects add no entry.
                bool mIsTheme1 = reader.aaq() == JsonTokenType.StartObject;
                if (mIsTheme1)
                {
                    // One entry per object. Fields that are absent keep their Annotation
                    // defaults.
                    Annotation _entry = new Annotation();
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
                            // Unknown keys are ignored, and a key repeated within one object
                            // overwrites its earlier value.
                            if (str == "id")
                            {
                                _entry.nny = reader.aak();
                            }
                            else
                            {
                                if (str == "min")
                                {
                                    _entry.Min = reader.aak();
                                }
                                else
                                {
                                    if (str == "max")
                                    {
                                        _entry.Max = reader.aak();
                                    }
                                    else
                                    {
                                        if (str == "man")
                                        {
                                            _entry.IsManual = reader.aaj();
                                        }
                                        else
                                        {
                                            if (str == "pt")
                                            {
                                                _entry.SetByPivot = reader.aaj();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The entry is added once its object closes or the input runs out, even when
                    // none of its keys were present.
                    this.breaks.Add(_entry);
                }
            }
        }

        public override void Apply()
        {
            // isRowBreaks is fixed in the constructor, so a given reader always writes the same
            // PrintSetup property.
            if (this.isRowBreaks)
            {
                this.worksheet.PrintSetup.PrintTitleRows = this.breaks;
            }
            else
            {
                this.worksheet.PrintSetup.PrintTitleColumns = this.breaks;
            }
        }
    }
}
