namespace Telvoro.TubeBox.UI.Views
{
    /// <summary>
    /// Interaction logic for ConvertView.xaml
    /// </summary>
    public partial class ConvertView
    {
        public ConvertView()
        {
            InitializeComponent();
        }
    }
}
