/*
 * Tests that take the program through start-up: the splash dialog loads data into an Analytics
 * that TestFolder registers as Program.GaldaVan, and the main window then opens. Other tests cover
 * the loaders and their error reports, the culling of star systems by sphere and capsule, settings
 * round-tripped through the registry, and the read-only check box. Each test builds its own
 * TestFolder, which also sets the working folder. Reflect reaches private controls, fields and
 * methods by name, so renaming any of those members breaks these tests.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GaldaVan.Elite;
using GaldaVan.Geometry;
using GaldaVan.UX;
using Microsoft.Win32;
using Xunit;

namespace GaldaVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashRunsEveryStepThenTheMainWindowOpens()
        {
            using (var folder = new TestFolder())
            {
                // As Program.Main joins them: Analytics, the splash, then the main window.
                Analytics analytics = folder.NewAnalytics();
                // The check below that prices.bpc is gone after the splash is made with this
                // setting switched on.
                analytics.Settings.DeleteFiles = true;
                using (var splash = new SplashScreen())
                {
                    // ShowDialog blocks while the splash runs its load steps in its own message
                    // loop, and returns OK only when they all finish.
                    Assert.Equal(DialogResult.OK, splash.ShowDialog());
                }
                Assert.Equal(3, analytics.StarSystems.Count);
                // The store is found in Root because TestFolder made Root the working folder.
                Assert.True(File.Exists(Path.Combine(folder.Root, "GaldaVan.qaa")));
                Assert.False(File.Exists(Path.Combine(folder.Ocr, "prices.bpc")));

                using (var main = new MainForm())
                {
                    main.Show();
                    // Lets queued window messages run, so the status strip and log are filled
                    // before they are read.
                    Application.DoEvents();
                    Assert.Equal("3 trading stations", Reflect.Find<StatusStrip>(main, "statusStrip").Items[0].Text);
                    Assert.Contains("Missing coordinates for system Nowhere", Reflect.Find<TextBox>(main, "tbLog").Text);
                    main.Close();
                }
                // Closing the window ends the feed's thread, so the program can exit.
                var thread = Reflect.Get<System.Threading.Thread>(Reflect.Get<EDDN.Connection>(analytics, "myEddn"), "myThread");
                Assert.False(thread.IsAlive);
            }
        }

        [Fact]
        public void ClosingTheSplashEarlyStopsLoadingAndGivesNoOk()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.NewAnalytics();
                using (var splash = new SplashScreen())
                {
                    // The user closes the splash while the star systems load.
                    Reflect.Find<CheckBox>(splash, "cbStarSystems").CheckStateChanged += (sender, e) => splash.Close();
                    Assert.Equal(DialogResult.Abort, splash.ShowDialog());
                }
                // No stations and no store file show that loading stopped before stations were
                // read and before anything was saved.
                Assert.Equal(0, analytics.StationCount);
                Assert.False(File.Exists(Path.Combine(folder.Root, "GaldaVan.qaa")));

                // A step that fails is shown to the user, and gives no OK either.
                folder.NewAnalytics();
                File.WriteAllText(Path.Combine(folder.Root, "GaldaVan.qaa"), "not a store");
                bool reported = false;
                using (var splash = new SplashScreen())
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "Exception Report");
                        if (box != null)
                        {
                            reported = true;
                            box.Close();
                        }
                    };
                    timer.Start();
                    Assert.Equal(DialogResult.Abort, splash.ShowDialog());
                }
                Assert.True(reported);
            }
        }

        [Fact]
        public void IndexAndStationFilesLoadGoodLinesAndReportBadOnes()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.NewAnalytics();
                // Errors come back as a list of strings, and one bad line in the index gives
                // exactly one entry without stopping the load.
                var errors = analytics.LoadStarSystemIndexCsv(Path.Combine(folder.Ocr, "StarSystems.csv"));
                Assert.Equal(3, analytics.StarSystems.Count);
                Assert.StartsWith("line bad line:", Assert.Single(errors));
                StarSystem lhs;
                Assert.True(analytics.StarSystems.TryFindSystem("LHS 3447", out lhs));
                // -43.1875 is -43 - 3/16, which a float holds exactly, so an exact comparison
                // works.
                Assert.Equal(-43.1875f, lhs.Coordinates.X);
                Assert.Equal(SystemSource.Beta1, lhs.Source);

                // A missing index file is reported as the first error in the list rather than
                // thrown.
                Assert.Contains("Unable to locate star-system index", analytics.LoadStarSystemIndexCsv(Path.Combine(folder.Ocr, "none.csv"))[0]);

                // Station errors go to LoadingErrors, not to a returned list, and a station lands
                // on a system that is already indexed.
                analytics.LoadStationInfo();
                Station station;
                Assert.True(lhs.Stations.TryGetValue("Bluford Orbital", out station));
                Assert.Equal(200f, station.DistanceFromStar_Ls);
                Assert.Equal(false, station.HasLargePad);
                Assert.Equal(false, station.HasBlackMarket);
                Assert.Equal(new[] { "Missing coordinates for system Nowhere" }, analytics.LoadingErrors);
            }
        }

        [Fact]
        public void CullKeepsTheSystemsInsideASphereOrACapsule()
        {
            using (var folder = new TestFolder())
            {
                Analytics analytics = folder.NewAnalytics();
                analytics.LoadStarSystemIndexCsv(Path.Combine(folder.Ocr, "StarSystems.csv"));
                StarSystems systems = analytics.StarSystems;
                var eranin = new Vector3(-22.84375f, 36.53125f, -1.1875f);

                // Asellus Primus, at the point used below, is about 4.48 from Eranin (dx -1.09, dy
                // 4.34, dz -0.16), so radius 5 takes it in and radius 1 does not.
                Assert.Equal(new[] { "Asellus Primus", "Eranin" }, systems.Cull(new Sphere(eranin, 5f)).Select(s => s.Name).OrderBy(n => n));
                Assert.Equal(new[] { "Eranin" }, systems.Cull(new Sphere(eranin, 1f)).Select(s => s.Name));

                // A thin capsule from Eranin towards LHS 3447 holds both ends but not Asellus Primus.
                var lhs = new Vector3(-43.1875f, -5.28125f, 56.15625f);
                var capsule = new Capsule(eranin, lhs, 1f);
                Assert.Equal(new[] { "Eranin", "LHS 3447" }, systems.Cull(capsule).Select(s => s.Name).OrderBy(n => n));
                // The static Cull takes a volume and a list, so culls can be chained: the sphere
                // picks the systems near Asellus Primus, and the capsule then drops them all.
                Assert.Empty(StarSystems.Cull(new Capsule(eranin, lhs, 1f), systems.Cull(new Sphere(new Vector3(-23.9375f, 40.875f, -1.34375f), 1f))));
                // A system with no known position is in no volume.
                Assert.Empty(StarSystems.Cull(new Sphere(eranin, 1e6f), new[] { systems.FindOrGenerate("Unknown", System.DateTime.Now) }.ToList()));
            }
        }

        [Fact]
        public void SettingsWrittenToTheRegistryAreReadBack()
        {
            // The folders exist but no test data is copied, because only their paths are saved.
            using (var folder = new TestFolder(false))
            {
                var settings = new Settings { EliteLogFolder = folder.Root, CsvDataFolder = folder.Ocr, EddnDataFolder = folder.Eddn, MaxTrades = 5000, AlwaysOnTop = true, DeleteFiles = false };
                settings.SaveToRegistry();
                var read = new Settings();
                read.LoadFromRegistry();
                Assert.Equal(new object[] { folder.Root, folder.Ocr, folder.Eddn, 5000, true, false },
                    new object[] { read.EliteLogFolder, read.CsvDataFolder, read.EddnDataFolder, read.MaxTrades, read.AlwaysOnTop, read.DeleteFiles });

                // A data folder that no longer exists falls back to the one beside the program.
                Directory.Delete(folder.Eddn);
                // A MaxTrades of 10 is read back as 1000, so a saved value that small is not taken
                // as it stands.
                settings.MaxTrades = 10;
                settings.SaveToRegistry();
                read.LoadFromRegistry();
                Assert.Equal("EDDN", Path.GetFileName(read.EddnDataFolder));
                Assert.Equal(1000, read.MaxTrades);
                // Removes the saved key so that later runs start without these values.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Midetix\GaldaVan");
            }
        }

        [Fact]
        public void ReadOnlyCheckBoxIgnoresClicks()
        {
            var box = new ReadOnlyCheckBox { ReadOnly = true };
            // OnClick is protected, so it is called by reflection; with ReadOnly set the click
            // leaves Checked unchanged.
            Reflect.Call(box, "OnClick", System.EventArgs.Empty);
            Assert.False(box.Checked);
            box.ReadOnly = false;
            Reflect.Call(box, "OnClick", System.EventArgs.Empty);
            Assert.True(box.Checked);
        }
    }
}
