/*
 * Implements one-dimensional lifting wavelet transforms with mirrored boundaries, in integer and
 * floating-point forms, plus a routine that derives a band's basis function by running the inverse
 * lifting steps on a single impulse. Analysis copies a strided signal into a scratch buffer and
 * applies the bank's lifting steps in order. It then deinterleaves positions into low and high
 * outputs according to parity. Synthesis interleaves, runs the same steps in reverse with the
 * opposite sign, and writes the result back strided. The FilterBank argument supplies the step
 * list, the start position of each step and the band gains that all of these routines share. The
 * remaining types are an abstract wavelet source whose properties and lookups delegate to an
 * IBaseMetrics object and a TransformParams, with a level index set through Limit.
 */
namespace GrapeCity.Documents.Jpeg2000
{
    internal static class WaveletMath
    {
        /// <summary>
        /// Maps any index, negative or past the end, into [0, length) by reflecting at the edges
        /// without repeating the edge sample. With length 5 the period is 8: index -1 becomes 7 and
        /// then 8-7=1, index 5 becomes 3, and index 9 wraps to 1.
        /// </summary>
        internal static int MirrorIndex(int index, int length)
        {
            // A single sample would give period zero and a division by zero in the modulo below,
            // so it always maps to 0.
            if (length == 1) {
                return 0;
            }
            int period = 2 * length - 2;
            index %= period;
            // The C# remainder keeps the sign of the dividend, so negative results need shifting
            // into [0, period).
            if (index < 0) {
                index += period;
            }
            if (index >= length) {
                return period - index;
            }
            return index;
        }

        /// <summary>
        /// Applies every lifting step of the bank in place. Forward runs the steps first to last
        /// and adds each delta. Inverse runs them last to first and subtracts. This undoes forward
        /// exactly because a step reads only opposite-parity samples, which that step never
        /// changes, so the same delta is recomputed.
        /// </summary>
        private static void LiftInt(FilterBank bank, int[] samples, int parity, bool forward)
        {
            int length = samples.Length;
            for (int stepCount = bank.e.Length, step = 0; step < stepCount; step++) {
                int stepIndex = forward ? step : stepCount - 1 - step;
                FilterBank.FilterBand band = bank.e[stepIndex];
                // Subtraction binds before &, so this is (b - parity) & 1: the step updates even
                // positions when the result is 0 and odd ones otherwise, and a parity of 1 swaps
                // the two sets.
                int start = bank.b(stepIndex) - parity & 1;
                long[] taps = band.a;
                for (int pos = start; pos < length; pos += 2) {
                    long sum = 0L;
                    int delta;
                    for (int tap = 0; tap < taps.Length; tap++) {
                        // pos + 2*(tap - e) - 1 always differs from pos by an odd amount, so only
                        // opposite-parity neighbours are read. With e = 0 and two taps they are
                        // pos-1 and pos+1, and neighbours outside the buffer are reflected.
                        sum += taps[tap] * samples[WaveletMath.MirrorIndex(pos + 2 * (tap - band.e) - 1, length)];
                    }
                    // Adding d before the arithmetic shift by c rounds the fixed-point sum: sum 7,
                    // d 2 and c 2 give 9>>2 = 2. For negative sums the shift floors toward
                    // negative infinity.
                    delta = (int)(sum + band.d >> band.c);
                    samples[pos] = forward ? samples[pos] + delta : samples[pos] - delta;
                }
            }
        }

        /// <summary>
        /// Follows the same traversal as LiftInt but uses the double taps with no rounding offset
        /// or shift, so the inverse matches forward only up to float rounding.
        /// </summary>
        private static void LiftFloat(FilterBank bank, float[] samples, int parity, bool forward)
        {
            int length = samples.Length;
            for (int stepCount = bank.e.Length, step = 0; step < stepCount; step++) {
                int stepIndex = forward ? step : stepCount - 1 - step;
                FilterBank.FilterBand band = bank.e[stepIndex];
                int start = bank.b(stepIndex) - parity & 1;
                double[] taps = band.b;
                for (int pos = start; pos < length; pos += 2) {
                    double sum = 0d;
                    float delta;
                    for (int tap = 0; tap < taps.Length; tap++) {
                        sum += taps[tap] * samples[WaveletMath.MirrorIndex(pos + 2 * (tap - band.e) - 1, length)];
                    }
                    delta = (float)sum;
                    samples[pos] = forward ? samples[pos] + delta : samples[pos] - delta;
                }
            }
        }

