/*
 * Keeps a bindable list of links found by a clipboard-watching LinkGrabberBoard and lets the user
 * act on them. The board is only fetched when the shell publishes "ShellViewModel started". After
 * that, the clipboard setting starts or stops it, and results are added on the UI thread with
 * duplicate IDs skipped. Convert, MP3 and Download pass the checked items, or else the selected
 * item, to the shared TubeBoxUIManager and then clear every check mark. After count-changing
 * actions the item count is published as a "Linkgrabber" ActionEvent, which the menu shows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.LinkGrabber;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.UI.Resources.Controls;

namespace Telvoro.TubeBox.UI.ViewModels
{
    public class LinkgrabberViewModel : TubeBoxBaseScreen, IHandle<ActionEvent>, ILinkgrabberViewModel
    {
        private ObservableCollection<TubeBoxCustomModel> _linkGrabberItems = new ObservableCollection<TubeBoxCustomModel>();
        private TubeBoxCustomModel _selectedVideoItem;
        private readonly TubeBoxUIManager _tubeBoxUiManager;
        private AppSettings _appSettings;
        private readonly IEventAggregator _eventAggregator;
        private bool _isConvertFormatsOpen;
        private bool _copyFromClipBoardActive;
        /// <summary>
        /// Stays null until the "ShellViewModel started" event. StartLinkgrabber, StopLinkgrabber
        /// and the "CompactMode closed" case all dereference it, so they depend on that event
        /// having arrived.
        /// </summary>
        private LinkGrabberBoard _linkGrabberBoard;
        /// <summary>
        /// Guards the CopyFromClipBoardActive setter. The constructor's assignment therefore only
        /// syncs the value and does not touch the board, which does not exist yet.
        /// </summary>
        private bool _isShellViewStarted;
        /// <summary>
        /// Starts as a fresh unchecked box so UnSelectAllChkBox works before the header box has
        /// ever been clicked; CheckUncheck later replaces it with the real header box.
        /// </summary>
        private CheckBox _cb = new CheckBox();

        public ObservableCollection<TubeBoxCustomModel> LinkgrabberItems
        {
            get { return _linkGrabberItems; }
            set
            {
                _linkGrabberItems = value;
                NotifyOfPropertyChange(() => LinkgrabberItems);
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

        public bool IsConvertFormatsOpen
        {
            get { return _isConvertFormatsOpen; }
            set
            {
                _isConvertFormatsOpen = value;
                NotifyOfPropertyChange(() => IsConvertFormatsOpen);
            }
        }

        public bool CopyFromClipBoardActive
        {
            get { return _copyFromClipBoardActive; }
            set
            {
                // Writes the value through to the shared AppSettings instance as well as the
                // field, then starts or stops the board only once the shell has started.
                _copyFromClipBoardActive = _appSettings.CopyFromClipBoardActive = value;
                NotifyOfPropertyChange(() => CopyFromClipBoardActive);
                if (!CopyFromClipBoardActive && _isShellViewStarted)
                {
                    StopLinkgrabber();
                }
                else if (CopyFromClipBoardActive && _isShellViewStarted)
                {
                    StartLinkgrabber();
                }
            }
        }

        public LinkgrabberViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);

            _tubeBoxUiManager = TubeBoxUIManager.Instance;
            _appSettings = AppSettings.Instance;
            CopyFromClipBoardActive = _appSettings.CopyFromClipBoardActive;
        }

        /// <summary>
        /// Subscribed to the board's UrlSearchDone event. Each result is wrapped in a model and
        /// added on the dispatcher thread, because the bound ObservableCollection belongs to the
        /// UI.
        /// </summary>
        private void LinkgrabberDone(IEnumerable<SearchResult> searchResults)
        {
            foreach (SearchResult sr in searchResults)
            {
                var item = new TubeBoxCustomModel { SearchResult = sr };

                if (Thread.CurrentThread != DispatcherObject.Thread)
                {
                    DispatcherObject.Dispatcher.Invoke(
                        new System.Action(() =>
                        {
                            // The duplicate check uses SearchResult.ID, so copying the same link
                            // twice lists it once. The window is still flashed for every result,
                            // duplicates included.
                            if (!LinkgrabberItems.Any(i => i.SearchResult.ID.Equals(item.SearchResult.ID)))
                            {
                                LinkgrabberItems.Add(item);
                            }

                            var flasher = new FlashWindowService(Application.Current);
                            flasher.FlashApplicationWindow();
                        }));
                }
            }
            // Dispatcher.Invoke is synchronous, so all additions have finished before the count is
            // published.
            PublishItemCount();
        }

        /// <summary>
        /// Checked items win over the selection. With none checked, only SelectedVideoItem is sent,
        /// and with neither, nothing is. RemoveSelectedItems then clears check marks but leaves
        /// every item in the list.
        /// </summary>
        public void Convert()
        {
            List<TubeBoxCustomModel> items = LinkgrabberItems.Where(c => c.IsChecked).ToList();
            if (items.Any())
            {
                _tubeBoxUiManager.Convert(items);
            }
            else if (SelectedVideoItem != null)
            {
                _tubeBoxUiManager.Convert(new List<TubeBoxCustomModel> { SelectedVideoItem });
            }
            RemoveSelectedItems();
        }

        public void MP3()
        {
            List<TubeBoxCustomModel> items = LinkgrabberItems.Where(c => c.IsChecked).ToList();
            if (items.Any())
            {
                _tubeBoxUiManager.MP3(items);
            }
            else if (SelectedVideoItem != null)
            {
                _tubeBoxUiManager.MP3(new List<TubeBoxCustomModel> { SelectedVideoItem });
            }
            RemoveSelectedItems();
        }

        public void Download()
        {
            List<TubeBoxCustomModel> items = LinkgrabberItems.Where(c => c.IsChecked).ToList();
            if (items.Any())
            {
                _tubeBoxUiManager.Download(items);
            }
            else if (SelectedVideoItem != null)
            {
                _tubeBoxUiManager.Download(new List<TubeBoxCustomModel> { SelectedVideoItem });
            }
            RemoveSelectedItems();
        }

        public void RemoveSelectedItems()
        {
            LinkgrabberItems.ToList().ForEach(c => c.IsChecked = false);
            PublishItemCount();
            UnSelectAllChkBox();
        }

        public void CheckUncheck(RoutedEventArgs e)
        {
            // Keeps the clicked header box so UnSelectAllChkBox can uncheck it after an action or
            // a removal.
            _cb = e.Source as CheckBox;

            // Copies the header box state to every item, checking or unchecking all of them at
            // once.
            LinkgrabberItems.ToList().ForEach(c => c.IsChecked = _cb.IsChecked.Value);
        }

        private void UnSelectAllChkBox()
        {
            if (_cb.IsChecked.Value)
            {
                _cb.IsChecked = false;
            }
        }

        public void PublishItemCount()
        {
            // The count travels as Parameter[0]. MenuViewModel parses it with int.TryParse into
            // LinkgrabberItemsCount.
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("Linkgrabber", new object[] { LinkgrabberItems.Count }));
        }

        public void Handle(ActionEvent message)
        {
            switch (message.Action)
            {
                case "ShellViewModel started":
                    _isShellViewStarted = true;
                    // This is the point where the board becomes available; a board that is already
                    // running is left alone by StartLinkgrabber.
                    _linkGrabberBoard = IoC.Get<LinkGrabberBoard>();
                    if (_appSettings.CopyFromClipBoardActive)
                    {
                        StartLinkgrabber();
                    }
                    break;

                case "ConvertFormatChoosedForLinkgrabber":
                    Convert();
                    break;

                case "CompactMode closed":
                    if (_appSettings.CopyFromClipBoardActive)
                    {
                        // Restarts the board directly after compact mode closes; the event handler
                        // subscription made in StartLinkgrabber is left unchanged.
                        _linkGrabberBoard.Start();
                    }
                    break;
            }
        }

        private void StartLinkgrabber()
        {
            // Returning when the board is running keeps LinkgrabberDone from being subscribed a
            // second time, which would process each result twice.
            if (_linkGrabberBoard.IsRunning)
            {
                return;
            }
            _linkGrabberBoard.UrlSearchDone += LinkgrabberDone;
            _linkGrabberBoard.Start();
        }

        private void StopLinkgrabber()
        {
            if (!_linkGrabberBoard.IsRunning)
            {
                return;
            }

            // Unsubscribing before stopping means no further results reach the list once the user
            // turns the clipboard option off.
            _linkGrabberBoard.UrlSearchDone -= LinkgrabberDone;
            _linkGrabberBoard.Stop();
        }

        /// <summary>
        /// Checked items are handled in list order. Each one lands below the items moved before
        /// it, so a block of checked items keeps its order at the top.
        /// </summary>
        public void Top()
        {
            IEnumerable<TubeBoxCustomModel> items = GetCheckItems();
            // This is the next free slot at the top. It advances for each checked item even when
            // that item is already at index 0. Example: with items checked at indices 2 and 4, the
            // first moves to 0 and the second to 1.
            int top = 0;

            foreach (var item in items)
            {
                int index = LinkgrabberItems.IndexOf(item);
                if (index > 0 && LinkgrabberItems.Count > 1)
                {
                    LinkgrabberItems.Move(index, top);
                }
                top++;
            }
        }

        /// <summary>
        /// Works from the top down, one step per call; an item at index 0, or below a checked item
        /// that couldn't move, stays there.
        /// </summary>
        public void Up()
        {
            IEnumerable<TubeBoxCustomModel> items = GetCheckItems();

            foreach (var item in items)
            {
                int index = LinkgrabberItems.IndexOf(item);
                // Example: in [A, B, C] with B and C checked, B moves to 0, giving [B, A, C]. C
                // then sees the unchecked A above it and moves to 1, giving [B, C, A].
                if (index > 0 && !LinkgrabberItems[index - 1].IsChecked)
                {
                    LinkgrabberItems.Move(index, index - 1);
                }
            }
        }

        /// <summary>
        /// Works from the bottom up, so adjacent checked items move down together; an item at the
        /// end, or above a checked item that couldn't move, stays there.
        /// </summary>
        public void Down()
        {
            IEnumerable<TubeBoxCustomModel> items = GetCheckItems();

            // Example: in [A, B, C] with A and B checked, B moves first, giving [A, C, B]. A then
            // sees the unchecked C below it and moves, giving [C, A, B].
            foreach (var item in items.Reverse())
            {
                int index = LinkgrabberItems.IndexOf(item);
                if (index < LinkgrabberItems.Count - 1 && !LinkgrabberItems[index + 1].IsChecked)
                {
                    LinkgrabberItems.Move(index, index + 1);
                }
            }
        }

        public void Bottom()
        {
            IEnumerable<TubeBoxCustomModel> items = GetCheckItems();

            // Each checked item goes to the end in list order, so the block keeps its order.
            // Example: in [A, B, C, D] with A and C checked, A moves to give [B, C, D, A], then C
            // moves to give [B, D, A, C].
            foreach (var item in items)
            {
                int index = LinkgrabberItems.IndexOf(item);
                if (index < LinkgrabberItems.Count - 1 && LinkgrabberItems.Count > 1)
                {
                    LinkgrabberItems.Move(index, LinkgrabberItems.Count - 1);
                }
            }
        }

        /// <summary>
        /// Returns a snapshot of the checked items in list order. The move loops can then reorder
        /// LinkgrabberItems while they enumerate this copy.
        /// </summary>
        private IEnumerable<TubeBoxCustomModel> GetCheckItems()
        {
            ObservableCollection<TubeBoxCustomModel> items = new ObservableCollection<TubeBoxCustomModel>();
            LinkgrabberItems.ToList().Where(c => c.IsChecked).ToList().ForEach(items.Add);
            return items;
        }

        public void ClearUpList()
        {
            // A snapshot list is used because removing items from LinkgrabberItems while
            // enumerating it directly would throw.
            List<TubeBoxCustomModel> items = LinkgrabberItems.ToList().Where(c => c.IsChecked).ToList();
            items.ForEach(c => LinkgrabberItems.Remove(c));
            PublishItemCount();
            UnSelectAllChkBox();
        }
    }
}
