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
        }

        private void TimerTick(object sender, EventArgs e)
        {
            var dialog = new ShutDownVerify();

            // Stopping the timer on close keeps the dialog from being raised again on the next
            // tick.
            dialog.Closed += (s, es) =>
            {
                _timer.Stop();
            };

            dialog.ShowDialog();
        }

        public void Shutdown()
        {
            // Guards against stacking a second Tick handler while a countdown is already running.
            if (_timer.IsEnabled)
                return;

            // The handler is added on every call that gets past the guard, so a second Shutdown
            // after the first dialog closed shows the dialog twice per tick.
            _timer.Tick += TimerTick;
            _timer.Interval = new TimeSpan(0, 0, 1);
            _timer.Start(); 
        }
    }
}
