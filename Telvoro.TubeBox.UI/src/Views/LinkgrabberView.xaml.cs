namespace Telvoro.TubeBox.UI.Views
{
    /// <summary>
    /// Interaction logic for LinkgrabberView.xaml
    /// </summary>
    public partial class LinkgrabberView
    {
        public LinkgrabberView()
        {
            InitializeComponent();
        }
    }
}
