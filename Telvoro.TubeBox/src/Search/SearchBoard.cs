using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telvoro.TubeBox.Contracts;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Search.Factories;

namespace Telvoro.TubeBox.Search
{
    /// <summary>
    /// Runs a search request on its provider, or on every available provider when the request
    /// names the NullProvider ("search in all").
    /// </summary>
    public class SearchBoard
    {
        private readonly List<IProvider> _providers;
        private int _run;

        public SearchBoard(ProviderSearchFactory factory)
        {
            _providers = factory.GetProviders().ToList();
        }

        public event Action Done;

        public event Action<IEnumerable<SearchResult>> SearchProgress;

        public IEnumerable<IProvider> GetAvailiableProviders()
        {
            return _providers;
        }

        /// <summary>
        /// Blocks: SearchProgress with each provider's page, then Done. After Cancel, or once a
        /// newer Execute starts, nothing more is reported but Done.
        /// </summary>
        public void Execute(SearchRequest request)
        {
            int run = Interlocked.Increment(ref _run);
            IEnumerable<IProvider> providers = request.Provider is NullProvider ? _providers : new List<IProvider> { request.Provider };
            foreach (IProvider provider in providers)
            {
                if (run != _run)
                {
                    break;
                }
                List<SearchResult> results = provider.Search(request).ToList();
                if (run != _run)
                {
                    break;
                }
                if (SearchProgress != null)
                {
                    SearchProgress(results);
                }
            }
            if (Done != null)
            {
                Done();
            }
        }

        /// <summary>
        /// Stops a running Execute and aborts its HTTP request.
        /// </summary>
        public void Cancel()
        {
            Interlocked.Increment(ref _run);
            foreach (VideoSiteProvider provider in _providers.OfType<VideoSiteProvider>())
            {
                provider.Abort();
            }
        }
    }
}
