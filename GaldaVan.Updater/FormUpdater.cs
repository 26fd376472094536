/*
 * Runs a self-relocating updater for a desktop executable, driven by a 500 ms WinForms timer. On
 * load, a copy whose file name contains "GaldaVan" copies its executables, libraries and config
 * into an Update subfolder as update.exe, starts that copy and exits. The copy steps
 * RunStateMachine through StartUp, CheckForUpdate, Download, Extract and Launch, one step per
 * tick. WebClient completion handlers and a background unzip thread report back only through
 * shared fields (bDownloadComplete, bExtractComplete, myExtractProgress), which later ticks poll.
 * Failures are appended to a timestamped log by Print.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;



namespace GaldaVan.Updater
{
    /// <summary>
    /// Phases in the order RunStateMachine moves through them; StartUp is the default value, so a
    /// new form begins there.
    /// </summary>
    enum UpdateState
    {
        StartUp,
        CheckForUpdate,
        Download,
        Extract,
        Launch
    }

    public partial class FormUpdater : Form
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current directory, which
        /// FormUpdater_Load and Launch change.
        /// </summary>
        const string myLogPath = "GaldaVan.log";

        UpdateState myUpdateState;
        /// <summary>
        /// Shared by the page check and the file download: set by the WebClient completion handlers
        /// and cleared by the state machine when it leaves a phase.
        /// </summary>
        bool bDownloadComplete;
        Version myCurrentVersion;
        Version myLatestVersion;
        string myDownloadPageHtml;
        WebClient myWebClient;
        bool bStateMachineRunning;
        byte[] myDownloadPageBytes;
        /// <summary>
        /// Times the pause of just over one second after each phase finishes; null means no pause
        /// has started, and each transition resets it to null.
        /// </summary>
        Stopwatch myStopWatch;
        bool bExtractComplete;
        /// <summary>
        /// Created once in Extract; its non-null value stops further ticks from starting a second
        /// extraction.
        /// </summary>
        Thread myUnzipThread;
        /// <summary>
        /// Fraction from 0 to 1, written by the unzip thread and read on each Extract tick to drive
        /// the progress bar.
        /// </summary>
        double myExtractProgress;

        string myLastLogMsg;
        Random myRandom = new Random();
        public FormUpdater()
        {
            InitializeComponent();
        }


        string UxFilename
        {
            get
            {
                return Path.Combine(TargetDirectory, "GaldaVan.UX.exe");
            }
        }
        string AssemblyPath
        {
            get
            {
                return Assembly.GetExecutingAssembly().Location;
            }
        }

        string TargetDirectory
        {
            get
            {
                var path = Assembly.GetExecutingAssembly().Location;
                if (path.ToUpper().Contains("update.exe".ToUpper()))
                {
                    path = Path.GetDirectoryName(path);
                    path = Path.GetDirectoryName(path);

                }
                else
                {
                    path = Path.GetDirectoryName(path);
                }
                return path;
            }
        }

        string DownloadDirectory
        {
            get
            {
                return Path.Combine(TargetDirectory, "Update");
            }
        }
        string UpdaterFilename
        {
            get
            {
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            }
        }
        /// <summary>
        /// Copies only the top-level files matching searchPattern; subfolders are not visited.
        /// </summary>
        private static void CopyFiles(string sourcePath, string destinationPath, bool overwrite, string searchPattern)
        {
            DirectoryInfo src = new DirectoryInfo(sourcePath);
            DirectoryInfo dest = new DirectoryInfo(destinationPath);

            // Copy files
            FileInfo[] files = src.GetFiles(searchPattern);
            foreach (FileInfo fi in files)
            {
                fi.CopyTo(Path.Combine(dest.FullName, fi.Name), overwrite);
            }


        }
        private void FormUpdater_Load(object sender, EventArgs e)
        {
            this.Text = string.Format("Midetix's GaldaVan Updater v{0}", Assembly.GetExecutingAssembly().GetName().Version);
            // True for the installed updater and false for the update.exe copy, so only the
            // installed one relocates itself.
            if (UpdaterFilename.ToUpper().Contains("GaldaVan".ToUpper()))
            {
                Directory.CreateDirectory(this.DownloadDirectory);
                CopyFiles(Path.GetDirectoryName(this.AssemblyPath), this.DownloadDirectory, true, "*.exe");
                CopyFiles(Path.GetDirectoryName(this.AssemblyPath), this.DownloadDirectory, true, "*.dll");
                File.Copy(this.AssemblyPath, Path.Combine(this.DownloadDirectory, "update.exe"), true);
                // The copy reads its settings from update.exe.config.
                File.Copy(this.AssemblyPath + ".config", Path.Combine(this.DownloadDirectory, "update.exe.config"), true);
                // Process.Start with the bare name "update.exe" is resolved against this folder.
                Directory.SetCurrentDirectory(this.DownloadDirectory);
                Process.Start("update.exe");
                Application.Exit();
                // Skips CreateWebClient because this instance is exiting.
                return;
            }
            CreateWebClient();
        }

        private void CreateWebClient()
        {
            // Guard so the three handlers are subscribed only once, even when called from several
            // states.
            if (myWebClient == null)
            {
                myWebClient = new WebClient();
                myWebClient.DownloadProgressChanged += myWebClient_DownloadProgressChanged;
                myWebClient.DownloadFileCompleted += myWebClient_DownloadFileCompleted;
                myWebClient.DownloadDataCompleted += myWebClient_DownloadDataCompleted;
            }
        }

        private void timerStateMachine_Tick(object sender, EventArgs e)
        {
            // Skips a tick while an earlier run is still in progress.
            if (bStateMachineRunning)
                return;

            try
            {
                bStateMachineRunning = true;
                RunStateMachine();
            }
            catch (Exception ex)
            {
                // The state is not advanced when a step throws, so the same step runs again on the
                // next tick.
                Print(ex);
            }
            finally
            {
                // Cleared in finally so an exception cannot leave later ticks blocked.
                bStateMachineRunning = false;
            }
        }


        private void FindLatestVersion()
        {
            // Group 1 keeps the surrounding quotes, e.g. "files/QAA%20v1.4.2.zip" with its quotes;
            // only the version part is used afterwards.
            const string linkPattern = @"href=(""[^""]*\.zip"")";
            const string versionPattern = @"QAA%20v(.*).zip";

            // Starting from the installed version means the result is never lower than it, and
            // stays equal when the page has no matching links.
            Version greatest = this.myCurrentVersion;

            var matches = Regex.Matches(this.myDownloadPageHtml, linkPattern);
            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    var link = match.Groups[1].Value;
                    var versionMatch = Regex.Match(link, versionPattern);
                    if (versionMatch.Success)
                    {
                        // Throws if the captured text is not a valid version; the exception
                        // reaches the timer handler and is logged.
                        var ver = new Version(versionMatch.Groups[1].Value);
                        if (greatest < ver)
                        {
                            greatest = ver;
                        }
                    }
                }
            }

            this.myLatestVersion = greatest;
        }


        private void RunStateMachine()
        {
            switch (myUpdateState)
            {
                case UpdateState.StartUp:
                    this.gbAction.Text = "Checking current version";
                    // Reads the version from the assembly metadata of GaldaVan.UX.exe; a missing
                    // file throws, and StartUp repeats on every tick.
                    this.myCurrentVersion = AssemblyName.GetAssemblyName(UxFilename).Version;
                    bDownloadComplete = false;
                    myUpdateState = UpdateState.CheckForUpdate;
                    break;
                case UpdateState.CheckForUpdate:
                    if (myWebClient == null)
                    {
                        CreateWebClient();
                        break;
                    }

                    if (myWebClient.IsBusy == false && bDownloadComplete == false)
                    {
                        this.gbAction.Text = "Checking for update";
                        // A random number is added as the query string, so each request URL
                        // differs. The page bytes are delivered to
                        // myWebClient_DownloadDataCompleted.
                        myWebClient.DownloadDataAsync(new Uri(string.Format("{0}?{1}", Properties.Settings.Default.DownloadPage, myRandom.Next())), myDownloadPageBytes);

                        break;
                    }


                    // After the page arrives, one tick starts the stopwatch and a later tick past
                    // 1000 ms decodes and compares, so the full bar stays visible for about a
                    // second.
                    if (bDownloadComplete)
                    {
                        if (myStopWatch == null)
                        {
                            myStopWatch = Stopwatch.StartNew();
                            break;
                        }
                        if (myStopWatch.ElapsedMilliseconds > 1000)
                        {
                            myStopWatch = null;
                            bDownloadComplete = false;
                            myDownloadPageHtml = Encoding.UTF8.GetString(myDownloadPageBytes);
                            this.FindLatestVersion();
                            // Equal versions go straight to Launch without downloading.
                            if (myLatestVersion > myCurrentVersion)
                            {
                                myUpdateState = UpdateState.Download;
                            }
                            else
                            {
                                myUpdateState = UpdateState.Launch;
                            }
                            break;
                        }
                        break;
                    }
                    break;
                case UpdateState.Download:
                    if (myWebClient == null)
                    {
                        CreateWebClient();
                        break;
                    }
                    if (myWebClient.IsBusy == false && bDownloadComplete == false)
                    {
                        this.gbAction.Text = "Download";
                        // Example: version 1.4.2 gives DownloadPage + "/QAA v1.4.2.zip", saved
                        // under Update with the same file name, which Unzip later looks up.
                        var url = string.Format("{0}/QAA v{1}.zip", Properties.Settings.Default.DownloadPage, myLatestVersion);
                        var fileName = Path.Combine(DownloadDirectory, string.Format("QAA v{0}.zip", myLatestVersion));

                        // The bar runs 0 to 1000; myWebClient_DownloadProgressChanged scales
                        // percent by 10 to fill it.
                        this.pbAction.Value = 0;
                        myWebClient.DownloadFileAsync(new Uri(url), fileName);

                        break;
                    }
                    if (bDownloadComplete)
                    {
                        if (myStopWatch == null)
                        {
                            myStopWatch = Stopwatch.StartNew();
                            break;
                        }
                        if (myStopWatch.ElapsedMilliseconds > 1000)
                        {
                            myStopWatch = null;
                            myUpdateState = UpdateState.Extract;
                            bDownloadComplete = false;
                            break;
                        }
                        break;
                    }
                    break;
                case UpdateState.Extract:
                    if (myUnzipThread == null)
                    {
                        this.gbAction.Text = "Extract";
                        pbAction.Value = 0;
                        bExtractComplete = false;
                        // Extraction runs off the UI thread so ticks can keep updating the bar
                        // from myExtractProgress.
                        myUnzipThread = new Thread(() =>
                        {
                            Unzip();
                        });
                        myUnzipThread.Start();


                        break;
                    }
                    if (bExtractComplete)
                    {
                        if (myStopWatch == null)
                        {
                            myStopWatch = Stopwatch.StartNew();
                            // Shows a full bar during the pause, since myExtractProgress stays
                            // below 1 after the last entry.
                            this.pbAction.Value = 1000;
                            break;
                        }
                        if (myStopWatch.ElapsedMilliseconds > 1000)
                        {
                            myStopWatch = null;
                            myUpdateState = UpdateState.Launch;
                            bExtractComplete = false;
                            break;
                        }

                    }
                    else
                    {
                        // Example: 0.25 progress sets the bar to 250 of 1000.
                        this.pbAction.Value = (int)(1000 * myExtractProgress);

                    }
                    break;
                case UpdateState.Launch:
                    this.gbAction.Text = "Launching";
                    Directory.SetCurrentDirectory(TargetDirectory);
                    // Started from TargetDirectory as its working directory; the updater then
                    // exits.
                    Process.Start(UxFilename);
                    Application.Exit();
                    break;
                default:
                    Application.Exit();
                    break;
            }
        }

        /// <summary>
        /// Runs on myUnzipThread. Every exit path sets bExtractComplete, so the state machine
        /// always moves on to Launch, even after a missing file or a failure.
        /// </summary>
        private void Unzip()
        {
            try
            {
                var fileName = Path.Combine(DownloadDirectory, string.Format("QAA v{0}.zip", myLatestVersion));
                if (File.Exists(fileName) == false)
                {
                    Print(string.Format("Zip file not found: {0}: Current Directory {1}", fileName, Directory.GetCurrentDirectory()));
                    // A missing archive is logged and extraction counts as done.
                    bExtractComplete = true;
                    return;
                }

                using (FileStream inputStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (ZipArchive zip =
            new ZipArchive(inputStream, ZipArchiveMode.Read))
                {
                    // Counts as doubles so that index / count is a fraction rather than an integer
                    // division.
                    double count = zip.Entries.Count;
                    double index = 0;
                    foreach (var entry in zip.Entries)
                    {
                        // An entry with an empty Name is a folder entry; all folders are created
                        // before any files are written.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(GetExtractPath(entry.FullName));
                        }
                    }

                    foreach (var entry in zip.Entries)
                    {
                        if (string.IsNullOrEmpty(entry.Name) == false)
                        {
                            using (var entryStream = entry.Open())
                            using (var outputStream = new FileStream(GetExtractPath(entry.FullName), FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                entryStream.CopyTo(outputStream);
                            }
                        }
                        // Post-increment yields 0, 0.25, 0.5, 0.75 for four entries; the bar is
                        // set to 1000 separately once extraction ends.
                        myExtractProgress = index++ / count;
                    }
                }
                bExtractComplete = true;
            }
            catch (Exception ex)
            {
                Print(ex);
                bExtractComplete = true;
            }
        }

        /// <summary>
        /// Maps an archive entry name to an absolute path under TargetDirectory and throws
        /// IOException when the resolved path lands elsewhere; the throw ends Unzip's loop, so
        /// later entries are not written.
        /// </summary>
        private string GetExtractPath(string entryName)
        {
            var basePath = Path.GetFullPath(this.TargetDirectory);
            // The trailing separator keeps a sibling such as App2 from passing the prefix test
            // against App.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("Zip entry is outside of the target directory: {0}", entryName));
            }
            return fullPath;
        }

        private void FormUpdater_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops a running extraction when the window closes before it finishes.
            if (myUnzipThread != null)
            {
                if (myUnzipThread.IsAlive)
                {
                    myUnzipThread.Abort();
                }
            }
        }

        void myWebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Print("Download canelled");
                Application.Exit();
            }
            // Errors are logged and the application is asked to exit.
            if (e.Error != null)
            {
                Print(e.Error);
                Application.Exit();
            }
            bDownloadComplete = true;
        }

        void myWebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The bar runs 0 to 1000, so percent times 10 fills it, e.g. 37% gives 370; negative
            // values are ignored.
            if (e.ProgressPercentage >= 0)
            {
                this.pbAction.Value = 10 * e.ProgressPercentage;
            }
        }

        void myWebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Print("Update check cancelled");
                Application.Exit();
                return;
            }
            if (e.Error != null)
            {
                Print(e.Error);
                Application.Exit();
                return;
            }

            this.pbAction.Value = 1000;
            // Stored for CheckForUpdate to decode once its pause has passed.
            myDownloadPageBytes = e.Result;
            bDownloadComplete = true;
        }





        /// <summary>
        /// Appends a timestamped line to the log. A message identical to the one just written is
        /// dropped, so an error repeated on every tick is logged only once in a row.
        /// </summary>
        private void Print(string msg)
        {
            if (this.myLastLogMsg == msg)
            {
                return;
            }
            this.myLastLogMsg = msg;
            string message = string.Format("{0} {1}\r\n", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss "), msg);
            using (var stream = new StreamWriter(myLogPath, true))
            {
                stream.Write(message);
            }
        }
        private void Print(Exception ex)
        {
            Print(ex.ToString());
        }

        /// <summary>
        /// Each message goes through the same deduplication, so consecutive duplicates in the list
        /// are written once.
        /// </summary>
        private void Print(List<string> msgs)
        {
            foreach (var msg in msgs)
            {
                Print(msg);
            }
        }
    }
}
