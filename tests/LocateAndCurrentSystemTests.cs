/*
 * Runs the main window against the sample data to check the locate view, the rares view and the
 * current-system buttons. Controls are reached by designer name through Reflect, and the results
 * are read from the lvDetails list through Rows. The net log tests point the settings at the
 * sample Logs folder, scan it, append a newer system line and then check that the parser, the
 * status bar and the buttons follow it. Each window is shown and events are pumped before any
 * control is used.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GaldaVan.Elite;
using GaldaVan.UX;
using Xunit;

namespace GaldaVan.Tests
{
    public class LocateAndCurrentSystemTests
    {
        /// <summary>
        /// Turns each list row into the texts of its subitems, in column order.
        /// </summary>
        static string[][] Rows(MainForm main)
        {
            return Reflect.Find<ListView>(main, "lvDetails").Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray();
        }

        [Fact]
        public void LocateListsWhereTheCommodityIsSoldAndBought()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.LoadAll();
                using (var main = new MainForm())
                {
                    main.Show();
                    Application.DoEvents();
                    Reflect.Find<ComboBox>(Reflect.Find<SystemStationSelection>(main, "ssFrom"), "cbCommodity").Text = "Gold";
                    // Only Azeban City has a Gold buy price, so the last column is empty for the
                    // other two stations.
                    Reflect.Find<Button>(main, "btnLocate").PerformClick();
                    // Station, Commodity, Sell, Buy, ...
                    Assert.Equal(new[] { "Azeban City|Gold|9100|9200", "Beagle 2 Landing|Gold|9800|", "Bluford Orbital|Gold|9900|" },
                        Rows(main).Select(r => string.Join("|", r.Take(4))).OrderBy(r => r));
                    main.Close();
                }
                // With only the first flag set, the result is the stations that sell Gold: Azeban
                // City, where a buy price is known.
                Assert.Equal(new[] { "Azeban City" }, analytics.LocateCommodity(CommodityType.Gold, true, false).Select(t => t.SourceStation.Name));
                // With only the second flag set, the two buying stations come back as trades that
                // have no source station.
                Assert.Equal(2, analytics.LocateCommodity(CommodityType.Gold, false, true).Count(t => t.SourceStation == null));
                // No station trades Beer in the sample data, so both flags together still find
                // nothing.
                Assert.Empty(analytics.LocateCommodity(CommodityType.Beer, true, true));
            }
        }

        [Fact]
        public void RaresListsTheRareGoodsAndTheirStations()
        {
            using (var folder = new TestFolder())
            {
                folder.LoadAll();
                using (var main = new MainForm())
                {
                    main.Show();
                    Application.DoEvents();
                    Reflect.Find<Button>(main, "btnRares").PerformClick();
                    // The rares view uses the same column headers as the commodity list.
                    Assert.Equal(Commodity.GetListHeader(), Reflect.Find<ListView>(main, "lvDetails").Columns.Cast<ColumnHeader>().Select(c => c.Text));
                    // There is a single rare: the whisky at Azeban City, with an empty third
                    // column and 500 in the fourth.
                    Assert.Equal(new[] { "Azeban City", "Eranin Pearl Whisky", "", "500" }, Assert.Single(Rows(main)).Take(4));
                    main.Close();
                }
            }
        }

        [Fact]
        public void TheCurrentButtonTakesTheSystemFromTheNetLog()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.LoadAll();
                string logs = Path.Combine(folder.Root, "Logs");
                // The window takes the log folder from the settings.
                analytics.Settings.EliteLogFolder = logs;
                // The splash scans first; the window opens after.
                analytics.NetLogParser.ScanNetLogs(logs);
                using (var main = new MainForm())
                {
                    main.Show();
                    Application.DoEvents();
                    // The third item of the status strip shows the current system.
                    var status = Reflect.Find<StatusStrip>(main, "statusStrip").Items[2];
                    var from = Reflect.Find<SystemStationSelection>(main, "ssFrom");
                    var to = Reflect.Find<SystemStationSelection>(main, "ssTo");
                    Assert.Equal("Eranin", status.Text);
                    Reflect.Find<Button>(from, "btnCurrent").PerformClick();
                    Reflect.Find<Button>(to, "btnCurrent").PerformClick();
                    Assert.Equal("Eranin", from.StarSystem.Name);
                    Assert.Equal("Eranin", to.StarSystem.Name);

                    // A newer line reaches the window on the timer's tick.
                    File.AppendAllText(Directory.GetFiles(logs)[0], "{12:05:00} System:7(LHS 3447) Body:0 Pos:(1,2,3)\n");
                    // Calls the timer handler directly, so the test does not wait for a real tick.
                    Reflect.Call(main, "timerEddn_Tick", main, EventArgs.Empty);
                    Assert.Equal("LHS 3447", status.Text);
                    Reflect.Find<Button>(from, "btnCurrent").PerformClick();
                    Assert.Equal("LHS 3447", from.StarSystem.Name);
                    main.Close();
                }
            }
        }

        [Fact]
        public void NetLogParserFollowsTheNewestLogFromWhereItStopped()
        {
            using (var folder = new TestFolder())
            {
                var parser = new NetLogParser();
                string logs = Path.Combine(folder.Root, "Logs");
                // A folder that does not exist gives no detection.
                Assert.False(parser.ScanNetLogs(Path.Combine(folder.Root, "NoLogs")));
                Assert.True(parser.ScanNetLogs(logs));
                Assert.Equal("Eranin", parser.CurrentSystem);
                // A detection records the time it happened.
                Assert.True(DateTime.Now - parser.LastDetection < TimeSpan.FromMinutes(1));
                // Nothing new: no detection, the system stays.
                Assert.False(parser.ScanNetLogs(logs));
                // The system name is taken from inside the parentheses after "System:".
                File.AppendAllText(Directory.GetFiles(logs)[0], "{12:05:00} System:31(LHS 3447) Body:2 Pos:(1,2,3)\n");
                // The scan continues from where it stopped and finds the appended line.
                Assert.True(parser.ScanNetLogs(logs));
                Assert.Equal("LHS 3447", parser.CurrentSystem);

                // A folder without a log is an error handed over by CopyErrors.
                File.Delete(Directory.GetFiles(logs)[0]);
                // A new parser is used, so the system found earlier cannot hide the missing log.
                var fresh = new NetLogParser();
                Assert.False(fresh.ScanNetLogs(logs));
                var errors = new System.Collections.Generic.List<string>();
                fresh.CopyErrors(errors);
                Assert.Single(errors);
            }
        }
    }
}
