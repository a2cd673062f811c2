/*
 * Reads the hyperlinks array. Each object in it becomes a Hyperlink2 with its range, target,
 * tooltip and display texts, plus the extra values inside its lossless object. When the object
 * closes, a font style is built from any link color and underline found. The link is then stored
 * either in the caller's links dictionary, keyed by its r:id when the object had one, or in
 * worksheet.Names otherwise. Nothing carries over between array entries, and a link whose object
 * never closes is not stored.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class HyperlinksReader : SheetPartBase
    {
        /// <summary>
        /// Owned by the caller, so links added here stay visible to it after reading.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Hyperlink2> links;

        private Worksheet2 worksheet;

        public HyperlinksReader(Worksheet2 worksheet, System.Collections.Generic.Dictionary<string, Hyperlink2> links)
            : base()
        {
            this.worksheet = worksheet;
            this.links = links;
            base.b = "hyperlinks";
            c = 2;
        }

        public override void ReadArray(JsonReader reader)
        {
            // num is aah at the start of the array. An EndArray with the same aah ends the array,
            // and an EndObject with aah num + 1 closes one link object.
            int num = reader.aah();
            while (reader.aai())
            {
                bool mIsTheme = reader.aaq() == JsonTokenType.EndArray && num == reader.aah();
                if (mIsTheme)
                {
                    break;
                }
                // Tokens at this level that are not StartObject are passed over.
                bool mIsTheme1 = reader.aaq() == JsonTokenType.StartObject;
                if (mIsTheme1)
                {
                    Hyperlink2 _link = new Hyperlink2();
                    // Values gathered for each link while reading and used only when its object
                    // closes: the link color, the underline, and the r:id with its presence flag.
                    ThemeColor2? nullable = null;
                    UnderlineType underlineType = UnderlineType.None;
                    bool flag = false;
                    // str stays empty unless r:id is read, and it is used as a key only when flag
                    // is true.
                    string str = "";
                    while (reader.aai())
                    {
                        bool mIsTheme2 = reader.aaq() == JsonTokenType.EndObject && reader.aah() == num + 1;
                        if (mIsTheme2)
                        {
                            // The font format starts empty. Only values found in lossless are
                            // written into it, each one adding its StyleFlags bit to nqj.
                            CellFormat4 _style = new CellFormat4();
                            _style.nqu = new FontFormat();
                            bool flag1 = false;
                            bool mIsTheme3 = nullable.HasValue;
                            if (mIsTheme3)
                            {
                                _style.nqu.nqk = nullable.Value;
                                _style.nqu.nqj = _style.nqu.nqj | StyleFlags.Color;
                                flag1 = true;
                            }
                            // Only a single underline is carried over; drawUnderline false leaves
                            // None, which adds nothing.
                            bool mIsTheme4 = underlineType == UnderlineType.Single;
                            if (mIsTheme4)
                            {
                                _style.nqu.j = underlineType;
                                _style.nqu.nqj = _style.nqu.nqj | StyleFlags.Underline;
                                flag1 = true;
                            }
                            // The applied parts are set even when the style is discarded below.
                            _style.ndb = StyleParts.Font;
                            // The style is attached only when a color or underline was set;
                            // otherwise the link's Style is not assigned.
                            bool mIsTheme5 = flag1;
                            if (mIsTheme5)
                            {
                                _link.Style = _style;
                            }
                            bool mIsTheme6 = !flag;
                            if (!mIsTheme6)
                            {
                                // The first link with a given r:id is kept, and a later link with
                                // the same id is dropped.
                                bool mIsTheme8 = this.links.ContainsKey(str);
                                if (!mIsTheme8)
                                {
                                    this.links.Add(str, _link);
                                }
                            }
                            else
                            {
                                // Links without r:id, including those that only have a location,
                                // go to worksheet.Names.
                                this.worksheet.Names.Add(_link);
                            }
                            break;
                        }
                        else
                        {
                            bool mIsTheme3 = reader.aaq() == JsonTokenType.PropertyName;
                            if (mIsTheme3)
                            {
                                string str1 = reader.aao() as string;
                                string str2 = str1;
                                switch (str2)
                                {
                                    case "ref":
                                        {
                                            // The ref text is parsed with CellRange5.Parse as it
                                            // stands, without the row shift used for filter
                                            // ranges.
                                            _link.Range = CellRange5.Parse(reader.aam());
                                            break;
                                        }
                                    case "r:id":
                                        {
                                            // An r:id counts even when its value is empty, in
                                            // which case the empty string becomes the dictionary
                                            // key.
                                            str = reader.aam();
                                            flag = true;
                                            break;
                                        }
                                    case "location":
                                        {
                                            // location, tooltip and display are ST_Xstring texts: their
                                            // _xHHHH_ escapes are decoded.
                                            _link.Target = TextDecoder.Decode(reader.aam());
                                            break;
                                        }
                                    case "tooltip":
                                        {
                                            _link.TextToDisplay = TextDecoder.Decode(reader.aam());
                                            break;
                                        }
                                    case "display":
                                        {
                                            _link.Description = TextDecoder.Decode(reader.aam());
                                            break;
                                        }
                                    case "lossless":
                                        {
                                            // num1 is aah at this property, and the lossless
                                            // object ends at the EndObject with that same aah.
                                            int num1 = reader.aah();
                                            while (reader.aai())
                                            {
                                                bool mIsTheme4 = reader.aaq() == JsonTokenType.EndObject && reader.aah() == num1;
                                                if (mIsTheme4)
                                                {
                                                    break;
                                                }
                                                bool mIsTheme5 = reader.aaq() == JsonTokenType.PropertyName;
                                                if (mIsTheme5)
                                                {
                                                    string mIsTheme6 = reader.aao() as string;
                                                    string str3 = mIsTheme6;
                                                    switch (str3)
                                                    {
                                                        case "linkColor":
                                                            {
                                                                // The color text is converted by ThemeColor2.h and
                                                                // becomes the font color when the link object
                                                                // closes.
                                                                nullable = new ThemeColor2?(ThemeColor2.h(reader.aam()));
                                                                continue;
                                                            }
                                                        case "visitedLinkColor":
                                                            {
                                                                // visitedLinkColor is kept as text in Moniker and is
                                                                // not converted the way linkColor is.
                                                                _link.Moniker = reader.aam();
                                                                continue;
                                                            }
                                                        case "drawUnderline":
                                                            {
                                                                // Only a true value sets Single; a false one leaves
                                                                // underlineType as it was.
                                                                bool mIsTheme7 = !reader.aaj();
                                                                if (mIsTheme7)
                                                                {
                                                                    continue;
                                                                }
                                                                underlineType = UnderlineType.Single;
                                                                continue;
                                                            }
                                                        case "command":
                                                            {
                                                                _link.Id = reader.aam();
                                                                continue;
                                                            }
                                                        case "target":
                                                            {
                                                                // target is read through aak into Position, while
                                                                // command is kept as text in Id.
                                                                _link.Position = reader.aak();
                                                                continue;
                                                            }
                                                        default:
                                                            {
                                                                continue;
                                                            }
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
