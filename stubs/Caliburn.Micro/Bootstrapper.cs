// Stand-in for Caliburn.Micro: only the members this program calls (the bootstrapper).
using System;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Starts the application: on Startup it hooks IoC to GetInstance, delivers events on the UI
    /// dispatcher, runs Configure and shows TRootModel; on Exit it calls OnExit.
    /// </summary>
    public class Bootstrapper<TRootModel>
    {
        public Bootstrapper()
        {
            Application.Current.Startup += (sender, e) =>
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                EventAggregator.PublicationThreadMarshaller = action => dispatcher.Invoke(action);
                IoC.GetInstance = GetInstance;
                Configure();
                OnStartup(sender, e);
            };
            Application.Current.Exit += (sender, e) => OnExit(sender, e);
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.Get<TRootModel>());
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }
    }
}
