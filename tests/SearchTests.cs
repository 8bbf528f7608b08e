/*
 * These tests run searches against the local video site. Search drives SearchBoard; a NullProvider
 * means "search in all", otherwise the YouTube provider is used. Done is asserted right after
 * Execute returns, so text search completes on the calling thread. UrlSearch uses UrlOnlySearch,
 * which reports Done asynchronously, and waits up to 5 s for it. The last test points a board at a
 * listener that never answers and checks that Cancel ends the search.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Telvoro.TubeBox.Contracts;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Search;
using Telvoro.TubeBox.Search.Activities;
using Telvoro.TubeBox.Search.Factories;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    public class SearchTests : IClassFixture<VideoSiteFixture>
    {
        private readonly VideoSiteFixture _site;

        public SearchTests(VideoSiteFixture site)
        {
            _site = site;
        }

        private static List<string> Search(string text, uint page, bool hd, bool inAll)
        {
            var board = new SearchBoard(new ProviderSearchFactory());
            IProvider provider = inAll ? new NullProvider() : board.GetAvailiableProviders().Single(p => p.DisplayName == "YouTube");
            var found = new List<string>();
            bool done = false;
            board.SearchProgress += results => found.AddRange(results.Select(r => r.ID));
            board.Done += () => done = true;
            board.Execute(new SearchRequest(text, provider, page, hd, false));
            Assert.True(done);
            return found;
        }

        private static List<SearchResult> UrlSearch(string url)
        {
            var search = new UrlOnlySearch(new ProviderSearchFactory());
            List<SearchResult> found = null;
            var done = new ManualResetEvent(false);
            search.Done += results => { found = results.ToList(); done.Set(); };
            search.ExecuteSearch(new SearchRequest(url, null, 1, false, false));
            Assert.True(done.WaitOne(5000));
            return found;
        }

        [Fact]
        public void TextSearchPagesByTwentyAndFiltersHD()
        {
            // The query is case-insensitive and a page holds 20 results: page 1 is cat01..cat20,
            // the first 20 ids.
            Assert.Equal(_site.Ids.Take(20), Search("CAT video", 1, false, false));
            // Page 2 holds the remaining five cat videos.
            Assert.Equal(new[] { "cat21", "cat22", "cat23", "cat24", "cat25" }, Search("cat video", 2, false, false));
            // The HD filter keeps every fifth cat video.
            Assert.Equal(new[] { "cat05", "cat10", "cat15", "cat20", "cat25" }, Search("cat", 1, true, false));
            // Only dog01's description contains "running".
            Assert.Equal(new[] { "dog01" }, Search("dog running", 1, false, false));
        }

        [Fact]
        public void UrlGivesItsOneVideoWithMediaAndUnknownUrlsNone()
        {
            // bird.mp4 is not in the catalogue, yet its URL still finds it, titled by its file
            // name.
            SearchResult bird = UrlSearch(_site.WatchUrl("bird")).Single();
            Assert.Equal("bird.mp4", bird.Title);
            Assert.Equal(_site.WatchUrl("bird"), bird.WatchUrl);
            Assert.Contains("<video", new WebClient().DownloadString(bird.EmbedUrl));
            // The media URL serves the whole file, checked by byte length.
            Assert.Equal(new FileInfo(Path.Combine(_site.MediaFolder, "bird.mp4")).Length,
                         new WebClient().DownloadData(bird.Provider.GetMediaUrl(bird)).Length);

            Assert.Empty(UrlSearch(_site.WatchUrl("nosuchvideo")));
            // Port 1 has no server, and the search gives an empty result rather than an exception.
            Assert.Empty(UrlSearch("http://127.0.0.1:1/watch?v=cat01"));
            // the "add URL" boxes search a watch URL as text
            Assert.Equal(new[] { "dog02" }, Search(_site.WatchUrl("dog02"), 1, false, false));
        }

        [Fact]
        public void SearchInAllAsksEveryProvider()
        {
            Assert.Equal(new[] { "dog01", "dog02" }, Search("dog", 1, false, true));
        }

        [Fact]
        public void CancelEndsASearchTheSiteDoesNotAnswer()
        {
            // Port 0 takes a free port; the listener accepts connections but never replies.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            ProviderSearchFactory.SiteUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
            var board = new SearchBoard(new ProviderSearchFactory());
            // The board keeps the silent address after SiteUrl is restored, so it reads SiteUrl
            // when it is constructed.
            ProviderSearchFactory.SiteUrl = _site.Url;
            int pages = 0;
            bool done = false;
            board.SearchProgress += results => pages++;
            board.Done += () => done = true;
            var search = new Thread(() => board.Execute(new SearchRequest("cat", new NullProvider(), 1, false, false)));
            search.Start();
            // Gives the request time to be waiting on the silent listener.
            Thread.Sleep(300);
            board.Cancel();
            Assert.True(search.Join(5000));
            silent.Stop();
            // Cancelling yields no result pages but still raises Done.
            Assert.Equal(0, pages);
            Assert.True(done);
        }
    }
}
