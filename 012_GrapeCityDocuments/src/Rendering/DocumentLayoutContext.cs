/*
 * Holds document-wide state for one layout pass: theme colors and fonts, styles, the resolved font
 * collection and fallbacks, list-level caches and one SectionLayout per section. UpdateMargins
 * copies the page size and margins of the section being laid out, so the geometry properties
 * always describe the most recent section passed in. Hyperlinks, bookmarks and comments are
 * tracked as active sets; removing a bookmark or comment moves it to a finished list. BuildState
 * turns the active set into a LayoutState and reuses it until a change sets the dirty flag.
 * Complex fields are tracked through BeginField/EndField for the active one and RegisterField for
 * parsed results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
    #region DocumentLayoutContext
    internal class DocumentLayoutContext
    {
        internal DocumentLayoutContext(BrabeVelDocument doc, BrabeVelLayout docLayout, DocumentLayouter docLayoutProvider, WordLayoutSettings settings)
        {
            // ColorScheme

            var theme = doc.Theme;
            // When the theme has no color scheme, colorScheme stays null and Colors returns null.
            if (theme.HasColorScheme)
                colorScheme = theme.ColorScheme;

            fontScheme = theme.FontScheme;

            // fonts

            fontInfos = doc.Fonts;
            // An empty font list becomes null, so callers only need a null check to know that no
            // fonts are declared.
            if (fontInfos != null && fontInfos.Count == 0)
                fontInfos = null;

            // styles

            styles = doc.Styles;

            layout = docLayout;
            fonts = ModelConverter.CreateFontCollection(settings);
            fallbackFonts = fonts.GetFallbackFonts();

            paragraphStates = new List<HyperlinkInfo>();
            bookmarks = new List<ShapeBoundsList>();
            comments = new List<CommentLayout>();
            activeBookmarks = new List<ShapeBoundsList>();
            activeComments = new List<CommentLayout>();
            commentMode = settings.CommentMode;

            layoutCache = docLayoutProvider;
            // The layouter is given the same font collection, so both objects resolve fonts from
            // one shared instance.
            docLayoutProvider.DefaultFonts = fonts;

            listTemplateCache = new Dictionary<ListTemplate, ListLevelInfo[]>();
            listLevelCache = new Dictionary<int, ListLevelInfo[]>();
            listOverrideCache = new Dictionary<int, ListLevelInfo[]>();

            // A 100 by 100 placeholder page is made before any section size is known; no method
            // here replaces it, and UpdateMargins does not resize it.
            currentPage = new Page(docLayout, 100, 100);

            // sections
            var sections = doc.Body.Sections;
            var layouts = new SectionLayout[sections.Count];
            int i = 0;
            // Each SectionLayout receives this context; sectionLayouts is assigned only after the
            // loop, so Sections returns null while those constructors run.
            foreach (var section in sections)
            {
                layouts[i] = new SectionLayout(section, this);
                i++;
            }
            sectionLayouts = layouts;
        }

        public BrabeVelLayout Layout { get { return layout; } }

        public ColorScheme Colors { get { return colorScheme; } }

        public FontScheme FontSet { get { return fontScheme; } }

        public FontInfoCollection FontInfos { get { return fontInfos; } }

        public GrapeCity.Documents.Text.FontCollection FontList { get { return fonts; } }

        public StyleCollection Styles { get { return styles; } }

        public GrapeCity.Documents.Text.Font[] FallbackFonts { get { return fallbackFonts; } }

        public SectionLayout[] Sections { get { return sectionLayouts; } }

        public List<HyperlinkInfo> ParagraphStates { get { return paragraphStates; } }

        public List<ShapeBoundsList> Bookmarks { get { return bookmarks; } }

        public List<CommentLayout> Comments { get { return comments; } }

        public List<ShapeBoundsList> ActiveBookmarks { get { return activeBookmarks; } }

        public List<CommentLayout> ActiveComments { get { return activeComments; } }

        public WordCommentMode CommentMode { get { return commentMode; } }

        internal DocumentLayouter LayoutCache { get { return layoutCache; } }

        internal Page CurrentPage { get { return currentPage; } }

        internal float PageWidth { get { return pageWidth; } }

        internal float PageHeight { get { return pageHeight; } }

        internal float LeftMargin { get { return leftMargin; } }

        internal float RightMargin { get { return rightMargin; } }

        internal float TopMargin { get { return topMargin; } }

        internal float BottomMargin { get { return bottomMargin; } }

        internal float ContentWidth { get { return contentWidth; } }

        internal float ContentHeight { get { return contentHeight; } }

        internal float MaxPageSize { get { return maxPageSize; } }

        internal Dictionary<ListTemplate, ListLevelInfo[]> ListTemplateCache { get { return listTemplateCache; } }

        internal Dictionary<int, ListLevelInfo[]> ListLevelCache { get { return listLevelCache; } }

        internal Dictionary<int, ListLevelInfo[]> ListOverrideCache { get { return listOverrideCache; } }

        internal NumberStyle NumberStyle { get { return numberStyle; } set { numberStyle = value; } }

        internal bool IsCommentsHidden { get { return isCommentsHidden; } set { isCommentsHidden = value; } }

        internal bool HasBookmarks { get { return hasBookmarks; } set { hasBookmarks = value; } }

        internal HyperlinkInfo CurrentItem
        {
            get { return currentItem; }
            // Setting the current value again returns early and leaves the cached state alone. A
            // new non-null value is appended to ParagraphStates only if no entry already compares
            // equal by ==. Setting null clears the current item but keeps the list. Both cases
            // mark the state dirty.
            set
            {
                if (currentItem == value)
                    return;

                if ((currentItem = value) != null)
                {
                    var list = paragraphStates;
                    int count = list.Count;
                    bool b = false;
                    for (int i = 0; i < count; i++)
                    {
                        if (list[i] == value)
                        {
                            b = true;
                            break;
                        }
                    }
                    if (!b)
                        list.Add(value);
                }
                isStateDirty = true;
            }
        }

        /// <summary>
        /// Returns null while comments are hidden, and in that case the dirty flag is left set so
        /// the next call after unhiding rebuilds. Otherwise it returns the same LayoutState object
        /// until something marks the state dirty. When no hyperlink, bookmark or comment is active,
        /// the result is null.
        /// </summary>
        internal LayoutState BuildState()
        {
            LayoutState result = null;
            if (!IsCommentsHidden)
            {
                if (isStateDirty)
                {
                    isStateDirty = false;
                    if (currentItem != null || activeBookmarks.Count > 0 || activeComments.Count > 0)
                        state = new LayoutState(currentItem, activeBookmarks, activeComments);
                    else
                        state = null;
                }
                result = state;
            }
            return result;
        }

        /// <summary>
        /// No duplicate check is made; adding the same comment twice gives two active entries.
        /// </summary>
        internal void AddComment(Comment comment)
        {
            activeComments.Add(new CommentLayout(comment, this));
            isStateDirty = true;
        }

        /// <summary>
        /// Only the first matching entry is moved to the finished list. If the comment is not
        /// active, nothing changes and the state stays clean.
        /// </summary>
        internal void RemoveComment(Comment comment)
        {
            var list = activeComments;
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                if (item.Comment == comment)
                {
                    list.RemoveAt(i);
                    comments.Add(item);
                    isStateDirty = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Null or empty names are ignored; a repeated name adds another active entry.
        /// </summary>
        internal void AddBookmark(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            activeBookmarks.Add(new ShapeBoundsList(name));
            hasBookmarks = true;
            isStateDirty = true;
        }

        /// <summary>
        /// Removes the first active bookmark with this name and moves it to the finished list; an
        /// unknown name leaves everything unchanged.
        /// </summary>
        internal void RemoveBookmark(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            var list = activeBookmarks;
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                if (item.Name == name)
                {
                    list.RemoveAt(i);
                    bookmarks.Add(item);
                    hasBookmarks = false;
                    isStateDirty = true;
                    break;
                }
            }
        }

        internal ComplexField ActiveField
        {
            get { return activeField; }
            set { activeField = value; }
        }

        /// <summary>
        /// Only the outermost field is kept. For example, BeginField(A), BeginField(B) and
        /// EndField(B) leave A active, and EndField(A) then clears it.
        /// </summary>
        internal void BeginField(ComplexField field)
        {
            if (activeField == null)
                activeField = field;
        }

        internal void EndField(ComplexField field)
        {
            if (activeField == field)
                activeField = null;
        }

        /// <summary>
        /// The third argument tells FieldInfo.Parse whether any field results are already
        /// registered. The dictionary is created only on the first successful parse. Dictionary.Add
        /// throws if the same field is registered twice.
        /// </summary>
        internal void RegisterField(ComplexField field)
        {
            var dic = fieldResults;
            var info = FieldInfo.Parse(field.Code, this, !(dic == null || dic.Count == 0));
            if (info != null)
            {
                if (dic == null)
                {
                    dic = new Dictionary<ComplexField, FieldInfo>();
                    fieldResults = dic;
                }
                dic.Add(field, info);
            }
        }

        internal void UnregisterField(ComplexField field)
        {
            var dic = fieldResults;
            if (dic != null)
                dic.Remove(field);
        }

        /// <summary>
        /// Returns null both when nothing is registered and when this field had no parsed result.
        /// </summary>
        internal FieldInfo GetFieldResult(ComplexField field)
        {
            var dic = fieldResults;
            if (dic != null && dic.TryGetValue(field, out FieldInfo nfc))
                return nfc;
            return null;
        }

        internal void UpdateMargins(SectionLayout section)
        {
            float width = section.PageWidth;
            float height = section.PageHeight;

            // Running maximum over every call, never reset; for example, sections of 612x792 and
            // then 842x595 leave 842.
            maxPageSize = Math.Max(maxPageSize, Math.Max(width, height));

            pageWidth = width;
            pageHeight = height;

            PageMargin margin = section.Margin;

            // The gutter is not added to the stored margins. A Top gutter goes into rm and reduces
            // the height; any other position goes into lm and reduces the width.
            float lm = 0, rm = 0;
            var gutter = margin.Gutter;
            if (gutter > 0)
            {
                if (margin.GutterPosition == GutterPosition.Top)
                    rm = gutter;
                else
                    lm = gutter;
            }

            leftMargin = margin.Left;
            rightMargin = margin.Right;
            topMargin = margin.Top;
            bottomMargin = margin.Bottom;

            // Example: width 612, margins 72 and 72, left gutter 36 gives 612-(36+72+72)=432. With
            // a Top gutter of 36, height 792 and margins 72 and 72, the content height is
            // 792-(36+144)=612.
            contentWidth = width - (lm + leftMargin + rightMargin);
            contentHeight = height - (rm + topMargin + bottomMargin);
        }

        private BrabeVelLayout layout;
        private ColorScheme colorScheme;
        private FontScheme fontScheme;
        private FontInfoCollection fontInfos;
        private GrapeCity.Documents.Text.FontCollection fonts;
        private StyleCollection styles;
        private GrapeCity.Documents.Text.Font[] fallbackFonts;
        private List<HyperlinkInfo> paragraphStates;
        private List<ShapeBoundsList> bookmarks;
        private List<CommentLayout> comments;
        private List<ShapeBoundsList> activeBookmarks;
        private List<CommentLayout> activeComments;
        private WordCommentMode commentMode;

        private readonly DocumentLayouter layoutCache;
        private Page currentPage;
        private float pageWidth;
        private float pageHeight;
        private float leftMargin;
        private float rightMargin;
        private float topMargin;
        private float bottomMargin;
        private float contentWidth;
        private float contentHeight;
        private float maxPageSize;  // max page width and max page height seen in section page setups
        private Dictionary<ListTemplate, ListLevelInfo[]> listTemplateCache;
        private Dictionary<int, ListLevelInfo[]> listLevelCache;
        private Dictionary<int, ListLevelInfo[]> listOverrideCache;
        private NumberStyle numberStyle;
        private HyperlinkInfo currentItem;
        private LayoutState state;
        private Dictionary<ComplexField, FieldInfo> fieldResults;
        private ComplexField activeField;
        private bool isStateDirty;
        private bool hasBookmarks;
        private bool isCommentsHidden;
        private SectionLayout[] sectionLayouts;
    }
    #endregion
}
