/*
 * Parses the shared string part into three stores keyed by each si entry's position. stringTable
 * gets plain text through h, richTexts gets run lists and phonetics gets phonetic data.
 * stringTable.a is called before anything is read and stringTable.m at the end, also when neither
 * xl/sharedStrings.xml nor xl/sharedstrings.xml exists. The public helpers each read the element
 * the reader is on and return with the reader on that element or its end tag, so the caller's loop
 * carries on from there. They share a positioned flag because ReadElementContentAsString has
 * already advanced to the next node.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Excel
{
    static class SharedStringsReader
    {
        internal static void LoadSharedStrings(OutputPackage package, qk stringTable, CacheTable richTexts, bxs phonetics)
        {
            stringTable.a();
            // index counts every si, whether empty, plain or rich, so it stays equal to the
            // entry's position in the part, which is the key used in all three stores.
            int index = 0;
            PackagePart part;
            // The lowercase name is tried only when the usual name yields no part.
            if ((part = package.f("xl/sharedStrings.xml")) == null)
            {
                part = package.f("xl/sharedstrings.xml");
            }
            if (part == null)
            {
                stringTable.m();
                return;
            }
            using (XmlReader reader = XmlReader.Create(part.b()))
            {
                while (reader.Read())
                {
                    // Taken at every node but used only for an si element, where it marks the
                    // depth at which that entry's inner loop stops.
                    int depth = reader.Depth;
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "si")
                    {
                        string text = string.Empty;
                        List<CommentItem> runs = new List<CommentItem>();
                        List<PhoneticRun> phoneticRuns = null;
                        PhoneticProperties phoneticProperties = null;
                        // An empty si skips the loop and is stored below as an empty plain string
                        // at its index.
                        if (!reader.IsEmptyElement)
                        {
                            bool positioned = false;
                            StringBuilder stringBuilder = new StringBuilder(text ?? string.Empty);
                            // positioned is set after ReadElementContentAsString, which has
                            // already moved to the node after t. Skipping Read once keeps that
                            // node from being missed.
                            while (positioned || reader.Read())
                            {
                                positioned = false;
                                if (reader.Depth <= depth)
                                {
                                    break;
                                }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "t":
                                            // Several t elements in one si are joined. For t a
                                            // followed by t b, the builder holds a, is replaced by
                                            // FormulaText.g of it, then gets b appended, and
                                            // FormulaText.g runs again on the whole.
                                            stringBuilder.Append(reader.ReadElementContentAsString());
                                            text = FormulaText.g(stringBuilder.ToString());
                                            stringBuilder.Clear();
                                            stringBuilder.Append(text);
                                            positioned = true;
                                            continue;
                                        case "r":
                                            {
                                                // ReadTextRun returns on the run's end tag, and the
                                                // continue then reads past it. Each run's text goes
                                                // through FormulaText.g, but the runs are not joined
                                                // into text.
                                                CommentItem run = SharedStringsReader.ReadTextRun(reader);
                                                run.noh = FormulaText.g(run.noh);
                                                runs.Add(run);
                                                continue;
                                            }
                                        case "rPh":
                                            if (phoneticRuns == null)
                                            {
                                                phoneticRuns = new List<PhoneticRun>();
                                            }
                                            phoneticRuns.Add(SharedStringsReader.ReadPhoneticRun(reader));
                                            continue;
                                        case "phoneticPr":
                                            phoneticProperties = SharedStringsReader.ReadPhoneticProperties(reader);
                                            continue;
                                    }
                                }
                            }
                        }
                        // An entry with runs or phonetic data never reaches stringTable. Runs go
                        // to richTexts; phonetic data goes to phonetics together with text; an
                        // entry with both goes to both stores.
                        if (runs.Count > 0 || phoneticRuns != null || phoneticProperties != null)
                        {
                            if (runs.Count > 0)
                            {
                                richTexts.Add(index, runs);
                            }
                            if (phoneticRuns != null || phoneticProperties != null)
                            {
                                phonetics.Add(index, new StringItem
                                {
                                    a = text,
                                    b = phoneticRuns,
                                    c = phoneticProperties
                                });
                            }
                        }
                        else
                        {
                            // Only entries with neither runs nor phonetic data are stored here.
                            stringTable.h(index, text);
                        }
                        index++;
                    }
                }
            }
            stringTable.m();
        }

        /// <summary>
        /// Reads one run. rPr goes to noj through ReadRunProperties, and t's text goes to naq with
        /// every literal _x000D_ removed. An empty run element returns a run with nothing set and
        /// the reader unmoved.
        /// </summary>
        public static RichTextRun ReadRichRunText(XmlReader reader)
        {
            RichTextRun run = new RichTextRun();
            if (reader.IsEmptyElement)
            {
                return run;
            }
            int depth = reader.Depth;
            bool positioned = false;
            while (positioned || reader.Read())
            {
                positioned = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string localName = reader.LocalName;
                    if (!(localName == "rPr"))
                    {
                        if (localName == "t")
                        {
                            run.naq = reader.ReadElementContentAsString();
                            run.naq = run.naq.Replace("_x000D_", string.Empty);
                            positioned = true;
                        }
                    }
                    else
                    {
                        run.noj = SharedStringsReader.ReadRunProperties(reader);
                    }
                }
                // Checked again because ReadElementContentAsString may have landed on the run's
                // end tag; breaking here leaves the reader on it for the caller.
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            // MoveToElement moves the reader only if it sits on an attribute; otherwise the
            // position is unchanged.
            reader.MoveToElement();
            return run;
        }

        /// <summary>
        /// Same walk as ReadRichRunText, filling noi and noh of a CommentItem, but the text is kept
        /// exactly as read. LoadSharedStrings applies FormulaText.g to it afterwards.
        /// </summary>
        public static CommentItem ReadTextRun(XmlReader reader)
        {
            CommentItem run = new CommentItem();
            if (reader.IsEmptyElement)
            {
                return run;
            }
            int depth = reader.Depth;
            bool positioned = false;
            while (positioned || reader.Read())
            {
                positioned = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "rPr":
                            run.noi = SharedStringsReader.ReadRunProperties(reader);
                            break;
                        case "t":
                            run.noh = reader.ReadElementContentAsString();
                            positioned = true;
                            break;
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return run;
        }

        public static FontFormat ReadRunProperties(XmlReader reader)
        {
            return DocumentPropsWriter.n(reader);
        }

        /// <summary>
        /// Reads only attributes: fontId into a as a uint, and type into b and alignment into c
        /// through Enum.Parse. Other attributes and any child nodes are ignored. It returns with
        /// the reader moved from the attributes back onto the element.
        /// </summary>
        public static PhoneticProperties ReadPhoneticProperties(XmlReader reader)
        {
            PhoneticProperties properties = new PhoneticProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return properties;
            }
            while (reader.MoveToNextAttribute())
            {
                string localName = reader.LocalName;
                if (localName != null)
                {
                    if (!(localName == "fontId"))
                    {
                        if (!(localName == "type"))
                        {
                            if (localName == "alignment")
                            {
                                // The alignment text must match a TextJustification member name
                                // exactly.
                                properties.c = (TextJustification)Enum.Parse(typeof(TextJustification), reader.ReadContentAsString());
                            }
                        }
                        else
                        {
                            // The type value must name a KanaConversion member with matching case.
                            // Otherwise Enum.Parse throws and the exception leaves
                            // LoadSharedStrings.
                            properties.b = (KanaConversion)Enum.Parse(typeof(KanaConversion), reader.ReadContentAsString());
                        }
                    }
                    else
                    {
                        // uint.Parse throws for a negative or non-numeric fontId.
                        properties.a = uint.Parse(reader.ReadContentAsString());
                    }
                }
            }
            reader.MoveToElement();
            return properties;
        }

        /// <summary>
        /// Reads sb into b and eb into c as uints, then the text of a t child into a. An element
        /// with no attributes and no content returns the run untouched.
        /// </summary>
        public static PhoneticRun ReadPhoneticRun(XmlReader reader)
        {
            PhoneticRun run = new PhoneticRun();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return run;
            }
            while (reader.MoveToNextAttribute())
            {
                string localName = reader.LocalName;
                if (localName != null)
                {
                    if (!(localName == "sb"))
                    {
                        if (localName == "eb")
                        {
                            run.c = uint.Parse(reader.ReadContentAsString());
                        }
                    }
                    else
                    {
                        run.b = uint.Parse(reader.ReadContentAsString());
                    }
                }
            }
            // The reader must be back on the element before IsEmptyElement and Depth are read. On
            // an attribute, IsEmptyElement is false and Depth is one level deeper.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return run;
            }
            int depth = reader.Depth;
            bool positioned = false;
            while (positioned || reader.Read())
            {
                positioned = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                // If there are several t children, the text of the last one is kept.
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "t")
                {
                    run.a = reader.ReadElementContentAsString();
                    positioned = true;
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return run;
        }
    }
}
