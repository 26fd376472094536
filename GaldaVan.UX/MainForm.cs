/*
 * Main window that links the search inputs, results list, log and status bar to the shared
 * Program.GaldaVan instance. Load gives both selectors the trading systems and commodity names.
 * The Search button turns the text and check boxes into SearchParameters and SearchFilters, runs
 * the parallel search, then filters and lists the trades. Locate and Rares reuse the same list
 * view for commodity rows. A 5-second timer polls the feed, commodity data and game logs, and is
 * stopped around each search and each tick so that station data does not change under them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using GaldaVan.Elite;

namespace GaldaVan.UX
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// FindTradesParallel watches this flag by ref; the Stop button sets it.
        /// </summary>
        private bool bAbort = false;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            this.Text = string.Format("Midetix's GaldaVan v{0}", ver.ToString());
            this.TopMost = Program.GaldaVan.Settings.AlwaysOnTop;

            // Both selectors get the same trading-system set, so From and To offer identical
            // choices.
            StarSystems tradingSystems = Program.GaldaVan.StarSystems.TradingSystems;
            foreach (SystemStationSelection selection in new SystemStationSelection[] { ssFrom, ssTo })
            {
                selection.StarSystems = tradingSystems;
                selection.CommodityList = Commodity.CommodityNames;
            }
            Log(Program.GaldaVan.LoadingErrors);
            ShowCurrentSystem(); // the one the splash found in the netLog
            tsStatus.Text = string.Format("{0} trading stations", Program.GaldaVan.StationCount);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ends the feed's thread, so the program can exit.
            timerEddn.Stop();
            Program.GaldaVan.DisconnectEddn();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            InfoAge infoAge;
            InfoAge.TryParse(tbInfoAge.Text, out infoAge);
            // Parsed once and passed to both the search and the filters, so both apply the same
            // distance limit.
            float? tradeDistance = ParseFloatNullable(tbTradeDistance.Text);
            SearchParameters searchParameters = new SearchParameters(infoAge, tradeDistance,
                Analytics.ParseUintNullable(tbBelowCR.Text), ParseDoubleNullable(tbStdDevLimit.Text), cbAvoidDuplicates.Checked,
                Analytics.ParseUintNullable(tbTonnage.Text), Analytics.ParseUintNullable(tbFunds.Text), cbReturnTrip.Checked,
                cbIgnoreImperialSlaves.Checked, cbIgnoreSlaves.Checked, cbIgnoreNarcotics.Checked,
                ToNullable(cbLargePadOnly.CheckState), ToNullable(cbBlackMarket.CheckState));
            // The filters get infoAge in two slots and reuse the parsed below-CR limit; the
            // above-CR and station-distance limits are read only here.
            SearchFilters searchFilters = new SearchFilters(tradeDistance, infoAge, infoAge, searchParameters.BelowCR,
                Analytics.ParseUintNullable(tbAboveCR.Text), ParseFloatNullable(tbStationDistance.Text));

            // Statistics are recomputed over all systems only when the std-dev box parses, e.g.
            // 2.5; an empty box keeps the earlier statistics.
            if (searchParameters.StdDevLimit.HasValue)
            {
                Program.GaldaVan.CommodityStatistics.CalculateAll(Program.GaldaVan.StarSystems, searchParameters.StdDevLimit.Value);
            }

            // The timer would change the stations while the search reads them.
            timerEddn.Stop();
            // Reset before each run, so a Stop pressed during an earlier search does not end this
            // one at once.
            bAbort = false;
            btnSearch.Enabled = false;
            btnStop.Enabled = true;
            // Counts the trades the search finds before filtering, so the status line can show
            // found against shown.
            ulong tradesFound = 0;
            List<Trade> trades = Program.GaldaVan.FindTradesParallel(Environment.ProcessorCount,
                SelectedStations(ssFrom), SelectedStations(ssTo), searchParameters, ssFrom.Commodity,
                ref bAbort, ref tradesFound, tsProgress);
            btnSearch.Enabled = true;
            btnStop.Enabled = false;
            timerEddn.Start();

            // A null list means the search failed; its errors are logged and the previous results
            // stay on screen.
            if (trades == null)
            {
                Log(Program.GaldaVan.Errors);
                return;
            }

            trades = searchFilters.Filter(trades, searchParameters);
            // The return-trip flag chooses the columns, and each row is built to match them.
            ColumnsSelection columns = new ColumnsSelection(searchParameters.ReturnTrip);
            ShowList(columns.ColumnHeaders(),
                trades.Select(trade => columns.TradeRow(trade, searchParameters.TonnageLimit, searchParameters.FundsLimit)));
            tsStatus.Text = string.Format("{0} trades found, {1} shown, in {2}", tradesFound, trades.Count, Program.GaldaVan.SearchTime);
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            bAbort = true;
        }

        private void btnLocate_Click(object sender, EventArgs e)
        {
            // Nothing happens until a commodity is chosen in the From selector.
            if (ssFrom.Commodity == null) return;

            // A trade holds either where the commodity is for sale or where it is bought.
            List<Trade> trades = Program.GaldaVan.LocateCommodity(ssFrom.Commodity.Value, true, true);
            // Example: a trade with only a destination commodity is listed under the destination
            // station's name.
            ShowList(Commodity.GetListHeader(), trades.Select(trade => (trade.SourceCommodity != null)
                ? trade.SourceCommodity.GetListStrings(trade.SourceStation.Name)
                : trade.DestinationCommodity.GetListStrings(trade.DestinationStation.Name)));
        }

        private void btnRares_Click(object sender, EventArgs e)
        {
            ShowList(Commodity.GetListHeader(),
                Program.GaldaVan.LocateRares().Select(trade => trade.SourceCommodity.GetListStrings(trade.SourceStation.Name)));
        }

        private void timerEddn_Tick(object sender, EventArgs e)
        {
            // Scanning pumps messages, so the timer is held until this tick is done.
            timerEddn.Stop();
            // Feed lines, commodity-scan lines and net-log errors are gathered into one list and
            // logged together.
            List<string> lines = Program.GaldaVan.CheckEddn();
            lines.AddRange(Program.GaldaVan.ScanCommodityData());

            NetLogParser netLogParser = Program.GaldaVan.NetLogParser;
            // Only a scan that reports a change refreshes the shown current system.
            if (netLogParser.ScanNetLogs(Program.GaldaVan.Settings.EliteLogFolder))
            {
                ShowCurrentSystem();
            }
            netLogParser.CopyErrors(lines);

            Log(lines);
            tsStatus.Text = string.Format("{0} trading stations", Program.GaldaVan.StationCount);
            // Restarted after all the work is done, so ticks never overlap.
            timerEddn.Start();
        }

        private void ShowCurrentSystem()
        {
            string currentSystem = Program.GaldaVan.NetLogParser.CurrentSystem;
            ssFrom.CurrentSystem = currentSystem;
            ssTo.CurrentSystem = currentSystem;
            tsCurrentSystem.Text = currentSystem;
        }

        /// <summary>
        /// The selected station, else the selected system's stations, else every trading station.
        /// </summary>
        private static List<Station> SelectedStations(SystemStationSelection selection)
        {
            // A chosen station wins over its system; a chosen system gives all its stations
            // without the IsTrading check, and no choice gives only trading stations from every
            // system.
            if (selection.Station != null)
            {
                return new List<Station> { selection.Station };
            }
            if (selection.StarSystem != null)
            {
                return selection.StarSystem.Stations.Values.ToList();
            }
            return (from kvp in Program.GaldaVan.StarSystems
                    from station in kvp.Value.Stations.Values
                    where station.IsTrading
                    select station).ToList();
        }

        private void ShowList(IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows)
        {
            lvDetails.BeginUpdate();
            // Clear removes columns as well as items, so each call fully replaces the previous
            // table.
            lvDetails.Clear();
            foreach (string header in headers)
            {
                lvDetails.Columns.Add(header);
            }
            foreach (IEnumerable<string> row in rows)
            {
                lvDetails.Items.Add(new ListViewItem(row.ToArray()));
            }
            // Run after all rows are added, sizing each column to its header text.
            lvDetails.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            lvDetails.EndUpdate();
        }

        private void Log(List<string> lines)
        {
            foreach (string line in lines)
            {
                tbLog.AppendText(line + Environment.NewLine);
            }
        }

        /// <summary>
        /// An empty or unreadable box means no limit.
        /// </summary>
        private static float? ParseFloatNullable(string str)
        {
            float tmp;
            // Uses the current culture, so 12.5 parses only where the decimal separator is a
            // point; blank or unparsable text gives null.
            return float.TryParse(str, out tmp) ? tmp : (float?)null;
        }

        private static double? ParseDoubleNullable(string str)
        {
            double tmp;
            return double.TryParse(str, out tmp) ? tmp : (double?)null;
        }

        /// <summary>
        /// A three-state box: indeterminate means either way.
        /// </summary>
        private static bool? ToNullable(CheckState checkState)
        {
            // Checked gives true, Unchecked false, Indeterminate null.
            return (checkState == CheckState.Indeterminate) ? (bool?)null : (checkState == CheckState.Checked);
        }
    }
}
