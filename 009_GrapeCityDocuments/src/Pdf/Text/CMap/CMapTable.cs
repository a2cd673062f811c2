using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Text.CMap
{
    /// <summary>
    /// How the CIDSystemInfo dictionary of a CMap is written in CMap syntax.
    /// </summary>
    internal enum DictSyntaxType
    {
        /// <summary>As PostScript: "/CIDSystemInfo 3 dict dup begin ... end def".</summary>
        BeginEnd,
        /// <summary>As a PDF dictionary: "/CIDSystemInfo &lt;&lt; ... &gt;&gt; def".</summary>
        Pdf,
    }

    /// <summary>
    /// A CMap (PDF 1.7, 9.7.5 and 9.10.3): maps the codes of the strings of a font, 1 to 4 bytes
    /// long, to CIDs (an encoding CMap) or to Unicode text (a ToUnicode CMap). The mappings of
    /// codes n bytes long are kept in table n - 1; the code space ranges tell how many bytes the
    /// next code of a string takes.
    /// </summary>
    public partial class CMapTable
    {
        /// <summary>
        /// The mappings of the codes of one length.
        /// </summary>
        internal class b
        {
            /// <summary>Code to Unicode text (bfchar, bfrange).</summary>
            internal readonly Dictionary<uint, string> auh = new Dictionary<uint, string>();
            /// <summary>Code to CID (cidchar, cidrange).</summary>
            internal readonly Dictionary<uint, uint> aui = new Dictionary<uint, uint>();
            /// <summary>Code to the CID shown for an undefined character (notdefchar, notdefrange).</summary>
            internal readonly Dictionary<uint, uint> auj = new Dictionary<uint, uint>();

            /// <summary>Copies the mappings into another table; entries already there are replaced.</summary>
            internal void auk(b target)
            {
                foreach (var kv in auh)
                    target.auh[kv.Key] = kv.Value;
                foreach (var kv in aui)
                    target.aui[kv.Key] = kv.Value;
                foreach (var kv in auj)
                    target.auj[kv.Key] = kv.Value;
            }

            /// <summary>
            /// Gets the CID mappings as ranges of consecutive codes mapped to consecutive CIDs, in
            /// code order; null when there are none.
            /// </summary>
            internal List<ry> CidRanges()
            {
                if (aui.Count == 0)
                    return null;
                var codes = new List<uint>(aui.Keys);
                codes.Sort();
                var result = new List<ry>();
                var current = new ry(codes[0], codes[0], aui[codes[0]]);
                for (int k = 1; k < codes.Count; k++)
                {
                    uint code = codes[k];
                    uint cid = aui[code];
                    // A range stays within one last byte, as CMap ranges must.
                    if (code == current.End + 1 && cid == current.Value + (code - current.Start) && (code & 0xFFFFFF00) == (current.Start & 0xFFFFFF00))
                        current.End = code;
                    else
                    {
                        result.Add(current);
                        current = new ry(code, code, cid);
                    }
                }
                result.Add(current);
                return result;
            }

            /// <summary>
            /// Gets the code space ranges of the codes this table maps (to text, CIDs or notdef
            /// CIDs), in code order; null when it maps none.
            /// </summary>
            internal List<CMapPair> c()
            {
                var codes = new HashSet<uint>(auh.Keys);
                codes.UnionWith(aui.Keys);
                codes.UnionWith(auj.Keys);
                if (codes.Count == 0)
                    return null;
                var sorted = new List<uint>(codes);
                sorted.Sort();
                return CMapPair.a(sorted);
            }

            /// <summary>Returns true when both tables hold the same mappings.</summary>
            internal bool a(b other)
            {
                return Same(auh, other.auh) && Same(aui, other.aui) && Same(auj, other.auj);
            }

            private static bool Same<T>(Dictionary<uint, T> x, Dictionary<uint, T> y)
            {
                if (x.Count != y.Count)
                    return false;
                foreach (var kv in x)
                    if (!y.TryGetValue(kv.Key, out var v) || !EqualityComparer<T>.Default.Equals(v, kv.Value))
                        return false;
                return true;
            }
        }

        /// <summary>
        /// A range of codes: Start to End, mapped from Value on (or, for code space ranges, no value).
        /// </summary>
        internal struct ry
        {
            public uint Start;
            public uint End;
            public uint Value;

            public ry(uint start, uint end, uint value)
            {
                Start = start;
                End = end;
                Value = value;
            }
        }

        /// <summary>A code and the Unicode value it maps to, as written in a bfchar section.</summary>
        internal struct CMapPair
        {
            public uint code;
            public uint unicode;

            /// <summary>
            /// Makes code space ranges (code = low, unicode = high) that hold sorted codes: one
            /// range per run of codes with the same high bytes.
            /// </summary>
            internal static List<CMapPair> a(List<uint> codes)
            {
                var result = new List<CMapPair>();
                foreach (var code in codes)
                {
                    if (result.Count > 0)
                    {
                        var last = result[result.Count - 1];
                        if ((last.code & 0xFFFFFF00) == (code & 0xFFFFFF00))
                        {
                            last.unicode = Math.Max(last.unicode, code);
                            result[result.Count - 1] = last;
                            continue;
                        }
                    }
                    result.Add(new CMapPair { code = code, unicode = code });
                }
                return result;
            }
        }

        /// <summary>The mappings by code length: r[0] for 1-byte codes ... r[3] for 4-byte codes.</summary>
        internal readonly b[] r = new b[4];
        /// <summary>The one table in use when all codes have the same length, else null.</summary>
        internal b aup;
        /// <summary>The length of all codes when <see cref="aup"/> is set, else 0.</summary>
        internal int i;
        /// <summary>The CMap name (CMapName).</summary>
        internal PdfName auf;
        /// <summary>The name the CMap was found under.</summary>
        internal PdfName n;
        /// <summary>The CMap type (CMapType).</summary>
        internal PdfNumber m;
        /// <summary>The writing mode (WMode): 1 for vertical.</summary>
        internal IPdfObject l;
        /// <summary>The CIDSystemInfo dictionary.</summary>
        internal PdfDict o;
        /// <summary>The registry of the CIDSystemInfo.</summary>
        internal string p;
        /// <summary>The ordering of the CIDSystemInfo.</summary>
        internal string q;
        /// <summary>How the CIDSystemInfo is written.</summary>
        internal DictSyntaxType auq = DictSyntaxType.BeginEnd;

        /// <summary>The code space ranges, by code length (index 0 for 1-byte codes).</summary>
        private readonly List<ry>[] m_CodeSpace = new List<ry>[4];

        internal CMapTable()
        {
            for (int k = 0; k < 4; k++)
                r[k] = new b();
        }

        #region the mappings

        /// <summary>Copies the table of codes index + 1 bytes long into another table.</summary>
        internal virtual void CopyTable(int index, b table)
        {
            r[index].auk(table);
        }

        private bool InCodeSpace(int length, uint code)
        {
            var ranges = m_CodeSpace[length - 1];
            if (ranges == null)
                return false;
            foreach (var range in ranges)
            {
                // Each byte of the code must lie between the bytes of the range's bounds.
                bool inside = true;
                for (int k = 0; k < length && inside; k++)
                {
                    int shift = 8 * (length - 1 - k);
                    uint bt = (code >> shift) & 0xFF;
                    inside = bt >= ((range.Start >> shift) & 0xFF) && bt <= ((range.End >> shift) & 0xFF);
                }
                if (inside)
                    return true;
            }
            return false;
        }

        private bool HasCodeSpace => m_CodeSpace[0] != null || m_CodeSpace[1] != null || m_CodeSpace[2] != null || m_CodeSpace[3] != null;

        /// <summary>
        /// Reads the next code of a string at index: by the code space ranges when the CMap has
        /// them (the shortest code that falls in one), else the shortest code that has a mapping.
        /// The index moves past the code. Returns false at the end of the string or when no code
        /// fits (then the index is left as it was).
        /// </summary>
        internal virtual bool TryReadCode(PdfString str, ref int index, out uint code)
        {
            var bytes = str.Bytes;
            code = 0;
            if (index >= bytes.Length)
                return false;
            if (HasCodeSpace)
            {
                for (int len = 1; len <= 4 && index + len <= bytes.Length; len++)
                {
                    code = (code << 8) | bytes[index + len - 1];
                    if (InCodeSpace(len, code))
                    {
                        index += len;
                        return true;
                    }
                }
                code = 0;
                return false;
            }
            for (int len = 1; len <= 4 && index + len <= bytes.Length; len++)
            {
                code = (code << 8) | bytes[index + len - 1];
                var table = r[len - 1];
                if (table.auh.ContainsKey(code) || table.aui.ContainsKey(code))
                {
                    index += len;
                    return true;
                }
            }
            code = 0;
            return false;
        }

        /// <summary>
        /// Finds the code of a text: the first code mapped to it (or, for one character, a code
        /// mapped to that character as a CID). cmapIndex is the length of the code in bytes.
        /// </summary>
        internal virtual bool TryEncode(string value, out uint code, out int cmapIndex)
        {
            for (int k = 0; k < 4; k++)
            {
                foreach (var pair in r[k].auh)
                {
                    if (pair.Value == value)
                    {
                        code = pair.Key;
                        cmapIndex = k + 1;
                        return true;
                    }
                }
            }
            code = 0;
            cmapIndex = 0;
            return false;
        }

        /// <summary>
        /// Gets the Unicode text of a code, looked up in the tables from the shortest code length
        /// on, each with the code's low bytes.
        /// </summary>
        internal virtual bool TryDecode(uint code, out string value)
        {
            uint mask = 0xFF;
            for (int k = 0; k < 4; k++)
            {
                if (r[k].auh.TryGetValue(code & mask, out value) && (code & ~mask) == 0)
                    return true;
                mask = (mask << 8) | 0xFF;
            }
            value = null;
            return false;
        }

        /// <summary>Gets the CID of a code (cidchar, cidrange, else notdef mappings).</summary>
        internal virtual bool TryGetCid(uint code, out uint value)
        {
            uint mask = 0xFF;
            for (int k = 0; k < 4; k++)
            {
                if ((code & ~mask) == 0 && r[k].aui.TryGetValue(code, out value))
                    return true;
                mask = (mask << 8) | 0xFF;
            }
            mask = 0xFF;
            for (int k = 0; k < 4; k++)
            {
                if ((code & ~mask) == 0 && r[k].auj.TryGetValue(code, out value))
                    return true;
                mask = (mask << 8) | 0xFF;
            }
            value = 0;
            return false;
        }

        /// <summary>Finds the code of a CID; cmapIndex is the length of the code in bytes.</summary>
        internal virtual bool TryGetCharCode(uint value, out uint code, out int cmapIndex)
        {
            for (int k = 0; k < 4; k++)
            {
                foreach (var pair in r[k].aui)
                {
                    if (pair.Value == value)
                    {
                        code = pair.Key;
                        cmapIndex = k + 1;
                        return true;
                    }
                }
            }
            code = 0;
            cmapIndex = 0;
            return false;
        }

        internal virtual DictSyntaxType SyntaxType => auq;

        internal virtual PdfDict Dict => o;

        internal virtual string Ordering => q;

        internal virtual string Registry => p;

        /// <summary>Gets whether this is one of the CMaps the PDF specification names.</summary>
        public virtual bool IsPredefined => false;

        /// <summary>Gets whether the CMap is for vertical writing (WMode 1).</summary>
        public virtual bool Vertical => l is IPdfNumber wmode && wmode.AsInt() == 1;

        /// <summary>
        /// Writes the CMap in CMap syntax: header, code space ranges, CID ranges and Unicode
        /// mappings, trailer.
        /// </summary>
        public virtual void Save(Stream stream)
        {
            var sb = new StringBuilder();
            sb.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n");
            if (o != null)
            {
                sb.Append("/CIDSystemInfo << /Registry (").Append(Registry ?? "Adobe").Append(") /Ordering (")
                  .Append(Ordering ?? "UCS").Append(") /Supplement ").Append(o.GetInt(PdfName.Std.Supplement, 0)).Append(" >> def\n");
            }
            sb.Append("/CMapName ").Append(auf?.ToString() ?? "/Adobe-Identity-UCS").Append(" def\n");
            sb.Append("/CMapType ").Append(m == null ? 2 : (int)m.Number).Append(" def\n");
            if (Vertical)
                sb.Append("/WMode 1 def\n");
            for (int k = 0; k < 4; k++)
            {
                var ranges = m_CodeSpace[k];
                if (ranges == null)
                {
                    // Without code space ranges, the lengths of the codes mapped give them.
                    if (r[k].auh.Count == 0 && r[k].aui.Count == 0)
                        continue;
                    ranges = new List<ry> { new ry(0, k == 3 ? 0xFFFFFFFF : (1u << (8 * (k + 1))) - 1, 0) };
                }
                string format = "X" + (2 * (k + 1));
                sb.Append(ranges.Count).Append(" begincodespacerange\n");
                foreach (var range in ranges)
                    sb.Append('<').Append(range.Start.ToString(format)).Append("> <").Append(range.End.ToString(format)).Append(">\n");
                sb.Append("endcodespacerange\n");
            }
            for (int k = 0; k < 4; k++)
            {
                string format = "X" + (2 * (k + 1));
                var cidRanges = r[k].CidRanges();
                if (cidRanges != null)
                {
                    sb.Append(cidRanges.Count).Append(" begincidrange\n");
                    foreach (var range in cidRanges)
                        sb.Append('<').Append(range.Start.ToString(format)).Append("> <").Append(range.End.ToString(format)).Append("> ").Append(range.Value).Append('\n');
                    sb.Append("endcidrange\n");
                }
                if (r[k].auh.Count > 0)
                {
                    var codes = new List<uint>(r[k].auh.Keys);
                    codes.Sort();
                    sb.Append(codes.Count).Append(" beginbfchar\n");
                    foreach (var code in codes)
                    {
                        sb.Append('<').Append(code.ToString(format)).Append("> <");
                        foreach (char ch in r[k].auh[code])
                            sb.Append(((int)ch).ToString("X4"));
                        sb.Append(">\n");
                    }
                    sb.Append("endbfchar\n");
                }
            }
            sb.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n");
            var bytes = Encoding.ASCII.GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region public access

        /// <summary>Reads the next code of a string (see <see cref="TryReadCode"/>).</summary>
        public bool CodeToUnicode(PdfString str, ref int index, out uint code) => TryReadCode(str, ref index, out code);

        /// <summary>Gets the Unicode text of a code.</summary>
        public bool CodeToUnicode(uint code, out string unicode) => TryDecode(code, out unicode);

        /// <summary>Gets the code of a text; length is the length of the code in bytes.</summary>
        public bool UnicodeToCode(string unicode, out uint code, out int length) => TryEncode(unicode, out code, out length);

        /// <summary>Gets the CID of a code.</summary>
        public bool CodeToCID(uint code, out uint cid) => TryGetCid(code, out cid);

        /// <summary>Gets the CIDSystemInfo dictionary (Registry, Ordering, Supplement).</summary>
        public PdfDict CIDSystemInfo => Dict;

        /// <summary>Gets the name of the CMap.</summary>
        public PdfName CMapName => auf;

        #endregion

        #region predefined CMaps

        private static readonly Dictionary<string, CMapTable> s_Predefined = new Dictionary<string, CMapTable>();

        /// <summary>
        /// Gets a CMap the PDF specification names, kept once loaded; null for a name that is not
        /// known here. Identity-H and Identity-V map every 2-byte code to the same CID.
        /// </summary>
        internal static CMapTable Get(PdfName name)
        {
            if (name == null)
                return null;
            lock (s_Predefined)
            {
                if (!s_Predefined.TryGetValue(name.Value, out var table))
                {
                    table = a(name);
                    s_Predefined[name.Value] = table;
                }
                return table;
            }
        }

        /// <summary>Makes a CMap the PDF specification names (others from EldeRaDocument.CMapProvider); null for one not known.</summary>
        internal static CMapTable a(PdfName name)
        {
            switch (name?.Value)
            {
                case "Identity-H":
                    return new IdentityCMap(name, false);
                case "Identity-V":
                    return new IdentityCMap(name, true);
                default:
                    CMapTable provided = null;
                    LoadProvided(name, ref provided);
                    return provided;
            }
        }

        /// <summary>Reads a CMap of a name from the document's CMap provider, when one is set.</summary>
        static partial void LoadProvided(PdfName name, ref CMapTable table);

        /// <summary>Identity-H and Identity-V: 2-byte codes that are their own CIDs.</summary>
        private sealed class IdentityCMap : CMapTable
        {
            public IdentityCMap(PdfName name, bool vertical)
            {
                auf = name;
                n = name;
                m = new PdfNumber(1);
                l = new PdfNumber(vertical ? 1 : 0);
                p = "Adobe";
                q = "Identity";
                o = new PdfDict();
                o.Set(PdfName.Std.Registry, Ascii(p));
                o.Set(PdfName.Std.Ordering, Ascii(q));
                o.SetInt(PdfName.Std.Supplement, 0);
                AddCodeSpace(2, 0, 0xFFFF);
                i = 2;
            }

            public override bool IsPredefined => true;

            internal override bool TryGetCid(uint code, out uint value)
            {
                value = code;
                return code <= 0xFFFF;
            }

            internal override bool TryGetCharCode(uint value, out uint code, out int cmapIndex)
            {
                code = value;
                cmapIndex = 2;
                return value <= 0xFFFF;
            }
        }

        #endregion

        #region reading CMap syntax

        private void AddCodeSpace(int length, uint start, uint end)
        {
            if (length < 1 || length > 4)
                return;
            (m_CodeSpace[length - 1] ??= new List<ry>()).Add(new ry(start, end, 0));
        }

        /// <summary>A string of ASCII text (registry and ordering names are ASCII).</summary>
        private static PdfString Ascii(string text) => new PdfString(Encoding.ASCII.GetBytes(text));

        private static uint ToCode(PdfString s) => ToCode(s.Bytes, s.Bytes.Length);

        private static uint ToCode(byte[] bytes, int length)
        {
            uint code = 0;
            for (int k = Math.Max(0, length - 4); k < length; k++)
                code = (code << 8) | bytes[k];
            return code;
        }

        /// <summary>Reads the UTF-16BE text of a bfchar or bfrange destination.</summary>
        private static string ToText(byte[] bytes)
        {
            if (bytes.Length == 1)
                return ((char)bytes[0]).ToString();
            return Encoding.BigEndianUnicode.GetString(bytes, 0, bytes.Length & ~1);
        }

        /// <summary>Sets a mapping in the table of the code's length.</summary>
        private void Map(int length, uint code, string text)
        {
            if (length >= 1 && length <= 4)
                r[length - 1].auh[code] = text;
        }

        private void MapCid(int length, uint code, uint cid, bool notdef)
        {
            if (length < 1 || length > 4)
                return;
            if (notdef)
                r[length - 1].auj[code] = cid;
            else
                r[length - 1].aui[code] = cid;
        }

        /// <summary>
        /// Reads a CMap stream (an embedded CMap or a ToUnicode map). Entries a CMap uses with
        /// usecmap are taken from the predefined CMap of that name when it is known.
        /// </summary>
        internal static CMapTable Load(Stream stream)
        {
            var table = new CMapTable();
            var reader = new ContentSource(null, stream, true);
            var operands = new List<IPdfObject>();
            while (reader.ReadOperator(operands, out var op))
            {
                switch (op)
                {
                    case "def":
                        if (operands.Count >= 2 && operands[operands.Count - 2] is PdfName key)
                            table.SetEntry(key.Value, operands[operands.Count - 1]);
                        break;
                    case "usecmap":
                        if (operands.Count > 0 && operands[operands.Count - 1] is PdfName used)
                        {
                            var parent = Get(used);
                            if (parent != null)
                            {
                                for (int k = 0; k < 4; k++)
                                {
                                    parent.CopyTable(k, table.r[k]);
                                    if (parent.m_CodeSpace[k] != null)
                                        (table.m_CodeSpace[k] ??= new List<ry>()).AddRange(parent.m_CodeSpace[k]);
                                }
                            }
                        }
                        break;
                    case "begincodespacerange":
                        ReadSection(reader, "endcodespacerange", 2, items =>
                        {
                            if (items[0] is PdfString lo && items[1] is PdfString hi)
                                table.AddCodeSpace(lo.Bytes.Length, ToCode(lo), ToCode(hi));
                        });
                        break;
                    case "beginbfchar":
                        ReadSection(reader, "endbfchar", 2, items =>
                        {
                            if (!(items[0] is PdfString src))
                                return;
                            if (items[1] is PdfString dst)
                                table.Map(src.Bytes.Length, ToCode(src), ToText(dst.Bytes));
                            else if (items[1] is PdfName glyph)
                                table.Map(src.Bytes.Length, ToCode(src), glyph.Value);
                        });
                        break;
                    case "beginbfrange":
                        ReadSection(reader, "endbfrange", 3, items =>
                        {
                            if (!(items[0] is PdfString lo) || !(items[1] is PdfString hi))
                                return;
                            int length = lo.Bytes.Length;
                            uint start = ToCode(lo), end = ToCode(hi);
                            if (end < start || end - start > 0xFFFF)
                                return;
                            if (items[2] is PdfString dst)
                            {
                                // The last byte of the destination goes up by one for each code.
                                var bytes = (byte[])dst.Bytes.Clone();
                                for (uint code = start; code <= end; code++)
                                {
                                    table.Map(length, code, ToText(bytes));
                                    if (bytes.Length > 0)
                                        bytes[bytes.Length - 1]++;
                                }
                            }
                            else if (items[2] is IPdfArray array)
                            {
                                // One destination per code, in order.
                                for (uint code = start; code <= end && code - start < (uint)array.Count(); code++)
                                {
                                    if (array.TryGet<IPdfString>((int)(code - start), out var s, true))
                                        table.Map(length, code, ToText(s.Bytes));
                                }
                            }
                        });
                        break;
                    case "begincidchar":
                    case "beginnotdefchar":
                        bool notdefChar = op == "beginnotdefchar";
                        ReadSection(reader, notdefChar ? "endnotdefchar" : "endcidchar", 2, items =>
                        {
                            if (items[0] is PdfString src && items[1] is IPdfNumber cid)
                                table.MapCid(src.Bytes.Length, ToCode(src), (uint)cid.AsInt(), notdefChar);
                        });
                        break;
                    case "begincidrange":
                    case "beginnotdefrange":
                        bool notdefRange = op == "beginnotdefrange";
                        ReadSection(reader, notdefRange ? "endnotdefrange" : "endcidrange", 3, items =>
                        {
                            if (!(items[0] is PdfString lo) || !(items[1] is PdfString hi) || !(items[2] is IPdfNumber cid))
                                return;
                            uint start = ToCode(lo), end = ToCode(hi);
                            if (end < start || end - start > 0xFFFF)
                                return;
                            for (uint code = start; code <= end; code++)
                                table.MapCid(lo.Bytes.Length, code, (uint)cid.AsInt() + (notdefRange ? 0 : code - start), notdefRange);
                        });
                        break;
                }
            }
            table.DetectSingleLength();
            return table;
        }

        /// <summary>
        /// Reads the entries of a section up to its end keyword, in groups of a fixed number of
        /// objects, and passes each group on.
        /// </summary>
        private static void ReadSection(ContentSource reader, string end, int groupSize, Action<IPdfObject[]> entry)
        {
            var operands = new List<IPdfObject>();
            // The entries stand before the end keyword, which is read as an operator.
            while (reader.ReadOperator(operands, out var op))
            {
                for (int k = 0; k + groupSize <= operands.Count; k += groupSize)
                    entry(operands.GetRange(k, groupSize).ToArray());
                if (op == end)
                    return;
            }
        }

        private void SetEntry(string key, IPdfObject value)
        {
            switch (key)
            {
                case "CMapName":
                    auf = value as PdfName;
                    n = auf;
                    break;
                case "CMapType":
                    m = value as PdfNumber;
                    break;
                case "WMode":
                    l = value;
                    break;
                case "Registry":
                    // Inside "/CIDSystemInfo n dict dup begin ... end def".
                    p = (value as IPdfString)?.AsString();
                    auq = DictSyntaxType.BeginEnd;
                    (o ??= new PdfDict()).Set(PdfName.Std.Registry, Ascii(p ?? string.Empty));
                    break;
                case "Ordering":
                    q = (value as IPdfString)?.AsString();
                    (o ??= new PdfDict()).Set(PdfName.Std.Ordering, Ascii(q ?? string.Empty));
                    break;
                case "Supplement":
                    if (value is IPdfNumber supplement)
                        (o ??= new PdfDict()).SetInt(PdfName.Std.Supplement, supplement.AsInt());
                    break;
                case "CIDSystemInfo":
                    if (value is PdfDict dict)
                    {
                        o = dict;
                        auq = DictSyntaxType.Pdf;
                        p = dict.GetString(PdfName.Std.Registry, null);
                        q = dict.GetString(PdfName.Std.Ordering, null);
                    }
                    break;
            }
        }

        /// <summary>Notes the code length when all codes mapped have the same one.</summary>
        private void DetectSingleLength()
        {
            aup = null;
            i = 0;
            for (int k = 0; k < 4; k++)
            {
                if (r[k].auh.Count > 0 || r[k].aui.Count > 0)
                {
                    if (aup != null)
                    {
                        aup = null;
                        i = 0;
                        return;
                    }
                    aup = r[k];
                    i = k + 1;
                }
            }
        }

        #endregion
    }
}
