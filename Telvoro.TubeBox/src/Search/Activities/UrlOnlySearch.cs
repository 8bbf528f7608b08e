using System;
using System.Collections.Generic;
using System.Threading;
using Telvoro.TubeBox.Contracts;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Search.Factories;

namespace Telvoro.TubeBox.Search.Activities
{
    /// <summary>
    /// Finds the one video behind a watch URL on whichever provider knows the URL.
    /// </summary>
    public class UrlOnlySearch
    {
        private readonly ProviderSearchFactory _factory;

        public UrlOnlySearch(ProviderSearchFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Gets the video behind the first provider that knows the URL.
        /// </summary>
        public event Action<IEnumerable<SearchResult>> Done;

        /// <summary>
        /// Returns at once; Done comes from a pool thread with the video, or an empty list.
        /// The request's text is the URL; its provider is not used.
        /// </summary>
        public void ExecuteSearch(SearchRequest request)
        {
            ThreadPool.QueueUserWorkItem(state => Search(request.Text));
        }

        private void Search(string url)
        {
            var results = new List<SearchResult>();
            foreach (IProvider provider in _factory.GetProviders())
            {
                SearchResult result = provider.GetByUrl(url);
                if (result != null)
                {
                    results.Add(result);
                    break;
                }
            }
            if (Done != null)
            {
                Done(results);
            }
        }
    }
}
