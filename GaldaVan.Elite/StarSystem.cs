/*
 * Models a star system with a normalised name, coordinates, a data source and its Stations
 * collection. Static helpers normalise names and map source labels to SystemSource. The
 * constructor creates the Stations collection bound to this system before setting anything else.
 * FindOrGenerate looks a station up by name and, when it is absent, creates and registers a new
 * one with Guids from GuidParser. ScrubNames title-cases a name and then restores upper case for
 * the prefixes it lists, such as HIP and LTT.
 */
using System;
using System.Linq;
using System.Text;

namespace GaldaVan.Elite
{
  public class NavigationTag
  {
    public StarSystem backTrace;
    public float distanceToOrigin;
    public StarSystem Origin;
  }
  
  /// <summary>
  /// This class encapsulates everything we know about a star
  /// system from the prospective of "trading reality".
  /// </summary>
  public class StarSystem
  {
    public Guid SystemGuid = Guid.Empty;
    public SystemSource Source;
    public string Name = "[System]";
    public Geometry.Vector3 Coordinates;
    public DateTime LastKnownGood;
    private Stations myStations;
    public object Tag;

    public StarSystem(Guid guid, SystemSource source, string name, Geometry.Vector3 coordinates, DateTime lastKnownGood)
    {
      // Created first with this system as its owner, so the collection exists before any station
      // is added.
      myStations = new Stations(this);
      SystemGuid = guid;
      Source = source;
      // Name holds the scrubbed form, not the text passed in.
      Name = ScrubNames(name);
      Coordinates = coordinates;
      LastKnownGood = lastKnownGood;
    }

    /// <summary>
    /// The Stations associated with this SystemName.
    /// </summary>
    public Stations Stations { get { return myStations; } }

    public void AddStation(Station station)
    {
      myStations.Add(station);
    }

    /// <summary>
    /// Returns the station with this name, or adds a new one built from the name alone when none
    /// exists.
    /// </summary>
    [Obsolete]
    public Station UpdateStation(string stationName)
    {
      Station found = null;
      if (myStations.TryGetValue(stationName, out found))
        return found;

      found = new Station(stationName);
      myStations.Add(found);

      return found;
    }

    /// <summary>
    /// Strips one quote from each end and turns doubled quotes into single ones: 'O''Brien' wrapped
    /// in quotes gives O'Brien.
    /// </summary>
    public static string UnescapeSingleQuotes(string str)
    {
      if (String.IsNullOrEmpty(str))
        return str;

      if (str[0] == '\'')
        str = str.Substring(1);

      if (str[str.Length - 1] == '\'')
        str = str.Substring(0, str.Length - 1);

      str = str.Replace("''", "'");
      return str;
    }

    /// <summary>
    /// Trims the name, then title-cases it. A letter is capitalised at the start and after a space,
    /// quote, hyphen or dot, and is lowered elsewhere.
    /// </summary>
    public static string ScrubNames(string name)
    {
      if (String.IsNullOrEmpty(name))
        return name;

      StringBuilder bld = new StringBuilder(name.Length);
      name = name.Trim();
      bool capitalNext = true;

      foreach (var ch in name)
      {
        if (capitalNext == true)
        {
          bld.Append(Char.ToUpper(ch));
          switch (ch)
          {
            case ' ':
            case '\'':
            case '-':
            case '.':
              break;
            default:
              capitalNext = false;
              break;
          }
        }
        else
        {
          bld.Append(Char.ToLower(ch));
          // A digit reached while lowering sets the flag, but a digit reached while the flag is
          // set clears it, so letters after digits alternate: 'a1b' gives 'A1B' but 'a12b' gives
          // 'A12b'.
          switch (ch)
          {
            case ' ':
            case '\'':
            case '-':
            case '.':
            case '0':
            case '1':
            case '2':
            case '3':
            case '4':
            case '5':
            case '6':
            case '7':
            case '8':
            case '9':
              {
                capitalNext = true;
              }
              break;
            default:
              break;
          }
        }
      }

      var result = bld.ToString();

      // Plain substring fixes applied after casing: 'hip 1234 a' is first cased to 'Hip 1234 A'
      // and then becomes 'HIP 1234 A'.
      result = result.Replace(" Oock", " Dock");
      result = result.Replace("Hr ", "HR ");
      result = result.Replace("Hip ", "HIP ");
      result = result.Replace("Col ", "COL ");
      result = result.Replace("Bd+", "BD+");
      result = result.Replace("Bd-", "BD-");
      result = result.Replace("Cd-", "CD-");
      result = result.Replace("Dx ", "DX ");
      result = result.Replace("Lp ", "LP ");
      result = result.Replace("Lf ", "LF ");
      result = result.Replace("Lpm ", "LPM ");
      result = result.Replace("Ltt ", "LTT ");
      result = result.Replace("Lft ", "LFT ");
      result = result.Replace("Lhs ", "LHS ");
      result = result.Replace("Nltt ", "NLTT ");
      result = result.Replace("Ugp ", "UGP ");
      result = result.Replace("Cf ", "CF ");

      return result;
    }


    public static SystemSource ParseSource(string strSource)
    {
      SystemSource source = SystemSource.Unknown;

      // Compared in upper case, so 'beta2' and 'Beta2-Inferred' both give Beta2. Unmatched labels
      // give Unknown, and a null label throws.
      switch (strSource.ToUpper())
      {
        case "ALPHA4":
          source = SystemSource.Alpha4;
          break;
        case "BETA1":
          source = SystemSource.Beta1;
          break;
        case "PREMIUM BETA2":
        case "BETA2":
        case "BETA2-INFERRED":
          source = SystemSource.Beta2;
          break;
        case "BETA3":
        case "BETA3-INFERRED":
          source = SystemSource.Beta3;
          break;
        case "GAMMA":
        case "GAMMA-INFERRED":
          source = SystemSource.Gamma;
          break;
        case "RELEASE 1.00-EDSTAR":
          source = SystemSource.Release_100;
          break;
        default:
          source = SystemSource.Unknown;
          break;
      }
      return source;
    }

    public bool HasTradingStation
    {
      get
      {
        // True as soon as any station reports IsTrading; false for a system with no stations.
        foreach (var station in myStations.Values)
          if (station.IsTrading) return true;
        return false;
      }
    }

    public Station FindOrGenerate(string stationName, DateTime lastKnownGood, float? ls, bool? hasLargePad, bool? hasBlackMarket, string userName)
    {
      Station found;
      // An existing station is returned unchanged, and the other arguments apply only when a new
      // one is created.
      if (!myStations.TryGetValue(stationName, out found))
      {
        // A new random Guid identifies the station, while the date-based and user-based Guids come
        // from GuidParser.
        found = new Station(Guid.NewGuid(), stationName, lastKnownGood, ls, hasLargePad, hasBlackMarket, GuidParser.ParseDateId(lastKnownGood), GuidParser.ParseUserId(userName));
        // Links the new station back to this system before it joins the collection.
        found.StarSystem = this;
        myStations.Add(found);
      }

      return found;
    }
  }
}
