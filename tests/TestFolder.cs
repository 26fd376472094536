using System;
using System.IO;
using GaldaVan.UX;
using Xunit;

// Analytics, Program.GaldaVan and the working folder are shared by the whole program, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaVan.Tests
{
    /// <summary>
    /// A temporary copy of tests/data laid out as the program expects it: the working folder
    /// (Blacklist.csv, the store) with the OCR and EDDN folders inside it.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "galdavan-" + Guid.NewGuid().ToString("N"));

        public TestFolder(bool withData = true)
        {
            Directory.CreateDirectory(Path.Combine(Root, "OCR"));
            Directory.CreateDirectory(Path.Combine(Root, "EDDN"));
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            foreach (string file in withData ? Directory.GetFiles(data, "*", SearchOption.AllDirectories) : new string[0])
            {
                string target = Path.Combine(Root, file.Substring(data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.SetCurrentDirectory(Root);
        }

        public string Ocr { get { return Path.Combine(Root, "OCR"); } }

        public string Eddn { get { return Path.Combine(Root, "EDDN"); } }

        /// <summary>
        /// An Analytics reading this folder, handed to Program as the program itself does.
        /// </summary>
        public Analytics NewAnalytics()
        {
            Directory.SetCurrentDirectory(Root);
            var analytics = new Analytics();
            analytics.Settings.CsvDataFolder = Ocr;
            analytics.Settings.EddnDataFolder = Eddn;
            Program.GaldaVan = analytics;
            return analytics;
        }

        /// <summary>
        /// The index, station and price files read the way the splash reads them.
        /// </summary>
        public Analytics LoadAll()
        {
            Analytics analytics = NewAnalytics();
            bool abort = false;
            analytics.LoadBlacklist();
            analytics.LoadStarSystems(ref abort);
            analytics.LoadStationInfo();
            analytics.LoadBpcCommodityData(ref abort);
            analytics.LoadTradeDangerousPrices(ref abort);
            analytics.LoadJsonStationData(ref abort);
            return analytics;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Root, true);
        }
    }
}
