/*
 * These tests run the download queue end to end: each one writes a saved download list into
 * AppSettings, starts StateMachineManager and polls its models until enough of them reach a state.
 * The constructor points the media folder at a fresh temp path, turns auto shutdown off, delivers
 * events one at a time under a lock and subscribes the test to TransportEvent. Through that
 * subscription it records the items handed on and the peak number of models downloading at once.
 * Dispose cancels every model and writes back the four settings captured in fields, because
 * AppSettings is a shared singleton that later tests also read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Caliburn.Micro;
using Newtonsoft.Json;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.UI.ViewModels;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    /// <summary>
    /// The download queue as the program joins it: StateMachineManager restores saved items and runs
    /// their StateMachineModels against the stand-in site into a temp media folder.
    /// </summary>
    public class DownloadQueueTests : IClassFixture<VideoSiteFixture>, IDisposable, IHandle<TransportEvent>
    {
        /// <summary>
        /// The GUID gives each test instance its own folder, so the file listing in the first test
        /// sees only that test's downloads.
        /// </summary>
        private readonly string _mediaFolder = Path.Combine(Path.GetTempPath(), "queue-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initialisers run before the constructor body, so these capture the values before
        /// MediaFolder and AutoShutDown are overwritten.
        /// </summary>
        private readonly string _savedMediaFolder = AppSettings.Instance.MediaFolder;
        private readonly uint _savedMaxParallelDownloads = AppSettings.Instance.MaxParallelDownloads;
        private readonly string _savedDownloadList = AppSettings.Instance.CurrentlyDownloadList;
        private readonly bool _savedAutoShutDown = AppSettings.Instance.AutoShutDown;
        /// <summary>
        /// Set only when a "Downloads" TransportEvent arrives; stays null otherwise.
        /// </summary>
        private List<TubeBoxCustomModel> _handedOn;
        private readonly StateMachineManager _manager;
        /// <summary>
        /// High-water mark of models in Downloading, sampled each time a TransportEvent is handled.
        /// </summary>
        private int _mostDownloading;

        public DownloadQueueTests(VideoSiteFixture site)
        {
            AppSettings.Instance.MediaFolder = _mediaFolder;
            AppSettings.Instance.AutoShutDown = false;
            // Deliveries one at a time, as on the program's UI thread.
            var gate = new object();
            EventAggregator.PublicationThreadMarshaller = action => { lock (gate) action(); };
            // A fresh aggregator keeps subscribers from earlier tests from receiving this test's
            // events; with no instances passed, IoC resolves only IEventAggregator.
            EventAggregator events = TestIoC.Reset();
            _manager = new StateMachineManager(events);
            events.Subscribe(this);
        }

        void IHandle<TransportEvent>.Handle(TransportEvent message)
        {
            // A copy: the sender clears the checked items from its list once this returns.
            if (message.EventName == "Downloads")
                _handedOn = ((List<TubeBoxCustomModel>)message.TransportedObjects).ToList();
            // Runs for every TransportEvent, not only "Downloads", so each publish is a sample;
            // Math.Max keeps the largest count seen.
            _mostDownloading = Math.Max(_mostDownloading, _manager.StateMachineModels.Count(m => m.State == DownloadEntryState.Downloading));
        }

        [Fact]
        public void RestoredItemsDownloadAtMostTwoAtOnceAndOneBecomesMp3()
        {
            AppSettings.Instance.MaxParallelDownloads = 2;
            Restore(Item("cat02", "Audio (Mp3)"), Item("cat03", ""), Item("dog01", ""));

            // On timeout the message lists every model's state.
            Assert.True(WaitFor(DownloadEntryState.Succeed, 3), string.Join(",", _manager.StateMachineModels.Select(m => m.State)));
            Assert.Equal(2, _mostDownloading);
            Assert.All(_manager.StateMachineModels, m => Assert.Equal(_mediaFolder, Path.GetDirectoryName(m.FilePath)));
            // Sorting makes the check independent of finish order; only the item restored with
            // "Audio (Mp3)" ends as .mp3.
            Assert.Equal(new[] { "cat02.mp3", "cat03.mp4", "dog01.mp4" }, Directory.GetFiles(_mediaFolder).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void MediaTheSiteLacksFailsTheQueueGoesOnAndOnlyTheUnfinishedAreSaved()
        {
            AppSettings.Instance.MaxParallelDownloads = 1;
            Restore(Item("nosuchvideo", ""), Item("cat04", ""));

            Assert.True(WaitFor(DownloadEntryState.Succeed, 1));
            // Index 0 is the first restored item, so the assert relies on the models keeping
            // restore order.
            Assert.Equal(DownloadEntryState.Failed, _manager.StateMachineModels[0].State);
            // Stopping writes the unfinished items back to CurrentlyDownloadList, which is then
            // read back below.
            _manager.StopStateMachines();

            List<DownloadItem> saved = JsonConvert.DeserializeObject<List<DownloadItem>>(AppSettings.Instance.CurrentlyDownloadList);
            Assert.Equal("nosuchvideo", saved.Single().Id);
        }

        [Fact]
        public void WithAutoShutDownOnlyAFinishedQueueStartsTheShutdownCountdown()
        {
            AppSettings.Instance.AutoShutDown = true;
            AppSettings.Instance.MaxParallelDownloads = 1;
            // Reflection reads the private _timer of the ShutdownViewModel singleton; stopping it
            // first makes IsEnabled start false whatever earlier tests did.
            DispatcherTimer countdown = (DispatcherTimer)typeof(ShutdownViewModel).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ShutdownViewModel.Instance);
            countdown.Stop();

            // The last exit saved an empty queue.
            Restore();
            // Checked straight after Restore with no wait: an empty restored queue must not start
            // the countdown.
            Assert.False(countdown.IsEnabled);

            Restore(Item("cat07", ""));
            Assert.True(WaitFor(DownloadEntryState.Succeed, 1));
            Assert.True(countdown.IsEnabled);
            // Stopped so the countdown does not keep running after the test.
            countdown.Stop();
        }

        [Fact]
        public void Mp3HandsTheItemsOnWithTheMp3FormatAndClearsTheCheckedOnes()
        {
            var checkedItem = new TubeBoxCustomModel { SearchResult = new SearchResult(null) { ID = "cat05" }, IsChecked = true };
            var other = new TubeBoxCustomModel { SearchResult = new SearchResult(null) { ID = "cat06" } };
            var selection = new List<TubeBoxCustomModel> { checkedItem, other };

            // The marshaller runs handlers inline, so _handedOn is already set when MP3 returns.
            TubeBoxUIManager.Instance.MP3(selection);

            // Both the checked and the unchecked item are handed on, each with the mp3 format.
            Assert.Equal(new[] { "cat05", "cat06" }, _handedOn.Select(m => m.SearchResult.ID));
            Assert.All(_handedOn, m => Assert.Equal("mp3", m.ConvertFormat.FileExtension));
            // Only the unchecked item is left in the caller's list.
            Assert.Same(other, selection.Single());
        }

        public void Dispose()
        {
            // Models are cancelled first so downloads stop before the folder below is deleted.
            foreach (StateMachineModel model in _manager.StateMachineModels)
                model.Cancel();
            EventAggregator.PublicationThreadMarshaller = action => action();
            AppSettings.Instance.MediaFolder = _savedMediaFolder;
            AppSettings.Instance.MaxParallelDownloads = _savedMaxParallelDownloads;
            AppSettings.Instance.CurrentlyDownloadList = _savedDownloadList;
            AppSettings.Instance.AutoShutDown = _savedAutoShutDown;
            // The folder may not exist, for example in the Mp3 test, where nothing downloads.
            if (Directory.Exists(_mediaFolder))
                Directory.Delete(_mediaFolder, true);
        }

        private static DownloadItem Item(string id, string converterName)
        {
            // An empty converter name leaves the site's .mp4 unchanged, as the first test expects.
            return new DownloadItem { Id = id, Title = id, ProviderName = "YouTube", ConverterName = converterName };
        }

        /// <summary>
        /// Saves the items as the last exit did and starts the queue as the next start does.
        /// </summary>
        private void Restore(params DownloadItem[] items)
        {
            // With no items this saves an empty JSON array, as an exit with an empty queue would.
            AppSettings.Instance.CurrentlyDownloadList = JsonConvert.SerializeObject(items);
            _manager.StartStateMachines();
        }

        private bool WaitFor(DownloadEntryState state, int count)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 30 s.
            while (_manager.StateMachineModels.Count(m => m.State == state) < count && watch.Elapsed.TotalSeconds < 30)
                Thread.Sleep(50);
            // Returns true only on an exact count, so more models in the state than expected also
            // fails.
            return _manager.StateMachineModels.Count(m => m.State == state) == count;
        }
    }
}
