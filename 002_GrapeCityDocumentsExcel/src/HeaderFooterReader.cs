/*
 * Reads header and footer settings into a HeaderFooterOptions. ReadAttribute takes four boolean
 * attributes, and ReadArray takes the six header and footer texts from an array of name and
 * content pairs. Apply stores the options object on worksheet.PrintSetup.Margins. Reset creates a
 * fresh HeaderFooterOptions, so values from an earlier read are not merged in.
 */
namespace GrapeCity.Documents.Excel
{
    internal class HeaderFooterReader : SheetPartBase
    {
        private readonly Worksheet2 worksheet;

        private HeaderFooterOptions headerFooter;

        public HeaderFooterReader(Worksheet2 worksheet)
            : base()
        {
            this.worksheet = worksheet;
            base.b = "headerFooter";
            c = 2;
        }

        public override void Reset()
        {
            this.headerFooter = new HeaderFooterOptions();
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            // Attribute names other than these four are ignored.
            if (str == "differentOddEven")
            {
                this.headerFooter.DifferentOddEven = reader.aaj();
            }
            else if (str == "differentFirst")
            {
                this.headerFooter.DifferentFirst = reader.aaj();
            }
            else if (str == "scaleWithDoc")
            {
                this.headerFooter.ScaleWithDoc = reader.aaj();
            }
            else if (str == "alignWithMargins")
            {
                this.headerFooter.AlignWithMargins = reader.aaj();
            }
        }

        public override void ReadArray(JsonReader reader)
        {
            // num is aah at the start of the array. An EndArray with the same aah ends the array,
            // and each entry object ends at an EndObject whose aah is num + 1, so only an
            // EndObject at that aah closes an entry.
            int num = reader.aah();
            while (reader.aai())
            {
                bool mIsTheme = reader.aaq() == JsonTokenType.EndArray && num == reader.aah();
                if (mIsTheme)
                {
                    break;
                }
                // Name and text are held until the entry closes, so n_ and c_ may come in either
                // order; both start as null for each entry.
                string str = null;
                string mIsTheme1 = null;
                bool mIsTheme2 = reader.aaq() == JsonTokenType.StartObject;
                if (mIsTheme2)
                {
                    while (reader.aai())
                    {
                        bool mIsTheme3 = reader.aaq() == JsonTokenType.EndObject && reader.aah() == num + 1;
                        if (mIsTheme3)
                        {
                            break;
                        }
                        bool mIsTheme4 = reader.aaq() == JsonTokenType.PropertyName;
                        if (mIsTheme4)
                        {
                            string mIsTheme5 = reader.aao() as string;
                            string str1 = mIsTheme5;
                            if (str1 == "n_")
                            {
                                str = reader.aam();
                            }
                            else
                            {
                                if (str1 != "c_")
                                {
                                    continue;
                                }
                                // The c_ value is read through ExtValueReader.ReadText rather than
                                // aam.
                                mIsTheme1 = ExtValueReader.ReadText(reader);
                            }
                        }
                    }
                }
                // The entry is dispatched on its n_ name after its object closes. An unknown or
                // missing name changes nothing, and a known name with no c_ sets that text to
                // null. If a name repeats in the array, the later entry wins.
                string mIsTheme6 = str;
                string str2 = mIsTheme6;
                if (str2 == "oddHeader")
                {
                    this.headerFooter.OddHeader = mIsTheme1;
                }
                else
                {
                    if (str2 == "oddFooter")
                    {
                        this.headerFooter.OddFooter = mIsTheme1;
                    }
                    else
                    {
                        if (str2 == "evenHeader")
                        {
                            this.headerFooter.EvenHeader = mIsTheme1;
                        }
                        else
                        {
                            if (str2 == "evenFooter")
                            {
                                this.headerFooter.EvenFooter = mIsTheme1;
                            }
                            else
                            {
                                if (str2 == "firstHeader")
                                {
                                    this.headerFooter.FirstHeader = mIsTheme1;
                                }
                                else
                                {
                                    if (str2 == "firstFooter")
                                    {
                                        this.headerFooter.FirstFooter = mIsTheme1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void Apply()
        {
            // Apply stores the options even when no attribute or array entry was read, replacing
            // any earlier Margins value.
            this.worksheet.PrintSetup.Margins = this.headerFooter;
        }
    }
}
