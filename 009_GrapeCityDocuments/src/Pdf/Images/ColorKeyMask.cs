using System;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The colour key mask of an image (an array as its Mask entry, PDF 1.7, 8.9.6.4): a minimum
    /// and a maximum per component, in raw sample values; a pixel whose every component falls
    /// within its pair is not painted.
    /// </summary>
    internal sealed class ColorKeyMask
    {
        private readonly int[] m_Ranges;

        /// <summary>Makes the mask of the pairs (2 values a component).</summary>
        internal ColorKeyMask(int[] ranges)
        {
            m_Ranges = ranges ?? throw new ArgumentNullException(nameof(ranges));
        }

        private bool In(int component, int value) => value >= m_Ranges[2 * component] && value <= m_Ranges[2 * component + 1];

        /// <summary>Tells whether a one-component sample is masked.</summary>
        internal bool Test(int value) => In(0, value);

        /// <summary>Tells whether a three-component sample is masked.</summary>
        internal bool Test(int c0, int c1, int c2) => In(0, c0) && In(1, c1) && In(2, c2);

        /// <summary>Tells whether a sample of any number of components is masked.</summary>
        internal bool Test(int[] components)
        {
            for (int i = 0; i < components.Length; i++)
            {
                if (2 * i + 1 >= m_Ranges.Length || !In(i, components[i]))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// How a raw image sample maps onto a component value: Min + sample * Range, where Range is
    /// the step of one sample unit ((Dmax - Dmin) / (2 ^ bits - 1), PDF 1.7, 8.9.5.2).
    /// </summary>
    internal struct DecodeRange
    {
        /// <summary>The value of sample 0.</summary>
        public float Min;

        /// <summary>The value one sample unit adds.</summary>
        public float Range;

        public DecodeRange(float min, float range)
        {
            Min = min;
            Range = range;
        }
    }
}
