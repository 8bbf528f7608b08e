using System;
using System.Configuration;
using System.Diagnostics;
using System.Text;
using Common.Types;
using Common.Util;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Setting;

namespace Telvoro.TubeBox.Convert.Ffmpeg
{
    /// <summary>
    /// Converts a file with the ffmpeg program (App.config "ffmpegPath", else "ffmpeg" on the PATH).
    /// Once cancelled, a converter stays cancelled.
    /// </summary>
    public class FfmpegConverter
    {
        private readonly object _lock = new object();
        private Process _process;
        private bool _cancelled;

        /// <summary>
        /// Converts inputFile into outputFile and returns when ffmpeg ends: Success, or Failure with a
        /// NotSupportedException (the input lacks a stream the format needs), an
        /// OperationCanceledException (cancelled) or the error ffmpeg told.
        /// </summary>
        public Try Convert(string inputFile, string outputFile, ConvertFormat format)
        {
            try
            {
                var arguments = string.Format("-y -nostdin -hide_banner -i \"{0}\" {1} \"{2}\"", inputFile,
                    string.Format(((FfmpegFormat)format).Arguments, AppSettings.Instance.MP3Quality), outputFile);
                var startInfo = new ProcessStartInfo(ConfigurationManager.AppSettings["ffmpegPath"] ?? "ffmpeg", arguments)
                                    {
                                        UseShellExecute = false,
                                        RedirectStandardError = true,
                                        CreateNoWindow = true
                                    };
                var errorOutput = new StringBuilder();
                using (var process = new Process { StartInfo = startInfo })
                {
                    process.ErrorDataReceived += (sender, e) => { lock (errorOutput) errorOutput.AppendLine(e.Data); };
                    lock (_lock)
                    {
                        if (_cancelled)
                            return new Failure(new OperationCanceledException());
                        process.Start();
                        _process = process;
                    }
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    lock (_lock)
                    {
                        _process = null;
                        if (_cancelled)
                            return new Failure(new OperationCanceledException());
                    }
                    if (process.ExitCode == 0)
                        return new Success();
                    lock (errorOutput)
                    {
                        if (errorOutput.ToString().Contains("matches no streams"))
                            return new Failure(new NotSupportedException(format.DisplayName + " can't be made from " + inputFile));
                        return new Failure(new Exception(errorOutput.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                return new Failure(ex);
            }
        }

        /// <summary>
        /// Ends the running ffmpeg process; Convert then returns an OperationCanceledException.
        /// </summary>
        public void Cancel()
        {
            lock (_lock)
            {
                _cancelled = true;
                if (_process != null && !_process.HasExited)
                    _process.Kill();
            }
        }
    }
}
