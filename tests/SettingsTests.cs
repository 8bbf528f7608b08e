/*
 * Settings written with Save come back through a fresh AppSettings.Load, and the test then
 * restores and saves the earlier values.
 */
using System.Collections.Specialized;
using Telvoro.TubeBox.Setting;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsComeBackInANewRun()
        {
            var settings = AppSettings.Instance;
            uint downloads = settings.MaxParallelDownloads;
            string language = settings.Language;
            StringCollection searchStore = settings.SearchStore;
            settings.MaxParallelDownloads = 10;
            settings.Language = "de-DE";
            settings.SearchStore = new StringCollection { "cats", "dogs" };
            settings.Save();

            // Load reads a new object from storage instead of returning the in-memory Instance.
            AppSettings read = AppSettings.Load();

            Assert.Equal(10u, read.MaxParallelDownloads);
            Assert.Equal("de-DE", read.Language);
            // StringCollection is not an IEnumerable of strings, so the items are compared by
            // index and the count is checked separately.
            Assert.Equal(new[] { "cats", "dogs" }, new[] { read.SearchStore[0], read.SearchStore[1] });
            Assert.Equal(2, read.SearchStore.Count);
            Assert.True(System.IO.Directory.Exists(read.MediaFolder));

            settings.MaxParallelDownloads = downloads;
            settings.Language = language;
            settings.SearchStore = searchStore;
            settings.Save();
        }
    }
}
