/*
 * Produces and checks sheet protection password hashes in two forms. One is a salted, iterated
 * hash using a named algorithm, with salt and result carried as base64; the other is a 16-bit
 * legacy checksum written as hex. VerifyPassword picks the form by whether a legacy hash is
 * present.
 */
using System;
using System.Text;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Provides utility methods and properties for implementing authentications.
  /// </summary>
  internal static class PasswordHashing
  {
    /// <summary>
    /// Generate the authentication data for sheet level password. 
    /// </summary>
    public static string GenerateSalt()
    {
      var guid = Guid.NewGuid();
      // A new GUID's 16 bytes give 24 base64 characters of salt.
      return Convert.ToBase64String(guid.ToByteArray());
    }

		/// <summary>
		/// Compute and return the password hash based on the specified algorithm and salt.
		/// </summary>
		public static string HashPassword(string password, string hashAlgorithm, string salt, int spinCount)
    {
      var hashing = CreateHashProvider(hashAlgorithm);
      if(hashing != null)
      {
        // The salt must be valid base64, and the password follows the salt bytes encoded as UTF-16
        // little-endian.
        byte[] saltBytes = Convert.FromBase64String(salt);
        byte[] pwdBytes = Encoding.Unicode.GetBytes(password);
        byte[] cnct = new byte[saltBytes.Length + pwdBytes.Length];
        Buffer.BlockCopy(saltBytes, 0, cnct, 0, saltBytes.Length);
        Buffer.BlockCopy(pwdBytes, 0, cnct, saltBytes.Length, pwdBytes.Length);
        byte[] res = hashing.ComputeHash(cnct);
        // Each round hashes the previous digest followed by the round index as 4 bytes in platform
        // byte order; a spinCount of 0 or less leaves the single salted hash.
        for(int i = 0; i < spinCount; ++i)
        {
          byte[] cnct2 = new byte[res.Length + 4];
          Buffer.BlockCopy(res, 0, cnct2, 0, res.Length);
          Buffer.BlockCopy(BitConverter.GetBytes(i), 0, cnct2, res.Length, 4);
          res = hashing.ComputeHash(cnct2);
        }
        return Convert.ToBase64String(res);
      }
      else
      {
        throw new NotSupportedException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionNotSupportDecrypt);
      }
    }

    /// <summary>
    /// Create a hash provider with the specified name.
    /// </summary>
    /// <param name="cryptoProviderName"></param>
    /// <returns>the hash provider object with the specified name.</returns>
    private static System.Security.Cryptography.HashAlgorithm CreateHashProvider(string cryptoProviderName)
    {
      // Names match exactly and case-sensitively, with or without hyphens. Known but unsupported
      // names throw here, and unknown names return null, so HashPassword throws the same
      // exception.
      switch(cryptoProviderName)
      {
      case "MD4":
        return new Md4Hash();

      case "MD5":
        return System.Security.Cryptography.MD5.Create();

      case "SHA-1":
      case "SHA1":
        return System.Security.Cryptography.SHA1.Create();


      case "SHA-256":
      case "SHA256":
        return System.Security.Cryptography.SHA256.Create();

      case "SHA-384":
      case "SHA384":
        return System.Security.Cryptography.SHA384.Create();

      case "SHA-512":
      case "SHA512":
        return System.Security.Cryptography.SHA512.Create();

      case "MD2":
      case "RIPEMD-128":
      case "RIPEMD-160":
      case "RIPEMD128":
      case "RIPEMD160":
      case "WHIRLPOOL":
        throw new NotSupportedException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionNotSupportDecrypt);

      default:
        return null;
      }
    }

    /// <summary>
    /// Compute password hash
    /// </summary>
    public static string LegacyPasswordHash(string password)
    {
      int len = password.Length;
      // An empty password hashes to "0".
      if(len == 0)
      {
        return 0.ToString("X");
      }
      ushort checkSum = 0;
      // Characters are folded from last to first: each is XORed in, then the value rotates left by
      // one within 15 bits. Example "a": 0x61 becomes 0xC2, XOR 0xCE4B gives 0xCE89, and XOR with
      // length 1 gives "CE88".
      for(int i = len - 1; i >= 0; --i)
      {
        checkSum ^= password[i];
        checkSum = (ushort)(((checkSum >> 14) & 0x01) | ((checkSum << 1) & 0x7fff));
      }
      checkSum ^= 0xce4b;
      checkSum ^= (ushort)len;
      return checkSum.ToString("X");
    }

    public static bool VerifyPassword(string password, string legacyPasswordHash, string algorithmName, string base64Salt, int spinCount, string base64PasswordHash)
    {
      // An empty legacy hash selects the iterated comparison. Both comparisons are ordinal, so a
      // stored legacy hash must exactly match the uppercase, unpadded hex form.
      if(string.IsNullOrEmpty(legacyPasswordHash))
      {
        if(String.Equals(base64PasswordHash, HashPassword(password, algorithmName, base64Salt, spinCount)))
        {
          return true;
        }
      }
      else
      {
        if(String.Equals(legacyPasswordHash, LegacyPasswordHash(password)))
        {
          return true;
        }
      }
      return false;
    }
  }
}
