namespace Telvoro.TubeBox.Contracts.Types
{
    /// <summary>
    /// One video found by a provider.
    /// </summary>
    public class SearchResult
    {
        public SearchResult(IProvider provider)
        {
            Provider = provider;
        }

        /// <summary>
        /// Fixed at construction and may be null: the queue tests build results with no provider.
        /// </summary>
        public IProvider Provider { get; private set; }

        public string ID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string EmbedUrl { get; set; }

        public string WatchUrl { get; set; }
    }
}
