using System.ComponentModel;
using System.Windows;

namespace Telvoro.TubeBox.UI.Base
{
    /// <summary>
    /// A window that is its own data source and tells its bindings of changed properties.
    /// </summary>
    public class TubeBoxWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
