/*
 * Implements a lifting filter of the irreversible kind on float samples, built from a
 * KernelSegment whose j flag must be false. The constructor checks the segment and derives a
 * FilterBank from it once, and every later call reads that bank. All eight extent properties
 * report the same bank.f value. Both transform directions pass the same arguments to
 * WaveletMath.SynthesizeFloat and differ only in the final argument, 0 for forward and 1 for
 * inverse.
 */
using System;

namespace GrapeCity.Documents.Jpeg2000
{
    // <summary>
    // An SWT filter for an irreversible ATK kernel.
    // </summary>
    internal class IrreversibleLiftingFilter : LiftingFilterBase
    {
        private readonly KernelSegment segment;

        /// <summary>
        /// Created once in the constructor from segment and never replaced, so the filter's
        /// behaviour is fixed for its lifetime.
        /// </summary>
        private readonly FilterBank bank;

        // <summary>
        // Creates a new filter, using the provided ATK kernel.
        // </summary>
        // <param name="segment">A segment defining an irreversible ATK kernel.</param>
        // <exception cref="System.ArgumentNullException">If segment is null.
        // </exception>
        // <exception cref="System.ArgumentException">If the ATK kernel is
        // reversible.</exception>
        public IrreversibleLiftingFilter(KernelSegment segment)
        {
            // The null check runs before segment.j is read, so a null segment raises
            // ArgumentNullException rather than NullReferenceException.
            this.segment = segment ?? throw new System.ArgumentNullException("segment");
            if (segment.j)
            {
                throw new System.ArgumentException("SynWTFilterFloatArbitrary requires an irreversible ATK kernel.");
            }

            // This line is reached only for a non-null segment whose j flag is false.
            this.bank = FilterBank.a(segment);
        }

        // <summary>
        // The ATK kernel used for this wavelet filter
        // </summary>
        public KernelSegment Segment
        {
            get
            {
                return this.segment;
            }
        }

        /// <summary>
        /// This and each following extent property return bank.f unchanged, so they always agree
        /// with one another.
        /// </summary>
        public override int LowBound
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int HighBound
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int LowerLimit
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int UpperLimit
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int StartIndex
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int EndIndex
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int SampleCount
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int BlockLength
        {
            get
            {
                return this.bank.f;
            }
        }

        public override int ChannelCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Always false, which matches the constructor's rejection of segments whose j flag is
        /// true.
        /// </summary>
        public override bool IsReversible
        {
            get
            {
                return false;
            }
        }

        public override void ForwardTransform(float[] data, int dataOffset, int dataLength, int dataStep, float[] low, int lowOffset, int lowLength, int lowStep, float[] high, int highOffset, int highStep)
        {
            WaveletMath.SynthesizeFloat(this.bank, data, dataOffset, dataLength, dataStep, low, lowOffset, lowLength, lowStep, high, highOffset, highStep, 0);
        }

        public override void InverseTransform(float[] data, int dataOffset, int dataLength, int dataStep, float[] low, int lowOffset, int lowLength, int lowStep, float[] high, int highOffset, int highStep)
        {
            WaveletMath.SynthesizeFloat(this.bank, data, dataOffset, dataLength, dataStep, low, lowOffset, lowLength, lowStep, high, highOffset, highStep, 1);
        }

        public override bool IsInSupport(int length, int offset, int phase)
        {
            // The phase argument is ignored, and both length and offset must reach bank.f. For
            // example, with bank.f equal to 4, length 6 and offset 3 gives false, while length 6
            // and offset 4 gives true.
            return length >= this.bank.f && !(offset < this.bank.f);
        }

        public override string ToString()
        {
            // The text is formatted from the segment's i value, so filters built from segments
            // with the same i print alike.
            return string.Format("atk{0} (irreversible lifting)", (object)this.segment.i);
        }
    }
}
