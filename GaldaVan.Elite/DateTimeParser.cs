/*
 * Rebuilds a timestamp with unpadded fields into a zero-padded form that DateTime.Parse accepts,
 * reading it as UTC when no offset is given.
 */
using System;
using System.Linq;
using System.Text;

namespace GaldaVan.Elite
{
  public static class DateTimeParser
  {
    public static DateTime ParseDateTime(string timestamp)
    {
      // Example: '2015-1-5T3:4:5+1:00' splits into 2015, 1, 5, 3, 4, 5, 1 and 00, is padded to
      // each field's width and is rejoined as '2015-01-05T03:04:05+01:00'.
      var tokens = timestamp.Split(new char[] { '-', '+', 'T', ':' });

      int[] numeralSize = { 4, 2, 2, 2, 2, 2, 2, 2 };
      char[] delimiter = { '-', '-', 'T', ':', ':', '-', ':' };
      // The sixth separator sits between the seconds and the offset, so it takes the sign found in
      // the input.
      if (timestamp.Contains('+'))
        delimiter[5] = '+';

      StringBuilder sb = new StringBuilder();
      for (uint i = 0; i < tokens.Length; i++)
      {
        if (tokens[i].Length < numeralSize[i])
          tokens[i] = tokens[i].PadLeft(numeralSize[i], '0');

        sb.Append(tokens[i]);
        if (i < tokens.Length - 1)
          sb.Append(delimiter[i]);
      }

      return DateTime.Parse(sb.ToString(), null, System.Globalization.DateTimeStyles.AssumeUniversal);
    }
  }
}
