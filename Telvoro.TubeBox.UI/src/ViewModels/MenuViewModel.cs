/*
 * Holds three counters for the menu: downloads, conversions and link grabber items. They are
 * updated from ActionEvents whose Action names the counter and whose first parameter carries the
 * count. NavigateTo turns a menu choice into a NavigationEvent, which ShellViewModel handles by
 * activating the matching screen.
 */
using Caliburn.Micro;
using Telvoro.TubeBox.Contracts.Events;

namespace Telvoro.TubeBox.UI.ViewModels
{
    public class MenuViewModel : Conductor<Screen>.Collection.OneActive, IShell, IHandle<ActionEvent>
    {
        private int _convertItemCount;
        private int _downloadItemsCount;
        private int _linkgrabberItemsCount;

        public int ConvertItemCount
        {
            get { return _convertItemCount; }
            set
            {
                _convertItemCount = value;
                NotifyOfPropertyChange(() => ConvertItemCount);
            }
        }

        public int DownloadItemsCount
        {
            get { return _downloadItemsCount; }
            set
            {
                _downloadItemsCount = value;
                NotifyOfPropertyChange(() => DownloadItemsCount);
            }
        }

        public int LinkgrabberItemsCount
        {
            get { return _linkgrabberItemsCount; }
            set
            {
                _linkgrabberItemsCount = value;
                NotifyOfPropertyChange(() => LinkgrabberItemsCount);
            }
        }

        public MenuViewModel()
        {
            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        public void NavigateTo(string argument)
        {
            // The argument string must match one of the cases in ShellViewModel's NavigationEvent
            // handler; any other value is shown there in a message box.
            IoC.Get<IEventAggregator>().Publish(new NavigationEvent(argument));
        }

        /* ActionEvents */

        public void Handle(ActionEvent message)
        {
            // Parameterless events, such as "GlobalMessageClose", are skipped. A first parameter
            // that does not parse as an integer leaves itemValue at 0, so the matching counter is
            // reset to 0.
            if (message.Parameter == null) return;
            int itemValue = 0;
            int.TryParse(message.Parameter[0].ToString(), out itemValue);

            switch (message.Action)
            {
                case "Downloads":
                    DownloadItemsCount = itemValue;
                    break;

                case "Convert":
                    ConvertItemCount = itemValue;
                    break;

                case "Linkgrabber":
                    LinkgrabberItemsCount = itemValue;
                    break;
            }
        }
    }
}
