using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Telvoro.TubeBox.Contracts;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Helper;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.UI.ViewModels;
using Telvoro.TubeBox.UI.Resources;

namespace Telvoro.TubeBox.UI
{
    public class TubeBoxUIManager
    {
        /// <summary>
        /// A single shared instance, created when the type is first used; the public constructor
        /// still allows further instances.
        /// </summary>
        private static readonly TubeBoxUIManager instance = new TubeBoxUIManager();

        public static TubeBoxUIManager Instance
        {
            get { return instance; }
        }

        public TubeBoxUIManager()
        {
        }

        public void UrlSearch(string url)
        {
            SearchViewModel searchModel = (SearchViewModel)IoC.Get<ISearchViewModel>();
            searchModel.SearchAndDownload(url);
        }

        public void Convert(List<TubeBoxCustomModel> selectedItems)
        {
            // *** set the format
            if (AppSettings.Instance.LastChoosedConvertFormat == null) return;

            // *** is necessary to avoid creating a new downloader (countdown)
            // *** because state ist nothing, but reached countdown so its started directly
            
            // *** first we reset all states to idle (new action over all same enties)
            selectedItems.ForEach(c => c.State = DownloadEntryState.Idle);
            // *** set all convert formats to the last selected one
            selectedItems.ForEach(c => c.ConvertFormat = TubeBoxHelper.GetConvertFormatByString(AppSettings.Instance.LastChoosedConvertFormat));

            PublishEvent(new TransportEvent("Downloads", selectedItems));
        }

        public void MP3(List<TubeBoxCustomModel> selectedItems)
        {
            // *** is necessary to avoid creating a new downloader (countdown)
            // *** because state ist nothing, but reached countdown so its started directly
            selectedItems.ForEach(c => c.State = DownloadEntryState.Idle);
            selectedItems.ForEach(
                c => c.ConvertFormat =
                     ConvertFormatProvider.GetAvailiableFormats().First(
                         format => format.FileExtension.Equals("mp3")));

            PublishEvent(new TransportEvent("Downloads", selectedItems));
        }

        public void Download(List<TubeBoxCustomModel> selectedItems)
        {
            // *** is necessary to avoid creating a new downloader (countdown)
            // *** because state ist nothing, but reached countdown so its started directly
            selectedItems.ForEach(c => c.State = DownloadEntryState.Idle);
            selectedItems.ForEach(c => c.ConvertFormat = null);

            PublishEvent(new TransportEvent("Downloads", selectedItems));
        }

        public void ConvertItem(List<TubeBoxCustomModel> selectedItems)
        {
            // *** is necessary to avoid creating a new downloader (countdown)
            // *** because state ist nothing, but reached countdown so its started directly
            selectedItems.ForEach(c => c.State = DownloadEntryState.SelectedForConvertOnly);
            selectedItems.ForEach(c => c.ConvertFormat = null);

            PublishEvent(new TransportEvent("Convert", selectedItems));
        }

        public void BeginDownload(List<TubeBoxCustomModel> selectedItems)
        {
            // The same reset and publish as Download, but run on a thread-pool thread through the
            // delegate's BeginInvoke, so subscribers are called off the UI thread.
            Action<List<TubeBoxCustomModel>> action = (items) =>
                {
                    // *** is necessary to avoid creating a new downloader (countdown)
                    // *** because state ist nothing, but reached countdown so its started directly
                    selectedItems.ForEach(c => c.State = DownloadEntryState.Idle);
                    selectedItems.ForEach(c => c.ConvertFormat = null);

                    PublishEvent(new TransportEvent("Downloads", selectedItems));
                };

            // Runs asynchronously; the caller returns before the states are reset or the event is
            // published.
            action.BeginInvoke(selectedItems, OnBeginDownloadCompleted, null);
        }

        private void OnBeginDownloadCompleted(IAsyncResult result)
        {

        }

        public void PublishEvent(TransportEvent transportEvent)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator.Publish(transportEvent);
            
            // The cast assumes every caller publishes a List of TubeBoxCustomModel; the removal
            // below changes the caller's own list after subscribers have already received it.
            var items = (List<TubeBoxCustomModel>) transportEvent.TransportedObjects;

            // *** remove the checked items
            List<TubeBoxCustomModel> checkedItems = items.Where(c => c.IsChecked).ToList();
            // Checked items are removed from the list that was sent, so the caller's selection
            // holds only the unchecked items afterwards.
            foreach (TubeBoxCustomModel item in checkedItems)
                items.Remove(item);

            // *** unchecked all items
            items.ToList().ForEach(c => c.IsChecked = false);
        }
    }
}
