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
        internal class CodeTable
        {
            /// <summary>Code to Unicode text (bfchar, bfrange).</summary>
            internal readonly Dictionary<uint, string> TextByCode = new Dictionary<uint, string>();
            /// <summary>Code to CID (cidchar, cidrange).</summary>
            internal readonly Dictionary<uint, uint> CidByCode = new Dictionary<uint, uint>();
            /// <summary>Code to the CID shown for an undefined character (notdefchar, notdefrange).</summary>
            internal readonly Dictionary<uint, uint> NotdefCidByCode = new Dictionary<uint, uint>();

            /// <summary>Copies the mappings into another table; entries already there are replaced.</summary>
            internal void CopyTo(CodeTable target)
            {
                foreach (var kv in TextByCode)
                    target.TextByCode[kv.Key] = kv.Value;
                foreach (var kv in CidByCode)
                    target.CidByCode[kv.Key] = kv.Value;
                foreach (var kv in NotdefCidByCode)
                    target.NotdefCidByCode[kv.Key] = kv.Value;
            }

            /// <summary>
            /// Gets the CID mappings as ranges of consecutive codes mapped to consecutive CIDs, in
            /// code order; null when there are none.
            /// </summary>
            internal List<CodeRange> CidRanges()
            {
                if (CidByCode.Count == 0)
                    return null;
                var codes = new List<uint>(CidByCode.Keys);
                codes.Sort();
                var result = new List<CodeRange>();
                var current = new CodeRange(codes[0], codes[0], CidByCode[codes[0]]);
                for (int k = 1; k < codes.Count; k++)
                {
                    uint code = codes[k];
                    uint cid = CidByCode[code];
                    // A range stays within one last byte, as CMap ranges must.
                    if (code == current.End + 1 && cid == current.Value + (code - current.Start) && (code & 0xFFFFFF00) == (current.Start & 0xFFFFFF00))
                        current.End = code;
                    else
                    {
                        result.Add(current);
                        current = new CodeRange(code, code, cid);
                    }
                }
                result.Add(current);
                return result;
            }

            /// <summary>
            /// Gets the code space ranges of the codes this table maps (to text, CIDs or notdef
            /// CIDs), in code order; null when it maps none.
            /// </summary>
            internal List<CMapPair> CodeSpaceRanges()
            {
                var codes = new HashSet<uint>(TextByCode.Keys);
                codes.UnionWith(CidByCode.Keys);
                codes.UnionWith(NotdefCidByCode.Keys);
                if (codes.Count == 0)
                    return null;
                var sorted = new List<uint>(codes);
                sorted.Sort();
                return CMapPair.FromSortedCodes(sorted);
            }

            /// <summary>Returns true when both tables hold the same mappings.</summary>
            internal bool SameMappings(CodeTable other)
            {
                return Same(TextByCode, other.TextByCode) && Same(CidByCode, other.CidByCode) && Same(NotdefCidByCode, other.NotdefCidByCode);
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
        internal struct CodeRange
        {
            public uint Start;
            public uint End;
            public uint Value;

            public CodeRange(uint start, uint end, uint value)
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
            internal static List<CMapPair> FromSortedCodes(List<uint> codes)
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

        /// <summary>The mappings by code length: Tables[0] for 1-byte codes ... Tables[3] for 4-byte codes.</summary>
        internal readonly CodeTable[] Tables = new CodeTable[4];
        /// <summary>The one table in use when all codes have the same length, else null.</summary>
        internal CodeTable SingleTable;
        /// <summary>The length of all codes when <see cref="SingleTable"/> is set, else 0.</summary>
        internal int SingleCodeLength;
        /// <summary>The CMap name (CMapName).</summary>
        internal PdfName CMapNameEntry;
        /// <summary>The name the CMap was found under.</summary>
        internal PdfName FoundName;
        /// <summary>The CMap type (CMapType).</summary>
        internal PdfNumber CMapTypeEntry;
        /// <summary>The writing mode (WMode): 1 for vertical.</summary>
        internal IPdfObject WModeEntry;
        /// <summary>The CIDSystemInfo dictionary.</summary>
        internal PdfDict SystemInfoDict;
        /// <summary>The registry of the CIDSystemInfo.</summary>
        internal string SystemInfoRegistry;
        /// <summary>The ordering of the CIDSystemInfo.</summary>
        internal string SystemInfoOrdering;
        /// <summary>How the CIDSystemInfo is written.</summary>
        internal DictSyntaxType SystemInfoSyntax = DictSyntaxType.BeginEnd;

        /// <summary>The code space ranges, by code length (index 0 for 1-byte codes).</summary>
        private readonly List<CodeRange>[] m_CodeSpace = new List<CodeRange>[4];

        internal CMapTable()
        {
            for (int k = 0; k < 4; k++)
                Tables[k] = new CodeTable();
        }

        #region the mappings

        /// <summary>Copies the table of codes index + 1 bytes long into another table.</summary>
        internal virtual void CopyTable(int index, CodeTable table)
        {
            Tables[index].CopyTo(table);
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
                var table = Tables[len - 1];
                if (table.TextByCode.ContainsKey(code) || table.CidByCode.ContainsKey(code))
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
                foreach (var pair in Tables[k].TextByCode)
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
                if (Tables[k].TextByCode.TryGetValue(code & mask, out value) && (code & ~mask) == 0)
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
                if ((code & ~mask) == 0 && Tables[k].CidByCode.TryGetValue(code, out value))
                    return true;
                mask = (mask << 8) | 0xFF;
            }
            mask = 0xFF;
            for (int k = 0; k < 4; k++)
            {
                if ((code & ~mask) == 0 && Tables[k].NotdefCidByCode.TryGetValue(code, out value))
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
                foreach (var pair in Tables[k].CidByCode)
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

        internal virtual DictSyntaxType SyntaxType => SystemInfoSyntax;

        internal virtual PdfDict Dict => SystemInfoDict;

        internal virtual string Ordering => SystemInfoOrdering;

        internal virtual string Registry => SystemInfoRegistry;

        /// <summary>Gets whether this is one of the CMaps the PDF specification names.</summary>
        public virtual bool IsPredefined => false;

        /// <summary>Gets whether the CMap is for vertical writing (WMode 1).</summary>
        public virtual bool Vertical => WModeEntry is IPdfNumber wmode && wmode.AsInt() == 1;

        /// <summary>
        /// Writes the CMap in CMap syntax: header, code space ranges, CID ranges and Unicode
        /// mappings, trailer.
        /// </summary>
        public virtual void Save(Stream stream)
        {
            var sb = new StringBuilder();
            sb.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n");
            if (SystemInfoDict != null)
            {
                sb.Append("/CIDSystemInfo << /Registry (").Append(Registry ?? "Adobe").Append(") /Ordering (")
                  .Append(Ordering ?? "UCS").Append(") /Supplement ").Append(SystemInfoDict.GetInt(PdfName.Std.Supplement, 0)).Append(" >> def\n");
            }
            sb.Append("/CMapName ").Append(CMapNameEntry?.ToString() ?? "/Adobe-Identity-UCS").Append(" def\n");
            sb.Append("/CMapType ").Append(CMapTypeEntry == null ? 2 : (int)CMapTypeEntry.Number).Append(" def\n");
            if (Vertical)
                sb.Append("/WMode 1 def\n");
            for (int k = 0; k < 4; k++)
            {
                var ranges = m_CodeSpace[k];
                if (ranges == null)
                {
                    // Without code space ranges, the lengths of the codes mapped give them.
                    if (Tables[k].TextByCode.Count == 0 && Tables[k].CidByCode.Count == 0)
                        continue;
                    ranges = new List<CodeRange> { new CodeRange(0, k == 3 ? 0xFFFFFFFF : (1u << (8 * (k + 1))) - 1, 0) };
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
                var cidRanges = Tables[k].CidRanges();
                if (cidRanges != null)
                {
                    sb.Append(cidRanges.Count).Append(" begincidrange\n");
                    foreach (var range in cidRanges)
                        sb.Append('<').Append(range.Start.ToString(format)).Append("> <").Append(range.End.ToString(format)).Append("> ").Append(range.Value).Append('\n');
                    sb.Append("endcidrange\n");
                }
                if (Tables[k].TextByCode.Count > 0)
                {
                    var codes = new List<uint>(Tables[k].TextByCode.Keys);
                    codes.Sort();
                    sb.Append(codes.Count).Append(" beginbfchar\n");
                    foreach (var code in codes)
                    {
                        sb.Append('<').Append(code.ToString(format)).Append("> <");
                        foreach (char ch in Tables[k].TextByCode[code])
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
        public PdfName CMapName => CMapNameEntry;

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
                    table = CreateNamed(name);
                    s_Predefined[name.Value] = table;
                }
                return table;
            }
        }

        /// <summary>Makes a CMap the PDF specification names (others from EldeRaDocument.CMapProvider); null for one not known.</summary>
        internal static CMapTable CreateNamed(PdfName name)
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
                CMapNameEntry = name;
                FoundName = name;
                CMapTypeEntry = new PdfNumber(1);
                WModeEntry = new PdfNumber(vertical ? 1 : 0);
                SystemInfoRegistry = "Adobe";
                SystemInfoOrdering = "Identity";
                SystemInfoDict = new PdfDict();
                SystemInfoDict.Set(PdfName.Std.Registry, Ascii(SystemInfoRegistry));
                SystemInfoDict.Set(PdfName.Std.Ordering, Ascii(SystemInfoOrdering));
                SystemInfoDict.SetInt(PdfName.Std.Supplement, 0);
                AddCodeSpace(2, 0, 0xFFFF);
                SingleCodeLength = 2;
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
            (m_CodeSpace[length - 1] ??= new List<CodeRange>()).Add(new CodeRange(start, end, 0));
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
                Tables[length - 1].TextByCode[code] = text;
        }

        private void MapCid(int length, uint code, uint cid, bool notdef)
        {
            if (length < 1 || length > 4)
                return;
            if (notdef)
                Tables[length - 1].NotdefCidByCode[code] = cid;
            else
                Tables[length - 1].CidByCode[code] = cid;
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
                                    parent.CopyTable(k, table.Tables[k]);
                                    if (parent.m_CodeSpace[k] != null)
                                        (table.m_CodeSpace[k] ??= new List<CodeRange>()).AddRange(parent.m_CodeSpace[k]);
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
                    CMapNameEntry = value as PdfName;
                    FoundName = CMapNameEntry;
                    break;
                case "CMapType":
                    CMapTypeEntry = value as PdfNumber;
                    break;
                case "WMode":
                    WModeEntry = value;
                    break;
                case "Registry":
                    // Inside "/CIDSystemInfo n dict dup begin ... end def".
                    SystemInfoRegistry = (value as IPdfString)?.AsString();
                    SystemInfoSyntax = DictSyntaxType.BeginEnd;
                    (SystemInfoDict ??= new PdfDict()).Set(PdfName.Std.Registry, Ascii(SystemInfoRegistry ?? string.Empty));
                    break;
                case "Ordering":
                    SystemInfoOrdering = (value as IPdfString)?.AsString();
                    (SystemInfoDict ??= new PdfDict()).Set(PdfName.Std.Ordering, Ascii(SystemInfoOrdering ?? string.Empty));
                    break;
                case "Supplement":
                    if (value is IPdfNumber supplement)
                        (SystemInfoDict ??= new PdfDict()).SetInt(PdfName.Std.Supplement, supplement.AsInt());
                    break;
                case "CIDSystemInfo":
                    if (value is PdfDict dict)
                    {
                        SystemInfoDict = dict;
                        SystemInfoSyntax = DictSyntaxType.Pdf;
                        SystemInfoRegistry = dict.GetString(PdfName.Std.Registry, null);
                        SystemInfoOrdering = dict.GetString(PdfName.Std.Ordering, null);
                    }
                    break;
            }
        }

        /// <summary>Notes the code length when all codes mapped have the same one.</summary>
        private void DetectSingleLength()
        {
            SingleTable = null;
            SingleCodeLength = 0;
            for (int k = 0; k < 4; k++)
            {
                if (Tables[k].TextByCode.Count > 0 || Tables[k].CidByCode.Count > 0)
                {
                    if (SingleTable != null)
                    {
                        SingleTable = null;
                        SingleCodeLength = 0;
                        return;
                    }
                    SingleTable = Tables[k];
                    SingleCodeLength = k + 1;
                }
            }
        }

        #endregion
    }
}
