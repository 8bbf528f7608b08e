using Caliburn.Micro;
using Telvoro.TubeBox.Contracts.Types;

namespace Telvoro.TubeBox.UI.Models
{
    /// <summary>
    /// A search or link grabber result in a list, with its check mark and the format it is to be
    /// handed on with.
    /// </summary>
    public class TubeBoxCustomModel : PropertyChangedBase
    {
        private bool _isChecked;

        public SearchResult SearchResult { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        public DownloadEntryState State { get; set; }

        public ConvertFormat ConvertFormat { get; set; }
    }
}
