using Telvoro.TubeBox.Contracts.Types;

namespace Telvoro.TubeBox.Convert.Ffmpeg
{
    /// <summary>
    /// A convert format made by ffmpeg with the given output options.
    /// </summary>
    public class FfmpegFormat : ConvertFormat
    {
        /// <summary>
        /// The ffmpeg output options; "{0}" stands for the MP3 quality (kbit/s) of the settings.
        /// A "-map" of a stream the input lacks makes the input not supported for this format.
        /// </summary>
        public string Arguments { get; set; }
    }
}
