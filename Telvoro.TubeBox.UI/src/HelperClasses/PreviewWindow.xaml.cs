using System;
using System.Windows;

namespace Telvoro.TubeBox.UI.HelperClasses
{
    /// <summary>
    /// Shows a video's embed page with its title and description; the properties are set before
    /// the window is shown.
    /// </summary>
    public partial class PreviewWindow
    {
        public PreviewWindow()
        {
            InitializeComponent();
        }

        public string PreviewTitle { get; set; }

        public string PreviewUrl { get; set; }

        public string PreviewDescription { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Title = PreviewTitle;
            Description.Text = PreviewDescription;
            Browser.Navigate(new Uri(PreviewUrl));
        }
    }
}