        /// <summary>
        /// Reads length samples from inputOffset with stride inputStep and lifts them forward in a
        /// private buffer, leaving input unchanged. With parity 0, even indices go to low and odd
        /// ones to high; parity 1 swaps the roles. The caller must size low and high for those
        /// counts: length 5 with parity 1 puts 2 samples in low and 3 in high.
        /// </summary>
        public static void AnalyzeInt(FilterBank bank, int[] input, int inputOffset, int length, int inputStep, int[] low, int lowOffset, int lowStep, int[] high, int highOffset, int highStep, int parity)
        {
            // A lone sample is not lifted. A high-band sample is doubled, and SynthesizeInt halves
            // it again.
            if (length == 1) {
                if (parity == 0) {
                    low[lowOffset] = input[inputOffset];
                    return;
                }
                high[highOffset] = input[inputOffset] << 1;
                return;
            }
            int[] buffer = new int[length];
            int lowPos, highPos;
            int index = 0;
            int inputPos = inputOffset;
            while (index < length) {
                buffer[index] = input[inputPos];
                index++;
                inputPos += inputStep;
            }
            WaveletMath.LiftInt(bank, buffer, parity, true);
            lowPos = lowOffset;
            highPos = highOffset;
            for (int i = 0; i < length; i++) {
                if ((i + parity & 1) == 0) {
                    low[lowPos] = buffer[i];
                    lowPos += lowStep;
                } else {
                    high[highPos] = buffer[i];
                    highPos += highStep;
                }
            }
        }

        /// <summary>
        /// Reverses AnalyzeInt when given the same bank and parity: it interleaves low and high by
        /// the same parity rule, undoes the lifting and writes the result with stride outputStep.
        /// lowLength and highLength set only the total length; the split between bands follows from
        /// parity.
        /// </summary>
        public static void SynthesizeInt(FilterBank bank, int[] low, int lowOffset, int lowLength, int lowStep, int[] high, int highOffset, int highLength, int highStep, int[] output, int outputOffset, int outputStep, int parity)
        {
            int length = lowLength + highLength;
            if (length == 1) {
                // The arithmetic right shift undoes the doubling from AnalyzeInt for any value
                // whose left shift did not overflow.
                output[outputOffset] = parity == 0 ? low[lowOffset] : high[highOffset] >> 1;
                return;
            }
            int[] buffer = new int[length];
            int lowPos = lowOffset;
            int highPos = highOffset;
            int index;
            for (index = 0; index < length; index++) {
                if ((index + parity & 1) == 0) {
                    buffer[index] = low[lowPos];
                    lowPos += lowStep;
                } else {
                    buffer[index] = high[highPos];
                    highPos += highStep;
                }
            }
            WaveletMath.LiftInt(bank, buffer, parity, false);
            int i = 0;
            int outputPos = outputOffset;
            while (i < length) {
                output[outputPos] = buffer[i];
                i++;
                outputPos += outputStep;
            }
        }

        /// <summary>
        /// Works as AnalyzeInt does, then scales the low outputs by bank.c and the high outputs by
        /// bank.d. A single sample skips both the lifting and the gains.
        /// </summary>
        public static void AnalyzeFloat(FilterBank bank, float[] input, int inputOffset, int length, int inputStep, float[] low, int lowOffset, int lowStep, float[] high, int highOffset, int highStep, int parity)
        {
            if (length == 1) {
                if (parity == 0) {
                    low[lowOffset] = input[inputOffset];
                    return;
                }
                high[highOffset] = input[inputOffset] * 2f;
                return;
            }
            float[] buffer = new float[length];
            float lowGain, highGain;
            int lowPos, highPos;
            int index = 0;
            int inputPos = inputOffset;
            while (index < length) {
                buffer[index] = input[inputPos];
                index++;
                inputPos += inputStep;
            }
            WaveletMath.LiftFloat(bank, buffer, parity, true);
            lowGain = (float)bank.c;
            highGain = (float)bank.d;
            lowPos = lowOffset;
            highPos = highOffset;
            for (int i = 0; i < length; i++) {
                if ((i + parity & 1) == 0) {
                    low[lowPos] = buffer[i] * lowGain;
                    lowPos += lowStep;
                } else {
                    high[highPos] = buffer[i] * highGain;
                    highPos += highStep;
                }
            }
        }

