/*
 * Main window conductor, exported to MEF as IShell. It activates screens in response to
 * NavigationEvents and shows or clears a global message in response to ActionEvents. On its first
 * activation it starts the state machines and publishes "ShellViewModel started", which the link
 * grabber waits for before using its board. Close stops the state machines, begins a temp-folder
 * cleanup in the background and shuts the application down. The remaining buttons open windows,
 * toggle the config menu or start configured URLs.
 */
using System;
using System.Configuration;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using Telvoro.TubeBox.UI.Controls;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Views;
using Telvoro.TubeBox.Contracts.Events;

namespace Telvoro.TubeBox.UI.ViewModels
{
    [Export(typeof (IShell))]
    public class ShellViewModel : Conductor<Screen>.Collection.OneActive, IShell, IHandle<NavigationEvent>, IHandle<ActionEvent>
    {
        private readonly IWindowManager _windowManager;
        private bool _isConvertFormatsOpen;
        private bool _isShellStarted;
        private string _globalMessage;
        private ShellView _view;

        #region Temp folder cleanup

        /// <summary>
        /// Deletes the files directly inside the temp folder and skips any file whose deletion
        /// throws, for example one still in use. Subfolders are not touched.
        /// </summary>
        private readonly System.Action _tempFolderCleanup = () =>
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\TubeBox\Temp\";

            if (!Directory.Exists(path)) return;
            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
        };

        #endregion

        public ShellViewModel()
        {
            IoC.Get<IEventAggregator>().Subscribe(this);
            _windowManager = IoC.Get<IWindowManager>();

            // The menu is created directly rather than resolved from IoC; it subscribes itself to
            // the event aggregator in its own constructor.
            Menu = new MenuViewModel();
        }

        public MenuViewModel Menu { get; set; }

        public bool IsConvertFormatsOpen
        {
            get { return _isConvertFormatsOpen; }
            set
            {
                _isConvertFormatsOpen = value;
                NotifyOfPropertyChange(() => IsConvertFormatsOpen);
            }
        }

        /// <summary>
        /// The text of the last "GlobalMessage" (an error or notice); null hides it.
        /// </summary>
        public string GlobalMessage
        {
            get { return _globalMessage; }
            set
            {
                _globalMessage = value;
                NotifyOfPropertyChange(() => GlobalMessage);
            }
        }

        public void Handle(ActionEvent message)
        {
            // The message text is Parameter[0], so a "GlobalMessage" event has to carry at least
            // one parameter.
            if (message.Action == "GlobalMessage")
                GlobalMessage = message.Parameter[0].ToString();
            else if (message.Action == "GlobalMessageClose")
                GlobalMessage = null;
        }

        public void Handle(NavigationEvent message)
        {
            switch (message.NavigateTo)
            {
                case "Search":
                    ActivateItem((SearchViewModel) IoC.Get<ISearchViewModel>());
                    break;

                case "Convert":
                    ActivateItem((ConvertViewModel) IoC.Get<IConvertViewModel>());
                    break;

                case "Linkgrabber":
                    ActivateItem((LinkgrabberViewModel) IoC.Get<ILinkgrabberViewModel>());
                    break;

                case "Downloads":
                    ActivateItem((DownloadsViewModel) IoC.Get<IDownloadsViewModel>());
                    break;

                default:
                    MessageBox.Show(message.NavigateTo);
                    break;
            }
            // Publishing "GlobalMessageClose" comes back to this class's ActionEvent handler, so
            // every navigation hides the current global message.
            IoC.Get<IEventAggregator>().Publish(new ActionEvent("GlobalMessageClose", null));
        }

        public void Loaded(ShellView view)
        {
            _view = view;
            _view.Title = "TubeBox";
            // Leaves a 50-pixel margin on each side. For example, a 1920×1080 screen gives a
            // 1820×980 window at (50, 50).
            _view.Width = SystemParameters.PrimaryScreenWidth - 100;
            _view.Height = SystemParameters.PrimaryScreenHeight - 100;
            _view.Left = 50;
            _view.Top = 50;
        }

        protected override void OnActivate()
        {
            // The Search screen is activated on every activation, while the startup steps below
            // run only once, guarded by _isShellStarted.
            ActivateItem((SearchViewModel) IoC.Get<ISearchViewModel>());
            if (!_isShellStarted)
            {
                IoC.Get<StateMachineManager>().StartStateMachines();
                IoC.Get<IEventAggregator>().Publish(new ActionEvent("ShellViewModel started", null));
                _isShellStarted = true;
            }
            base.OnActivate();
        }

        public void Close()
        {
            IoC.Get<StateMachineManager>().StopStateMachines();
            // The cleanup runs on a thread-pool thread and the shutdown does not wait for it.
            _tempFolderCleanup.BeginInvoke(CleanupCallback, null);
            // ShutdownMode is set before Shutdown is called.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Application.Current.Shutdown();
        }

        public void FooterBtn()
        {
            // The URL comes from the "freemiumUrl" key in the application configuration file.
            Process.Start(ConfigurationManager.AppSettings["freemiumUrl"]);
        }

        public void CompactModeBtn()
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            Application.Current.MainWindow.ShowInTaskbar = false;
            var view = new CompactShellView { Topmost = true };
            // ShowDialog blocks until the compact window closes. The main window is left minimized
            // and hidden from the taskbar here.
            view.ShowDialog();
        }

        public void OpenCloseConfigMenu()
        {
            IsConvertFormatsOpen = !IsConvertFormatsOpen;
        }

        public void ConfigurationBtn()
        {
            _windowManager.ShowWindow(new ConfigurationViewModel());
        }

        public void WebSiteBtn()
        {
            Process.Start(ConfigurationManager.AppSettings["tubeboxUrl"]);
            OpenCloseConfigMenu();
        }

        public void SupportBtn()
        {
            Process.Start(ConfigurationManager.AppSettings["supportUrl"]);
            OpenCloseConfigMenu();
        }

        public void AboutBtn()
        {
            var view = new AboutWindow();
            OpenCloseConfigMenu();
            view.Show();
        }

        public void DragMove()
        {
            // _view is set only in Loaded, so dragging depends on that method having run first.
            _view.DragMove();
        }

        /// <summary>
        /// Completion callback for the background temp cleanup; it does nothing with the result.
        /// </summary>
        private void CleanupCallback(IAsyncResult result)
        {
        }

        public void FbLogoClick()
        {
            Process.Start("http://social.example/videoapp");
        }
    }
}
