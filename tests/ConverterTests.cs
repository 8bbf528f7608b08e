/*
 * Runs ConverterModel items end to end on ffmpeg. Each test points
 * AppSettings.Instance.MediaFolder at a fresh media subfolder of a temp folder, makes its inputs
 * with ffmpeg or mkfifo, queues them the way the UI does, calls Start, and then polls Status until
 * it leaves Converting. Outputs are expected in the media folder under the input's base name with
 * the format's extension. Dispose restores the previous media folder and deletes the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Models;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    /// <summary>
    /// Local files converted through ConverterModel, queued and restarted as ConvertViewModel does.
    /// </summary>
    public class ConverterTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _media;
        /// <summary>
        /// Read at construction, before the constructor overwrites it, so Dispose can put the
        /// shared setting back.
        /// </summary>
        private readonly string _mediaFolder = AppSettings.Instance.MediaFolder;

        public ConverterTests()
        {
            _media = Path.Combine(_folder, "media");
            Directory.CreateDirectory(_media);
            AppSettings.Instance.MediaFolder = _media;
        }

        public void Dispose()
        {
            AppSettings.Instance.MediaFolder = _mediaFolder;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Appends the quoted file path as the last argument and waits for the program to exit; its
        /// exit code is not checked.
        /// </summary>
        private string Make(string name, string program, string arguments)
        {
            string file = Path.Combine(_folder, name);
            Process.Start(new ProcessStartInfo(program, arguments + " \"" + file + "\"") { UseShellExecute = false }).WaitForExit();
            return file;
        }

        private string Make(string name, string lavfiInputs)
        {
            return Make(name, "ffmpeg", "-v error -y -nostdin " + lavfiInputs);
        }

        private static ConvertFormat Format(string displayName)
        {
            return ConvertFormatProvider.GetAvailiableFormats().First(f => f.DisplayName == displayName);
        }

        /// <summary>
        /// As BrowseFileBtn adds a file.
        /// </summary>
        private static ConverterModel Queue(string file, ConvertFormat format)
        {
            return new ConverterModel { Format = format, FilePath = file, ConvertTo = format.FileExtension, Status = ConverterState.Waiting.ToString(), IsChecked = true };
        }

        /// <summary>
        /// Polls every 100 ms, for at most 300 rounds (about 30 seconds), while Status reads
        /// Converting. Any other status, including Waiting, returns at once.
        /// </summary>
        private static string Wait(ConverterModel model)
        {
            for (int i = 0; i < 300 && model.Status == ConverterState.Converting.ToString(); i++)
                Thread.Sleep(100);
            return model.Status;
        }

        [Fact]
        public void TwoFilesConvertToMp3()
        {
            var items = new[]
                            {
                                Queue(Make("a.wav", "-f lavfi -i sine=d=1"), Format("Audio (Mp3)")),
                                Queue(Make("b.avi", "-f lavfi -i testsrc=size=160x120:d=1 -f lavfi -i sine=d=1 -c:v mpeg4"), Format("Audio (Mp3)"))
                            };

            // Both items are started before either is waited on.
            foreach (var item in items)
                item.Start();

            foreach (var item in items)
                Assert.Equal(ConverterState.Finished.ToString(), Wait(item));
            // The output keeps the input's base name inside the media folder, so a.wav becomes
            // a.mp3 there.
            Assert.Equal(Path.Combine(_media, "a.mp3"), items[0].FinalOutputFilePath);
            Assert.True(File.Exists(Path.Combine(_media, "a.mp3")));
            Assert.True(File.Exists(Path.Combine(_media, "b.mp3")));
        }

        [Fact]
        public void AudioIsNotSupportedAsVideoThenConvertsToMp3()
        {
            var item = Queue(Make("a.wav", "-f lavfi -i sine=d=1"), Format("Video (Mp4)"));
            item.Start();
            // A failed format check shows up as the literal status text "Not Supported", not as a
            // ConverterState name.
            Assert.Equal("Not Supported", Wait(item));

            // As ConvertViewModel applies a newly chosen format.
            item.Format = Format("Audio (Mp3)");
            // Status goes back to Waiting only from Not Supported, which is what lets the same
            // item be started a second time.
            item.ConvertTo = item.Format.FileExtension;
            item.Status = item.Status == "Not Supported" ? ConverterState.Waiting.ToString() : item.Status;
            item.Start();

            Assert.Equal(ConverterState.Finished.ToString(), Wait(item));
            Assert.True(File.Exists(Path.Combine(_media, "a.mp3")));
        }

        [Fact]
        public void AnMp4InTheMediaFolderConvertsToMp4BesideItself()
        {
            // The relative path "media/clip.mp4" is joined to the temp folder, so the input sits
            // inside the media folder itself.
            string input = Make(Path.Combine("media", "clip.mp4"), "-f lavfi -i testsrc=size=160x120:d=1 -f lavfi -i sine=d=1 -c:v mpeg4");
            long size = new FileInfo(input).Length;
            var item = Queue(input, Format("PSP (Mp4)"));

            item.Start();

            Assert.Equal(ConverterState.Finished.ToString(), Wait(item));
            // When input and output would share a folder and extension, the expected output name
            // gains a suffix, so clip.mp4 becomes clip_GameConsole.mp4. The size check then
            // confirms the input was left untouched.
            Assert.Equal(Path.Combine(_media, "clip_GameConsole.mp4"), item.FinalOutputFilePath);
            Assert.True(File.Exists(item.FinalOutputFilePath));
            Assert.Equal(size, new FileInfo(input).Length);
        }

        [Fact]
        public void CancelStopsARunningConversion()
        {
            // ffmpeg waits forever on a pipe nobody writes to, until it is killed.
            var item = Queue(Make("pipe", "mkfifo", ""), Format("Video (Mp4)"));
            item.Start();
            // Gives ffmpeg a second to open the pipe and block.
            Thread.Sleep(1000);

            // Cancel on the model must end the blocked ffmpeg and leave Status at Cancelled within
            // Wait's 30 seconds.
            item.Cancel();

            Assert.Equal(ConverterState.Cancelled.ToString(), Wait(item));
        }
    }
}
