/*
 * Drives the search screen: it fills a provider list, runs the query for the typed text on a
 * BackgroundWorker through a SearchBoard, and adds each batch of results on the dispatcher thread
 * into SearchResultItems. A 60-second timer cancels a search that runs too long, and each new
 * search first cancels the previous one through PrepareSearch. Paging reruns the same query with a
 * new page number and keeps checked rows from earlier pages in a side list, which Download merges
 * back in. Typed text is matched against a stored, HTML-encoded history to offer suggestions that
 * can be moved through with the arrow keys. Loaded must run before any search or suggestion
 * handling, since those use the view's SearchBox and SelectList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using Telvoro.TubeBox.Contracts;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Search;
using Telvoro.TubeBox.Search.Factories;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI;
using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Helper.Localization;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.UI.Suggest;
using Telvoro.TubeBox.UI.Views;
using Microsoft.Windows.Controls;
using System.Timers;
using Action = System.Action;
using DataGrid = Microsoft.Windows.Controls.DataGrid;

namespace Telvoro.TubeBox.UI.ViewModels
{
    using Resources = Telvoro.TubeBox.UI.Resources.Resources.Resources;

    /// <summary>
    /// Holds the search state for SearchView; its public methods are handlers that take event args
    /// or a DataGrid from the view.
    /// </summary>
    public class SearchViewModel : TubeBoxBaseScreen, ISearchViewModel
    {
        private readonly SearchBoard _searchBoard;

        private ObservableCollection<IProvider> _providers = new ObservableCollection<IProvider>();
        private ObservableCollection<TubeBoxCustomModel> _searchResultItems = new ObservableCollection<TubeBoxCustomModel>();

        private SearchView _view;
        private bool _isSearching;
        private int _searchResultItemsCount;
        private bool _hasSuggestions;
        /// <summary>
        /// Index of the highlighted suggestion, kept in step with SelectList.SelectedItem by the
        /// arrow-key handlers.
        /// </summary>
        private int _selectedSuggestionIndex;
        /// <summary>
        /// Set while a suggestion is written into SearchText, so the TextChanged this causes
        /// doesn't rebuild the suggestion list.
        /// </summary>
        private bool _isInSuggestionMode;
        private ObservableCollection<string> _searchSuggestions;
        /// <summary>
        /// Header check box for checking all rows; it starts as an unattached CheckBox until
        /// CheckUncheck replaces it with the box the user clicked.
        /// </summary>
        private CheckBox _cb = new CheckBox();
        private TubeBoxCustomModel _selectedVideoItem;
        private IProvider _selectedProvider;
        /// <summary>
        /// 1-based page number sent with each request; PageLeft never takes it below 1.
        /// </summary>
        private int _actualPageNumber = 1;
        /// <summary>
        /// Last non-empty text typed, kept so Loaded can put it back into a new view's SearchBox.
        /// </summary>
        private string _shadowSearchText;
        private string _searchText;
        private bool _isConvertFormatsOpen;
        private bool _isHDChecked;
        private bool _is3DChecked;
        private readonly TubeBoxUIManager _tubeBoxUiManager;
        /// <summary>
        /// The localized "search in all" entry, kept so it can be removed and re-added when the
        /// language changes.
        /// </summary>
        private IProvider _providerSearchInAll;
        private BackgroundWorker _backgroundSearchWorker;
        /// <summary>
        /// True when the running search came from SearchAndDownload; it is read and reset when the
        /// worker completes.
        /// </summary>
        private bool _publishSearchResult;
        /// <summary>
        /// Rows checked on pages that are no longer shown, matched to reloaded rows by
        /// SearchResult.ID.
        /// </summary>
        private readonly List<TubeBoxCustomModel> _checkedItemsOnOtherPages = new List<TubeBoxCustomModel>();
        /// <summary>
        /// Interval in milliseconds: Elapsed fires 60 s after Search starts unless StopTimer runs
        /// first.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(60000);

        /// <summary>
        /// Builds the search board, fills the providers and wires the board's events; Done and each
        /// SearchProgress batch come from the board.
        /// </summary>
        public SearchViewModel()
        {
            _tubeBoxUiManager = TubeBoxUIManager.Instance;
            _searchBoard = new SearchBoard(new ProviderSearchFactory());
            HandleProviders();
            DataGridViewStyle = DataGridViewSwitch.DetailView;
            _searchBoard.Done += SearchDone;
            _searchBoard.SearchProgress += searchResults =>
                                                {
                                                    // Batches raised off the dispatcher thread are added
                                                    // through Invoke, which blocks the raising thread
                                                    // until the batch is in the bound collection.
                                                    if (DispatcherObject.Thread != Thread.CurrentThread)
                                                    {
                                                        DispatcherObject.Invoke(new Action(() =>
                                                                                  {
                                                                                      foreach (SearchResult result in searchResults)
                                                                                      {
                                                                                          var customModel = new TubeBoxCustomModel {SearchResult = result};
                                                                                          // A page reloaded by paging gets new model objects,
                                                                                          // so the check mark is restored by matching the ID
                                                                                          // against items checked on other pages; from then on
                                                                                          // the shown item's own check mark counts.
                                                                                          if (_checkedItemsOnOtherPages.Select(checkedItem => checkedItem.SearchResult.ID).Contains(result.ID))
                                                                                          {
                                                                                              customModel.IsChecked = true;
                                                                                              _checkedItemsOnOtherPages.RemoveAll(checkedItem => checkedItem.SearchResult.ID == result.ID);
                                                                                          }
                                                                                          SearchResultItems.Add(customModel);
                                                                                      }
                                                                                  }));
                                                    }
                                                };
        }

        private void HandleProviders()
        {
            if (Providers.Any())
            {
                Providers.Clear();
            }

            IEnumerable<IProvider> searchProvider = _searchBoard.GetAvailiableProviders();

            foreach (IProvider provider in searchProvider)
            {
                Providers.Add(provider);
            }

            // Prefers the provider shown as "YouTube", else the first one, so Providers[0] needs
            // at least one available provider. The selection is made before the "search in all"
            // entry is appended, so that entry is never the default.
            SelectedProvider = Providers.FirstOrDefault(c => c.DisplayName == "YouTube") ?? Providers[0];
            AddLocalizedSearchInAllProvider();

            // Rebuilds the entry whenever the language changes so its text follows the new
            // language.
            TranslationManager.Instance.LanguageChanged += (sender, args) => AddLocalizedSearchInAllProvider();
        }

        /// <summary>
        /// Replaces the entry rather than renaming it, so it always ends up as the last item in
        /// Providers.
        /// </summary>
        private void AddLocalizedSearchInAllProvider()
        {
            if (_providerSearchInAll != null)
            {
                Providers.Remove(_providerSearchInAll);
            }

            _providerSearchInAll = new NullProvider {DisplayName = Resources.SearchInAll};
            Providers.Add(_providerSearchInAll);
        }

        public ObservableCollection<IProvider> Providers
        {
            get { return _providers; }
            set
            {
                _providers = value;
                NotifyOfPropertyChange(() => Providers);
            }
        }

        /// <summary>
        /// Counts only the rows currently loaded, that is the current page; 0 when the collection
        /// is null.
        /// </summary>
        public int SearchResultItemsCount
        {
            get
            {
                if (SearchResultItems == null)
                {
                    return 0;
                }

                return SearchResultItems.Count;
            }
        }

        public ObservableCollection<TubeBoxCustomModel> SearchResultItems
        {
            get { return _searchResultItems; }
            set { _searchResultItems = value; NotifyOfPropertyChange(() => SearchResultItems); }
        }

        public ObservableCollection<string> SearchSuggestions
        {
            get { return _searchSuggestions; }
            set
            {
                _searchSuggestions = value;
                NotifyOfPropertyChange(() => SearchSuggestions);
            }
        }

        public TubeBoxCustomModel SelectedVideoItem
        {
            get { return _selectedVideoItem; }
            set
            {
                _selectedVideoItem = value;
                NotifyOfPropertyChange(() => SelectedVideoItem);
            }
        }

        public IProvider SelectedProvider
        {
            get { return _selectedProvider; }
            set
            {
                _selectedProvider = value;
                NotifyOfPropertyChange(() => SelectedProvider);

                // Switching to a provider that can't search 3D or HD clears that filter, so the
                // request never asks for an unsupported option. The selection is null while the
                // "search in all" entry is rebuilt on a language change.
                if (value != null && !value.CanSearch3D)
                {
                    Is3DChecked = false;
                }

                if (value != null && !value.CanSearchHD)
                {
                    IsHDChecked = false;
                }

                // Remembers the chosen provider by display name; null is stored when the selection
                // is cleared.
                AppSettings.Instance.LastSelectedProviderName = SelectedProvider != null ? SelectedProvider.DisplayName : null;
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set { _searchText = value; NotifyOfPropertyChange(() => SearchText); }
        }

        public int ActualPageNumber
        {
            get { return _actualPageNumber; }
            set
            {
                _actualPageNumber = value;
                NotifyOfPropertyChange(() => ActualPageNumber);
            }
        }

        public bool IsConvertFormatsOpen
        {
            get { return _isConvertFormatsOpen; }
            set
            {
                _isConvertFormatsOpen = value;
                NotifyOfPropertyChange(() => IsConvertFormatsOpen);
            }
        }

        public bool IsHDChecked
        {
            get { return _isHDChecked; }
            set
            {
                _isHDChecked = value;
                NotifyOfPropertyChange(() => IsHDChecked);
            }
        }

        public bool Is3DChecked
        {
            get { return _is3DChecked; }
            set
            {
                _is3DChecked = value;
                NotifyOfPropertyChange(() => Is3DChecked);
            }
        }

        /// <summary>
        /// Moves back one page and reruns the query as pagination, so check marks are kept; does
        /// nothing on page 1.
        /// </summary>
        public void PageLeft()
        {
            if (ActualPageNumber > 1)
            {
                ActualPageNumber = ActualPageNumber - 1;
                Search(false, true);
            }
        }

        public void PageRight()
        {
            // Advances only when the current page holds at least 20 rows: 20 rows on page 2 allows
            // page 3, while 19 rows stays on page 2.
            if (SearchResultItemsCount >= 20)
            {
                ActualPageNumber = ActualPageNumber + 1;
                Search(false, true);
            }
        }

        /// <summary>
        /// A search from the button always starts at page 1 and drops the check marks kept from
        /// other pages.
        /// </summary>
        public void SearchBtn()
        {
            ActualPageNumber = 1;
            Search(false);
        }

        public void HandleKeyInFilter(object sender, KeyEventArgs eventargs)
        {
            // Up and Down move through the suggestion list; Enter runs a fresh page-1 search.
            switch (eventargs.Key)
            {
                case Key.Up:
                    SelectPreviousSuggestion();
                    break;

                case Key.Down:
                    SelectNextSuggestion();
                    break;

                case Key.Enter:
                    ActualPageNumber = 1;
                    Search(false);
                    break;
            }
        }

        public void HandleGridKeyInFilter(object sender, KeyEventArgs eventargs)
        {
            switch (eventargs.Key)
            {
                // Delete in this grid moves the suggestion selection up, as Up does in the search
                // box.
                case Key.Delete:
                    SelectPreviousSuggestion();
                    break;

                case Key.Enter:
                    ActualPageNumber = 1;
                    Search(false);
                    break;

                case Key.Space:
                    // Space toggles the check marks of the grid's selected rows.
                    EnableSelectedCheckboxes(sender as DataGrid);
                    break;
            }
        }

        /// <summary>
        /// Sets the text and searches with publishing on, so completion hands the results found to
        /// Download.
        /// </summary>
        public void SearchAndDownload(string searchstring)
        {
            SearchText = searchstring;
            Search(true);
        }

        public void Search(bool publishSearchResult, bool isPagination = false)
        {
            if (isPagination)
            {
                // Before the page is replaced, its checked rows are saved unless a row with the
                // same ID is already saved; checking A on page 1 and paging forward twice stores A
                // once.
                _checkedItemsOnOtherPages.AddRange(_searchResultItems.Where(item => item.IsChecked).Where(item => !_checkedItemsOnOtherPages.Select(result => result.SearchResult.ID).Contains(item.SearchResult.ID)));
            }
            else
            {
                // Any non-paging search forgets the checks from other pages.
                _checkedItemsOnOtherPages.Clear();
            }

            _isSearching = true;

            // Empty text or text containing "..." is rejected with a message, and the running
            // search and rows are left as they are.
            if (String.IsNullOrEmpty(SearchText) || SearchText.Contains("..."))
            {
                IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", Resources.Err2));
                return;
            }

            if (SelectedProvider == null)
            {
                IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", Resources.Err3));
                return;
            }

            _publishSearchResult = publishSearchResult;
            // PrepareSearch cancels the previous search, which also unhooks the timer handler, so
            // adding it again here leaves one subscription.
            PrepareSearch();
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();

            // A new worker is made for each search; the completed handler compares its sender with
            // this field to ignore workers of superseded searches.
            _backgroundSearchWorker = new BackgroundWorker();
            _backgroundSearchWorker.WorkerSupportsCancellation = true;
            _backgroundSearchWorker.DoWork += BackgroundSearchWorkerDoWork;
            _backgroundSearchWorker.RunWorkerCompleted += BackgroundSearchWorkerCompleted;
            _backgroundSearchWorker.RunWorkerAsync();
            // Closes any global message, such as an error shown by an earlier attempt.
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessageClose"));

        }

        /// <summary>
        /// Runs on a thread-pool thread 60 s after the start: it cancels the search and shows the
        /// same message as an empty result.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CancelSearch();
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", Resources.Err4));
        }

        private void BackgroundSearchWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A search cancelled by a newer one ends after that one started: the newer search's
            // results and its "add URL" hand-on are left to its own worker.
            if (sender != _backgroundSearchWorker)
                return;
            // Clearing the flag first lets SearchDone report an empty result.
            _isSearching = false;
            SearchDone();
            // A search for "add URL" (SearchAndDownload) hands what it found to the Downloads queue.
            if (_publishSearchResult)
                _tubeBoxUiManager.Download(SearchResultItems.ToList());
            _publishSearchResult = false;
        }

        /// <summary>
        /// Called by the board's Done event and on worker completion. The test reads as a || (!b
        /// &amp;&amp; !c): the message shows when the list is null, or when it is empty and no
        /// search is running; either way the timer stops and the loading indicator hides.
        /// </summary>
        private void SearchDone()
        {
            if (_searchResultItems == null || !_searchResultItems.Any() && !_isSearching)
            {
                IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", Resources.Err4));
                StopTimer();
                LoadingVisibility = false;
            }
            else
            {
                StopTimer();
                LoadingVisibility = false;
            }
        }

        /// <summary>
        /// Builds the request from the current view-model properties on the worker thread; no
        /// results are returned here, since they arrive through the board's SearchProgress event.
        /// </summary>
        private void BackgroundSearchWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            if (SelectedProvider != null)
            {
                var request = new SearchRequest(SearchText, SelectedProvider, (uint) ActualPageNumber, IsHDChecked, Is3DChecked);
                _searchBoard.Execute(request);
            }
        }

        public void OnItemGridKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the grid's selected rows from the list; Enter sends them on through
            // DownloadOnEnter.
            var d = sender as DataGrid;

            switch (e.Key)
            {
                case Key.Delete:

                    RemoveSelectedItemsOnEnter(d);
                    break;

                case Key.Enter:
                    DownloadOnEnter(d);
                    break;
            }
        }

        /// <summary>
        /// Needs _view from Loaded. Stops any earlier search before clearing the rows, shows the
        /// loading indicator, records the text in history and hides the suggestion list.
        /// </summary>
        private void PrepareSearch()
        {
            CancelSearch();
            SearchResultItems.Clear();
            LoadingVisibility = true;
            StoreSearchString(_searchText);
            if (SearchSuggestions != null)
            {
                SearchSuggestions.Clear();
            }

            _view.SelectList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles each selected row's check mark; the row is looked up in SearchResultItems with
        /// Equals, and rows not found there are skipped.
        /// </summary>
        private void EnableSelectedCheckboxes(DataGrid d)
        {
            System.Collections.IList items = d.SelectedItems;
            foreach (object selectedItem in items)
            {
                var model = selectedItem as TubeBoxCustomModel;
                TubeBoxCustomModel c = SearchResultItems.Where(m => m.Equals(model)).FirstOrDefault();
                if (c != null)
                {
                    c.IsChecked = !model.IsChecked;
                }
            }
        }

        /// <summary>
        /// CancelAsync only sets the worker's CancellationPending flag, which DoWork doesn't read,
        /// so stopping the query is left to the board's Cancel.
        /// </summary>
        public void CancelSearch()
        {
            if (_backgroundSearchWorker != null)
            {
                _backgroundSearchWorker.CancelAsync();
            }

            _searchBoard.Cancel();
            StopTimer();
            LoadingVisibility = false;
        }

        /// <summary>
        /// Removing the handler as well as stopping lets a later Search add it again without
        /// doubling it.
        /// </summary>
        private void StopTimer()
        {
            _timer.Stop();
            _timer.Elapsed -= _timer_Elapsed;
        }

        /// <summary>
        /// Only Enter is handled in the suggestion list; it runs the same page-1 search as Enter in
        /// the search box.
        /// </summary>
        public void HandleSuggestionKeyInFilter(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    HandleKeyInFilter(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Writes the chosen suggestion into the search box and puts the caret at its end; the flag
        /// makes the TextChanged raised by this write return at once.
        /// </summary>
        public void HandleSuggestionSelectionChanged(SelectionChangedEventArgs e)
        {
            if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
            {
                _isInSuggestionMode = true;
                SearchText = e.AddedItems[0].ToString();
                _view.SearchBox.CaretIndex = _view.SearchBox.Text.Length;
                _isInSuggestionMode = false;
            }
        }

        /// <summary>
        /// Double-click closes the list and searches with the chosen text.
        /// </summary>
        public void OnSuggestionDoubleClick(MouseButtonEventArgs e)
        {
            CloseSuggestionsAndFocusSearchBox();
            Search(false);
        }

        public void OnSuggestionClick(MouseButtonEventArgs e)
        {
            CloseSuggestionsAndFocusSearchBox();
        }

        /// <summary>
        /// Expects SearchSuggestions to have been set by TextChanged. The text is read before
        /// focusing and written back, and then the caret is placed after its last character.
        /// </summary>
        private void CloseSuggestionsAndFocusSearchBox()
        {
            SearchSuggestions.Clear();
            string text = _view.SearchBox.Text;
            _view.SearchBox.Focus();
            _view.SearchBox.Text = text;
            _view.SearchBox.SelectionStart = text.Length;
            _view.SelectList.Visibility = Visibility.Collapsed;
        }

        private void StoreSearchString(string s)
        {
            // History is stored trimmed and HTML-encoded, and Suggest decodes it for display. For
            // example, "a & b" is stored as "a &amp; b".
            string encodedString = HttpUtility.HtmlEncode(s.Trim());

            // A missing store is created and saved before it is used.
            if (AppSettings.Instance.SearchStore == null)
            {
                AppSettings.Instance.SearchStore = new StringCollection();
                AppSettings.Instance.Save();
            }
            if (SearchSuggestions != null)
            {
                SearchSuggestions.Clear();
            }
            // Duplicates are matched ignoring case on the encoded text, so "Cats" is not stored
            // again after "cats".
            foreach (string item in AppSettings.Instance.SearchStore)
            {
                if (item.ToLower().Equals(encodedString.ToLower()))
                {
                    return;
                }
            }
            AppSettings.Instance.SearchStore.Add(encodedString);
            AppSettings.Instance.Save();
        }

        /// <summary>
        /// Each keystroke resets the suggestions and hides the list; empty text stops there.
        /// </summary>
        public void TextChanged(TextChangedEventArgs e)
        {
            if (_isInSuggestionMode)
            {
                return;
            }
            SearchSuggestions = new ObservableCollection<string>();
            _hasSuggestions = false;
            _view.SelectList.Visibility = Visibility.Collapsed;

            var textEntered = e.Source as TextBox;
            if (textEntered == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(textEntered.Text))
            {
                return;
            }
            _shadowSearchText = textEntered.Text;
            SearchText = textEntered.Text;

            // Matches the typed text against the stored history; the list is shown only when
            // something matches.
            IEnumerable<string> result = MicroSearchEngine.Search(_searchText, AppSettings.Instance.SearchStore);
            if (result.Any())
            {
                _view.SelectList.Visibility = Visibility.Visible;
                _hasSuggestions = true;
                Suggest(result);
            }
        }

        /// <summary>
        /// Builds a new collection, and its setter raises change notification so the bound list
        /// picks it up.
        /// </summary>
        private void Suggest(IEnumerable<string> searchResult)
        {
            SearchSuggestions = new ObservableCollection<string>();

            foreach (string suggestion in searchResult)
            {
                SearchSuggestions.Add(HttpUtility.HtmlDecode(suggestion));
            }
        }

        /// <summary>
        /// Steps the selection up by one and stops at the first item; does nothing when no
        /// suggestion is selected yet.
        /// </summary>
        private void SelectPreviousSuggestion()
        {
            if (String.IsNullOrEmpty(SearchText))
            {
                return;
            }
            if (_view.SelectList.SelectedItem == null)
            {
                return;
            }
            if (_selectedSuggestionIndex <= 0)
            {
                _view.SelectList.SelectedItem = _view.SelectList.Items[0];
                _selectedSuggestionIndex = 0;
                return;
            }
            _selectedSuggestionIndex--;
            _view.SelectList.SelectedItem = _view.SelectList.Items[_selectedSuggestionIndex];
        }

        /// <summary>
        /// The first press selects item 0; later presses move down by one and stop at the last
        /// item. With 3 items the index goes none, 0, 1, 2, 2.
        /// </summary>
        private void SelectNextSuggestion()
        {
            if (String.IsNullOrEmpty(SearchText))
            {
                return;
            }

            if (_view.SelectList.SelectedItem == null)
            {
                if (_view.SelectList.Items.Count > 0)
                {
                    _view.SelectList.SelectedItem = _view.SelectList.Items[0];
                    _selectedSuggestionIndex = 0;
                }

                return;
            }

            // With a single item the index becomes 1 while the selection stays on item 0; the next
            // press clamps it back to 0 through the last-item branch.
            if (_selectedSuggestionIndex == 0)
            {
                _selectedSuggestionIndex = 1;
                if (_view.SelectList.Items.Count >= _selectedSuggestionIndex + 1)
                {
                    _view.SelectList.SelectedItem = _view.SelectList.Items[_selectedSuggestionIndex];
                }
                return;
            }

            if (_selectedSuggestionIndex >= _view.SelectList.Items.Count - 1)
            {
                _view.SelectList.SelectedItem = _view.SelectList.Items[_view.SelectList.Items.Count - 1];
                _selectedSuggestionIndex = _view.SelectList.Items.Count - 1;
                return;
            }

            _selectedSuggestionIndex++;
            _view.SelectList.SelectedItem = _view.SelectList.Items[_selectedSuggestionIndex];
        }

        /// <summary>
        /// Acts on the checked rows of the current page, or on the selected row when none is
        /// checked; all check marks are cleared afterwards.
        /// </summary>
        public void Convert()
        {
            List<TubeBoxCustomModel> checkedResults = SearchResultItems.Where(c => c.IsChecked).ToList();
            if (checkedResults.Any())
            {
                _tubeBoxUiManager.Convert(checkedResults);
            }
            else if (SelectedVideoItem != null)
            {
                _tubeBoxUiManager.Convert(new List<TubeBoxCustomModel> {SelectedVideoItem});
            }
            RemoveSelectedItems();
        }

        /// <summary>
        /// Same selection rule as Convert, handing the rows to the manager's MP3.
        /// </summary>
        public void MP3()
        {
            List<TubeBoxCustomModel> checkedResults = SearchResultItems.Where(c => c.IsChecked).ToList();
            if (checkedResults.Any())
            {
                _tubeBoxUiManager.MP3(checkedResults);
            }
            else if (SelectedVideoItem != null)
            {
                _tubeBoxUiManager.MP3(new List<TubeBoxCustomModel> {SelectedVideoItem});
            }
            RemoveSelectedItems();
        }

        /// <summary>
        /// Unlike Convert and MP3, this also adds rows checked on other pages whose IDs aren't
        /// among this page's checked rows: A checked on page 1 and C on page 2 sends C and then A.
        /// The side list is cleared afterwards.
        /// </summary>
        public void Download()
        {
            List<TubeBoxCustomModel> checkedResults = SearchResultItems.Where(c => c.IsChecked).ToList();
            foreach (TubeBoxCustomModel searchResult in _checkedItemsOnOtherPages)
            {
                if (!checkedResults.Any(item => item.SearchResult.ID.Equals(searchResult.SearchResult.ID)))
                {
                    checkedResults.Add(searchResult);
                }
            }
            _checkedItemsOnOtherPages.Clear();
            if (checkedResults.Any())
            {
                _tubeBoxUiManager.BeginDownload(checkedResults);
            }
            else if (SelectedVideoItem != null)
            {
                _tubeBoxUiManager.BeginDownload(new List<TubeBoxCustomModel> {SelectedVideoItem});
            }
            RemoveSelectedItems();
        }

        /// <summary>
        /// Unchecks every row and then the header check box.
        /// </summary>
        public void RemoveSelectedItems()
        {
            SearchResultItems.ToList().ForEach(c => c.IsChecked = false);
            UnSelectAllChkBox();
        }

        /// <summary>
        /// Sends the grid's selected rows, not the checked ones, through the manager's Download;
        /// nothing happens when no row is selected.
        /// </summary>
        public void DownloadOnEnter(DataGrid d)
        {
            System.Collections.IList items = d.SelectedItems;
            if (items != null && items.Count > 0)
            {
                var checkedResults = new List<TubeBoxCustomModel>();
                foreach (object selectedItem in items)
                {
                    TubeBoxCustomModel model = selectedItem as TubeBoxCustomModel;
                    checkedResults.Add(model);
                }

                _tubeBoxUiManager.Download(checkedResults);
            }
        }

        public void RemoveSelectedItemsOnEnter(DataGrid d)
        {
            // The selection is copied first, since removing a row from the bound collection also
            // drops it from the SelectedItems being enumerated.
            System.Collections.IList items = d.SelectedItems;
            var selectedItems = new List<TubeBoxCustomModel>();
            if (items != null && items.Count > 0)
            {
                foreach (object selectedItem in items)
                {
                    selectedItems.Add(selectedItem as TubeBoxCustomModel);
                }

                selectedItems.ForEach(item => SearchResultItems.Remove(item));
            }
        }

        /// <summary>
        /// Remembers the clicked header box and copies its state to every row; UnSelectAllChkBox
        /// later clears this same box.
        /// </summary>
        public void CheckUncheck(RoutedEventArgs e)
        {
            _cb = e.Source as CheckBox;
            SearchResultItems.ToList().ForEach(c => c.IsChecked = _cb.IsChecked.Value);
        }

        private void UnSelectAllChkBox()
        {
            // Only unchecks the header box when it is checked.
            if (_cb.IsChecked.Value)
            {
                _cb.IsChecked = false;
            }
        }

        public void ClearUpList()
        {
            // Snapshots the checked rows before removing them, so the collection isn't changed
            // while it is being queried.
            IEnumerable<TubeBoxCustomModel> checkedResults =
                SearchResultItems.ToList().Where(c => c.IsChecked).ToList();
            checkedResults.ToList().ForEach(c => SearchResultItems.Remove(c));
        }

        /// <summary>
        /// Must run before searches or suggestions, which use _view. Text kept from an earlier view
        /// is written back into the new SearchBox.
        /// </summary>
        public void Loaded(SearchView view)
        {
            _view = view;
            _view.SelectList.Visibility = Visibility.Collapsed;

            if (!String.IsNullOrEmpty(_shadowSearchText))
            {
                _view.SearchBox.Text = _shadowSearchText;
            }
        }
    }
}
