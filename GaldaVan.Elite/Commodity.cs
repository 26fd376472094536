/*
 * Represents one commodity's market entry at a station: buy and sell prices, demand, supply, the
 * time it was seen and, for some entries, a raw name and a production range. It also holds the
 * static name tables used to recognise commodity names. Incoming text passes through ScrubName,
 * then TypeFromName turns it into a CommodityType, and TypeName maps that type back to display
 * text through CommodityNames by its numeric value. LoadCommodityCsv fills a shared set of
 * accepted names and German, French and English maps that point each name at its English form;
 * these statics are shared by all callers and only grow. GetListHeader and GetListStrings produce
 * matching table rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace GaldaVan.Elite
{
  public class Commodity
  {
    public Guid UserGuid;
    public CommodityType Type;
    public string OriginalName;
    /// <summary>
    /// A market figure stays null when it is unknown. ForSale and WillPurchase treat null as not
    /// above zero, and GetListStrings shows it as an empty cell.
    /// </summary>
    public Nullable<uint> BuyPrice = null;
    public Nullable<uint> SellPrice = null;
    public Nullable<long> Demand = null;
    public Nullable<long> Supply = null;
    /// <summary>
    /// MinValue marks an entry that was never timed, and Age then reports a span of many years.
    /// </summary>
    public DateTime LastKnownGood = DateTime.MinValue;
    public Nullable<int> MinimumProduction = null;
    public Nullable<int> MaximumProduction = null;

    public object Tag;

    /// <summary>
    /// Holds every accepted name in any language. Only LoadCommodityCsv fills it, and CommodityList
    /// returns a fresh array copied from it.
    /// </summary>
    static HashSet<String> ourCommodityHash = new HashSet<String>();
    /// <summary>
    /// Each language map keys a localised name to its English name, so the English map maps each
    /// name to itself.
    /// </summary>
    static Dictionary<string, string> ourEnglishCommodityMap = new Dictionary<string, string>();
    static Dictionary<string, string> ourGermanCommodityMap = new Dictionary<string, string>();
    static Dictionary<string, string> ourFrenchCommodityMap = new Dictionary<string, string>();

    public Commodity(Guid userGuid, CommodityType type, uint? buyPrice, uint? sellPrice, long? demand, long? supply, DateTime lastKnownGood)
    {
      UserGuid = userGuid;
      Type = type;
      BuyPrice = buyPrice;
      SellPrice = sellPrice;
      Demand = demand;
      Supply = supply;
      LastKnownGood = lastKnownGood;
    }

    /// <summary>
    /// The chained constructor sets the market figures first, then this one adds the name as given
    /// and the production range. GetListStrings shows that name when Type is Unknown.
    /// </summary>
    public Commodity(Guid userGuid, CommodityType type, string rareName, int? minProduction, int? maxProduction, uint? buyPrice, uint? sellPrice, long? demand, long? supply, DateTime lastKnownGood)
      : this(userGuid, type, buyPrice, sellPrice, demand, supply, lastKnownGood)
    {
      OriginalName = rareName;
      MinimumProduction = minProduction;
      MaximumProduction = maxProduction;
    }

    /// <summary>
    /// List of common commodities.
    /// </summary>
    public static string[] CommodityNames = new String[] {
      "", "Advanced Catalysers", "Agri-Medicines", "Algae", "Aluminium", "Animal Meat", "Animal Monitors",
"Aquaponic Systems", "Atmospheric Processors", "Auto-Fabricators", "Basic Medicines", "Battle Weapons", "Bauxite",
"Beer", "Bertrandite", "Beryllium", "Bioreducing Lichen", "Biowaste", "Chemical Waste", "Clothing", "Cobalt", "Coffee",
"Coltan", "Combat Stabilisers", "Computer Components", "Consumer Technology", "Copper", "Crop Harvesters",
"Domestic Appliances", "Explosives", "Fish", "Food Cartridges", "Fruit And Vegetables", "Gallite", "Gallium", "Gold",
"Grain", "H.E. Suits", "Hydrogen Fuel", "Imperial Slaves", "Indite", "Indium", "Land Enrichment Systems", "Leather",
"Lepidolite", "Liquor", "Lithium", "Marine Equipment", "Microbial Furnaces", "Mineral Extractors", "Mineral Oil", "Narcotics",
"Natural Fabrics", "Non-Lethal Weapons", "Palladium", "Performance Enhancers", "Personal Weapons", "Pesticides", "Platinum",
"Polymers", "Power Generators", "Progenitor Cells", "Reactive Armour", "Resonating Separators", "Robotics", "Rutile", "Scrap",
"Semiconductors", "Silver", "Slaves", "Superconductors", "Synthetic Fabrics", "Synthetic Meat", "Tantalum", "Tea", "Titanium",
"Tobacco", "Toxic Waste", "Uraninite", "Uranium", "Water Purifiers", "Wine"
    };
    /// <summary>
    /// True when the scrubbed name parses to a CommodityType. Like TypeFromName, it throws on a
    /// null name because ScrubName dereferences it.
    /// </summary>
    public static bool IsCommodity(string name)
    {
      return (TypeFromName(name) != CommodityType.Unknown);
    }

    public static CommodityType TypeFromName(string name)
    {
      // ScrubName runs first, so its corrections feed the enum lookup.
      name = ScrubName(name);
      // Enum member names cannot hold spaces, dots or hyphens, so each one becomes an underscore:
      // 'Agri-Medicines' becomes 'Agri_Medicines'. This Enum.TryParse overload is case-sensitive
      // and also accepts numeric strings.
      name = name.Trim().Replace(" ", "_").Replace(".", "_").Replace("-", "_");
      CommodityType result = CommodityType.Unknown;
      if (Enum.TryParse<CommodityType>(name, out result))
      {
        return result;
      }
      return CommodityType.Unknown;
    }
    /// <summary>
    /// Overwrites type, name, prices, demand, supply and timestamp from another entry. UserGuid,
    /// the production bounds and Tag keep their current values.
    /// </summary>
    public void Copy(Commodity copy)
    {
      Type = copy.Type;
      OriginalName = copy.OriginalName;
      BuyPrice = copy.BuyPrice;
      SellPrice = copy.SellPrice;
      Demand = copy.Demand;
      Supply = copy.Supply;
      LastKnownGood = copy.LastKnownGood;
    }

    /// <summary>
    /// The column order must match the arrays from GetListStrings, where Sell comes before Buy.
    /// </summary>
    public static string[] GetListHeader()
    {
      return new string[] { "Station", "Commodity", "Sell", "Buy", "Demand", "Supply", "Info Age" };
    }

    public string[] GetListStrings(string stationName)
    {
      // Unknown goods show the name they arrived with, because TypeName would only give 'Unknown'.
      if (Type == CommodityType.Unknown)
      {
        // A null price, demand or supply formats as an empty string.
        return new string[] {
          stationName, 
          OriginalName, 
          SellPrice.ToString(), 
          BuyPrice.ToString(),
          Demand.ToString(),
          Supply.ToString(),
          this.Age
        };
      }
      else
      {
        return new string[] {
          stationName, 
          TypeName, 
          SellPrice.ToString(), 
          BuyPrice.ToString(),
          Demand.ToString(),
          Supply.ToString(),
          this.Age
        };
      }
    }

    public string TypeName
    {
      get
      {
        if (Type == CommodityType.Unknown)
          return "Unknown";
        // Relies on the enum's numeric values lining up with positions in CommodityNames, where
        // position 0 is the empty entry. A value past the end of the array throws.
        return Commodity.CommodityNames[(int)Type];
      }
    }

    public String Age
    {
      get
      {
        // Measured against the local clock each time it is read, so the text changes as time
        // passes.
        InfoAge infoAge = new InfoAge(LastKnownGood);
        return infoAge.ToString();
      }
    }

    public bool ForSale
    {
      get
      {
        // These are lifted comparisons: a null Supply or BuyPrice makes the result false instead
        // of throwing.
        return (Supply > 0) && (BuyPrice > 0);
      }
    }

    public bool WillPurchase
    {
      get
      {
        // Uses the same null handling as ForSale, so Demand and SellPrice must both be known and
        // positive.
        return Demand > 0 && SellPrice > 0;
      }
    }

    public static string UnescapeSingleQuotes(string str)
    {
      return StarSystem.UnescapeSingleQuotes(str);
    }

    /// <summary>
    /// Only the first matching rule in the chain is applied.
    /// </summary>
    public static string ScrubName(string name)
    {
      // The rules replace known variants. Whole-name rules swap in the complete name ('HE Suits'
      // becomes 'H.E. Suits'), while the 'Fu El' and 'Purfiers' rules patch only the matched part
      // ('Water Purfiers' becomes 'Water Purifiers').
      if (name.StartsWith("HE ") || name.StartsWith("H.E ") || name.StartsWith("H E "))
      {
        name = "H.E. Suits";
      }
      else if (name.StartsWith("H.Elio"))
      {
        name = "Heliostatic Furnaces";
      }
      else if (name.Contains("Fu El"))
      {
        name = name.Replace("Fu El", "Fuel");
      }
      else if (name.Contains("Purfiers"))
      {
        name = name.Replace("Purfiers", "Purifiers");
      }
      else if (name.Contains("Reaktivrostung"))
      {
        name = "Reaktiv Rüstung";
      }
      else if (name.Contains("Biomull") || name.Contains("Biomoll"))
      {
        name = "Biomüll";
      }
      else if (name.Contains("Hydro"))
      {
        name = "Hydrogen Fuel";
      }

      // After the chain, one stray '-' or '|' is removed from the start, or failing that from the
      // end, and the rest is trimmed: '|Gold' gives 'Gold' and 'Gold -' gives 'Gold'.
      if (name.StartsWith("-") || name.StartsWith("|"))
      {
        name = name.Substring(1).Trim();
      }
      else if (name.EndsWith("-") || name.EndsWith("|"))
      {
        name = name.Substring(0, name.Length - 1).Trim();
      }

      return name;
    }

    public static Dictionary<string, string> CommodityMapGerman { get { return ourGermanCommodityMap; } }
    public static Dictionary<string, string> CommodityMapFrench { get { return ourFrenchCommodityMap; } }
    public static Dictionary<string, string> CommodityMapEnglish { get { return ourEnglishCommodityMap; } }
    public static string[] CommodityList { get { return ourCommodityHash.ToArray(); } }

    //
    // This is used as proof that the language provided text
    // is in fact a potential valid commodity. If there are
    // are any new additions in the future, make sure to keep
    // this synced up.
    //
    public static void LoadCommodityCsv(string commodityPath)
    {
      // A missing file is ignored and leaves the tables as they are.
      if (File.Exists(commodityPath))
      {
        // Read as ISO-8859-1 so that accented German and French names decode as single characters.
        using (System.IO.StreamReader file = new System.IO.StreamReader(commodityPath, System.Text.Encoding.GetEncoding("ISO-8859-1")))
        {
          // The first line is a header and is discarded.
          string ln = file.ReadLine();

          while (file.Peek() != -1)
          {
            ln = file.ReadLine();
            // Either separator splits fields. Each row needs at least five fields, with the
            // English, German and French names in fields 2 to 4.
            var tokens = ln.Split(new char[] { ',', ';' });
            string English = tokens[2];
            string German = tokens[3];
            string French = tokens[4];

            if (string.IsNullOrEmpty(English) == false)
            {
              if (ourCommodityHash.Contains(English) == false)
                ourCommodityHash.Add(English);
            }

            if (string.IsNullOrEmpty(German) == false)
            {
              if (ourCommodityHash.Contains(German) == false)
                ourCommodityHash.Add(German);
            }

            if (string.IsNullOrEmpty(French) == false)
            {
              if (ourCommodityHash.Contains(French) == false)
                ourCommodityHash.Add(French);
            }
            // Each map keeps the first English name seen for a given localised name, and later
            // duplicates are ignored, including across repeated loads.
            if (!string.IsNullOrEmpty(English) && (ourEnglishCommodityMap.Keys.Contains(English) == false))
              ourEnglishCommodityMap.Add(English, English);

            if (!string.IsNullOrEmpty(German) && (ourGermanCommodityMap.Keys.Contains(German) == false))
              ourGermanCommodityMap.Add(German, English);

            if (!string.IsNullOrEmpty(French) && (ourFrenchCommodityMap.Keys.Contains(French) == false))
              ourFrenchCommodityMap.Add(French, English);
          }
        }
      }
    }
  }
}
