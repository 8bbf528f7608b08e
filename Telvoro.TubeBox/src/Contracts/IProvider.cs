using System.Collections.Generic;
using Telvoro.TubeBox.Contracts.Types;

namespace Telvoro.TubeBox.Contracts
{
    /// <summary>
    /// A video site that can be searched, asked for one video by its watch URL, and downloaded from.
    /// </summary>
    public interface IProvider
    {
        string DisplayName { get; }

        bool CanSearch3D { get; }

        bool CanSearchHD { get; }

        /// <summary>
        /// One page of results for the request's text and filters.
        /// </summary>
        IEnumerable<SearchResult> Search(SearchRequest request);

        /// <summary>
        /// The video behind a watch URL, or null when this provider doesn't know the URL.
        /// </summary>
        SearchResult GetByUrl(string watchUrl);

        /// <summary>
        /// The address the media file of a result is downloaded from.
        /// </summary>
        string GetMediaUrl(SearchResult searchResult);
    }
}
