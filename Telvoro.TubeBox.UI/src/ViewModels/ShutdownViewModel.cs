using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.UI.Controls;
using Telvoro.TubeBox.UI.Helper;
using System;
using System.Management;
using System.Windows;
using System.Windows.Threading;

namespace Telvoro.TubeBox.UI.ViewModels
{
    /// <summary>
    /// Shows a shutdown confirmation dialog one second after Shutdown is called.
    /// </summary>
    public class ShutdownViewModel : TubeBoxBaseScreen
    {
        private static readonly ShutdownViewModel instance = new ShutdownViewModel();  

        public static ShutdownViewModel Instance
        {
            get { return instance; }
        }

        private readonly DispatcherTimer _timer;

        public ShutdownViewModel()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += TimerTick;
        }

        private void TimerTick(object sender, EventArgs e)
        {
            var dialog = new ShutDownVerify();

            // Stopped before the modal dialog opens: the dialog keeps the dispatcher running, so
            // further ticks would stack dialogs.
            _timer.Stop();

            dialog.ShowDialog();
        }

        public void Shutdown()
        {
            // A countdown already running is not started again.
            if (_timer.IsEnabled)
                return;

            _timer.Interval = new TimeSpan(0, 0, 1);
            _timer.Start(); 
        }
    }
}
