/*
 * Covers trade search from the window down to the rules in SearchParameters, SearchFilters,
 * CommodityStatistics and FindTradesParallel. The helpers build parameters with only the tested
 * option changed, and build stations and systems with one commodity each, so prices can be set by
 * hand. The window tests read the lvDetails list by column header. The other tests call the rules
 * directly with stations whose pad, black market, age and prices are chosen to fall just inside or
 * just outside each bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GaldaVan.Elite;
using GaldaVan.Geometry;
using GaldaVan.UX;
using Xunit;

namespace GaldaVan.Tests
{
    public class SearchTests
    {
        static SearchParameters Parameters(bool? largePad = false, bool? blackMarket = false, InfoAge age = null, float? distance = null, uint? belowCR = null, double? stdDev = null, bool returnTrip = false, bool ignore = false)
        {
            // The same ignore value is passed in three places, and those are the flags that decide
            // whether Imperial Slaves, Slaves and Narcotics are rejected.
            return new SearchParameters(age, distance, belowCR, stdDev, false, null, null, returnTrip, ignore, ignore, ignore, largePad, blackMarket);
        }

        static Station Sells(CommodityType type, uint buyPrice, uint sellPrice = 0, long demand = 0)
        {
            // A new Guid in the name keeps the names of stations added to one system apart, and
            // the three nulls leave the pad and black market unknown.
            var station = new Station(Guid.NewGuid(), "Station " + Guid.NewGuid(), DateTime.Now, null, null, null, Guid.Empty, Guid.Empty);
            // The supply is fixed at 10, so for these stations only the demand argument decides
            // whether there is demand.
            station.UpdateCommodity(new Commodity(Guid.Empty, type, buyPrice, sellPrice, demand, 10, DateTime.Now));
            return station;
        }

        static StarSystems Systems(IEnumerable<Station> stations)
        {
            // All the stations go into one system at the origin, so distance plays no part.
            var system = new StarSystem(Guid.NewGuid(), SystemSource.Unknown, "Test", new Vector3(), DateTime.Now);
            foreach (Station station in stations) system.Stations.Add(station);
            return new StarSystems(new[] { system });
        }

        [Fact]
        public void WindowSearchListsTheProfitableTradesWithReturnLegs()
        {
            using (var folder = new TestFolder())
            {
                folder.LoadAll();
                using (var main = new MainForm())
                {
                    main.Show();
                    Application.DoEvents();
                    Reflect.Find<ComboBox>(Reflect.Find<SystemStationSelection>(main, "ssFrom"), "cbSystem").Text = "Eranin";
                    // Every profit shown is multiplied by the 10 tons entered here.
                    Reflect.Find<TextBox>(main, "tbTonnage").Text = "10";
                    Reflect.Find<CheckBox>(main, "cbReturnTrip").Checked = true;
                    Reflect.Find<Button>(main, "btnSearch").PerformClick();

                    ListView list = Reflect.Find<ListView>(main, "lvDetails");
                    List<string> headers = list.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToList();
                    // Finds cells by header name, since the column order comes from the list
                    // itself.
                    Func<int, string, string> cell = (row, header) => list.Items[row].SubItems[headers.IndexOf(header)].Text;
                    // The return leg's columns follow the first leg's, under the same names.
                    Func<int, string, string> back = (row, header) => list.Items[row].SubItems[headers.LastIndexOf(header)].Text;
                    Assert.Equal(2, list.Items.Count);
                    // Gold bought at 9200 and sold at 9900 gives 700 per ton, or 7000 for 10 tons.
                    // The Tea leg back adds 2000, so the total is 9000.
                    Assert.Equal(new[] { "Azeban City", "Bluford Orbital", "Gold", "7000", "Tea", "2000", "9000" },
                        new[] { cell(0, "Buy Station"), cell(0, "Sell Station"), cell(0, "Buy Commodity"), cell(0, "Profit"), back(0, "Buy Commodity"), back(0, "Profit"), cell(0, "Total Profit") });
                    // The second row is Beagle 2 Landing, with 9800 - 9200 = 600 per ton, or 6000
                    // for 10 tons.
                    Assert.Equal(new[] { "Beagle 2 Landing", "Yes", "6000" }, new[] { cell(1, "Sell Station"), cell(1, "Sell Has Large Pad"), cell(1, "Total Profit") });
                    // The first status item reports how many trades were found.
                    Assert.Contains("2 trades found", Reflect.Find<StatusStrip>(main, "statusStrip").Items[0].Text);

                    // A bound in the filters: profit per ton above 600 drops the 600 CR trade.
                    Reflect.Find<CheckBox>(main, "cbReturnTrip").Checked = false;
                    Reflect.Find<TextBox>(main, "tbAboveCR").Text = "600";
                    Reflect.Find<Button>(main, "btnSearch").PerformClick();
                    // Bluford's 700 per ton is above 600 and stays, while Beagle's 600 is not
                    // above 600 and is dropped.
                    Assert.Equal("Bluford Orbital", Assert.Single(list.Items.Cast<ListViewItem>()).SubItems[headers.IndexOf("Sell Station")].Text);
                    main.Close();
                }
            }
        }

        [Fact]
        public void SelectionsOfferTheStationsGoodsAndReportEachChoice()
        {
            using (var folder = new TestFolder())
            {
                folder.LoadAll();
                using (var main = new MainForm())
                {
                    main.Show();
                    Application.DoEvents();
                    var from = Reflect.Find<SystemStationSelection>(main, "ssFrom");
                    ComboBox system = Reflect.Find<ComboBox>(from, "cbSystem"), station = Reflect.Find<ComboBox>(from, "cbStation"), commodity = Reflect.Find<ComboBox>(from, "cbCommodity");
                    int changes = 0;
                    // Counts the SelectionChanged events, so the test can check that one choice
                    // raises exactly one event.
                    from.SelectionChanged += (sender, e) => ++changes;
                    system.SelectedItem = "Eranin";
                    station.SelectedItem = "Azeban City";
                    // Only what the chosen station sells is offered.
                    Assert.Equal(new[] { "Gold" }, commodity.Items.Cast<string>());
                    changes = 0;
                    commodity.SelectedItem = "Gold";
                    // Choosing a commodity raises a single change, and the control reports the
                    // chosen type.
                    Assert.Equal(1, changes);
                    Assert.Equal(CommodityType.Gold, from.Commodity);
                    // Another system, or Any, offers every commodity again.
                    system.SelectedItem = "LHS 3447";
                    // A station-less choice offers the full list of commodity names.
                    Assert.Equal(Commodity.CommodityNames.Length, commodity.Items.Count);
                    station.SelectedItem = "Bluford Orbital";
                    Reflect.Find<Button>(from, "btnAnySystem").PerformClick();
                    // Clearing the system with the Any button also offers every commodity again.
                    Assert.Equal(Commodity.CommodityNames.Length, commodity.Items.Count);
                    main.Close();
                }
            }
        }

        [Fact]
        public void StationRulesFollowTheThreeStatesOfPadAndBlackMarket()
        {
            // Known has a large pad and a black market, Without has neither, and Unknown leaves
            // both unset.
            var known = new Station(Guid.Empty, "Known", DateTime.Now, null, true, true, Guid.Empty, Guid.Empty);
            var without = new Station(Guid.Empty, "Without", DateTime.Now, null, false, false, Guid.Empty, Guid.Empty);
            var unknown = new Station("Unknown");
            foreach (bool pad in new[] { true, false })
            {
                // Runs the same three-state checks on the pad rule and then on the black market
                // rule.
                Func<bool?, Station, bool> reject = (state, station) => pad
                    ? Parameters(largePad: state).RejectPadSize(station)
                    : Parameters(blackMarket: state).RejectNoBlackMarket(station);
                // null: only a known lack rejects; false: nothing rejects; true: only a known yes passes.
                Assert.Equal(new[] { false, true, false }, new[] { known, without, unknown }.Select(s => reject(null, s)));
                Assert.Equal(new[] { false, false, false }, new[] { known, without, unknown }.Select(s => reject(false, s)));
                Assert.Equal(new[] { false, true, true }, new[] { known, without, unknown }.Select(s => reject(true, s)));
            }
            // A source station whose pad is unknown is rejected when a large pad is required.
            Assert.True(Parameters(largePad: true).RejectSourceStation(unknown));
            // A destination without a black market is rejected when one is required.
            Assert.True(Parameters(blackMarket: true).RejectDestinationStation(without));
        }

        [Fact]
        public void CommodityRulesRejectIgnoredGoodsOldDataAndPricesOffTheAverage()
        {
            using (var folder = new TestFolder(false))
            {
                Analytics analytics = folder.NewAnalytics();
                // These three goods are rejected on both ends only when the ignore flags are set.
                foreach (CommodityType type in new[] { CommodityType.Imperial_Slaves, CommodityType.Slaves, CommodityType.Narcotics })
                {
                    var goods = new Commodity(Guid.Empty, type, 100, 90, 5, 5, DateTime.Now);
                    Assert.True(Parameters(ignore: true).RejectSourceCommodity(goods));
                    Assert.True(Parameters(ignore: true).RejectDestinationCommodity(goods));
                    Assert.False(Parameters().RejectSourceCommodity(goods));
                }

                var hourOld = new Commodity(Guid.Empty, CommodityType.Gold, 100, 90, 5, 5, DateTime.Now.AddHours(-1));
                // Data an hour old is rejected against a 30-minute limit and accepted against a
                // two-hour limit.
                Assert.True(Parameters(age: new InfoAge(TimeSpan.FromMinutes(30))).RejectSourceCommodity(hourOld));
                Assert.False(Parameters(age: new InfoAge(TimeSpan.FromHours(2))).RejectDestinationCommodity(hourOld));
                // An age as shown is read back, a year or more too.
                InfoAge twoYears;
                // The age is turned into text and parsed back, and the two years must come back as
                // 730 days.
                Assert.True(InfoAge.TryParse(new InfoAge(TimeSpan.FromDays(730)).ToString(), out twoYears));
                Assert.Equal(730.0, twoYears.TimeSpan.TotalDays, 6);

                // For sale at 100, 200 and 300: average 200, deviation 100, so a limit of 2 allows 0 to 400.
                CommodityStatistics statistics = analytics.CommodityStatistics;
                // The sample deviation of 100, 200 and 300 is sqrt((100² + 0 + 100²) / 2) = 100,
                // and a factor of 2 gives a limit of 200.
                statistics.CalculateAll(Systems(new[] { 100u, 200u, 300u }.Select(p => Sells(CommodityType.Gold, p, p - 50, 5))), 2.0);
                Assert.Equal(new[] { 200.0, 100.0, 200.0 }, new[] { statistics[CommodityType.Gold].ForSale.Average, statistics[CommodityType.Gold].ForSale.StdDev, statistics[CommodityType.Gold].ForSale.StdDevLimit });
                // The sell prices are 50 less than the buy prices (50, 150 and 250), so they
                // average 150.
                Assert.Equal(150.0, statistics[CommodityType.Gold].WillPurchase.Average);
                // 390 is within 200 of the 200 average, so the source is accepted.
                Assert.False(Parameters(stdDev: 2.0).RejectSourceCommodity(new Commodity(Guid.Empty, CommodityType.Gold, 390, 0, 0, 5, DateTime.Now)));
                // 410 is more than 400, so the source is rejected.
                Assert.True(Parameters(stdDev: 2.0).RejectSourceCommodity(new Commodity(Guid.Empty, CommodityType.Gold, 410, 0, 0, 5, DateTime.Now)));
                // The purchase side averages 150, so its range runs from -50 to 350, and a sell
                // price of 400 falls outside it.
                Assert.True(Parameters(stdDev: 2.0).RejectDestinationCommodity(new Commodity(Guid.Empty, CommodityType.Gold, 0, 400, 5, 0, DateTime.Now)));

                // The library's summary of one type: a station without it, or without its prices,
                // adds nothing, and each average counts only the stations with demand or supply.
                Station algae = Sells(CommodityType.Algae, 50);
                // Adds Gold to the Algae station with no buy price and no supply.
                algae.UpdateCommodity(new Commodity(Guid.Empty, CommodityType.Gold, null, 300, 5, null, DateTime.Now));
                StarSystems mixed = Systems(new[] { new Station("Empty"), algae, Sells(CommodityType.Gold, 100, 90), Sells(CommodityType.Gold, 200, 150, 5) });
                // The summary covers only Gold and gives one row.
                var gold = mixed.CalculateCommodityStatistics(mixed.AllSystems(), CommodityType.Gold).Single();
                // The buy average of 200 comes only from the Gold station with demand 5, because
                // the one with demand 0 is left out. The sell average of 120 is (90 + 150) / 2
                // from the two stations with supply 10, so the 300 with no supply does not count.
                Assert.Equal(new object[] { "Gold", 200.0, 200u, 120.0, 90u },
                    new object[] { gold.Name, gold.BuyPriceAverage, gold.BuyPriceHigh, gold.SellPriceAverage, gold.SellPriceLow });
            }
        }

        [Fact]
        public void TradeRulesAndFiltersKeepTheirBounds()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.LoadAll();
                bool abort = false;
                ulong found = 0;
                StarSystem eranin;
                analytics.StarSystems.TryFindSystem("Eranin", out eranin);
                // The destinations are every trading station in the sample data, and the sources
                // are the Eranin stations only.
                List<Station> all = analytics.StarSystems.SelectMany(s => s.Value.Stations.Values).Where(s => s.IsTrading).ToList();
                Func<SearchParameters, string[]> search = p => analytics.FindTradesParallel(2, eranin.Stations.Values.ToList(), all, p, null, ref abort, ref found)
                    .Select(t => t.DestinationStation.Name).ToArray();

                // The unfiltered result lists Bluford Orbital first, with 700 per ton, and then
                // Beagle 2 Landing, with 600.
                Assert.Equal(new[] { "Bluford Orbital", "Beagle 2 Landing" }, search(Parameters()));
                // The distance limit (Bluford is 73 ly away) and BelowCR (Bluford's 700 CR/t is over 650).
                Assert.Equal(new[] { "Beagle 2 Landing" }, search(Parameters(distance: 10)));
                // Bluford's 700 per ton is over 650, so it is rejected.
                Assert.Equal(new[] { "Beagle 2 Landing" }, search(Parameters(belowCR: 650)));
                // BelowCR lets a profit equal to the bound through, so 700 keeps Bluford.
                Assert.Equal(new[] { "Bluford Orbital", "Beagle 2 Landing" }, search(Parameters(belowCR: 700)));
                // A return leg over BelowCR rejects the trade too.
                Assert.Equal(new[] { "Bluford Orbital" }, search(Parameters(returnTrip: true, belowCR: 700)).Where(n => n == "Bluford Orbital"));
                // The Tea leg back from Bluford makes 200 per ton, which is over 150, so the whole
                // round trip is dropped.
                Assert.Empty(search(Parameters(returnTrip: true, belowCR: 150)).Where(n => n == "Bluford Orbital"));

                // The same two trades, in profit order, are the input to each filter below.
                List<Trade> trades = analytics.FindTradesParallel(2, eranin.Stations.Values.ToList(), all, Parameters(), null, ref abort, ref found);
                Func<SearchFilters, string[]> filter = f => f.Filter(trades, Parameters()).Select(t => t.DestinationStation.Name).ToArray();
                // Profit bounds are strict; a station with no known distance passes the Ls limit.
                Assert.Equal(new[] { "Bluford Orbital" }, filter(new SearchFilters(null, null, null, null, 600, null)));
                // The fourth argument is a strict upper bound, so Bluford's 700 per ton does not
                // pass a bound of 700.
                Assert.Equal(new[] { "Beagle 2 Landing" }, filter(new SearchFilters(null, null, null, 700, null, null)));
                // With the sixth argument, the Ls limit of 300, only Bluford is kept.
                Assert.Equal(new[] { "Bluford Orbital" }, filter(new SearchFilters(null, null, null, null, null, 300)));
                // The first argument, a limit of 10 ly, keeps only Beagle 2 Landing, since Bluford
                // is 73 ly away.
                Assert.Equal(new[] { "Beagle 2 Landing" }, filter(new SearchFilters(10, null, null, null, null, null)));
                // All the sample data is older than one second, so the age filter drops both
                // trades.
                Assert.Empty(filter(new SearchFilters(null, new InfoAge(TimeSpan.FromSeconds(1)), null, null, null, null)));
                // Removing Beagle's distance from its star lets it pass the Ls limit of 300.
                trades[1].DestinationStation.DistanceFromStar_Ls = null;
                Assert.Equal(new[] { "Bluford Orbital", "Beagle 2 Landing" }, filter(new SearchFilters(null, null, null, null, null, 300)));
            }
        }

        [Fact]
        public void FindTradesParallelKeepsTheBestMaxTradesAndReportsFailures()
        {
            using (var folder = new TestFolder(false))
            {
                Analytics analytics = folder.NewAnalytics();
                // MaxTrades caps the list that comes back, but not the count of trades found.
                analytics.Settings.MaxTrades = 1000;
                List<Station> sources = Enumerable.Range(1, 60).Select(i => Sells(CommodityType.Gold, (uint)(1000 + i))).ToList();
                List<Station> destinations = Enumerable.Range(1, 60).Select(i => Sells(CommodityType.Gold, 0, (uint)(2000 + i), 10)).ToList();
                bool abort = false;
                ulong found = 0;

                // Sixty sources buy at 1001 to 1060, and sixty destinations sell at 2001 to 2060.
                List<Trade> trades = analytics.FindTradesParallel(2, sources, destinations, Parameters(), CommodityType.Gold, ref abort, ref found);
                // Every pair is counted: 60 × 60 = 3600.
                Assert.Equal(3600ul, found);
                // Only the best 1000 of the 3600 trades are kept.
                Assert.Equal(1000, trades.Count);
                // The best trade is 2060 - 1001 = 1059 per ton.
                Assert.Equal(1059u, trades[0].Profit());
                // The kept trades are sorted by profit, highest first.
                Assert.Equal(trades.Select(t => t.Profit()).OrderByDescending(p => p), trades.Select(t => t.Profit()));

                // With 0 instead of 2 as the first argument, the search returns null and adds a
                // message to Errors.
                Assert.Null(analytics.FindTradesParallel(0, sources, destinations, Parameters(), null, ref abort, ref found));
                Assert.NotEmpty(analytics.Errors);
            }
        }
    }
}
