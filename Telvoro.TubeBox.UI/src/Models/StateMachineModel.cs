using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Caliburn.Micro;
using Common.Util;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert.Ffmpeg;
using Telvoro.TubeBox.Setting;

namespace Telvoro.TubeBox.UI.Models
{
    /// <summary>
    /// One entry of the download queue: downloads the result's media into the media folder, named
    /// after its title, and converts it when a format is set. Each state change is published as a
    /// TransportEvent, which StateMachineManager runs the queue on.
    /// </summary>
    public class StateMachineModel : PropertyChangedBase
    {
        private readonly object _lock = new object();
        private DownloadEntryState _state;
        private bool _isChecked;
        private int _progress;
        private string _speed;
        /// <summary>
        /// Numbers the runs; a run that is no longer the current one (cancelled or restarted)
        /// changes no state.
        /// </summary>
        private int _run;
        private WebRequest _request;
        private FfmpegConverter _converter;

        public StateMachineModel(SearchResult searchResult, ConvertFormat convertFormat)
        {
            SearchResult = searchResult;
            ConvertFormat = convertFormat;
        }

        public SearchResult SearchResult { get; private set; }

        public ConvertFormat ConvertFormat { get; set; }

        /// <summary>
        /// The finished file: the download, or its conversion.
        /// </summary>
        public string FilePath { get; private set; }

        public DownloadEntryState State
        {
            get { return _state; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Percent of the download received, 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            private set
            {
                _progress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        /// <summary>
        /// The average download speed, for example "512 KB/s".
        /// </summary>
        public string Speed
        {
            get { return _speed; }
            private set
            {
                _speed = value;
                NotifyOfPropertyChange(() => Speed);
            }
        }

        /// <summary>
        /// Starts the download (and conversion) from scratch on a background thread.
        /// </summary>
        public void Start()
        {
            int run;
            lock (_lock)
            {
                run = ++_run;
            }
            Progress = 0;
            SetState(DownloadEntryState.Downloading, run);
            new Thread(() => Run(run)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops the running download or conversion; the entry is Cancelled.
        /// </summary>
        public void Cancel()
        {
            int run;
            lock (_lock)
            {
                run = ++_run;
                if (_request != null)
                    _request.Abort();
                if (_converter != null)
                    _converter.Cancel();
            }
            SetState(DownloadEntryState.Cancelled, run);
        }

        private void Run(int run)
        {
            try
            {
                string file = Path.Combine(AppSettings.Instance.MediaFolder,
                    string.Join("_", SearchResult.Title.Split(Path.GetInvalidFileNameChars())));
                string download;
                WebRequest request = WebRequest.Create(SearchResult.Provider.GetMediaUrl(SearchResult));
                lock (_lock)
                {
                    if (run != _run)
                        return;
                    _request = request;
                }
                Directory.CreateDirectory(AppSettings.Instance.MediaFolder);
                using (WebResponse response = request.GetResponse())
                {
                    // The media type ("video/mp4") names the extension; a download that is to be
                    // converted gets a name of its own, so the conversion never writes over it.
                    download = file + (ConvertFormat == null ? "." + response.ContentType.Split('/')[1] : ".download");
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = File.Create(download))
                    {
                        var buffer = new byte[65536];
                        Stopwatch watch = Stopwatch.StartNew();
                        long total = 0;
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            total += read;
                            Progress = response.ContentLength > 0 ? (int)(total * 100 / response.ContentLength) : 0;
                            Speed = (int)(total / 1024 / Math.Max(watch.Elapsed.TotalSeconds, 0.001)) + " KB/s";
                        }
                    }
                }

                if (ConvertFormat != null)
                {
                    var converter = new FfmpegConverter();
                    lock (_lock)
                    {
                        if (run != _run)
                            return;
                        _converter = converter;
                    }
                    SetState(DownloadEntryState.Converting, run);
                    string converted = file + "." + ConvertFormat.FileExtension;
                    Try result = converter.Convert(download, converted, ConvertFormat);
                    if (result.IsFailure)
                        throw result.Error;
                    File.Delete(download);
                    download = converted;
                }

                FilePath = download;
                SetState(DownloadEntryState.Succeed, run);
            }
            catch (Exception)
            {
                // An aborted request of a cancelled run lands here too; SetState ignores it.
                SetState(DownloadEntryState.Failed, run);
            }
        }

        private void SetState(DownloadEntryState state, int run)
        {
            lock (_lock)
            {
                if (run != _run)
                    return;
                _state = state;
            }
            NotifyOfPropertyChange(() => State);
            IoC.Get<IEventAggregator>().Publish(new TransportEvent("StateMachineModelStateChanged", this) { DownloadEntryState = state });
        }
    }
}
