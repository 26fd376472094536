/*
 * Loads star-system coordinates, station details and commodity prices from .csv, .bpc, .prices and
 * cached EDDN .json files into a StarSystems collection, saves that collection through a
 * DataStore, and searches it for profitable trades on several worker threads. Most loaders read
 * each pending file, merge its records, then mark the file read so later scans skip it. On Windows
 * a file is pending while its Archive attribute is set; elsewhere it is pending until this
 * instance has read it. Price records pass through IsUpdateValid and UpdateCommodity before
 * reaching a station. FindTradesParallel gives each thread a slice of the destinations, shares an
 * abort flag and per-thread counters with it, then merges and ranks what the threads found.
 */
using GaldaVan.DataStore;
using GaldaVan.Elite;
using GaldaVan.EDDN;
using GaldaVan.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace GaldaVan.UX
{
    public class Analytics
    {
        /// <summary>
        /// Loaded from the registry in the constructor; it supplies the data folders, the
        /// DeleteFiles switch and MaxTrades used throughout.
        /// </summary>
        public Settings            Settings            = new Settings();
        public NetLogParser        NetLogParser        = new NetLogParser();
        /// <summary>
        /// Every Load* method appends its errors here, and nothing in this class clears the list,
        /// so messages from successive loads pile up.
        /// </summary>
        public List<string>        LoadingErrors       = new List<string>();

        /// <summary>
        /// Written by the polling loop in FindTradesParallel on the UI thread and read by each
        /// worker once per source station; volatile makes the workers see a change without a lock.
        /// </summary>
        private volatile bool      bAbortTradeSearch;
        /// <summary>
        /// One slot per worker thread, indexed by core number and summed by the polling loop; with
        /// 32 slots, FindTradesParallel can run at most 32 cores.
        /// </summary>
        private ulong[]            myTradesFound       = new ulong[32];
        /// <summary>
        /// Per-core count of source stations visited, written with Interlocked.Increment and summed
        /// to drive the progress bar.
        /// </summary>
        private int[]              mySystemsScanned    = new int[32];
        private TimeSpan           mySearchTime = TimeSpan.FromMilliseconds(0);
        /// <summary>
        /// Collects exceptions from trade searches; worker threads add to it under a lock on the
        /// list itself.
        /// </summary>
        private List<string>       myErrors = new List<string>();
        /// <summary>
        /// The store is rooted at the working directory as it stands when this object is built.
        /// </summary>
        private DataStore.DataStore    myDataStore     = new DataStore.DataStore(Directory.GetCurrentDirectory());
        private StarSystems            myStarSystems   = new StarSystems();
        private List<Commodity>        myRareGoods     = new List<Commodity>();
        /// <summary>
        /// Ids read by LoadBlacklist; IsUpdateValid rejects any update whose Id is in this set.
        /// </summary>
        private HashSet<string>        myBlackListedIDs      = new HashSet<string>();
        private EDDN.Connection        myEddn              = new EDDN.Connection();
        private DateTime               marketHaywire     = new DateTime(2015, 1, 1);
        /// <summary>
        /// Null until CheckEddn first looks for the logger process, then fixed for the life of this
        /// object, so a logger started later goes unnoticed.
        /// </summary>
        private bool?                  bLoggerRunning = null;
        /// <summary>
        /// Full paths read during this run. IsWaiting uses it only where the Archive bit is not
        /// kept, and SetAllArchiveFlags clears it.
        /// </summary>
        private HashSet<string>        myFilesRead     = new HashSet<string>();
        /// <summary>
        /// Evaluated once per process; on Win32NT the Archive attribute marks pending files, on
        /// every other platform myFilesRead does.
        /// </summary>
        private static readonly bool   bArchiveBitKept = Environment.OSVersion.Platform == PlatformID.Win32NT;

        public CommodityStatistics CommodityStatistics = new CommodityStatistics();

        public Analytics()
        {
            // The folder and limit settings must be in place before any loader runs, because the
            // file-list properties read them.
            Settings.LoadFromRegistry();
        }

        /// <summary>
        /// Skips a header line, then reads the first field of each comma- or semicolon-separated
        /// line as a blacklisted id; the comment field may be left out.
        /// </summary>
        public void LoadBlacklist()
        {
            // A missing file leaves the blacklist as it was and records no error.
            if (!File.Exists(BlacklistCsvFile)) return;

            using (var reader = new StreamReader(BlacklistCsvFile))
            {
                // The first line is a header and is thrown away.
                reader.ReadLine();
                while (reader.Peek() != -1)
                {
                    string strLine = reader.ReadLine();
                    string[] vals = strLine.Split(new char[] { ',', ';' });

                    string ID = vals[0];
                    string comment = vals.Length > 1 ? vals[1] : "";

                    // A HashSet, so an id repeated in the file is stored once.
                    myBlackListedIDs.Add(ID);
                }
            }
        }

        public bool LoadData()
        {
            // When no store exists, myStarSystems keeps whatever it already holds.
            if (myDataStore.DataStoreExist())
            {
                myStarSystems = myDataStore.LoadData();
            }

            // Reports success only for more than 20000 systems; a smaller set stays loaded but the
            // result is false.
            return null != myStarSystems && myStarSystems.Count > 20000;
        }

        public void LoadStarSystems(ref bool abort)
        {
            List<string> errors = new List<string>();
            // Reads both system index files; their per-line parse errors end up in LoadingErrors.
            errors.AddRange(LoadStarSystemIndex());
            LoadingErrors.AddRange(errors);
        }
        /// <summary>
        /// Saves before deleting: with DeleteFiles set, source files that were already read
        /// (no longer waiting) are removed and failures are ignored.
        /// </summary>
        public void SaveData()
        {
            // The collection is saved first, so deleting source files never loses data that was
            // only in memory.
            myDataStore.SaveData(myStarSystems, true);

            if (Settings.DeleteFiles)
            {
                // The DataStore removes files of its own first; only then does this method go on
                // to the source files.
                myDataStore.DeleteSecondaryQaaFiles();

                // CsvFilesUnarchived lists only .bpc files that are no longer waiting, so a file
                // that has not been scanned yet is kept for the next run.
                foreach (string csvfile in CsvFilesUnarchived)
                {
                    try
                    {
                        // A failed delete, such as a file that is locked or already gone, is
                        // swallowed so that the remaining files are still tried.
                        File.Delete(csvfile);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // These two files are deleted whatever their Archive state. BlacklistCsvFile reads
                // from the working directory, so the BlackList.csv deleted here is a different
                // path.
                string[] auxFiles =
                {
                    Path.Combine(Settings.CsvDataFolder, @"BlackList.csv"),
                    Path.Combine(Settings.CsvDataFolder, @"Commodities.csv"),
                };

                foreach (string auxFile in auxFiles)
                {
                    try
                    {
                        File.Delete(auxFile);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Only JSON files already read are removed; pending ones stay for the next scan.
                foreach (string auxFile in JsonFilesUnarchived)
                {
                    try
                    {
                        File.Delete(auxFile);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Only .prices files already read are removed; pending ones stay for the next
                // scan.
                foreach (string auxFile in PriceFilesUnarchived)
                {
                    try
                    {
                        File.Delete(auxFile);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        public void LoadBpcCommodityData(ref bool abort)
        {
            List<string> errors = new List<string>();
            // With no systems loaded there is nothing for price rows to attach to, so the scan is
            // skipped and no error is recorded.
            if (StarSystems.Count > 0)
            {
                if (Directory.Exists(Settings.CsvDataFolder))
                {
                    errors.AddRange(ScanBpcCommodityData(ref abort));
                }
                else
                {
                    // A missing folder becomes a loading error rather than an exception.
                    errors.Add(String.Format("Cannot find OCR (.csv) directory {0}", Settings.CsvDataFolder));
                }
            }
            LoadingErrors.AddRange(errors);
        }
        public void LoadJsonStationData(ref bool abort)
        {
            List<string> errors = new List<string>();
            // Same guard as the .bpc loader: JSON updates need known systems, so an empty
            // collection skips the scan.
            if (StarSystems.Count > 0)
            {
                if (Directory.Exists(Settings.EddnDataFolder))
                {
                    errors.AddRange(ScanJsonCommodityData(ref abort));
                }
                else
                {
                    errors.Add(String.Format("Cannot find EDDN (.json) directory {0}", Settings.EddnDataFolder));
                }
            }
            LoadingErrors.AddRange(errors);
        }

        public void LoadTradeDangerousPrices(ref bool abort)
        {
            List<string> errors = new List<string>();

            // This has no folder check: PriceFiles builds a DirectoryInfo on CsvDataFolder, and
            // GetFiles throws when the folder is missing, which is not caught here.
            errors.AddRange(ScanPriceData(ref abort));

            LoadingErrors.AddRange(errors);
        }
        public List<string> ScanPriceData(ref bool abort)
        {
            List<string> errors = new List<string>();

            // Each file starts from empty parser state; the system and station pending from one
            // file never carry into the next.
            foreach (string td_file in PriceFiles)
            {
                using (System.IO.StreamReader td_reader = new System.IO.StreamReader(td_file))
                {
                    StarSystem curSys = null;
                    Station curStn = null;
                    string curSysName = null;
                    string curStnName = null;
                    DateTime curSupplydate = DateTime.MinValue;
                    // The counter is tested before it is decremented, so messages are pumped on
                    // the 1001st line and then every 1001 lines after that.
                    int iAbortCheckTimer = 1000;
                    int iLineNumber = 0;

                    while (td_reader.Peek() != -1)
                    {
                        // Returning here skips MarkRead for the current file, so a file left
                        // part-read is still pending and is read again in full next time.
                        if (abort) return errors;

                        if (iAbortCheckTimer-- == 0)
                        {
                            Application.DoEvents();
                            iAbortCheckTimer = 1000;
                        }

                        // Trimming first means indented lines and lines of only spaces are classed
                        // like any other.
                        string line = td_reader.ReadLine().Trim();
                        ++iLineNumber;

                        if (string.IsNullOrEmpty(line))
                        {
                            // Blank line reset current seller but not buyer
                            curSys = null;
                            curStn = null;
                            continue;
                        }

                        if (line.StartsWith("#!"))
                        {
                            Match match = Regex.Match(line, @".*--source=(.+)\s+--timestamp ""(.+)""");
                            if (match.Success)
                            {
                                string source = match.Groups[1].Value;
                                DateTime timestamp = ParseDateTime(match.Groups[2].Value);
                            }

                        }
                        else if (line.StartsWith("#"))
                        {
                            // Comment - ignore the line
                            continue;
                        }
                        else if (line.StartsWith("@"))
                        {
                            // An "@ system/station" line only records the names. The first group
                            // is greedy, so "@ A/B/C" gives system "A/B" and station "C".
                            Match match = Regex.Match(line, @"@ (.+)/(.+)");
                            if (match.Success)
                            {
                                // The names are resolved to objects on the first commodity line
                                // after this one, not here.
                                curSysName = StarSystem.ScrubNames(match.Groups[1].Value);
                                curStnName = Station.ScrubNames(match.Groups[2].Value);
                            }
                        }
                        else if (line.StartsWith("+"))
                        {
                        }
                        else
                        {
                            // Expects a name with no digits, then sell price, buy price, demand
                            // and supply, each of the last two possibly followed by '?' or '-',
                            // then free text and a '#' comment that must hold a timestamp.
                            Match match = Regex.Match(line, @"([^0123456789]*)\s+(\d+)\s+(\d+)\s+(\d*\??)\s+(\d*(\?|-))\s+(.*)\s*#\s*(.*)");
                            // Group 6 is the inner '?' or '-' alternative inside the supply
                            // column, which is why the free text is group 7 and the text after '#'
                            // is group 8.
                            if (match.Success)
                            {
                                string strCommodityName     = match.Groups[1].Value.Trim();
                                var sellPrice               = ParseUintNullable(match.Groups[2].Value);
                                var buyPrice                = ParseUintNullable(match.Groups[3].Value);
                                // A demand of "120?" becomes 120, and a lone "?" becomes an empty
                                // string, which parses to null.
                                var demand                  = ParseIntNullable(match.Groups[4].Value.Replace("?", ""));
                                // A supply of "45-" becomes 45, and a lone "-" or "?" becomes
                                // null.
                                var supply                  = ParseIntNullable(match.Groups[5].Value.Replace("?", "").Replace("-", ""));
                                var phrase                  = match.Groups[7].Value;
                                // The timestamp comes from group 7, the text before '#'.
                                // ParseDateTime returns MinValue when the text is not a date and
                                // can throw when a field is out of range.
                                var datetime                = ParseDateTime(phrase);
                                                                                    
                                // A zero price, demand or supply is treated as missing, the same
                                // rule ParseBpc applies.
                                if (sellPrice.HasValue && sellPrice.Value == 0) sellPrice = null;
                                if (buyPrice.HasValue && buyPrice.Value == 0) buyPrice = null;
                                if (demand.HasValue && demand.Value == 0) demand = null;
                                if (supply.HasValue && supply.Value == 0) supply = null;
                                // userid is under message.message.matches.groups[8]

                                var uploaderParts           = match.Groups[8].Value.Split(new Char[] { '_' });
                                // The uploader name is the text after '#' up to its first
                                // underscore, so "# ab_cd" gives "ab".
                                string uploaderName         = uploaderParts[0];
                                Guid uploaderGuid           = GuidParser.ParseUserId(uploaderName);
                                CommodityType commodityType = Commodity.TypeFromName(strCommodityName);

                                Commodity commodity = null;
                                // TypeFromName returns Unknown for names outside the known
                                // commodity list, and those go through the name-carrying
                                // constructor.
                                if (commodityType == CommodityType.Unknown)
                                {
                                    // An empty supply column leaves the rare's supply unknown.
                                    commodity = new Commodity(uploaderGuid, commodityType, strCommodityName, supply, supply, buyPrice, null, null, supply, datetime);
                                }
                                else
                                {
                                    commodity = new Commodity(uploaderGuid, commodityType, buyPrice, sellPrice, demand, supply, datetime);
                                }

                                // Pending names are turned into objects once, on the first priced
                                // line after an '@' line, and then cleared, so later lines in the
                                // same block reuse curStn. The lookup goes through
                                // Program.GaldaVan.StarSystems, not the myStarSystems field.
                                if ((null != curStnName) && (null != curSysName))
                                {
                                    curSys = Program.GaldaVan.StarSystems.FindOrGenerate(curSysName, datetime);
                                    curStn = curSys.FindOrGenerate(curStnName, datetime, null, null, null, uploaderName);
                                    curStnName = null;
                                    curSysName = null;
                                }
                                
                                // Lines before any '@' line, or after a blank line that cleared
                                // curStn, are parsed and then dropped.
                                if (null != curStn)
                                {
                                    curStn.UpdateCommodity(commodity);
                                }
                            }
                        }
                    }
                }

                // Marking the file as read: PriceFiles lists only files still waiting, so the next
                // scan skips this one.
                MarkRead(td_file);
            }

            return errors;
        }

        /// <summary>
        /// The string is first parsed as UTC with the current culture; the regex fallback handles a
        /// y-m-d h:m:s form whose fields may be one digit long.
        /// </summary>
        private static DateTime ParseDateTime(string line)
        {
            DateTime value;
            if (!DateTime.TryParse(line, null, DateTimeStyles.AssumeUniversal, out value))
            {
                // MinValue is what callers get when neither parse matches.
                value = DateTime.MinValue;

                // SOme of the files have an odd datetime
                Match match = Regex.Match(line, @"(\d+)-(\d+)-(\d+) (\d+):(\d+):(\d+)");

                if (match.Success)
                {
                    // Replace this ugly with a nice kludge
                    int y = int.Parse(match.Groups[1].Value);
                    int m = int.Parse(match.Groups[2].Value);
                    int d = int.Parse(match.Groups[3].Value);
                    int h = int.Parse(match.Groups[4].Value);
                    int mm = int.Parse(match.Groups[5].Value);
                    int s = int.Parse(match.Groups[6].Value);

                    // Each field is zero-padded to two digits in an ISO 8601 form with an explicit
                    // +00:00 offset, so the second parse reads one fixed layout.
                    string poorMansFormat = string.Format(@"{0}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}+00:00",
                        y,m,d,h,mm,s);

                    // A field out of range, such as a month of 13, makes DateTime.Parse throw;
                    // callers here do not catch it. With AssumeUniversal alone, the result comes
                    // back converted to local time.
                    value = DateTime.Parse(poorMansFormat, null, DateTimeStyles.AssumeUniversal);
                }
            }

            return value;
        }
        public void ConnectEddn()
        {
            List<string> errors = new List<string>();
            // The listener is started only when the JSON folder exists, since CheckEddn may save
            // received updates there.
            if (Directory.Exists(Settings.EddnDataFolder))
            {
                myEddn.StartThread();
                // Errors raised while the thread starts are collected at once and added to
                // LoadingErrors.
                myEddn.CopyErrors(errors);
            }
            else
            {
                errors.Add(String.Format("Not connecting to EDDN because the EDDN (.json) directory does not exist: {0}", Settings.EddnDataFolder));
            }
            LoadingErrors.AddRange(errors);
        }

        public void DisconnectEddn()
        {
            myEddn.StopThread();
        }

        public StarSystems StarSystems
        {
            get { return myStarSystems; }
        }

        public int StationCount
        {
            // Counted afresh on every read, over Program.GaldaVan.StarSystems, and only stations
            // whose IsTrading is true are included.
            get { return (from kvp in Program.GaldaVan.StarSystems
                               from station in kvp.Value.Stations.Values
                               where station.IsTrading
                               select station).Count(); }
        }

        public List<Commodity> RareGoods
        {
            get { return myRareGoods; }
        }

        public void LoadStationInfo()
        {
            CultureInfo cultureEnUS = CultureInfo.CreateSpecificCulture(@"en-US");

            List<string> errors = new List<string>();

            try
            {
                // Stations.csv is read before Station.csv, so for a station listed in both, the
                // values from Station.csv win.
                string [] stationFiles = new string[] {StationsCsvFile, StationCsvFile};

                foreach(string stationFile in stationFiles)
                {
                    if (File.Exists(stationFile))
                    {
                        // The file's creation time stands in for every row's timestamp, since the
                        // rows carry none.
                        DateTime filetime = File.GetCreationTime(stationFile);

                        using (StreamReader stationReader = new StreamReader(stationFile))
                        {
                            // The first line is a header and is skipped.
                            stationReader.ReadLine();
                            while (stationReader.Peek() != -1)
                            {
                                string strLine = stationReader.ReadLine();

                                try
                                {
                                    // The columns are system, station, distance, black market and
                                    // pad size. A row with fewer than five fields throws
                                    // IndexOutOfRangeException, which is caught and logged for
                                    // that row only.
                                    string[] vals       = strLine.Split(new char[] {','});
                                    string systemName   = StarSystem.ScrubNames(StarSystem.UnescapeSingleQuotes(vals[0]));
                                    string stationName  = Station.ScrubNames(StarSystem.UnescapeSingleQuotes(vals[1]));

                                    float? distanceStar = null;
                                    float distanceStarFloat = 0f;
                                    // The distance is parsed with the current culture. An
                                    // unparsable value or a zero leaves the distance null.
                                    if (Single.TryParse(vals[2], out distanceStarFloat))
                                    {
                                        if (0==distanceStarFloat)
                                        {
                                            distanceStar = null;
                                        }
                                        else
                                        {
                                            distanceStar = distanceStarFloat;
                                        }
                                    }

                                    bool? blackMarket = null;
                                    string strBlackMarket = StarSystem.UnescapeSingleQuotes(vals[3]);
                                    // The match is case-insensitive: "y" gives true, "n" gives
                                    // false, and anything else, including an empty field, gives
                                    // null.
                                    switch (strBlackMarket.ToUpper())
                                    {
                                        case "Y":
                                            blackMarket = true;
                                            break;
                                        case "N":
                                            blackMarket = false;
                                            break;
                                        default:
                                            blackMarket = null;
                                            break;
                                    }

                                    bool? largePad = null;
                                    string strLargePad = StarSystem.UnescapeSingleQuotes(vals[4]);
                                    // "L" means a large pad, "M" means no large pad, and any other
                                    // value, such as "S", gives null.
                                    switch (strLargePad.ToUpper())
                                    {
                                        case "L":
                                            largePad = true;
                                            break;
                                        case "M":
                                            largePad = false;
                                            break;
                                        default:
                                            largePad = null;
                                            break;
                                    }

                                    StarSystem curSys = null;

                                    // Locate the system
                                    if (!myStarSystems.TryFindSystem(systemName, out curSys))
                                    {
                                        errors.Add(String.Format("Missing coordinates for system {0}", systemName));
                                        continue;
                                    }

                                    Station curStation = null;
                                    if (!curSys.Stations.TryGetValue(stationName, out curStation))
                                    {
                                        byte[] b = BitConverter.GetBytes(filetime.Ticks);
                                        // The id is built from the station name's hash code and
                                        // the eight bytes of the file time's ticks, so the same
                                        // name and file time give the same id within a run.
                                        Guid entryId = new Guid(stationName.GetHashCode(), 0x776d, 0x6820, b);
                                        curStation = new Station(entryId, stationName, filetime, distanceStar,
                                                                    largePad, blackMarket,
                                                                    Guid.Empty, Guid.Empty);
                                        curSys.Stations.Add(curStation);
                                    }
                                    else
                                    {
                                        // An existing station is overwritten field by field, and a
                                        // null parsed from this file replaces a value that was
                                        // known before.
                                        curStation.LastKnownGood = filetime;
                                        curStation.HasBlackMarket = blackMarket;
                                        curStation.HasLargePad = largePad;
                                        curStation.DistanceFromStar_Ls = distanceStar;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    errors.Add(String.Format("line {0}: {1}", strLine, ex));
                                }
                            }
                        }

                        // The file is marked read once all its lines are done, even if some lines
                        // failed.
                        MarkRead(stationFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-line try, such as opening a file or setting its
                // attributes, stop the loop at that file.
                errors.Add(ex.ToString());
            }

            LoadingErrors.AddRange(errors);
        }

        public List<string> LoadStarSystemIndex()
        {
            List<string> errors = new List<string>();

            if (File.Exists(StarSystemsCsvFile))
            {
                // StarSystems.csv is read before System.csv, and both go through Merge, so a
                // system listed in both files is merged twice.
                errors.AddRange(LoadStarSystemIndexCsv(StarSystemsCsvFile));
            }

            if (File.Exists(SystemCsvFile))
            {
                errors.AddRange(LoadStarSystemIndexCsv(SystemCsvFile));
            }

            return errors;
        }

        public List<string> LoadStarSystemIndexCsv(string path)
        {
            // A fixed en-US culture makes '.' the decimal separator for coordinates whatever the
            // user's locale.
            CultureInfo cultureEnUS = CultureInfo.CreateSpecificCulture(@"en-US");
            List<string> errors = new List<string>();

            try {

                // A missing path is reported as an error instead of throwing.
                if (!File.Exists(path))
                {
                    errors.Add(String.Format("Unable to locate star-system index: {0}", path));
                    return errors;
                }

                using (StreamReader systemReader = new StreamReader(path))
                {
                    // The first line is a header and is skipped.
                    systemReader.ReadLine();

                    while (systemReader.Peek() != -1)
                    {
                        string strLine = systemReader.ReadLine();

                        try
                        {
                            string[] vals = strLine.Split(new char[] { ',' });

                            // idx 0 name 1 x 2 y 3 z 4 src 5 as of (date)
                            string systemName = StarSystem.ScrubNames(StarSystem.UnescapeSingleQuotes(vals[0]));
                            Vector3 position = new Vector3();
                            // A bad coordinate throws FormatException, and the row is logged and
                            // skipped.
                            position.X = float.Parse(vals[1], cultureEnUS);
                            position.Y = float.Parse(vals[2], cultureEnUS);
                            position.Z = float.Parse(vals[3], cultureEnUS);
                            SystemSource source = StarSystem.ParseSource(StarSystem.UnescapeSingleQuotes(vals[4]));
                            // Regex.Split includes captured groups in its result, so a value of
                            // the form a-b-c d:e:f splits into an empty leading piece, the six
                            // captured parts, and an empty trailing piece; indices 1 to 6 are
                            // year, month, day, hour, minute and second.
                            string[] date = Regex.Split(StarSystem.UnescapeSingleQuotes(vals[5]), "(.*)-(.*)-(.*) (.*):(.*):(.*)");

                            // The DateTime has Kind Unspecified. An impossible date throws, and
                            // only that row is lost.
                            DateTime dateTime = new DateTime(Int32.Parse(date[1]), Int32.Parse(date[2]), Int32.Parse(date[3]), Int32.Parse(date[4]), Int32.Parse(date[5]), Int32.Parse(date[6]));

                            long dt = dateTime.ToBinary();
                            int seed = systemName.GetHashCode();
                            byte[] b = BitConverter.GetBytes(dt);

                            // The id comes from the name's hash code and the bytes of the binary
                            // date, so the same name and date give the same id within a run.
                            Guid entryId = new Guid(seed, (short)0x5141, (short)0x4100, b);
                            StarSystem newSystem = new StarSystem(entryId, source, systemName, position, dateTime);
                            // Merge lets a system that is already known absorb the new row instead
                            // of adding it twice.
                            myStarSystems.Merge(newSystem);
                        }
                        catch (Exception ex)
                        {
                            errors.Add(String.Format("line {0}: {1}", strLine, ex));
                        }
                    }
                }

                // Reached only if the file opened and was read through; an exception before this
                // point leaves the file pending.
                MarkRead(path);

            }
            catch (Exception ex)
            {
                errors.Add(ex.ToString());
            }

            return errors;
        }

        public  bool UpdateCommodity(EDDN.CommodityUpdate update)
        {
            // Blacklisted ids and ids with an unaccepted prefix are refused before anything else
            // is checked.
            if (!IsUpdateValid(update)) return false;

            // An update is dropped when its SellPrice is above its BuyPrice, for example sell 120
            // against buy 100; when either price is null the check does not apply.
            if (null != update.Commodity.SellPrice &&
                null != update.Commodity.BuyPrice &&
                update.Commodity.SellPrice > update.Commodity.BuyPrice)
            {
                return false;
            }

            StarSystem starSystem = null;
            if (!myStarSystems.TryFindSystem(update.SystemName, out starSystem))
            {
                if (myStarSystems.TryFindSystem(update.SystemName, out starSystem))
                {
                    // We found an obscure corner case... we're finding a system we loaded through eddn
                    // and we had the system name, but not as an alias... thus we're loading the matching
                    // star system entry and we hadn't merged it to another (existing) entry until now
                    myStarSystems.Merge(starSystem);
                }
                else
                {
                    // An update for an unknown system is dropped without an error; the caller only
                    // sees false.
                    return false;
                }
            }

            // The station is resolved by name on the system, and the commodity is written to it.
            Station station = starSystem.UpdateStation(update.StationName);
            station.UpdateCommodity(update.Commodity);

            return true;
        }

        // Target files (OCR talks to us in a .csv format)
        private string StarSystemsCsvFile
        {
            get { return Path.Combine(Settings.CsvDataFolder, @"StarSystems.csv"); }
        }

        // Target files (OCR talks to us in a .csv format)
        private string SystemCsvFile
        {
            get { return Path.Combine(Settings.CsvDataFolder, @"System.csv"); }
        }

        // Target files (OCR talks to us in a .csv format)
        private string StationsCsvFile
        {
            get { return Path.Combine(Settings.CsvDataFolder, @"Stations.csv"); }
        }

        // Target files (OCR talks to us in a .csv format)
        private string StationCsvFile
        {
            get { return Path.Combine(Settings.CsvDataFolder, @"Station.csv"); }
        }

        // Target files (OCR talks to us in a .csv format)
        private string BlacklistCsvFile
        {
            // Unlike the other data files, this one is read from the working directory, not from
            // CsvDataFolder.
            get { return Path.Combine(Directory.GetCurrentDirectory(), @"Blacklist.csv"); }
        }

        // Target files (OCR talks to us in a .csv format)
        private string[] CsvFiles
        {
            get
            {
                // Although the property is named for .csv files, it only matches *.bpc files.
                var directoryInfo = new DirectoryInfo(Settings.CsvDataFolder);
                // Only files still waiting are pending; the scan marks each file read after reading
                // it.
                return directoryInfo.GetFiles("*.bpc").Where(fi => IsWaiting(fi)).Select(fi => fi.FullName).ToArray();
            }
        }

        // Target files (OCR talks to us in a .csv format)
        private string[] CsvFilesUnarchived
        {
            get
            {
                var directoryInfo = new DirectoryInfo(Settings.CsvDataFolder);
                // This is the complement of CsvFiles: .bpc files that have already been read.
                return directoryInfo.GetFiles("*.bpc").Where(fi => !IsWaiting(fi)).Select(fi => fi.FullName).ToArray();
            }
        }

        // Target files (OCR talks to us in a .csv format)
        public string[] CsvFilesAll
        {
            get
            {
                // A missing folder gives an empty array here, while CsvFiles and
                // CsvFilesUnarchived would throw.
                if (!Directory.Exists(Settings.CsvDataFolder)) return new string[] { };
                // Every .bpc file is listed, whether it is pending or has been read.
                return Directory.EnumerateFiles(Settings.CsvDataFolder, "*.bpc").ToArray();
            }
        }

        public string[] JsonFolders
        {
            get
            {
                // YYYY-MM-DD
                return (new DirectoryInfo(Settings.EddnDataFolder)).EnumerateDirectories().Select(di => di.FullName).ToArray();
            }
        }

        // Target files (EDDN talks version 1 talks to us in a json format)
        public string[] JsonFiles
        {
            get
            {
                List<string> names = new List<string>();
                foreach (string subdir in JsonFolders)
                {
                    var directoryInfo = new DirectoryInfo(subdir);
                    // Only .json files inside those subfolders are searched; a file sitting
                    // directly in EddnDataFolder is never picked up.
                    names.AddRange(directoryInfo.GetFiles("*.json").Where(fi => IsWaiting(fi)).Select(fi => fi.FullName));
                }
                return names.ToArray();
            }
        }

        // Target files (EDDN talks version 1 talks to us in a json format)
        public string[] JsonFilesUnarchived
        {
            get
            {
                List<string> names = new List<string>();
                foreach (string subdir in JsonFolders)
                {
                    var directoryInfo = new DirectoryInfo(subdir);
                    // The complement of JsonFiles: JSON files that have already been read.
                    names.AddRange(directoryInfo.GetFiles("*.json").Where(fi => !IsWaiting(fi)).Select(fi => fi.FullName));
                }
                return names.ToArray();
            }
        }

        // Target files (EDDN talks version 1 talks to us in a json format)
        public string[] JsonFilesAll
        {
            get
            {
                List<string> names = new List<string>();
                foreach (string subdir in JsonFolders)
                {
                    var directoryInfo = new DirectoryInfo(subdir);
                    // Every JSON file in every subfolder, whatever its state.
                    names.AddRange(directoryInfo.GetFiles("*.json").Select(fi => fi.FullName));
                }
                return names.ToArray();
            }
        }

        // Target files (OCR talks to us in a .prices format)
        private string[] PriceFiles
        {
            get
            {
                var directoryInfo = new DirectoryInfo(Settings.CsvDataFolder);
                // Pending *.prices files in the CSV folder, read by ScanPriceData.
                return directoryInfo.GetFiles("*.prices").Where(fi => IsWaiting(fi)).Select(fi => fi.FullName).ToArray();
            }
        }

        // Target files (OCR talks to us in a .prices format)
        private string[] PriceFilesUnarchived
        {
            get
            {
                var directoryInfo = new DirectoryInfo(Settings.CsvDataFolder);
                // .prices files that have already been read, which SaveData may delete.
                return directoryInfo.GetFiles("*.prices").Where(fi => !IsWaiting(fi)).Select(fi => fi.FullName).ToArray();
            }
        }

        // Target files (OCR talks to us in a .prices format)
        public string[] PriceFilesAll
        {
            get
            {
                // A missing folder gives an empty array instead of an exception.
                if (!Directory.Exists(Settings.CsvDataFolder)) return new string[] { };
                return Directory.EnumerateFiles(Settings.CsvDataFolder, "*.prices").ToArray();
            }
        }

        public void SetAllArchiveFlags()
        {
            // Files are reset to pending only when DeleteFiles is on; otherwise read files stay
            // read.
            if (Settings.DeleteFiles)
            {
                // Clearing the set makes every file pending again where the Archive bit is not
                // kept.
                myFilesRead.Clear();
                foreach (string file in CsvFilesAll)
                {
                    // SetAttributes replaces the whole attribute set, so attributes such as
                    // ReadOnly or Hidden are cleared and only Archive remains.
                    File.SetAttributes(file, FileAttributes.Archive);
                }
                foreach (string file in JsonFilesAll)
                {
                    File.SetAttributes(file, FileAttributes.Archive);
                }
                foreach (string file in PriceFilesAll)
                {
                    File.SetAttributes(file, FileAttributes.Archive);
                }
            }
        }

        /// <summary>
        /// On Windows a file waits to be read while its Archive bit is set. Where the file system
        /// keeps no Archive bit (Mono on Linux), a file waits until this run has read it.
        /// </summary>
        private bool IsWaiting(FileInfo fi)
        {
            if (bArchiveBitKept)
            {
                // The file is pending exactly when its Archive bit is set.
                return FileAttributes.Archive == (fi.Attributes & FileAttributes.Archive);
            }
            // On other platforms a file is pending until this instance has read it, so every file
            // counts as pending again after a restart.
            return !myFilesRead.Contains(fi.FullName);
        }

        private void MarkRead(string path)
        {
            FileAttributes attribute = File.GetAttributes(path);
            // Only the Archive bit is cleared; any other attributes are kept.
            attribute &= ~FileAttributes.Archive;
            File.SetAttributes(path, attribute);
            // The full path is stored because IsWaiting compares against FileInfo.FullName, so a
            // relative path passed here still matches.
            myFilesRead.Add(Path.GetFullPath(path));
        }

        public List<string> ScanCommodityData()
        {
            // Nothing ever sets bDummy, so this scan cannot be aborted.
            bool bDummy = false;
            List<string> errors = new List<string>();

            if (Directory.Exists(Settings.CsvDataFolder))
            {
                errors.AddRange(ScanBpcCommodityData(ref bDummy));
            }

            // The JSON scan runs whether or not the .bpc scan found its folder.
            if (Directory.Exists(Settings.EddnDataFolder))
            {
                errors.AddRange(ScanJsonCommodityData(ref bDummy));
            }

            return errors;
        }

        public List<string> ScanJsonCommodityData(ref bool abort)
        {
            List<string> errors = new List<string>();

            foreach (string fname in JsonFiles)
            {
                // Pumping messages before each file keeps the UI responsive and gives its handlers
                // a chance to set the caller's abort flag.
                Application.DoEvents();

                if (abort)
                {
                    // An abort here records "Abort", while the .bpc scan records "Aborted".
                    errors.Add(@"Abort");
                    return errors;
                }

                // A file removed after it was listed is skipped and not marked.
                if (File.Exists(fname))
                {
                    var commodityUpdateFromJson = myEddn.LoadCachedUpdates(fname);

                    foreach (var updateItem in commodityUpdateFromJson)
                    {
                        // The result of each UpdateCommodity call is ignored, so rejected updates
                        // leave no trace.
                        UpdateCommodity(updateItem);
                    }

                    // The file is marked read after all its updates have been applied.
                    MarkRead(fname);
                }
            }

            return errors;
        }

        public List<string> CleanUpCsvFiles()
        {
            List<string> errors = new List<string>();

            // Returns a new empty list and touches no files.
            return errors;
        }

        public List<string> ScanBpcCommodityData(ref bool abort)
        {
            List<string> errors = new List<string>();

            foreach (string fname in CsvFiles)
            {
                Application.DoEvents();

                if (abort)
                {
                    errors.Add("Aborted");
                    return errors;
                }

                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                using (FileStream fileStream = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    DateTime lastKnownGood = DateTime.MinValue;
                    StarSystem curSys = null;

                    while (reader.Peek() != -1)
                    {
                        string line = reader.ReadLine();

                        try
                        {
                            string systemName;
                            string stationName;
                            string originalName;

                            // Every file listed by CsvFiles ends in .bpc, so hasID is true here
                            // and the first column is read as the uploader id.
                            Commodity obj = ParseBpc(line, out systemName, out stationName, out originalName, fname.ToUpper().Contains(".BPC"));
                            // Headers, comment rows and short rows come back as null and are
                            // skipped without an error.
                            if (null == obj) continue;

                            lastKnownGood = obj.LastKnownGood > lastKnownGood ? obj.LastKnownGood : lastKnownGood;

                            // The system found for one row is kept while following rows name the
                            // same system, which saves a lookup per row.
                            if (null != curSys && curSys.Name != systemName) curSys = null;
                            if (null == curSys && !myStarSystems.TryFindSystem(systemName, out curSys))
                            {
                                // Every row for an unknown system adds its own error line.
                                errors.Add(String.Format("System {0} not found in the index! We need the location.", systemName));
                                continue;
                            }

                            Station station = null;
                            // A station not seen before is created from the name alone.
                            if (!curSys.Stations.TryGetValue(stationName, out station))
                            {
                                station = new Station(stationName);
                                curSys.Stations.Add(station);
                            }

                            EDDN.CommodityUpdate commodityUpdate = new EDDN.CommodityUpdate(curSys.Name, station.Name, "csv", obj);
                            // Going through UpdateCommodity puts .bpc rows through the same
                            // blacklist, id and price checks as EDDN updates.
                            UpdateCommodity(commodityUpdate);
                        }
                        catch (Exception ex)
                        {
                            // The error keeps the raw line as well as the exception; the rest of
                            // the file goes on.
                            errors.Add(String.Format("{0}\n{1}", line, ex));
                        }
                    }
                }

                // The file is marked read even when some of its rows failed.
                MarkRead(fname);
            }

            return errors;
        }

        public bool IsUpdateValid(EDDN.CommodityUpdate update)
        {
            // The blacklist is checked first, so an id on it is refused whatever its prefix.
            if (myBlackListedIDs.Contains(update.Id)) return false;

            // We only know we're listening to major trading systems at the moment
            // - Non-major systems can publish their data via this same schema
            // - At the moment eddn users 'EO' and 'csv' publish major 
            // - This is a protocol level thing to consider.
            return update.Id.StartsWith("EO") || update.Id.StartsWith("csv");
        }

        public List<string> CheckEddn()
        {
            List<string> errors = new List<string>();

            try
            {
                if (null != myEddn)
                {
                    List<GaldaVan.EDDN.CommodityUpdate> updates = new List<GaldaVan.EDDN.CommodityUpdate>();
                    // The updates and errors gathered by the connection thread are copied out.
                    myEddn.CopyUpdates(updates);
                    myEddn.CopyErrors(errors);

                    if (null == bLoggerRunning)
                    {
                        Process[] processes = Process.GetProcessesByName(@"GaldaVan.EDDN.Logger");
                        // The logger is looked for by process name, only once per instance.
                        bLoggerRunning =(0 != processes.Length);
                    }

                    if (!bLoggerRunning.Value)
                    {
                        // When no separate logger is running, this instance writes the received
                        // updates to the JSON folder itself.
                        myEddn.SaveJson(Settings.EddnDataFolder, updates);
                    }

                    // in the case of a standalone gui launch, not the eddn logger
                    if (null != updates)
                    {
                        string previousStationName = null;

                        // One message is added for each run of valid updates for the same station,
                        // so ten valid updates in a row for one station give one line. Each
                        // invalid update gives its own line and leaves previousStationName
                        // unchanged.
                        foreach (var updateItem in updates)
                        {
                            if (IsUpdateValid(updateItem))
                            {
                                UpdateCommodity(updateItem);

                                if (previousStationName != updateItem.StationName)
                                {
                                    string strReceivedData;

                                    if (!bLoggerRunning.Value)
                                    {
                                        strReceivedData = String.Format("Received data for {0} in {1} from {2}",
                                            updateItem.StationName, updateItem.SystemName, updateItem.Id);
                                    }
                                    else
                                    {
                                        strReceivedData = String.Format("Received data for {0} in {1}\r\nWill not save because GaldaVan.EDDN.Logger is running.",
                                            updateItem.StationName, updateItem.SystemName);
                                    }

                                    // Status messages go into the error list returned to the
                                    // caller.
                                    errors.Add(strReceivedData);
                                    previousStationName = updateItem.StationName;
                                }
                             }
                             else
                             {
                                string strReceivedData = String.Format("Received data for {0} in {1}\r\nSaved .json but ignoring data from EDDN user {2}",
                                   updateItem.StationName, updateItem.SystemName, updateItem.Id);

                                errors.Add(strReceivedData);
                              }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is returned as text instead of being thrown.
                errors.Add(ex.ToString());
            }

            return errors;
        }

        public static List<Trade> CullTrades(List<Trade> trades, int maxTrades, bool returnTrip, uint? tonnageLimit, uint? fundsLimit)
        {
            if (returnTrip)
            {
                // The trades are sorted by profit, descending, and the top maxTrades are kept;
                // with 250 trades and maxTrades 100, the best 100 are returned. The sort is
                // stable, so tied trades stay in their input order.
                trades = trades.OrderByDescending(trade => trade.ProfitWithReturn(tonnageLimit, fundsLimit)).Take(maxTrades).ToList();
            }
            else
            {
                trades = trades.OrderByDescending(trade => trade.Profit(tonnageLimit, fundsLimit)).Take(maxTrades).ToList();
            }

            return trades;
        }

        public List<Trade> FindTradesParallel(int cores, List<Station> srcStations, List<Station> dstStations, SearchParameters searchParameters, CommodityType? commodityName, ref bool abort, ref ulong tradesFound, ToolStripProgressBar pb = null)
        {
            Stopwatch watch;
            try
            {
                // The shared flag is reset before any worker starts, so an abort from an earlier
                // search does not carry over.
                bAbortTradeSearch = false;
                mySearchTime = TimeSpan.FromMilliseconds(0);

                // zero out the scoreboard
                watch = Stopwatch.StartNew();
                // Only the first cores slots are reset. A cores value above 32 throws here, and
                // the catch returns null.
                for (int i = 0; i < cores; ++i)
                {
                    myTradesFound[i] = 0;
                    mySystemsScanned[i] = 0;
                }

                // setup the new scoreboard
                if (null != pb)
                {
                    // Progress is the product of the number of cores trading with the list of destinations
                    pb.Maximum = srcStations.Count * cores;
                    pb.Value = 0;
                    Application.DoEvents();
                }

                // start with a few cpu cores, plus memory
                Thread[] worker = new Thread[cores];
                int dstBase = 0;
                // The destinations are split into equal slices and the last core takes the
                // remainder: 10 destinations on 3 cores give the ranges 0-3, 3-6 and 6-10. With
                // more cores than destinations the slice size is 0, so every core but the last
                // gets an empty list.
                int dstDelta = dstStations.Count / cores;

                var paraTrades = new List<Trade>[cores];

                for (int c = 0; c < cores; ++c)
                {
                    List<Station> paraDstStations;

                    // Bind the data
                    if (c == cores - 1)
                    {
                        paraDstStations = dstStations.GetRange(dstBase, dstStations.Count - dstBase);
                    }
                    else
                    {
                        paraDstStations = dstStations.GetRange(dstBase, dstDelta);
                        dstBase += dstDelta;
                    }

                    // Copying the loop variable gives each lambda its own core number, instead of
                    // every lambda seeing the final value of c.
                    int core = c;
                    // Each worker gets its own copy of the source list and of the search
                    // parameters; the Station objects themselves are still shared.
                    List<Station> paraSrcStations = new List<Station>(srcStations);
                    SearchParameters paraSearchParameters = new SearchParameters(searchParameters);
                    paraTrades[core] = new List<Trade>(Settings.MaxTrades * 2);

                    // Bind the thread
                    worker[c] = new System.Threading.Thread(() =>
                    {
                        FindTradesMulti(core, paraTrades[core], paraSrcStations, paraDstStations,
                            paraSearchParameters, commodityName, pb);
                    });
                }

                // Start them
                for (int c = 0; c < cores; ++c)
                {
                    // All threads are built before any starts, so no worker runs while others are
                    // still being set up.
                    worker[c].Start();
                }

                // Sync until complete or timeout
                bool bDone = false;
                while (false == bDone)
                {
                    bDone = true;
                    // The caller's abort flag is copied into the volatile field on every pass,
                    // which is how a UI abort reaches the workers.
                    bAbortTradeSearch = abort;

                    // Join them
                    for (int c = 0; c < cores; ++c)
                    {
                        // Each Join waits up to 10 ms. The loop ends only on a pass in which every
                        // worker has finished, and a finished thread joins at once.
                        bDone &= worker[c].Join(10);
                    }

                    // Print status
                    if (pb != null)
                    {
                        // Tally the hits
                        int systemsScanned = 0;
                        for (int c = 0; c < cores; ++c)
                        {
                            systemsScanned += mySystemsScanned[c];
                        }

                        // Clamping keeps the value within the progress bar's range.
                        if (systemsScanned > pb.Maximum) systemsScanned = pb.Maximum;
                        if (systemsScanned > 0)
                        {
                            pb.Value = systemsScanned;
                            pb.Value = systemsScanned - 1;
                            pb.Value = systemsScanned;
                        }
                        else
                        {
                            pb.Value = systemsScanned;
                        }
                    }

                    ulong trades = 0;
                    for (int c = 0; c < cores; ++c)
                    {
                        // The counters are read without a lock while workers are still adding to
                        // them, so the total shown is only approximate until the workers finish.
                        trades += myTradesFound[c];
                    }
                    tradesFound = trades;
                    mySearchTime = watch.Elapsed;
                    Application.DoEvents();
                }

                for (int core = 1; core < cores; ++core)
                {
                    // Once the workers are done, every other core's trades are appended to core
                    // 0's list.
                    paraTrades[0].AddRange(paraTrades[core]);

                    if (searchParameters.ReturnTrip)
                    {
                        paraTrades[0].AsParallel().OrderByDescending(trade => trade.ProfitWithReturn(searchParameters.TonnageLimit, searchParameters.FundsLimit)).Take(Program.GaldaVan.Settings.MaxTrades).ToList();
                    }
                    else
                    {
                        paraTrades[0].AsParallel().OrderByDescending(trade => trade.Profit(searchParameters.TonnageLimit, searchParameters.FundsLimit)).Take(Program.GaldaVan.Settings.MaxTrades).ToList();
                    }
                }

                List<Trade> result;
                // The final ranking uses Program.GaldaVan.Settings.MaxTrades, not this instance's
                // Settings.
                if (searchParameters.ReturnTrip)
                {
                    result = paraTrades[0].AsParallel().OrderByDescending(trade => trade.ProfitWithReturn(searchParameters.TonnageLimit, searchParameters.FundsLimit)).Take(Program.GaldaVan.Settings.MaxTrades).ToList();
                }
                else
                {
                    result = paraTrades[0].AsParallel().OrderByDescending(trade => trade.Profit(searchParameters.TonnageLimit, searchParameters.FundsLimit)).Take(Program.GaldaVan.Settings.MaxTrades).ToList();
                }

                mySearchTime = watch.Elapsed;
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is logged to myErrors and the method returns null, so callers must
                // handle a null result.
                myErrors.Add(ex.ToString());
                return null;
            }
        }

        private uint FindStationTrades(List<Trade> trades, List<Trade> returnTrades, Station srcStation, Station dstStation, SearchParameters searchParameters, CommodityType? commodityName, uint worstTrade)
        {
            uint tradesFound = 0;

            // With a commodity filter set, a source that does not sell that commodity yields no
            // trades at once.
            if (commodityName != null && null == srcStation.CommoditiesForSale[(int)commodityName])
            {
                return tradesFound;
            }

            // The loop covers either every commodity slot or the single slot named by the filter.
            int begin = 0;
            int end = srcStation.CommoditiesForSale.Length;
            if (commodityName != null)
            {
                begin = (int)commodityName;
                end = begin + 1;
            }

            Trade returnTrade = null;

            // Dual pass - limit effort to where the price spreads are favorable - ignoring cap limits and such
            if (searchParameters.ReturnTrip)
            {
                // The buffer is shared across calls from the same worker, so it is emptied first.
                returnTrades.Clear();
                SearchParameters returnSearchParameters = new SearchParameters(searchParameters);
                returnSearchParameters.ReturnTrip = false;
                FindStationTrades(returnTrades, null, dstStation, srcStation, returnSearchParameters,
                    null, worstTrade);

                foreach (Trade potentialReturnTrade in returnTrades)
                {
                    // Among the return candidates that are not rejected, the one with the highest
                    // one-way profit is kept; returnTrade stays null if none qualifies.
                    if (searchParameters.RejectTrade(potentialReturnTrade)) continue;

                    if (null == returnTrade)
                    {
                        returnTrade = potentialReturnTrade;
                    }
                    else if (potentialReturnTrade.Profit(searchParameters.TonnageLimit, searchParameters.FundsLimit) >
                            returnTrade.Profit(searchParameters.TonnageLimit, searchParameters.FundsLimit))
                    {
                        returnTrade = potentialReturnTrade;
                    }
                }
            }

            for (int i = begin; i < end; ++i)
            {

                var commoditySrc = srcStation.CommoditiesForSale[i];
                var commodityDst = dstStation.CommoditiesWillPurchase[i];
                // A trade needs the commodity on sale at the source and wanted at the destination.
                if (null == commoditySrc || null == commodityDst) continue;

                if (searchParameters.RejectSourceCommodity(commoditySrc) ||
                    searchParameters.RejectDestinationCommodity(commodityDst))
                {
                    continue;
                }

                // Supply and demand must both be known and positive.
                if (null == commoditySrc.Supply || commoditySrc.Supply <= 0) continue;
                if (null == commodityDst.Demand || commodityDst.Demand <= 0) continue;
                // Both prices must be known, and the buy price must be strictly below the
                // destination's sell price: buying at 100 and selling at 100 is rejected, while
                // selling at 101 is accepted.
                if (null == commoditySrc.BuyPrice || commoditySrc.BuyPrice >= commodityDst.SellPrice ||
                    null == commodityDst.SellPrice) continue;

                Trade newTrade = new Trade(srcStation.StarSystem, srcStation, commoditySrc, dstStation.StarSystem, dstStation, commodityDst);

                uint profit = 0;

                if (!searchParameters.RejectTrade(newTrade))
                {
                    // The count includes every trade that passes RejectTrade, even one not added
                    // because its profit does not beat worstTrade.
                    ++tradesFound;

                    if (searchParameters.ReturnTrip)
                    {
                        // The best return leg is attached to every outbound trade for this pair
                        // and may be null.
                        newTrade.ReturnTrip = returnTrade;
                        profit = newTrade.ProfitWithReturn(searchParameters.TonnageLimit, searchParameters.FundsLimit);
                        // worstTrade starts at 0, so any trade with a positive profit is kept
                        // until culling raises the bar.
                        if (profit > worstTrade)
                        {
                            trades.Add(newTrade);
                        }
                    }
                    else
                    {
                        profit = newTrade.Profit(searchParameters.TonnageLimit, searchParameters.FundsLimit);
                        if (profit > worstTrade)
                        {
                            trades.Add(newTrade);
                        }
                    }
                }
            }

            return tradesFound;
        }

        public List<string> Errors { get { return myErrors; } }

        public void FindTradesMulti(int core, List<Trade> trades, List<Station> srcStations, List<Station> dstStations, SearchParameters searchParameters, CommodityType? commodityName, ToolStripProgressBar pb = null)
        {
            // The capacity is one slot per commodity type: the highest enum value plus one.
            List<Trade> returnTrades = new List<Trade>(1 + Enumerable.Max(Enum.GetValues(typeof(Elite.CommodityType)).Cast<int>()));

            try
            {
                uint worstTrade = 0;

                foreach (Station dst in dstStations)
                {
                    // Every destination starts out allowed. Each worker marks only the
                    // destinations in its own slice, since the slices do not overlap.
                    dst.Tag = true;
                }

                foreach (Station src in srcStations)
                {
                    if (null != pb)
                    {
                        // The counter only moves when a progress bar was given; Interlocked keeps
                        // the increment atomic for the UI thread reading it.
                        Interlocked.Increment(ref mySystemsScanned[core]);
                        Thread.Sleep(0);
                    }

                    // The abort flag is checked once per source station, so a worker finishes its
                    // current source before it stops.
                    if (bAbortTradeSearch) return;


                    if (searchParameters.RejectSourceStation(src)) continue;

                    if (null != commodityName && null == src.CommoditiesForSale[(int)commodityName])
                    {
                        continue;
                    }

                    // Once the list holds more than twice MaxTrades, it is culled back to
                    // MaxTrades and worstTrade is raised to the profit of the last trade kept.
                    // With MaxTrades 100, the list is cut from 201 to 100, and later trades must
                    // beat the 100th.
                    if (trades.Count > 2 * Settings.MaxTrades)
                    {
                        List<Trade> culled = CullTrades(trades, Settings.MaxTrades, searchParameters.ReturnTrip, searchParameters.TonnageLimit, searchParameters.FundsLimit);
                        trades.Clear();
                        trades.AddRange(culled);

                        if (searchParameters.ReturnTrip)
                        {
                            worstTrade = trades.Last().ProfitWithReturn(searchParameters.TonnageLimit, searchParameters.FundsLimit);
                        }
                        else
                        {
                            worstTrade = trades.Last().Profit(searchParameters.TonnageLimit, searchParameters.FundsLimit);
                        }
                    }
                    foreach (Station dst in dstStations)
                    {
                        if (searchParameters.AvoidDuplicates)
                        {
                            // A station met as its own destination is marked, so from then on it
                            // is skipped as a destination for later sources, and a pair already
                            // searched from one side is not searched again from the other.
                            if (src == dst)
                            {
                                dst.Tag = false;
                                continue;
                            }

                            // Only a Tag that is a bool and false blocks the destination; any
                            // other value lets it through.
                            if (null != dst.Tag && (dst.Tag is bool) && ((bool)dst.Tag != true))
                            {
                                continue;
                            }
                        }

                        if (searchParameters.RejectDestinationStation(dst)) continue;

                        uint newTrades = FindStationTrades(trades, returnTrades, src, dst, searchParameters, commodityName, worstTrade);
                        // Only this worker writes its own slot, so the addition needs no lock; the
                        // UI thread only reads it.
                        myTradesFound[core] += newTrades;
                    }
                }
            }
            catch (Exception ex)
            {
                // Several workers can fail at once, so additions to the shared list are locked.
                lock (myErrors)
                {
                    myErrors.Add(ex.ToString());
                }
            }
        }


        public List<Trade> LocateCommodity(CommodityType commodityType, bool bForSale, bool bWillPurchase)
        {
            List<Trade> forSale = new List<Trade>();

            // Each station adds a source-only Trade when it sells the commodity and a
            // destination-only Trade when it buys it, so a station that does both appears twice
            // when both flags are set.
            foreach (StarSystem orgSys in StarSystems.AllSystems())
            {
                foreach (var stnStation in orgSys.Stations.Values)
                {
                    if (bForSale)
                    {
                        GaldaVan.Elite.Commodity commodity = stnStation.CommoditiesForSale[(int)commodityType];
                        if (null != commodity)
                        {
                            forSale.Add(new Trade(orgSys, stnStation, commodity, null, null, null));
                        }
                    }
                    if (bWillPurchase)
                    {
                        GaldaVan.Elite.Commodity commodity = stnStation.CommoditiesWillPurchase[(int)commodityType];
                        if (null != commodity)
                        {
                            forSale.Add(new Trade(null, null, null, orgSys, stnStation, commodity));
                        }
                    }
                }
            }

            return forSale;
        }

        public List<Trade> LocateRares()
        {
            List<Trade> rareTrades = new List<Trade>();

            foreach (StarSystem orgSys in StarSystems.Select(kvp => kvp.Value))
            {
                foreach (var stnStation in orgSys.Stations.Select(kvp=> kvp.Value))
                {
                    // Only stations whose HasRares is true are searched, and each of their rares
                    // becomes a source-only Trade.
                    if (stnStation.HasRares)
                    {
                        // Only records remaining will be literal 'Rare' commodities..
                        foreach (Elite.Commodity rare  in stnStation.Rares.Select(kvp =>kvp.Value))
                        {
                            rareTrades.Add(new Trade(orgSys, stnStation, rare, null, null, null));
                        }
                    }
                }
            }

            return rareTrades;
        }

        public TimeSpan SearchTime { get { return mySearchTime; } }


        public static uint? ParseUintNullable(string str)
        {
            uint? retVal = null;
            uint tmp;

            // Empty, negative, non-numeric or too-large text gives null: "-5" and "4294967296"
            // both return null.
            if (uint.TryParse(str, out tmp))
            {
                retVal = tmp;
            }

            return retVal;
        }

        public static int? ParseIntNullable(string str)
        {
            int? retVal = null;
            int tmp;

            // Empty, non-numeric or out-of-range text gives null instead of an exception.
            if (int.TryParse(str, out tmp))
            {
                retVal = tmp;
            }

            return retVal;
        }

        /// <summary>
        /// Returns null for short lines, comment lines starting with '#' and header rows. Column
        /// order: optional id, system, station, commodity, sell price, buy price, demand, a skipped
        /// column, supply, a skipped column, then a UTC timestamp. Zeros become null.
        /// </summary>
        public static Commodity ParseBpc(string line, out string systemName, out string stationName, out string originalName, bool hasID = true)
        {
            // Commas and semicolons are both separators, so a field containing either one shifts
            // every column after it.
            string[] split = line.Split(new char[] { ',', ';' });
            // At least 10 fields are required, and 11 with an id, whose timestamp is the eleventh.
            if (split.Length < (hasID ? 11 : 10))
            {
                originalName = null;
                systemName = null;
                stationName = null;
                return null;
            }

            // With an id, a row of eleven fields such as
            // id;Sol;Port;Gold;9200;9500;120;x;45;y;time gives sell 9200, buy 9500, demand 120 and
            // supply 45, and idx moves through the columns one step at a time.
            int idx = 0;

            // Rows without an id column are credited to the uploader "csv".
            string strUploaderId = "csv";
            if (hasID)
            {
                strUploaderId = Commodity.UnescapeSingleQuotes(StarSystem.ScrubNames(split[idx++]));
                if (strUploaderId.Trim().StartsWith("#"))
                {
                    originalName = null;
                    systemName = null;
                    stationName = null;
                    return null;
                }
            }

            systemName = Commodity.UnescapeSingleQuotes(StarSystem.ScrubNames(split[idx++]));
            if (systemName.Trim().StartsWith("#"))
            {
                originalName = null;
                systemName = null;
                stationName = null;
                return null;
            }

            stationName = Commodity.UnescapeSingleQuotes(Station.ScrubNames(split[idx++]));

            string commodityName = Commodity.UnescapeSingleQuotes(Commodity.ScrubName(split[idx++]));
            originalName = commodityName;

            // A header row is recognised by its column titles; the out values still hold those
            // titles when null is returned.
            if (systemName == "System") return null;
            if (stationName == "Station") return null;
            if (commodityName == "Commodity") return null;

            uint? sellPrice = null;
            uint sellPrice_tmp = 0;
            // An unparsable price stays null, and a price of 0 is turned into null as well.
            if (uint.TryParse(split[idx++], out sellPrice_tmp)) {

                sellPrice = sellPrice_tmp;
                if (0 == sellPrice) sellPrice = null;
            }


            uint? buyPrice = null;
            uint buyPrice_tmp = 0;
            if (uint.TryParse(split[idx++], out buyPrice_tmp)) {

                buyPrice = buyPrice_tmp;
                if (0 == buyPrice) buyPrice = null;
            }


            long? demand = null; 
            long demand_tmp = 0;
            // Demand is parsed as a long; 0 or unparsable text becomes null.
            if (long.TryParse(split[idx++], out demand_tmp)) {

                demand = demand_tmp;
                if (0==demand) demand = null;
            }


            // The column after demand is skipped.
            idx++;
            long? supply = null;
            long supply_tmp = 0;
            if (long.TryParse(split[idx++], out supply_tmp)) {

                supply = supply_tmp;
                if (0 == supply) supply = null;
            }

            // The column after supply is skipped, which leaves the timestamp as the next field.
            idx++;

            // An unparsable timestamp throws, and ScanBpcCommodityData catches it and logs the
            // row; a valid one is read as UTC and returned as local time.
            DateTime record = DateTime.Parse(split[idx++], null, DateTimeStyles.AssumeUniversal);

            Guid userId = GuidParser.ParseUserId(strUploaderId);
            CommodityType type = Commodity.TypeFromName(commodityName);

            Commodity commodity = null;
            if (type == CommodityType.Unknown)
            {
                // A rare good without both a supply and a buy price is dropped entirely.
                if (null == supply) return null;
                if (null == buyPrice) return null;
                commodity = new Commodity(userId, type, originalName, 0, (int)supply, buyPrice, sellPrice, demand, supply, record);
            }
            else
            {
                // You can buy/sell a rare good, but Trinket of hyperspace does have a quantity
                commodity = new Commodity(userId, type, buyPrice, sellPrice, demand, supply, record);
            }

            return commodity;
        }
    }
}
