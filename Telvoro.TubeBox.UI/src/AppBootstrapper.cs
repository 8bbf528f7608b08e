using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Telvoro.TubeBox.LinkGrabber;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Contracts;
using Telvoro.TubeBox.UI.Helper.Localization;
using Telvoro.TubeBox.UI.ViewModels;
using ResX = Telvoro.TubeBox.UI.Resources.Resources.Resources;

namespace Telvoro.TubeBox.UI
{
    /// <summary>
    /// The start, declared in App.xaml's resources: creates the program's singletons, shows the
    /// shell and saves the settings on exit.
    /// </summary>
    public class AppBootstrapper : Bootstrapper<IShell>
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        /// <summary>
        /// Each instance can look up the ones registered before it. DownloadsViewModel subscribes
        /// before StateMachineManager, so a "Downloads" TransportEvent adds the models before the
        /// manager runs the queue on them.
        /// </summary>
        protected override void Configure()
        {
            // The stored language is applied before the view models read their texts.
            ResX.Culture = TranslationManager.Instance.CurrentLanguage;
            var eventAggregator = new EventAggregator();
            _instances[typeof(IWindowManager)] = new WindowManager();
            _instances[typeof(IEventAggregator)] = eventAggregator;
            _instances[typeof(IDownloadsViewModel)] = new DownloadsViewModel(eventAggregator);
            _instances[typeof(StateMachineManager)] = new StateMachineManager(eventAggregator);
            _instances[typeof(LinkGrabberBoard)] = new LinkGrabberBoard();
            _instances[typeof(ISearchViewModel)] = new SearchViewModel();
            _instances[typeof(IConvertViewModel)] = new ConvertViewModel(eventAggregator);
            _instances[typeof(ILinkgrabberViewModel)] = new LinkgrabberViewModel(eventAggregator);
            _instances[typeof(IShell)] = new ShellViewModel();
        }

        protected override object GetInstance(Type service, string key)
        {
            return _instances[service];
        }

        /// <summary>
        /// Saves the settings with the unfinished downloads, however the program ends, so the next
        /// start restores them.
        /// </summary>
        protected override void OnExit(object sender, EventArgs e)
        {
            IoC.Get<StateMachineManager>().StopStateMachines();
            AppSettings.Instance.Save();
        }
    }
}
