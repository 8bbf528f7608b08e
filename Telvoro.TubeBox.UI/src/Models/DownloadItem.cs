namespace Telvoro.TubeBox.UI.Models
{
    /// <summary>
    /// An unfinished download as it is saved in the settings (CurrentlyDownloadList) at exit.
    /// </summary>
    public class DownloadItem
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string EmbedUrl { get; set; }

        public string WatchUrl { get; set; }

        public string ConverterName { get; set; }

        public string ProviderName { get; set; }
    }
}
