/*
 * Converts between big-endian unsigned byte arrays and non-negative BigInteger values. Input gains
 * a zero sign byte, and output drops leading zeros.
 */
using System;
using System.Linq;
using System.Numerics;

namespace GrapeCity.Documents.Jpeg2000
{
    class BigIntegerConverter
    {
        public static BigInteger FromLittleEndian(byte[] data)
        {
            return new BigInteger(data.Reverse().Concat(new byte[]{0}).ToArray());
        }

        public static byte[] ToUnsignedBytes(BigInteger value)
        {
            return value.ToByteArray().Reverse().SkipWhile(o=> o == 0).ToArray();
        }
    }
}
