/*
 * Manages a list of files to convert. Files picked in a dialog become ConverterModel rows in
 * SelectedConvertingItems, and checked rows can be reordered, removed, cancelled or opened. Each
 * Convert call snapshots the checked rows and hands them to a fresh BackgroundWorker. The worker
 * asks TryStartConversion, through DispatcherObject.Invoke, to start each Waiting row once fewer
 * than MaxParallelConversions rows in the whole list are Converting, then polls until its rows
 * stop converting. When a run ends with AutoShutDown set, ShutdownViewModel starts its countdown.
 * Row counts go out as "Convert" ActionEvents after rows are added or removed and on every
 * TransportEvent.
 */
using Caliburn.Micro;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Controls;
using Telvoro.TubeBox.UI.Helper;
using Telvoro.TubeBox.UI.Helper.Localization;
using Telvoro.TubeBox.UI.Models;
using Telvoro.TubeBox.Setting;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls;

namespace Telvoro.TubeBox.UI.ViewModels
{
    public class ConvertViewModel : TubeBoxBaseScreen, IConvertViewModel, IHandle<TransportEvent>, IHandle<ActionEvent>
    {
        private readonly TubeBoxUIManager _tubeBoxUiManager = TubeBoxUIManager.Instance;

        private int _selectedItemsCount;

        /// <summary>
        /// Backing list for SelectedConvertingItems; BrowseFileBtn adds to it directly, and the
        /// setter can replace it with another collection or null.
        /// </summary>
        private ObservableCollection<ConverterModel> _selectedItems = new ObservableCollection<ConverterModel>();

        private ConverterModel _selectedConversionItem;

        private bool _autoShutDown;

        private string _addUrlText;

        /// <summary>
        /// Starts as an unchecked CheckBox, so UnSelectAllChkBox does nothing until CheckUncheck
        /// stores the real header checkbox here.
        /// </summary>
        private System.Windows.Controls.CheckBox _cb = new System.Windows.Controls.CheckBox();

        /// <summary>
        /// Replaced on every Convert call, so it only refers to the most recent run's worker.
        /// </summary>
        private BackgroundWorker _backgroundConverterWorker = new BackgroundWorker();

        /// <summary>
        /// Taken in TryStartConversion around the check of the Converting count and the Start call,
        /// so the count cannot change between the two steps.
        /// </summary>
        private readonly object _conversionStartLock = new object();

        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Recomputed on every read from the main window's state; nothing in this class raises a
        /// change notification for it or for ProgressColumnWidth.
        /// </summary>
        public Visibility SpeedColumnVisibility
        {
            get
            {
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Microsoft.Windows.Controls.DataGridLength ProgressColumnWidth
        {
            get
            {
                // The doubles convert implicitly to DataGridLength, giving a narrower progress
                // column while the window is minimized.
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    return 100.0;

                return 200.0;
            }
        }

        public int SelectedItemsCount
        {
            get
            {
                // Returns 0 rather than throwing if the setter was given null.
                if (SelectedConvertingItems == null)
                    return 0;

                return SelectedConvertingItems.Count;
            }
        }

        public ObservableCollection<ConverterModel> SelectedConvertingItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
                NotifyOfPropertyChange(() => SelectedConvertingItems);
            }
        }

        /// <summary>
        /// Resolved from the container on every read rather than cached.
        /// </summary>
        public StateMachineManager StateMachineManager
        {
            get { return IoC.Get<StateMachineManager>(); }
        }

        public ConverterModel SelectedConversionItem
        {
            get { return _selectedConversionItem; }
            set
            {
                _selectedConversionItem = value;
                NotifyOfPropertyChange(() => SelectedConversionItem);
            }
        }

        public bool AutoShutDown
        {
            get
            {
                return _autoShutDown;
            }
            set
            {
                _autoShutDown = value;
                NotifyOfPropertyChange(() => AutoShutDown);

                // Also writes the setting back. The "ShellViewModel started" event assigns the
                // stored value, so that write stores the same value again.
                AppSettings.Instance.AutoShutDown = value;
            }
        }

        public string AddUrlText
        {
            get { return _addUrlText; }
            set
            {
                _addUrlText = value;
                NotifyOfPropertyChange(() => AddUrlText);
            }
        }

