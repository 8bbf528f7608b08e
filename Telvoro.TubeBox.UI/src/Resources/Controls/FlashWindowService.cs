using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Telvoro.TubeBox.UI.Resources.Controls
{
    /// <summary>
    /// Flashes the application's main window in the taskbar until the user brings it to the front.
    /// </summary>
    public class FlashWindowService
    {
        private const uint FLASHW_ALL = 3;
        /// <summary>
        /// With FLASHW_ALL, the caption and taskbar button flash until the window comes to the
        /// foreground; uCount and dwTimeout stay 0, so the default blink rate is used.
        /// </summary>
        private const uint FLASHW_TIMERNOFG = 12;

        private readonly Application _application;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public FlashWindowService(Application application)
        {
            _application = application;
        }

        public void FlashApplicationWindow()
        {
            // cbSize must hold the struct size or FlashWindowEx rejects the call; MainWindow must
            // already exist, and its handle is taken anew on each call.
            var info = new FLASHWINFO
                           {
                               cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                               hwnd = new WindowInteropHelper(_application.MainWindow).Handle,
                               dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG
                           };
            FlashWindowEx(ref info);
        }
    }
}