        /// <summary>
        /// Divides by the gains before interleaving, so with the same bank and parity it reverses
        /// AnalyzeFloat up to rounding. A zero gain would give an infinite scale.
        /// </summary>
        public static void SynthesizeFloat(FilterBank bank, float[] low, int lowOffset, int lowLength, int lowStep, float[] high, int highOffset, int highLength, int highStep, float[] output, int outputOffset, int outputStep, int parity)
        {
            int length = lowLength + highLength;
            if (length == 1) {
                output[outputOffset] = parity == 0 ? low[lowOffset] : high[highOffset] * 0.5f;
                return;
            }
            float[] buffer = new float[length];
            float lowScale = (float)(1d / bank.c);
            float highScale = (float)(1d / bank.d);
            int lowPos = lowOffset;
            int highPos = highOffset;
            int index;
            for (index = 0; index < length; index++) {
                if ((index + parity & 1) == 0) {
                    buffer[index] = low[lowPos] * lowScale;
                    lowPos += lowStep;
                } else {
                    buffer[index] = high[highPos] * highScale;
                    highPos += highStep;
                }
            }
            WaveletMath.LiftFloat(bank, buffer, parity, false);
            int i = 0;
            int outputPos = outputOffset;
            while (i < length) {
                output[outputPos] = buffer[i];
                i++;
                outputPos += outputStep;
            }
        }

        /// <summary>
        /// Computes the synthesis basis function of one band by placing one coefficient in an
        /// otherwise zero signal and running the inverse lifting steps on it, then trimming the
        /// near-zero tails. The coefficient sits at the even index center for the low band and at
        /// the odd index center-1 for the high band, matching parity-0 deinterleaving.
        /// </summary>
        public static float[] DesignFilter(FilterBank bank, bool highPass)
        {
            // Length grows with bank.f so the response has room to spread before it reflects at
            // the ends. For example, f = 5 gives max(65, 41) = 65, with center 32 for the low band
            // and 31 for the high band.
            int size = System.Math.Max(65, 8 * bank.f + 1);
            if (size % 2 == 0) {
                size++;
            }
            double[] response = new double[size];
            int center = size / 2;
            if (highPass) {
                center--;
            }
            // Dividing by the band gain first reverses the scaling that AnalyzeFloat applies. When
            // hmo is set no gain is used, matching the integer path.
            double gain = bank.hmo ? 1d : highPass ? bank.d : bank.c;
            response[center] = 1d / gain;
            int stepCount, first, last;
            float[] result;
            {
                stepCount = bank.e.Length;
                int step = 0;
                for (; step < stepCount; step++) {
                    int stepIndex = stepCount - 1 - step;
                    FilterBank.FilterBand band = bank.e[stepIndex];
                    // For hmo banks the float taps of each step are multiplied by 2^-c, mirroring
                    // the right shift by c that LiftInt performs; the rounding offset d is not
                    // modelled.
                    double scale = bank.hmo ? System.Math.Pow(2d, (double)(-band.c)) : 1d;
                    // Walks the steps in reverse and subtracts, the same order and sign as the
                    // inverse pass of LiftFloat.
                    for (int pos = bank.b(stepIndex); pos < size; pos += 2) {
                        double sum = 0d;
                        for (int tap = 0; tap < band.b.Length; tap++) {
                            sum += band.b[tap] * response[WaveletMath.MirrorIndex(pos + 2 * (tap - band.e) - 1, size)];
                        }
                        response[pos] -= sum * scale;
                    }
                }
            }
            // Trimming starts from center, so the result always holds at least that sample even if
            // every value falls below 1E-12. Near-zero values lying between first and last are
            // kept.
            first = center;
            last = center;
            for (int i = 0; i < size; i++) {
                if (System.Math.Abs(response[i]) > 1E-12) {
                    if (i < first) {
                        first = i;
                    }
                    if (i > last) {
                        last = i;
                    }
                }
            }
            result = new float[last - first + 1];
            for (int i = first; i <= last; i++) {
                result[i - first] = (float)response[i];
            }
            return result;
        }
    }

