/*
 * Verifies RSA PKCS#1 v1.5 signatures over the UTF-8 bytes of a text, using a public key given as
 * base64 modulus and exponent. The platform RSA class is tried first, and the RsaEngine path in
 * VerifyWithEngine serves as the fallback. The static mode field is shared by all instances: 0
 * means the platform path is untried, 1 that it has worked, and 2 that the fallback is used from
 * then on.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GrapeCity.Documents.Jpeg2000
{
    class LicenseVerifier
    {
        RSA rsa;
        private readonly RsaEngine engine = new RsaEngine(2048);

        public LicenseVerifier(string modulo, string exponent)
        {
            byte[] array = Convert.FromBase64String(modulo);
            // A null exponent falls back to the common public exponent, encoded as "AQAB".
            byte[] array2 = Convert.FromBase64String(exponent ?? "AQAB");
            try
            {
                rsa = RSA.Create();
                rsa.KeySize = 2048;
                var param = new RSAParameters
                {
                    Modulus = array,
                    Exponent = array2
                };
                rsa.ImportParameters(param);
            }
            catch (Exception)
            {
                // A failed import switches every instance to the fallback path.
                Volatile.Write(ref mode, 2);
            }
            // The fallback engine gets the same modulus and exponent. SetKey throws unless the
            // modulus is exactly 256 bytes.
            this.engine.SetKey(new BufferPair
            {
                Palette = array,
                Pixels = array2
            });
        }

        public bool VerifySignature(string text, string signBase64Str)
        {
            if (string.IsNullOrEmpty(signBase64Str))
            {
                return false;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            byte[] array = Convert.FromBase64String(signBase64Str);

            switch (Volatile.Read(ref mode))
            {
                case 0:
                    try
                    {
                        var r = rsa.VerifyData(bytes, array, HashAlgorithmName.SHA256,
                            RSASignaturePadding.Pkcs1);
                        // The first successful platform call sets mode 1, so later calls skip the
                        // try/catch.
                        Volatile.Write(ref mode, 1);
                        return r;
                    }
                    catch (Exception)
                    {
                        // Only an exception, not a false result, moves verification to the
                        // fallback, whose verdict is returned instead.
                        Volatile.Write(ref mode, 2);
                        return VerifyWithEngine(bytes, array);
                    }

                case 1:
                    return rsa.VerifyData(bytes, array, HashAlgorithmName.SHA256, 
                        RSASignaturePadding.Pkcs1);
                case 2:
                    return VerifyWithEngine(bytes, array);
            }
            return false;
        }

        private static int mode = 0;

        bool VerifyWithEngine(byte[] data, byte[] signature)
        {
            Sha256Hasher hasher = new Sha256Hasher();
            byte[] hash = hasher.a(data);
            return SignatureHelper.VerifyHash(this.engine, hash, signature);
        }
    }
}
