/*
 * Parses a Type 1 font program into glyph outlines. The constructor first splits the input into a
 * cleartext part and an encrypted part. That split uses PFB segments, or for PFA and PDF data a
 * length or the 'eexec' keyword, with optional hex decoding. It then reads FontName, FontMatrix
 * and any custom encoding from the clear text, decrypts the private part, and collects Subrs and
 * CharStrings. Finally it interprets every charstring into move, line and cubic commands with an
 * advance and bounds. ReadPrivate must run before the Interpret loop, because callsubr reads the
 * subroutines it stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// A PostScript Type 1 font program (PFB, PFA, or the two parts of a PDF FontFile): its
    /// name, font matrix, encoding and glyphs, whose outlines are decoded from the charstrings.
    /// </summary>
    public class Type1Font
    {
        /// <summary>One glyph: its name, advance, bounds and outline.</summary>
        public sealed class Glyph
        {
            /// <summary>
            /// The name as written after the slash in CharStrings; a repeated name gets its own
            /// Glyph, but GetGlyphIndex finds only the first.
            /// </summary>
            internal readonly string Name;
            /// <summary>
            /// The charstring bytes, already decrypted with their lenIV leading bytes dropped; the
            /// constructor runs Interpret on each one once.
            /// </summary>
            internal readonly byte[] Program;
            /// <summary>The bounds: left, bottom, right, top, in glyph units.</summary>
            internal float Left, Bottom, Right, Top;
            /// <summary>
            /// The advance set by hsbw or sbw, in glyph units; it stays 0 if the program never sets
            /// it.
            /// </summary>
            internal float Width;
            /// <summary>
            /// Absolute points in glyph units with the side bearing included, filled by Interpret
            /// during construction.
            /// </summary>
            internal CharStringCommand[] _outlines;

            internal Glyph(string name, byte[] program)
            {
                Name = name;
                Program = program;
            }

            /// <summary>The glyph's outline.</summary>
            public CharStringCommand[] Outlines => _outlines;

            public string GlyphName => Name;

            public float AdvanceWidth => Width;
        }

        /// <summary>The glyphs, in the order of the font's CharStrings.</summary>
        internal Glyph[] Glyphs;

        /// <summary>The horizontal factor from glyph units to ems (FontMatrix[0]).</summary>
        internal float ScaleX = 0.001f;

        /// <summary>
        /// FontMatrix[3]; it keeps 0.001 when the matrix has fewer than four numbers.
        /// </summary>
        readonly float _scaleY = 0.001f;
        /// <summary>
        /// Maps a glyph name to the index of its first glyph in Glyphs, compared ordinally.
        /// </summary>
        readonly Dictionary<string, int> _byName = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// One slot per code 0 to 255, filled only from "dup" entries; slots no entry names stay
        /// null.
        /// </summary>
        readonly string[] _encoding = new string[256];
        /// <summary>
        /// Decrypted subroutines at their own index; gaps hold null, and Run returns at once on
        /// null, so calling a missing subr does nothing.
        /// </summary>
        readonly List<byte[]> _subrs = new List<byte[]>();

        /// <summary>Reads a font from PFB or PFA data.</summary>
        public Type1Font(byte[] data) : this(data, -1, -1)
        {
        }

        /// <summary>
        /// Reads a font from the data of a PDF FontFile: <paramref name="length1"/> bytes of clear
        /// text followed by <paramref name="length2"/> bytes of encrypted binary (-1: found by the
        /// 'eexec' keyword).
        /// </summary>
        public Type1Font(byte[] data, int length1, int length2)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            byte[] clear, encrypted;
            // PFB data starts with a 0x80 marker and segment type 1 (ASCII); anything else is
            // taken as PFA or PDF FontFile data.
            if (data.Length > 6 && data[0] == 0x80 && data[1] == 1)
                SplitPfb(data, out clear, out encrypted);
            else
                SplitPlain(data, length1, length2, out clear, out encrypted);

            // Latin1 maps every byte to one char, so string positions equal byte offsets; the same
            // property lets ReadPrivate index the binary data with positions found in its text.
            var clearText = Encoding.Latin1.GetString(clear);
            FontName = ReadName(clearText, "/FontName");
            var matrix = ReadNumbers(clearText, "/FontMatrix");
            // For example [0.001 0 0 0.001 0 0] gives 0.001 for both axes; a shorter matrix leaves
            // the defaults.
            if (matrix.Count >= 4)
            {
                ScaleX = (float)matrix[0];
                _scaleY = (float)matrix[3];
            }
            ReadEncoding(clearText);

            // The private part uses the eexec key, and its first four decrypted bytes are random,
            // so they are dropped.
            var priv = Decrypt(encrypted, 55665, 4);
            ReadPrivate(priv);
            for (int i = 0; i < Glyphs.Length; i++)
                Interpret(Glyphs[i]);
        }

        public string FontName { get; }

        public float CharSpaceToEmX => ScaleX;

        public float CharSpaceToEmY => _scaleY;

        /// <summary>The glyphs by index.</summary>
        public Glyph[] CharStrings => Glyphs;

        /// <summary>The glyph of the name, or -1.</summary>
        public int GetGlyphIndex(string glyphName) => glyphName != null && _byName.TryGetValue(glyphName, out var i) ? i : -1;

        /// <summary>The glyph name the font's built-in encoding gives the code, or null.</summary>
        public string GetEncodedName(int code) => code >= 0 && code < 256 ? _encoding[code] : null;

        #region reading
        /// <summary>
        /// Each segment has a header of 0x80, a type byte and a four-byte little-endian length; for
        /// example 80 01 10 00 00 00 is a 16-byte ASCII segment. The loop stops at type 3 or at any
        /// byte that is not 0x80.
        /// </summary>
        static void SplitPfb(byte[] data, out byte[] clear, out byte[] encrypted)
        {
            var c = new MemoryStream();
            var e = new MemoryStream();
            int pos = 0;
            while (pos + 6 <= data.Length && data[pos] == 0x80 && data[pos + 1] != 3)
            {
                int type = data[pos + 1];
                int len = data[pos + 2] | data[pos + 3] << 8 | data[pos + 4] << 16 | data[pos + 5] << 24;
                pos += 6;
                // A length running past the data is cut, so a truncated file still copies what
                // remains.
                len = Math.Min(len, data.Length - pos);
                // Segments after the first binary one (the trailing zeros and cleartomark) are not needed.
                if (type == 1 && e.Length == 0)
                    c.Write(data, pos, len);
                else if (type == 2)
                    e.Write(data, pos, len);
                pos += len;
            }
            clear = c.ToArray();
            encrypted = e.ToArray();
        }

        static void SplitPlain(byte[] data, int length1, int length2, out byte[] clear, out byte[] encrypted)
        {
            int split = length1;
            // A Length1 outside 1 to data.Length is ignored, and the split is placed right after
            // the 'eexec' keyword instead.
            if (split <= 0 || split > data.Length)
            {
                var text = Encoding.Latin1.GetString(data);
                int k = text.IndexOf("eexec", StringComparison.Ordinal);
                if (k < 0)
                    throw new InvalidDataException("The Type 1 font has no encrypted part.");
                split = k + 5;
            }
            // Whitespace after 'eexec' is not part of the encrypted data.
            while (split < data.Length && (data[split] == '\r' || data[split] == '\n' || data[split] == ' ' || data[split] == '\t'))
                split++;
            clear = new byte[split];
            Buffer.BlockCopy(data, 0, clear, 0, split);
            // A Length2 of 0 or less takes everything after the split; a positive one is clamped
            // to what is left.
            int len = length2 > 0 ? Math.Min(length2, data.Length - split) : data.Length - split;
            encrypted = new byte[len];
            Buffer.BlockCopy(data, split, encrypted, 0, len);
            // PFA stores the encrypted part as hex text; only its first four bytes are checked to
            // tell hex from binary.
            if (IsHex(encrypted))
                encrypted = FromHex(encrypted);
        }

        /// <summary>
        /// Returns true only for data of at least four bytes whose first four bytes are hex digits.
        /// </summary>
        static bool IsHex(byte[] d)
        {
            for (int i = 0; i < Math.Min(4, d.Length); i++)
                if (!Uri.IsHexDigit((char)d[i]))
                    return false;
            return d.Length >= 4;
        }

        /// <summary>
        /// Bytes that are not hex digits, such as line breaks, are skipped, and an odd trailing
        /// digit is dropped; for example "4A 0\n3" gives 0x4A, 0x03.
        /// </summary>
        static byte[] FromHex(byte[] d)
        {
            var r = new List<byte>(d.Length / 2);
            int hi = -1;
            foreach (var b in d)
            {
                int v = b >= '0' && b <= '9' ? b - '0' : b >= 'a' && b <= 'f' ? b - 'a' + 10 : b >= 'A' && b <= 'F' ? b - 'A' + 10 : -1;
                if (v < 0)
                    continue;
                if (hi < 0)
                    hi = v;
                else
                {
                    r.Add((byte)(hi << 4 | v));
                    hi = -1;
                }
            }
            return r.ToArray();
        }

        /// <summary>Type 1 decryption (eexec with key 55665, charstrings with 4330); drops the first <paramref name="skip"/> bytes.</summary>
        static byte[] Decrypt(byte[] d, int key, int skip)
        {
            // r is the running key. Each step depends on the previous cipher byte, so decryption
            // has to go through the skipped bytes too, in order from the start.
            int r = key;
            // Input no longer than skip gives an empty array.
            var outp = new byte[Math.Max(0, d.Length - skip)];
            for (int i = 0; i < d.Length; i++)
            {
                int c = d[i];
                int p = c ^ (r >> 8);
                r = ((c + r) * 52845 + 22719) & 0xFFFF;
                if (i >= skip)
                    outp[i - skip] = (byte)p;
            }
            return outp;
        }

        /// <summary>
        /// Finds the key, then the first '/' after it, and returns the name up to whitespace or a
        /// delimiter; for example "/FontName /Times-Roman def" gives "Times-Roman". Returns null
        /// when the key or a slash is missing.
        /// </summary>
        static string ReadName(string text, string key)
        {
            int k = text.IndexOf(key, StringComparison.Ordinal);
            if (k < 0)
                return null;
            int p = text.IndexOf('/', k + key.Length);
            if (p < 0)
                return null;
            int e = p + 1;
            while (e < text.Length && !char.IsWhiteSpace(text[e]) && "/[]{}()<>".IndexOf(text[e]) < 0)
                e++;
            return text.Substring(p + 1, e - p - 1);
        }

        /// <summary>
        /// Takes the first '[' or '{' after the key and stops at the first closing bracket after
        /// it, so nested brackets are not handled. Tokens that don't parse as invariant-culture
        /// doubles are skipped, and the result is empty when the key or either bracket is missing.
        /// </summary>
        static List<double> ReadNumbers(string text, string key)
        {
            var r = new List<double>();
            int k = text.IndexOf(key, StringComparison.Ordinal);
            if (k < 0)
                return r;
            int open = text.IndexOfAny(new[] { '[', '{' }, k);
            int close = open >= 0 ? text.IndexOfAny(new[] { ']', '}' }, open) : -1;
            if (close < 0)
                return r;
            foreach (var tok in text.Substring(open + 1, close - open - 1).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (double.TryParse(tok, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                    r.Add(v);
            return r;
        }

        /// <summary>
        /// Scans from /Encoding to "readonly def", or to the end of the text. Each "dup code /name"
        /// sets that code's slot, and a later entry for the same code overwrites an earlier one. An
        /// encoding with no "dup" entries leaves every slot null.
        /// </summary>
        void ReadEncoding(string text)
        {
            int k = text.IndexOf("/Encoding", StringComparison.Ordinal);
            if (k < 0)
                return;
            // "dup <code> /<name> put" entries of a custom encoding.
            int end = text.IndexOf("readonly def", k, StringComparison.Ordinal);
            if (end < 0)
                end = text.Length;
            int p = k;
            while ((p = text.IndexOf("dup ", p, end - p, StringComparison.Ordinal)) >= 0)
            {
                p += 4;
                // The code is the text up to the next space, and the name starts at the next
                // slash; a slash past the end marker ends the scan.
                int sp = text.IndexOf(' ', p);
                int slash = text.IndexOf('/', p);
                if (sp < 0 || slash < 0 || slash > end)
                    break;
                // Codes that don't parse or fall outside 0 to 255 are skipped.
                if (int.TryParse(text.Substring(p, sp - p), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code) && code >= 0 && code < 256)
                {
                    int e = slash + 1;
                    while (e < text.Length && !char.IsWhiteSpace(text[e]))
                        e++;
                    _encoding[code] = text.Substring(slash + 1, e - slash - 1);
                }
            }
        }

        void ReadPrivate(byte[] priv)
        {
            var text = Encoding.Latin1.GetString(priv);
            // Charstrings start with 4 random bytes unless /lenIV gives another count in the first
            // token within 16 characters after it.
            int lenIV = 4;
            int li = text.IndexOf("/lenIV", StringComparison.Ordinal);
            if (li >= 0)
            {
                var toks = text.Substring(li + 6, Math.Min(16, text.Length - li - 6)).Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (toks.Length > 0)
                    int.TryParse(toks[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out lenIV);
            }

            int subrs = text.IndexOf("/Subrs", StringComparison.Ordinal);
            int chars = text.IndexOf("/CharStrings", StringComparison.Ordinal);
            if (chars < 0)
                throw new InvalidDataException("The Type 1 font has no CharStrings.");
            // Subrs are read only when they come before /CharStrings; each "dup index length RD"
            // entry is read until no "dup" is left before /CharStrings.
            if (subrs >= 0 && subrs < chars)
            {
                int p = subrs;
                while (true)
                {
                    int dup = text.IndexOf("dup ", p, chars - p, StringComparison.Ordinal);
                    if (dup < 0)
                        break;
                    if (!ReadBinaryToken(priv, text, dup + 4, out int index, out byte[] bin, out p))
                        break;
                    // Pads with nulls so each subroutine lands at its own index, even when the
                    // entries are out of order or have gaps.
                    while (_subrs.Count <= index)
                        _subrs.Add(null);
                    _subrs[index] = Decrypt(bin, 4330, lenIV);
                }
            }

            // Each slash starts a glyph name followed by "length RD bytes". The search resumes
            // after each binary block, so slashes inside the binary data are never taken as names.
            var glyphs = new List<Glyph>();
            int q = chars;
            while (true)
            {
                int slash = text.IndexOf('/', q + 1);
                if (slash < 0)
                    break;
                int e = slash + 1;
                while (e < text.Length && !char.IsWhiteSpace(text[e]))
                    e++;
                string name = text.Substring(slash + 1, e - slash - 1);
                // Before the first glyph, a slash without a binary token after it is skipped;
                // after glyphs have been found, the first such slash ends the dictionary.
                if (!ReadBinaryToken(priv, text, e, out _, out byte[] bin, out q))
                {
                    if (glyphs.Count > 0)
                        break;
                    q = e;
                    continue;
                }
                if (!_byName.ContainsKey(name))
                    _byName[name] = glyphs.Count;
                glyphs.Add(new Glyph(name, Decrypt(bin, 4330, lenIV)));
            }
            Glyphs = glyphs.ToArray();
        }

        /// <summary>
        /// Reads "[index] length RD &lt;bytes&gt;" at <paramref name="pos"/>: the optional index
        /// (for Subrs), then the binary data; <paramref name="next"/> is the position after it.
        /// </summary>
        static bool ReadBinaryToken(byte[] data, string text, int pos, out int index, out byte[] bin, out int next)
        {
            index = -1;
            bin = null;
            next = pos;
            // Reads up to three unsigned integers. The last one is the length, and the first is
            // the index when there are more; "5 23 RD " gives index 5 and length 23, while "23 RD
            // " gives length 23 and index -1.
            var nums = new List<int>();
            int p = pos;
            while (p < text.Length && nums.Count < 3)
            {
                while (p < text.Length && char.IsWhiteSpace(text[p]))
                    p++;
                int s = p;
                while (p < text.Length && char.IsDigit(text[p]))
                    p++;
                if (p == s)
                    break;
                nums.Add(int.Parse(text.Substring(s, p - s), CultureInfo.InvariantCulture));
            }
            if (nums.Count == 0)
                return false;
            int len = nums[nums.Count - 1];
            if (nums.Count > 1)
                index = nums[0];
            while (p < text.Length && char.IsWhiteSpace(text[p]))
                p++;
            // The operator that reads the binary data: RD or -| (one space follows it).
            int op = p;
            while (p < text.Length && !char.IsWhiteSpace(text[p]))
                p++;
            // The operator must be two or three characters long, like RD or -|; anything else
            // means there is no binary token here.
            if (p - op < 2 || p - op > 3)
                return false;
            // Exactly one separator byte is skipped, because the binary data begins immediately
            // after it.
            p++;
            // The block must fit inside the data; otherwise the method fails and next stays at
            // pos.
            if (p + len > data.Length)
                return false;
            bin = new byte[len];
            Buffer.BlockCopy(data, p, bin, 0, len);
            next = p + len;
            return true;
        }
        #endregion

        #region charstrings
        /// <summary>
        /// Runs the glyph's program and then derives the bounds from the end points of all
        /// commands, moves included; a glyph with no commands keeps all four bounds at 0.
        /// </summary>
        void Interpret(Glyph glyph)
        {
            var st = new State();
            try
            {
                Run(glyph.Program, st, 0);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is InvalidDataException || e is ArgumentOutOfRangeException)
            {
                // A broken program keeps the outline decoded up to the fault.
            }
            glyph._outlines = st.Commands.ToArray();
            glyph.Width = st.Width;
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var c in glyph._outlines)
            {
                x0 = Math.Min(x0, c.EndX); x1 = Math.Max(x1, c.EndX);
                y0 = Math.Min(y0, c.EndY); y1 = Math.Max(y1, c.EndY);
            }
            if (glyph._outlines.Length > 0)
            {
                glyph.Left = x0; glyph.Bottom = y0; glyph.Right = x1; glyph.Top = y1;
            }
        }

        /// <summary>
        /// Interpreter state for one glyph. Stack holds up to 32 operands, and values beyond that
        /// are dropped. PsStack carries othersubr results to pop. X and Y are the absolute current
        /// point.
        /// </summary>
        sealed class State
        {
            internal readonly List<CharStringCommand> Commands = new List<CharStringCommand>();
            internal readonly double[] Stack = new double[32];
            internal int Sp;
            internal readonly Stack<double> PsStack = new Stack<double>();
            internal double X, Y;
            internal float Width;
            internal bool Flex;
            internal readonly List<(double x, double y)> FlexPoints = new List<(double, double)>();
            internal bool Done;
        }

        /// <summary>
        /// Decodes numbers and operators in turn. Most operators read their operands from the
        /// bottom of the stack, s[0] upward, and the stack is cleared after them. A depth above 10
        /// stops nested subroutine calls.
        /// </summary>
        void Run(byte[] code, State st, int depth)
        {
            if (code == null || depth > 10)
                return;
            int i = 0;
            while (i < code.Length && !st.Done)
            {
                int b = code[i++];
                if (b >= 32)
                {
                    double v;
                    // Numbers 32 to 246 encode b - 139, so 139 gives 0 and 32 gives -107. Bytes
                    // 247 to 250 add a second byte, so 247 0 gives 108. Bytes 251 to 254 give the
                    // negative of the same scheme, and 255 is followed by a four-byte big-endian
                    // integer.
                    if (b <= 246) v = b - 139;
                    else if (b <= 250) v = (b - 247) * 256 + code[i++] + 108;
                    else if (b <= 254) v = -(b - 251) * 256 - code[i++] - 108;
                    else { v = code[i] << 24 | code[i + 1] << 16 | code[i + 2] << 8 | code[i + 3]; i += 4; }
                    if (st.Sp < st.Stack.Length)
                        st.Stack[st.Sp++] = v;
                    continue;
                }
                var s = st.Stack;
                switch (b)
                {
                    // hsbw puts the current point at the left side bearing on the baseline and
                    // sets the advance.
                    case 13: // hsbw
                        st.X = s[0];
                        st.Y = 0;
                        st.Width = (float)s[1];
                        break;
                    case 21: Move(st, s[0], s[1]); break;
                    case 22: Move(st, s[0], 0); break;
                    case 4: Move(st, 0, s[0]); break;
                    case 5: Line(st, s[0], s[1]); break;
                    case 6: Line(st, s[0], 0); break;
                    case 7: Line(st, 0, s[0]); break;
                    case 8: Curve(st, s[0], s[1], s[2], s[3], s[4], s[5]); break;
                    // vhcurveto and hvcurveto are rrcurveto with the missing offsets set to 0.
                    case 30: Curve(st, 0, s[0], s[1], s[2], s[3], 0); break;
                    case 31: Curve(st, s[0], 0, s[1], s[2], 0, s[3]); break;
                    case 9: break; // closepath: contours are closed by the next move or the end
                    case 10: // callsubr
                    {
                        // The top operand is the subroutine number. continue skips the stack
                        // reset, so operands pushed before the call remain for the subroutine to
                        // use.
                        int idx = (int)s[--st.Sp];
                        if (idx >= 0 && idx < _subrs.Count)
                            Run(_subrs[idx], st, depth + 1);
                        continue;
                    }
                    // return ends only this level; the calling Run resumes after its callsubr.
                    case 11: return;
                    // endchar sets Done, which stops every nested level of Run.
                    case 14: st.Done = true; break;
                    case 1: case 3: break; // stems
                    case 12:
                    {
                        int b1 = code[i++];
                        switch (b1)
                        {
                            case 7: // sbw
                                st.X = s[0];
                                st.Y = s[1];
                                st.Width = (float)s[2];
                                break;
                            case 12: // div
                                // Replaces the top two operands with their quotient and keeps the
                                // stack; for example 7 2 div leaves 3.5.
                                s[st.Sp - 2] = s[st.Sp - 2] / s[st.Sp - 1];
                                st.Sp--;
                                continue;
                            case 16: // callothersubr
                            {
                                // The top operand is the othersubr number, below it the argument
                                // count, and below that the arguments in pushed order; "10 20 2 3
                                // callothersubr" calls 3 with [10, 20].
                                int other = (int)s[st.Sp - 1];
                                int nargs = (int)s[st.Sp - 2];
                                st.Sp -= 2;
                                var args = new double[nargs];
                                for (int k = nargs - 1; k >= 0; k--)
                                    args[k] = s[--st.Sp];
                                OtherSubr(st, other, args);
                                continue;
                            }
                            case 17: // pop
                                // pop moves the next PsStack value onto the operand stack, or 0 if
                                // PsStack is empty, and keeps the other operands.
                                if (st.Sp < st.Stack.Length)
                                    st.Stack[st.Sp++] = st.PsStack.Count > 0 ? st.PsStack.Pop() : 0;
                                continue;
                            case 33: // setcurrentpoint
                                st.X = s[0];
                                st.Y = s[1];
                                break;
                        }
                        break;
                    }
                }
                // Operators that reach here clear the operand stack, including unknown ones.
                st.Sp = 0;
            }
        }

        /// <summary>
        /// Between othersubr 1 and 0, rmoveto records points instead of moving. Ending the flex
        /// turns seven recorded points, a reference point and then six curve points, into two cubic
        /// curves. Every other number just returns its arguments for pop.
        /// </summary>
        void OtherSubr(State st, int other, double[] args)
        {
            switch (other)
            {
                case 1: // flex start
                    st.Flex = true;
                    st.FlexPoints.Clear();
                    break;
                case 0: // flex end: the reference point and six curve points were gathered
                    st.Flex = false;
                    if (st.FlexPoints.Count >= 7)
                    {
                        var pts = st.FlexPoints;
                        AddCurve(st, pts[1], pts[2], pts[3]);
                        AddCurve(st, pts[4], pts[5], pts[6]);
                    }
                    if (args.Length >= 3)
                    {
                        // Pushing args[2] and then args[1] makes two pops return args[1] then
                        // args[2], ready for the setcurrentpoint that follows.
                        st.PsStack.Push(args[2]);
                        st.PsStack.Push(args[1]);
                    }
                    break;
                case 3: // hint replacement: the subroutine number comes back through pop
                    if (args.Length > 0)
                        st.PsStack.Push(args[0]);
                    break;
                default:
                    // Other subroutines give their arguments back: pop returns the last one first.
                    for (int k = 0; k < args.Length; k++)
                        st.PsStack.Push(args[k]);
                    break;
            }
        }

        /// <summary>
        /// In flex mode the point is recorded for OtherSubr case 0 instead of being emitted as a
        /// move.
        /// </summary>
        static void Move(State st, double dx, double dy)
        {
            st.X += dx;
            st.Y += dy;
            if (st.Flex)
                st.FlexPoints.Add((st.X, st.Y));
            else
                st.Commands.Add(new MoveCommand((float)st.X, (float)st.Y));
        }

        static void Line(State st, double dx, double dy)
        {
            st.X += dx;
            st.Y += dy;
            st.Commands.Add(new LineCommand((float)st.X, (float)st.Y));
        }

        /// <summary>
        /// Each control point is offset from the one before; from (0,0), 10 0 10 10 0 10 gives
        /// (10,0), (20,10) and (20,20).
        /// </summary>
        static void Curve(State st, double dx1, double dy1, double dx2, double dy2, double dx3, double dy3)
        {
            double x1 = st.X + dx1, y1 = st.Y + dy1;
            double x2 = x1 + dx2, y2 = y1 + dy2;
            st.X = x2 + dx3;
            st.Y = y2 + dy3;
            st.Commands.Add(new CubicCurveCommand((float)x1, (float)y1, (float)x2, (float)y2, (float)st.X, (float)st.Y));
        }

        /// <summary>
        /// Takes absolute flex points and moves the current point to the last one, so later
        /// relative operators continue from the end of the flex.
        /// </summary>
        static void AddCurve(State st, (double x, double y) a, (double x, double y) b, (double x, double y) c)
        {
            st.Commands.Add(new CubicCurveCommand((float)a.x, (float)a.y, (float)b.x, (float)b.y, (float)c.x, (float)c.y));
            st.X = c.x;
            st.Y = c.y;
        }
        #endregion
    }
}
