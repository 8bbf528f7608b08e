using System;
using System.IO;
using System.Threading;
using Caliburn.Micro;
using Common.Util;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert.Ffmpeg;
using Telvoro.TubeBox.Setting;

namespace Telvoro.TubeBox.UI.Models
{
    /// <summary>
    /// A file in the convert list and the format it is converted into.
    /// </summary>
    public class ConverterModel : PropertyChangedBase
    {
        private ConvertFormat _format;
        private string _filePath;
        private string _convertTo;
        private string _size;
        private string _status;
        private bool _isChecked;
        private string _finalOutputFilePath;
        private FfmpegConverter _converter;

        public ConvertFormat Format
        {
            get { return _format; }
            set
            {
                _format = value;
                NotifyOfPropertyChange(() => Format);
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                NotifyOfPropertyChange(() => FilePath);
            }
        }

        /// <summary>
        /// The file extension of Format, for example "mp3".
        /// </summary>
        public string ConvertTo
        {
            get { return _convertTo; }
            set
            {
                _convertTo = value;
                NotifyOfPropertyChange(() => ConvertTo);
            }
        }

        public string Size
        {
            get { return _size; }
            set
            {
                _size = value;
                NotifyOfPropertyChange(() => Size);
            }
        }

        /// <summary>
        /// A ConverterState name, or "Not Supported".
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyOfPropertyChange(() => Status);
            }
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

        public string FinalOutputFilePath
        {
            get { return _finalOutputFilePath; }
            set
            {
                _finalOutputFilePath = value;
                NotifyOfPropertyChange(() => FinalOutputFilePath);
            }
        }

        /// <summary>
        /// Converts FilePath into Format in the media folder on a background thread, never into
        /// FilePath itself; Status is Converting until the conversion ends.
        /// </summary>
        public void Start()
        {
            var converter = new FfmpegConverter();
            _converter = converter;
            string output = Path.Combine(AppSettings.Instance.MediaFolder, Path.GetFileNameWithoutExtension(FilePath));
            // ffmpeg can't write over its input: a file already in the media folder with the
            // format's extension gets the target type added to the output's name.
            if (string.Equals(Path.GetFullPath(output + "." + Format.FileExtension), Path.GetFullPath(FilePath), StringComparison.OrdinalIgnoreCase))
                output += "_" + Format.TargetType;
            FinalOutputFilePath = output + "." + Format.FileExtension;
            Status = ConverterState.Converting.ToString();
            new Thread(() => Run(converter)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops the running conversion, or keeps a waiting file from being started; Status is Cancelled.
        /// </summary>
        public void Cancel()
        {
            if (_converter != null)
                _converter.Cancel();
            if (Status == ConverterState.Waiting.ToString())
                Status = ConverterState.Cancelled.ToString();
        }

        private void Run(FfmpegConverter converter)
        {
            Try result = converter.Convert(FilePath, FinalOutputFilePath, Format);
            if (result.IsSuccess)
                Status = ConverterState.Finished.ToString();
            else if (result.Error is NotSupportedException)
                Status = "Not Supported";
            else if (result.Error is OperationCanceledException)
                Status = ConverterState.Cancelled.ToString();
            else
                Status = ConverterState.Failed.ToString();
        }
    }
}
