/*
 * Restores a saved download queue into state machine models, starts them within a parallel limit,
 * and writes unfinished ones back to settings. StartStateMachines fills StateMachineModels from
 * AppSettings.CurrentlyDownloadList and runs the queue once. After that, a TransportEvent for an
 * added model, or for one reaching Idle, Cancelled, Failed or Succeed, runs HandleDownloadQueue
 * again. StopStateMachines does the reverse mapping, and both directions match providers and
 * formats by DisplayName. The order of the shared StateMachineModels collection decides which Idle
 * models start first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using Telvoro.TubeBox.Contracts;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert;
using Telvoro.TubeBox.Search;
using Telvoro.TubeBox.Search.Factories;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.UI.ViewModels;
using Newtonsoft.Json;


namespace Telvoro.TubeBox.UI
{
    public class StateMachineManager : IHandle<TransportEvent>
    {
        private readonly IEventAggregator _eventAggregator;

        private ObservableCollection<StateMachineModel> _stateMachineModels = new ObservableCollection<StateMachineModel>();

        public ObservableCollection<StateMachineModel> StateMachineModels
        {
            get { return _stateMachineModels; }
            set { _stateMachineModels = value; }
        }


        public StateMachineManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
        }

        public void StartStateMachines()
        {
            if (string.IsNullOrEmpty(AppSettings.Instance.CurrentlyDownloadList))
                return;

            List<DownloadItem> downloadItems =
                JsonConvert.DeserializeObject<List<DownloadItem>>(AppSettings.Instance.CurrentlyDownloadList);

            // An empty queue is saved as "[]": nothing restored, so the queue is not run either and
            // no shutdown starts.
            if (downloadItems == null || downloadItems.Count == 0)
                return;

            IEnumerable<ConvertFormat> availiableFormats = ConvertFormatProvider.GetAvailiableFormats();


            var board = new SearchBoard(new ProviderSearchFactory());
            IEnumerable<IProvider> providers = board.GetAvailiableProviders();

            // get the corresponding provider
            foreach (DownloadItem downloadItem in downloadItems)
            {
                // The provider is looked up by DisplayName. If none matches, the SearchResult gets
                // a null provider, and StopStateMachines will later save its ProviderName as an
                // empty string.
                var searchResult = new SearchResult(providers.FirstOrDefault(c => c.DisplayName == downloadItem.ProviderName))
                                       {   
                                           Title = downloadItem.Title, 
                                           ID = downloadItem.Id, 
                                           EmbedUrl = downloadItem.EmbedUrl,
                                           WatchUrl = downloadItem.WatchUrl
                                       };

                // An empty ConverterName, which StopStateMachines writes for a plain download,
                // restores to a null format. A name that matches no format also gives null.
                var convertFormat = string.IsNullOrEmpty(downloadItem.ConverterName) ? null : availiableFormats.FirstOrDefault(c => c.DisplayName == downloadItem.ConverterName);

                var model = new StateMachineModel(searchResult, convertFormat);
                StateMachineModels.Add(model);
            }

            // The count is published before any model is started, so three saved items give
            // ActionEvent("Downloads", [3]).
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("Downloads", new object[] { StateMachineModels.Count }));
            HandleDownloadQueue();

        }

        public void StopStateMachines()
        {
            // *** find all where state <> done and store it in the settings
            IEnumerable<StateMachineModel> models = StateMachineModels.Where(c => c.State != DownloadEntryState.Succeed);
            // Failed and Cancelled models are also mapped back and restored on the next start. A
            // missing format or provider is stored as an empty string.
            var downloadItems = models.Select(stateMachineModel => 
                new DownloadItem 
                    {   Id = stateMachineModel.SearchResult.ID, 
                        Title = stateMachineModel.SearchResult.Title, 
                        EmbedUrl = stateMachineModel.SearchResult.EmbedUrl,
                        ConverterName = stateMachineModel.ConvertFormat != null ? stateMachineModel.ConvertFormat.DisplayName : string.Empty,
                        WatchUrl = stateMachineModel.SearchResult.WatchUrl,
                        ProviderName = stateMachineModel.SearchResult.Provider != null ? stateMachineModel.SearchResult.Provider.DisplayName : string.Empty
                    }).ToList();

            string json = JsonConvert.SerializeObject(downloadItems);
            // This overwrites any earlier saved queue, so the setting always reflects the latest
            // stop.
            if (json != null) AppSettings.Instance.CurrentlyDownloadList = json;
        }

        public void Handle(TransportEvent message)
        {
            var state = message.DownloadEntryState;

            // *** when a statemachinemodel is added or has changed its state
            if (message.EventName == "StateMachineModelAdded" || state == DownloadEntryState.Cancelled
                || state == DownloadEntryState.Failed || state == DownloadEntryState.Succeed || state == DownloadEntryState.Idle)
            {
                // Transitions to Downloading or Converting do not reach this call, so the queue is
                // only scanned again when a slot may have freed up or a new model appeared.
                HandleDownloadQueue();
            }
        }

        /// <summary>
        /// Handles the download queue.
        /// </summary>
        private void HandleDownloadQueue()
        {
            foreach (StateMachineModel stateMachineModel in StateMachineModels)
            {
                // The Downloading count is recomputed before every model, so a Start that moves a
                // model to Downloading counts toward the limit for the rest of the loop. With
                // MaxParallelDownloads 2 and models [Downloading, Idle, Idle], the second model
                // starts; if it is then Downloading, the count is 2 and the third waits. A limit
                // of 0 or less stops before anything starts.
                if (StateMachineModels.Count(c => c.State == DownloadEntryState.Downloading) >= AppSettings.Instance.MaxParallelDownloads)
                    break;

                if (stateMachineModel.State == DownloadEntryState.Idle)
                {
                    stateMachineModel.Start();
                }
            }

            // This is counted after the starts, so a model just started is left out only if Start
            // has already moved it out of Idle.
            int tasksToComplete = StateMachineModels.Count(c => c.State == DownloadEntryState.Idle);
            
            if (AppSettings.Instance.AutoShutDown)
            {
                // Shutdown needs both conditions: nothing downloading or converting, and no Idle
                // model left waiting.
                if (!StateMachineModels.Any(m => m.State.Equals(DownloadEntryState.Converting) || m.State.Equals(DownloadEntryState.Downloading)) && tasksToComplete == 0)
                {
                    ShutdownViewModel.Instance.Shutdown();
                }
            }
        }
    }
}
