/*
 * Checks a PKCS#1 v1.5 signature by running the public-key operation on it and comparing the
 * result byte for byte with a locally built block: 00 01, a run of FF, 00, then a DER DigestInfo.
 * VerifyHash drives the steps: it strips leading zeros from the signature, applies the key, pads
 * back to the modulus length, then compares with the output of EncodeDigestInfo. The DigestInfo
 * names the hash by an OID chosen from the digest length and encoded by EncodeOid and
 * EncodeOidComponent.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Jpeg2000
{
    static class SignatureHelper
    {
        static bool BytesEqual(byte[] first, byte[] second)
        {
            // Arrays of different length are unequal; otherwise the loop returns false at the
            // first differing byte.
            bool equal = first.Length == second.Length;
            if (equal)
            {
                for (int i = 0; i < first.Length; i++)
                {
                    if (first[i] != second[i])
                    {
                        return false;
                    }
                }
            }
            return equal;
        }
        public static byte[] PadLeft(byte[] data, int length)
        {
            byte[] result = new byte[length];
            // Data is right-aligned with zeros on the left; BlockCopy throws if data is longer
            // than length.
            Buffer.BlockCopy(data, 0, result, result.Length - data.Length, data.Length);
            return result;
        }
        public static byte[] StripLeadingZeros(byte[] data)
        {
            int index = 0;
            // The index + 1 bound keeps at least one byte, so {0,0,5} becomes {5} and {0,0}
            // becomes {0}; an empty array fails on data[0].
            while (data[index] == 0 && index + 1 < data.Length)
            {
                index++;
            }
            if (index > 0)
            {
                byte[] result = new byte[data.Length - index];
                Buffer.BlockCopy(data, index, result, 0, result.Length);
                return result;
            }
            return data;
        }
        public static byte[] RsaPublicOperation(RsaEngine engine, byte[] data)
        {
            return engine.ApplyPublicKey(data);
        }
        public static bool VerifyHash(RsaEngine engine, byte[] hash, byte[] signature)
        {
            // For a 2048-bit key this is 256, the length both compared arrays must have.
            int dataLength = engine.ModulusLength;
            byte[] src = SignatureHelper.StripLeadingZeros(signature);
            // PadLeft brings the key output to exactly dataLength bytes so it lines up with the
            // expected block.
            byte[] decrypted = SignatureHelper.PadLeft(SignatureHelper.RsaPublicOperation(engine, src), dataLength);
            return SignatureHelper.BytesEqual(SignatureHelper.EncodeDigestInfo(hash, dataLength), decrypted);
        }

        public static byte[] EncodeDigestInfo(byte[] hash, int length)
        {
            // The hash length picks the algorithm: only 20, 28, 32, 48 and 64 bytes are accepted.
            string oid = SignatureHelper.GetHashOid(hash.Length);
            if (oid == null)
            {
                throw new Exception("Unsupported hash length");
            }
            //Padding structure
            // 00 || 01 || PS || 00 || T
            DerNode digestInfo = new DerNode(0x30);    //DER sequence
            DerNode algorithm = new DerNode(0x30);    //DER sequence
            algorithm.Add(new DerNode(SignatureHelper.EncodeOid(oid)));
            algorithm.Add(new DerNode(0x05));        //DER null
            digestInfo.Add(algorithm);
            DerNode digest = new DerNode(0x04, hash);
            digestInfo.Add(digest);
            byte[] encoded = digestInfo.a();
            
            // The padding is at least 8 bytes of FF. With length 256 and a 51-byte encoding,
            // padding is 256 - 51 - 3 = 202 and the block is 256 bytes.
            int paddingLength = Math.Max(8, length - encoded.Length - 3);
            byte[] result = new byte[paddingLength + encoded.Length + 3];
            // result[0] and result[paddingLength + 2] stay zero, giving the leading 00 and the
            // separator before the encoding.
            result[1] = 0x01;
            for (int i = 2; i < paddingLength + 2; i++)
            {
                result[i] = 0xff;
            }
            Buffer.BlockCopy(encoded, 0, result, paddingLength + 3, encoded.Length);
            return result;
        }

        private static string GetHashOid(int hashLength)
        {
            switch (hashLength)
            {
                case 20:
                    return "1.3.14.3.2.26";     //SHA1
                case 28:
                    return "2.16.840.1.101.3.4.2.4";    //SHA224
                case 32:
                    return "2.16.840.1.101.3.4.2.1";    //SHA256
                case 48:
                    return "2.16.840.1.101.3.4.2.2";    //SHA384
                case 64:
                    return "2.16.840.1.101.3.4.2.3";    //SHA512
                default:
                    return null;
            }
        }
        static byte[] EncodeOid(string oid)
        {
            if (oid == null)
            {
                throw new ArgumentNullException("str");
            }
            char[] separator = new char[]
            {
                '.'
            };
            string[] parts = oid.Split(separator);
            uint[] components = new uint[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // Components above int.MaxValue make int.Parse throw OverflowException.
                components[i] = (uint)int.Parse(parts[i], CultureInfo.InvariantCulture);
            }
            // Five bytes suffice per component, since a 32-bit value needs at most five 7-bit
            // groups.
            byte[] buffer = new byte[components.Length * 5];
            int length = 0;
            if (components.Length < 2)
            {
                throw new Exception("Cryptography_InvalidOID");
            }
            // The first two components share one value, 40 × first + second; for an OID starting
            // 2.16 that is 96.
            byte[] encoded = SignatureHelper.EncodeOidComponent(components[0] * 40U + components[1]);
            Array.Copy(encoded, 0, buffer, length, encoded.Length);
            length += encoded.Length;
            for (int i = 2; i < components.Length; i++)
            {
                encoded = SignatureHelper.EncodeOidComponent(components[i]);

                Buffer.BlockCopy(encoded, 0, buffer, length, encoded.Length);
                length += encoded.Length;
            }
            // The content length must fit the single short-form length byte, so more than 127
            // bytes is rejected.
            if (length > 127)
            {
                throw new Exception("Cryptography_Config_EncodedOIDError");
            }
            encoded = new byte[length + 2];
            // Tag 6 marks a DER OBJECT IDENTIFIER.
            encoded[0] = 6;
            encoded[1] = (byte)length;
            Buffer.BlockCopy(buffer, 0, encoded, 2, length);
            return encoded;
        }
        /// <summary>
        /// Writes the value in base 128, most significant group first, with the high bit set on
        /// every byte but the last; 840 becomes 0x86 0x48.
        /// </summary>
        static byte[] EncodeOidComponent(uint value)
        {
            if (value < 128U)
            {
                return new byte[]
                {
                    (byte)value
                };
            }
            if (value < 16384U)
            {
                return new byte[]
                {
                    (byte)(value >> 7 | 128U), 
                    (byte)(value & 127U)
                };
            }
            if (value < 2097152U)
            {
                return new byte[]
                {
                    (byte)(value >> 14 | 128U), 
                    (byte)(value >> 7 | 128U), 
                    (byte)(value & 127U)
                };
            }
            if (value < 268435456U)
            {
                return new byte[]
                {
                    (byte)(value >> 21 | 128U), 
                    (byte)(value >> 14 | 128U), 
                    (byte)(value >> 7 | 128U), 
                    (byte)(value & 127U)
                };
            }
            return new byte[]
            {
                (byte)(value >> 28 | 128U), 
                (byte)(value >> 21 | 128U), 
                (byte)(value >> 14 | 128U), 
                (byte)(value >> 7 | 128U), 
                (byte)(value & 127U)
            };
        }
    }
}