    internal struct ExtensionModes
    {
        public const int ZeroPadding = 0;
        public const int Symmetric = 1;
        /// <summary>
        /// Periodic is static readonly rather than const, so unlike the other two it cannot be used
        /// as a switch case label.
        /// </summary>
        public static readonly int Periodic = 2;
    }

    /// <summary>
    /// Adds the kerning-related interface members on top of WaveletBase, with Create as the
    /// factory. ResetKern does nothing, and HasKern reports false for every value.
    /// </summary>
    internal abstract class WaveletProcessor : WaveletBase, IKerningSource, IWaveletSource
    {
        public abstract int GetKernClass(int value);
        public abstract Signal ApplyKern(Signal signal, int value);
        public abstract Signal ApplyKernAlt(Signal signal, int value);

        protected WaveletProcessor(IBaseMetrics source, TransformParams parameters) : base(source, parameters)
        {
        }

        public static WaveletProcessor Create(ICombinedLayout layout, TransformParams parameters)
        {
            return new ConcreteTransform(layout, parameters);
        }

        public void ResetKern()
        {
        }

        public bool HasKern(int value)
        {
            return false;
        }
    }

    /// <summary>
    /// Holds the metrics source and the transform parameters, and answers size, offset and band
    /// queries by delegating to Coefficients. Most queries use either CurrentLevel or the level
    /// given by FullLength.
    /// </summary>
    internal abstract class WaveletBase : IRangeSetter, IRangeMapper, IWaveletSource
    {
        protected internal TransformParams Info;
        protected internal IBaseMetrics Coefficients;
        /// <summary>
        /// CurrentLevel changes only through Limit. MaxLevel is copied from parameters.g.c at
        /// construction and is not consulted by the setter.
        /// </summary>
        protected internal int CurrentLevel;
        protected internal int MaxLevel;
        public abstract bool IsInRange(int first, int second);
        public abstract int ComputeSize(int value);
        public abstract int MapValue(int value);

        public virtual int Limit
        {
            set {
                // Only negative values are rejected here; no upper bound is checked.
                if (value < 0) {
                    throw new System.ArgumentException("Resolution level index cannot be negative.");
                }
                this.CurrentLevel = value;
            }
        }

        public virtual int MinLowIndex
        {
            get {
                int fullLength = this.FullLength;
                // 10000 is the starting minimum. When CapHeight is 0 the loop does not run, and
                // that value is passed straight to GetAdvance.
                int minIndex = 10000;
                {
                    int index;
                    int count = this.Coefficients.CapHeight;
                    int component = 0;
                    for (; component < count; component++) {
                        // Each component is looked up at the level given by FullLength, and the
                        // smallest i across all components wins.
                        index = this.Coefficients.GetGlyph(fullLength, component).i;
                        if (index < minIndex) {
                            minIndex = index;
                        }
                    }
                }
                return this.Coefficients.GetAdvance(minIndex);
            }
        }

        /// <summary>
        /// Runs the same minimum search as MinLowIndex, then resolves the result through
        /// GetLeftSideBearing instead of GetAdvance.
        /// </summary>
        public virtual int MinHighIndex
        {
            get {
                int fullLength = this.FullLength;
                int minIndex = 10000;
                {
                    int index;
                    int count = this.Coefficients.CapHeight;
                    int component = 0;
                    for (; component < count; component++) {
                        index = this.Coefficients.GetGlyph(fullLength, component).i;
                        if (index < minIndex) {
                            minIndex = index;
                        }
                    }
                }
                return this.Coefficients.GetLeftSideBearing(minIndex);
            }
        }