        public ConvertViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Subscribing is what routes TransportEvent and ActionEvent messages to the two Handle
            // methods below.
            _eventAggregator.Subscribe(this);
        }

        public void Handle(TransportEvent @event)
        {
            PublishItemCount();
        }

        public void Handle(ActionEvent action)
        {
            switch (action.Action)
            {
                case "ShellViewModel started":
                    AutoShutDown = AppSettings.Instance.AutoShutDown;
                break;

                case "GlobalMessage":
                    LoadingVisibility = false;
                break;

                case "ConvertFormatChoosedForConvertOnly":

                    // The last chosen format is applied to every checked row, replacing each row's
                    // target extension and format.
                    ConvertFormat converterFormat = TubeBoxHelper.GetConvertFormatByString(AppSettings.Instance.LastChoosedConvertFormat);

                    SelectedConvertingItems
                    .Where(x => x.IsChecked)
                    .ToList()
                    .ForEach(x =>
                    {
                        x.ConvertTo = converterFormat.FileExtension;
                        x.Format = converterFormat;

                        // A "Not Supported" row goes back to Waiting so the run will start it.
                        // Rows in any other state keep their status, and TryStartConversion skips
                        // any row that is not Waiting.
                        x.Status = x.Status == "Not Supported" ? ConverterState.Waiting.ToString() : x.Status;
                    });

                    Convert();

                break;
            }
        }

        public void HandleKeyInFilter(KeyEventArgs eventargs)
        {
            if (eventargs.Key == Key.Return)
            {
                Search();
            }
        }

        /// <summary>
        /// Space flips the check mark of the selected rows.
        /// </summary>
        public void HandleGridKeyInFilter(object sender, KeyEventArgs eventargs)
        {
            if (eventargs.Key == Key.Space)
            {
                // Acts on every row highlighted in the grid, not just the focused one; each row's
                // check mark is inverted on its own, so a mixed selection stays mixed.
                foreach (ConverterModel converterModel in ((System.Windows.Controls.DataGrid)sender).SelectedItems)
                {
                    converterModel.IsChecked = !converterModel.IsChecked;
                }
            }
        }

        public void Search()
        {
            // On until the search answers with a message (a rejected search sends it at once).
            LoadingVisibility = true;
            var tubeBoxUiManager = TubeBoxUIManager.Instance;
            if (tubeBoxUiManager != null)
            {
                // The text is sent and then cleared even when the manager instance is null.
                tubeBoxUiManager.UrlSearch(AddUrlText);
            }
            AddUrlText = null;
        }

        public void AutoShutDownCheckUnCheck(RoutedEventArgs e)
        {
            var cb = e.Source as System.Windows.Controls.CheckBox;

            // Reads the checkbox that raised the event and stores its state straight into the
            // settings.
            AppSettings.Instance.AutoShutDown = cb.IsChecked.Value;
        }

        public void Top()
        {
            var selectedItems = GetCheckItems();

            int selectedItemIndex = 0;
            int top = 0;

            // Items are moved one at a time in list order, each below the ones moved before it,
            // so the checked items keep their order at the top.
            foreach (ConverterModel selectedConversionItem in selectedItems)
            {
                // The index is looked up again on every pass, because earlier moves shift
                // positions. Example: [A,B,C,D] with B and D checked gives B at 1 moved to 0,
                // making [B,A,C,D], then D at 3 moved to 1, making [B,D,A,C].
                selectedItemIndex = SelectedConvertingItems.IndexOf(selectedConversionItem);

                if (selectedItemIndex > 0 && SelectedConvertingItems.Count > 1)
                {
                    SelectedConvertingItems.Move(selectedItemIndex, top);
                }
                // The counter advances even for an item left in place, so it always equals the
                // number of checked items handled so far.
                top++;
            }
        }

        public void Up()
        {
            var selectedItems = GetCheckItems();
            int selectedItemIndex = 0;

            foreach (ConverterModel selectedConversionItem in selectedItems)
            {
                // Items are handled top down. Example: [A,B,C] with B and C checked gives [B,A,C]
                // and then [B,C,A], so the two stay adjacent.
                selectedItemIndex = SelectedConvertingItems.IndexOf(selectedConversionItem);

                // A checked item above that couldn't move blocks this one.
                if (selectedItemIndex > 0 && !SelectedConvertingItems[selectedItemIndex - 1].IsChecked)
                {
                    SelectedConvertingItems.Move(selectedItemIndex, selectedItemIndex - 1);
                }

            }
        }

