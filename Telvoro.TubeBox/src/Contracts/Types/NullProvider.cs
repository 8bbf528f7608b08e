using System.Collections.Generic;
using System.Linq;

namespace Telvoro.TubeBox.Contracts.Types
{
    /// <summary>
    /// The "search in all" entry of the provider list: a request that names it is sent to every
    /// available provider, so it finds nothing by itself.
    /// </summary>
    public class NullProvider : IProvider
    {
        public string DisplayName { get; set; }

        public bool CanSearch3D
        {
            get { return true; }
        }

        public bool CanSearchHD
        {
            get { return true; }
        }

        public IEnumerable<SearchResult> Search(SearchRequest request)
        {
            return Enumerable.Empty<SearchResult>();
        }

        public SearchResult GetByUrl(string watchUrl)
        {
            return null;
        }

        public string GetMediaUrl(SearchResult searchResult)
        {
            return null;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
