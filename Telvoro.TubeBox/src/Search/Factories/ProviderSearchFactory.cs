using System.Collections.Generic;
using System.Configuration;
using Telvoro.TubeBox.Contracts;

namespace Telvoro.TubeBox.Search.Factories
{
    /// <summary>
    /// Makes the providers the program can search.
    /// </summary>
    public class ProviderSearchFactory
    {
        private static string siteUrl = ConfigurationManager.AppSettings["videoSiteUrl"] ?? "http://127.0.0.1:8080/";

        /// <summary>
        /// Base address of the video site, ending in "/": App.config appSettings "videoSiteUrl",
        /// else http://127.0.0.1:8080/. Providers made afterwards use the new value.
        /// </summary>
        public static string SiteUrl
        {
            get { return siteUrl; }
            set { siteUrl = value; }
        }

        /// <summary>
        /// New provider objects on each call, so cancelling one board's search doesn't touch
        /// another's.
        /// </summary>
        public IEnumerable<IProvider> GetProviders()
        {
            return new List<IProvider> { new VideoSiteProvider(SiteUrl) };
        }
    }
}
