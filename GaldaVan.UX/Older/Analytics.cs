/*
 * Loads a star-system index from a CSV file, fills a working set of systems with station commodity
 * prices from OCR .csv files, cached EDDN .json files and live EDDN updates, and searches those
 * prices for profitable trades. A system reaches the working set only when price data names it,
 * and it is copied in from the index at that point, so the index must be loaded before any price
 * data. The Archive attribute marks a file as not yet read: the CSV scan reads only files that
 * have it and clears it afterwards, and SetAllArchiveFlags sets it on every file. Loader methods
 * gather messages into lists instead of throwing.
 */
using System;
using GaldaVan.Elite;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using GaldaVan.EDDN;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace GaldaVan.UX { 
  public class Analytics {
    /// <summary>
    /// Loaded from the registry in the constructor; its CsvDataFolder and EddnDataFolder drive
    /// every file lookup below.
    /// </summary>
    public Settings Settings = new Settings();
    /// <summary>
    /// Working set: systems that have received at least one price update, promoted from the index
    /// on first use.
    /// </summary>
    GaldaVan.Elite.StarSystems myStarSystems = new StarSystems();
    /// <summary>
    /// Every system read from StarSystems.csv, with coordinates; the lookup source when a system
    /// first appears in price data.
    /// </summary>
    GaldaVan.Elite.StarSystems myStarSystemIndex = new StarSystems();
    List<Commodity> myRareGoods = new List<Commodity>();
    /// <summary>
    /// One connection shared by ConnectEddn, ScanJsonCommodityData and CheckEddn.
    /// </summary>
    GaldaVan.EDDN.Connection myEddn = new GaldaVan.EDDN.Connection();

    /// <summary>
    /// This class only appends to it, so messages from successive load and connect calls
    /// accumulate.
    /// </summary>
    public List<string> LoadingErrors = new List<string>();

    public Analytics() {
      Settings.LoadFromRegistry();
    }

    /// <summary>
    /// Run this first: both station loaders skip their scan without any message while the index is
    /// empty.
    /// </summary>
    public void LoadStarSystems(ProgressBar pb, ref bool abort) {
      List<string> loadingErrors = new List<string>();
      loadingErrors.AddRange(LoadStarSystemIndex());
      LoadingErrors.AddRange(loadingErrors);
    }

    public void LoadCsvStationData(ProgressBar pb, ref bool abort) {
      List<string> loadingErrors = new List<string>();
      // An empty index means no scan and no message, since no system could be placed.
      if (StarSystemIndex.Count > 0) {
        if (Directory.Exists(Settings.CsvDataFolder)) {
          loadingErrors.AddRange(ScanCsvCommodityData(pb));
        }
        else {
          loadingErrors.Add(string.Format("Cannot find OCR (.csv) directory {0}", Settings.CsvDataFolder));
        }

      }
      LoadingErrors.AddRange(loadingErrors);
    }

    public void LoadJsonStationData(ProgressBar pb, ref bool abort) {
      List<string> loadingErrors = new List<string>();
      if (StarSystemIndex.Count > 0) {
        if (Directory.Exists(Settings.EddnDataFolder)) {
          loadingErrors.AddRange(ScanJsonCommodityData(pb));
        }
        else {
          loadingErrors.Add(string.Format("Cannot find EDDN (.json) directory {0}", Settings.EddnDataFolder));
        }

      }
      LoadingErrors.AddRange(loadingErrors);
    }

    /// <summary>
    /// Connects only when the EDDN folder exists, because CheckEddn saves received updates there.
    /// </summary>
    public void ConnectEddn() {
      List<string> loadingErrors = new List<string>();
      if (Directory.Exists(Settings.EddnDataFolder)) {
        myEddn.Connect();
        // Copies out whatever errors the connection recorded during Connect.
        myEddn.CopyErrors(loadingErrors);
      }
      else {
        loadingErrors.Add(string.Format("Not connecting to EDDN because the EDDN (.json) directory does not exist: {0}", Settings.EddnDataFolder));
      }
      LoadingErrors.AddRange(loadingErrors);
    }

    public StarSystems StarSystems { get { return myStarSystems; } }
    public StarSystems StarSystemIndex { get { return myStarSystemIndex; } }
    public List<Commodity> RareGoods { get { return myRareGoods; } }

    /// <summary>
    /// Skips the header, then reads name, X, Y, Z and a timestamp in column 5 from each line;
    /// column 4 is not read. A bad line is recorded with its text and exception and skipped, and a
    /// missing file or a read failure ends the load with one message.
    /// </summary>
    public List<string> LoadStarSystemIndex() {
      // en-US parsing keeps "12.5" meaning twelve and a half even when the user's culture uses a
      // decimal comma.
      System.IFormatProvider uS_Format = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
      List<string> errors = new List<string>();
      try {
        string csvPath = StarSystemCsvFile;
        if (!File.Exists(csvPath)) {
          errors.Add(string.Format("Unable to location star-system index: {0}", csvPath));
          return errors;
        }
        using (StreamReader sr = new StreamReader(csvPath)) {
          sr.ReadLine();
          while (sr.Peek() != -1) {
            string line = sr.ReadLine();
            try {
              string[] tokens = line.Split(',');
              StarSystem system = new StarSystem();
              system.Name = StarSystem.ScrubNames(StarSystem.UnescapeSingleQuotes(tokens[0]));
              system.Coordinates.X = float.Parse(tokens[1], uS_Format);
              system.Coordinates.Y = float.Parse(tokens[2], uS_Format);
              system.Coordinates.Z = float.Parse(tokens[3], uS_Format);
              // The pattern matches the whole value, so for "2015-01-02 03:04:05" Regex.Split
              // returns an empty string, the six captured groups, then an empty string; indexes 1
              // to 6 are year, month, day, hour, minute, second.
              string[] datetimeTokens = Regex.Split(StarSystem.UnescapeSingleQuotes(tokens[5]), @"(.*)-(.*)-(.*) (.*):(.*):(.*)");
              system.LastKnownGood = new DateTime(int.Parse(datetimeTokens[1]), int.Parse(datetimeTokens[2]), int.Parse(datetimeTokens[3]),
                                                   int.Parse(datetimeTokens[4]), int.Parse(datetimeTokens[5]), int.Parse(datetimeTokens[6]));
              myStarSystemIndex.Add(system);
            }
            catch (Exception ex) {
              errors.Add(string.Format("{0}\n{1}", line, ex));
            }
          }
        }
      }
      catch (Exception ex) {
        errors.Add(ex.ToString());
      }
      return errors;
    }

    /// <summary>
    /// Looks in the working set first, then the index, adding an index hit to the working set;
    /// returns false and drops the price when the name is in neither.
    /// </summary>
    public bool UpdateCommodity(string systemName, string stationName, Commodity commodity) {
      StarSystem system = null;
      if (!myStarSystems.TryFindSystem(systemName, out system)) {
        if (myStarSystemIndex.TryFindSystem(systemName, out system)) {
          myStarSystems.Add(system);
        }
        else {
          return false;
        }
      }
      GaldaVan.Elite.Station station = system.UpdateStation(stationName);
      station.UpdateCommodity(commodity);
      return true;
    }

    string StarSystemCsvFile {
      get {
        return Path.Combine(Settings.CsvDataFolder, "StarSystems.csv");
      }
    }

    /// <summary>
    /// Excludes the index and any file whose name contains COMMODITIES (case-insensitive), orders
    /// by creation time so files are applied oldest first, and keeps only files still flagged
    /// Archive, meaning not yet scanned.
    /// </summary>
    string[] CsvFiles {
      get {
        if (!Directory.Exists(Settings.CsvDataFolder)) return new string[0];
        string[] files = Directory.EnumerateFiles(Settings.CsvDataFolder, "*.csv")
                         .Where(path => !(Path.GetFileNameWithoutExtension(path).ToUpper().Contains("STARSYSTEMS")))
                         .Where(path => !(Path.GetFileNameWithoutExtension(path).ToUpper().Contains("COMMODITIES")))
                         .OrderBy(path => File.GetCreationTime(path))
                         .Where(path => (FileAttributes.Archive == (File.GetAttributes(path) & FileAttributes.Archive)))
                         .ToArray<string>();
        return files;
      }
    }

    /// <summary>
    /// Same selection as CsvFiles but ignoring the Archive flag; SetAllArchiveFlags walks this
    /// list.
    /// </summary>
    public string[] CsvFilesAll {
      get {
        if (!Directory.Exists(Settings.CsvDataFolder)) return new string[0];
        string[] files = Directory.EnumerateFiles(Settings.CsvDataFolder, "*.csv")
                         .Where(path => !(Path.GetFileNameWithoutExtension(path).ToUpper().Contains("STARSYSTEMS")))
                         .Where(path => !(Path.GetFileNameWithoutExtension(path).ToUpper().Contains("COMMODITIES")))
                         .OrderBy(path => File.GetCreationTime(path))
                         .ToArray<string>();
        return files;
      }
    }

    /// <summary>
    /// Files over 1,000,000 bytes, excluding only the index by name; not ordered.
    /// </summary>
    string[] CsvFilesLarge {
      get {
        if (!Directory.Exists(Settings.CsvDataFolder)) return new string[0];
        string[] files = Directory.EnumerateFiles(Settings.CsvDataFolder, "*.csv")
                         .Where(path => !(Path.GetFileNameWithoutExtension(path).ToUpper().Contains("STARSYSTEMS")))
                         .Where(path => new FileInfo(path).Length > 1000000)
                         .ToArray<string>();
        return files;
      }
    }

    /// <summary>
    /// Unread JSON files, oldest creation time first.
    /// </summary>
    public string[] JsonFiles {
      get {
        if (!Directory.Exists(Settings.EddnDataFolder)) return new string[0];
        string[] files = Directory.EnumerateFiles(Settings.EddnDataFolder, "*.json")
                         .OrderBy(path => File.GetCreationTime(path))
                         .Where(path => (FileAttributes.Archive == (File.GetAttributes(path) & FileAttributes.Archive)))
                         .ToArray<string>();
        return files;
      }
    }

    public string[] JsonFilesAll {
      get {
        if (!Directory.Exists(Settings.EddnDataFolder)) return new string[0];
        string[] files = Directory.EnumerateFiles(Settings.EddnDataFolder, "*.json")
                         .OrderBy(path => File.GetCreationTime(path))
                         .ToArray<string>();
        return files;
      }
    }

    /// <summary>
    /// File.SetAttributes replaces every attribute with Archive alone, so flags such as ReadOnly or
    /// Hidden are dropped too; afterwards the next scan rereads every file.
    /// </summary>
    public void SetAllArchiveFlags() {
      foreach (string path in CsvFilesAll) {
        File.SetAttributes(path, FileAttributes.Archive);
      }
      foreach (string path in JsonFilesAll) {
        File.SetAttributes(path, FileAttributes.Archive);
      }
    }

    /// <summary>
    /// CSV data is applied before JSON, each only when its folder exists; unlike the Load methods
    /// this does not check that the index is loaded.
    /// </summary>
    public List<string> ScanCommodityData(ProgressBar pb) {
      List<string> loadingErrors = new List<string>();
      if (Directory.Exists(Settings.CsvDataFolder)) {
        loadingErrors.AddRange(ScanCsvCommodityData(pb));
      }
      if (Directory.Exists(Settings.EddnDataFolder)) {
        loadingErrors.AddRange(ScanJsonCommodityData(pb));
      }
      return loadingErrors;
    }

    /// <summary>
    /// One progress step per file, with DoEvents keeping the form responsive; UpdateCommodity
    /// results are ignored, so updates for unknown systems are dropped without a message.
    /// </summary>
    public List<string> ScanJsonCommodityData(ProgressBar pb) {
      List<string> loadingErrors = new List<string>();
      foreach (string path in JsonFiles) {
        pb.PerformStep();
        Application.DoEvents();
        List<Tuple<string, string, Commodity>> updates = myEddn.LoadCachedUpdates(path);
        foreach (Tuple<string, string, Commodity> t in updates) {
          UpdateCommodity(t.Item1, t.Item2, t.Item3);
        }
      }
      return loadingErrors;
    }

    /// <summary>
    /// Rewrites each large CSV, line by line, into files named "system.station.csv" in the CSV
    /// folder, skipping a line when the working set already holds a newer price for that commodity.
    /// A line that fails to parse is recorded and skipped.
    /// </summary>
    internal List<string> SplitCsvFile() {
      List<string> loadingErrors = new List<string>();
      string[] csvPaths = CsvFilesLarge;
      foreach (string path in csvPaths) {
        using (StreamReader sr = new StreamReader(path)) {
          DateTime creation = File.GetCreationTime(path);
          sr.ReadLine();
          while (sr.Peek() != -1) {
            string line = sr.ReadLine();
            try {
              string systemName;
              string stationName;
              Commodity c = Commodity.ParseCsv(line, out systemName, out stationName);
              StarSystem system = null;
              if (myStarSystems.TryFindSystem(systemName, out system)) {
                Station station = null;
                if (system.Stations.TryGetValue(stationName, out station)) {
                  Commodity isCurrent = null;
                  if (station.Commodities.TryGetValue(c.Name, out isCurrent)) {
                    // Example: held price timestamp 10:00, line timestamp 09:00, so the line is
                    // skipped; equal timestamps are still written.
                    if (isCurrent.LastKnownGood > c.LastKnownGood)
                      continue;
                  }
                }
              }
              string destFile =  Path.Combine(Settings.CsvDataFolder, string.Format("{0}.{1}.csv", systemName, stationName, c.LastKnownGood.ToString("yyyy-MM-dd"), c.LastKnownGood.ToString("hh.mm.ss")));
              // Opened in append mode, so lines from several source files and runs accumulate in
              // the same destination file.
              using (StreamWriter wr = new StreamWriter(destFile, true)) {
                wr.WriteLine(line);
              }
            }
            catch (Exception ex) {
              loadingErrors.Add(ex.ToString());
            }
          }
        }
      }
      CleanUpCsvFiles();
      return loadingErrors;
    }

    public List<string> CleanUpCsvFiles() {
      List<string> errors = new List<string>();
      return errors;
    }

    /// <summary>
    /// Reads each unread CSV, applying every parsed line to the working set, then clears the file's
    /// Archive flag so CsvFiles leaves it out next time.
    /// </summary>
    public List<string> ScanCsvCommodityData(ProgressBar pb) {
      List<string> loadingErrors = new List<string>();
      foreach (string path in CsvFiles) {
        pb.PerformStep();
        Application.DoEvents();
        using (StreamReader sr = new StreamReader(path)) {
          // The file's creation time, not any time inside a line, becomes LastKnownGood for every
          // system named in this file.
          DateTime listPriceDate = File.GetCreationTime(path);
          // This could refer to a LastKnownGood system, or an Index system
          StarSystem system = null;
          while (sr.Peek() != -1) {
            string line = sr.ReadLine();
            try {
              string systemName = null;
              string stationName = null;
              Commodity c = Commodity.ParseCsv(line, out systemName, out stationName);
              if (c == null) // This is the header line
                continue;
              // The found system is kept across consecutive lines, so a run of lines for one
              // system does a single lookup; a new name forces a fresh lookup.
              if ((system != null) && (system.Name != systemName))
                system = null;
              if ((system == null) && (!myStarSystems.TryFindSystem(systemName, out system))) {
                if (myStarSystemIndex.TryFindSystem(systemName, out system)) {
                  myStarSystems.Add(system);
                }
                else {
                  // Reported once per line, so a file with many lines for an unknown system adds
                  // many messages.
                  loadingErrors.Add(string.Format("System {0} not found in the index! We need the location.", systemName));
                  continue;
                }
              }
              system.LastKnownGood = listPriceDate;
              Station station = null;
              // A station not yet known is created and registered under its name before the price
              // is applied.
              if (!system.Stations.TryGetValue(stationName, out station)) {
                station = new Station(stationName);
                system.Stations.Add(stationName, station);
              }
              station.UpdateCommodity(c);
            }
            catch (Exception ex) {
              loadingErrors.Add(string.Format("{0}\n{1}", line, ex));
            }
          }
        }
        FileAttributes attributes = File.GetAttributes(path);
        // Only Archive is removed; other attributes are kept. This runs even when some lines
        // failed.
        attributes &= (~FileAttributes.Archive);
        File.SetAttributes(path, attributes);
      }
      return loadingErrors;
    }

    /// <summary>
    /// Polls the connection once, copies its errors, and saves the batch to the EDDN folder only
    /// while no process named GaldaVan.EDDN.Logger is running. Each update is then applied to the
    /// working set. The returned list mixes errors with one status message per change of station
    /// between consecutive updates.
    /// </summary>
    public List<string> CheckEddn() {
      List<string> loadingErrors = new List<string>();
      try {
        if (myEddn != null) {
          List<Tuple<string, string, Commodity>> updates = myEddn.ReceiveUpdates();
          myEddn.CopyErrors(loadingErrors);
          Process[] loggers = Process.GetProcessesByName("GaldaVan.EDDN.Logger");
          if (loggers.Length == 0) {
            Connection.SaveJson(Settings.EddnDataFolder, updates);
          }
          if (updates != null) {
            string lastSystem = null;
            foreach (Tuple<string, string, Commodity> t in updates) {
              string systemName = t.Item1;
              string stationName = t.Item2;
              UpdateCommodity(t.Item1, t.Item2, t.Item3);
              // lastSystem holds a station name, so consecutive updates for the same station
              // produce a single message.
              if (lastSystem != stationName) {
                string s = null;
                if (loggers.Length == 0) {
                  s = string.Format("Received data for {0} in {1}", stationName, systemName);
                }
                else {
                  s = string.Format("Received data for {0} in {1}\r\nWill not save because GaldaVan.EDDN.Logger is running.", stationName, systemName);
                }
                loadingErrors.Add(s);
                lastSystem = stationName;
              }
            }
          }
        }
      }
      catch (Exception ex) {
        loadingErrors.Add(ex.ToString());
      }
      return loadingErrors;
    }

    /// <summary>
    /// Pairs each source station with every other station in all systems. A trade is one commodity
    /// sold at the source where the destination shows positive demand and a sell price above the
    /// source buy price. tradesFound counts every such pair, including pairs found by return
    /// searches. abort is checked per source system and per station pair, and also stops the
    /// recursive searches because it is passed by reference.
    /// </summary>
    public List<Trade> FindTrades(StarSystem[] systems,
                                   bool returnTrip, 
                                   StarSystem systemOrigin, GaldaVan.Elite.Station stationOrigin, bool restrictToOrigin, string commodityName,
                                   ref bool abort, ref UInt64 tradesFound, ToolStripProgressBar pb = null) {
      List<Trade> credits = new List<Trade>();
      // An empty commodity name means no filter, like null.
      if (commodityName == "") commodityName = null;
      StarSystem[] systemsToSearch = null;
      if (restrictToOrigin) {
        // With restrictToOrigin but no origin system given, every system is kept.
        systemsToSearch = systems.Where<StarSystem>(system => ((systemOrigin == null) || (system == systemOrigin))).ToArray<StarSystem>();
      }
      else {
        systemsToSearch = systems;
      }
      int count = 0;
      int max = systemsToSearch.Count();
      if (pb != null) {
        pb.Maximum = max;
        pb.Value = 0;
        Application.DoEvents();
      }
      foreach (StarSystem srcSystem in systemsToSearch) {
        count++;
        if (pb != null) {
          pb.Value += 1;
          Application.DoEvents();
        }
        if (abort) return credits;
        // A null stationOrigin keeps every station in the source system.
        var srcStations = srcSystem.Stations.Values.Where(station => ((stationOrigin == null) || (station == stationOrigin)));
        foreach (StarSystem dstSystem in systems) {
          var dstStations = dstSystem.Stations.Values;
          foreach (var srcStation in srcStations) {
            foreach (var dstStation in dstStations) {
              Application.DoEvents();
              if (abort) return credits;
              if (srcStation != dstStation) {
                Commodity[] sells = srcStation.CommoditiesForSale();
                dstStation.CommoditiesWillPurchase();
                foreach (var comm in sells.Where(comm => ((commodityName == null) || (comm.Name == commodityName)))) {
                  Commodity isPurchased = null;
                  if (dstStation.Commodities.TryGetValue(comm.Name, out isPurchased)) {
                    if ((isPurchased.Demand > 0) && isPurchased.Demand.HasValue) {
                      // Example: buy at 100 at the source and sell at 130 at the destination makes
                      // a trade; a sell price of 100 does not.
                      if (comm.BuyPrice < isPurchased.SellPrice) {
                        tradesFound++;
                        Trade returning = null;
                        if (returnTrip) {
                          StarSystem[] convertSystem = new[] { dstSystem, srcSystem };
                          // Searches outward from the destination station over just these two
                          // systems, with no progress bar and no further return trips, then keeps
                          // only trades that end back at the source station.
                          var returnTrades = FindTrades(convertSystem, false, dstSystem, dstStation, true, commodityName, ref abort, ref tradesFound);
                          var returnTrade = returnTrades.Where(trade => (trade.SourceSystem == dstSystem) && (trade.DestinationStation == srcStation));
                          foreach (var replace in returnTrade) {
                            // Keeps the highest-profit return trade; on a tie the first one found
                            // stays, and with none, returning stays null.
                            if (returning == null) returning = replace;
                            else if (replace.Profit > returning.Profit) {
                              returning = replace;
                            }
                          }
                        }
                        credits.Add(new Trade(srcSystem, srcStation, comm, dstSystem, dstStation, isPurchased, returning));
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      return credits;
    }

    public List<Trade> LocateCommodity(string commodityName) {
      List<Trade> ret = new List<Trade>();
      foreach(var system in StarSystems.AllSystems()) {
        foreach(var station in system.Stations.Values) {
        }
      }
      return ret;
    }

    /// <summary>
    /// Lists every rare good at every station in the working set as a Trade with only the source
    /// side filled and no destination.
    /// </summary>
    public List<Trade> LocateRares() {
      List<Trade> ret = new List<Trade>();
      foreach (StarSystem system in StarSystems.Select(kvp => kvp.Value)) {
        foreach (GaldaVan.Elite.Station station in system.Stations.Select(kvp => kvp.Value)) {
          if (station.HasRares) {
            foreach (Commodity rare in station.Rares.Select(kvp => kvp.Value)) {
              ret.Add(new Trade(system, station, rare, null, null, null));
            }
          }
        }
      }
      return ret;
    }
  }
}
