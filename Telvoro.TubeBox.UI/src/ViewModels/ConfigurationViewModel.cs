/*
 * Backs the settings screen. The constructor fills fixed choice lists and copies the current
 * values from the shared AppSettings into bindable properties. SaveConfig writes the language, MP3
 * quality, preview flag and parallel limits back into AppSettings, and it switches the running
 * culture through TranslationManager. Languages are shown by display name and converted to and
 * from culture tags by two switches, which must stay in step with LanguageItems. The download
 * folder is handled differently: it is read and written straight through AppSettings and saved at
 * once. The view is captured in OnLoaded and closed when the window loses activation, unless the
 * folder browser is open.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.UI.Views;
using System.Configuration;
using Telvoro.TubeBox.UI.Helper.Localization;
using Telvoro.TubeBox.Setting;
using System.Collections.Specialized;

namespace Telvoro.TubeBox.UI.ViewModels
{
    [Export]
    public class ConfigurationViewModel:TubeBoxBaseScreen
    {
        /// <summary>
        /// Set by the first OnClose call, so _view.Close runs at most once even when deactivation
        /// and an explicit close both call OnClose.
        /// </summary>
        private bool _isClosed = false;

        /// <summary>
        /// Assigned only by OnLoaded, and OnClose relies on it having been set.
        /// </summary>
        private ConfigurationView _view;

        private ObservableCollection<string> _languageItems = new ObservableCollection<string>();

        public ObservableCollection<string> LanguageItems
        {
            get { return _languageItems; }
            set
            {
                _languageItems = value;
                NotifyOfPropertyChange(() => LanguageItems);
            }
        }

        private ObservableCollection<int> _maxDownloadsItems = new ObservableCollection<int>();

        private ObservableCollection<int> _maxConvertItems = new ObservableCollection<int>();

        private string _selectedLanguage;

        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                NotifyOfPropertyChange(() => SelectedLanguage);
            }
        }

        /// <summary>
        /// True only while BrowseFolder's dialog is open, so OnDeactivated can tell that dialog
        /// apart from the user leaving the window.
        /// </summary>
        private bool _isBrowsingFolder;

        public string _downloadLocation;
        /// <summary>
        /// Has no backing field and goes straight to AppSettings.MediaFolder. The setter stores and
        /// saves only a path that exists. For any other path the setting stays as it was, but the
        /// change is still raised so the binding rereads the stored folder.
        /// </summary>
        public string DownloadLocation
        {
            get { return AppSettings.Instance.MediaFolder; }
            set
            {
                if (Directory.Exists(value))
                {
                    AppSettings.Instance.MediaFolder = value;
                    AppSettings.Instance.Save();
                }
                NotifyOfPropertyChange(() => DownloadLocation);
            }
        }

        public ObservableCollection<int> MaxDownloadsItems
        {
            get { return _maxDownloadsItems; }
            set
            {
                _maxDownloadsItems = value;
                NotifyOfPropertyChange(() => MaxDownloadsItems);
            }
        }

        public ObservableCollection<int> MaxConvertItems
        {
            get { return _maxConvertItems;}
            set
            {
                _maxConvertItems = value;
                NotifyOfPropertyChange(() => MaxConvertItems);
            }
        }

        private int _selectedMaxConverts;

        public int SelectedMaxConverts
        {
            get { return _selectedMaxConverts; }
            set
            {
                _selectedMaxConverts = value;
                NotifyOfPropertyChange(() => SelectedMaxConverts);
            }
        }

        private int _mp3SelectedQuality;

        public  int  Mp3SelectedQuality
        {
            get { return _mp3SelectedQuality; }
            set
            {
                _mp3SelectedQuality = value;
                NotifyOfPropertyChange(() => Mp3SelectedQuality);
            }
        }

        /// <summary>
        /// The fixed bitrate choices; a new array is built on every read.
        /// </summary>
        public int[] Mp3AvailableQuality{get { return new[] { 128, 256, 320 }; }}

        private int _selectedMaxSimDownloads;

        public int SelectedMaxSimDownloads
        {
            get { return _selectedMaxSimDownloads; }
            set
            {
                _selectedMaxSimDownloads = value;
                NotifyOfPropertyChange(() => SelectedMaxSimDownloads);
            }
        }

        private bool _builtInPreview;

        public bool BuiltInPreview
        {
            get { return _builtInPreview; }
            set
            {
                _builtInPreview = value;
                NotifyOfPropertyChange(() => BuiltInPreview);
            }
        }
       
        private string _downloadFolderLocation;

        public string DownloadFolderLocation
        {
            get { return _downloadFolderLocation; }
            set {
                  // A null or empty value is replaced by a folder under the user profile. For
                  // example, if %USERPROFILE% expands to C:\Users\a, the value becomes
                  // C:\Users\a\TubeBox.
                  _downloadFolderLocation = String.IsNullOrEmpty(value) ? Environment.ExpandEnvironmentVariables("%USERPROFILE%") + "\\TubeBox" : value;
                  NotifyOfPropertyChange(() => DownloadFolderLocation);
            }
        }

        private bool _useProxyServer;

        public bool UseProxyServer
        {
            get { return _useProxyServer; }
            set
            {
                _useProxyServer = value;
                NotifyOfPropertyChange(() => UseProxyServer);
            }
        }

        private string _proxyHost;

        public string ProxyHost
        {
            get { return _proxyHost; }
            set
            {
                _proxyHost = value;
                NotifyOfPropertyChange(() => ProxyHost);
            }
        }

        private int _proxyPort;

        public int ProxyPort
        {
            get { return _proxyPort; }
            set
            {
                _proxyPort = value;
                NotifyOfPropertyChange(() => ProxyPort);
            }
        }

        private string _proxyUsername;

        public string ProxyUsername
        {
            get { return _proxyUsername; }
            set
            {
                _proxyUsername = value;
                NotifyOfPropertyChange(() => ProxyUsername);
            }
        }

        private string _proxyPassword;

        public string ProxyPassword
        {
            get { return _proxyPassword; }
            set
            {
                _proxyPassword = value;
                NotifyOfPropertyChange(() => ProxyPassword);
            }
        }

        /// <summary>
        /// The choice lists are built first. SetLanguage runs before SetValues and may write and
        /// save a language setting on first use.
        /// </summary>
        public ConfigurationViewModel()
        {
            SetCollectionItemsValues();
            SetLanguage();
            SetValues();
        }

        public void OnLoaded(ConfigurationView view)
        {
            _view = view;
        }

        private void SetCollectionItemsValues()
        {
            // Downloads and conversions share the same three limits, and SaveConfig writes the
            // selected value back as an unsigned count.
            MaxDownloadsItems = new ObservableCollection<int>();
            MaxDownloadsItems.Add(3);
            MaxDownloadsItems.Add(5);
            MaxDownloadsItems.Add(10);
            
            MaxConvertItems = new ObservableCollection<int>();
            MaxConvertItems.Add(3);
            MaxConvertItems.Add(5);
            MaxConvertItems.Add(10);

            // These display names must match the case labels in SetLanguage and
            // SetAndChangeLanguage character for character, because both switches compare against
            // these exact strings.
            LanguageItems = new ObservableCollection<string>();
            LanguageItems.Add("Deutsch");
            LanguageItems.Add("English");
            LanguageItems.Add("Español");
            LanguageItems.Add("Française");
            LanguageItems.Add("Italiano");
            LanguageItems.Add("Português");
        }

        private void SetValues()
        {
            Mp3SelectedQuality = AppSettings.Instance.MP3Quality;
            BuiltInPreview = AppSettings.Instance.UseBuiltInPreview;
            DownloadFolderLocation = AppSettings.Instance.MediaFolder;
            // AppSettings holds the limits as unsigned counts. They are cast to int here for
            // binding and cast back in SetMaxValues.
            SelectedMaxSimDownloads = (int)AppSettings.Instance.MaxParallelDownloads;
            SelectedMaxConverts = (int)AppSettings.Instance.MaxParallelConversions;
        }

        private void SetLanguage()
        {
            // When no language is stored, the culture TranslationManager is currently using is
            // adopted and saved at once, so later runs read a stored tag.
            if (string.IsNullOrEmpty(AppSettings.Instance.Language))
            {
                AppSettings.Instance.Language = TranslationManager.Instance.CurrentLanguage.IetfLanguageTag;
                AppSettings.Instance.Save();
            }

            // Turns a stored tag into a display name. Any tag without a case, such as "en-GB" or
            // "de-AT", is shown as English.
            switch (AppSettings.Instance.Language)
            {
                case "de-DE":
                    SelectedLanguage = "Deutsch";
                    break;

                case "en-US":
                    SelectedLanguage = "English";
                    break;

                case "es":
                    SelectedLanguage = "Español";
                    break;

                case "fr":
                    SelectedLanguage = "Française";
                    break;

                case "it":
                    SelectedLanguage = "Italiano";
                    break;

                case "pt":
                    SelectedLanguage = "Português";
                    break;

                default:
                    SelectedLanguage = "English";
                    break;
            }
        }

        public void BrowseFolder()
        {
            // Raised before the dialog opens so that deactivation while the dialog has focus does
            // not close this window. It is lowered once the dialog returns.
            _isBrowsingFolder = true;
            var folderBrowserDialog = new FolderBrowserDialog();

            // The dialog starts in the current folder only if that folder still exists.
            if (!String.IsNullOrEmpty(DownloadLocation) && Directory.Exists(DownloadLocation))
            {
                folderBrowserDialog.SelectedPath = DownloadLocation;
            }

            var dialog = folderBrowserDialog.ShowDialog();
            if (dialog == DialogResult.OK)
            {
                // Goes through the DownloadLocation setter, which saves immediately. Cancelling
                // the dialog leaves the setting untouched.
                DownloadLocation = folderBrowserDialog.SelectedPath;
            }
            _isBrowsingFolder = false;
        }

        /// <summary>
        /// Closes the settings window whenever it loses activation, except while the folder browser
        /// is showing.
        /// </summary>
        public void OnDeactivated()
        {
            if (!_isBrowsingFolder)
            {
                OnClose();
            }
        }

        public void OnClose()
        {
            if (_isClosed==false)
            {
                _isClosed = true;
                _view.Close();
            }
        }

        /// <summary>
        /// Copies the edited values into AppSettings. Of these steps, only the language step also
        /// changes the running UI.
        /// </summary>
        public void SaveConfig()
        {
                SetAndChangeLanguage();
                SetQuality();
                SetUseBuiltInPreview();
                SetMaxValues();
        }

        private void SetAndChangeLanguage()
        {
            // Starts at en-US, so a selection that matches no case, including null, ends up as
            // en-US.
            var changedLanguage = "en-US";
            switch (SelectedLanguage)
            {
                case "Deutsch":
                    changedLanguage = "de-DE";
                    break;

                case "English":
                    changedLanguage = "en-US";
                    break;

                case "Español":
                    changedLanguage = "es";
                    break;

                case "Português":
                    changedLanguage = "pt";
                    break;

                case "Française":
                    changedLanguage = "fr";
                    break;

                case "Italiano":
                    changedLanguage = "it";
                    break;
            }
            // The culture is switched first and the tag stored second. The stored tag is the same
            // string SetLanguage maps back, so "es" comes back as Español.
            TranslationManager.Instance.CurrentLanguage = new CultureInfo(changedLanguage);
            AppSettings.Instance.Language = changedLanguage;
        }

        private void SetQuality()
        {
            AppSettings.Instance.MP3Quality = Mp3SelectedQuality;
        }

        private void SetMaxValues()
        {
            // The casts are safe for the offered choices, which are all positive.
            AppSettings.Instance.MaxParallelDownloads = (uint)SelectedMaxSimDownloads;
            AppSettings.Instance.MaxParallelConversions = (uint)SelectedMaxConverts;
        }

        private void SetUseBuiltInPreview()
        {
            AppSettings.Instance.UseBuiltInPreview = BuiltInPreview;
        }

        public void InstallFlashPlayer()
        {
            // Starts whatever the "latestflashplayer" entry in the application config holds, using
            // the shell's default handler.
            System.Diagnostics.Process.Start(ConfigurationManager.AppSettings["latestflashplayer"]);
        } 

        public void ClearSearchHistory()
        {
            // Replaces the stored history with an empty collection and saves right away,
            // independent of SaveConfig.
            AppSettings.Instance.SearchStore = new StringCollection();
            AppSettings.Instance.Save();
        }
    }
}
