using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Telvoro.TubeBox.Convert;

namespace Telvoro.TubeBox.UI.Helper
{
    /// <summary>
    /// Font weight of a format button: bold when the chosen format (value, "DisplayName;TargetType")
    /// is the button's caption (parameter).
    /// </summary>
    public class ChoosedConvertFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && IsChoosed((string)value, parameter.ToString()) ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The compact menu names its formats by file extension ("PC;mp4", "Audio;mp3"): such a
        /// caption stands for the first available format with that extension.
        /// </summary>
        protected virtual bool IsChoosed(string choosed, string caption)
        {
            var extension = caption.Split(';').Last();
            var format = ConvertFormatProvider.GetAvailiableFormats().FirstOrDefault(c => c.FileExtension == extension);
            if (format != null)
            {
                caption = string.Format("{0};{1}", format.DisplayName, format.TargetType);
            }
            return choosed == caption;
        }
    }

    /// <summary>
    /// Font weight of a category button: bold when the chosen format belongs to the category
    /// (parameter, a TargetType).
    /// </summary>
    public class ConvertFormatTargetToStyleConverter : ChoosedConvertFormatConverter
    {
        protected override bool IsChoosed(string choosed, string caption)
        {
            return choosed.EndsWith(";" + caption);
        }
    }
}
