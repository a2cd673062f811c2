using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// How a viewer shows the document (the catalog's ViewerPreferences).
    /// </summary>
    public class ViewerPreferences : PdfDictWrapper
    {
        /// <summary>New preferences of a catalog.</summary>
        internal ViewerPreferences(PdfDictWrapper catalog) : base(new PdfDict())
        {
            Catalog = catalog;
        }

        /// <summary>The catalog the preferences were made for; null for preferences read from a file.</summary>
        internal PdfDictWrapper Catalog { get; }

        private ViewerPreferences(IPdfDict dict) : base(dict)
        {
        }

        internal static ViewerPreferences Create(EldeRaDocument doc, IPdfDict dict) => new ViewerPreferences(dict);

        private bool GetFlag(PdfName key) => m_PdfObject.GetBool(key, false);

        private void SetFlag(PdfName key, bool value) => m_PdfObject.SetBool(key, value, false);

        public bool HideToolbar { get => GetFlag(PdfName.Std.HideToolbar); set => SetFlag(PdfName.Std.HideToolbar, value); }

        public bool HideMenubar { get => GetFlag(PdfName.Std.HideMenubar); set => SetFlag(PdfName.Std.HideMenubar, value); }

        public bool HideWindowUI { get => GetFlag(PdfName.Std.HideWindowUI); set => SetFlag(PdfName.Std.HideWindowUI, value); }

        public bool FitWindow { get => GetFlag(PdfName.Std.FitWindow); set => SetFlag(PdfName.Std.FitWindow, value); }

        public bool CenterWindow { get => GetFlag(PdfName.Std.CenterWindow); set => SetFlag(PdfName.Std.CenterWindow, value); }

        /// <summary>The window shows the document's Title rather than the file name (needed by PDF/UA).</summary>
        public bool DisplayDocTitle { get => GetFlag(PdfName.Std.DisplayDocTitle); set => SetFlag(PdfName.Std.DisplayDocTitle, value); }

        public bool PickTrayByPDFSize { get => GetFlag(PdfName.Std.PickTrayByPDFSize); set => SetFlag(PdfName.Std.PickTrayByPDFSize, value); }
    }

    /// <summary>
    /// Whether the document is a tagged PDF (the catalog's MarkInfo).
    /// </summary>
    public class MarkInfo : PdfDictWrapper
    {
        public MarkInfo() : base(new PdfDict())
        {
        }

        private MarkInfo(IPdfDict dict) : base(dict)
        {
        }

        internal static MarkInfo Create(EldeRaDocument doc, IPdfDict dict) => new MarkInfo(dict);

        /// <summary>The document follows the tagged PDF conventions.</summary>
        public bool Marked { get => m_PdfObject.GetBool(PdfName.Std.Marked, false); set => m_PdfObject.SetBool(PdfName.Std.Marked, value, false); }

        public bool UserProperties { get => m_PdfObject.GetBool(PdfName.Std.UserProperties, false); set => m_PdfObject.SetBool(PdfName.Std.UserProperties, value, false); }

        public bool Suspects { get => m_PdfObject.GetBool(PdfName.Std.Suspects, false); set => m_PdfObject.SetBool(PdfName.Std.Suspects, value, false); }
    }

    /// <summary>How page numbers of a range of page labels are written.</summary>
    public enum NumberingStyle
    {
        /// <summary>No number, the prefix alone.</summary>
        None,
        /// <summary>1, 2, 3 (/D).</summary>
        Decimal,
        /// <summary>I, II, III (/R).</summary>
        UpperRoman,
        /// <summary>i, ii, iii (/r).</summary>
        LowerRoman,
        /// <summary>A to Z, AA to ZZ (/A).</summary>
        UpperLetters,
        /// <summary>a to z, aa to zz (/a).</summary>
        LowerLetters,
    }

    /// <summary>
    /// The labels of a range of pages, from the page it is keyed by to the next range: a numbering
    /// style, a prefix and the first number.
    /// </summary>
    public class PageLabelingRange : PdfDictWrapper
    {
        public PageLabelingRange() : base(new PdfDict())
        {
        }

        public PageLabelingRange(string prefix, NumberingStyle style, int firstNumber) : this()
        {
            Prefix = prefix;
            NumberingStyle = style;
            FirstNumber = firstNumber;
        }

        private PageLabelingRange(IPdfDict dict) : base(dict)
        {
        }

        internal static PageLabelingRange Create(EldeRaDocument doc, IPdfDict dict) => new PageLabelingRange(dict);

        private static readonly PdfName[] s_StyleNames = { null, PdfName.GetOrCreate("D"), PdfName.GetOrCreate("R"), PdfName.GetOrCreate("r"), PdfName.GetOrCreate("A"), PdfName.GetOrCreate("a") };

        public NumberingStyle NumberingStyle
        {
            get
            {
                var name = m_PdfObject.Get<PdfName>(PdfName.Std.S);
                int index = name == null ? 0 : Array.IndexOf(s_StyleNames, name);
                return index < 0 ? NumberingStyle.None : (NumberingStyle)index;
            }
            set => m_PdfObject.Set(PdfName.Std.S, s_StyleNames[(int)value]);
        }

        public string Prefix
        {
            get => m_PdfObject.GetString(PdfName.Std.P, null);
            set => SetStringNotEmpty(PdfName.Std.P, value);
        }

        /// <summary>The number of the first page of the range (1 by default).</summary>
        public int FirstNumber
        {
            get => m_PdfObject.GetInt(PdfName.Std.St, 1);
            set => m_PdfObject.SetInt(PdfName.Std.St, Math.Max(1, value), 1);
        }

        /// <summary>The label of the page at offset (from 0) in the range.</summary>
        public string GetLabel(int offset)
        {
            int n = FirstNumber + offset;
            string number;
            switch (NumberingStyle)
            {
                case NumberingStyle.Decimal:
                    number = n.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case NumberingStyle.UpperRoman:
                    number = Roman(n);
                    break;
                case NumberingStyle.LowerRoman:
                    number = Roman(n).ToLowerInvariant();
                    break;
                case NumberingStyle.UpperLetters:
                    number = new string((char)('A' + (n - 1) % 26), (n - 1) / 26 + 1);
                    break;
                case NumberingStyle.LowerLetters:
                    number = new string((char)('a' + (n - 1) % 26), (n - 1) / 26 + 1);
                    break;
                default:
                    number = string.Empty;
                    break;
            }
            return (Prefix ?? string.Empty) + number;
        }

        private static string Roman(int n)
        {
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] digits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < values.Length && n > 0; i++)
            {
                while (n >= values[i])
                {
                    sb.Append(digits[i]);
                    n -= values[i];
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The page labels of the document (a number tree keyed by page index), read from the whole
    /// tree (Nums and Kids) and written back as one leaf when changed.
    /// </summary>
    public class PageLabelTree : PdfDictWrapper
    {
        private bool m_Changed;

        /// <summary>The ranges by the index of their first page.</summary>
        internal readonly ObservableDictionary<int, PageLabelingRange> RangeMap = new ObservableDictionary<int, PageLabelingRange>();

        private PageLabelTree(EldeRaDocument doc, IPdfDict dict) : base(dict ?? new PdfDict())
        {
            if (dict != null)
                Read(doc, dict, new HashSet<IPdfDict>());
            RangeMap.Changed += (s, e) => m_Changed = true;
            Ranges = new ReadOnlyDictionary<int, PageLabelingRange>(RangeMap);
        }

        /// <summary>The page labels stored under key in the catalog, put there when missing.</summary>
        internal static PageLabelTree GetOrCreate(EldeRaDocument doc, IPdfDict catalog, PdfName key)
        {
            return PdfObjectHelper.GetOrCreate<PageLabelTree, IPdfDict>(catalog, key, doc, () => new PageLabelTree(doc, null), (d, dict) => new PageLabelTree(d, dict));
        }

        public IDictionary<int, PageLabelingRange> Ranges { get; }

        internal override bool Empty => RangeMap.Count == 0;

        private void Read(EldeRaDocument doc, IPdfDict node, HashSet<IPdfDict> visited)
        {
            if (!visited.Add(node))
                return;
            if (node.Get<IPdfArray>(PdfName.Std.Nums) is IPdfArray nums)
            {
                for (int i = 0; i + 1 < nums.Array.Count; i += 2)
                {
                    if (nums.Array[i].Resolve() is IPdfNumber index && nums.Array[i + 1].Resolve() is IPdfDict range)
                        RangeMap.Add(index.AsInt(), PageLabelingRange.Create(doc, range));
                }
            }
            if (node.Get<IPdfArray>(PdfName.Std.Kids) is IPdfArray kids)
            {
                foreach (var kid in kids.Array)
                    if (kid.Resolve() is IPdfDict kidDict)
                        Read(doc, kidDict, visited);
            }
        }

        /// <summary>The label of a page (by index), or null when no range covers it.</summary>
        public string GetPageLabel(int pageIndex)
        {
            int start = -1;
            foreach (var key in RangeMap.Keys)
                if (key <= pageIndex && key > start)
                    start = key;
            return start < 0 ? null : RangeMap[start].GetLabel(pageIndex - start);
        }

        /// <summary>Writes the ranges into the tree's dictionary (one leaf, by page index) when they changed.</summary>
        public void PrepareTree()
        {
            if (!m_Changed)
                return;
            m_Changed = false;
            var nums = new PdfArray(RangeMap.Count * 2);
            foreach (var kv in RangeMap.OrderBy(kv => kv.Key))
            {
                nums.Array.Add(PdfNumber.GetOrCreate(kv.Key));
                nums.Array.Add(kv.Value);
            }
            m_PdfObject.Dict.Clear();
            if (RangeMap.Count > 0)
                m_PdfObject.Set(PdfName.Std.Nums, nums);
        }
    }
}
