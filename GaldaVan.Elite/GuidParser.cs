/*
 * Turns user identifiers and timestamps into Guids. Hex-like ids become a Guid directly, other
 * strings become the first 16 bytes of their SHA-1 hash, and a time becomes its tick count in the
 * first eight bytes followed by zeros.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace GaldaVan.Elite
{
  public static class GuidParser
  {
    static HashAlgorithm ourHash = new SHA1CryptoServiceProvider();

    public static Guid ParseUserId(string userId)
    {
      // An id with the 'EO' prefix keeps only its hex digits, which are right-padded with '0' to
      // 32.
      if (userId.StartsWith("EO"))
      {
        userId = userId.Substring(2);
        userId = Regex.Replace(userId, "[^0123456789ABCDEFabcdef]", "");
        var paddingNeeded = 32 - userId.Length;
        userId += new String('0', paddingNeeded);
        return new Guid(userId);
      }

      if (userId.Length >= 32)
      {
        userId = Regex.Replace(userId, "[^0123456789ABCDEFabcdef]", "");
        // A 36-character Guid string with hyphens scrubs to exactly 32 digits, skips this branch
        // and is hashed in its scrubbed form.
        if (userId.Length < 32)
        {
          var paddingNeeded = 32 - userId.Length;
          userId += new String('0', paddingNeeded);
          return new Guid(userId);
        }
      }

      var val = System.Text.Encoding.UTF8.GetBytes(userId);
      var hash = ourHash.ComputeHash(val);
      // SHA-1 gives 20 bytes, and only the first 16 fit a Guid.
      if (hash.Length > 16)
        Array.Resize(ref hash, 16);
      return new Guid(hash);
    }

    public static Guid ParseDateId(DateTime dateTime)
    {
      var bytes = BitConverter.GetBytes(dateTime.Ticks);
      Array.Resize(ref bytes, 16);
      return new Guid(bytes);
    }
  }
}
