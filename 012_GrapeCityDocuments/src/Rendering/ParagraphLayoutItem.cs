/*
 * Paragraph layout item that holds a TextLayout together with the paragraph's format, border
 * metrics and shading. The three constructors take these from a ParagraphBox, copy them from an
 * existing item for a new TextLayout, or build the item from a bare format with default borders
 * and shading. When a paragraph is split, the follow-on TextLayouts are collected in order through
 * AddTextLayout. LinkTextLayouts then joins them back into the main layout and refreshes the
 * anchored-object list from it.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;

#pragma warning disable IDE1006
namespace GrapeCity.Documents.Rendering
{
    internal class ParagraphLayoutItem : LayoutItemBase
    {
        private readonly GrapeCity.Documents.Text.TextLayout textLayout;

        private readonly ParagraphBox paragraph;

        private readonly ParagraphFormat format;

        private readonly CellBorders metrics;

        private readonly Shading2 shading;

        private List<GrapeCity.Documents.Text.TextLayout> textLayouts;

        private List<AnchoredObject> anchoredObjects;

        private readonly bool isInTable;

        private bool isCollapsed;

        private bool hasBreakBefore;

        private bool isSpaced;

        private float lineHeight;

        private float leftOffset;

        private float topOffset;

        internal ParagraphLayoutItem(GrapeCity.Documents.Text.TextLayout textLayout, ParagraphBox paragraph, bool isPinned = false)
            : base(LayoutItemKind.Text2, paragraph.Format.KeepWithNext, isPinned)
        {
            this.textLayout = textLayout;
            this.paragraph = paragraph;
            format = paragraph.Format;
            metrics = paragraph.Borders;
            shading = paragraph.Shading;
            // The four flags are copied once from the ParagraphBox members shown; the setters
            // below change only this item, not the box.
            isInTable = paragraph.SuppressLineNumber;
            isCollapsed = paragraph.SameSection;
            hasBreakBefore = paragraph.SameShading;
            isSpaced = paragraph.SameBorders;
        }

        /// <summary>
        /// Offsets, line height and both lists are not copied from the source; they start at zero
        /// or null, and the copy is never pinned.
        /// </summary>
        internal ParagraphLayoutItem(GrapeCity.Documents.Text.TextLayout textLayout, ParagraphLayoutItem source)
            : base(LayoutItemKind.Text2, source.KeepWithNext, false)
        {
            this.textLayout = textLayout;
            paragraph = source.SourceParagraph;
            format = source.Formatting;
            metrics = source.Metrics;
            shading = source.TabLayout;
            isInTable = source.IsInTable;
            isCollapsed = source.IsCollapsed;
            hasBreakBefore = source.HasBreakBefore;
            isSpaced = source.IsSpaced;
        }

        /// <summary>
        /// No ParagraphBox is given here, so SourceParagraph is null and the collapsed,
        /// break-before and spaced flags start false.
        /// </summary>
        internal ParagraphLayoutItem(GrapeCity.Documents.Text.TextLayout textLayout, ParagraphFormat format, bool keepWithNext, bool isInTable)
            : base(LayoutItemKind.Text2, keepWithNext, false)
        {
            this.textLayout = textLayout;
            this.format = format;
            this.isInTable = isInTable;
            metrics = CellBorders.Default;
            shading = Shading2.Default;
        }

        internal GrapeCity.Documents.Text.TextLayout TextLayout
        {
            get
            {
                return textLayout;
            }
        }

        internal ParagraphBox SourceParagraph
        {
            get
            {
                return paragraph;
            }
        }

        internal ParagraphFormat Formatting
        {
            get
            {
                return format;
            }
        }

        internal CellBorders Metrics
        {
            get
            {
                return metrics;
            }
        }

        /// <summary>
        /// Ascent, Descent and LineGap are read straight from the stored CellBorders, so items
        /// built with the third constructor report CellBorders.Default values.
        /// </summary>
        internal float Ascent
        {
            get
            {
                return metrics.DiagonalWidth;
            }
        }

        internal float Descent
        {
            get
            {
                return metrics.TopWidth;
            }
        }

        internal float LineGap
        {
            get
            {
                return metrics.BottomWidth;
            }
        }

        internal float LeftOffset
        {
            get
            {
                return leftOffset;
            }
            set
            {
                leftOffset = value;
            }
        }

        internal float TopOffset
        {
            get
            {
                return topOffset;
            }
            set
            {
                topOffset = value;
            }
        }

        internal Shading2 TabLayout
        {
            get
            {
                return shading;
            }
        }

        /// <summary>
        /// Both lists are null until their first Add call, so readers must check for null.
        /// </summary>
        internal List<AnchoredObject> AnchoredObjects
        {
            get
            {
                return anchoredObjects;
            }
        }

        internal List<GrapeCity.Documents.Text.TextLayout> TextLayouts
        {
            get
            {
                return textLayouts;
            }
        }

        internal bool IsInTable
        {
            get
            {
                return isInTable;
            }
        }

        internal bool IsCollapsed
        {
            get
            {
                return isCollapsed;
            }
            set
            {
                isCollapsed = value;
            }
        }

        internal bool HasBreakBefore
        {
            get
            {
                return hasBreakBefore;
            }
            set
            {
                hasBreakBefore = value;
            }
        }

        internal bool IsSpaced
        {
            get
            {
                return isSpaced;
            }
            set
            {
                isSpaced = value;
            }
        }

        internal float LineHeight
        {
            get
            {
                return lineHeight;
            }
            set
            {
                lineHeight = value;
            }
        }

        /// <summary>
        /// The order of additions matters, because LinkTextLayouts joins the layouts in this order.
        /// </summary>
        internal void AddTextLayout(GrapeCity.Documents.Text.TextLayout layout)
        {
            List<GrapeCity.Documents.Text.TextLayout> list = textLayouts;
            if (list == null)
            {
                list = new List<GrapeCity.Documents.Text.TextLayout>();
                textLayouts = list;
            }
            list.Add(layout);
        }

        internal void AddAnchoredObject(AnchoredObject anchoredObject)
        {
            List<AnchoredObject> list = anchoredObjects;
            if (list == null)
            {
                list = new List<AnchoredObject>();
                anchoredObjects = list;
            }
            list.Add(anchoredObject);
        }

        /// <summary>
        /// Does nothing if no anchored objects were ever added. Each entry removes its first equal
        /// match, and entries not in the list are skipped.
        /// </summary>
        internal void RemoveAnchoredObjects(IReadOnlyList<AnchoredObject> objects)
        {
            List<AnchoredObject> list = anchoredObjects;
            if (list != null)
            {
                int count = objects.Count;
                for (int i = 0; i < count; i++)
                {
                    list.Remove(objects[i]);
                }
            }
        }

        internal void LinkTextLayouts()
        {
            List<GrapeCity.Documents.Text.TextLayout> list = textLayouts;
            IReadOnlyList<AnchoredObject> aobjs;
            if (list != null && list.Count != 0)
            {
                // Joins from the back. For [A,B,C], B takes C, then A takes B, and finally the
                // main layout takes A. The list is then cleared, so a second call does not join
                // again.
                for (int i = list.Count - 2; i >= 0; i--)
                {
                    list[i].JoinSplit(list[i + 1]);
                }
                textLayout.JoinSplit(list[0]);
                list.Clear();
            }
            aobjs = textLayout.AnchoredObjects;
            // The list is replaced only when the joined layout reports anchored objects; if it
            // reports none, any earlier list is left as it was.
            if (aobjs.Count > 0)
            {
                List<AnchoredObject> list2 = anchoredObjects;
                if (list2 != null)
                {
                    list2.Clear();
                }
                else
                {
                    list2 = new List<AnchoredObject>();
                    anchoredObjects = list2;
                }
                list2.AddRange(aobjs);
            }
        }
    }
}