        public void Down()
        {
            var selectedItems = GetCheckItems();

            int selectedItemIndex = 0;

            // From the bottom up, so adjacent checked items move down together.
            foreach (ConverterModel selectedConversionItem in selectedItems.Reverse())
            {
                selectedItemIndex = SelectedConvertingItems.IndexOf(selectedConversionItem);
                
                // The last index is skipped, and so is an item below a checked one that couldn't move.
                if (selectedItemIndex < SelectedConvertingItems.Count - 1 && !SelectedConvertingItems[selectedItemIndex + 1].IsChecked)
                {
                    SelectedConvertingItems.Move(selectedItemIndex, selectedItemIndex + 1);
                }
                
            }
        }

        public void Bottom()
        {
            var selectedItems = GetCheckItems();

            int selectedItemIndex = 0;

            // Each checked item in list order goes to the end. Example: [A,B,C,D] with A and B
            // checked gives [B,C,D,A] and then [C,D,A,B], keeping their order.
            foreach (ConverterModel selectedConversionItem in selectedItems)
            {
                selectedItemIndex = SelectedConvertingItems.IndexOf(selectedConversionItem);

                if (selectedItemIndex < SelectedConvertingItems.Count - 1 && SelectedConvertingItems.Count > 1)
                {
                    SelectedConvertingItems.Move(selectedItemIndex, SelectedConvertingItems.Count - 1);
                }
            }
        }

        public void CheckUncheck(RoutedEventArgs e)
        {
            // The header checkbox is kept so ClearUpList can uncheck it after removing the checked
            // rows.
            _cb = e.Source as System.Windows.Controls.CheckBox;

            SelectedConvertingItems.ToList().ForEach(c =>
            {
                c.IsChecked = _cb.IsChecked.Value;
            });
        }

        private void UnSelectAllChkBox()
        {
            if (_cb.IsChecked.Value)
            {
                _cb.IsChecked = false;
            }
        }

        private IEnumerable<ConverterModel> GetCheckItems()
        {
            // Returns a separate copy in list order, so the Move calls in Top, Up, Down and Bottom
            // change SelectedConvertingItems without disturbing the loop over the copy.
            var checkedItems = new ObservableCollection<ConverterModel>();

            SelectedConvertingItems.ToList()
            .Where(c => c.IsChecked)
            .ToList()
            .ForEach(checkedItems.Add);

            return checkedItems;
        }

        public void ViewBtn()
        {
            if (SelectedConversionItem != null)
            {
                if (!String.IsNullOrEmpty(SelectedConversionItem.FinalOutputFilePath))
                {
                    if (File.Exists(SelectedConversionItem.FinalOutputFilePath))
                    {

                        // Opens the finished file with whatever program the system associates with
                        // its extension. Nothing happens if no row is selected, no path is set or
                        // the file is missing.
                        Process.Start(SelectedConversionItem.FinalOutputFilePath);
                    }
                }
            }
        }

        public void CancelBtn()
        {
            if (SelectedConversionItem != null)
            {
                SelectedConversionItem.Cancel();
            }
        }

        public void DeleteBtn()
        {
            if (SelectedConversionItem != null)
            {
                // The row is cancelled before removal so its conversion does not go on for a row
                // that is no longer listed.
                SelectedConversionItem.Cancel();
            }
            SelectedConvertingItems.Remove(SelectedConversionItem);
            PublishItemCount();
        }

        public void ClearUpList()
        {
            var itemsToRemove = SelectedConvertingItems.ToList().Where(c => c.IsChecked).ToList();

            itemsToRemove.ForEach(c =>
            {
                SelectedConvertingItems.Remove(c);
            });

            PublishItemCount();

            // Clearing the header checkbox keeps it from showing "all checked" once the checked
            // rows are gone.
            UnSelectAllChkBox();
        }

