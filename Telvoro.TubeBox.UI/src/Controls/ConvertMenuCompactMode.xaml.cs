/*
 * Fills the compact convert menu with two fixed buttons, one for computer video and one for MP3
 * audio. Each calls ChooseConvertFormat and is bound to ChoosedConvertFormat through the format
 * converter.
 */
using Telvoro.TubeBox.UI.Base;

namespace Telvoro.TubeBox.UI.Controls
{
    /// <summary>
    /// Interaction logic for ConvertMenuCompactMode.xaml
    /// </summary>
    public partial class ConvertMenuCompactMode
    {
        public ConvertMenuCompactMode()
        {
            InitializeComponent();
            DataContext = this;
            LoadConvertMenuItems();
        }

        public void LoadConvertMenuItems()
        {
            // Each button's caption differs from its binding parameter, for example "Video
            // (Mp4);Computer" against "PC;mp4", and the binding gets the second.
            var resourceConvert = (System.Windows.Data.IValueConverter)TryFindResource("ChoosedConvertFormatConverter");

            // PC
            Menu.Children.Add(GetButton("PC", "Video (Mp4);Computer", "pcBtn", ChooseConvertFormat, GetBinding(ChoosedConvertFormat, resourceConvert, "PC;mp4")));
            // MP3
            Menu.Children.Add(GetButton("MP3", "Audio (Mp3);Audio", "mp3Btn", ChooseConvertFormat, GetBinding(ChoosedConvertFormat, resourceConvert, "Audio;mp3")));
        }
    }
}
