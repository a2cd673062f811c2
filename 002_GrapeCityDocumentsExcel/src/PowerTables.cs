using System.Numerics;

namespace GrapeCity.Documents.Excel;

/// <summary>
/// The power tables of the fast decimal-to-double parser (SpanDoubleParser): ExactPowersOfTen the powers of ten
/// a double holds exactly (10^0 .. 10^22), PowerOfFiveWord(index) the 128-bit powers of five for the decimal
/// exponents -342 .. 308, two words each (index 2 * (q + 342) the high word, the next the low
/// word), normalized so the high word's top bit is set. Positive powers are truncated; negative
/// ones are 2^k / 5^-q rounded up, so that a product with them never falls below the exact value.
/// </summary>
internal static class PowerTables
{
    private const int MinExponent = -342;
    private const int MaxExponent = 308;

    public static readonly double[] ExactPowersOfTen = BuildExactPowers();

    private static readonly ulong[] powersOfFive = BuildPowersOfFive();

    public static ulong PowerOfFiveWord(int index)
    {
        return powersOfFive[index];
    }

    private static double[] BuildExactPowers()
    {
        double[] powers = new double[23];
        double value = 1.0;
        for (int i = 0; i < powers.Length; i++)
        {
            powers[i] = value;
            value *= 10.0;
        }
        return powers;
    }

    private static ulong[] BuildPowersOfFive()
    {
        BigInteger low128 = BigInteger.One << 127;
        BigInteger high128 = BigInteger.One << 128;
        BigInteger wordMask = (BigInteger.One << 64) - 1;
        ulong[] table = new ulong[2 * (MaxExponent - MinExponent + 1)];
        for (int q = MinExponent; q <= MaxExponent; q++)
        {
            BigInteger value;
            if (q < 0)
            {
                BigInteger power5 = BigInteger.Pow(5, -q);
                int z = 0;
                while ((BigInteger.One << z) < power5)
                {
                    z++;
                }
                int bits = q >= -27 ? z + 127 : 2 * z + 128;
                value = (BigInteger.One << bits) / power5 + 1;
                while (value >= high128)
                {
                    value >>= 1;
                }
            }
            else
            {
                value = BigInteger.Pow(5, q);
                while (value < low128)
                {
                    value <<= 1;
                }
                while (value >= high128)
                {
                    value >>= 1;
                }
            }
            int index = 2 * (q - MinExponent);
            table[index] = (ulong)(value >> 64);
            table[index + 1] = (ulong)(value & wordMask);
        }
        return table;
    }
}
