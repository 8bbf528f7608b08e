/*
 * These tests check LinkGrabberBoard, which watches the clipboard. Copying a watch URL raises
 * ClipboardUrlChanged and then UrlSearchDone with the video from the local site, and copying the
 * same URL again is not reported. Plain text and anything copied after Stop raise neither event.
 * Copy writes the clipboard from its own STA thread and joins it, because Windows Forms clipboard
 * calls need an STA thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.LinkGrabber;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    /// <summary>
    /// Needs an X display for the clipboard: run under xvfb-run.
    /// </summary>
    public class LinkGrabberTests : IClassFixture<VideoSiteFixture>
    {
        private readonly VideoSiteFixture _site;

        public LinkGrabberTests(VideoSiteFixture site)
        {
            _site = site;
        }

        private static void Copy(string text)
        {
            var thread = new Thread(() => Clipboard.SetText(text));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void CopiedWatchUrlGivesItsVideoOnce()
        {
            // Gives the clipboard known, link-free content before the board starts.
            Copy("before");
            var board = new LinkGrabberBoard();
            var urls = new List<string>();
            var found = new List<SearchResult>();
            var done = new ManualResetEvent(false);
            board.ClipboardUrlChanged += urls.Add;
            board.UrlSearchDone += results => { found.AddRange(results); done.Set(); };
            board.Start();

            Copy(_site.WatchUrl("cat07"));
            Assert.True(done.WaitOne(5000));
            // Text in between makes the second copy of the same URL a real clipboard change; the
            // sleeps give the board time to notice each one.
            Copy("some words");
            Thread.Sleep(800);
            Copy(_site.WatchUrl("cat07"));
            Thread.Sleep(1200);
            board.Stop();

            // Only one URL event across both copies, so a repeated URL is reported once.
            Assert.Equal(new[] { _site.WatchUrl("cat07") }, urls);
            Assert.Equal(new[] { "cat07" }, found.Select(r => r.ID));
        }

        [Fact]
        public void PlainTextAndCopiesAfterStopAreIgnored()
        {
            Copy("before");
            var board = new LinkGrabberBoard();
            int events = 0;
            board.ClipboardUrlChanged += url => events++;
            board.UrlSearchDone += results => events++;
            board.Start();

            Copy("just some words, no link");
            Thread.Sleep(1200);
            board.Stop();
            Assert.False(board.IsRunning);
            // Copied after Stop, with time to react, to show the stopped board ignores it.
            Copy(_site.WatchUrl("cat08"));
            Thread.Sleep(1200);

            Assert.Equal(0, events);
        }
    }
}
