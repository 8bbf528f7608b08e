using System;
using System.Threading;
using Caliburn.Micro;

namespace Telvoro.TubeBox.UI.Base
{
    /// <summary>
    /// Base of the pages: a loading flag for the view, and the dispatcher of the thread that
    /// created the page, for results that arrive on other threads.
    /// </summary>
    public class TubeBoxBaseScreen : Screen
    {
        private bool _loadingVisibility;
        private DataGridViewSwitch _dataGridViewStyle;
        private readonly UIThreadObject _dispatcherObject = new UIThreadObject();

        public bool LoadingVisibility
        {
            get { return _loadingVisibility; }
            set
            {
                _loadingVisibility = value;
                NotifyOfPropertyChange(() => LoadingVisibility);
            }
        }

        public DataGridViewSwitch DataGridViewStyle
        {
            get { return _dataGridViewStyle; }
            set
            {
                _dataGridViewStyle = value;
                NotifyOfPropertyChange(() => DataGridViewStyle);
            }
        }

        public UIThreadObject DispatcherObject
        {
            get { return _dispatcherObject; }
        }

        /// <summary>
        /// Bound to the dispatcher of the thread that creates it (the UI thread for the pages).
        /// </summary>
        public class UIThreadObject : System.Windows.Threading.DispatcherObject
        {
            public Thread Thread
            {
                get { return Dispatcher.Thread; }
            }

            public object Invoke(Delegate method)
            {
                return Dispatcher.Invoke(method);
            }
        }
    }
}
