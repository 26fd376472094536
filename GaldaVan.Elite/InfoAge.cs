/*
 * Holds the age of a piece of information as a TimeSpan and converts it to and from short text
 * such as 'b: 1.50 m'. ToString picks a unit by size and adds a prefix letter from a to g that
 * rises with the unit. TryParse strips that prefix, reads the number and unit, and rebuilds the
 * span.
 */
using System;
using System.Text.RegularExpressions;

namespace GaldaVan.Elite
{
  public class InfoAge
  {
    static readonly TimeSpan OneMinute = new TimeSpan(0, 1, 0);
    static readonly TimeSpan OneHour = new TimeSpan(1, 0, 0);
    static readonly TimeSpan OneDay = new TimeSpan(1, 0, 0, 0);
    static readonly TimeSpan OneWeek = new TimeSpan(7, 0, 0, 0);
    static readonly TimeSpan OneMonth = new TimeSpan(30, 0, 0, 0);
    static readonly TimeSpan OneYear = new TimeSpan(365, 0, 0, 0);

    private TimeSpan myTimeSpan = TimeSpan.MinValue;

    public InfoAge(DateTime now, DateTime infoAge)
    {
      myTimeSpan = now - infoAge;
    }

    public InfoAge(DateTime infoAge)
    {
      // Subtracts from local time, so the timestamp should be local; a future time gives a
      // negative span.
      myTimeSpan = DateTime.Now - infoAge;
    }

    public InfoAge(TimeSpan timeSpan)
    {
      myTimeSpan = timeSpan;
    }

    static public explicit operator TimeSpan(InfoAge infoAge)
    {
      return infoAge.myTimeSpan;
    }

    public TimeSpan TimeSpan { get { return myTimeSpan; } }

    public static bool TryParse(string str, out InfoAge infoAge)
    {
      infoAge = null;
      // Removes the prefix that ToString adds. The '.' matches any character, so 'b: 1.50 m'
      // becomes '1.50 m'.
      str = Regex.Replace(str, @".: ", "");
      // The number part allows a sign, ':' and ',' as well as digits, but the double parse below
      // uses the current culture.
      Match match = Regex.Match(str, @"(-?[0123456789:.,]+) (.+)");
      if(!match.Success)
      {
        return false;
      }

      var dblStr = match.Groups[1].Value;
      var value = 0.0;

      if (double.TryParse(dblStr, out value) == false)
      {
        return false;
      }

      TimeSpan age;
      var timeSpanId = match.Groups[2].Value.Trim();
      switch (timeSpanId)
      {
        case "s":
          age = TimeSpan.FromSeconds(value);
          break;
        case "m":
          age = TimeSpan.FromMinutes(value);
          break;
        case "h":
          age = TimeSpan.FromHours(value);
          break;
        case "d":
          age = TimeSpan.FromDays(value);
          break;
        case "wk":
          age = TimeSpan.FromDays(value * 7);
          break;
        case "mn":
          // A month counts as 365/12 days, the same length ToString divides by, so '1.00 mn' comes
          // back as about 30.42 days.
          age = TimeSpan.FromDays(value * 365.0 / 12.0);
          break;
        case "yr":
          age = TimeSpan.FromDays(value * 365.0);
          break;
        default:
          return false;
      }
      infoAge = new InfoAge(age);
      return true;
    }

    public override string ToString()
    {
      // The thresholds are tested from smallest to largest, so a negative span lands in the
      // seconds case. Example: 90 seconds fails this test, passes the hour test and gives 'b: 1.50
      // m'. The month case starts at 30 days but divides by 365/12, so 29 days gives 'e: 4.14 wk'
      // and 31 days gives 'f: 1.02 mn'.
      if (myTimeSpan < OneMinute)
      {
        return string.Format("a: {0:F2} s", myTimeSpan.TotalSeconds);
      }
      else if (myTimeSpan < OneHour)
        return string.Format("b: {0:F2} m", myTimeSpan.TotalMinutes);
      else if (myTimeSpan < OneDay)
        return string.Format("c: {0:F2} h", myTimeSpan.TotalHours);
      else if (myTimeSpan < OneWeek)
        return string.Format("d: {0:F2} d", myTimeSpan.TotalDays);
      else if (myTimeSpan < OneMonth)
        return string.Format("e: {0:F2} wk", myTimeSpan.TotalDays / 7.0);
      else if (myTimeSpan < OneYear)
        return string.Format("f: {0:F2} mn", myTimeSpan.TotalDays / 30.41666666666666666666);
      else
        return string.Format("g: {0:F2} yr", myTimeSpan.TotalDays / 365.0);
    }
  }
}
