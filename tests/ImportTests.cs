/*
 * Feeds each import format into an analytics object that holds only the star system index and the
 * station info. Each test then reads prices back through StationOf. It covers semicolon-separated
 * .bpc lines, column-based .prices lines and the EDDN JSON cache with a blacklist. A last test
 * checks that scanned files are marked as read, are read again only after SetAllArchiveFlags, and
 * are deleted by SaveData when DeleteFiles is set.
 */
using System.IO;
using System.Linq;
using GaldaVan.Elite;
using GaldaVan.UX;
using Xunit;

namespace GaldaVan.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Returns the named station of the named system, or null when the system has no station of
        /// that name.
        /// </summary>
        static Station StationOf(Analytics analytics, string system, string station)
        {
            StarSystem starSystem;
            Station found;
            analytics.StarSystems.TryFindSystem(system, out starSystem);
            starSystem.Stations.TryGetValue(station, out found);
            return found;
        }

        /// <summary>
        /// Loads systems and station info but no prices, so each test sees only the prices its own
        /// scan brings in.
        /// </summary>
        static Analytics IndexOnly(TestFolder folder)
        {
            Analytics analytics = folder.NewAnalytics();
            bool abort = false;
            analytics.LoadStarSystems(ref abort);
            analytics.LoadStationInfo();
            return analytics;
        }

        [Fact]
        public void BpcLinesGiveTheStationsPricesAndRares()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = IndexOnly(folder);
                bool abort = false;
                // A name that only starts like "H.E. Suits" is not taken for them.
                File.AppendAllText(Path.Combine(folder.Ocr, "prices.bpc"), "EO123;Eranin;Azeban City;Heliostatic Furnaces;0;700;0;;30;;2026-12-13T10:00:00\n");
                // Returns the problems found while scanning, one message per line that cannot be
                // placed.
                var errors = analytics.ScanBpcCommodityData(ref abort);

                // The header line is skipped; a system missing from the index is reported.
                Assert.Equal(new[] { "System Nowhere not found in the index! We need the location." }, errors);
                Commodity gold = StationOf(analytics, "Eranin", "Azeban City").GetCommodity(CommodityType.Gold);
                // Gold at Azeban City after the scan: the empty demand field becomes null, while
                // the supply is 5000.
                Assert.Equal(new object[] { 9200u, 9100u, null, 5000L },
                    new object[] { gold.BuyPrice, gold.SellPrice, gold.Demand, gold.Supply });
                Assert.Equal(9800u, StationOf(analytics, "Asellus Primus", "Beagle 2 Landing").GetCommodity(CommodityType.Gold).SellPrice);
                Commodity whisky = StationOf(analytics, "Eranin", "Azeban City").Rares["Eranin Pearl Whisky"];
                Assert.Equal(new object[] { 500u, 20L }, new object[] { whisky.BuyPrice, whisky.Supply });
                // The appended Heliostatic Furnaces line does not create an H.E. Suits entry, so
                // the lookup stays null.
                Assert.Null(StationOf(analytics, "Eranin", "Azeban City").GetCommodity(CommodityType.H_E__Suits));
            }
        }

        [Fact]
        public void PricesFileGivesTheStationsPrices()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = IndexOnly(folder);
                bool abort = false;
                // A rare with no supply figure, and a demand given as a plain number.
                File.AppendAllText(Path.Combine(folder.Ocr, "market.prices"),
                    "   Lave Brandy 0 300 ? ? 2026-12-13 10:00:00 # EO124\n   Coffee 1200 0 700 - 2026-12-13 10:00:00 # EO124\n");
                // The two appended lines parse without any error.
                Assert.Empty(analytics.ScanPriceData(ref abort));

                Station bluford = StationOf(analytics, "LHS 3447", "Bluford Orbital");
                Commodity tea = bluford.GetCommodity(CommodityType.Tea);
                Assert.Equal(new object[] { 1600u, 1500u, null, 800L },
                    new object[] { tea.BuyPrice, tea.SellPrice, tea.Demand, tea.Supply });
                // The "?" in the supply column becomes null for the rare, and its buy price is
                // 300.
                Assert.Equal(new object[] { 300u, null }, new object[] { bluford.Rares["Lave Brandy"].BuyPrice, bluford.Rares["Lave Brandy"].Supply });
                Commodity coffee = bluford.GetCommodity(CommodityType.Coffee);
                // The columns are read as sell, buy, demand and supply: "1200 0 700 -" gives sell
                // price 1200 and demand 700.
                Assert.Equal(new object[] { 1200u, 700L }, new object[] { coffee.SellPrice, coffee.Demand });
            }
        }

        [Fact]
        public void JsonCacheGivesPricesFromValidUploadersOnly()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = IndexOnly(folder);
                // A line may hold the id alone.
                File.WriteAllText(Path.Combine(folder.Root, "Blacklist.csv"), "ID,Comment\nEO777\nEO666,sends bad prices\n");
                // The first line is a header, and a line may carry an id with or without a
                // comment.
                analytics.LoadBlacklist();
                bool abort = false;
                Assert.Empty(analytics.ScanJsonCommodityData(ref abort));

                Commodity gold = StationOf(analytics, "LHS 3447", "Bluford Orbital").GetCommodity(CommodityType.Gold);
                // Bluford's Gold comes only from the valid JSON upload: no buy price, a sell price
                // of 9900 and a demand of 100.
                Assert.Equal(new object[] { null, 9900u, 100L }, new object[] { gold.BuyPrice, gold.SellPrice, gold.Demand });
                // "someone" is no EO or csv uploader, and EO666 is in Blacklist.csv.
                Station azeban = StationOf(analytics, "Eranin", "Azeban City");
                Assert.Null(azeban.GetCommodity(CommodityType.Tea));
                Assert.Null(azeban.GetCommodity(CommodityType.Beer));
            }
        }

        [Fact]
        public void FilesAreReadOnceUntilSetAllArchiveFlagsAndReadFilesAreDeletedOnSave()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = IndexOnly(folder);
                // With DeleteFiles set, SaveData removes the files that the scans have read.
                analytics.Settings.DeleteFiles = true;
                // The first scan reads every waiting file and returns one entry.
                Assert.Equal(1, analytics.ScanCommodityData().Count);

                // A line added after the first scan is not read by the next one in the same run...
                string bpc = Path.Combine(folder.Ocr, "prices.bpc");
                File.AppendAllText(bpc, "EO123;LHS 3447;Bluford Orbital;Beer;80;90;0;;70;;2026-12-13T10:00:00\n");
                // The file was marked as read by the first scan, so the second scan returns
                // nothing and the Beer line is not applied.
                Assert.Empty(analytics.ScanCommodityData());
                Assert.Null(StationOf(analytics, "LHS 3447", "Bluford Orbital").GetCommodity(CommodityType.Beer));

                // ...until every file waits again.
                analytics.SetAllArchiveFlags();
                // With every file marked as waiting again, the .bpc line is read and Beer's buy
                // price becomes 90.
                analytics.ScanCommodityData();
                Assert.Equal(90u, StationOf(analytics, "LHS 3447", "Bluford Orbital").GetCommodity(CommodityType.Beer).BuyPrice);

                // The files read are removed when the data is saved; the unread .prices stays.
                analytics.SaveData();
                Assert.False(File.Exists(bpc));
                // The EDDN JSON files that were read are deleted as well, in every subfolder.
                Assert.Empty(Directory.GetFiles(folder.Eddn, "*.json", SearchOption.AllDirectories));
                Assert.True(File.Exists(Path.Combine(folder.Ocr, "market.prices")));
            }
        }
    }
}
