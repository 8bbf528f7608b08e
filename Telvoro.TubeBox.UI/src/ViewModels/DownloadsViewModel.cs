/*
 * Drives the download queue screen. A "Downloads" TransportEvent brings items to queue. Each item
 * is wrapped in a StateMachineModel and added to the list held by the shared StateMachineManager,
 * and "StateMachineModelAdded" and "GlobalMessage" ActionEvents are published. This class also
 * handles those events to switch off the loading indicator that Search switched on. Top, Up, Down,
 * Bottom and ClearUpList act on checked items, while the view, preview, cancel, delete and restart
 * buttons act on SelectedVideoItem. After adds and removals, the queue length is published as a
 * "Downloads" ActionEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.HelperClasses;
using Telvoro.TubeBox.UI.Resources.Controls;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;

namespace Telvoro.TubeBox.UI.ViewModels
{
    [Export(typeof(IDownloadsViewModel))]
    public class DownloadsViewModel : TubeBoxBaseScreen,IDownloadsViewModel,IHandle<TransportEvent>, IHandle<ActionEvent>
    {
        #region Properties

        /// <summary>
        /// Collapsed while the main window is minimized. It is computed on each read, and no change
        /// notification is raised for it here.
        /// </summary>
        public Visibility SpeedColumnVisibility
        {
            get
            {
                return Application.Current.MainWindow.WindowState == WindowState.Minimized
                           ? Visibility.Collapsed
                           : Visibility.Visible;
            }
        }

        /// <summary>
        /// Gives a width of 100 when the main window is minimized and 200 otherwise.
        /// </summary>
        public DataGridLength ProgressColumnWidth
        {
            get
            {
                return Application.Current.MainWindow.WindowState == WindowState.Minimized
                           ? new DataGridLength(100)
                           : new DataGridLength(200);
            }
        }

        /// <summary>
        /// Resolved from IoC on every access. All queue operations here read and change that shared
        /// instance's StateMachineModels.
        /// </summary>
        public StateMachineManager StateMachineManager{   get { return IoC.Get<StateMachineManager>(); }}

        private StateMachineModel _selectedVideoItem;
        public StateMachineModel SelectedVideoItem
        {
            get { return _selectedVideoItem; }
            set
            {
                // Raises the change only when a different item is set.
                if (value != _selectedVideoItem)
                {
                    _selectedVideoItem = value;
                    NotifyOfPropertyChange(() => SelectedVideoItem);
                }
            }
        }

        private bool _autoShutDown;
        public bool AutoShutDown
        {
            get { return _autoShutDown; }
            set
            {
                _autoShutDown = value;
                NotifyOfPropertyChange(() => AutoShutDown);
                // Every set writes through to AppSettings, including the load done by
                // Handle(ActionEvent) for "ShellViewModel started".
                AppSettings.Instance.AutoShutDown = value;
            }
        }

        private string _addUrlText;
        public string AddUrlText
        {
            get { return _addUrlText; }
            set
            {
                _addUrlText = value;
                NotifyOfPropertyChange(() => AddUrlText);
            }
        }


        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Holds the header check box from the last CheckUncheck call. Until then it is a fresh,
        /// unchecked CheckBox, so UnSelectAllChkBox always has a box to read.
        /// </summary>
        private CheckBox _cb = new CheckBox();
        #endregion

        public DownloadsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Subscribing routes both TransportEvent and ActionEvent to the Handle methods below.
            _eventAggregator.Subscribe(this);
        }

        public void Handle(TransportEvent @event)
        {
            if (@event.EventName == "Downloads")
            {
                // If the payload is not enumerable, nothing is added but the count is still
                // published. The foreach casts each element to TubeBoxCustomModel explicitly, so
                // any other element type throws.
                var enumerable = @event.TransportedObjects as System.Collections.IEnumerable;
                if (enumerable != null)
                    foreach (TubeBoxCustomModel tubeBoxCustomModel in enumerable)
                    {
                       var model = new StateMachineModel(tubeBoxCustomModel.SearchResult, tubeBoxCustomModel.ConvertFormat);
                        StateMachineManager.StateMachineModels.Add(model);
                        // Both events are published once per added item. Handle(ActionEvent)
                        // answers either one by clearing LoadingVisibility.
                        IoC.Get<IEventAggregator>().Publish(new ActionEvent("StateMachineModelAdded", null));
                        IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessage", Resources.Resources.Resources.DownloadAdded));
                    }
                PublishItemCount();
            }
        }

        public void HandleKeyInFilter(KeyEventArgs eventargs)
        {
            // Return submits the URL box. Delete only republishes the current count.
            if (eventargs.Key == Key.Return)
            {
                Search();
            }
            else
            if (eventargs.Key == Key.Delete)
            {
                PublishItemCount();
            }
        }


        public void HandleGridKeyInFilter(object sender, KeyEventArgs eventargs)
        {
            switch (eventargs.Key)
            {
                case Key.Space:
                    EnableSelectedCheckboxes(sender as DataGrid);
                    break;
            }
        }

        private void EnableSelectedCheckboxes(DataGrid d)
        {
            // Space flips the check mark of every selected row on its own. For example, of three
            // selected rows with two checked and one unchecked, the two become unchecked and the
            // one becomes checked.
            var selectedItems = d.SelectedItems;

            foreach (var selectedItem in selectedItems)
            {
                var model = selectedItem as StateMachineModel;
                // The row is located again in the manager's list by Equals before its flag is
                // changed.
                var stateMachine = StateMachineManager.StateMachineModels.Where(m => m.Equals(model)).FirstOrDefault();
                if(stateMachine!=null)
                stateMachine.IsChecked = !model.IsChecked;
            }
        }

        public void Search()
        {
            // The loading indicator stays on until the search answers: an added entry or a message,
            // which a rejected search sends at once.
            LoadingVisibility = true;
            var uiManager = TubeBoxUIManager.Instance;
            if (uiManager != null)
            {
                uiManager.UrlSearch(AddUrlText);
            }
            // Cleared after the text has been handed over, so the box is empty for the next URL.
            AddUrlText = null;
        }

        public void AutoShutDownCheckUnCheck(RoutedEventArgs e)
        {
            var c = e.Source as CheckBox;
            // Writes the box's state to AppSettings directly, bypassing the AutoShutDown property,
            // so no change notification is raised.
            AppSettings.Instance.AutoShutDown = (bool)c.IsChecked;
        }

        /// <summary>
        /// Checked items are moved in queue order, each below the ones moved before it, so they
        /// keep their order at the top.
        /// </summary>
        public void Top()
        {
            var selectedItems = GetCheckItems();
            // Counts the checked items processed so far and is the target index for the next one.
            // For example, A,B,C,D with B and D checked becomes B,A,C,D and then B,D,A,C. An item
            // already at index 0 is not moved, but it still advances top.
            var top = 0;

            foreach (var item in selectedItems)
            {
                var index = StateMachineManager.StateMachineModels.IndexOf(item);
                if (index > 0 && StateMachineManager.StateMachineModels.Count > 1)
                {
                    StateMachineManager.StateMachineModels.Move(index, top);
                }
                top++;
            }
        }

        /// <summary>
        /// Items are moved one step at a time in queue order. An item that can't move (at the top,
        /// or below a checked item that couldn't) stays put.
        /// </summary>
        public void Up()
        {
            var selectedItems = GetCheckItems();

            foreach (var item in selectedItems)
            {
                var index = StateMachineManager.StateMachineModels.IndexOf(item);
                // For example, in A,B,C with A and B checked, A is at the top and B sits below
                // checked A, so neither moves.
                if (index > 0 && !StateMachineManager.StateMachineModels[index - 1].IsChecked)
                {
                    StateMachineManager.StateMachineModels.Move(index,index-1);
                }
            }
        }

        /// <summary>
        /// Items are taken from the bottom up, so adjacent checked items move down together. An
        /// item that can't move (at the bottom, or above a checked item that couldn't) stays put.
        /// </summary>
        public void Down()
        {
            var selectedItems = GetCheckItems();

            // Walking from the bottom means the lowest checked item moves first and frees the slot
            // for the one above it.
            foreach (var item in selectedItems.Reverse())
            {
                var index = StateMachineManager.StateMachineModels.IndexOf(item);
                if (index < StateMachineManager.StateMachineModels.Count-1 && !StateMachineManager.StateMachineModels[index + 1].IsChecked)
                { 
                    StateMachineManager.StateMachineModels.Move(index,index+1);
                }
            }
        }

        public void Bottom()
        {
            var selectedItems = GetCheckItems();

            foreach (var item in selectedItems)
            {
                var index = StateMachineManager.StateMachineModels.IndexOf(item);
                if (index <StateMachineManager.StateMachineModels.Count-1 && StateMachineManager.StateMachineModels.Count>1)
                {
                    // Each checked item goes to the end in queue order, so the checked items keep
                    // their order at the bottom. For example, A,B,C,D with A and C checked becomes
                    // B,C,D,A and then B,D,A,C.
                    StateMachineManager.StateMachineModels.Move(index,StateMachineManager.StateMachineModels.Count -1);
                }
            }
        }

        public void CheckUncheck(RoutedEventArgs e)
        {
            _cb = e.Source as CheckBox;
            // Sets every item's check to the header box's state.
            StateMachineManager.StateMachineModels.ToList().ForEach(c => {c.IsChecked = _cb.IsChecked.Value;});
        }

        private void UnSelectAllChkBox()
        {
            // Used after ClearUpList so the header box no longer shows checked once the checked
            // items are gone.
            if (_cb.IsChecked.Value)
                _cb.IsChecked = false;
        }

        private IEnumerable<StateMachineModel> GetCheckItems()
        {
            var selectedItems = new ObservableCollection<StateMachineModel>();
            // Takes a snapshot in queue order, so the Move calls in the callers don't disturb the
            // loop that walks it.
            StateMachineManager.StateMachineModels.ToList().Where(c => c.IsChecked).ToList().ForEach(selectedItems.Add);

            return selectedItems;
        }

        public void ViewBtn()
        {
            // Opens the finished file with its default application, but only when a path is set
            // and the file exists.
            if (SelectedVideoItem != null && !(string.IsNullOrEmpty(SelectedVideoItem.FilePath))
                && File.Exists(SelectedVideoItem.FilePath))
            {
                Process.Start(SelectedVideoItem.FilePath);
            }
        }

        /// <summary>
        /// The built-in preview window, or the video's watch page in the default browser when the
        /// configuration turns the built-in preview off.
        /// </summary>
        public void  PreviewBtn(string s)
        {
            // With the built-in preview turned off, the watch URL goes to the shell, and the
            // window below is skipped.
            if (!AppSettings.Instance.UseBuiltInPreview)
            {
                Process.Start(SelectedVideoItem.SearchResult.WatchUrl);
                return;
            }
            var preview = new PreviewWindow
            {
                PreviewDescription = SelectedVideoItem.SearchResult.Description,
                PreviewUrl = SelectedVideoItem.SearchResult.EmbedUrl,
                PreviewTitle = SelectedVideoItem.SearchResult.Title,
            };
            preview.Show();
        }

        public void CancelBtn()
        {
            SelectedVideoItem.Cancel();
        }

        public void DeleteBtn()
        {
            if(SelectedVideoItem!=null)
                SelectedVideoItem.Cancel();

            // The item is cancelled first, then taken out of the queue, and the new count is
            // published.
            StateMachineManager.StateMachineModels.Remove(SelectedVideoItem);
            PublishItemCount();
        }

        public void RestartBtn()
        {
            // A restart is a cancel followed by a start on the same model.
            SelectedVideoItem.Cancel();
            SelectedVideoItem.Start();
        }

        public void ClearUpList()
        {
            // Removes every checked item, publishes the new count, then clears the header box.
            var selectedItems = StateMachineManager.StateMachineModels.ToList().Where(c => c.IsChecked).ToList();
            selectedItems.ForEach(c => StateMachineManager.StateMachineModels.Remove(c));
            PublishItemCount();
            UnSelectAllChkBox();
        }

        public void OpenDownloadFolder()
        {
            // Opens the configured media folder through the shell.
            Process.Start(AppSettings.Instance.MediaFolder);
        }

        public void PublishItemCount()
        {
            // The payload is the current queue length.
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("Downloads", StateMachineManager.StateMachineModels.Count));
        }

        public void Handle(ActionEvent action)
        {
            switch (action.Action)
            {
                case "ShellViewModel started":
                    // Loading through the property writes the same value back to AppSettings and
                    // updates the bound check box.
                    AutoShutDown = AppSettings.Instance.AutoShutDown;
                    break;

                case "GlobalMessage":
                case "StateMachineModelAdded":
                    LoadingVisibility = false;
                    break;
            }
        }
    }
}
