/*
 * Holds one attribute dictionary, four lists of dictionaries and a ulong, each set only by the
 * constructor through private setters, plus a static set of font toggle keys. The caller's
 * dictionary and list instances are stored, not copied, so changes made through either reference
 * show in both.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class ParagraphStyleData
    {
        private ulong flags;

        private List<Dictionary<string, object>> blockItems, lineItems, inlineItems;

        private Dictionary<string, object> attributes;

        private List<Dictionary<string, object>> floatingItems;

        public ParagraphStyleData(Dictionary<string, object> cellsProp, List<Dictionary<string, object>> edgesXmlProp, List<Dictionary<string, object>> nodesXmlProp,
            List<Dictionary<string, object>> styleRefsProps,
            List<Dictionary<string, object>> edgeTxtBoxXmlProps,
            ulong groupedShapeNodeId)
        {
            // Parameter names do not match the properties they fill: cellsProp goes to Attributes,
            // nodesXmlProp to LineItems, styleRefsProps to BlockItems, edgesXmlProp to
            // InlineItems, edgeTxtBoxXmlProps to FloatingItems and groupedShapeNodeId to Flags.
            attributes = cellsProp;
            LineItems = nodesXmlProp;
            BlockItems = styleRefsProps;
            InlineItems = edgesXmlProp;
            FloatingItems = edgeTxtBoxXmlProps;
            Flags = groupedShapeNodeId;
        }

        public ulong Flags
        {
            get
            {
                return flags;
            }
            private set
            {
                flags = value;
            }
        }

        public List<Dictionary<string, object>> BlockItems
        {
            get
            {
                return blockItems;
            }
            private set
            {
                blockItems = value;
            }
        }

        public List<Dictionary<string, object>> LineItems
        {
            get
            {
                return lineItems;
            }
            private set
            {
                lineItems = value;
            }
        }

        public List<Dictionary<string, object>> InlineItems
        {
            get
            {
                return inlineItems;
            }
            private set
            {
                inlineItems = value;
            }
        }

        public Dictionary<string, object> Attributes
        {
            get
            {
                return attributes;
            }
            private set
            {
                attributes = value;
            }
        }

        public List<Dictionary<string, object>> FloatingItems
        {
            get
            {
                return floatingItems;
            }
            private set
            {
                floatingItems = value;
            }
        }


        /// <summary>
        /// Holds twelve keys, each FontBase.ev_ followed by '#' and a property name. The set uses
        /// ordinal, case-sensitive string comparison, so lookups must match this exact form and
        /// casing. Because it is static and mutable, every instance shares it.
        /// </summary>
        internal static HashSet<string> FontToggleKeys = new HashSet<string>
      {
        $"{FontBase.ev_}#{"AllCaps"}",
        $"{FontBase.ev_}#{"Bold"}",
        $"{FontBase.ev_}#{"BoldBi"}",
        $"{FontBase.ev_}#{"Emboss"}",
        $"{FontBase.ev_}#{"Engrave"}",
        $"{FontBase.ev_}#{"Hidden"}",
        $"{FontBase.ev_}#{"Italic"}",
        $"{FontBase.ev_}#{"ItalicBi"}",
        $"{FontBase.ev_}#{"Outline"}",
        $"{FontBase.ev_}#{"Shadow"}",
        $"{FontBase.ev_}#{"SmallCaps"}",
        $"{FontBase.ev_}#{"StrikeThrough"}"
      };
    }
}
