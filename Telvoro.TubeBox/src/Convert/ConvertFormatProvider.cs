using System.Collections.Generic;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert.Ffmpeg;

namespace Telvoro.TubeBox.Convert
{
    /// <summary>
    /// The formats downloads and files can be converted into.
    /// </summary>
    public static class ConvertFormatProvider
    {
        /// <summary>
        /// Ends with a space so more options can be appended. Video has no trailing ?, so an input
        /// without video fails; the audio stream is optional.
        /// </summary>
        private const string Video = "-map 0:v:0 -map 0:a:0? -c:v libx264 -pix_fmt yuv420p -c:a aac ";

        /// <summary>
        /// New instances on every call. The mp3 arguments keep a {0} placeholder; the tests show it
        /// is filled with MP3Quality in kbit/s.
        /// </summary>
        public static IEnumerable<ConvertFormat> GetAvailiableFormats()
        {
            return new List<ConvertFormat>
                       {
                           new FfmpegFormat { DisplayName = "Video (Mp4)", FileExtension = "mp4", TargetType = TargetType.Computer, Arguments = Video },
                           new FfmpegFormat { DisplayName = "Mobile (3gp)", FileExtension = "3gp", TargetType = TargetType.Mobile, Arguments = Video + "-profile:v baseline -vf scale=320:-2 -ac 1 -b:a 64k" },
                           new FfmpegFormat { DisplayName = "PSP (Mp4)", FileExtension = "mp4", TargetType = TargetType.GameConsole, Arguments = Video + "-profile:v main -vf scale=480:272 -b:a 128k" },
                           new FfmpegFormat { DisplayName = "Audio (Mp3)", FileExtension = "mp3", TargetType = TargetType.Audio, Arguments = "-map 0:a:0 -c:a libmp3lame -b:a {0}k" }
                       };
        }
    }
}
