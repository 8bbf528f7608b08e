namespace Telvoro.TubeBox.UI.Views
{
    /// <summary>
    /// Interaction logic for DownloadsView.xaml
    /// </summary>
    public partial class DownloadsView
    {
        public DownloadsView()
        {
            InitializeComponent();
        }
    }
}
