/*
 * Startup form that runs the whole loading sequence on the UI thread once it is shown. For each
 * stage it marks a checkbox indeterminate while the work runs and checked when it is done, then
 * advances the progress bar. Application.DoEvents between stages keeps the form painting and lets
 * a close request arrive. The FormClosing handler then sets bAbort, which the loaders receive by
 * ref and which is checked before each later stage.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;

using GaldaVan.Elite;

namespace GaldaVan.UX
{
    public partial class SplashScreen : Form
    {
        /// <summary>
        /// Set once EDDN is connected. After that a close no longer counts as an abort.
        /// </summary>
        private bool bCompleted = false;
        /// <summary>
        /// Passed by ref to the loaders and set by FormClosing, so a close can stop loading between
        /// stages.
        /// </summary>
        private bool bAbort = false;

        /// <summary>
        /// Creates the data folders up front, so the loading steps find them in place.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
            if(Directory.Exists(Program.GaldaVan.Settings.CsvDataFolder) == false)
            {
                Directory.CreateDirectory(Program.GaldaVan.Settings.CsvDataFolder);
            }
            if(Directory.Exists(Program.GaldaVan.Settings.EddnDataFolder) == false)
            {
                Directory.CreateDirectory(Program.GaldaVan.Settings.EddnDataFolder);
            }
        }

        private void SplashScreen_Load(object sender, EventArgs e)
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Shows the assembly version in the title bar.
            this.Text = string.Format("Midetix's GaldaVan v{0}", ver.ToString());


        }

        private void SplashScreen_Shown(object sender, EventArgs e)
        {
            try
            {
                // The result is OK only when every step completes. An exception is shown, then the
                // close below gives Cancel or Abort.
                int nLastErrorCount = 0;
                // Six matches the six PerformStep calls below, so the bar is full when every stage
                // has run.
                pbLoading.Maximum = 6;
                pbLoading.Step = 1;
                pbLoading.Value = 0;
                cbLoadCompressed.CheckState = CheckState.Indeterminate;
                Application.DoEvents();
                Program.GaldaVan.LoadData();
                cbLoadCompressed.CheckState = CheckState.Checked;
                pbLoading.PerformStep();
                cbStarSystems.CheckState = CheckState.Indeterminate;
                Application.DoEvents();
                Program.GaldaVan.NetLogParser.ScanNetLogs(Program.GaldaVan.Settings.EliteLogFolder);
                Application.DoEvents();
                Program.GaldaVan.LoadBlacklist();
                Program.GaldaVan.SetAllArchiveFlags();
                Program.GaldaVan.LoadStarSystems(ref bAbort);
                Program.GaldaVan.LoadStationInfo();
                Commodity.LoadCommodityCsv(Path.Combine(Directory.GetCurrentDirectory(), "Commodities.csv"));
                // If the star-system stage logged new errors, its box is still checked when more
                // than 20000 systems were loaded. Otherwise it stays indeterminate to show an
                // incomplete load.
                if (Program.GaldaVan.LoadingErrors.Count > nLastErrorCount)
                {
                    if(Program.GaldaVan.StarSystems.Count > 20000)
                    {
                        cbStarSystems.CheckState = CheckState.Checked;
                    }
                    else
                    {
                        cbStarSystems.CheckState = CheckState.Indeterminate;
                    }
                    nLastErrorCount = Program.GaldaVan.LoadingErrors.Count;
                }
                else
                {
                    cbStarSystems.CheckState = CheckState.Checked;
                }
                pbLoading.PerformStep();
                cbCsvData.CheckState = CheckState.Indeterminate;
                Application.DoEvents();
                // Stops before the next stage once a close has requested an abort.
                if (bAbort) { return; }
                Program.GaldaVan.LoadBpcCommodityData(ref bAbort);
                Program.GaldaVan.LoadTradeDangerousPrices(ref bAbort);
                cbCsvData.CheckState = CheckState.Checked;
                cbEddnData.CheckState = CheckState.Indeterminate;
                pbLoading.PerformStep();
                Application.DoEvents();
                if (bAbort) { return; }
                Program.GaldaVan.LoadJsonStationData(ref bAbort);
                cbEddnData.CheckState = CheckState.Checked;
                cbConnectEddn.CheckState = CheckState.Indeterminate;
                pbLoading.PerformStep();
                Application.DoEvents();
                if (bAbort) { return; }
                Program.GaldaVan.ConnectEddn();                
                cbConnectEddn.CheckState = CheckState.Checked;
                // Set before saving, so a close during the save does not abort.
                bCompleted = true;
                pbLoading.PerformStep();
                cbSaveCompressed.CheckState = CheckState.Indeterminate;
                Application.DoEvents();
                Program.GaldaVan.SaveData();
                cbSaveCompressed.CheckState = CheckState.Checked;
                pbLoading.PerformStep();
                // Removes the Update folder under the current directory and everything in it.
                if (Directory.Exists("Update"))
                {
                    Directory.Delete("Update", true);
                }
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                Application.DoEvents();
                GC.Collect();

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString(), "Exception Report", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Wait a little for it to recognize a finished progress bar.
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps messages for half a second so the full bar is drawn and the form stays
            // responsive before it closes.
            while(watch.ElapsedMilliseconds < 500)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Raises FormClosing, which sets Abort unless loading got past the EDDN connection.
            this.Close();
        }

        private void SplashScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close before EDDN is connected, whether from the user or after a failure, aborts
            // the loaders and exits the application: Program opens no main window unless the
            // result is OK.
            if(bCompleted == false)
            {
                bAbort = true;
                DialogResult = DialogResult.Abort;
            }
        }
    }
}
