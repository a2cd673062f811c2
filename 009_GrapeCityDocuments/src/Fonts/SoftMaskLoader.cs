/*
 * Parses PDF function dictionaries and evaluates them. Load checks Domain and Range, then
 * dispatches on FunctionType to a per-type Create that returns null on anything it cannot use;
 * Load then fills the shared Domain, Range and dictionary fields. Evaluation goes through
 * MaskTransferFunction, which clips inputs to Domain, calls the subclass's Evaluate and clips
 * outputs to Range. CreateLinear and CreateStitched build dictionaries in code and send them
 * through Load, so built and read functions take the same path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// A PDF function (PDF 1.7, 7.10) as tint transforms, shadings and soft mask transfer functions
    /// use it: sampled (type 0), exponential (2), stitching (3) or PostScript calculator (4).
    /// Inputs are clipped to Domain and outputs to Range.
    /// </summary>
    internal abstract class SoftMaskLoader : GrapeCity.Documents.Pdf.Wrappers.PdfDictWrapper
    {
        /// <summary>
        /// Pairs of min and max per input, then per output; set by Load only after the per-type
        /// Create succeeds. m_Range may stay null.
        /// </summary>
        private protected float[] m_Domain;
        private protected float[] m_Range;

        private protected SoftMaskLoader() : base(null)
        {
        }

        /// <summary>Gets the function's dictionary (or stream).</summary>
        internal IPdfDict PdfDict => m_PdfObject;

        /// <summary>Reads a function dictionary of a document (as the resource loaders take it); null when it is no valid function.</summary>
        internal static SoftMaskLoader Create(GrapeCity.Documents.Pdf.EldeRaDocument doc, IPdfDict dict) => Load(dict);

        /// <summary>Gets the samples of a sampled (type 0) function as stored after its filters; null for other functions.</summary>
        internal static byte[] GetSamples(IPdfDict dict) => (dict as PdfStreamObjectBase)?.GetData();

        /// <summary>
        /// Gets the evaluator giving the number of outputs (see <see cref="GetEvaluator"/>); for a sampled
        /// function of one input and one output, a table lookup, an <see cref="IdentityTransferFunction"/>.
        /// </summary>
        internal MaskTransferFunction GetFunction(int outputs)
        {
            // The IdentityTransferFunction is returned only when GetEvaluator succeeded, the
            // function is sampled, it has one input and one output is asked for. For example, a
            // type 2 function asked for one output gets the plain evaluator.
            var f = GetEvaluator(outputs);
            if (f != null && this is SampledFunction && InputCount() == 1 && outputs == 1)
                return new IdentityTransferFunction(this);
            return f;
        }

        /// <summary>A type 2 function of one input from one byte value (0..255) to another: C0 + x * (C1 - C0) on [0 1].</summary>
        internal static SoftMaskLoader CreateLinear(GrapeCity.Documents.Pdf.EldeRaDocument doc, byte from, byte to)
        {
            // For example, from 0 and to 255 give C0 [0], C1 [1] and N 1, so the function returns
            // its input unchanged.
            var dict = new PdfDict();
            dict.Set(PdfName.GetOrCreate("FunctionType"), new PdfNumber(2));
            dict.Set(PdfName.Std.Domain, new PdfArray(new IPdfObject[] { new PdfNumber(0), new PdfNumber(1) }));
            // Bytes are scaled to 0..1: from 51 gives 0.2.
            dict.Set(PdfName.GetOrCreate("C0"), new PdfArray(new IPdfObject[] { new PdfNumber(from / 255f) }));
            dict.Set(PdfName.GetOrCreate("C1"), new PdfArray(new IPdfObject[] { new PdfNumber(to / 255f) }));
            dict.Set(PdfName.Std.N, new PdfNumber(1));
            // No Range is set, so the output count comes from the length of C0, which is 1.
            return Load(dict);
        }

        /// <summary>
        /// A type 3 function of one input on [0 1] through the byte values (0..255) of stops:
        /// from at 0, values[i] at offsets[i] (increasing, inside 0..1), to at 1, linear between.
        /// </summary>
        internal static SoftMaskLoader CreateStitched(GrapeCity.Documents.Pdf.EldeRaDocument doc, byte from, byte to, float[] offsets, byte[] values)
        {
            // Requires values to have at least offsets.Length entries. From 0, to 255, offsets
            // [0.5] and values [200] build two linear parts, 0 to 200 on [0 0.5] and 200 to 255 on
            // [0.5 1], with Bounds [0.5] and Encode [0 1 0 1].
            int n = offsets.Length;
            var functions = new PdfArray();
            var bounds = new PdfArray();
            var encode = new PdfArray();
            byte previous = from;
            for (int i = 0; i <= n; i++)
            {
                byte next = i < n ? values[i] : to;
                functions.Add(CreateLinear(doc, previous, next).PdfDict);
                // Encode 0 1 for every part stretches each part of the Domain over the whole [0 1]
                // input of its linear function.
                encode.Add(new PdfNumber(0));
                encode.Add(new PdfNumber(1));
                if (i < n)
                    bounds.Add(new PdfNumber(offsets[i]));
                previous = next;
            }
            var dict = new PdfDict();
            dict.Set(PdfName.GetOrCreate("FunctionType"), new PdfNumber(3));
            dict.Set(PdfName.Std.Domain, new PdfArray(new IPdfObject[] { new PdfNumber(0), new PdfNumber(1) }));
            dict.Set(PdfName.GetOrCreate("Functions"), functions);
            dict.Set(PdfName.GetOrCreate("Bounds"), bounds);
            dict.Set(PdfName.GetOrCreate("Encode"), encode);
            return Load(dict);
        }

        /// <summary>Reads a function dictionary or stream; null when it is no valid function.</summary>
        internal static SoftMaskLoader Load(IPdfObject obj)
        {
            // Indirect references are resolved first; an object with no integer FunctionType is
            // rejected.
            if (!(obj?.Resolve() is IPdfDict dict) || !dict.TryGetInt(PdfName.GetOrCreate("FunctionType"), out int type))
                return null;
            var domain = dict.GetFloatArray(PdfName.Std.Domain);
            // A missing, odd or too short Domain rejects the function, while a bad Range is only
            // dropped and treated as absent.
            if (domain == null || domain.Length < 2 || domain.Length % 2 != 0)
                return null;
            var range = dict.GetFloatArray(PdfName.GetOrCreate("Range"));
            if (range != null && (range.Length < 2 || range.Length % 2 != 0))
                range = null;
            SoftMaskLoader function;
            switch (type)
            {
                // Type 1 and any unknown type give null.
                case 0: function = SampledFunction.Create(dict, domain, range); break;
                case 2: function = ExponentialFunction.Create(dict, domain); break;
                case 3: function = StitchingFunction.Create(dict, domain); break;
                case 4: function = CalculatorFunction.Create(dict, range); break;
                default: return null;
            }
            if (function == null)
                return null;
            // These are set after Create, so the Create methods get the domain and range as
            // arguments instead of reading the fields.
            function.m_Domain = domain;
            function.m_Range = range;
            function.m_PdfObject = dict;
            return function;
        }

        /// <summary>Gets the number of inputs.</summary>
        internal int InputCount() => m_Domain.Length / 2;

        /// <summary>Gets the number of outputs; -1 when the function does not tell.</summary>
        internal virtual int OutputCount => m_Range == null ? -1 : m_Range.Length / 2;

        /// <summary>Gets the evaluator giving the number of outputs; null when the function gives another number.</summary>
        internal MaskTransferFunction GetEvaluator(int outputs)
        {
            // A positive count is required. When the function knows its count, the two must match:
            // a Range of 6 numbers gives 3 outputs, so asking for 1 returns null. A count of -1
            // accepts any request.
            int count = OutputCount;
            if (outputs <= 0 || (count >= 0 && count != outputs))
                return null;
            return new MaskTransferFunction(this);
        }

        /// <summary>Computes the outputs of inputs already clipped to Domain.</summary>
        private protected abstract void Evaluate(float[] inputs, float[] outputs);

        /// <summary>
        /// A NaN value passes through unchanged, because both comparisons are false.
        /// </summary>
        private protected static float Clip(float value, float min, float max) => value < min ? min : value > max ? max : value;

        /// <summary>
        /// A zero-width source interval returns ymin instead of dividing by zero. For example, x
        /// 0.25 from [0 1] to [0 4] gives 1.
        /// </summary>
        private protected static float Interpolate(float x, float xmin, float xmax, float ymin, float ymax)
        {
            if (xmax == xmin)
                return ymin;
            return ymin + (x - xmin) * (ymax - ymin) / (xmax - xmin);
        }

        /// <summary>Evaluates a function on parts of arrays.</summary>
        internal class MaskTransferFunction
        {
            private readonly SoftMaskLoader m_Function;

            internal MaskTransferFunction(SoftMaskLoader function)
            {
                m_Function = function;
            }

            /// <summary>The same as <see cref="ij"/>.</summary>
            internal void Evaluate(float[] input, int inputOffset, float[] output, int outputOffset, int count) => ij(input, inputOffset, output, outputOffset, count);

            /// <summary>Reads the inputs at inputOffset and writes count outputs at outputOffset (0 for outputs the function lacks).</summary>
            internal void ij(float[] input, int inputOffset, float[] output, int outputOffset, int count)
            {
                // Reads m inputs starting at inputOffset; positions past the end of the array
                // count as 0 before clipping, so Domain [0.2 1] turns a missing input into 0.2.
                var f = m_Function;
                int m = f.InputCount();
                var inputs = new float[m];
                for (int i = 0; i < m; i++)
                {
                    float v = inputOffset + i < input.Length ? input[inputOffset + i] : 0f;
                    inputs[i] = Clip(v, f.m_Domain[2 * i], f.m_Domain[2 * i + 1]);
                }
                int n = f.OutputCount;
                // The buffer holds the function's own output count, or count when that is unknown.
                var outputs = new float[n >= 0 ? n : count];
                f.Evaluate(inputs, outputs);
                for (int j = 0; j < count; j++)
                {
                    // Outputs the function does not produce are written as 0, and Range clipping
                    // applies only to the pairs Range actually has.
                    float v = j < outputs.Length ? outputs[j] : 0f;
                    if (f.m_Range != null && 2 * j + 1 < f.m_Range.Length)
                        v = Clip(v, f.m_Range[2 * j], f.m_Range[2 * j + 1]);
                    output[outputOffset + j] = v;
                }
            }
        }

        /// <summary>The evaluator of a sampled function of one input and one output: a lookup table of its samples.</summary>
        internal sealed class IdentityTransferFunction : MaskTransferFunction
        {
            internal IdentityTransferFunction(SoftMaskLoader function) : base(function)
            {
            }
        }

        /// <summary>Type 0: a table of samples, interpolated linearly between the two nearest samples of each input.</summary>
        private sealed class SampledFunction : SoftMaskLoader
        {
            /// <summary>
            /// Number of samples per input, the Encode and Decode pairs, every sample scaled to
            /// 0..1, and the number of outputs.
            /// </summary>
            private int[] m_Size;
            private float[] m_Encode;
            private float[] m_Decode;
            private float[] m_Samples;
            private int m_N;

            internal static SoftMaskLoader Create(IPdfDict dict, float[] domain, float[] range)
            {
                // A sampled function must be a stream and must have a Range, which gives its
                // output count.
                if (range == null || !(dict is PdfStreamObjectBase stream))
                    return null;
                int m = domain.Length / 2;
                int n = range.Length / 2;
                var size = dict.GetIntArray(PdfName.Std.Size);
                if (size == null || size.Length != m || !dict.TryGetInt(PdfName.GetOrCreate("BitsPerSample"), out int bps))
                    return null;
                // Only the bit widths that PDF allows for samples are accepted.
                if (bps != 1 && bps != 2 && bps != 4 && bps != 8 && bps != 12 && bps != 16 && bps != 24 && bps != 32)
                    return null;
                // Total samples = outputs times the product of Size. Size [2 3] with 1 output
                // gives 6 samples, which at 8 bits need 48 bits, or 6 bytes. A non-positive size
                // rejects the function.
                long total = n;
                foreach (var s in size)
                {
                    if (s <= 0)
                        return null;
                    total *= s;
                }
                var data = stream.GetData();
                // Rejecting short data here keeps every later bit read inside the array.
                if (data == null || total > int.MaxValue || data.Length * 8L < total * bps)
                    return null;
                var encode = dict.GetFloatArray(PdfName.GetOrCreate("Encode"));
                // A missing or mis-sized Encode defaults to [0 Size-1] per input, which spreads
                // the Domain over all sample positions.
                if (encode == null || encode.Length != 2 * m)
                {
                    encode = new float[2 * m];
                    for (int i = 0; i < m; i++)
                        encode[2 * i + 1] = size[i] - 1;
                }
                // A missing or mis-sized Decode defaults to Range.
                var decode = dict.GetFloatArray(PdfName.GetOrCreate("Decode"));
                if (decode == null || decode.Length != 2 * n)
                    decode = range;
                // The samples are packed MSB first with no padding; each is taken to 0..1.
                var samples = new float[total];
                // With 8 bits, max is 255, so a stored 255 becomes 1.0 and 128 about 0.502.
                double max = Math.Pow(2, bps) - 1;
                long bit = 0;
                for (int i = 0; i < samples.Length; i++, bit += bps)
                {
                    ulong value = 0;
                    for (int b = 0; b < bps; b++)
                    {
                        long at = bit + b;
                        // Bit number at lives in byte at >> 3, counted from its top bit. At 4 bits
                        // per sample, sample 1 reads bits 4 to 7 of byte 0, which is its low
                        // nibble.
                        value = (value << 1) | (uint)((data[at >> 3] >> (7 - (int)(at & 7))) & 1);
                    }
                    samples[i] = (float)(value / max);
                }
                return new SampledFunction { m_Size = size, m_Encode = encode, m_Decode = decode, m_Samples = samples, m_N = n };
            }

            internal override int OutputCount => m_N;

            private protected override void Evaluate(float[] inputs, float[] outputs)
            {
                int m = inputs.Length;
                // Per input: the lower sample index, the weight of the upper one and the stride.
                var lower = new int[m];
                var weight = new float[m];
                var stride = new int[m];
                // Samples are laid out with the output index fastest, then input 0, then input 1,
                // so stride[0] is m_N and stride[1] is m_N * Size[0].
                int s = m_N;
                for (int i = 0; i < m; i++)
                {
                    // The input is mapped from its Domain pair to its Encode pair, then kept
                    // inside the sample positions 0..Size-1.
                    float e = Interpolate(inputs[i], m_Domain[2 * i], m_Domain[2 * i + 1], m_Encode[2 * i], m_Encode[2 * i + 1]);
                    e = Clip(e, 0, m_Size[i] - 1);
                    // Capping lower at Size-2 keeps lower+1 a valid sample. With Size 5, e 4 gives
                    // lower 3 and weight 1, and e 2.3 gives lower 2 and weight 0.3. With Size 1,
                    // lower is 0 and the weight is 0.
                    lower[i] = Math.Min((int)Math.Floor(e), Math.Max(0, m_Size[i] - 2));
                    weight[i] = m_Size[i] == 1 ? 0f : e - lower[i];
                    stride[i] = s;
                    s *= m_Size[i];
                }
                for (int j = 0; j < m_N; j++)
                {
                    // The sum over the 2 ^ m corners of the cell around the point.
                    float sum = 0f;
                    for (int corner = 0; corner < (1 << m); corner++)
                    {
                        float w = 1f;
                        int index = j;
                        for (int i = 0; i < m; i++)
                        {
                            bool upper = (corner & (1 << i)) != 0;
                            // An input with one sample has no upper neighbour, so the upper
                            // corners of that input are dropped.
                            if (upper && m_Size[i] == 1)
                            {
                                w = 0f;
                                break;
                            }
                            w *= upper ? weight[i] : 1f - weight[i];
                            index += (lower[i] + (upper ? 1 : 0)) * stride[i];
                        }
                        if (w != 0f)
                            sum += w * m_Samples[index];
                    }
                    // The interpolated value in 0..1 is mapped through Decode: Decode [0 100] with
                    // sum 0.3 gives 30.
                    outputs[j] = m_Decode[2 * j] + sum * (m_Decode[2 * j + 1] - m_Decode[2 * j]);
                }
            }
        }

        /// <summary>Type 2: C0 + x ^ N * (C1 - C0), of one input.</summary>
        private sealed class ExponentialFunction : SoftMaskLoader
        {
            private float[] m_C0;
            private float[] m_C1;
            private float m_Exponent;

            internal static SoftMaskLoader Create(IPdfDict dict, float[] domain)
            {
                // Type 2 takes exactly one input and needs N. C0 defaults to [0] and C1 to [1],
                // and the two must have the same length.
                if (domain.Length != 2 || !dict.TryGetFloat(PdfName.Std.N, out float exponent))
                    return null;
                var c0 = dict.GetFloatArray(PdfName.GetOrCreate("C0")) ?? new[] { 0f };
                var c1 = dict.GetFloatArray(PdfName.GetOrCreate("C1")) ?? new[] { 1f };
                if (c0.Length != c1.Length)
                    return null;
                return new ExponentialFunction { m_C0 = c0, m_C1 = c1, m_Exponent = exponent };
            }

            internal override int OutputCount => m_C0.Length;

            private protected override void Evaluate(float[] inputs, float[] outputs)
            {
                // For a negative input with a fractional N, Math.Pow returns NaN.
                float p = (float)Math.Pow(inputs[0], m_Exponent);
                // For example, C0 [0], C1 [1], N 2 and x 0.5 give 0.25.
                for (int j = 0; j < outputs.Length && j < m_C0.Length; j++)
                    outputs[j] = m_C0[j] + p * (m_C1[j] - m_C0[j]);
            }
        }

        /// <summary>Type 3: one input; Bounds split Domain into parts, each mapped by Encode onto its own function.</summary>
        private sealed class StitchingFunction : SoftMaskLoader
        {
            private SoftMaskLoader[] m_Functions;
            private float[] m_Bounds;
            private float[] m_Encode;

            internal static SoftMaskLoader Create(IPdfDict dict, float[] domain)
            {
                // Functions must resolve to an array. k parts need k-1 Bounds and 2k Encode
                // numbers; Bounds defaults to empty, which fits only k = 1.
                if (domain.Length != 2 || !(dict.Dict.TryGetValue(PdfName.GetOrCreate("Functions"), out var list) && list?.Resolve() is IPdfArray array))
                    return null;
                int k = array.Count();
                var bounds = dict.GetFloatArray(PdfName.GetOrCreate("Bounds")) ?? new float[0];
                var encode = dict.GetFloatArray(PdfName.GetOrCreate("Encode"));
                if (k == 0 || bounds.Length != k - 1 || encode == null || encode.Length != 2 * k)
                    return null;
                var functions = new SoftMaskLoader[k];
                for (int i = 0; i < k; i++)
                {
                    // Each part is loaded recursively and must take one input; one bad part
                    // rejects the whole function.
                    functions[i] = Load(array.GetItem(i));
                    if (functions[i] == null || functions[i].InputCount() != 1)
                        return null;
                }
                return new StitchingFunction { m_Functions = functions, m_Bounds = bounds, m_Encode = encode };
            }

            /// <summary>
            /// The output count comes from the first part only.
            /// </summary>
            internal override int OutputCount => m_Functions[0].OutputCount;

            private protected override void Evaluate(float[] inputs, float[] outputs)
            {
                float x = inputs[0];
                int i = 0;
                // Chooses the first part whose upper bound is above x, so a value equal to a bound
                // goes to the upper part. With Bounds [0.5], x 0.5 picks part 1.
                while (i < m_Bounds.Length && x >= m_Bounds[i])
                    i++;
                // The part's interval is mapped onto its Encode pair. Domain [0 1], Bounds [0.5],
                // Encode [0 1 0 1] and x 0.75 give part 1 with e = 0.5.
                float low = i == 0 ? m_Domain[0] : m_Bounds[i - 1];
                float high = i == m_Bounds.Length ? m_Domain[1] : m_Bounds[i];
                float e = Interpolate(x, low, high, m_Encode[2 * i], m_Encode[2 * i + 1]);
                // A new evaluator is used so that the part's own Domain and Range clipping apply.
                new MaskTransferFunction(m_Functions[i]).ij(new[] { e }, 0, outputs, 0, outputs.Length);
            }
        }

        /// <summary>
        /// Type 4: a program of the PostScript calculator (numbers, arithmetic, relational and
        /// boolean operators, stack operators, if and ifelse), run on a stack that starts with
        /// the inputs and ends with the outputs.
        /// </summary>
        private sealed class CalculatorFunction : SoftMaskLoader
        {
            /// <summary>
            /// Each item is a double, an operator name, or a nested procedure list.
            /// </summary>
            private List<object> m_Program;
            private int m_N;

            internal static SoftMaskLoader Create(IPdfDict dict, float[] range)
            {
                if (range == null || !(dict is PdfStreamObjectBase stream))
                    return null;
                var data = stream.GetData();
                if (data == null)
                    return null;
                // Text before the first brace is ignored, and a program whose braces do not close
                // is rejected because Parse returns null.
                var text = Encoding.ASCII.GetString(data);
                int pos = text.IndexOf('{');
                if (pos < 0)
                    return null;
                pos++;
                var program = Parse(text, ref pos);
                // The output count comes from Range.
                return program == null ? null : new CalculatorFunction { m_Program = program, m_N = range.Length / 2 };
            }

            internal override int OutputCount => m_N;

            /// <summary>Reads the procedure up to its closing brace: numbers as double, operators as string, sub-procedures as lists.</summary>
            private static List<object> Parse(string text, ref int pos)
            {
                // Tokens end at whitespace or a brace. After the first brace, "2 mul }" gives
                // [2.0, "mul"], and anything after the closing brace is ignored.
                var result = new List<object>();
                while (pos < text.Length)
                {
                    char ch = text[pos];
                    if (char.IsWhiteSpace(ch))
                    {
                        pos++;
                        continue;
                    }
                    if (ch == '{')
                    {
                        pos++;
                        var sub = Parse(text, ref pos);
                        if (sub == null)
                            return null;
                        result.Add(sub);
                        continue;
                    }
                    if (ch == '}')
                    {
                        pos++;
                        return result;
                    }
                    int start = pos;
                    while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && text[pos] != '{' && text[pos] != '}')
                        pos++;
                    var token = text.Substring(start, pos - start);
                    // The invariant culture parses "0.5" in any locale. Every other token is kept
                    // as an operator name, including names Apply does not know, which then do
                    // nothing.
                    if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                        result.Add(number);
                    else
                        result.Add(token);
                }
                return null;
            }

            private protected override void Evaluate(float[] inputs, float[] outputs)
            {
                // Inputs are pushed in order, so the last input is on top when the program starts.
                var stack = new List<object>();
                foreach (var v in inputs)
                    stack.Add((double)v);
                Run(m_Program, stack);
                // The outputs are the last n values on the stack.
                int first = stack.Count - outputs.Length;
                // When the stack holds fewer values than outputs, the leading outputs are 0, and
                // booleans give 0 as well.
                for (int j = 0; j < outputs.Length; j++)
                    outputs[j] = first + j >= 0 && stack[first + j] is double d ? (float)d : 0f;
            }

            private static double Num(List<object> stack)
            {
                // true counts as 1; false or any other non-number counts as 0.
                var v = Pop(stack);
                return v is double d ? d : v is bool b && b ? 1 : 0;
            }

            private static object Pop(List<object> stack)
            {
                // An empty stack yields 0.0, so underflow gives zeros instead of an error.
                if (stack.Count == 0)
                    return 0.0;
                var v = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                return v;
            }

            private static void Run(List<object> program, List<object> stack)
            {
                // Procedures not followed by if or ifelse are skipped without running.
                for (int i = 0; i < program.Count; i++)
                {
                    var item = program[i];
                    if (item is double)
                    {
                        stack.Add(item);
                        continue;
                    }
                    if (item is List<object> proc)
                    {
                        // A procedure is the operand of the if or ifelse after it.
                        if (i + 1 < program.Count && program[i + 1] is List<object> elseProc && i + 2 < program.Count && program[i + 2] as string == "ifelse")
                        {
                            // Only a boolean true runs the first procedure; false or a number runs
                            // the else procedure. The index then skips past the else procedure and
                            // the operator.
                            Run(Pop(stack) is bool c1 && c1 ? proc : elseProc, stack);
                            i += 2;
                        }
                        else if (i + 1 < program.Count && program[i + 1] as string == "if")
                        {
                            if (Pop(stack) is bool c2 && c2)
                                Run(proc, stack);
                            i += 1;
                        }
                        continue;
                    }
                    // Anything that is neither a number nor a procedure is an operator name from
                    // Parse.
                    Apply((string)item, stack);
                }
            }

            /// <summary>
            /// The top of the stack is the second operand, so "5 2 sub" gives 3. Unknown names
            /// leave the stack as it is.
            /// </summary>
            private static void Apply(string op, List<object> stack)
            {
                double a, b;
                object x, y;
                switch (op)
                {
                    case "add": b = Num(stack); a = Num(stack); stack.Add(a + b); break;
                    case "sub": b = Num(stack); a = Num(stack); stack.Add(a - b); break;
                    case "mul": b = Num(stack); a = Num(stack); stack.Add(a * b); break;
                    // Division by zero pushes 0.
                    case "div": b = Num(stack); a = Num(stack); stack.Add(b == 0 ? 0 : a / b); break;
                    // Both operands are truncated to long first: 7.9 2 idiv gives 3, and -7 2 mod
                    // gives -1 because the remainder takes the sign of the dividend.
                    case "idiv": b = Num(stack); a = Num(stack); stack.Add(b == 0 ? 0 : (double)((long)a / (long)b)); break;
                    case "mod": b = Num(stack); a = Num(stack); stack.Add(b == 0 ? 0 : (double)((long)a % (long)b)); break;
                    case "neg": stack.Add(-Num(stack)); break;
                    case "abs": stack.Add(Math.Abs(Num(stack))); break;
                    case "ceiling": stack.Add(Math.Ceiling(Num(stack))); break;
                    case "floor": stack.Add(Math.Floor(Num(stack))); break;
                    // Halves round up, so -2.5 gives -2.
                    case "round": stack.Add(Math.Floor(Num(stack) + 0.5)); break;
                    case "truncate": stack.Add(Math.Truncate(Num(stack))); break;
                    case "cvi": stack.Add(Math.Truncate(Num(stack))); break;
                    case "cvr": stack.Add(Num(stack)); break;
                    case "sqrt": stack.Add(Math.Sqrt(Math.Max(0, Num(stack)))); break;
                    // Angles are in degrees: 90 sin gives 1.
                    case "sin": stack.Add(Math.Sin(Num(stack) * Math.PI / 180)); break;
                    case "cos": stack.Add(Math.Cos(Num(stack) * Math.PI / 180)); break;
                    case "atan":
                        b = Num(stack); a = Num(stack);
                        // The result is in degrees within [0 360). With -1 as the first operand
                        // and 0 as the second, Math.Atan2 gives -90, which becomes 270.
                        double angle = Math.Atan2(a, b) * 180 / Math.PI;
                        stack.Add(angle < 0 ? angle + 360 : angle);
                        break;
                    case "exp": b = Num(stack); a = Num(stack); stack.Add(Math.Pow(a, b)); break;
                    case "ln": stack.Add(Math.Log(Num(stack))); break;
                    case "log": stack.Add(Math.Log10(Num(stack))); break;
                    case "true": stack.Add(true); break;
                    case "false": stack.Add(false); break;
                    // object.Equals is used, so true and 1.0 are unequal while equal doubles
                    // match.
                    case "eq": y = Pop(stack); x = Pop(stack); stack.Add(Equals(x, y)); break;
                    case "ne": y = Pop(stack); x = Pop(stack); stack.Add(!Equals(x, y)); break;
                    case "gt": b = Num(stack); a = Num(stack); stack.Add(a > b); break;
                    case "ge": b = Num(stack); a = Num(stack); stack.Add(a >= b); break;
                    case "lt": b = Num(stack); a = Num(stack); stack.Add(a < b); break;
                    case "le": b = Num(stack); a = Num(stack); stack.Add(a <= b); break;
                    case "and":
                    case "or":
                    case "xor":
                        y = Pop(stack); x = Pop(stack);
                        // Two booleans combine logically; otherwise both are truncated to long and
                        // combined bitwise, with a non-number counting as 0.
                        if (x is bool bx && y is bool by)
                            stack.Add(op == "and" ? bx & by : op == "or" ? bx | by : bx ^ by);
                        else
                        {
                            long lx = (long)(x is double dx ? dx : 0), ly = (long)(y is double dy ? dy : 0);
                            stack.Add((double)(op == "and" ? lx & ly : op == "or" ? lx | ly : lx ^ ly));
                        }
                        break;
                    case "not":
                        x = Pop(stack);
                        // A boolean is negated; a number gets its bitwise complement, so 0 gives
                        // -1.
                        stack.Add(x is bool bn ? (object)!bn : (double)~(long)(x is double dn ? dn : 0));
                        break;
                    case "bitshift":
                        // The shift count is on top: 1 3 bitshift gives 8, and 8 -2 bitshift gives
                        // 2.
                        int shift = (int)Num(stack); long v = (long)Num(stack);
                        stack.Add((double)(shift >= 0 ? v << shift : v >> -shift));
                        break;
                    case "pop": Pop(stack); break;
                    // dup on an empty stack pushes 0.0.
                    case "dup": stack.Add(stack.Count > 0 ? stack[stack.Count - 1] : 0.0); break;
                    case "exch": y = Pop(stack); x = Pop(stack); stack.Add(y); stack.Add(x); break;
                    case "copy":
                        int count = (int)Num(stack);
                        // Copies the top count values in order; when count exceeds the stack size
                        // nothing is copied.
                        int from = stack.Count - count;
                        for (int k = 0; k < count && from >= 0; k++)
                            stack.Add(stack[from + k]);
                        break;
                    case "index":
                        int index = (int)Num(stack);
                        // 0 index duplicates the top value; an index out of range pushes 0.0.
                        stack.Add(index >= 0 && index < stack.Count ? stack[stack.Count - 1 - index] : 0.0);
                        break;
                    case "roll":
                        int j = (int)Num(stack);
                        int nRoll = (int)Num(stack);
                        if (nRoll > 0 && nRoll <= stack.Count)
                        {
                            var part = stack.GetRange(stack.Count - nRoll, nRoll);
                            stack.RemoveRange(stack.Count - nRoll, nRoll);
                            // j is normalized into 0..n-1, so a b c 3 1 roll gives c a b and a b c
                            // 3 -1 roll gives b c a. An n outside 1..stack size leaves the stack
                            // as it is.
                            j = ((j % nRoll) + nRoll) % nRoll;
                            for (int k = 0; k < nRoll; k++)
                                stack.Add(part[(k - j + nRoll) % nRoll]);
                        }
                        break;
                }
            }
        }
    }
}
