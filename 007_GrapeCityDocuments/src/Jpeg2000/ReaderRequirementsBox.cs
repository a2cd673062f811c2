/*
 * Models a reader-requirements box as a list of standard feature numbers plus a list of vendor
 * GUIDs. Create builds an instance from up to four flags, DescribeFeature turns a feature number
 * into a readable label, and ToBytes serializes the standard features using a two-byte mask for
 * each. ToBytes does not write vendor features or IsJp2Compatible; they are only stored, counted
 * and shown by ToString.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class ReaderRequirementsBox
    {
        public List<ushort> StandardFeatures
        {
            get
            {
                return this.standardFeatures;
            }
        }

        public List<Guid> VendorFeatures
        {
            get
            {
                return this.vendorFeatures;
            }
        }

        public bool IsJp2Compatible
        {
            get
            {
                return this.isJp2Compatible;
            }
            set
            {
                this.isJp2Compatible = value;
            }
        }

        /// <summary>
        /// A linear search; duplicate entries in the list are allowed and do not change the result.
        /// </summary>
        public bool HasStandardFeature(ushort feature)
        {
            return this.StandardFeatures.Contains(feature);
        }

        public bool HasVendorFeature(Guid feature)
        {
            return this.VendorFeatures.Contains(feature);
        }

        /// <summary>
        /// Known numbers fall in two ranges, 0 to 7 in the outer switch and 67 to 75 in the inner
        /// one; anything else, such as 8 or 66, yields "Unknown feature" followed by the number.
        /// </summary>
        public static string DescribeFeature(ushort feature)
        {
            switch (feature)
            {
                case 0:
                    return "No extensions (baseline)";
                case 1:
                    return "DCT only";
                case 2:
                    return "No opacity channel";
                case 3:
                    return "Single tile";
                case 4:
                    return "Less than 257 components";
                case 5:
                    return "No component subsampling";
                case 6:
                    return "Lossless compression";
                case 7:
                    return "No Part 2 extensions";
                default:
                    switch (feature)
                    {
                        case 67:
                            return "DCT transformation";
                        case 68:
                            return "Arbitrary decomposition levels";
                        case 69:
                            return "Arbitrary codeblock size";
                        case 70:
                            return "Selective arithmetic coding bypass";
                        case 71:
                            return "Reset of probability contexts";
                        case 72:
                            return "Termination on each coding pass";
                        case 73:
                            return "Vertically causal context";
                        case 74:
                            return "Predictable termination";
                        case 75:
                            return "Segmentation symbols";
                        default:
                            return string.Format("Unknown feature {0}", feature);
                    }
            }
        }

        /// <summary>
        /// Features are added in the fixed order 1, 2, 3, 4 for each flag that is true; with every
        /// flag false the list stays empty and ToBytes then yields 9 bytes.
        /// </summary>
        public static ReaderRequirementsBox Create(bool dctOnly = false, bool noOpacityChannel = false, bool singleTile = false, bool lessThan257Components = false)
        {
            ReaderRequirementsBox box = new ReaderRequirementsBox();
            if (dctOnly)
            {
                box.StandardFeatures.Add(1);
            }
            if (noOpacityChannel)
            {
                box.StandardFeatures.Add(2);
            }
            if (singleTile)
            {
                box.StandardFeatures.Add(3);
            }
            if (lessThan257Components)
            {
                box.StandardFeatures.Add(4);
            }
            return box;
        }

        public byte[] ToBytes()
        {
            // Layout: one mask-width byte, a two-byte combined mask written twice, a two-byte
            // feature count, four bytes per feature (two for its number, two for its mask) and two
            // closing zero bytes, hence 7 + 4n + 2.
            int num = this.StandardFeatures.Count;
            byte[] array = new byte[7 + num * 4 + 2];
            int num2 = 0;
            ushort num3 = 0;
            foreach (ushort num4 in this.StandardFeatures)
            {
                // Only features 1 to 16 fit a 16-bit mask, each as bit (feature - 1); any other
                // feature, including 0 and 67 to 75, adds no bit. For features {1, 3} the mask is
                // 0x0001 | 0x0004 = 0x0005.
                if (num4 >= 1 && num4 <= 16)
                {
                    num3 |= (ushort)((int)(1UL << (int)(num4 - 1)));
                }
            }
            // The leading 2 matches MaskLength, the mask width in bytes; the mask is then written
            // big-endian, high byte first.
            array[num2++] = 2;
            array[num2++] = (byte)(num3 >> 8);
            array[num2++] = (byte)(num3 & 255);
            array[num2++] = (byte)(num3 >> 8);
            array[num2++] = (byte)(num3 & 255);
            // Only the low 16 bits of the count are written, high byte first.
            array[num2++] = (byte)(num >> 8);
            array[num2++] = (byte)(num & 255);
            foreach (ushort num5 in this.StandardFeatures)
            {
                // Each feature's own mask follows the same single-bit rule; for {1, 3} the whole
                // array is 02 00 05 00 05 00 02, 00 01 00 01, 00 03 00 04, 00 00, which is
                // seventeen bytes.
                ushort val = (num5 >= 1 && num5 <= 16) ? ((ushort)(1UL << (int)(num5 - 1))) : (ushort)0;
                array[num2++] = (byte)(num5 >> 8);
                array[num2++] = (byte)(num5 & 255);
                array[num2++] = (byte)(val >> 8);
                array[num2++] = (byte)(val & 255);
            }
            array[num2++] = 0;
            array[num2] = 0;
            return array;
        }

        public override string ToString()
        {
            int count = this.StandardFeatures.Count;
            int count2 = this.VendorFeatures.Count;
            string str = this.IsJp2Compatible ? " (JP2 compatible)" : "";
            return string.Format("Reader Requirements Box: {0} standard feature(s), {1} vendor feature(s){2}", count, count2, str);
        }

        public const ushort NoExtensions = 0;

        public const ushort DctOnly = 1;

        public const ushort NoOpacityChannel = 2;

        public const ushort SingleTile = 3;

        public const ushort LessThan257Components = 4;

        public const ushort NoComponentSubsampling = 5;

        public const ushort LosslessCompression = 6;

        public const ushort NoPart2Extensions = 7;

        public const ushort DctTransformation = 67;

        public const ushort ArbitraryDecompositionLevels = 68;

        public const ushort ArbitraryCodeblockSize = 69;

        public const ushort SelectiveArithmeticCodingBypass = 70;

        public const ushort ResetProbabilityContexts = 71;

        public const ushort TerminationOnEachCodingPass = 72;

        public const ushort VerticallyCausalContext = 73;

        public const ushort PredictableTermination = 74;

        public const ushort SegmentationSymbols = 75;

        /// <summary>
        /// These repeat the values of DctOnly through NoComponentSubsampling, so either name
        /// selects the same feature number.
        /// </summary>
        public const ushort ExtensionDct = 1;

        public const ushort ExtensionOpacity = 2;

        public const ushort ExtensionSingleTile = 3;

        public const ushort ExtensionComponentLimit = 4;

        public const ushort ExtensionNoSubsampling = 5;

        private const int MaskLength = 2;

        private readonly List<ushort> standardFeatures = new List<ushort>();

        private readonly List<Guid> vendorFeatures = new List<Guid>();

        private bool isJp2Compatible = false;
    }
}
