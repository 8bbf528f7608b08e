/*
 * Runs a small window for entering a video URL and queuing one download. Typed text or clipboard
 * changes start a URL search, and its result becomes the pending StateMachineModel. Download adds
 * that model to the shared downloads list and publishes StateMachineModelAdded. This window also
 * receives that event through the event aggregator, which resets its fields and grows it to show
 * the download grid. While open, it takes clipboard watching over from the link grabber view
 * model, and on close it restores that setting and the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert.Ffmpeg;
using Telvoro.TubeBox.LinkGrabber;
using Telvoro.TubeBox.Search.Activities;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Helper;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.UI.ViewModels;
using Telvoro.TubeBox.UI.Resources.Resources;
using ResX = Telvoro.TubeBox.UI.Resources.Resources.Resources;

namespace Telvoro.TubeBox.UI.Views
{
    /// <summary>
    /// Interaction logic for CompactShellView.xaml
    /// </summary>
    public partial class CompactShellView : TubeBoxWindow,
        IHandle<ActionEvent>
    {
        /// <summary>
        /// Shared board from the IoC container; its clipboard and search events reach this window
        /// from Start in the constructor until Stop on close.
        /// </summary>
        private readonly LinkGrabberBoard _linkgrabberBoard = IoC.Get<LinkGrabberBoard>();
        private readonly UrlOnlySearch _urlOnlySearch;
        private string _videoUrl;
        private static readonly Regex rxIsProbablyUrl = new Regex("^http[s]{0,1}://(www\\.){0,1}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private LinkgrabberViewModel _linkgrabberViewModel = (LinkgrabberViewModel)IoC.Get<ILinkgrabberViewModel>();

        public string VideoUrl
        {
            get { return _videoUrl; }
            set
            {
                _videoUrl = value;
                OnPropertyChanged("VideoUrl");
            }
        }

        private Visibility _isAlwaysOnTopOn;

        /// <summary>
        /// Kept opposite to IsAlwaysOnTopOff by AlwaysOnTop. Each setter of the pair also reapplies
        /// Topmost from settings.
        /// </summary>
        public Visibility IsAlwaysOnTopOn
        {
            get { return _isAlwaysOnTopOn; }
            set
            {
                _isAlwaysOnTopOn = value;
                OnPropertyChanged("IsAlwaysOnTopOn");
                SetTopMost();
            }
        }

        private Visibility _isAlwaysOnTopOff;

        public Visibility IsAlwaysOnTopOff
        {
            get { return _isAlwaysOnTopOff; }
            set
            {
                _isAlwaysOnTopOff = value;
                OnPropertyChanged("IsAlwaysOnTopOff");
                SetTopMost();
            }
        }

        /// <summary>
        /// Only ever set to false here, together with CanSearch set to true, when a search finishes
        /// or a model is queued.
        /// </summary>
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private bool _canSearch = true;

        public bool CanSearch
        {
            get { return _canSearch; }
            set
            {
                _canSearch = value;
                OnPropertyChanged("CanSearch");
            }
        }

        /// <summary>
        /// Pending result of the last URL search. Null means there is nothing to queue, and the
        /// Download methods then return silently.
        /// </summary>
        public StateMachineModel StateMachineModel { get; set; }

        /// <summary>
        /// The view model's clipboard-watch flag as it was on opening, put back on close.
        /// </summary>
        private bool _rememberCopyFromClipBoardActive;

        public CompactShellView()
        {
            InitializeComponent();
            DataContext = this;
            Closed += CompactModeWindow_Closed;

            _urlOnlySearch = new UrlOnlySearch(_linkgrabberBoard.SearchFactory);
            _urlOnlySearch.Done += LinkgrabberBoardUrlSearchDone;

            // Subscribing lets Handle receive the StateMachineModelAdded and ConvertFormatChoosed
            // events; it is skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                IoC.Get<IEventAggregator>().Subscribe(this);
            }

            _rememberCopyFromClipBoardActive = _linkgrabberViewModel.CopyFromClipBoardActive;
            // The view model stops watching the clipboard while this window is open.
            _linkgrabberViewModel.CopyFromClipBoardActive = false;

            _linkgrabberBoard.ClipboardUrlChanged += LinkgrabberBoardClipboardUrlChanged;
            _linkgrabberBoard.UrlSearchDone += LinkgrabberBoardUrlSearchDone;

            // Handlers are attached before Start, so events raised from Start onward reach this
            // window.
            _linkgrabberBoard.Start();

            // Null arguments apply the saved always-on-top setting without toggling it.
            AlwaysOnTop(null, null);
            // Only one of these two calls takes effect. An empty downloads list collapses the
            // window to 125, otherwise it animates to 300 and shows the grid rows.
            HideDownloadGrid();
            ShowDownloadGrid();
        }

        private void LinkgrabberBoardClipboardUrlChanged(string url)
        {
            VideoUrl = url;
        }

        /// <summary>
        /// Shared by the board's and the URL-only search's completion events. No results clears the
        /// URL field. Otherwise each result becomes a model with the last chosen convert format,
        /// and each overwrites StateMachineModel, so three results leave only the third pending.
        /// </summary>
        private void LinkgrabberBoardUrlSearchDone(IEnumerable<SearchResult> searchResults)
        {
            if (searchResults == null || !searchResults.Any())
            {
                SearchComplete(true);
                return;
            }

            foreach (var model in searchResults.Select(searchResult => new StateMachineModel(searchResult, TubeBoxHelper.GetConvertFormatByString(AppSettings.Instance.LastChoosedConvertFormat))))
            {
                StateMachineModel = model;
                SearchComplete(false);
            }
        }

        private void SearchComplete(bool clearUrlField)
        {
            if (clearUrlField)
            {
                VideoUrl = string.Empty;
            }

            IsBusy = false;
            CanSearch = true;
        }

        public void OnLoaded(CompactShellView view)
        {
        }

        /// <summary>
        /// "StateMachineModelAdded" resets the search state, so an added model is not queued
        /// again, and grows the window;
        /// "ConvertFormatChoosed" closes the split button menu and queues the current model with
        /// the chosen format.
        /// </summary>
        public void Handle(ActionEvent action)
        {
            switch (action.Action)
            {
                case "StateMachineModelAdded":
                    StateMachineModel = null;
                    IsBusy = false;
                    CanSearch = true;
                    VideoUrl = null;
                    ShowDownloadGrid();
                    break;
                case "ConvertFormatChoosed":
                    splitBtn.IsOpen = false;
                    // The parameter travels as object, and Download(object) casts it with as, so a
                    // value other than an FfmpegFormat is assigned as a null ConvertFormat.
                    Download(action.Parameter[0]);
                    break;
            }
        }

        private void CompactModeWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing always happens; the rest of the cleanup runs only while a main window
            // exists.
            IoC.Get<IEventAggregator>().Unsubscribe(this);
            if (Application.Current.MainWindow != null)
            {
                _linkgrabberBoard.ClipboardUrlChanged -= LinkgrabberBoardClipboardUrlChanged;
                _linkgrabberBoard.UrlSearchDone -= LinkgrabberBoardUrlSearchDone;
                _linkgrabberBoard.Stop();
                // Restores the clipboard flag saved by the constructor after the board has
                // stopped.
                _linkgrabberViewModel.CopyFromClipBoardActive = _rememberCopyFromClipBoardActive;

                IoC.Get<IEventAggregator>().Publish(new ActionEvent("CompactMode closed", null));
                Application.Current.MainWindow.ShowInTaskbar = true;
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
        }

        private void FooterBtn(object sender, MouseButtonEventArgs e)
        {
            Process.Start(ConfigurationManager.AppSettings["freemiumUrl"]);
        }

        public void HandleKeyInFilter(KeyEventArgs eventargs)
        {
            // Enter queues through Download() with the same checks as the button.
            if (eventargs.Key == Key.Return)
            {
                Download();
            }
        }

        public void DownloadBtn()
        {
            if (StateMachineModel == null)
                return;

            if (string.IsNullOrEmpty(VideoUrl) || (!VideoUrl.ToLower().StartsWith("http://") && !VideoUrl.ToLower().StartsWith("https://")))
            {
                IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", ResX.Err1));
                return;
            }

            Download();
        }

        public void Download()
        {
            if (StateMachineModel == null)
                return;

            if (string.IsNullOrEmpty(VideoUrl) || (!VideoUrl.ToLower().StartsWith("http://") && !VideoUrl.ToLower().StartsWith("https://")))
            {
                IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", ResX.Err1));
                return;
            }

            var downloadViewModel = (DownloadsViewModel)IoC.Get<IDownloadsViewModel>();
            // Puts the model into the shared downloads list. The events that follow notify other
            // parts and, through Handle, reset this window.
            downloadViewModel.StateMachineManager.StateMachineModels.Add(StateMachineModel);
            IoC.Get<IEventAggregator>().Publish(new TransportEvent("StateMachineModelAdded"));
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("StateMachineModelAdded"));
            downloadViewModel.PublishItemCount();
            ShowDownloadGrid();
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessageClose"));
        }

        /// <summary>
        /// Follows the same path as Download(), with an optional format override; a null format
        /// keeps the model's existing ConvertFormat.
        /// </summary>
        public void Download(object format)
        {
            var formatobject = format as FfmpegFormat;

            if (StateMachineModel == null)
                return;

            if (string.IsNullOrEmpty(VideoUrl) || (!VideoUrl.ToLower().StartsWith("http://") && !VideoUrl.ToLower().StartsWith("https://")))
            {
                IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", ResX.Err1));
                return;
            }

            if (format != null)
            {
                StateMachineModel.ConvertFormat = formatobject;
            }

            var downloadViewModel = (DownloadsViewModel)IoC.Get<IDownloadsViewModel>();
            downloadViewModel.StateMachineManager.StateMachineModels.Add(StateMachineModel);
            IoC.Get<IEventAggregator>().Publish(new TransportEvent("StateMachineModelAdded"));
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("StateMachineModelAdded"));
            downloadViewModel.PublishItemCount();
            ShowDownloadGrid();
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessageClose"));
        }

        private void ShowDownloadGrid()
        {
            var vm = (DownloadsViewModel)IoC.Get<IDownloadsViewModel>();
            // The height test keeps the animation from replaying once the window is expanded. Row
            // 1 gets 100 star units and row 2 gets 34, a 100:34 split.
            if (vm.StateMachineManager.StateMachineModels.Any() && TubeBoxWindow.Height != 300)
            {
                CompactModeGrid.RowDefinitions[1].Height = new GridLength(100, GridUnitType.Star);
                CompactModeGrid.RowDefinitions[2].Height = new GridLength(34, GridUnitType.Star);
                TubeBoxWindow.BeginAnimation(HeightProperty, new DoubleAnimation(125, 300, new Duration(new TimeSpan(0, 0, 2))));
            }
        }

        private void HideDownloadGrid()
        {
            var vm = (DownloadsViewModel)IoC.Get<IDownloadsViewModel>();
            // Runs only with an empty list: a fixed height of 125 and zero-height rows 1 and 2
            // hide the download area.
            if (!vm.StateMachineManager.StateMachineModels.Any())
            {
                TubeBoxWindow.Height = 125;
                CompactModeGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
                CompactModeGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Closes the compact window, and CompactModeWindow_Closed then brings the main window
        /// back.
        /// </summary>
        private void Maximize(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        public void Minimize(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void AlwaysOnTop(object sender, MouseButtonEventArgs e)
        {
            // Only a real click, with both arguments set, flips the stored setting.
            if (sender != null && e != null)
                AppSettings.Instance.CompactModeAlwaysOnTop = !AppSettings.Instance.CompactModeAlwaysOnTop;

            IsAlwaysOnTopOn = AppSettings.Instance.CompactModeAlwaysOnTop ? Visibility.Visible : Visibility.Collapsed;
            IsAlwaysOnTopOff = AppSettings.Instance.CompactModeAlwaysOnTop ? Visibility.Collapsed : Visibility.Visible;
            SetTopMost();
        }

        private void SetTopMost()
        {
            Topmost = AppSettings.Instance.CompactModeAlwaysOnTop;
        }

        private void CleanUpList(object sender, MouseButtonEventArgs e)
        {
            var downloadViewModel = (DownloadsViewModel)IoC.Get<IDownloadsViewModel>();
            // Checked models are copied to a separate list first, so removing them doesn't change
            // the collection being enumerated.
            var checkedList = downloadViewModel.StateMachineManager.StateMachineModels.ToList().Where(c => c.IsChecked).ToList();
            checkedList.ForEach(c => downloadViewModel.StateMachineManager.StateMachineModels.Remove(c));
            downloadViewModel.PublishItemCount();
        }

        private void OpenDownloadFolder(object sender, MouseButtonEventArgs e)
        {
            // Starting a folder path opens it in the Windows shell's file browser.
            Process.Start(AppSettings.Instance.MediaFolder);
        }

        public void OnTextChanged(TextChangedEventArgs e)
        {
            // Every text change with a URL-like prefix starts a new URL-only search, whose results
            // arrive in LinkgrabberBoardUrlSearchDone.
            var tb = e.OriginalSource as TextBox;
            string url = tb.Text;
            if (rxIsProbablyUrl.IsMatch(url))
            {
                _urlOnlySearch.ExecuteSearch(new SearchRequest(url, null, 1, false, false));
            }
        }
    }
}
