/*
 * Drives the ffmpeg and ffprobe programs found on the path. Make writes a lavfi-generated input
 * into a temp folder, FfmpegConverter converts it to a ConvertFormat taken from
 * ConvertFormatProvider, and Probe reads stream fields back from the output. xUnit creates a new
 * instance for each test, so each test gets its own folder, which Dispose deletes. The assembly's
 * tests run one at a time (CollectionBehavior in CommonTypesTests), and Mp3HasTheChosenBitrate
 * relies on that because it changes the shared AppSettings.Instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Util;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert;
using Telvoro.TubeBox.Convert.Ffmpeg;
using Telvoro.TubeBox.Setting;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    public class ConvertTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ConvertTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Reads all of standard output before WaitForExit, so a child writing a lot cannot stall
        /// on a full pipe. Standard error is not redirected and goes to the console. The output is
        /// trimmed, so the last line has no trailing newline.
        /// </summary>
        private static string Run(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// lavfiInputs carries the generator inputs and codec options; -y overwrites an existing
        /// file and -nostdin keeps ffmpeg off the console. The path is returned whether or not
        /// ffmpeg succeeded.
        /// </summary>
        private string Make(string name, string lavfiInputs)
        {
            string file = Path.Combine(_folder, name);
            Run("ffmpeg", "-v error -y -nostdin " + lavfiInputs + " \"" + file + "\"");
            return file;
        }

        /// <summary>
        /// csv=p=0 drops the section names, so each stream's value comes on its own line:
        /// "h264\naac" for a file with video first and audio second.
        /// </summary>
        private static string Probe(string file, string entries)
        {
            return Run("ffprobe", "-v error -show_entries " + entries + " -of csv=p=0 \"" + file + "\"");
        }

        /// <summary>
        /// First throws if no format has both that extension and that target, so a missing format
        /// fails the test before any conversion.
        /// </summary>
        private static ConvertFormat Format(string extension, TargetType targetType)
        {
            return ConvertFormatProvider.GetAvailiableFormats().First(f => f.FileExtension == extension && f.TargetType == targetType);
        }

        [Fact]
        public void VideoConvertsToEveryVideoFormat()
        {
            string video = Make("in.avi", "-f lavfi -i testsrc=size=320x240:d=2 -f lavfi -i sine=d=2 -c:v mpeg4");

            foreach (var format in ConvertFormatProvider.GetAvailiableFormats().Where(f => f.TargetType != TargetType.Audio))
            {
                string output = Path.Combine(_folder, "out." + format.FileExtension);
                Try result = new FfmpegConverter().Convert(video, output, format);

                Assert.True(result.IsSuccess, format.DisplayName + ": " + result.Error);
                // Every non-audio target must produce H.264 video then AAC audio, in that stream
                // order; Replace strips the \r of \r\n line ends so the compare works on any
                // platform.
                Assert.Equal("h264\naac", Probe(output, "stream=codec_name").Replace("\r", ""));
            }
        }

        [Fact]
        public void Mp3HasTheChosenBitrate()
        {
            string video = Make("in.avi", "-f lavfi -i testsrc=size=160x120:d=2 -f lavfi -i sine=d=2 -c:v mpeg4");
            // Saved so the shared setting can be put back once both bit rates have been tried.
            int quality = AppSettings.Instance.MP3Quality;
            foreach (int kbits in new[] { 128, 320 })
            {
                AppSettings.Instance.MP3Quality = kbits;
                string output = Path.Combine(_folder, kbits + ".mp3");

                Assert.True(new FfmpegConverter().Convert(video, output, Format("mp3", TargetType.Audio)).IsSuccess);
                // ffprobe reports bit_rate in bits per second, so 128 kbit/s reads back as
                // "128000".
                Assert.Equal((kbits * 1000).ToString(), Probe(output, "stream=bit_rate"));
            }
            AppSettings.Instance.MP3Quality = quality;
        }

        [Fact]
        public void InputsThatCantBeConvertedFailApart()
        {
            string audio = Make("in.wav", "-f lavfi -i sine=d=1");
            string text = Path.Combine(_folder, "in.txt");
            File.WriteAllText(text, "no media");
            var converter = new FfmpegConverter();

            Try noVideo = converter.Convert(audio, Path.Combine(_folder, "out.mp4"), Format("mp4", TargetType.Computer));
            Try noMedia = converter.Convert(text, Path.Combine(_folder, "out.mp3"), Format("mp3", TargetType.Audio));

            // An audio-only input to a video format must fail with NotSupportedException, while a
            // file ffmpeg can't read at all must fail with some other error, so callers can tell
            // the two cases apart.
            Assert.IsType<NotSupportedException>(noVideo.Error);
            Assert.True(noMedia.IsFailure);
            Assert.IsNotType<NotSupportedException>(noMedia.Error);
        }

        [Fact]
        public void CancelEndsTheRunningProcess()
        {
            // ffmpeg waits forever on a pipe nobody writes to, until it is killed.
            string pipe = Path.Combine(_folder, "pipe");
            // mkfifo creates a named pipe, and opening it for reading blocks until a writer
            // appears.
            Run("mkfifo", "\"" + pipe + "\"");
            var converter = new FfmpegConverter();
            Try result = null;
            var thread = new Thread(() => result = converter.Convert(pipe, Path.Combine(_folder, "out.mp4"), Format("mp4", TargetType.Computer)));
            thread.Start();
            // Gives ffmpeg a second to start and block before Cancel; Join(5000) then bounds how
            // long ending the process may take, and result is read only after Join returned true.
            Thread.Sleep(1000);

            converter.Cancel();

            Assert.True(thread.Join(5000));
            Assert.IsType<OperationCanceledException>(result.Error);
        }
    }
}