        public void PublishItemCount()
        {
            // The count reaches listeners as an ActionEvent named "Convert".
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("Convert", SelectedConvertingItems.Count()));
        }

        public void BrowseFileBtn()
        {
            TranslationManager.Instance.Translate("Convert");

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = "Audio & Video Files (*.3gp,*.mp3,*.mp4,*.mpeg,*.wmv,*.ogg)|*.3gp;*.mp3;*.mp4;*.mpeg;*.wmv;*.ogg",
                Title = TranslationManager.Instance.Translate("BrowseforfilestoConvert").ToString()
            };

            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                string[] openedFiles = openFileDialog.FileNames;

                if (openedFiles != null && openedFiles.Any())
                {
                    foreach (string openedFile in openedFiles)
                    {
                        // The format is read again for every file. A fixed default string is used
                        // when no format has been saved.
                        var lastSelectedConvertFormat = TubeBoxHelper.GetConvertFormatByString(!String.IsNullOrEmpty(AppSettings.Instance.LastChoosedConvertFormat) ? AppSettings.Instance.LastChoosedConvertFormat : "Audio (Mp3);Audio");
                        var fileInfo = new FileInfo(openedFile);

                        var newConvert = new ConverterModel
                        {
                            Format = lastSelectedConvertFormat,
                            FilePath = openedFile,
                            ConvertTo = lastSelectedConvertFormat.FileExtension,
                            Size = string.Format("{0:f2} MB", (fileInfo.Length / 1024.0) / 1024.0),
                            Status = ConverterState.Waiting.ToString()
                        };

                        _selectedItems.Add(newConvert);
                    }

                    PublishItemCount();
                }
            }
        }

        public void Convert()
        {
            // Each run has its own worker, so a run started while another converts works as well.
            _backgroundConverterWorker = new BackgroundWorker();
            _backgroundConverterWorker.DoWork += BackgroundConverterWorkerDoWork;
            _backgroundConverterWorker.RunWorkerCompleted += BackgroundConverterWorkerCompleted;
            _backgroundConverterWorker.WorkerSupportsCancellation = true;
            // The worker gets a list of the rows checked at this moment. Rows checked later are
            // not part of this run.
            _backgroundConverterWorker.RunWorkerAsync(SelectedConvertingItems.Where(x => x.IsChecked).ToList());
        }

        /// <summary>
        /// Runs on a thread-pool thread over the checked items taken when the run started; the
        /// UI-bound collection is only read on the UI thread.
        /// </summary>
        private void BackgroundConverterWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var converterModels = (List<ConverterModel>)e.Argument;

            if (converterModels.Any())
            {
                foreach (var converterModel in converterModels)
                {
                    // Only Waiting items are started, each once a place among the
                    // MaxParallelConversions is free; items in any other state are left untouched.
                    while (!(bool)DispatcherObject.Invoke(new Func<bool>(() => TryStartConversion(converterModel))))
                    {
                        Thread.Sleep(500);
                    }
                }

                // Waits until the conversions started here end.
                while (converterModels.Any(x => x.Status == ConverterState.Converting.ToString()))
                {
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// False while the item waits for a free place; the lock keeps two runs from starting the
        /// same item.
        /// </summary>
        private bool TryStartConversion(ConverterModel converterModel)
        {
            lock (_conversionStartLock)
            {
                if (converterModel.Status != ConverterState.Waiting.ToString())
                {
                    // True lets the worker move on to the next row. A row that is already
                    // Converting, done or cancelled counts as handled.
                    return true;
                }
                // The count covers the whole list, so concurrent runs share one limit. Example:
                // with a limit of 2 and two rows converting from any run, this returns false until
                // one of them ends.
                if (SelectedConvertingItems.Count(x => x.Status == ConverterState.Converting.ToString()) >= AppSettings.Instance.MaxParallelConversions)
                {
                    return false;
                }
                converterModel.Start();
                return true;
            }
        }

        private void BackgroundConverterWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Checked again at the end of every run. ShutdownViewModel.Shutdown starts a
            // one-second DispatcherTimer whose tick opens a ShutDownVerify dialog, and it does
            // nothing while that timer is already running.
            if (AppSettings.Instance.AutoShutDown)
            {
                ShutdownViewModel.Instance.Shutdown();
            }
        }
    }
}
