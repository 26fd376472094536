using System;
using System.IO;
using System.Text;
using System.Threading;
using GaldaVan.Updater;
using Xunit;

namespace GaldaVan.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Runs the updater's state machine from its start until it has read the given download page.
        /// </summary>
        static string StateAfterReading(string page)
        {
            using (var updater = new FormUpdater())
            {
                Reflect.Call(updater, "RunStateMachine");
                Reflect.Call(updater, "RunStateMachine");
                // With the page bytes and the completion flag set here, the next step reads the
                // page from these bytes.
                Reflect.Set(updater, "myDownloadPageBytes", Encoding.UTF8.GetBytes(page));
                Reflect.Set(updater, "bDownloadComplete", true);
                Reflect.Call(updater, "RunStateMachine");
                Thread.Sleep(1100);
                Reflect.Call(updater, "RunStateMachine");
                return string.Format("{0} {1}", Reflect.Get<object>(updater, "myUpdateState"), Reflect.Get<Version>(updater, "myLatestVersion"));
            }
        }

        /// <summary>
        /// Runs the updater's Extract state for version 1.0.0.1 until it moves on.
        /// </summary>
        static string StateAfterExtracting()
        {
            using (var updater = new FormUpdater())
            {
                Reflect.Set(updater, "myLatestVersion", new Version(1, 0, 0, 1));
                // The state's enum type is private, so it is taken from the field's current value,
                // and Extract is parsed by name.
                Reflect.Set(updater, "myUpdateState", Enum.Parse(Reflect.Get<object>(updater, "myUpdateState").GetType(), "Extract"));
                Reflect.Call(updater, "RunStateMachine");
                // Joining the unzip thread makes sure the next step sees how the extraction ended.
                Reflect.Get<Thread>(updater, "myUnzipThread").Join();
                Reflect.Call(updater, "RunStateMachine");
                Thread.Sleep(1100);
                Reflect.Call(updater, "RunStateMachine");
                return Reflect.Get<object>(updater, "myUpdateState").ToString();
            }
        }

        [Fact]
        public void UpdaterDownloadsOnlyAZipNewerThanTheProgram()
        {
            // GaldaVan.UX.exe beside the updater is version 1.0.0.0.
            Assert.Equal("Download 1.0.0.1", StateAfterReading(
                "<li><a href=\"QAA%20v0.9.zip\">QAA v0.9.zip</a></li>\n<li><a href=\"QAA%20v1.0.0.1.zip\">QAA v1.0.0.1.zip</a></li>\n<li><a href=\"QAA%20v1.0.zip\">x</a></li>"));
            Assert.Equal("Launch 1.0.0.0", StateAfterReading(
                "<li><a href=\"QAA%20v0.9.zip\">QAA v0.9.zip</a></li>\n<li><a href=\"Other%20v2.0.zip\">Other v2.0.zip</a></li>"));
            // Several links on one line.
            Assert.Equal("Download 1.0.0.1", StateAfterReading(
                "<li><a href=\"QAA%20v0.9.zip\">QAA v0.9.zip</a></li><li><a href=\"QAA%20v1.0.0.1.zip\">QAA v1.0.0.1.zip</a></li>"));
        }

        [Fact]
        public void AnExtractionThatFailsStillLaunchesTheProgram()
        {
            using (var folder = new TestFolder(false))
            {
                // No zip where the download should be, then one that is no zip.
                Assert.Equal("Launch", StateAfterExtracting());
                string update = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");
                Directory.CreateDirectory(update);
                // A file with the expected zip name but HTML inside, which cannot be extracted.
                File.WriteAllText(Path.Combine(update, "QAA v1.0.0.1.zip"), "<html>Not found</html>");
                try
                {
                    Assert.Equal("Launch", StateAfterExtracting());
                }
                finally
                {
                    // Deleting the folder in finally keeps the bad zip from reaching other runs
                    // even when the assertion fails.
                    Directory.Delete(update, true);
                }
            }
        }
    }
}