        public virtual int BaseWidth
        {
            get {
                return this.Coefficients.GlyphCount;
            }
        }

        public virtual int BaseHeight
        {
            get {
                return this.Coefficients.UnitsPerEm;
            }
        }

        /// <summary>
        /// Reflects the level most recently set through Limit, or 0 if Limit was never set.
        /// </summary>
        public virtual int WidthAtLevel
        {
            get {
                return this.Coefficients.GetKerning(this.CurrentLevel);
            }
        }

        public virtual int HeightAtLevel
        {
            get {
                return this.Coefficients.GetClassIndex(this.CurrentLevel);
            }
        }

        public virtual int SubbandCount
        {
            get {
                return this.Coefficients.CapHeight;
            }
        }

        public virtual int FullLength
        {
            get {
                return this.Coefficients.XHeight;
            }
        }

        public virtual int OffsetXAtLevel
        {
            get {
                return this.Coefficients.GetScript(this.CurrentLevel);
            }
        }

        public virtual int OffsetYAtLevel
        {
            get {
                return this.Coefficients.GetLanguage(this.CurrentLevel);
            }
        }

        public virtual int TileWidth
        {
            get {
                return this.Coefficients.StrikeoutSize;
            }
        }

        public virtual int TileHeight
        {
            get {
                return this.Coefficients.StrikeoutPosition;
            }
        }

        /// <summary>
        /// parameters must be non-null, because MaxLevel reads parameters.g here.
        /// </summary>
        protected internal WaveletBase(IBaseMetrics source, TransformParams parameters)
        {
            this.Coefficients = source;
            this.Info = parameters;
            this.MaxLevel = parameters.g.c;
        }

        public virtual int LowStart(int component)
        {
            return this.Coefficients.GetCoverage(component);
        }

        public virtual int HighStart(int component)
        {
            return this.Coefficients.GetFeature(component);
        }

        /// <summary>
        /// BandStart and BandEnd both first look up the band at (level, component) to get its index
        /// i, then pass all three values to the metrics lookup.
        /// </summary>
        public virtual int BandStart(int level, int component)
        {
            int index = this.Coefficients.GetGlyph(level, component).i;
            return this.Coefficients.GetLookup(level, component, index);
        }

        public virtual int BandEnd(int level, int component)
        {
            int index = this.Coefficients.GetGlyph(level, component).i;
            return this.Coefficients.GetSubstitute(level, component, index);
        }

        /// <summary>
        /// The level comes from Info.g.b for each component rather than from CurrentLevel, so Limit
        /// does not affect LowLength or HighLength.
        /// </summary>
        public virtual int LowLength(int component)
        {
            int level = this.Info.g.b(component);
            return this.Coefficients.GetPosition(component, level);
        }

        public virtual int HighLength(int component)
        {
            int level = this.Info.g.b(component);
            return this.Coefficients.GetAnchor(component, level);
        }

        public virtual void SetBand(int column, int row)
        {
            this.Coefficients.SetPair(column, row);
        }

        public virtual void Reset()
        {
            this.Coefficients.Reset();
        }

        public virtual Region2 TransformRegion(Region2 region)
        {
            return this.Coefficients.Transform(region);
        }

        /// <summary>
        /// Uses the band at the FullLength level, as MinLowIndex does, to choose the index for the
        /// offset lookup.
        /// </summary>
        public virtual int ToBandCoords(int component)
        {
            int fullLength = this.FullLength;
            int index = this.Coefficients.GetGlyph(fullLength, component).i;
            return this.Coefficients.GetOffset(component, index);
        }

        public virtual int ToImageCoords(int component)
        {
            int fullLength = this.FullLength;
            int index = this.Coefficients.GetGlyph(fullLength, component).i;
            return this.Coefficients.GetSpacing(component, index);
        }

        public virtual Region2 ExpandRegion(Region2 region)
        {
            return this.Coefficients.Normalize(region);
        }

        public virtual int GetRegion()
        {
            return this.Coefficients.Normalize();
        }

        public virtual Band GetBand(int level, int component)
        {
            return this.Coefficients.GetGlyph(level, component);
        }
    }
}
