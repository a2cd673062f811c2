/*
 * Holds a CMap as four code tables, one for each code width of one to four bytes. The tables are
 * filled from a compact binary stream (Load), from a parsed CMap stream (ReadFrom), or left empty
 * (Create). Load and ReadFrom first set up the tables through InitTables, which starts from any
 * base tables found by name. They then call DetectSingleTable so that TryReadCode can use one
 * fixed width when only one table has entries. Lookups go from codes to strings or numbers and
 * back over the auh and aui maps, and Save writes the tables out as CMap text through
 * CMapStreamWriter.
 */
using GrapeCity.Documents.ColorSpaces;
using System;
using System.IO;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Pdf.Text.CMap;
using GrapeCity.Documents.Common;
using System.IO.Compression;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Predefined CMap table.
    /// </summary>
    internal class PredefinedCMap : CMapTable
    {
        /// <summary>
        /// Reads three sections into map, each led by a count: single key/value pairs, ranges whose
        /// values climb with the key, and ranges followed by one value per key. For a range with
        /// start 0x20, length 3 and value 1, keys 0x20, 0x21 and 0x22 map to 1, 2 and 3. Later
        /// entries overwrite earlier ones with the same key, and a zero count skips its section.
        /// </summary>
        private static void ReadCodeMap(GcBinaryReader reader, Dictionary<uint, uint> map)
        {
            int count = reader.Read7BitEncodedInt();
            for (int i = 0; i < count; ++i)
            {
                int key = reader.Read7BitEncodedInt();
                int value = reader.Read7BitEncodedInt();
                map[(uint)key] = (uint)value;
            }

            count = reader.Read7BitEncodedInt();
            for (int i = 0; i < count; ++i)
            {
                int start = reader.Read7BitEncodedInt();
                int len = reader.Read7BitEncodedInt();
                int value = reader.Read7BitEncodedInt();
                for (int j = 0; j < len; ++j)
                {
                    map[(uint)(start + j)] = (uint)(value + j);
                }
            }

            count = reader.Read7BitEncodedInt();
            for (int i = 0; i < count; ++i)
            {
                int start = reader.Read7BitEncodedInt();
                int len = reader.Read7BitEncodedInt();
                for (int j = 0; j < len; ++j)
                {
                    // Each key in this range reads its own value, so len values follow the start
                    // and length in the stream.
                    map[(uint)(start + j)] = (uint)reader.Read7BitEncodedInt();
                }
            }
        }

        #region CMapTable

        /// <summary>
        /// Fills the four slots of r. When name finds a table through CMapTable.a, each slot
        /// becomes a fresh copy of that table's slot with the matching entries of tables laid over
        /// it, so on a clashing key the entry from tables wins. Otherwise the given tables are
        /// stored as they are, and any null array or null slot gets an empty table, so every slot
        /// is non-null afterward.
        /// </summary>
        private void InitTables(PdfName name, b[] tables)
        {
            CMapTable builtIn = null;
            if (name != null)
            {
                builtIn = CMapTable.a(name);
            }
            if (builtIn != null)
            {
                for (int i = 0; i < 4; ++i)
                {
                    b table = new b();
                    builtIn.CopyTable(i, table);
                    if (tables != null)
                    {
                        var extra = tables[i];
                        if (extra != null)
                        {
                            foreach (var kv in extra.auh)
                            {
                                table.auh[kv.Key] = kv.Value;
                            }
                            foreach (var kv in extra.aui)
                            {
                                table.aui[kv.Key] = kv.Value;
                            }
                            foreach (var kv in extra.auj)
                            {
                                table.auj[kv.Key] = kv.Value;
                            }
                        }
                    }
                    this.r[i] = table;
                }
            }
            else
            {
                if (tables != null)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        var table = tables[i];
                        if (table != null)
                        {
                            this.r[i] = table;
                        }
                        else
                        {
                            this.r[i] = new b();
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        this.r[i] = new b();
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether only one of the four tables has auh or aui entries; auj is not looked at.
        /// If so, aup is that table and i is its code width in bytes, so slot 2 gives width 3. A
        /// second non-empty table clears both and ends the search, and TryReadCode then falls back
        /// to trying widths one by one.
        /// </summary>
        private void DetectSingleTable()
        {
            this.aup = null;
            for (int i = 0; i < 4; ++i)
            {
                b bt = this.r[i];
                if (bt.auh.Count > 0
                    || bt.aui.Count > 0)
                {
                    if (this.aup == null)
                    {
                        this.aup = bt;
                        this.i = 1 + i;
                    }
                    else
                    {
                        this.aup = null;
                        this.i = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Passes this map's table at index to table.auk; InitTables uses this on a base map to
        /// seed its own slots.
        /// </summary>
        internal override void CopyTable(int index, b table)
        {
            table.auk(this.r[index]);
        }

        /// <summary>
        /// Reads the next code from str at index and, on success, moves index past the bytes it
        /// used.
        /// </summary>
        internal override bool TryReadCode(PdfString str, ref int index, out uint code)
        {
            if (this.aup != null)
            {
                // With one table in use, codes are read as fixed-width big-endian values, and c
                // stops the loop so the last read still fits. A position whose code is in neither
                // map is passed over and the next width-aligned position is tried: width 2 over
                // six bytes starting at 0 reads at 0, 2 and 4.
                int c = str.Count - this.i + 1;
                for (int i = index; i < c; i += this.i)
                {
                    code = (uint)GeneralHelpers.ReadBigEndianFromArray(str.awt, i, this.i);
                    if (this.aup.auh.ContainsKey(code)
                        || this.aup.aui.ContainsKey(code))
                    {
                        index = i + this.i;
                        return true;
                    }
                }
            }
            else
            {
                code = 0;
                // Otherwise bytes are added one at a time, and after k bytes the code is looked up
                // in the table for width k, so the shortest match wins. Bytes 0x81 0x40 are tried
                // as 0x81 in slot 0 and then as 0x8140 in slot 1. The loop stops after four bytes
                // or at the end of str.
                for (int i = 0; i < 4 && index + i < str.Count; ++i)
                {
                    code <<= 8;
                    code |= str[index + i];
                    b bt = this.r[i];
                    if (bt.auh.ContainsKey(code)
                        || bt.aui.ContainsKey(code))
                    {
                        index = index + 1 + i;
                        return true;
                    }
                }
            }
            // On no match, code is zero and index is left as it was.
            code = 0;
            return false;
        }

        /// <summary>
        /// Finds a code for value by scanning the tables from one-byte to four-byte codes. Each
        /// table's auh strings are checked first; then, for a one-character value, its aui numbers
        /// are compared with that character's code. cmapIndex is the width of the table that
        /// matched, the first hit in dictionary order wins, and each call walks the maps linearly.
        /// </summary>
        internal override bool TryEncode(string value, out uint code, out int cmapIndex)
        {
            for (int i = 0; i < 4; ++i)
            {
                var bt = this.r[i];
                foreach (var pair in bt.auh)
                {
                    if (pair.Value == value)
                    {
                        code = pair.Key;
                        cmapIndex = i + 1;
                        return true;
                    }
                }
                if (value.Length == 1)
                {
                    uint c = value[0];
                    foreach (var pair in bt.aui)
                    {
                        if (pair.Value == c)
                        {
                            code = pair.Key;
                            cmapIndex = 1 + i;
                            return true;
                        }
                    }
                }
            }
            code = 0;
            cmapIndex = 0;
            return false;
        }

        /// <summary>
        /// For each width, keeps only the low bytes of code: 0xFF for slot 0, 0xFFFF for slot 1,
        /// and so on. It looks the result up in auh and then in aui, and an aui hit becomes a
        /// one-character string. Higher bytes are dropped, so code 0x1234 is first looked up as
        /// 0x34 in slot 0.
        /// </summary>
        internal override bool TryDecode(uint code, out string value)
        {
            uint bitmask = 255;
            for (int i = 0; i < 4; ++i)
            {
                var bt = this.r[i];
                var localCode = code & bitmask;
                if (bt.auh.TryGetValue(localCode, out value))
                {
                    return true;
                }
                if (bt.aui.TryGetValue(localCode, out uint c))
                {
                    value = new string((char)c, 1);
                    return true;
                }
                // Widens the mask by one byte, so 0xFF becomes 0xFFFF.
                bitmask <<= 8;
                bitmask |= 255;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Unlike TryDecode, a table is searched only when code fits in its width. Code 0x1234
        /// skips slot 0, since 0x34 differs from it, and is then looked up in the aui of slot 1 and
        /// of the wider slots.
        /// </summary>
        internal override bool TryGetCid(uint code, out uint value)
        {
            uint bitmask = 255;
            for (int i = 0; i < 4; ++i)
            {
                var bt = this.r[i];
                var localCode = code & bitmask;
                if (localCode == code
                    && bt.aui.TryGetValue(localCode, out value))
                {
                    return true;
                }
                bitmask <<= 8;
                bitmask |= 255;
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Does a reverse aui lookup: returns the first code, from the narrowest table up, whose
        /// number equals value, with cmapIndex as that table's width in bytes.
        /// </summary>
        internal override bool TryGetCharCode(uint value, out uint code, out int cmapIndex)
        {
            for (int i = 0; i < 4; ++i)
            {
                var bt = this.r[i];
                foreach (var pair in bt.aui)
                {
                    if (pair.Value == value)
                    {
                        code = pair.Key;
                        cmapIndex = i + 1;
                        return true;
                    }
                }
            }
            code = 0;
            cmapIndex = 0;
            return false;
        }

        internal override DictSyntaxType SyntaxType => this.auq;
        internal override PdfDict Dict => this.o;

        internal override string Ordering => this.q;

        internal override string Registry => this.p;
        #endregion




        #region private
        /// <summary>
        /// Builds an empty map with the given name, type and syntax, taking Registry and Ordering
        /// from dict. The four tables start empty, DetectSingleTable is not run, and l stays unset,
        /// so Vertical is false.
        /// </summary>
        internal static CMapTable Create(PdfName name, PdfNumber cmapType, DictSyntaxType syntaxType, PdfDict dict)
        {
            var cmap = new PredefinedCMap();
            cmap.n = name;
            cmap.auf = name;
            cmap.m = cmapType;
            cmap.auq = syntaxType;

            cmap.o = dict;

            cmap.p = cmap.o.GetString(PdfName.Std.Registry);
            cmap.q = cmap.o.GetString(PdfName.Std.Ordering);

            for (int i = 0; i < 4; ++i)
            {
                cmap.r[i] = new b();
            }

            return cmap;
        }


        /// <summary>
        /// Reads the compact binary form in this order: name, base table name, optional syntax, two
        /// optional numbers, then a flag or the Registry, Ordering and Supplement values, then the
        /// entries of the four tables. The fields carry no tags, so they must be read in exactly
        /// this order.
        /// </summary>
        internal static PredefinedCMap Load(Stream stream, bool compressed = false)
        {
            Stream input = stream;
            MemoryStream buffer = null;
            try
            {
                // When compressed, the data is inflated into a memory buffer first. DeflateStream
                // is told to leave the caller's stream open, and the finally block disposes only
                // the buffer.
                if (compressed)
                {
                    using (var s = new DeflateStream(input, CompressionMode.Decompress, true))
                    {
                        buffer = new MemoryStream();
                        BitFlags.bn(s, buffer, false);
                        // Rewinds the buffer so reading starts at its first byte.
                        buffer.Seek(0, SeekOrigin.Begin);
                    }
                    input = buffer;
                }
                PredefinedCMap ret = new PredefinedCMap();
                using (GcBinaryReader reader = new GcBinaryReader(input, Encoding.UTF8, true))
                {
                    ret.auf = PdfName.GetOrCreate(reader.ReadNullableString());
                    ret.n = ret.auf;

                    string tableName = reader.ReadNullableString();
                    // Base tables are set up before any entries are read, so entries from the
                    // stream overwrite base entries that share a key.
                    ret.InitTables(PdfName.GetOrCreate(tableName), null);
                    var syntax = reader.ReadNullableEnum<DictSyntaxType>();
                    if (syntax != null)
                    {
                        ret.auq = syntax.Value;
                    }
                    // Two optional integers follow: the first is stored in m and the second in l,
                    // and a null keeps the field null.
                    var wm = reader.ReadNullableInt();
                    ret.m = wm == null ? null : new PdfNumber(wm.Value);
                    wm = reader.ReadNullableInt();
                    ret.l = wm == null ? null : new PdfNumber(wm.Value);

                    // A true flag means there is no dictionary. Otherwise Registry, Ordering and a
                    // 32-bit Supplement are read and packed into a new dictionary stored in o.
                    var flag = reader.ReadBoolean();
                    if (flag)
                    {
                        ret.o = null;
                    }
                    else
                    {
                        ret.p = reader.ReadNullableString();
                        ret.q = reader.ReadNullableString();
                        var part = reader.ReadInt32();
                        var op = new PdfDict();
                        op.SetString(PdfName.Std.Registry, ret.p);
                        op.SetString(PdfName.Std.Ordering, ret.q);
                        op.SetInt(PdfName.Std.Supplement, part);
                        ret.o = op;
                    }

                    // For each width in turn, auh is read in three sections: single code and
                    // byte-string pairs, ranges that share one starting byte string, and ranges
                    // with one byte string per code.
                    for (int i = 0; i < 4; ++i)
                    {
                        var table = ret.r[i];
                        int count = reader.Read7BitEncodedInt();
                        for (int j = 0; j < count; ++j)
                        {
                            int key = reader.Read7BitEncodedInt();
                            var bytes = ReadBytes(reader);
                            table.auh[(uint)key] = GeneralHelpers.BytesToString(bytes);
                        }

                        count = reader.Read7BitEncodedInt();
                        for (int j = 0; j < count; ++j)
                        {
                            int key = reader.Read7BitEncodedInt();
                            int len = reader.Read7BitEncodedInt();
                            var bytes = ReadBytes(reader);
                            for (int c = 0; c < len; ++c)
                            {
                                table.auh[(uint)(key + c)] = GeneralHelpers.BytesToString(bytes);
                                // Adds one to the byte string as a big-endian counter, carrying
                                // into the next byte on wraparound. {0x00, 0xFF} becomes {0x01,
                                // 0x00}, so consecutive codes get consecutive strings.
                                for (int k = bytes.Length - 1; k >= 0; --k)
                                {
                                    ++bytes[k];
                                    if (bytes[k] != 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        count = reader.Read7BitEncodedInt();
                        for (int j = 0; j < count; ++j)
                        {
                            int key = reader.Read7BitEncodedInt();
                            int len = reader.Read7BitEncodedInt();
                            for (int c = 0; c < len; ++c)
                            {
                                var bytes = ReadBytes(reader);
                                table.auh[(uint)(key + c)] = GeneralHelpers.BytesToString(bytes);
                            }
                        }
                    }

                    // All four aui maps are read before any auj map, matching the stream's layout.
                    for (int i = 0; i < 4; ++i)
                    {
                        var table = ret.r[i];
                        ReadCodeMap(reader, table.aui);
                    }

                    for (int i = 0; i < 4; ++i)
                    {
                        var table = ret.r[i];
                        ReadCodeMap(reader, table.auj);
                    }
                }
                // Runs after all entries are in, since it checks which tables are non-empty.
                ret.DetectSingleTable();
                return ret;
            }
            finally
            {
                buffer?.Dispose();
            }
        }

        /// <summary>
        /// Holds a set of codes and a list of start, end and value entries. In Save, codes held in
        /// Codes are left out of the auh mappings that are written.
        /// </summary>
        private class RangeBucket
        {
            public HashSet<uint> Codes;
            public List<RangeEntry> Entries;

            public RangeBucket()
            {
                this.Codes = new HashSet<uint>();
                this.Entries = new List<RangeEntry>();
            }

            public class RangeEntry
            {
                public uint Start;
                public uint End;
                public ushort Value;

                public RangeEntry(uint start, uint end, ushort value)
                {
                    this.Start = start;
                    this.End = end;
                    this.Value = value;
                }
            }
        }

        /// <summary>
        /// Compares the name fields, syntax, the l, m, n and o values, Registry and Ordering, then
        /// each pair of tables through a. It stops at the first difference.
        /// </summary>
        internal bool ContentEquals(PredefinedCMap other)
        {
            if (!auf.IsContentEqual(other.auf))
            {
                return false;
            }
            if (auq != other.auq)
            {
                return false;
            }
            if (!l.IsContentEqual(other.l))
            {
                return false;
            }
            if (!m.IsContentEqual(other.m))
            {
                return false;
            }
            if (!n.IsContentEqual(other.n))
            {
                return false;
            }
            if (!o.IsContentEqual(other.o))
            {
                return false;
            }
            if (p != other.p)
            {
                return false;
            }
            if (q != other.q)
            {
                return false;
            }

            for (int i = 0; i < 4; ++i)
            {
                var mine = r[i];
                var theirs = other.r[i];
                if (!mine.a(theirs))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Properties
        public override bool IsPredefined => true;
        public override bool Vertical
        {
            get
            {
                // Only a number equal to 1 in l makes the map vertical; a missing or different
                // value gives false.
                var v = this.l as IPdfNumber;
                return v != null && v.AsInt() == 1;
            }
        }
        #endregion

        #region Save

        /// <summary>
        /// Writes the map as CMap text: the header fields, the lists returned by each table's c,
        /// then the auh, aui and auj entries, and finally the closing. Each block is written only
        /// when its total count over the four tables is above zero.
        /// </summary>
        public override void Save(System.IO.Stream a)
        {
            CMapStreamWriter writer = new CMapStreamWriter(a);
            writer.WriteCMapBody(n, o, this.SyntaxType, m, l);
            // f totals the entries of the non-null lists, so one count covers all four widths.
            var e = new List<CMapPair>[4];
            int f = 0;
            for (int i = 0; i < 4; ++i)
            {
                e[i] = r[i].c();
                if (e[i] != null)
                {
                    f += e[i].Count;
                }
            }
            if (f > 0)
            {
                writer.WriteCodeMappings(e, f);
            }

            f = 0;
            for (int i = 0; i < 4; ++i)
            {
                f += r[i].auh.Count;
            }

            if (f > 0)
            {
                var combines = new List<KeyValuePair<uint, string>>[4];
                var singled = new RangeBucket[4];
                int singleCount = 0;
                for (int i = 0; i < 4; ++i)
                {
                    var map = r[i];
                    // Each table's entries are sorted by code so they are written in ascending
                    // order.
                    var list = map.auh.ToList();
                    list.Sort((a1, b1) => (int)(a1.Key - b1.Key));
                    combines[i] = list;

                }


                for (int i = 0; i < 4; ++i)
                {
                    singled[i] = new RangeBucket();
                }

                // The count written here has to match the mappings written below, which leave out
                // codes held in singled.
                if (f - singleCount > 0)
                {
                    writer.WriteCountAndKeyword(CMapOperators.ak, f - singleCount);
                    var t = new StringBuilder();
                    for (int i = 0; i < 4; ++i)
                    {
                        var list = combines[i];
                        var sg = singled[i];
                        // Codes are written in hex with two digits per byte of the table's width:
                        // slot 0 uses X2 and slot 1 uses X4, so code 0x41 in slot 1 prints as
                        // 0041.
                        string format = $"X{(i + 1) * 2}";
                        foreach (var pair in list)
                        {
                            if (!sg.Codes.Contains(pair.Key))
                            {
                                writer.WriteUnicodeMapping(pair.Key, format, pair.Value, t);
                            }
                        }
                    }
                    writer.WriteKeyword(CMapOperators.al);
                }
            }

            // write cid char
            f = 0;
            for (int i = 0; i < r.Length; ++i)
            {
                f += r[i].aui.Count;
            }
            if (f > 0)
            {
                writer.WriteCountAndKeyword(CMapOperators.am, f);
                for (int i = 0; i < r.Length; ++i)
                {
                    var list = r[i].aui.ToList();
                    list.Sort((a1, b1) => (int)(a1.Key - b1.Key));
                    string format = $"X{(i + 1) * 2}";
                    foreach (var pair in list)
                    {
                        // Each line pairs the hex code with the decimal number from aui.
                        writer.WriteLine($"<{pair.Key.ToString(format)}> {pair.Value}");
                    }
                }
                writer.WriteKeyword(CMapOperators.an);
            }

            f = 0;
            for (int i = 0; i < r.Length; ++i)
            {
                f += r[i].auj.Count;
            }
            if (f > 0)
            {
                // auj entries are written the same way as aui, enclosed by the aq and ar
                // operators.
                writer.WriteCountAndKeyword(CMapOperators.aq, f);
                for (int i = 0; i < r.Length; ++i)
                {
                    var list = r[i].auj.ToList();
                    list.Sort((a1, b1) => (int)(a1.Key - b1.Key));
                    string format = $"X{(i + 1) * 2}";
                    foreach (var pair in list)
                    {
                        writer.WriteLine($"<{pair.Key.ToString(format)}> {pair.Value}");
                    }
                }
                writer.WriteKeyword(CMapOperators.ar);
            }

            writer.WriteEndCMap();

        }



        /// <summary>
        /// Parses a CMap stream with bz, calling k before its fields are read. The parsed name goes
        /// to n and its Name to auf, and Registry and Ordering come from the dictionary when there
        /// is one. The parsed tables are laid over any base table named by aty before
        /// DetectSingleTable runs.
        /// </summary>
        public static PredefinedCMap ReadFrom(Stream stream)
        {
            bz parser = new bz(stream);
            parser.k();
            PredefinedCMap ret = new PredefinedCMap();
            ret.auq = parser.atw;
            ret.n = parser.atx;
            ret.auf = (ret.n as IPdfName)?.Name;
            ret.o = parser.atz;
            if (ret.o != null)
            {
                ret.p = parser.atz.GetString(PdfName.Std.Registry);
                ret.q = parser.atz.GetString(PdfName.Std.Ordering);
            }
            ret.m = parser.aua;
            ret.l = parser.aub;
            ret.InitTables((parser.aty as IPdfName)?.Name, parser.auc);
            ret.DetectSingleTable();
            return ret;
        }

        #endregion
        #region Constructors

        /// <summary>
        /// The four slots stay null until InitTables or Create fills them, so lookups need one of
        /// those to run first.
        /// </summary>
        public PredefinedCMap()
        {
            this.r = new b[4];
        }
        #endregion

        /// <summary>
        /// Reads a 7-bit encoded length and then that many bytes; a zero length gives an empty
        /// array.
        /// </summary>
        internal static byte[] ReadBytes(GcBinaryReader reader)
        {
            int length = reader.Read7BitEncodedInt();
            byte[] bytes = new byte[length];
            reader.Read(bytes, 0, length);
            return bytes;
        }
    }
}
