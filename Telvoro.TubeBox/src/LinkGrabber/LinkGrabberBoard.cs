using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Search.Activities;
using Telvoro.TubeBox.Search.Factories;

namespace Telvoro.TubeBox.LinkGrabber
{
    /// <summary>
    /// Watches the clipboard while running: text that turns into an http(s) URL is reported and
    /// looked up, each URL once.
    /// </summary>
    public class LinkGrabberBoard
    {
        private readonly ProviderSearchFactory _searchFactory = new ProviderSearchFactory();
        private volatile Thread _watcher;
        private string _lastUrl;

        public ProviderSearchFactory SearchFactory
        {
            get { return _searchFactory; }
        }

        public bool IsRunning
        {
            get { return _watcher != null; }
        }

        /// <summary>
        /// A new URL in the clipboard, raised on the watching thread.
        /// </summary>
        public event Action<string> ClipboardUrlChanged;

        /// <summary>
        /// The video behind that URL, or an empty list, raised on a pool thread.
        /// </summary>
        public event Action<IEnumerable<SearchResult>> UrlSearchDone;

        public void Start()
        {
            if (_watcher != null)
            {
                return;
            }
            var watcher = new Thread(Watch) { IsBackground = true };
            // the clipboard can only be read from an STA thread
            watcher.SetApartmentState(ApartmentState.STA);
            _watcher = watcher;
            watcher.Start();
        }

        public void Stop()
        {
            _watcher = null;
        }

        /// <summary>
        /// Polls every 500 ms until Stop, or a Start after Stop, replaces this thread.
        /// </summary>
        private void Watch()
        {
            while (true)
            {
                Thread.Sleep(500);
                if (_watcher != Thread.CurrentThread)
                {
                    return;
                }

                string text;
                try
                {
                    text = Clipboard.GetText().Trim();
                }
                catch (ExternalException)
                {
                    continue; // another program holds the clipboard
                }

                Uri uri;
                if (text != _lastUrl && Uri.TryCreate(text, UriKind.Absolute, out uri) &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    _lastUrl = text;
                    OnUrl(text);
                }
            }
        }

        private void OnUrl(string url)
        {
            if (ClipboardUrlChanged != null)
            {
                ClipboardUrlChanged(url);
            }

            var search = new UrlOnlySearch(_searchFactory);
            search.Done += results =>
                               {
                                   if (UrlSearchDone != null)
                                   {
                                       UrlSearchDone(results);
                                   }
                               };
            search.ExecuteSearch(new SearchRequest(url, null, 1, false, false));
        }
    }
}
