/*
 * A once-a-second DispatcherTimer counts _secondsLeft down in Countdown; at zero it runs shutdown
 * with no delay and closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace Telvoro.TubeBox.UI.Controls
{
    /// <summary>
    /// Counts 30 seconds down, then shuts the computer down; Cancel closes it first.
    /// </summary>
    public partial class ShutDownVerify
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private int _secondsLeft = 30;

        public ShutDownVerify()
        {
            InitializeComponent();
            Countdown.Text = _secondsLeft.ToString();
            _timer.Tick += TimerTick;
            // Any close, by Cancel or otherwise, stops the timer, so no later tick starts the
            // shutdown.
            Closed += (sender, e) => _timer.Stop();
            _timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            _secondsLeft--;
            Countdown.Text = _secondsLeft.ToString();
            // Starting from 30, ticks show 29 down to 1; the thirtieth tick reaches 0 and goes on.
            if (_secondsLeft > 0)
            {
                return;
            }

            _timer.Stop();
            Process.Start("shutdown", "/s /t 0");
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
