/*
 * Reads one theme font group from JSON into a FontSchemeFonts object and stores it on the theme
 * elements. Reset must run first to create the fonts holder. ReadArray then fills that holder from
 * an array of font objects. Apply last places it in the major or minor slot chosen by the
 * constructor.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A class which implements the JSON reader for load fonts.
    /// Like majorFont and minorFont.
    /// </summary>
    internal class ThemeFontReader : JsonConverterBase
    {
        readonly ThemeElements themeElements;
        /// <summary>
        /// Reset creates this and ReadArray fills it. It stays null until Reset runs, so ReadArray
        /// would fail on the first entry whose n_ matches a case.
        /// </summary>
        FontSchemeFonts fonts;
        readonly bool isMajor;
        #region ctor
        /// <summary>
        /// majorFlag picks the property name stored in b. Kept as isMajor, it also decides which
        /// themeElements field Apply writes.
        /// </summary>
        public ThemeFontReader(bool majorFlag, ThemeElements themePart, int level)
        {
            this.c = level + 2;

            if (majorFlag)
            {
                this.b = "majorFont";
            }
            else
            {
                this.b = "minorFont";
            }

            themeElements = themePart;
            isMajor = majorFlag;
        }
        #endregion

        public override void Reset()
        {
            fonts = new FontSchemeFonts();
        }

        public override void ReadArray(JsonReader2 reader)
        {
            // The loop ends only at an EndArray token met while reader.aaa() again equals this
            // captured value, so any other EndArray token is passed over.
            int i = reader.aaa();
            while (reader.aab())
            {
                if (reader.aaj() == JsonToken2.EndArray && i == reader.aaa())
                {
                    break;
                }

                if (reader.aaj() == JsonToken2.StartObject)
                {
                    // These are declared per object, so values from one font entry never carry
                    // over to the next.
                    string script = null;
                    string typeface = null;
                    string name = null;

                    while (reader.aab())
                    {
                        // An object ends only at an EndObject whose reader.aaa() value is i + 1.
                        // For example, with i = 3 only an EndObject at 4 stops this loop.
                        if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == i + 1)
                            break;

                        if (reader.aaj() == JsonToken2.PropertyName)
                        {
                            // Names other than typeface, n_ and script are skipped, and a repeated
                            // name keeps its last value.
                            if (reader.aah() is string s && s == "typeface")
                                typeface = reader.aaf();
                            else if (reader.aah() is string s1 && s1 == "n_")
                                name = reader.aaf();
                            else if (reader.aah() is string s2 && s2 == "script")
                                script = reader.aaf();
                        }
                    }

                    // An entry with a script becomes a ScriptFont holding script and typeface. One
                    // without becomes an EastAsianFont holding only the typeface, and the other
                    // variable stays null.
                    EastAsianFont font = null;
                    ScriptFont scriptFont = null;
                    if (script != null)
                    {
                        scriptFont = new ScriptFont { c = script, d = typeface, };
                    }
                    else
                    {
                        font = new EastAsianFont { c = typeface, };
                    }

                    // The slot depends only on n_: latin, ea and cs take font, and font takes
                    // scriptFont, whichever object was built. Any other or missing n_ discards the
                    // entry, and a repeated latin, ea or cs replaces the earlier one.
                    switch (name)
                    {
                        case "latin":
                            {
                                fonts.nim = font;
                                break;
                            }
                        case "ea":
                            {
                                fonts.nin = font;
                                break;
                            }
                        case "cs":
                            {
                                fonts.nio = font;
                                break;
                            }
                        case "font":
                            {
                                // The list is created on the first font entry, and each later one
                                // is appended in array order.
                                if (fonts.nip == null)
                                {
                                    fonts.nip = new List<ScriptFont>();
                                }

                                fonts.nip.Add(scriptFont);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Call this after ReadArray. It hands over the same fonts instance, so a later Reset
        /// starts a new holder without touching the stored one.
        /// </summary>
        public override void Apply()
        {
            if (isMajor)
            {
                themeElements.sn = fonts;
            }
            else
            {
                themeElements.so = fonts;
            }
        }
    }
}
