using System;
using System.Collections.Specialized;
using System.IO;
using Newtonsoft.Json;

namespace Telvoro.TubeBox.Setting
{
    /// <summary>
    /// The program's user settings, kept as a JSON file under the user's local application data.
    /// A first run, or a file that can't be read, gives the defaults.
    /// </summary>
    public class AppSettings
    {
        private static readonly string SettingsFile =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                         "Telvoro", "TubeBox", "settings.json");

        private static readonly AppSettings instance = Load();

        public static AppSettings Instance
        {
            get { return instance; }
        }

        public AppSettings()
        {
            MaxParallelDownloads = 3;
            MaxParallelConversions = 3;
            MP3Quality = 256;
            UseBuiltInPreview = true;
            CopyFromClipBoardActive = true;
            CompactModeAlwaysOnTop = true;
            MediaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "TubeBox");
            SearchStore = new StringCollection();
        }

        public string CurrentlyDownloadList { get; set; }

        public uint MaxParallelDownloads { get; set; }

        public uint MaxParallelConversions { get; set; }

        public bool AutoShutDown { get; set; }

        public string MediaFolder { get; set; }

        /// <summary>
        /// "DisplayName;TargetType" of the format chosen last, for example "Audio (Mp3);Audio".
        /// </summary>
        public string LastChoosedConvertFormat { get; set; }

        public string Language { get; set; }

        public int MP3Quality { get; set; }

        public bool UseBuiltInPreview { get; set; }

        public StringCollection SearchStore { get; set; }

        public bool CompactModeAlwaysOnTop { get; set; }

        public bool CopyFromClipBoardActive { get; set; }

        public string LastSelectedProviderName { get; set; }

        /// <summary>
        /// Reads the stored settings as a new run of the program does; the media folder is created
        /// when it is missing.
        /// </summary>
        public static AppSettings Load()
        {
            AppSettings settings = null;
            try
            {
                if (File.Exists(SettingsFile))
                {
                    settings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(SettingsFile),
                        new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                }
            }
            catch (Exception)
            {
            }
            settings = settings ?? new AppSettings();
            Directory.CreateDirectory(settings.MediaFolder);
            return settings;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
